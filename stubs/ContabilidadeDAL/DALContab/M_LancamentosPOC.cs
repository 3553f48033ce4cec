// Stands in for the accounting program's data layer (ContabilidadeDAL, its SubSonic-generated
// table classes): only the columns Dradetix uses. Schema: ../Schema/Contabilidade.sql.
using System;
using SubSonic;

namespace ContabilidadeDAL.DALContab
{
    /// <summary>
    /// Ledger entries of every economic year, in one table: UtilsSNCService.GetTableNameLancamentosPOC names it with no column prefix.
    /// </summary>
    public partial class M_LancamentosPOC : ActiveRecord<M_LancamentosPOC>
    {
        public M_LancamentosPOC() { }
        public M_LancamentosPOC(object keyID) { LoadByKey(keyID); }
        public M_LancamentosPOC(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// The schema declares only these thirteen columns, with PK_LancamentoPOC as its sole key.
        /// Any other ledger column of the real M_LancamentosPOC table cannot be read or set through
        /// this stub.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("M_LancamentosPOC", "SubsonicProviderContabilidade",
            new TableSchema.TableColumn(Columns.PK_LancamentoPOC, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.AnoEconomico, typeof(int)),
            new TableSchema.TableColumn(Columns.FK_Escola, typeof(int)),
            new TableSchema.TableColumn(Columns.DataLancamento, typeof(DateTime)),
            new TableSchema.TableColumn(Columns.ContaPOC, typeof(string)),
            new TableSchema.TableColumn(Columns.ValorDebito, typeof(double)),
            new TableSchema.TableColumn(Columns.ValorCredito, typeof(double)),
            new TableSchema.TableColumn(Columns.CodigoTipoLancamento, typeof(string)),
            new TableSchema.TableColumn(Columns.AnulacaoDePK_LancamentoPOC, typeof(int)),
            new TableSchema.TableColumn(Columns.FK_POCEAmortizacoes, typeof(int)),
            new TableSchema.TableColumn(Columns.Fk_AbateBens, typeof(int)),
            new TableSchema.TableColumn(Columns.FK_Encargo, typeof(int)),
            new TableSchema.TableColumn(Columns.FK_EncargoSASE, typeof(int)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn PK_LancamentoPOCColumn { get { return Schema.GetColumn(Columns.PK_LancamentoPOC); } }
        public static TableSchema.TableColumn AnoEconomicoColumn { get { return Schema.GetColumn(Columns.AnoEconomico); } }
        public static TableSchema.TableColumn FK_EscolaColumn { get { return Schema.GetColumn(Columns.FK_Escola); } }
        public static TableSchema.TableColumn DataLancamentoColumn { get { return Schema.GetColumn(Columns.DataLancamento); } }
        public static TableSchema.TableColumn ContaPOCColumn { get { return Schema.GetColumn(Columns.ContaPOC); } }
        public static TableSchema.TableColumn ValorDebitoColumn { get { return Schema.GetColumn(Columns.ValorDebito); } }
        public static TableSchema.TableColumn ValorCreditoColumn { get { return Schema.GetColumn(Columns.ValorCredito); } }
        public static TableSchema.TableColumn CodigoTipoLancamentoColumn { get { return Schema.GetColumn(Columns.CodigoTipoLancamento); } }
        public static TableSchema.TableColumn AnulacaoDePK_LancamentoPOCColumn { get { return Schema.GetColumn(Columns.AnulacaoDePK_LancamentoPOC); } }
        public static TableSchema.TableColumn FK_POCEAmortizacoesColumn { get { return Schema.GetColumn(Columns.FK_POCEAmortizacoes); } }
        public static TableSchema.TableColumn Fk_AbateBensColumn { get { return Schema.GetColumn(Columns.Fk_AbateBens); } }
        public static TableSchema.TableColumn FK_EncargoColumn { get { return Schema.GetColumn(Columns.FK_Encargo); } }
        public static TableSchema.TableColumn FK_EncargoSASEColumn { get { return Schema.GetColumn(Columns.FK_EncargoSASE); } }

        public struct Columns
        {
            public static string PK_LancamentoPOC = "PK_LancamentoPOC";
            public static string AnoEconomico = "AnoEconomico";
            public static string FK_Escola = "FK_Escola";
            public static string DataLancamento = "DataLancamento";
            public static string ContaPOC = "ContaPOC";
            public static string ValorDebito = "ValorDebito";
            public static string ValorCredito = "ValorCredito";
            public static string CodigoTipoLancamento = "CodigoTipoLancamento";
            public static string AnulacaoDePK_LancamentoPOC = "AnulacaoDePK_LancamentoPOC";
            public static string FK_POCEAmortizacoes = "FK_POCEAmortizacoes";
            public static string Fk_AbateBens = "Fk_AbateBens";
            public static string FK_Encargo = "FK_Encargo";
            public static string FK_EncargoSASE = "FK_EncargoSASE";
        }

        public int PK_LancamentoPOC { get { return GetColumnValue<int>(Columns.PK_LancamentoPOC); } set { SetColumnValue(Columns.PK_LancamentoPOC, value); } }
        public int AnoEconomico { get { return GetColumnValue<int>(Columns.AnoEconomico); } set { SetColumnValue(Columns.AnoEconomico, value); } }
        public int FK_Escola { get { return GetColumnValue<int>(Columns.FK_Escola); } set { SetColumnValue(Columns.FK_Escola, value); } }
        public DateTime DataLancamento { get { return GetColumnValue<DateTime>(Columns.DataLancamento); } set { SetColumnValue(Columns.DataLancamento, value); } }
        public string ContaPOC { get { return GetColumnValue<string>(Columns.ContaPOC); } set { SetColumnValue(Columns.ContaPOC, value); } }
        public double ValorDebito { get { return GetColumnValue<double>(Columns.ValorDebito); } set { SetColumnValue(Columns.ValorDebito, value); } }
        public double ValorCredito { get { return GetColumnValue<double>(Columns.ValorCredito); } set { SetColumnValue(Columns.ValorCredito, value); } }
        public string CodigoTipoLancamento { get { return GetColumnValue<string>(Columns.CodigoTipoLancamento); } set { SetColumnValue(Columns.CodigoTipoLancamento, value); } }
        public int AnulacaoDePK_LancamentoPOC { get { return GetColumnValue<int>(Columns.AnulacaoDePK_LancamentoPOC); } set { SetColumnValue(Columns.AnulacaoDePK_LancamentoPOC, value); } }
        public int FK_POCEAmortizacoes { get { return GetColumnValue<int>(Columns.FK_POCEAmortizacoes); } set { SetColumnValue(Columns.FK_POCEAmortizacoes, value); } }
        public int Fk_AbateBens { get { return GetColumnValue<int>(Columns.Fk_AbateBens); } set { SetColumnValue(Columns.Fk_AbateBens, value); } }
        public int FK_Encargo { get { return GetColumnValue<int>(Columns.FK_Encargo); } set { SetColumnValue(Columns.FK_Encargo, value); } }
        public int FK_EncargoSASE { get { return GetColumnValue<int>(Columns.FK_EncargoSASE); } set { SetColumnValue(Columns.FK_EncargoSASE, value); } }
    }

    public class M_LancamentosPOCCollection : BindingListEx<M_LancamentosPOC> { }
}
