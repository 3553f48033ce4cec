/*
 * Maps the I_Imagem table onto an ActiveRecord whose Schema names the Imagens store instead of the
 * Inventario store used by the other tables here. A row holds the picture bytes in Imagem, with
 * CreatedOn and ModifiedOn beside them. Schema and Columns list all four columns, but this part of
 * the class gives typed properties and static lookups only for the key and Imagem.
 */
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Asset photos, in the images database; I_Inventario.FK_Imagem points at the asset's own.
    /// </summary>
    public partial class I_Imagem : ActiveRecord<I_Imagem>
    {
        public I_Imagem() { }
        public I_Imagem(object keyID) { LoadByKey(keyID); }
        public I_Imagem(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_Imagem", "Imagens",
            new TableSchema.TableColumn(Columns.Pk_Imagem, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Imagem, typeof(byte[])),
            new TableSchema.TableColumn(Columns.CreatedOn, typeof(System.DateTime)),
            new TableSchema.TableColumn(Columns.ModifiedOn, typeof(System.DateTime)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn Pk_ImagemColumn { get { return Schema.GetColumn(Columns.Pk_Imagem); } }
        public static TableSchema.TableColumn ImagemColumn { get { return Schema.GetColumn(Columns.Imagem); } }

        public struct Columns
        {
            public static string Pk_Imagem = "Pk_Imagem";
            public static string Imagem = "Imagem";
            public static string CreatedOn = "CreatedOn";
            public static string ModifiedOn = "ModifiedOn";
        }

        public int Pk_Imagem { get { return GetColumnValue<int>(Columns.Pk_Imagem); } set { SetColumnValue(Columns.Pk_Imagem, value); } }
        /// <summary>
        /// Returns the whole picture as byte[]; CreatedOn and ModifiedOn are reached by name
        /// through Columns.
        /// </summary>
        public byte[] Imagem { get { return GetColumnValue<byte[]>(Columns.Imagem); } set { SetColumnValue(Columns.Imagem, value); } }
    }
}
