namespace Dradetix.Models
{
    /// <summary>One finding of a check: what it is about (e.g. "Ano 2018, Mês 5") and the message.</summary>
    public class CValidadorDadosGerais
    {
        public int Id { get; set; }
        public string Referencia { get; set; }
        public string Mensagem { get; set; }

        public CValidadorDadosGerais(int Id, string Referencia, string Mensagem)
        {
            this.Id = Id;
            this.Referencia = Referencia;
            this.Mensagem = Mensagem;
        }
    }
}
