// Stands in for the maker's report renderer (InovarMais.Reporting over Telerik Reporting): writes a
// Documento as a plain A4 PDF with PdfSharpCore. Each section starts on a new page under the
// document's title; long text wraps, tables repeat their header on each page, images are scaled
// down (an image that cannot be decoded is left out). One writer per call: nothing is shared
// between calls but the font resolver, set once.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharpCore.Drawing;
using PdfSharpCore.Fonts;
using PdfSharpCore.Pdf;

namespace InovarMais.Reporting.Renderizacao
{
    internal class EscritorPdf
    {
        const double Margem = 36, Pad = 2;

        static EscritorPdf()
        {
            // Once per process, before any font is used; if PdfSharpCore already resolved fonts
            // through its own resolver, that one stays (it finds the same system font).
            try { GlobalFontSettings.FontResolver = new ResolvedorLetras(); }
            catch (InvalidOperationException) { }
        }

        readonly Documento doc;
        readonly PdfDocument pdf = new PdfDocument();
        readonly XPen traco = new XPen(XColors.Gray, 0.5);
        readonly XBrush cinzento = new XSolidBrush(XColor.FromArgb(230, 230, 230));
        readonly XFont titulo = Letra(13, true), subtitulo = Letra(10, true), rotulo = Letra(9, true), texto = Letra(9, false);
        XGraphics g;
        double y, largura, fundo;

        EscritorPdf(Documento doc) { this.doc = doc; }

        public static byte[] Escreve(Documento doc)
        {
            return new EscritorPdf(doc).Escreve();
        }

        static XFont Letra(double tamanho, bool negrito)
        {
            return new XFont(ResolvedorLetras.Familia, tamanho, negrito ? XFontStyle.Bold : XFontStyle.Regular,
                new XPdfFontOptions(PdfFontEncoding.Unicode));
        }

        byte[] Escreve()
        {
            pdf.Info.Title = doc.Titulo ?? "";
            if (doc.Seccoes.Count == 0) doc.NovaSeccao();
            foreach (var s in doc.Seccoes)
            {
                NovaPagina();
                foreach (var e in s.Elementos)
                {
                    if (e is Subtitulo) Subtitulo(((Subtitulo)e).Texto);
                    else if (e is Campo) Campo((Campo)e);
                    else if (e is Tabela) Tabela((Tabela)e);
                    else if (e is Imagem) Imagem(((Imagem)e).Dados);
                }
            }
            if (g != null) g.Dispose();
            using (var ms = new MemoryStream())
            {
                pdf.Save(ms, false);
                return ms.ToArray();
            }
        }

        void NovaPagina()
        {
            if (g != null) g.Dispose();
            var p = pdf.AddPage();
            p.Width = XUnit.FromPoint(doc.Paisagem ? 842 : 595);
            p.Height = XUnit.FromPoint(doc.Paisagem ? 595 : 842);
            g = XGraphics.FromPdfPage(p);
            largura = p.Width.Point - 2 * Margem;
            fundo = p.Height.Point - Margem;
            y = Margem;
            var linhas = Quebra(doc.Titulo ?? "", titulo, largura);
            foreach (var l in linhas)
            {
                g.DrawString(l, titulo, XBrushes.Black, new XRect(Margem, y, largura, Altura(titulo)), XStringFormats.TopLeft);
                y += Altura(titulo);
            }
            g.DrawString("Página " + pdf.PageCount, texto, XBrushes.Gray, new XRect(Margem, fundo + 4, largura, Altura(texto)), XStringFormats.TopRight);
            y += 6;
        }

        static double Altura(XFont f) { return f.Size * 1.25; }

        void Espaco(double altura)
        {
            if (y + altura > fundo) NovaPagina();
        }

        void Subtitulo(string t)
        {
            var linhas = Quebra(t ?? "", subtitulo, largura);
            Espaco(linhas.Count * Altura(subtitulo) + 6);
            y += 4;
            foreach (var l in linhas)
            {
                g.DrawString(l, subtitulo, XBrushes.Black, new XRect(Margem, y, largura, Altura(subtitulo)), XStringFormats.TopLeft);
                y += Altura(subtitulo);
            }
            g.DrawLine(traco, Margem, y, Margem + largura, y);
            y += 2;
        }

        void Campo(Campo c)
        {
            string r = string.IsNullOrEmpty(c.Rotulo) ? "" : c.Rotulo + ": ";
            double x = r.Length == 0 ? 0 : g.MeasureString(r, rotulo).Width;
            Espaco(Altura(texto));
            if (x > largura / 2)
            {
                // A long label gets a line of its own; the value goes under it, indented.
                g.DrawString(r, rotulo, XBrushes.Black, new XRect(Margem, y, largura, Altura(texto)), XStringFormats.TopLeft);
                y += Altura(texto);
                Espaco(Altura(texto));
                r = ""; x = 12;
            }
            var linhas = Quebra(c.Valor ?? "", texto, largura - x);
            if (r.Length > 0) g.DrawString(r, rotulo, XBrushes.Black, new XRect(Margem, y, x, Altura(texto)), XStringFormats.TopLeft);
            for (int i = 0; i < linhas.Count; i++)
            {
                if (i > 0) { y += Altura(texto); Espaco(Altura(texto)); }
                g.DrawString(linhas[i], texto, XBrushes.Black, new XRect(Margem + x, y, largura - x, Altura(texto)), XStringFormats.TopLeft);
            }
            y += Altura(texto);
        }

