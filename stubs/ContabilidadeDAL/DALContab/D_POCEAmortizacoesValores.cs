// Stands in for the accounting program's data layer (ContabilidadeDAL, its SubSonic-generated
// table classes): only the columns Dradetix uses. Schema: ../Schema/Contabilidade.sql.
using SubSonic;

namespace ContabilidadeDAL.DALContab
{
    /// <summary>
    /// The per-asset values of a depreciation run.
    /// </summary>
    public partial class D_POCEAmortizacoesValores : ActiveRecord<D_POCEAmortizacoesValores>
    {
        public D_POCEAmortizacoesValores() { }
        public D_POCEAmortizacoesValores(object keyID) { LoadByKey(keyID); }
        public D_POCEAmortizacoesValores(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = new TableSchema.Table("D_POCEAmortizacoesValores", "SubsonicProviderContabilidade",
            new TableSchema.TableColumn(Columns.PK_POCEAmortizacoesValores, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.FK_POCEAmortizacoes, typeof(int)),
            new TableSchema.TableColumn(Columns.FkInventario, typeof(int)),
            new TableSchema.TableColumn(Columns.NumInventario, typeof(int)),
            new TableSchema.TableColumn(Columns.ClPatrimonial, typeof(string)),
            new TableSchema.TableColumn(Columns.ContaAmort, typeof(string)),
            new TableSchema.TableColumn(Columns.ContaSNC, typeof(string)),
            new TableSchema.TableColumn(Columns.CodNivel5, typeof(string)),
            new TableSchema.TableColumn(Columns.Valor, typeof(double)),
            new TableSchema.TableColumn(Columns.AmortAnoAnterior, typeof(double)),
            new TableSchema.TableColumn(Columns.AmortMesAnterior, typeof(double)),
            new TableSchema.TableColumn(Columns.AmortMesCorrente, typeof(double)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn PK_POCEAmortizacoesValoresColumn { get { return Schema.GetColumn(Columns.PK_POCEAmortizacoesValores); } }
        public static TableSchema.TableColumn FK_POCEAmortizacoesColumn { get { return Schema.GetColumn(Columns.FK_POCEAmortizacoes); } }
        public static TableSchema.TableColumn FkInventarioColumn { get { return Schema.GetColumn(Columns.FkInventario); } }
        public static TableSchema.TableColumn NumInventarioColumn { get { return Schema.GetColumn(Columns.NumInventario); } }
        public static TableSchema.TableColumn ClPatrimonialColumn { get { return Schema.GetColumn(Columns.ClPatrimonial); } }
        public static TableSchema.TableColumn ContaAmortColumn { get { return Schema.GetColumn(Columns.ContaAmort); } }
        public static TableSchema.TableColumn ContaSNCColumn { get { return Schema.GetColumn(Columns.ContaSNC); } }
        public static TableSchema.TableColumn CodNivel5Column { get { return Schema.GetColumn(Columns.CodNivel5); } }
        public static TableSchema.TableColumn ValorColumn { get { return Schema.GetColumn(Columns.Valor); } }
        public static TableSchema.TableColumn AmortAnoAnteriorColumn { get { return Schema.GetColumn(Columns.AmortAnoAnterior); } }
        public static TableSchema.TableColumn AmortMesAnteriorColumn { get { return Schema.GetColumn(Columns.AmortMesAnterior); } }
        public static TableSchema.TableColumn AmortMesCorrenteColumn { get { return Schema.GetColumn(Columns.AmortMesCorrente); } }

        public struct Columns
        {
            public static string PK_POCEAmortizacoesValores = "PK_POCEAmortizacoesValores";
            public static string FK_POCEAmortizacoes = "FK_POCEAmortizacoes";
            public static string FkInventario = "FkInventario";
            public static string NumInventario = "NumInventario";
            public static string ClPatrimonial = "ClPatrimonial";
            public static string ContaAmort = "ContaAmort";
            public static string ContaSNC = "ContaSNC";
            public static string CodNivel5 = "CodNivel5";
            public static string Valor = "Valor";
            public static string AmortAnoAnterior = "AmortAnoAnterior";
            public static string AmortMesAnterior = "AmortMesAnterior";
            public static string AmortMesCorrente = "AmortMesCorrente";
        }

        public int PK_POCEAmortizacoesValores { get { return GetColumnValue<int>(Columns.PK_POCEAmortizacoesValores); } set { SetColumnValue(Columns.PK_POCEAmortizacoesValores, value); } }
        public int FK_POCEAmortizacoes { get { return GetColumnValue<int>(Columns.FK_POCEAmortizacoes); } set { SetColumnValue(Columns.FK_POCEAmortizacoes, value); } }
        public int FkInventario { get { return GetColumnValue<int>(Columns.FkInventario); } set { SetColumnValue(Columns.FkInventario, value); } }
        public int NumInventario { get { return GetColumnValue<int>(Columns.NumInventario); } set { SetColumnValue(Columns.NumInventario, value); } }
        public string ClPatrimonial { get { return GetColumnValue<string>(Columns.ClPatrimonial); } set { SetColumnValue(Columns.ClPatrimonial, value); } }
        public string ContaAmort { get { return GetColumnValue<string>(Columns.ContaAmort); } set { SetColumnValue(Columns.ContaAmort, value); } }
        public string ContaSNC { get { return GetColumnValue<string>(Columns.ContaSNC); } set { SetColumnValue(Columns.ContaSNC, value); } }
        public string CodNivel5 { get { return GetColumnValue<string>(Columns.CodNivel5); } set { SetColumnValue(Columns.CodNivel5, value); } }
        public double Valor { get { return GetColumnValue<double>(Columns.Valor); } set { SetColumnValue(Columns.Valor, value); } }
        public double AmortAnoAnterior { get { return GetColumnValue<double>(Columns.AmortAnoAnterior); } set { SetColumnValue(Columns.AmortAnoAnterior, value); } }
        public double AmortMesAnterior { get { return GetColumnValue<double>(Columns.AmortMesAnterior); } set { SetColumnValue(Columns.AmortMesAnterior, value); } }
        public double AmortMesCorrente { get { return GetColumnValue<double>(Columns.AmortMesCorrente); } set { SetColumnValue(Columns.AmortMesCorrente, value); } }
    }

    public class D_POCEAmortizacoesValoresCollection : BindingListEx<D_POCEAmortizacoesValores> { }
}
