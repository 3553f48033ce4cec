/*
 * Maps the write-off table onto a SubSonic ActiveRecord in the same way as I_Inventario. The
 * static Schema declares each column's name and type, Columns supplies the names, and each
 * property reads or writes its column by that name. Fk_Inventario holds the asset's key as a plain
 * int, so the link to an I_Inventario row is only a stored number; nothing here loads that record.
 */
using System;
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// An asset's write-off (disposal): code, date, revenue and reason (one row per asset).
    /// </summary>
    public partial class I_InventarioAbate : ActiveRecord<I_InventarioAbate>
    {
        public I_InventarioAbate() { }
        /// <summary>
        /// LoadByKey looks up Pk_InventarioAbate, the write-off's own key. To find the write-off of
        /// asset 42, pass Columns.Fk_Inventario and 42 to the column constructor below instead.
        /// </summary>
        public I_InventarioAbate(object keyID) { LoadByKey(keyID); }
        public I_InventarioAbate(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Pk_InventarioAbate is the only column given the two extra true arguments. Receita is a
        /// double and ClassificacaoReceita is a separate string, and the class keeps no link
        /// between them.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_InventarioAbate", "Inventario",
            new TableSchema.TableColumn(Columns.Pk_InventarioAbate, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Fk_Inventario, typeof(int)),
            new TableSchema.TableColumn(Columns.Fk_CodAbate, typeof(int)),
            new TableSchema.TableColumn(Columns.Data, typeof(DateTime)),
            new TableSchema.TableColumn(Columns.Receita, typeof(double)),
            new TableSchema.TableColumn(Columns.ClassificacaoReceita, typeof(string)),
            new TableSchema.TableColumn(Columns.Fk_MotivoAbate, typeof(int)));
        /// <summary>
        /// Hands the shared static Schema to the base class.
        /// </summary>
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn Pk_InventarioAbateColumn { get { return Schema.GetColumn(Columns.Pk_InventarioAbate); } }
        public static TableSchema.TableColumn Fk_InventarioColumn { get { return Schema.GetColumn(Columns.Fk_Inventario); } }
        public static TableSchema.TableColumn Fk_CodAbateColumn { get { return Schema.GetColumn(Columns.Fk_CodAbate); } }
        public static TableSchema.TableColumn DataColumn { get { return Schema.GetColumn(Columns.Data); } }
        public static TableSchema.TableColumn ReceitaColumn { get { return Schema.GetColumn(Columns.Receita); } }
        public static TableSchema.TableColumn ClassificacaoReceitaColumn { get { return Schema.GetColumn(Columns.ClassificacaoReceita); } }
        public static TableSchema.TableColumn Fk_MotivoAbateColumn { get { return Schema.GetColumn(Columns.Fk_MotivoAbate); } }

        /// <summary>
        /// These names are shared by Schema, the accessors and the properties. Data here belongs to
        /// this table, distinct from I_Inventario.Columns.Data, though both hold the string "Data".
        /// </summary>
        public struct Columns
        {
            public static string Pk_InventarioAbate = "Pk_InventarioAbate";
            public static string Fk_Inventario = "Fk_Inventario";
            public static string Fk_CodAbate = "Fk_CodAbate";
            public static string Data = "Data";
            public static string Receita = "Receita";
            public static string ClassificacaoReceita = "ClassificacaoReceita";
            public static string Fk_MotivoAbate = "Fk_MotivoAbate";
        }

        public int Pk_InventarioAbate { get { return GetColumnValue<int>(Columns.Pk_InventarioAbate); } set { SetColumnValue(Columns.Pk_InventarioAbate, value); } }
        public int Fk_Inventario { get { return GetColumnValue<int>(Columns.Fk_Inventario); } set { SetColumnValue(Columns.Fk_Inventario, value); } }
        /// <summary>
        /// Fk_CodAbate and Fk_MotivoAbate are plain ints stored as given; no code or reason row is
        /// looked up here.
        /// </summary>
        public int Fk_CodAbate { get { return GetColumnValue<int>(Columns.Fk_CodAbate); } set { SetColumnValue(Columns.Fk_CodAbate, value); } }
        public DateTime Data { get { return GetColumnValue<DateTime>(Columns.Data); } set { SetColumnValue(Columns.Data, value); } }
        public double Receita { get { return GetColumnValue<double>(Columns.Receita); } set { SetColumnValue(Columns.Receita, value); } }
        public string ClassificacaoReceita { get { return GetColumnValue<string>(Columns.ClassificacaoReceita); } set { SetColumnValue(Columns.ClassificacaoReceita, value); } }
        public int Fk_MotivoAbate { get { return GetColumnValue<int>(Columns.Fk_MotivoAbate); } set { SetColumnValue(Columns.Fk_MotivoAbate, value); } }
    }

    public class I_InventarioAbateCollection : BindingListEx<I_InventarioAbate> { }
}
