/*
 * Maps the I_Estado table, one row per incident state, onto an ActiveRecord with a key, a short
 * Sigla and a Descricao. Schema, the typed properties and the static …Column lookups all use the
 * names in Columns.
 */
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Incident states; the code relies on the siglas RE (forwarded) and R (resolved).
    /// </summary>
    public partial class I_Estado : ActiveRecord<I_Estado>
    {
        public I_Estado() { }
        public I_Estado(object keyID) { LoadByKey(keyID); }
        /// <summary>
        /// Loading by Columns.Sigla, as in new I_Estado(I_Estado.Columns.Sigla, "R"), finds a state
        /// by its code rather than by its key.
        /// </summary>
        public I_Estado(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_Estado", "Inventario",
            new TableSchema.TableColumn(Columns.PK_Estado, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Sigla, typeof(string)),
            new TableSchema.TableColumn(Columns.Descricao, typeof(string)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn PK_EstadoColumn { get { return Schema.GetColumn(Columns.PK_Estado); } }
        public static TableSchema.TableColumn SiglaColumn { get { return Schema.GetColumn(Columns.Sigla); } }
        public static TableSchema.TableColumn DescricaoColumn { get { return Schema.GetColumn(Columns.Descricao); } }

        public struct Columns
        {
            public static string PK_Estado = "PK_Estado";
            public static string Sigla = "Sigla";
            public static string Descricao = "Descricao";
        }

        public int PK_Estado { get { return GetColumnValue<int>(Columns.PK_Estado); } set { SetColumnValue(Columns.PK_Estado, value); } }
        /// <summary>
        /// Sigla is a plain string, so the codes the code relies on must exist as rows for a lookup
        /// by Sigla to find anything.
        /// </summary>
        public string Sigla { get { return GetColumnValue<string>(Columns.Sigla); } set { SetColumnValue(Columns.Sigla, value); } }
        public string Descricao { get { return GetColumnValue<string>(Columns.Descricao); } set { SetColumnValue(Columns.Descricao, value); } }
    }

    /// <summary>
    /// Named list type for states, with no members beyond BindingListEx.
    /// </summary>
    public class I_EstadoCollection : BindingListEx<I_Estado> { }
}
