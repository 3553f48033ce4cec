/*
 * Maps the value-change table onto a SubSonic ActiveRecord: Schema declares the columns and their
 * types, Columns holds their names, and each property reads or writes its column by that name.
 * Each row carries its own key and an int Fk_Inventario, so nothing here limits how many rows
 * point at one asset. Nothing here orders those rows either; ordering by Data is left to callers.
 */
using System;
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// A change of an asset's value (increase or decrease) with its new useful life and rate.
    /// </summary>
    public partial class I_InventarioAlteracao : ActiveRecord<I_InventarioAlteracao>
    {
        public I_InventarioAlteracao() { }
        /// <summary>
        /// Loads by Pk_InventarioAlteracao; a row for a given asset is found instead through the
        /// column constructor with Columns.Fk_Inventario.
        /// </summary>
        public I_InventarioAlteracao(object keyID) { LoadByKey(keyID); }
        public I_InventarioAlteracao(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// ValorAlteracao is a double stored with whatever sign the caller gives. VidaUtil is an
        /// int and TaxaAmortisacao a double, and the class derives neither from the other, so a row
        /// with VidaUtil 5 keeps whatever TaxaAmortisacao was set.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_InventarioAlteracao", "Inventario",
            new TableSchema.TableColumn(Columns.Pk_InventarioAlteracao, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Fk_Inventario, typeof(int)),
            new TableSchema.TableColumn(Columns.Fk_CodAlteracao, typeof(int)),
            new TableSchema.TableColumn(Columns.Data, typeof(DateTime)),
            new TableSchema.TableColumn(Columns.ValorAlteracao, typeof(double)),
            new TableSchema.TableColumn(Columns.VidaUtil, typeof(int)),
            new TableSchema.TableColumn(Columns.TaxaAmortisacao, typeof(double)));
        /// <summary>
        /// Hands the shared static Schema to the base class.
        /// </summary>
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn Pk_InventarioAlteracaoColumn { get { return Schema.GetColumn(Columns.Pk_InventarioAlteracao); } }
        public static TableSchema.TableColumn Fk_InventarioColumn { get { return Schema.GetColumn(Columns.Fk_Inventario); } }
        public static TableSchema.TableColumn Fk_CodAlteracaoColumn { get { return Schema.GetColumn(Columns.Fk_CodAlteracao); } }
        public static TableSchema.TableColumn DataColumn { get { return Schema.GetColumn(Columns.Data); } }
        public static TableSchema.TableColumn ValorAlteracaoColumn { get { return Schema.GetColumn(Columns.ValorAlteracao); } }
        public static TableSchema.TableColumn VidaUtilColumn { get { return Schema.GetColumn(Columns.VidaUtil); } }
        public static TableSchema.TableColumn TaxaAmortisacaoColumn { get { return Schema.GetColumn(Columns.TaxaAmortisacao); } }

        /// <summary>
        /// Keep the spelling TaxaAmortisacao exactly as it stands; that one string names the schema
        /// column, the accessor lookup and the property's reads and writes.
        /// </summary>
        public struct Columns
        {
            public static string Pk_InventarioAlteracao = "Pk_InventarioAlteracao";
            public static string Fk_Inventario = "Fk_Inventario";
            public static string Fk_CodAlteracao = "Fk_CodAlteracao";
            public static string Data = "Data";
            public static string ValorAlteracao = "ValorAlteracao";
            public static string VidaUtil = "VidaUtil";
            public static string TaxaAmortisacao = "TaxaAmortisacao";
        }

        public int Pk_InventarioAlteracao { get { return GetColumnValue<int>(Columns.Pk_InventarioAlteracao); } set { SetColumnValue(Columns.Pk_InventarioAlteracao, value); } }
        public int Fk_Inventario { get { return GetColumnValue<int>(Columns.Fk_Inventario); } set { SetColumnValue(Columns.Fk_Inventario, value); } }
        /// <summary>
        /// Fk_CodAlteracao is a plain int, and the class reads no code row from it.
        /// </summary>
        public int Fk_CodAlteracao { get { return GetColumnValue<int>(Columns.Fk_CodAlteracao); } set { SetColumnValue(Columns.Fk_CodAlteracao, value); } }
        public DateTime Data { get { return GetColumnValue<DateTime>(Columns.Data); } set { SetColumnValue(Columns.Data, value); } }
        public double ValorAlteracao { get { return GetColumnValue<double>(Columns.ValorAlteracao); } set { SetColumnValue(Columns.ValorAlteracao, value); } }
        public int VidaUtil { get { return GetColumnValue<int>(Columns.VidaUtil); } set { SetColumnValue(Columns.VidaUtil, value); } }
        public double TaxaAmortisacao { get { return GetColumnValue<double>(Columns.TaxaAmortisacao); } set { SetColumnValue(Columns.TaxaAmortisacao, value); } }
    }

    public class I_InventarioAlteracaoCollection : BindingListEx<I_InventarioAlteracao> { }
}
