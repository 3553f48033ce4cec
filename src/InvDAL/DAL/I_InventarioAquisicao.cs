/*
 * Maps the acquisition table onto a SubSonic ActiveRecord: the static Schema declares twelve
 * columns with their types, Columns supplies the name strings, and each property reads or writes
 * its column by that name through the base class. Besides the key and Fk_Inventario, a row holds
 * the acquisition code and expense type as ints, amounts as doubles, a count, two dates and a
 * bool. Each value is stored exactly as set; the class computes none of them from the others.
 */
using System;
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// How an asset was acquired: code, expense type, value and contract terms (one row per asset).
    /// </summary>
    public partial class I_InventarioAquisicao : ActiveRecord<I_InventarioAquisicao>
    {
        public I_InventarioAquisicao() { }
        /// <summary>
        /// Loads by Pk_InventarioAquisicao, the acquisition's own key, not by the asset's key held
        /// in Fk_Inventario.
        /// </summary>
        public I_InventarioAquisicao(object keyID) { LoadByKey(keyID); }
        /// <summary>
        /// Passing Columns.Fk_Inventario with an asset key, say 42, loads through LoadByParam on
        /// that column instead of on the primary key.
        /// </summary>
        public I_InventarioAquisicao(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Pk_InventarioAquisicao is the only column given the two extra true arguments.
        /// OpcaoCompra is the only bool column among the five tables in these files.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_InventarioAquisicao", "Inventario",
            new TableSchema.TableColumn(Columns.Pk_InventarioAquisicao, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Fk_Inventario, typeof(int)),
            new TableSchema.TableColumn(Columns.Fk_CodAquisicao, typeof(int)),
            new TableSchema.TableColumn(Columns.Fk_TipoDespesaAquisicao, typeof(int)),
            new TableSchema.TableColumn(Columns.Valor, typeof(double)),
            new TableSchema.TableColumn(Columns.ValorContrato, typeof(double)),
            new TableSchema.TableColumn(Columns.NumeroRendas, typeof(int)),
            new TableSchema.TableColumn(Columns.DataInicio, typeof(DateTime)),
            new TableSchema.TableColumn(Columns.DataTermo, typeof(DateTime)),
            new TableSchema.TableColumn(Columns.ValorRenda, typeof(double)),
            new TableSchema.TableColumn(Columns.ValorResidual, typeof(double)),
            new TableSchema.TableColumn(Columns.OpcaoCompra, typeof(bool)));
        /// <summary>
        /// Hands the shared static Schema to the base class.
        /// </summary>
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn Pk_InventarioAquisicaoColumn { get { return Schema.GetColumn(Columns.Pk_InventarioAquisicao); } }
        public static TableSchema.TableColumn Fk_InventarioColumn { get { return Schema.GetColumn(Columns.Fk_Inventario); } }
        public static TableSchema.TableColumn Fk_CodAquisicaoColumn { get { return Schema.GetColumn(Columns.Fk_CodAquisicao); } }
        public static TableSchema.TableColumn Fk_TipoDespesaAquisicaoColumn { get { return Schema.GetColumn(Columns.Fk_TipoDespesaAquisicao); } }
        public static TableSchema.TableColumn ValorColumn { get { return Schema.GetColumn(Columns.Valor); } }
        public static TableSchema.TableColumn ValorContratoColumn { get { return Schema.GetColumn(Columns.ValorContrato); } }
        public static TableSchema.TableColumn NumeroRendasColumn { get { return Schema.GetColumn(Columns.NumeroRendas); } }
        public static TableSchema.TableColumn DataInicioColumn { get { return Schema.GetColumn(Columns.DataInicio); } }
        public static TableSchema.TableColumn DataTermoColumn { get { return Schema.GetColumn(Columns.DataTermo); } }
        public static TableSchema.TableColumn ValorRendaColumn { get { return Schema.GetColumn(Columns.ValorRenda); } }
        public static TableSchema.TableColumn ValorResidualColumn { get { return Schema.GetColumn(Columns.ValorResidual); } }
        public static TableSchema.TableColumn OpcaoCompraColumn { get { return Schema.GetColumn(Columns.OpcaoCompra); } }

        /// <summary>
        /// Each name must match its Schema entry and its property exactly, since both reach the
        /// column only through these strings.
        /// </summary>
        public struct Columns
        {
            public static string Pk_InventarioAquisicao = "Pk_InventarioAquisicao";
            public static string Fk_Inventario = "Fk_Inventario";
            public static string Fk_CodAquisicao = "Fk_CodAquisicao";
            public static string Fk_TipoDespesaAquisicao = "Fk_TipoDespesaAquisicao";
            public static string Valor = "Valor";
            public static string ValorContrato = "ValorContrato";
            public static string NumeroRendas = "NumeroRendas";
            public static string DataInicio = "DataInicio";
            public static string DataTermo = "DataTermo";
            public static string ValorRenda = "ValorRenda";
            public static string ValorResidual = "ValorResidual";
            public static string OpcaoCompra = "OpcaoCompra";
        }

        public int Pk_InventarioAquisicao { get { return GetColumnValue<int>(Columns.Pk_InventarioAquisicao); } set { SetColumnValue(Columns.Pk_InventarioAquisicao, value); } }
        public int Fk_Inventario { get { return GetColumnValue<int>(Columns.Fk_Inventario); } set { SetColumnValue(Columns.Fk_Inventario, value); } }
        public int Fk_CodAquisicao { get { return GetColumnValue<int>(Columns.Fk_CodAquisicao); } set { SetColumnValue(Columns.Fk_CodAquisicao, value); } }
        public int Fk_TipoDespesaAquisicao { get { return GetColumnValue<int>(Columns.Fk_TipoDespesaAquisicao); } set { SetColumnValue(Columns.Fk_TipoDespesaAquisicao, value); } }
        /// <summary>
        /// Valor, ValorContrato, ValorRenda and ValorResidual are independent doubles. For example,
        /// setting NumeroRendas to 12 and ValorRenda to 100 leaves ValorContrato at whatever was
        /// set, because no product is taken here.
        /// </summary>
        public double Valor { get { return GetColumnValue<double>(Columns.Valor); } set { SetColumnValue(Columns.Valor, value); } }
        public double ValorContrato { get { return GetColumnValue<double>(Columns.ValorContrato); } set { SetColumnValue(Columns.ValorContrato, value); } }
        /// <summary>
        /// NumeroRendas is an int with no range check, so zero or a negative count is stored as
        /// given.
        /// </summary>
        public int NumeroRendas { get { return GetColumnValue<int>(Columns.NumeroRendas); } set { SetColumnValue(Columns.NumeroRendas, value); } }
        /// <summary>
        /// DataInicio and DataTermo are plain DateTime values. Nothing checks that the start comes
        /// before the end, and neither has a HasValue companion to tell an unset date apart.
        /// </summary>
        public DateTime DataInicio { get { return GetColumnValue<DateTime>(Columns.DataInicio); } set { SetColumnValue(Columns.DataInicio, value); } }
        public DateTime DataTermo { get { return GetColumnValue<DateTime>(Columns.DataTermo); } set { SetColumnValue(Columns.DataTermo, value); } }
        public double ValorRenda { get { return GetColumnValue<double>(Columns.ValorRenda); } set { SetColumnValue(Columns.ValorRenda, value); } }
        public double ValorResidual { get { return GetColumnValue<double>(Columns.ValorResidual); } set { SetColumnValue(Columns.ValorResidual, value); } }
        public bool OpcaoCompra { get { return GetColumnValue<bool>(Columns.OpcaoCompra); } set { SetColumnValue(Columns.OpcaoCompra, value); } }
    }

    /// <summary>
    /// Typed BindingListEx of acquisition records, adding no members.
    /// </summary>
    public class I_InventarioAquisicaoCollection : BindingListEx<I_InventarioAquisicao> { }
}
