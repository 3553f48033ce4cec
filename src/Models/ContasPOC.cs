namespace Dradetix.Models
{
    /// <summary>An account of the accounting chart: code, description and whether it is active.</summary>
    public class ContasPOC
    {
        public string Codigo { get; set; }
        public string Descricao { get; set; }
        public bool Ativa { get; set; }

        public ContasPOC(string Codigo, string Descricao, bool Ativa)
        {
            this.Codigo = Codigo;
            this.Descricao = Descricao;
            this.Ativa = Ativa;
        }
    }
}
