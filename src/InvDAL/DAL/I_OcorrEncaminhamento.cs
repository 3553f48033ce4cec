/*
 * Maps rows of I_OcorrEncaminhamento onto an ActiveRecord object. Each row forwards one manager's
 * incidents to another manager between a start and an end date. The static Schema declares the
 * five columns, GetSchema gives it to the base class, and each typed property reads or writes its
 * column through the name kept in Columns. Neither the mapping nor the properties check that the
 * two managers differ or that DataInicio comes before DataFim, so whatever is set is what gets
 * saved.
 */
using System;
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Forwarding of a manager's incidents to another manager for a period.
    /// </summary>
    public partial class I_OcorrEncaminhamento : ActiveRecord<I_OcorrEncaminhamento>
    {
        public I_OcorrEncaminhamento() { }
        public I_OcorrEncaminhamento(object keyID) { LoadByKey(keyID); }
        /// <summary>
        /// Loads a row by matching columnName to columnValue instead of by key. columnName should
        /// be one of the Columns names, so a typo fails only at run time.
        /// </summary>
        public I_OcorrEncaminhamento(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Shared by every instance. PK_OcorrEncaminhamento alone carries the two true flags, and
        /// both period dates are declared as DateTime.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_OcorrEncaminhamento", "Inventario",
            new TableSchema.TableColumn(Columns.PK_OcorrEncaminhamento, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.FK_Responsavel, typeof(int)),
            new TableSchema.TableColumn(Columns.FK_ResponsavelDestino, typeof(int)),
            new TableSchema.TableColumn(Columns.DataInicio, typeof(DateTime)),
            new TableSchema.TableColumn(Columns.DataFim, typeof(DateTime)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn PK_OcorrEncaminhamentoColumn { get { return Schema.GetColumn(Columns.PK_OcorrEncaminhamento); } }
        public static TableSchema.TableColumn FK_ResponsavelColumn { get { return Schema.GetColumn(Columns.FK_Responsavel); } }
        public static TableSchema.TableColumn FK_ResponsavelDestinoColumn { get { return Schema.GetColumn(Columns.FK_ResponsavelDestino); } }
        public static TableSchema.TableColumn DataInicioColumn { get { return Schema.GetColumn(Columns.DataInicio); } }
        public static TableSchema.TableColumn DataFimColumn { get { return Schema.GetColumn(Columns.DataFim); } }

        public struct Columns
        {
            public static string PK_OcorrEncaminhamento = "PK_OcorrEncaminhamento";
            public static string FK_Responsavel = "FK_Responsavel";
            public static string FK_ResponsavelDestino = "FK_ResponsavelDestino";
            public static string DataInicio = "DataInicio";
            public static string DataFim = "DataFim";
        }

        /// <summary>
        /// This is the key of the forwarding row itself. The two managers are FK_Responsavel, whose
        /// incidents are forwarded, and FK_ResponsavelDestino, who receives them.
        /// </summary>
        public int PK_OcorrEncaminhamento { get { return GetColumnValue<int>(Columns.PK_OcorrEncaminhamento); } set { SetColumnValue(Columns.PK_OcorrEncaminhamento, value); } }
        public int FK_Responsavel { get { return GetColumnValue<int>(Columns.FK_Responsavel); } set { SetColumnValue(Columns.FK_Responsavel, value); } }
        public int FK_ResponsavelDestino { get { return GetColumnValue<int>(Columns.FK_ResponsavelDestino); } set { SetColumnValue(Columns.FK_ResponsavelDestino, value); } }
        public DateTime DataInicio { get { return GetColumnValue<DateTime>(Columns.DataInicio); } set { SetColumnValue(Columns.DataInicio, value); } }
        public DateTime DataFim { get { return GetColumnValue<DateTime>(Columns.DataFim); } set { SetColumnValue(Columns.DataFim, value); } }
    }

    public class I_OcorrEncaminhamentoCollection : BindingListEx<I_OcorrEncaminhamento> { }
}
