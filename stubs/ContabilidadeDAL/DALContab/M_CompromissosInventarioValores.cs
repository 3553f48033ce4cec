// Stands in for the accounting program's data layer (ContabilidadeDAL, its SubSonic-generated
// table classes): only the columns Dradetix uses. Schema: ../Schema/Contabilidade.sql.
using SubSonic;

namespace ContabilidadeDAL.DALContab
{
    /// <summary>
    /// The asset lines of a commitment. PK_EncargoProduto is not the key: the program marks lines with -1 and deletes by it.
    /// </summary>
    public partial class M_CompromissosInventarioValores : ActiveRecord<M_CompromissosInventarioValores>
    {
        public M_CompromissosInventarioValores() { }
        public M_CompromissosInventarioValores(object keyID) { LoadByKey(keyID); }
        public M_CompromissosInventarioValores(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// The schema declares only these ten columns. PK_CompromissosInventarioValores is the only
        /// one flagged as a key, so any other column of the real table cannot be reached through
        /// this stub.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("M_CompromissosInventarioValores", "SubsonicProviderContabilidade",
            new TableSchema.TableColumn(Columns.PK_CompromissosInventarioValores, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.FK_CompromissosInventario, typeof(int)),
            new TableSchema.TableColumn(Columns.PK_EncargoProduto, typeof(int)),
            new TableSchema.TableColumn(Columns.NumInv, typeof(int)),
            new TableSchema.TableColumn(Columns.FkInv, typeof(int)),
            new TableSchema.TableColumn(Columns.ClPatrimonial, typeof(string)),
            new TableSchema.TableColumn(Columns.NomeProduto, typeof(string)),
            new TableSchema.TableColumn(Columns.PrecoSIva, typeof(double)),
            new TableSchema.TableColumn(Columns.QT, typeof(int)),
            new TableSchema.TableColumn(Columns.ValorIva, typeof(double)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn PK_CompromissosInventarioValoresColumn { get { return Schema.GetColumn(Columns.PK_CompromissosInventarioValores); } }
        public static TableSchema.TableColumn FK_CompromissosInventarioColumn { get { return Schema.GetColumn(Columns.FK_CompromissosInventario); } }
        public static TableSchema.TableColumn PK_EncargoProdutoColumn { get { return Schema.GetColumn(Columns.PK_EncargoProduto); } }
        public static TableSchema.TableColumn NumInvColumn { get { return Schema.GetColumn(Columns.NumInv); } }
        public static TableSchema.TableColumn FkInvColumn { get { return Schema.GetColumn(Columns.FkInv); } }
        public static TableSchema.TableColumn ClPatrimonialColumn { get { return Schema.GetColumn(Columns.ClPatrimonial); } }
        public static TableSchema.TableColumn NomeProdutoColumn { get { return Schema.GetColumn(Columns.NomeProduto); } }
        public static TableSchema.TableColumn PrecoSIvaColumn { get { return Schema.GetColumn(Columns.PrecoSIva); } }
        public static TableSchema.TableColumn QTColumn { get { return Schema.GetColumn(Columns.QT); } }
        public static TableSchema.TableColumn ValorIvaColumn { get { return Schema.GetColumn(Columns.ValorIva); } }

        public struct Columns
        {
            public static string PK_CompromissosInventarioValores = "PK_CompromissosInventarioValores";
            public static string FK_CompromissosInventario = "FK_CompromissosInventario";
            public static string PK_EncargoProduto = "PK_EncargoProduto";
            public static string NumInv = "NumInv";
            public static string FkInv = "FkInv";
            public static string ClPatrimonial = "ClPatrimonial";
            public static string NomeProduto = "NomeProduto";
            public static string PrecoSIva = "PrecoSIva";
            public static string QT = "QT";
            public static string ValorIva = "ValorIva";
        }

        public int PK_CompromissosInventarioValores { get { return GetColumnValue<int>(Columns.PK_CompromissosInventarioValores); } set { SetColumnValue(Columns.PK_CompromissosInventarioValores, value); } }
        public int FK_CompromissosInventario { get { return GetColumnValue<int>(Columns.FK_CompromissosInventario); } set { SetColumnValue(Columns.FK_CompromissosInventario, value); } }
        public int PK_EncargoProduto { get { return GetColumnValue<int>(Columns.PK_EncargoProduto); } set { SetColumnValue(Columns.PK_EncargoProduto, value); } }
        public int NumInv { get { return GetColumnValue<int>(Columns.NumInv); } set { SetColumnValue(Columns.NumInv, value); } }
        public int FkInv { get { return GetColumnValue<int>(Columns.FkInv); } set { SetColumnValue(Columns.FkInv, value); } }
        public string ClPatrimonial { get { return GetColumnValue<string>(Columns.ClPatrimonial); } set { SetColumnValue(Columns.ClPatrimonial, value); } }
        public string NomeProduto { get { return GetColumnValue<string>(Columns.NomeProduto); } set { SetColumnValue(Columns.NomeProduto, value); } }
        public double PrecoSIva { get { return GetColumnValue<double>(Columns.PrecoSIva); } set { SetColumnValue(Columns.PrecoSIva, value); } }
        public int QT { get { return GetColumnValue<int>(Columns.QT); } set { SetColumnValue(Columns.QT, value); } }
        public double ValorIva { get { return GetColumnValue<double>(Columns.ValorIva); } set { SetColumnValue(Columns.ValorIva, value); } }
    }

    public class M_CompromissosInventarioValoresCollection : BindingListEx<M_CompromissosInventarioValores> { }
}
