/*
 * Maps maintenance plan rows of I_PlanoManutencao onto an ActiveRecord object. A plan has a title
 * and description, a start date, a periodicity held as a double, and a Finalizado flag. The static
 * Schema declares the six columns, GetSchema hands it to the base class, and each typed property
 * goes through the name in Columns. I_ManutencaoInventario points at a plan by its
 * PK_PlanoManutencao to list its assets, and I_PlanoManutIntervencoes does the same for its
 * interventions.
 */
using System;
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Maintenance plans.
    /// </summary>
    public partial class I_PlanoManutencao : ActiveRecord<I_PlanoManutencao>
    {
        public I_PlanoManutencao() { }
        /// <summary>
        /// A key with no row leaves the record new. InventarioService checks IsNew the same way for
        /// years.
        /// </summary>
        public I_PlanoManutencao(object keyID) { LoadByKey(keyID); }
        /// <summary>
        /// Loads by any column, for example Columns.Titulo. A title shared by several plans still
        /// yields a single record.
        /// </summary>
        public I_PlanoManutencao(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Built once per type and shared by all instances. Only the key column carries the two
        /// true flags.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_PlanoManutencao", "Inventario",
            new TableSchema.TableColumn(Columns.PK_PlanoManutencao, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Titulo, typeof(string)),
            new TableSchema.TableColumn(Columns.Descricao, typeof(string)),
            new TableSchema.TableColumn(Columns.DataInicio, typeof(DateTime)),
            new TableSchema.TableColumn(Columns.Periodicidade, typeof(double)),
            new TableSchema.TableColumn(Columns.Finalizado, typeof(bool)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn PK_PlanoManutencaoColumn { get { return Schema.GetColumn(Columns.PK_PlanoManutencao); } }
        public static TableSchema.TableColumn TituloColumn { get { return Schema.GetColumn(Columns.Titulo); } }
        public static TableSchema.TableColumn DescricaoColumn { get { return Schema.GetColumn(Columns.Descricao); } }
        public static TableSchema.TableColumn DataInicioColumn { get { return Schema.GetColumn(Columns.DataInicio); } }
        public static TableSchema.TableColumn PeriodicidadeColumn { get { return Schema.GetColumn(Columns.Periodicidade); } }
        public static TableSchema.TableColumn FinalizadoColumn { get { return Schema.GetColumn(Columns.Finalizado); } }

        public struct Columns
        {
            public static string PK_PlanoManutencao = "PK_PlanoManutencao";
            public static string Titulo = "Titulo";
            public static string Descricao = "Descricao";
            public static string DataInicio = "DataInicio";
            /// <summary>
            /// Periodicidade is a double, so fractional periods can be stored. The unit is not
            /// defined in this class.
            /// </summary>
            public static string Periodicidade = "Periodicidade";
            public static string Finalizado = "Finalizado";
        }

        public int PK_PlanoManutencao { get { return GetColumnValue<int>(Columns.PK_PlanoManutencao); } set { SetColumnValue(Columns.PK_PlanoManutencao, value); } }
        public string Titulo { get { return GetColumnValue<string>(Columns.Titulo); } set { SetColumnValue(Columns.Titulo, value); } }
        public string Descricao { get { return GetColumnValue<string>(Columns.Descricao); } set { SetColumnValue(Columns.Descricao, value); } }
        public DateTime DataInicio { get { return GetColumnValue<DateTime>(Columns.DataInicio); } set { SetColumnValue(Columns.DataInicio, value); } }
        public double Periodicidade { get { return GetColumnValue<double>(Columns.Periodicidade); } set { SetColumnValue(Columns.Periodicidade, value); } }
        public bool Finalizado { get { return GetColumnValue<bool>(Columns.Finalizado); } set { SetColumnValue(Columns.Finalizado, value); } }
    }

    public class I_PlanoManutencaoCollection : BindingListEx<I_PlanoManutencao> { }
}