        void Tabela(Tabela t)
        {
            int n = t.Colunas.Length;
            if (n == 0) return;
            var letra = Letra(n > 14 ? 6 : n > 8 ? 7 : 8, false);
            var letraN = Letra(letra.Size, true);
            var larg = t.Larguras(largura, p => g.MeasureString(p, letraN).Width + 2 * Pad, v => v.Length == 0 ? 0 : g.MeasureString(v, letra).Width + 2 * Pad);

            var cab = new string[n];
            for (int i = 0; i < n; i++) cab[i] = t.Colunas[i].Titulo;
            y += 4;
            Espaco(2 * Altura(letraN) + 2 * Pad + Altura(letra) + 2 * Pad);
            Linha(t, cab, larg, letraN, true);
            foreach (var l in t.Linhas)
            {
                var alt = AlturaLinha(l, larg, letra);
                if (y + alt > fundo)
                {
                    NovaPagina();
                    Linha(t, cab, larg, letraN, true);
                }
                Linha(t, l, larg, letra, false);
            }
            y += 4;
        }

        double AlturaLinha(string[] celulas, double[] larg, XFont f)
        {
            int max = 1;
            for (int i = 0; i < larg.Length; i++)
                max = Math.Max(max, Quebra(i < celulas.Length ? celulas[i] : "", f, larg[i] - 2 * Pad).Count);
            return max * Altura(f) + 2 * Pad;
        }

        void Linha(Tabela t, string[] celulas, double[] larg, XFont f, bool cabecalho)
        {
            double alt = AlturaLinha(celulas, larg, f), x = Margem;
            for (int i = 0; i < larg.Length; i++)
            {
                var rect = new XRect(x, y, larg[i], alt);
                if (cabecalho) g.DrawRectangle(cinzento, rect);
                g.DrawRectangle(traco, rect);
                var linhas = Quebra(i < celulas.Length ? celulas[i] : "", f, larg[i] - 2 * Pad);
                var formato = t.Colunas[i].Direita && !cabecalho ? XStringFormats.TopRight : XStringFormats.TopLeft;
                for (int k = 0; k < linhas.Count; k++)
                    g.DrawString(linhas[k], f, XBrushes.Black, new XRect(x + Pad, y + Pad + k * Altura(f), larg[i] - 2 * Pad, Altura(f)), formato);
                x += larg[i];
            }
            y += alt;
        }

        void Imagem(byte[] dados)
        {
            XImage img;
            try { img = XImage.FromStream(() => new MemoryStream(dados)); }
            catch (Exception) { return; }
            using (img)
            {
                double w = img.PointWidth, h = img.PointHeight;
                if (w <= 0 || h <= 0) return;
                double escala = Math.Min(1, Math.Min(Math.Min(largura, 260) / w, Math.Min(fundo - Margem - 40, 260) / h));
                w *= escala; h *= escala;
                y += 4;
                Espaco(h);
                g.DrawImage(img, Margem, y, w, h);
                y += h + 4;
            }
        }

        /// <summary>The text in lines no wider than width: at line breaks, then between words, then
        /// inside a word too long for a line.</summary>
        List<string> Quebra(string s, XFont f, double width)
        {
            var res = new List<string>();
            foreach (var para in s.Replace("\r\n", "\n").Replace('\r', '\n').TrimEnd('\n').Split('\n'))
            {
                string linha = "";
                foreach (var palavra in para.Split(' '))
                {
                    string tenta = linha.Length == 0 ? palavra : linha + " " + palavra;
                    if (g.MeasureString(tenta, f).Width <= width) { linha = tenta; continue; }
                    if (linha.Length > 0) res.Add(linha);
                    linha = palavra;
                    while (linha.Length > 1 && g.MeasureString(linha, f).Width > width)
                    {
                        int k = linha.Length - 1;
                        while (k > 1 && g.MeasureString(linha.Substring(0, k), f).Width > width) k--;
                        res.Add(linha.Substring(0, k));
                        linha = linha.Substring(k);
                    }
                }
                res.Add(linha);
            }
            return res;
        }
    }

    /// <summary>DejaVu Sans (Debian package fonts-dejavu-core), or Liberation Sans, or Arial, read
    /// from the system's font folders.</summary>
    internal class ResolvedorLetras : IFontResolver
    {
        public const string Familia = "DejaVu Sans";
        static readonly string[][] Ficheiros =
        {
            new[] { "DejaVuSans.ttf", "DejaVuSans-Bold.ttf" },
            new[] { "LiberationSans-Regular.ttf", "LiberationSans-Bold.ttf" },
            new[] { "arial.ttf", "arialbd.ttf" },
        };

        public string DefaultFontName { get { return Familia; } }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return new FontResolverInfo(isBold ? "bold" : "regular");
        }

        public byte[] GetFont(string faceName)
        {
            int i = faceName == "bold" ? 1 : 0;
            foreach (var par in Ficheiros)
            {
                var f = Procura(par[i]);
                if (f != null) return File.ReadAllBytes(f);
            }
            throw new FileNotFoundException("Não foi encontrada a letra DejaVu Sans (pacote Debian fonts-dejavu-core).");
        }

        static string Procura(string nome)
        {
            var pastas = new[] { "/usr/share/fonts", "/usr/local/share/fonts", Environment.GetFolderPath(Environment.SpecialFolder.Fonts) };
            foreach (var p in pastas)
            {
                if (string.IsNullOrEmpty(p) || !Directory.Exists(p)) continue;
                foreach (var f in Directory.EnumerateFiles(p, "*.ttf", SearchOption.AllDirectories))
                    if (string.Equals(Path.GetFileName(f), nome, StringComparison.OrdinalIgnoreCase)) return f;
            }
            return null;
        }
    }
}
