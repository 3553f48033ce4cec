/*
 * Maps I_Documento rows, each a named file stored with the record it belongs to, onto an
 * ActiveRecord. Schema lists the five columns, the properties get and set them through the names
 * in Columns, and the static …Column properties return single schema columns. Fk_Inventario holds
 * the owning record's key, and SubParteInventario names the part of that record as free text. Both
 * values are needed to pick out the documents of one part.
 */
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Documents attached to a part of an asset's record.
    /// </summary>
    public partial class I_Documento : ActiveRecord<I_Documento>
    {
        public I_Documento() { }
        public I_Documento(object keyID) { LoadByKey(keyID); }
        public I_Documento(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Documento is typed byte[], so the file content is held in the record itself rather than
        /// referred to by path.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_Documento", "Inventario",
            new TableSchema.TableColumn(Columns.Pk_Documento, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Fk_Inventario, typeof(int)),
            new TableSchema.TableColumn(Columns.SubParteInventario, typeof(string)),
            new TableSchema.TableColumn(Columns.NomeDocumento, typeof(string)),
            new TableSchema.TableColumn(Columns.Documento, typeof(byte[])));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn Pk_DocumentoColumn { get { return Schema.GetColumn(Columns.Pk_Documento); } }
        public static TableSchema.TableColumn Fk_InventarioColumn { get { return Schema.GetColumn(Columns.Fk_Inventario); } }
        public static TableSchema.TableColumn SubParteInventarioColumn { get { return Schema.GetColumn(Columns.SubParteInventario); } }
        public static TableSchema.TableColumn NomeDocumentoColumn { get { return Schema.GetColumn(Columns.NomeDocumento); } }
        public static TableSchema.TableColumn DocumentoColumn { get { return Schema.GetColumn(Columns.Documento); } }

        public struct Columns
        {
            public static string Pk_Documento = "Pk_Documento";
            public static string Fk_Inventario = "Fk_Inventario";
            public static string SubParteInventario = "SubParteInventario";
            public static string NomeDocumento = "NomeDocumento";
            public static string Documento = "Documento";
        }

        public int Pk_Documento { get { return GetColumnValue<int>(Columns.Pk_Documento); } set { SetColumnValue(Columns.Pk_Documento, value); } }
        public int Fk_Inventario { get { return GetColumnValue<int>(Columns.Fk_Inventario); } set { SetColumnValue(Columns.Fk_Inventario, value); } }
        /// <summary>
        /// A string rather than a key, so nothing in this class ties it to a fixed list of parts.
        /// </summary>
        public string SubParteInventario { get { return GetColumnValue<string>(Columns.SubParteInventario); } set { SetColumnValue(Columns.SubParteInventario, value); } }
        public string NomeDocumento { get { return GetColumnValue<string>(Columns.NomeDocumento); } set { SetColumnValue(Columns.NomeDocumento, value); } }
        /// <summary>
        /// Returns the bytes as stored. NomeDocumento is a separate column, so a file's name and
        /// its content are set through two properties.
        /// </summary>
        public byte[] Documento { get { return GetColumnValue<byte[]>(Columns.Documento); } set { SetColumnValue(Columns.Documento, value); } }
    }

    /// <summary>
    /// Named list type for several documents, with no members beyond BindingListEx.
    /// </summary>
    public class I_DocumentoCollection : BindingListEx<I_Documento> { }
}
