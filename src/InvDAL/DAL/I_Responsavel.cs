/*
 * Maps manager rows of I_Responsavel onto an ActiveRecord object. A manager has a name, a NIF kept
 * as text, and a link to a user account (Fk_Utilizador). The static Schema declares the four
 * columns, and GetSchema hands it to the base class. Each property reads or writes its column
 * through the Columns names.
 */
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// People responsible for assets (managers), optionally linked to a user account.
    /// </summary>
    public partial class I_Responsavel : ActiveRecord<I_Responsavel>
    {
        public I_Responsavel() { }
        public I_Responsavel(object keyID) { LoadByKey(keyID); }
        public I_Responsavel(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Shared by all instances. The key column is spelled Pk_Responsavel, unlike the PK_ prefix
        /// used in most tables here, and queries must use that exact name.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_Responsavel", "Inventario",
            new TableSchema.TableColumn(Columns.Pk_Responsavel, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Nome, typeof(string)),
            new TableSchema.TableColumn(Columns.NIF, typeof(string)),
            new TableSchema.TableColumn(Columns.Fk_Utilizador, typeof(int)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn Pk_ResponsavelColumn { get { return Schema.GetColumn(Columns.Pk_Responsavel); } }
        public static TableSchema.TableColumn NomeColumn { get { return Schema.GetColumn(Columns.Nome); } }
        public static TableSchema.TableColumn NIFColumn { get { return Schema.GetColumn(Columns.NIF); } }
        public static TableSchema.TableColumn Fk_UtilizadorColumn { get { return Schema.GetColumn(Columns.Fk_Utilizador); } }

        public struct Columns
        {
            public static string Pk_Responsavel = "Pk_Responsavel";
            public static string Nome = "Nome";
            /// <summary>
            /// NIF is text, not a number, so leading zeros survive.
            /// </summary>
            public static string NIF = "NIF";
            public static string Fk_Utilizador = "Fk_Utilizador";
        }

        public int Pk_Responsavel { get { return GetColumnValue<int>(Columns.Pk_Responsavel); } set { SetColumnValue(Columns.Pk_Responsavel, value); } }
        public string Nome { get { return GetColumnValue<string>(Columns.Nome); } set { SetColumnValue(Columns.Nome, value); } }
        public string NIF { get { return GetColumnValue<string>(Columns.NIF); } set { SetColumnValue(Columns.NIF, value); } }
        /// <summary>
        /// Fk_Utilizador is a plain int, so a manager without an account still reads as some int
        /// value. Which value means "no account" is not set here.
        /// </summary>
        public int Fk_Utilizador { get { return GetColumnValue<int>(Columns.Fk_Utilizador); } set { SetColumnValue(Columns.Fk_Utilizador, value); } }
    }

    public class I_ResponsavelCollection : BindingListEx<I_Responsavel> { }
}
