/*
 * Maps the I_Fornecedor table, one supplier per row, onto an ActiveRecord with a key, a Nome and a
 * NIF. Schema describes these three columns, and GetSchema hands it to the base class. The
 * properties and the static …Column lookups go through the names in Columns.
 */
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Suppliers.
    /// </summary>
    public partial class I_Fornecedor : ActiveRecord<I_Fornecedor>
    {
        public I_Fornecedor() { }
        public I_Fornecedor(object keyID) { LoadByKey(keyID); }
        /// <summary>
        /// Passing Columns.NIF and a tax number loads a supplier by that number instead of by key.
        /// </summary>
        public I_Fornecedor(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// NIF is typed as string rather than a number, so leading zeros and any formatting are
        /// kept as entered.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_Fornecedor", "Inventario",
            new TableSchema.TableColumn(Columns.Pk_Fornecedor, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Nome, typeof(string)),
            new TableSchema.TableColumn(Columns.NIF, typeof(string)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn Pk_FornecedorColumn { get { return Schema.GetColumn(Columns.Pk_Fornecedor); } }
        public static TableSchema.TableColumn NomeColumn { get { return Schema.GetColumn(Columns.Nome); } }
        public static TableSchema.TableColumn NIFColumn { get { return Schema.GetColumn(Columns.NIF); } }

        public struct Columns
        {
            public static string Pk_Fornecedor = "Pk_Fornecedor";
            public static string Nome = "Nome";
            public static string NIF = "NIF";
        }

        public int Pk_Fornecedor { get { return GetColumnValue<int>(Columns.Pk_Fornecedor); } set { SetColumnValue(Columns.Pk_Fornecedor, value); } }
        public string Nome { get { return GetColumnValue<string>(Columns.Nome); } set { SetColumnValue(Columns.Nome, value); } }
        public string NIF { get { return GetColumnValue<string>(Columns.NIF); } set { SetColumnValue(Columns.NIF, value); } }
    }

    /// <summary>
    /// Named list type for suppliers, with no members beyond BindingListEx.
    /// </summary>
    public class I_FornecedorCollection : BindingListEx<I_Fornecedor> { }
}
