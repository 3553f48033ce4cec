/*
 * Maps I_PlanoManutIntervencoes rows onto an ActiveRecord object. Each row is one dated
 * intervention, with a description and observations, under a maintenance plan
 * (FK_PlanoManutencao). The static Schema declares the five columns, and GetSchema hands it to the
 * base class. Every property reads or writes its column by the name kept in Columns. A plan's
 * interventions are the rows whose FK_PlanoManutencao equals that plan's PK_PlanoManutencao.
 */
using System;
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Interventions carried out under a maintenance plan.
    /// </summary>
    public partial class I_PlanoManutIntervencoes : ActiveRecord<I_PlanoManutIntervencoes>
    {
        public I_PlanoManutIntervencoes() { }
        public I_PlanoManutIntervencoes(object keyID) { LoadByKey(keyID); }
        /// <summary>
        /// Loads by any column, but one object holds one row. With Columns.FK_PlanoManutencao it
        /// therefore gives a single intervention of the plan, and the collection is needed for the
        /// full list.
        /// </summary>
        public I_PlanoManutIntervencoes(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Shared by all instances. PK_PlanoManutIntervencoes alone has the two true flags, and
        /// Descricao and Observacoes are both plain text columns.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_PlanoManutIntervencoes", "Inventario",
            new TableSchema.TableColumn(Columns.PK_PlanoManutIntervencoes, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.FK_PlanoManutencao, typeof(int)),
            new TableSchema.TableColumn(Columns.Data, typeof(DateTime)),
            new TableSchema.TableColumn(Columns.Descricao, typeof(string)),
            new TableSchema.TableColumn(Columns.Observacoes, typeof(string)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn PK_PlanoManutIntervencoesColumn { get { return Schema.GetColumn(Columns.PK_PlanoManutIntervencoes); } }
        public static TableSchema.TableColumn FK_PlanoManutencaoColumn { get { return Schema.GetColumn(Columns.FK_PlanoManutencao); } }
        public static TableSchema.TableColumn DataColumn { get { return Schema.GetColumn(Columns.Data); } }
        public static TableSchema.TableColumn DescricaoColumn { get { return Schema.GetColumn(Columns.Descricao); } }
        public static TableSchema.TableColumn ObservacoesColumn { get { return Schema.GetColumn(Columns.Observacoes); } }

        public struct Columns
        {
            public static string PK_PlanoManutIntervencoes = "PK_PlanoManutIntervencoes";
            public static string FK_PlanoManutencao = "FK_PlanoManutencao";
            public static string Data = "Data";
            public static string Descricao = "Descricao";
            public static string Observacoes = "Observacoes";
        }

        public int PK_PlanoManutIntervencoes { get { return GetColumnValue<int>(Columns.PK_PlanoManutIntervencoes); } set { SetColumnValue(Columns.PK_PlanoManutIntervencoes, value); } }
        public int FK_PlanoManutencao { get { return GetColumnValue<int>(Columns.FK_PlanoManutencao); } set { SetColumnValue(Columns.FK_PlanoManutencao, value); } }
        /// <summary>
        /// The date of the intervention itself; the plan's own start date is
        /// I_PlanoManutencao.DataInicio.
        /// </summary>
        public DateTime Data { get { return GetColumnValue<DateTime>(Columns.Data); } set { SetColumnValue(Columns.Data, value); } }
        public string Descricao { get { return GetColumnValue<string>(Columns.Descricao); } set { SetColumnValue(Columns.Descricao, value); } }
        public string Observacoes { get { return GetColumnValue<string>(Columns.Observacoes); } set { SetColumnValue(Columns.Observacoes, value); } }
    }

    public class I_PlanoManutIntervencoesCollection : BindingListEx<I_PlanoManutIntervencoes> { }
}
