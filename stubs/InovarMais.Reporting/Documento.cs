// Stands in for the maker's report renderer (InovarMais.Reporting over Telerik Reporting): the plain
// content a report hands to the writers. A document has a title and one section per data object;
// a section is a list of elements drawn top to bottom: subtitles, "label: value" lines, tables and
// images. Nothing here is static, so reports can be built and rendered in parallel.
using System;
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

        /// <summary>Column widths: a number column as wide as its widest value, the text columns
        /// sharing what is left by weight; no column narrower than the longest word of its title. When
        /// that does not fit, every column shrinks in proportion (and its text wraps). Each writer
        /// gives its own measure of a title word and of a value.</summary>
        public double[] Larguras(double largura, Func<string, double> palavraTitulo, Func<string, double> valor)
        {
            int n = Colunas.Length;
            var precisa = new double[n];
            double fixo = 0, minTexto = 0, pesos = 0;
            for (int i = 0; i < n; i++)
            {
                foreach (var p in (Colunas[i].Titulo ?? "").Split(' '))
                    precisa[i] = Math.Max(precisa[i], palavraTitulo(p));
                if (Colunas[i].Direita)
                {
                    foreach (var l in Linhas)
                        if (i < l.Length && l[i] != null) precisa[i] = Math.Max(precisa[i], valor(l[i]));
                    fixo += precisa[i];
                }
                else
                {
                    minTexto += precisa[i];
                    pesos += Colunas[i].Peso;
                }
            }
            var larg = new double[n];
            double resto = largura - fixo;
            for (int i = 0; i < n; i++)
            {
                if (resto >= minTexto) larg[i] = Colunas[i].Direita ? precisa[i] : precisa[i] + (resto - minTexto) * Colunas[i].Peso / pesos;
                else larg[i] = precisa[i] * largura / (fixo + minTexto);
            }
            return larg;
        }
    }
}
