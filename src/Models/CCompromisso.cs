/*
 * Holds one record of ids, document numbers, a Data, a Valor and an IdClassificacaoEconomica; the
 * constructor sets defaults so no string starts null.
 */
using System;
using System.Web;

namespace Dradetix.Models
{
    public class CCompromisso
    {
        public int IdEncargo { get; set; }
        public int IdFornecedor { get; set; }
        public int IdProduto { get; set; }
        public string NumFatura { get; set; }
        public string NumRequisicao { get; set; }
        public DateTime Data { get; set; }
        public double Valor { get; set; }
        public string NomeProduto { get; set; }

        public int IdClassificacaoEconomica { get; set; }

        public CCompromisso()
        {
            this.NumFatura = "";
            this.NumRequisicao = "";
            // Data starts at a fixed early date rather than DateTime.MinValue, so a check against
            // DateTime's default value will not treat a fresh record as unset.
            this.Data = new DateTime(1900,1,1);
            this.NomeProduto = "";
        }
    }
}
