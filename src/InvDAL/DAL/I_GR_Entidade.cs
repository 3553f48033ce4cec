using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// An entity seen through the name FMapaInv.cs gives it: the same table as I_Entidade
    /// (InventarioService.CarregaEntidadePorPk returns an I_Entidade, which converts to this).
    /// </summary>
    public partial class I_GR_Entidade : ActiveRecord<I_GR_Entidade>
    {
        public I_GR_Entidade() { }
        public I_GR_Entidade(object keyID) { LoadByKey(keyID); }
        public I_GR_Entidade(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_Entidade", "Inventario",
            new TableSchema.TableColumn(Columns.PK_Entidade, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.NomeEntidade, typeof(string)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn PK_EntidadeColumn { get { return Schema.GetColumn(Columns.PK_Entidade); } }
        public static TableSchema.TableColumn NomeEntidadeColumn { get { return Schema.GetColumn(Columns.NomeEntidade); } }

        public struct Columns
        {
            public static string PK_Entidade = "PK_Entidade";
            public static string NomeEntidade = "NomeEntidade";
        }

        public int PK_Entidade { get { return GetColumnValue<int>(Columns.PK_Entidade); } set { SetColumnValue(Columns.PK_Entidade, value); } }
        public string NomeEntidade { get { return GetColumnValue<string>(Columns.NomeEntidade); } set { SetColumnValue(Columns.NomeEntidade, value); } }

        /// <summary>
        /// The same row read again by its key; an unsaved entity (or none) gives an unsaved copy
        /// of its values.
        /// </summary>
        public static implicit operator I_GR_Entidade(I_Entidade e)
        {
            if (e == null)
                return null;
            if (!e.IsNew)
            {
                var lida = new I_GR_Entidade(e.PK_Entidade);
                if (!lida.IsNew)
                    return lida;
            }
            return new I_GR_Entidade { PK_Entidade = e.PK_Entidade, NomeEntidade = e.NomeEntidade };
        }
    }
}
