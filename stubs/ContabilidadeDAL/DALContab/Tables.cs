// Stands in for the accounting program's data layer (ContabilidadeDAL): its table names.
namespace ContabilidadeDAL.DALContab
{
    /// <summary>
    /// The accounting database's table names, as the generated DAL gave them (for raw SQL and "T.*").
    /// </summary>
    public static partial class Tables
    {
        public const string D_AnoEconomico = "D_AnoEconomico";
        public const string D_ContasPOC = "D_ContasPOC";
        public const string D_ContasPOC_Antiga_V4 = "D_ContasPOC_Antiga_V4";
        public const string D_POCEAbateBens = "D_POCEAbateBens";
        public const string D_POCEAmortizacoes = "D_POCEAmortizacoes";
        public const string D_POCEAmortizacoesValores = "D_POCEAmortizacoesValores";
        public const string M_BalancetePOC = "M_BalancetePOC";
        public const string M_BalancetePOCValores = "M_BalancetePOCValores";
        public const string M_CompromissosInventario = "M_CompromissosInventario";
        public const string M_CompromissosInventarioValores = "M_CompromissosInventarioValores";
        public const string M_Encargo = "M_Encargo";
        public const string M_LancamentosPOC = "M_LancamentosPOC";
    }
}
