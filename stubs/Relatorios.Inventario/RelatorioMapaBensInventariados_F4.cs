// Stands in for the maker's report library Relatorios.Inventario (Telerik Reporting reports): the
// F4 map of inventoried assets (mapa de bens inventariados), without and with the inventory number.
// The renderer prints the header fields and one table row per asset.
using System.Collections.Generic;
using System.Linq;
using InovarMais.Reporting.Renderizacao;

namespace Relatorios.Inventario
{
    public class RelatorioMapaBensInventariados_F4 : RelatorioBase
    {
        readonly Dados dados;

        public RelatorioMapaBensInventariados_F4(Dados dados) { this.dados = dados; }

        public class Dados
        {
            public string Ano;
            public string UnidadeMonetaria;
            public string ClassificacaoOrganica;
            public string Ministerio;
            public string EntidadeAfetataria;
            public string Servico;
            public List<Bem> Bens = new List<Bem>();

            public class Bem
            {
                public string classificacaoGeral_codigo;
                public string classificacaoGeral_designacaoBem;
                public double patrimonioInicial_bruto;
                public double patrimonioInicial_liquido;
                public double AcrescimosPatrimoniais_aquisicoes;
                public double AcrescimosPatrimoniais_reavaliacoesOUoutrasALTERACOES;
                public double AcrescimosPatrimoniais_grandesReparacoesouBeneficiarios;
                public double AcrescimosPatrimoniais_total;
                public double DiminuicoesPatrimoniais_amortizacoes_doExercicio;
                public double DiminuicoesPatrimoniais_amortizacoes_acumuladas;
                public double DiminuicoesPatrimoniais_abates;
                public double DiminuicoesPatrimoniais_desvalorizacoes;
                public double DiminuicoesPatrimoniais_total;
                public double PatrimonioFinal_bruto;
                public double PatrimonioFinal_liquido;
                public double VariacaoPatrimonial_bruto;
                public double VariacaoPatrimonial_liquido;
            }
        }

        internal override Documento Conteudo()
        {
            return Mapa("Mapa de Bens Inventariados (F4)", dados.Ano, dados.UnidadeMonetaria, dados.ClassificacaoOrganica,
                dados.Ministerio, dados.EntidadeAfetataria, dados.Servico, dados.Bens, null);
        }

        /// <summary>The map of both reports; numInv gives each asset's inventory number, or null for
        /// no such column.</summary>
        internal static Documento Mapa(string titulo, string ano, string unidade, string classOrganica, string ministerio,
            string entidade, string servico, IEnumerable<Dados.Bem> bens, System.Func<Dados.Bem, string> numInv)
        {
            var doc = new Documento(titulo, true);
            var s = doc.NovaSeccao()
                .Campo("Ano", ano)
                .Campo("", unidade)
                .Campo("Classificação orgânica", classOrganica)
                .Campo("Ministério", ministerio)
                .Campo("Entidade afetatária", entidade)
                .Campo("Serviço", servico);
            var colunas = new List<Coluna> { new Coluna("Código", 1.4f), new Coluna("Designação do bem", 3) };
            if (numInv != null) colunas.Add(new Coluna("N.º inventário", 1.1f));
            foreach (var c in new[] { "Património inicial bruto", "Património inicial líquido", "Acrésc. aquisições",
                "Acrésc. reavaliações ou outras alterações", "Acrésc. grandes reparações ou beneficiações", "Acrésc. total",
                "Dimin. amortizações do exercício", "Dimin. amortizações acumuladas", "Dimin. abates", "Dimin. desvalorizações",
                "Dimin. total", "Património final bruto", "Património final líquido", "Variação patrimonial bruto",
                "Variação patrimonial líquido" })
                colunas.Add(new Coluna(c, 1.2f, true));
            var t = s.Tabela(colunas.ToArray());
            foreach (var b in bens ?? Enumerable.Empty<Dados.Bem>())
            {
                var l = new List<string> { b.classificacaoGeral_codigo, b.classificacaoGeral_designacaoBem };
                if (numInv != null) l.Add(numInv(b));
                l.AddRange(new[] { b.patrimonioInicial_bruto, b.patrimonioInicial_liquido, b.AcrescimosPatrimoniais_aquisicoes,
                    b.AcrescimosPatrimoniais_reavaliacoesOUoutrasALTERACOES, b.AcrescimosPatrimoniais_grandesReparacoesouBeneficiarios,
                    b.AcrescimosPatrimoniais_total, b.DiminuicoesPatrimoniais_amortizacoes_doExercicio,
                    b.DiminuicoesPatrimoniais_amortizacoes_acumuladas, b.DiminuicoesPatrimoniais_abates,
                    b.DiminuicoesPatrimoniais_desvalorizacoes, b.DiminuicoesPatrimoniais_total, b.PatrimonioFinal_bruto,
                    b.PatrimonioFinal_liquido, b.VariacaoPatrimonial_bruto, b.VariacaoPatrimonial_liquido }.Select(Valor));
                t.Linha(l.ToArray());
            }
            return doc;
        }
    }

    public class RelatorioMapaBensInventariados_F4_NumInv : RelatorioBase
    {
        readonly Dados dados;

        public RelatorioMapaBensInventariados_F4_NumInv(Dados dados) { this.dados = dados; }

        public class Dados
        {
            public string Ano;
            public string UnidadeMonetaria;
            public string ClassificacaoOrganica;
            public string Ministerio;
            public string EntidadeAfetataria;
            public string Servico;
            public List<Bem> Bens = new List<Bem>();

            public class Bem : RelatorioMapaBensInventariados_F4.Dados.Bem
            {
                public int NumInventario;
            }
        }

        internal override Documento Conteudo()
        {
            return RelatorioMapaBensInventariados_F4.Mapa("Mapa de Bens Inventariados (F4) com Número de Inventário", dados.Ano,
                dados.UnidadeMonetaria, dados.ClassificacaoOrganica, dados.Ministerio, dados.EntidadeAfetataria, dados.Servico,
                dados.Bens, b => ((Dados.Bem)b).NumInventario.ToString());
        }
    }
}
