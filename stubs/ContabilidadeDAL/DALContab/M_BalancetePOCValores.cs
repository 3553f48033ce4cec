// Stands in for the accounting program's data layer (ContabilidadeDAL, its SubSonic-generated
// table classes): only the columns Dradetix uses. Schema: ../Schema/Contabilidade.sql.
using SubSonic;

namespace ContabilidadeDAL.DALContab
{
    /// <summary>
    /// The per-account lines of a trial balance.
    /// </summary>
    public partial class M_BalancetePOCValores : ActiveRecord<M_BalancetePOCValores>
    {
        public M_BalancetePOCValores() { }
        public M_BalancetePOCValores(object keyID) { LoadByKey(keyID); }
        public M_BalancetePOCValores(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = new TableSchema.Table("M_BalancetePOCValores", "SubsonicProviderContabilidade",
            new TableSchema.TableColumn(Columns.PK_BalancetePOCValor, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.FK_BalancetePOC, typeof(int)),
            new TableSchema.TableColumn(Columns.ContaPOC, typeof(string)),
            new TableSchema.TableColumn(Columns.Descricao, typeof(string)),
            new TableSchema.TableColumn(Columns.AnoAnteriorDebito, typeof(double)),
            new TableSchema.TableColumn(Columns.AnoAnteriorCredito, typeof(double)),
            new TableSchema.TableColumn(Columns.AcumuladoDebito, typeof(double)),
            new TableSchema.TableColumn(Columns.AcumuladoCredito, typeof(double)),
            new TableSchema.TableColumn(Columns.SaldoAnteriorDebito, typeof(double)),
            new TableSchema.TableColumn(Columns.SaldoAnteriorCredito, typeof(double)),
            new TableSchema.TableColumn(Columns.AtualDebito, typeof(double)),
            new TableSchema.TableColumn(Columns.AtualCredito, typeof(double)),
            new TableSchema.TableColumn(Columns.SaldoDebito, typeof(double)),
            new TableSchema.TableColumn(Columns.SaldoCredito, typeof(double)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn PK_BalancetePOCValorColumn { get { return Schema.GetColumn(Columns.PK_BalancetePOCValor); } }
        public static TableSchema.TableColumn FK_BalancetePOCColumn { get { return Schema.GetColumn(Columns.FK_BalancetePOC); } }
        public static TableSchema.TableColumn ContaPOCColumn { get { return Schema.GetColumn(Columns.ContaPOC); } }
        public static TableSchema.TableColumn DescricaoColumn { get { return Schema.GetColumn(Columns.Descricao); } }
        public static TableSchema.TableColumn AnoAnteriorDebitoColumn { get { return Schema.GetColumn(Columns.AnoAnteriorDebito); } }
        public static TableSchema.TableColumn AnoAnteriorCreditoColumn { get { return Schema.GetColumn(Columns.AnoAnteriorCredito); } }
        public static TableSchema.TableColumn AcumuladoDebitoColumn { get { return Schema.GetColumn(Columns.AcumuladoDebito); } }
        public static TableSchema.TableColumn AcumuladoCreditoColumn { get { return Schema.GetColumn(Columns.AcumuladoCredito); } }
        public static TableSchema.TableColumn SaldoAnteriorDebitoColumn { get { return Schema.GetColumn(Columns.SaldoAnteriorDebito); } }
        public static TableSchema.TableColumn SaldoAnteriorCreditoColumn { get { return Schema.GetColumn(Columns.SaldoAnteriorCredito); } }
        public static TableSchema.TableColumn AtualDebitoColumn { get { return Schema.GetColumn(Columns.AtualDebito); } }
        public static TableSchema.TableColumn AtualCreditoColumn { get { return Schema.GetColumn(Columns.AtualCredito); } }
        public static TableSchema.TableColumn SaldoDebitoColumn { get { return Schema.GetColumn(Columns.SaldoDebito); } }
        public static TableSchema.TableColumn SaldoCreditoColumn { get { return Schema.GetColumn(Columns.SaldoCredito); } }

        public struct Columns
        {
            public static string PK_BalancetePOCValor = "PK_BalancetePOCValor";
            public static string FK_BalancetePOC = "FK_BalancetePOC";
            public static string ContaPOC = "ContaPOC";
            public static string Descricao = "Descricao";
            public static string AnoAnteriorDebito = "AnoAnteriorDebito";
            public static string AnoAnteriorCredito = "AnoAnteriorCredito";
            public static string AcumuladoDebito = "AcumuladoDebito";
            public static string AcumuladoCredito = "AcumuladoCredito";
            public static string SaldoAnteriorDebito = "SaldoAnteriorDebito";
            public static string SaldoAnteriorCredito = "SaldoAnteriorCredito";
            public static string AtualDebito = "AtualDebito";
            public static string AtualCredito = "AtualCredito";
            public static string SaldoDebito = "SaldoDebito";
            public static string SaldoCredito = "SaldoCredito";
        }

        public int PK_BalancetePOCValor { get { return GetColumnValue<int>(Columns.PK_BalancetePOCValor); } set { SetColumnValue(Columns.PK_BalancetePOCValor, value); } }
        public int FK_BalancetePOC { get { return GetColumnValue<int>(Columns.FK_BalancetePOC); } set { SetColumnValue(Columns.FK_BalancetePOC, value); } }
        public string ContaPOC { get { return GetColumnValue<string>(Columns.ContaPOC); } set { SetColumnValue(Columns.ContaPOC, value); } }
        public string Descricao { get { return GetColumnValue<string>(Columns.Descricao); } set { SetColumnValue(Columns.Descricao, value); } }
        public double AnoAnteriorDebito { get { return GetColumnValue<double>(Columns.AnoAnteriorDebito); } set { SetColumnValue(Columns.AnoAnteriorDebito, value); } }
        public double AnoAnteriorCredito { get { return GetColumnValue<double>(Columns.AnoAnteriorCredito); } set { SetColumnValue(Columns.AnoAnteriorCredito, value); } }
        public double AcumuladoDebito { get { return GetColumnValue<double>(Columns.AcumuladoDebito); } set { SetColumnValue(Columns.AcumuladoDebito, value); } }
        public double AcumuladoCredito { get { return GetColumnValue<double>(Columns.AcumuladoCredito); } set { SetColumnValue(Columns.AcumuladoCredito, value); } }
        public double SaldoAnteriorDebito { get { return GetColumnValue<double>(Columns.SaldoAnteriorDebito); } set { SetColumnValue(Columns.SaldoAnteriorDebito, value); } }
        public double SaldoAnteriorCredito { get { return GetColumnValue<double>(Columns.SaldoAnteriorCredito); } set { SetColumnValue(Columns.SaldoAnteriorCredito, value); } }
        public double AtualDebito { get { return GetColumnValue<double>(Columns.AtualDebito); } set { SetColumnValue(Columns.AtualDebito, value); } }
        public double AtualCredito { get { return GetColumnValue<double>(Columns.AtualCredito); } set { SetColumnValue(Columns.AtualCredito, value); } }
        public double SaldoDebito { get { return GetColumnValue<double>(Columns.SaldoDebito); } set { SetColumnValue(Columns.SaldoDebito, value); } }
        public double SaldoCredito { get { return GetColumnValue<double>(Columns.SaldoCredito); } set { SetColumnValue(Columns.SaldoCredito, value); } }
    }

    public class M_BalancetePOCValoresCollection : BindingListEx<M_BalancetePOCValores> { }
}
