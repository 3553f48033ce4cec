namespace Dradetix.Models
{
    /// <summary>
    /// One asset's value and accumulated depreciation on an account (CodigoConta), with the
    /// depreciation accounts of that account (Classe6, Classe48).
    /// </summary>
    public class CSaldosIniciais
    {
        public int IdInventario { get; set; }
        public int AnoEconomico { get; set; }
        public string DescricaoConta { get; set; }
        public string CodigoConta { get; set; }
        public string Classe6 { get; set; }
        public string Classe48 { get; set; }
        public double Valor { get; set; }
        public double ValorAmortizacao { get; set; }

        public CSaldosIniciais()
        {
            DescricaoConta = "";
            CodigoConta = "";
            Classe6 = "";
            Classe48 = "";
        }
    }
}
