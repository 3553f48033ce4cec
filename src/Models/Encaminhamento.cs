using System;

namespace Dradetix.Models
{
    /// <summary>
    /// A manager (FkResponsavel) handing his incidents to another (FkResponsavelDestino) for a
    /// period. The dates come in as DataInicioStr/DataFimStr (yyyy-MM-dd).
    /// </summary>
    public class Encaminhamento
    {
        public int PkEncaminhamento { get; set; }
        public DateTime DataInicio { get; set; }
        public DateTime DataFim { get; set; }
        public string DataInicioStr { get; set; }
        public string DataFimStr { get; set; }
        public int FkResponsavel { get; set; }
        public int FkResponsavelDestino { get; set; }
        public string NomeResponsavel { get; set; }
        public string NomeResponsavelDestino { get; set; }

        public Encaminhamento()
        {
        }

        /// <summary>
        /// DataInicioStr and DataFimStr are derived from the dates.
        /// </summary>
        public Encaminhamento(int PkEncaminhamento, DateTime DataInicio, DateTime DataFim, int FkResponsavel, int FkResponsavelDestino, string NomeResponsavel, string NomeResponsavelDestino)
        {
            this.PkEncaminhamento = PkEncaminhamento;
            this.DataInicio = DataInicio;
            this.DataFim = DataFim;
            this.DataInicioStr = DataInicio.ToString("yyyy-MM-dd");
            this.DataFimStr = DataFim.ToString("yyyy-MM-dd");
            this.FkResponsavel = FkResponsavel;
            this.FkResponsavelDestino = FkResponsavelDestino;
            this.NomeResponsavel = NomeResponsavel;
            this.NomeResponsavelDestino = NomeResponsavelDestino;
        }
    }
}
