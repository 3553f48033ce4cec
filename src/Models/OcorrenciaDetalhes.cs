namespace Dradetix.Models
{
    /// <summary>
    /// One line of an asset's incident history: an incident with one of its notes.
    /// </summary>
    public class OcorrenciaDetalhes
    {
        public Ocorrencias Ocorrencia { get; set; }
        public Ocorrencias.Detalhes Detalhe { get; set; }

        public OcorrenciaDetalhes(Ocorrencias Ocorrencia, Ocorrencias.Detalhes Detalhe)
        {
            this.Ocorrencia = Ocorrencia;
            this.Detalhe = Detalhe;
        }
    }
}
