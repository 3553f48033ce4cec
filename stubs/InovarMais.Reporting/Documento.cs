// Stands in for the maker's report renderer (InovarMais.Reporting over Telerik Reporting): the plain
// content a report hands to the writers. A document has a title and one section per data object;
// a section is a list of elements drawn top to bottom: subtitles, "label: value" lines, tables and
// images. Nothing here is static, so reports can be built and rendered in parallel.
using System.Collections.Generic;

namespace InovarMais.Reporting.Renderizacao
{
    internal class Documento
    {
        public string Titulo;
        /// <summary>Landscape pages (wide tables).</summary>
        public bool Paisagem;
        public List<Seccao> Seccoes = new List<Seccao>();

        public Documento(string titulo, bool paisagem = false)
        {
            Titulo = titulo;
            Paisagem = paisagem;
        }

        public Seccao NovaSeccao()
        {
            var s = new Seccao();
            Seccoes.Add(s);
            return s;
        }
    }

    internal class Seccao
    {
        public List<Elemento> Elementos = new List<Elemento>();

        public Seccao Subtitulo(string texto) { Elementos.Add(new Subtitulo { Texto = texto }); return this; }

        /// <summary>A "label: value" line; an empty label prints the value alone.</summary>
        public Seccao Campo(string rotulo, string valor) { Elementos.Add(new Campo { Rotulo = rotulo, Valor = valor }); return this; }

        public Seccao Imagem(byte[] dados) { if (dados != null && dados.Length > 0) Elementos.Add(new Imagem { Dados = dados }); return this; }

        public Tabela Tabela(params Coluna[] colunas)
        {
            var t = new Tabela { Colunas = colunas };
            Elementos.Add(t);
            return t;
        }
    }

    internal abstract class Elemento { }

    internal class Subtitulo : Elemento { public string Texto; }

    internal class Campo : Elemento { public string Rotulo; public string Valor; }

    internal class Imagem : Elemento { public byte[] Dados; }

    internal class Coluna
    {
        public string Titulo;
        /// <summary>Relative width.</summary>
        public float Peso;
        /// <summary>Right-aligned (numbers).</summary>
        public bool Direita;

        public Coluna(string titulo, float peso = 1, bool direita = false)
        {
            Titulo = titulo;
            Peso = peso <= 0 ? 1 : peso;
            Direita = direita;
        }
    }

    internal class Tabela : Elemento
    {
        public Coluna[] Colunas;
        public List<string[]> Linhas = new List<string[]>();

        public Tabela Linha(params string[] celulas) { Linhas.Add(celulas); return this; }
    }
}
