/*
 * Holds one classification record; the second constructor copies its fields from an InvDAL.DAL
 * I_ClassificacaoInventario, while the parameterless one leaves strings null and numbers zero.
 */
using InvDAL.DAL;

namespace Dradetix.Models
{
    public class CClassificacao
    {
        public int Pk_ClassificacaoInventario { get; set; }
        public string Classe { get; set; }
        public string Tipo { get; set; }
        public string Bem { get; set; }
        public string Designacao { get; set; }
        public double TaxaAmortizacao { get; set; }
        public double VidaUtil { get; set; }
        public string Classificacao { get; set; }
        public string DescricaoFinal { get; set; }

        public CClassificacao()
        {

        }
        /// <summary>
        /// Copies eight of the nine properties; DescricaoFinal is not copied and stays null until
        /// the caller sets it.
        /// </summary>
        public CClassificacao(I_ClassificacaoInventario o)
        {
            this.Pk_ClassificacaoInventario = o.Pk_ClassificacaoInventario;
            this.Bem = o.Bem;
            this.Classe = o.Classe;
            this.Classificacao = o.Classificacao;
            this.Designacao = o.Designacao;
            this.TaxaAmortizacao = o.TaxaAmortizacao;
            this.VidaUtil = o.VidaUtil;
            this.Tipo = o.Tipo;
        }
    }
}
