namespace Dradetix.Models
{
    /// <summary>
    /// A state an incident can be in (I_Estado).
    /// </summary>
    public class EstadosOcorrencia
    {
        public int IdEstado { get; set; }
        public string Sigla { get; set; }
        public string Descricao { get; set; }

        public EstadosOcorrencia(int IdEstado, string Sigla, string Descricao)
        {
            this.IdEstado = IdEstado;
            this.Sigla = Sigla;
            this.Descricao = Descricao;
        }
    }
}
