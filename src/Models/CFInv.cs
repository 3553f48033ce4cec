/*
 * Holds one record as a mutable set of text, whole-number and double properties, with no behaviour
 * of its own. It can be built empty through the parameterless constructor or filled in one call
 * through the full constructor. Any property can also be set afterwards.
 */
using System;

namespace Dradetix.Models
{
    public class CFInv
    {
        public String CodActividade { get; set; }
        public String Classe { get; set; }
        public String TipoBem { get; set; }
        public String Bem { get; set; }
        public String Descricao { get; set; }
        public int NumInventario { get; set; }
        public int Ano { get; set; }
        public int AnoAlteracao { get; set; }
        public int AnoAbate { get; set; }
        public String TipoAquisicao { get; set; }
        public double ValorAquisicao { get; set; }
        public String TipoVariacao { get; set; }
        public double ValorVariacao { get; set; }
        public double ValorActualizado { get; set; }
        public int VidaEsperada { get; set; }
        public String TipoAbate { get; set; }
        public double ValorAbate { get; set; }
        /// <summary>
        /// Neither constructor takes this flag, so it stays false until a caller sets the property
        /// directly.
        /// </summary>
        public bool LinhaPrincipalAlteracao { get; set; }
        public String AbateRubrica { get; set; }

        /// <summary>
        /// Every string starts as "" rather than null. Ano, AnoAlteracao and AnoAbate are not
        /// assigned here, so they keep the int default of 0.
        /// </summary>
        public CFInv()
        {
            this.CodActividade = "";
            this.Classe = "";
            this.TipoBem = "";
            this.Bem = "";
            this.NumInventario = 0;
            this.TipoAquisicao = "";
            this.ValorAquisicao = 0;
            this.TipoVariacao = "";
            this.ValorVariacao = 0;
            this.ValorActualizado = 0;
            this.VidaEsperada = 0;
            this.Descricao = "";
            this.TipoAbate = "";
            this.ValorAbate = 0;
            this.LinhaPrincipalAlteracao = false;
            this.AbateRubrica = "";
        }

        /// <summary>
        /// The parameter order differs from the property order. AnoAlteracao and AnoAbate follow
        /// VidaEsperada, and TipoAbate, Descricao, ValorAbate and AbateRubrica come last, so
        /// positional callers must follow this list. String arguments are stored as given, null
        /// included.
        /// </summary>
        public CFInv(String CodActividade, String Classe, String TipoBem, String Bem, int NumInventario, int Ano, String TipoAquisicao, double ValorAquisicao, String TipoVariacao, double ValorVariacao, double ValorActualizado, int VidaEsperada, int AnoAlteracao, int AnoAbate, String TipoAbate, String Descricao, double ValorAbate, String AbateRubrica)
        {
            this.CodActividade = CodActividade;
            this.Classe = Classe;
            this.TipoBem = TipoBem;
            this.Bem = Bem;
            this.NumInventario = NumInventario;
            this.Ano = Ano;
            this.TipoAquisicao = TipoAquisicao;
            this.ValorAquisicao = ValorAquisicao;
            this.TipoVariacao = TipoVariacao;
            this.ValorVariacao = ValorVariacao;
            this.ValorActualizado = ValorActualizado;
            this.VidaEsperada = VidaEsperada;
            this.Descricao = Descricao;
            this.ValorAbate = ValorAbate;
            this.AnoAbate = AnoAbate;
            this.AnoAlteracao = AnoAlteracao;
            this.TipoAbate = TipoAbate;
            this.AbateRubrica = AbateRubrica;
        }
    }
}
