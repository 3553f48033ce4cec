using System;

namespace Dradetix.Models
{
    /// <summary>
    /// An incident reported on an asset, as the incident screens list, open and save it.
    /// </summary>
    public class Ocorrencias
    {
        /// <summary>
        /// The incident search: the maintenance plan search's fields, with the state and the place.
        /// Every field is optional; null means no filter on that field.
        /// </summary>
        public class FiltroPesquisa : PlanoManutencao.FiltroPesquisa
        {
            public int? IdEstado { get; set; }
            public string Local { get; set; }
        }

        /// <summary>
        /// A note of an incident. Data is the stored date and time; DataHora only its time.
        /// </summary>
        public class Detalhes
        {
            public int PkDetalhe { get; set; }
            public int FkOcorrencia { get; set; }
            public string Emissor { get; set; }
            public DateTime Data { get; set; }
            public string DataHora { get; set; }
            public string Assunto { get; set; }
            public string TextoNota { get; set; }
            public string SiglaEstado { get; set; }

            public Detalhes()
            {
            }

            public Detalhes(int PkDetalhe, int FkOcorrencia, string Emissor, DateTime Data, string Assunto, string TextoNota, string SiglaEstado)
            {
                this.PkDetalhe = PkDetalhe;
                this.FkOcorrencia = FkOcorrencia;
                this.Emissor = Emissor;
                this.Data = Data;
                this.DataHora = Data.ToString("HH:mm:ss");
                this.Assunto = Assunto;
                this.TextoNota = TextoNota;
                this.SiglaEstado = SiglaEstado;
            }
        }

        public int PkOcorrencia { get; set; }
        public DateTime Data { get; set; }
        public string DataStr { get; set; }
        public string Hora { get; set; }
        public int IdInv { get; set; }
        public int NumInv { get; set; }
        public string Descricao { get; set; }
        public string NomeLocalizacao { get; set; }
        public int IdEstado { get; set; }
        public string Sigla { get; set; }
        public string DescEstado { get; set; }
        public int IdGestorDoBem { get; set; }
        public string NomeGestor { get; set; }
        public int IdGestorEncaminhado { get; set; }
        public string NomeGestorEncaminhado { get; set; }
        /// <summary>The manager the incident is forwarded to when saved (0 = none).</summary>
        public int FkGestorDestino { get; set; }
        /// <summary>The text of the first note of a new incident.</summary>
        public string Nota { get; set; }

        public Ocorrencias()
        {
        }

        /// <summary>
        /// DataStr and Hora are derived from Data. FkGestorDestino takes the forwarded manager, so
        /// an incident read and saved back keeps its forwarding.
        /// </summary>
        public Ocorrencias(int PkOcorrencia, DateTime Data, int IdInv, int NumInv, string Descricao, string NomeLocalizacao, int IdEstado, string Sigla, int IdGestorDoBem, string NomeGestor, int IdGestorEncaminhado, string DescEstado, string NomeGestorEncaminhado)
        {
            this.PkOcorrencia = PkOcorrencia;
            this.Data = Data;
            this.DataStr = Data.ToString("yyyy-MM-dd");
            this.Hora = Data.ToString("HH:mm:ss");
            this.IdInv = IdInv;
            this.NumInv = NumInv;
            this.Descricao = Descricao;
            this.NomeLocalizacao = NomeLocalizacao;
            this.IdEstado = IdEstado;
            this.Sigla = Sigla;
            this.IdGestorDoBem = IdGestorDoBem;
            this.NomeGestor = NomeGestor;
            this.IdGestorEncaminhado = IdGestorEncaminhado;
            this.FkGestorDestino = IdGestorEncaminhado;
            this.DescEstado = DescEstado;
            this.NomeGestorEncaminhado = NomeGestorEncaminhado;
        }
    }
}
