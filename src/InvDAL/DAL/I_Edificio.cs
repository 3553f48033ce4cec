/*
 * Maps the I_Edificio table to an ActiveRecord with three columns: the key, a description and the
 * int Fk_Entidade that holds the key of the owning entity. Schema describes the columns and
 * GetSchema returns it to the base class. The properties and the static …Column lookups both go
 * through the names in Columns.
 */
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Buildings of an entity.
    /// </summary>
    public partial class I_Edificio : ActiveRecord<I_Edificio>
    {
        public I_Edificio() { }
        public I_Edificio(object keyID) { LoadByKey(keyID); }
        public I_Edificio(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_Edificio", "Inventario",
            new TableSchema.TableColumn(Columns.PK_Edificio, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Descricao, typeof(string)),
            new TableSchema.TableColumn(Columns.Fk_Entidade, typeof(int)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn PK_EdificioColumn { get { return Schema.GetColumn(Columns.PK_Edificio); } }
        public static TableSchema.TableColumn DescricaoColumn { get { return Schema.GetColumn(Columns.Descricao); } }
        public static TableSchema.TableColumn Fk_EntidadeColumn { get { return Schema.GetColumn(Columns.Fk_Entidade); } }

        public struct Columns
        {
            public static string PK_Edificio = "PK_Edificio";
            public static string Descricao = "Descricao";
            public static string Fk_Entidade = "Fk_Entidade";
        }

        public int PK_Edificio { get { return GetColumnValue<int>(Columns.PK_Edificio); } set { SetColumnValue(Columns.PK_Edificio, value); } }
        public string Descricao { get { return GetColumnValue<string>(Columns.Descricao); } set { SetColumnValue(Columns.Descricao, value); } }
        /// <summary>
        /// Plain int with no relation declared in Schema, so this class does not check it against
        /// I_Entidade.
        /// </summary>
        public int Fk_Entidade { get { return GetColumnValue<int>(Columns.Fk_Entidade); } set { SetColumnValue(Columns.Fk_Entidade, value); } }
    }

    /// <summary>
    /// Named list type for buildings, with no members beyond BindingListEx.
    /// </summary>
    public class I_EdificioCollection : BindingListEx<I_Edificio> { }
}
