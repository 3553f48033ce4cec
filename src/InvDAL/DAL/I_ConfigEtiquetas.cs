using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Label settings; row 1 is the fixed record that holds the logo.
    /// </summary>
    public partial class I_ConfigEtiquetas : ActiveRecord<I_ConfigEtiquetas>
    {
        public I_ConfigEtiquetas() { }
        public I_ConfigEtiquetas(object keyID) { LoadByKey(keyID); }
        public I_ConfigEtiquetas(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_ConfigEtiquetas", "Inventario",
            new TableSchema.TableColumn(Columns.PK_ConfigEtiquetas, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Logotipo, typeof(byte[])));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn PK_ConfigEtiquetasColumn { get { return Schema.GetColumn(Columns.PK_ConfigEtiquetas); } }
        public static TableSchema.TableColumn LogotipoColumn { get { return Schema.GetColumn(Columns.Logotipo); } }

        public struct Columns
        {
            public static string PK_ConfigEtiquetas = "PK_ConfigEtiquetas";
            public static string Logotipo = "Logotipo";
        }

        public int PK_ConfigEtiquetas { get { return GetColumnValue<int>(Columns.PK_ConfigEtiquetas); } set { SetColumnValue(Columns.PK_ConfigEtiquetas, value); } }
        public byte[] Logotipo { get { return GetColumnValue<byte[]>(Columns.Logotipo); } set { SetColumnValue(Columns.Logotipo, value); } }
    }

    public class I_ConfigEtiquetasCollection : BindingListEx<I_ConfigEtiquetas> { }
}
