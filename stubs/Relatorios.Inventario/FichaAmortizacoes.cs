// Stands in for the maker's report library Relatorios.Inventario (Telerik Reporting reports): the
// depreciation map (ficha de amortizações). The renderer prints the header fields and one table row
// per asset, amounts with two decimals.
using System.Collections.Generic;
using InovarMais.Reporting.Renderizacao;

namespace Relatorios.Inventario
{
    public class FichaAmortizacoes : RelatorioBase
    {
        readonly Dados dados;

        public FichaAmortizacoes(Dados dados) { this.dados = dados; }

        public class Dados
        {
            public string Ano;
            public string ClassificacaoOrganica;
            public string Ministerio;
            public string OrganismoServico;
            public string EntidadeAfetataria;
            public bool FatosPatrimoniaisAcrescimo;
            public bool FatosPatrimoniaisDiminuicao;
            public List<Bem> ListaBens;

            public Dados() { ListaBens = new List<Bem>(); }

            /// <summary>The fields of an asset row. They sit in a base class because one of them is
            /// named Bem, like the row class itself, which a class cannot declare.</summary>
            public class CamposBem
            {
                public string CodAtividade;
                public string Classe;
                public string TipoBem;
                public string Bem;
                public string NumInventario;
                public string Descricao;
                public string DataFatoPatrimonial;
                public string TipoAquisicao;
                public double ValoresAquisicao;
                public string TipoVariacao;
                public double Valor;
                public double ValorPatrimonialAtualizado;
                public string VidaEsperada;
                public double AmortizacoesAnosAnteriores;
                public string AmortizacoesTaxas;
                public double AmortizacoesValores;
                public double AmortizacoesAcumulados;
                public double ValorPatrimonialLiquido;
            }

            public class Bem : CamposBem { }
        }

        internal override Documento Conteudo()
        {
            var doc = new Documento("Ficha de Amortizações", true);
            var s = doc.NovaSeccao()
                .Campo("Ano", dados.Ano)
                .Campo("Classificação orgânica", dados.ClassificacaoOrganica)
                .Campo("Ministério", dados.Ministerio)
                .Campo("Organismo / serviço", dados.OrganismoServico)
                .Campo("Entidade afetatária", dados.EntidadeAfetataria)
                .Campo("Factos patrimoniais", "acréscimo: " + SimNao(dados.FatosPatrimoniaisAcrescimo) + "; diminuição: " + SimNao(dados.FatosPatrimoniaisDiminuicao));
            var t = s.Tabela(new Coluna("Cód. atividade"), new Coluna("Classe"), new Coluna("Tipo"), new Coluna("Bem"),
                new Coluna("N.º inventário"), new Coluna("Descrição", 3), new Coluna("Data do facto patrimonial", 1.2f),
                new Coluna("Tipo de aquisição", 1.2f), new Coluna("Valor de aquisição", 1.2f, true), new Coluna("Tipo de variação", 1.2f),
                new Coluna("Valor da variação", 1.2f, true), new Coluna("Valor patrimonial atualizado", 1.2f, true),
                new Coluna("Vida esperada", 1, true), new Coluna("Amort. anos anteriores", 1.2f, true), new Coluna("Taxa (%)", 1, true),
                new Coluna("Amort. do ano", 1.2f, true), new Coluna("Amort. acumuladas", 1.2f, true),
                new Coluna("Valor patrimonial líquido", 1.2f, true));
            foreach (var b in dados.ListaBens ?? new List<Dados.Bem>())
                t.Linha(b.CodAtividade, b.Classe, b.TipoBem, b.Bem, b.NumInventario, b.Descricao, b.DataFatoPatrimonial, b.TipoAquisicao,
                    Valor(b.ValoresAquisicao), b.TipoVariacao, Valor(b.Valor), Valor(b.ValorPatrimonialAtualizado), b.VidaEsperada,
                    Valor(b.AmortizacoesAnosAnteriores), b.AmortizacoesTaxas, Valor(b.AmortizacoesValores),
                    Valor(b.AmortizacoesAcumulados), Valor(b.ValorPatrimonialLiquido));
            return doc;
        }
    }
}
