using System;
using System.Collections.Generic;

namespace Dradetix.Models
{
    /// <summary>
    /// An intervention carried out under a maintenance plan, with the assets it covered.
    /// </summary>
    public class PlanoIntervencoes
    {
        /// <summary>
        /// An asset of the plan in the intervention's check-list; Associado says whether the
        /// intervention covered it.
        /// </summary>
        public class BensAssociados
        {
            public int PkIntervencaoInventario { get; set; }
            public int FkPlanoManutIntervencoes { get; set; }
            public int FkInventario { get; set; }
            public int NumInventario { get; set; }
            public string Nome { get; set; }
            public bool Associado { get; set; }

            public BensAssociados()
            {
            }

            public BensAssociados(int PkIntervencaoInventario, int FkPlanoManutIntervencoes, int FkInventario, int NumInventario, string Nome, bool Associado)
            {
                this.PkIntervencaoInventario = PkIntervencaoInventario;
                this.FkPlanoManutIntervencoes = FkPlanoManutIntervencoes;
                this.FkInventario = FkInventario;
                this.NumInventario = NumInventario;
                this.Nome = Nome;
                this.Associado = Associado;
            }
        }

        /// <summary>
        /// A file attached to an intervention. Anexo (the content) is null in lists.
        /// </summary>
        public class DocumentoAnexo
        {
            public int PkAnexo { get; set; }
            public byte[] Anexo { get; set; }
            public string NomeFicheiro { get; set; }
            public int FkPlanoIntervencao { get; set; }

            public DocumentoAnexo()
            {
            }

            public DocumentoAnexo(int PkAnexo, byte[] Anexo, string NomeFicheiro, int FkPlanoIntervencao)
            {
                this.PkAnexo = PkAnexo;
                this.Anexo = Anexo;
                this.NomeFicheiro = NomeFicheiro;
                this.FkPlanoIntervencao = FkPlanoIntervencao;
            }
        }

        public int Pk_PlanoIntervencao { get; set; }
        public int FkPlano { get; set; }
        public DateTime Data { get; set; }
        public string DataStr { get; set; }
        public string Descricao { get; set; }
        public string Observacoes { get; set; }
        public bool ExistemAnexos { get; set; }
        /// <summary>The assets ticked for the intervention; null when none was sent.</summary>
        public List<BensAssociados> lstInvIntervencao { get; set; }

        public PlanoIntervencoes()
        {
        }

        /// <summary>
        /// DataStr is derived from Data (yyyy-MM-dd).
        /// </summary>
        public PlanoIntervencoes(int Pk_PlanoIntervencao, int FkPlano, DateTime Data, string Descricao, string Observacoes, bool ExistemAnexos)
        {
            this.Pk_PlanoIntervencao = Pk_PlanoIntervencao;
            this.FkPlano = FkPlano;
            this.Data = Data;
            this.DataStr = Data.ToString("yyyy-MM-dd");
            this.Descricao = Descricao;
            this.Observacoes = Observacoes;
            this.ExistemAnexos = ExistemAnexos;
        }
    }
}
