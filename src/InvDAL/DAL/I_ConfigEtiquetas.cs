/*
 * Maps rows of the I_ConfigEtiquetas table onto an ActiveRecord class. Each row holds a logo image
 * as bytes and a set of numeric layout values and switches. Schema, the Columns names and the
 * properties share the same name strings. Only the key and the logo have static TableColumn
 * accessors; every other column is reached through its Columns name or its property.
 * I_ConfigEtiquetasCollection holds lists of rows.
 */
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Label settings; row 1 is the fixed record that holds the logo and the layout printed last.
    /// </summary>
    public partial class I_ConfigEtiquetas : ActiveRecord<I_ConfigEtiquetas>
    {
        public I_ConfigEtiquetas() { }
        /// <summary>
        /// Loads by the int key PK_ConfigEtiquetas, for example new I_ConfigEtiquetas(1) for the
        /// row with key 1.
        /// </summary>
        public I_ConfigEtiquetas(object keyID) { LoadByKey(keyID); }
        public I_ConfigEtiquetas(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Logotipo is declared as byte[], so the logo is stored as raw bytes. Schema declares no
        /// image format, and this class neither checks nor converts one.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_ConfigEtiquetas", "Inventario",
            new TableSchema.TableColumn(Columns.PK_ConfigEtiquetas, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Logotipo, typeof(byte[])),
            new TableSchema.TableColumn(Columns.Altura, typeof(double)),
            new TableSchema.TableColumn(Columns.NColunas, typeof(int)),
            new TableSchema.TableColumn(Columns.MargemEsquerda, typeof(double)),
            new TableSchema.TableColumn(Columns.MargemDireita, typeof(double)),
            new TableSchema.TableColumn(Columns.MargemSuperior, typeof(double)),
            new TableSchema.TableColumn(Columns.MargemInferior, typeof(double)),
            new TableSchema.TableColumn(Columns.LegendaNoCodigo, typeof(bool)),
            new TableSchema.TableColumn(Columns.LarguraPagina_mm, typeof(double)),
            new TableSchema.TableColumn(Columns.EspacamentoVertical, typeof(double)),
            new TableSchema.TableColumn(Columns.Todos, typeof(bool)),
            new TableSchema.TableColumn(Columns.MostrarLocal, typeof(bool)),
            new TableSchema.TableColumn(Columns.TamanhoTexto_pt, typeof(double)),
            new TableSchema.TableColumn(Columns.EspacamentoHorizontal, typeof(double)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        /// <summary>
        /// Only these two static accessors exist; for the other columns, use the strings in
        /// Columns.
        /// </summary>
        public static TableSchema.TableColumn PK_ConfigEtiquetasColumn { get { return Schema.GetColumn(Columns.PK_ConfigEtiquetas); } }
        public static TableSchema.TableColumn LogotipoColumn { get { return Schema.GetColumn(Columns.Logotipo); } }

        public struct Columns
        {
            public static string PK_ConfigEtiquetas = "PK_ConfigEtiquetas";
            public static string Logotipo = "Logotipo";
            public static string Altura = "Altura";
            public static string NColunas = "NColunas";
            public static string MargemEsquerda = "MargemEsquerda";
            public static string MargemDireita = "MargemDireita";
            public static string MargemSuperior = "MargemSuperior";
            public static string MargemInferior = "MargemInferior";
            public static string LegendaNoCodigo = "LegendaNoCodigo";
            public static string LarguraPagina_mm = "LarguraPagina_mm";
            public static string EspacamentoVertical = "EspacamentoVertical";
            public static string Todos = "Todos";
            public static string MostrarLocal = "MostrarLocal";
            public static string TamanhoTexto_pt = "TamanhoTexto_pt";
            public static string EspacamentoHorizontal = "EspacamentoHorizontal";
        }

        public int PK_ConfigEtiquetas { get { return GetColumnValue<int>(Columns.PK_ConfigEtiquetas); } set { SetColumnValue(Columns.PK_ConfigEtiquetas, value); } }
        /// <summary>
        /// Returns the stored bytes as an array; this class does no decoding or resizing.
        /// </summary>
        public byte[] Logotipo { get { return GetColumnValue<byte[]>(Columns.Logotipo); } set { SetColumnValue(Columns.Logotipo, value); } }
        /// <summary>
        /// Altura, the four margins and the two spacings are plain doubles with no unit in their
        /// names, unlike LarguraPagina_mm and TamanhoTexto_pt; this class converts none of them.
        /// </summary>
        public double Altura { get { return GetColumnValue<double>(Columns.Altura); } set { SetColumnValue(Columns.Altura, value); } }
        /// <summary>
        /// An int with no range check here, so zero or a negative value is stored as given.
        /// </summary>
        public int NColunas { get { return GetColumnValue<int>(Columns.NColunas); } set { SetColumnValue(Columns.NColunas, value); } }
        public double MargemEsquerda { get { return GetColumnValue<double>(Columns.MargemEsquerda); } set { SetColumnValue(Columns.MargemEsquerda, value); } }
        public double MargemDireita { get { return GetColumnValue<double>(Columns.MargemDireita); } set { SetColumnValue(Columns.MargemDireita, value); } }
        public double MargemSuperior { get { return GetColumnValue<double>(Columns.MargemSuperior); } set { SetColumnValue(Columns.MargemSuperior, value); } }
        public double MargemInferior { get { return GetColumnValue<double>(Columns.MargemInferior); } set { SetColumnValue(Columns.MargemInferior, value); } }
        public bool LegendaNoCodigo { get { return GetColumnValue<bool>(Columns.LegendaNoCodigo); } set { SetColumnValue(Columns.LegendaNoCodigo, value); } }
        public double LarguraPagina_mm { get { return GetColumnValue<double>(Columns.LarguraPagina_mm); } set { SetColumnValue(Columns.LarguraPagina_mm, value); } }
        public double EspacamentoVertical { get { return GetColumnValue<double>(Columns.EspacamentoVertical); } set { SetColumnValue(Columns.EspacamentoVertical, value); } }
        public bool Todos { get { return GetColumnValue<bool>(Columns.Todos); } set { SetColumnValue(Columns.Todos, value); } }
        public bool MostrarLocal { get { return GetColumnValue<bool>(Columns.MostrarLocal); } set { SetColumnValue(Columns.MostrarLocal, value); } }
        public double TamanhoTexto_pt { get { return GetColumnValue<double>(Columns.TamanhoTexto_pt); } set { SetColumnValue(Columns.TamanhoTexto_pt, value); } }
        public double EspacamentoHorizontal { get { return GetColumnValue<double>(Columns.EspacamentoHorizontal); } set { SetColumnValue(Columns.EspacamentoHorizontal, value); } }
    }

    public class I_ConfigEtiquetasCollection : BindingListEx<I_ConfigEtiquetas> { }
}
