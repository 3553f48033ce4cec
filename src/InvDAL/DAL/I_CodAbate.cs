/*
 * Maps rows of the I_CodAbate table, each an int key plus a Codigo and Designacao string pair,
 * onto an ActiveRecord class. Its properties read and write values through the names held in
 * Columns, and I_CodAbateCollection holds lists of these records.
 */
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Write-off codes ('01'…'08').
    /// </summary>
    public partial class I_CodAbate : ActiveRecord<I_CodAbate>
    {
        public I_CodAbate() { }
        /// <summary>
        /// Expects the int key Pk_CodAbate, not the code text.
        /// </summary>
        public I_CodAbate(object keyID) { LoadByKey(keyID); }
        /// <summary>
        /// To find an entry by its code instead of its key, pass Columns.Codigo and the code
        /// string.
        /// </summary>
        public I_CodAbate(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_CodAbate", "Inventario",
            new TableSchema.TableColumn(Columns.Pk_CodAbate, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Codigo, typeof(string)),
            new TableSchema.TableColumn(Columns.Designacao, typeof(string)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn Pk_CodAbateColumn { get { return Schema.GetColumn(Columns.Pk_CodAbate); } }
        public static TableSchema.TableColumn CodigoColumn { get { return Schema.GetColumn(Columns.Codigo); } }
        public static TableSchema.TableColumn DesignacaoColumn { get { return Schema.GetColumn(Columns.Designacao); } }

        public struct Columns
        {
            public static string Pk_CodAbate = "Pk_CodAbate";
            public static string Codigo = "Codigo";
            public static string Designacao = "Designacao";
        }

        public int Pk_CodAbate { get { return GetColumnValue<int>(Columns.Pk_CodAbate); } set { SetColumnValue(Columns.Pk_CodAbate, value); } }
        /// <summary>
        /// Held as a string, separate from the int key; nothing in this class interprets it.
        /// </summary>
        public string Codigo { get { return GetColumnValue<string>(Columns.Codigo); } set { SetColumnValue(Columns.Codigo, value); } }
        public string Designacao { get { return GetColumnValue<string>(Columns.Designacao); } set { SetColumnValue(Columns.Designacao, value); } }
    }

    public class I_CodAbateCollection : BindingListEx<I_CodAbate> { }
}
