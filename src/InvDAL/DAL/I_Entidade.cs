/*
 * Maps the I_Entidade table to an ActiveRecord holding the key PK_Entidade, the full NomeEntidade
 * and a short Abreviatura. A building refers to a row here by storing that PK_Entidade in
 * I_Edificio.Fk_Entidade. Schema, the typed properties and the static …Column lookups all use the
 * names kept in Columns.
 */
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Entities owning the buildings.
    /// </summary>
    public partial class I_Entidade : ActiveRecord<I_Entidade>
    {
        public I_Entidade() { }
        public I_Entidade(object keyID) { LoadByKey(keyID); }
        public I_Entidade(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// The key carries both true flags like the key of I_Edificio; the two name columns are
        /// plain strings with no length given here.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_Entidade", "Inventario",
            new TableSchema.TableColumn(Columns.PK_Entidade, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.NomeEntidade, typeof(string)),
            new TableSchema.TableColumn(Columns.Abreviatura, typeof(string)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn PK_EntidadeColumn { get { return Schema.GetColumn(Columns.PK_Entidade); } }
        public static TableSchema.TableColumn NomeEntidadeColumn { get { return Schema.GetColumn(Columns.NomeEntidade); } }
        public static TableSchema.TableColumn AbreviaturaColumn { get { return Schema.GetColumn(Columns.Abreviatura); } }

        public struct Columns
        {
            public static string PK_Entidade = "PK_Entidade";
            public static string NomeEntidade = "NomeEntidade";
            public static string Abreviatura = "Abreviatura";
        }

        public int PK_Entidade { get { return GetColumnValue<int>(Columns.PK_Entidade); } set { SetColumnValue(Columns.PK_Entidade, value); } }
        public string NomeEntidade { get { return GetColumnValue<string>(Columns.NomeEntidade); } set { SetColumnValue(Columns.NomeEntidade, value); } }
        public string Abreviatura { get { return GetColumnValue<string>(Columns.Abreviatura); } set { SetColumnValue(Columns.Abreviatura, value); } }
    }

    /// <summary>
    /// Named list type for entities, with no members beyond BindingListEx.
    /// </summary>
    public class I_EntidadeCollection : BindingListEx<I_Entidade> { }
}
