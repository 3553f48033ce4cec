// Stands in for the maker's report library Relatorios.Inventario (Telerik Reporting reports): the
// inventory sheet (ficha de inventário). The renderer prints the header fields and one table row
// per line of the sheet.
using System.Collections.Generic;
using InovarMais.Reporting.Renderizacao;

namespace Relatorios.Inventario
{
    public class FichaInventario : RelatorioBase
    {
        readonly Dados dados;

        public FichaInventario(Dados dados) { this.dados = dados; }

        public class Dados
        {
            public bool ABATE;
            public string NomeEscola;
            public string NomeEntidade;
            public List<Bem> ListaBens = new List<Bem>();

            public class Bem
            {
                public int Quantidade;
                public string Descricao;
                public string Localizacao;
                public string Classificacao;
            }
        }

        internal override Documento Conteudo()
        {
            var doc = new Documento("Ficha de Inventário");
            var s = doc.NovaSeccao()
                .Campo("Escola", dados.NomeEscola)
                .Campo("Entidade", dados.NomeEntidade)
                .Campo("Abate", SimNao(dados.ABATE));
            var t = s.Tabela(new Coluna("Quant.", 1, true), new Coluna("Descrição", 3), new Coluna("Localização", 3), new Coluna("Classificação", 3));
            foreach (var b in dados.ListaBens)
                t.Linha(b.Quantidade.ToString(), b.Descricao, b.Localizacao, b.Classificacao);
            return doc;
        }
    }
}
