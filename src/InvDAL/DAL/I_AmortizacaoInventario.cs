/*
 * Maps I_AmortizacaoInventario rows, one set of depreciation settings per row, to records. Schema
 * gives six columns, and the typed properties and static *Column accessors reach them through the
 * Columns names. Its int key has the same type as the Fk_AmortizacaoInventario column of
 * I_Amortizacao.
 */
using System;
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// An asset's depreciation settings: its useful life in years and its yearly rate (percent of the gross value).
    /// </summary>
    public partial class I_AmortizacaoInventario : ActiveRecord<I_AmortizacaoInventario>
    {
        public I_AmortizacaoInventario() { }
        /// <summary>
        /// Loads by Pk_AmortizacaoInventario; to load by asset, use the column constructor with
        /// Columns.Fk_Inventario.
        /// </summary>
        public I_AmortizacaoInventario(object keyID) { LoadByKey(keyID); }
        public I_AmortizacaoInventario(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Only the key column carries the two true flags; VidaUtil is int and Taxa is double, and
        /// the properties below read them with the same types.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_AmortizacaoInventario", "Inventario",
            new TableSchema.TableColumn(Columns.Pk_AmortizacaoInventario, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Fk_Inventario, typeof(int)),
            new TableSchema.TableColumn(Columns.VidaUtil, typeof(int)),
            new TableSchema.TableColumn(Columns.Taxa, typeof(double)),
            new TableSchema.TableColumn(Columns.ModifiedBy, typeof(string)),
            new TableSchema.TableColumn(Columns.ModifiedOn, typeof(DateTime)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn Pk_AmortizacaoInventarioColumn { get { return Schema.GetColumn(Columns.Pk_AmortizacaoInventario); } }
        public static TableSchema.TableColumn Fk_InventarioColumn { get { return Schema.GetColumn(Columns.Fk_Inventario); } }
        public static TableSchema.TableColumn VidaUtilColumn { get { return Schema.GetColumn(Columns.VidaUtil); } }
        public static TableSchema.TableColumn TaxaColumn { get { return Schema.GetColumn(Columns.Taxa); } }
        public static TableSchema.TableColumn ModifiedByColumn { get { return Schema.GetColumn(Columns.ModifiedBy); } }
        public static TableSchema.TableColumn ModifiedOnColumn { get { return Schema.GetColumn(Columns.ModifiedOn); } }

        public struct Columns
        {
            public static string Pk_AmortizacaoInventario = "Pk_AmortizacaoInventario";
            /// <summary>
            /// Spelled with the underscore here, unlike FkInventario in I_Amortizacao.
            /// </summary>
            public static string Fk_Inventario = "Fk_Inventario";
            public static string VidaUtil = "VidaUtil";
            public static string Taxa = "Taxa";
            public static string ModifiedBy = "ModifiedBy";
            public static string ModifiedOn = "ModifiedOn";
        }

        public int Pk_AmortizacaoInventario { get { return GetColumnValue<int>(Columns.Pk_AmortizacaoInventario); } set { SetColumnValue(Columns.Pk_AmortizacaoInventario, value); } }
        public int Fk_Inventario { get { return GetColumnValue<int>(Columns.Fk_Inventario); } set { SetColumnValue(Columns.Fk_Inventario, value); } }
        public int VidaUtil { get { return GetColumnValue<int>(Columns.VidaUtil); } set { SetColumnValue(Columns.VidaUtil, value); } }
        /// <summary>
        /// A double, so a rate such as 12.5 keeps its fraction, while VidaUtil, as an int, holds
        /// whole numbers only.
        /// </summary>
        public double Taxa { get { return GetColumnValue<double>(Columns.Taxa); } set { SetColumnValue(Columns.Taxa, value); } }
        /// <summary>
        /// ModifiedBy and ModifiedOn record the last change; CreatedBy and CreatedOn are not
        /// columns of this table.
        /// </summary>
        public string ModifiedBy { get { return GetColumnValue<string>(Columns.ModifiedBy); } set { SetColumnValue(Columns.ModifiedBy, value); } }
        public DateTime ModifiedOn { get { return GetColumnValue<DateTime>(Columns.ModifiedOn); } set { SetColumnValue(Columns.ModifiedOn, value); } }
    }

    /// <summary>
    /// Names the bindable list type for these records; it adds no members.
    /// </summary>
    public class I_AmortizacaoInventarioCollection : BindingListEx<I_AmortizacaoInventario> { }
}
