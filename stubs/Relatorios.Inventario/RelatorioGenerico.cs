// Stands in for the maker's report library Relatorios.Inventario (Telerik Reporting reports): a
// plain report for the program's own documents (maps, disposal and acquisition records) through
// the same renderer: a title, "label: value" header lines (an empty label prints the value as a
// line of text) and a table of text columns.
using System.Collections.Generic;
using InovarMais.Reporting.Renderizacao;

namespace Relatorios.Inventario
{
    public class RelatorioGenerico : RelatorioBase
    {
        public string Titulo;
        /// <summary>Landscape pages, for wide tables.</summary>
        public bool Paisagem;
        public List<KeyValuePair<string, string>> Cabecalho = new List<KeyValuePair<string, string>>();
        public List<string> Colunas = new List<string>();
        /// <summary>Indexes of the columns aligned to the right (amounts).</summary>
        public List<int> ColunasNumericas = new List<int>();
        public List<string[]> Linhas = new List<string[]>();

        public RelatorioGenerico(string titulo) { Titulo = titulo; }

        public RelatorioGenerico AdicionaCampo(string rotulo, string valor)
        {
            Cabecalho.Add(new KeyValuePair<string, string>(rotulo, valor));
            return this;
        }

        internal override Documento Conteudo()
        {
            var doc = new Documento(Titulo, Paisagem);
            var s = doc.NovaSeccao();
            foreach (var c in Cabecalho) s.Campo(c.Key, c.Value);
            if (Colunas.Count > 0)
            {
                var cols = new Coluna[Colunas.Count];
                for (int i = 0; i < cols.Length; i++) cols[i] = new Coluna(Colunas[i], 1, ColunasNumericas.Contains(i));
                var t = s.Tabela(cols);
                foreach (var l in Linhas) t.Linha(l);
            }
            return doc;
        }
    }
}
