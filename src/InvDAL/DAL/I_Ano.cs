/*
 * Maps I_Ano rows to records. Schema gives six columns, and the typed properties read and write
 * values under the Columns names. Ano holds the year number as an int, and Bloqueado holds a bool
 * for each year.
 */
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Civil/economic years; the selected one is I_Configuracao.Fk_Ano.
    /// </summary>
    public partial class I_Ano : ActiveRecord<I_Ano>
    {
        public I_Ano() { }
        /// <summary>
        /// Loads by Pk_Ano, the key column, which is separate from the Ano column; to load a given
        /// year number, use the column constructor with Columns.Ano.
        /// </summary>
        public I_Ano(object keyID) { LoadByKey(keyID); }
        public I_Ano(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_Ano", "Inventario",
            new TableSchema.TableColumn(Columns.Pk_Ano, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Ano, typeof(int)),
            new TableSchema.TableColumn(Columns.Bloqueado, typeof(bool)),
            new TableSchema.TableColumn(Columns.Fk_AnoLog, typeof(string)),
            new TableSchema.TableColumn(Columns.ModifiedBy, typeof(string)),
            new TableSchema.TableColumn(Columns.ModifiedOn, typeof(System.DateTime)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn Pk_AnoColumn { get { return Schema.GetColumn(Columns.Pk_Ano); } }
        public static TableSchema.TableColumn AnoColumn { get { return Schema.GetColumn(Columns.Ano); } }
        public static TableSchema.TableColumn BloqueadoColumn { get { return Schema.GetColumn(Columns.Bloqueado); } }
        public static TableSchema.TableColumn Fk_AnoLogColumn { get { return Schema.GetColumn(Columns.Fk_AnoLog); } }

        public struct Columns
        {
            public static string Pk_Ano = "Pk_Ano";
            public static string Ano = "Ano";
            public static string Bloqueado = "Bloqueado";
            public static string Fk_AnoLog = "Fk_AnoLog";
            public static string ModifiedBy = "ModifiedBy";
            public static string ModifiedOn = "ModifiedOn";
        }

        public int Pk_Ano { get { return GetColumnValue<int>(Columns.Pk_Ano); } set { SetColumnValue(Columns.Pk_Ano, value); } }
        public int Ano { get { return GetColumnValue<int>(Columns.Ano); } set { SetColumnValue(Columns.Ano, value); } }
        /// <summary>
        /// A plain bool on the record; nothing in this class blocks edits when it is set.
        /// </summary>
        public bool Bloqueado { get { return GetColumnValue<bool>(Columns.Bloqueado); } set { SetColumnValue(Columns.Bloqueado, value); } }
        /// <summary>
        /// A string, read and written as text, unlike the int key columns of the other tables
        /// shown.
        /// </summary>
        public string Fk_AnoLog { get { return GetColumnValue<string>(Columns.Fk_AnoLog); } set { SetColumnValue(Columns.Fk_AnoLog, value); } }
    }

    /// <summary>
    /// Names the bindable list type for years; it adds no members.
    /// </summary>
    public class I_AnoCollection : BindingListEx<I_Ano> { }
}
