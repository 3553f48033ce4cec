// Stands in for the maker's report renderer (InovarMais.Reporting over Telerik Reporting): writes a
// Documento as a plain Word 2007 (.docx) file with NPOI XWPF: the title, one section per data object
// (each on a new page), "label: value" paragraphs, tables and images (converted to PNG; an image
// that cannot be decoded is left out).
using System;
using System.IO;
using NPOI.OpenXmlFormats.Wordprocessing;
using NPOI.XWPF.UserModel;

namespace InovarMais.Reporting.Renderizacao
{
    internal static class EscritorWord
    {
        public static byte[] Escreve(Documento doc)
        {
            var w = new XWPFDocument();
            var sect = w.Document.body.sectPr ?? (w.Document.body.sectPr = new CT_SectPr());
            if (sect.pgSz == null) sect.pgSz = new CT_PageSz();
            sect.pgSz.w = (ulong)(doc.Paisagem ? 16838 : 11906);
            sect.pgSz.h = (ulong)(doc.Paisagem ? 11906 : 16838);
            sect.pgSz.orient = doc.Paisagem ? ST_PageOrientation.landscape : ST_PageOrientation.portrait;
            if (sect.pgMar == null) sect.pgMar = new CT_PageMar();
            sect.pgMar.top = 720;
            sect.pgMar.bottom = 720;
            sect.pgMar.left = sect.pgMar.right = 720;
            int largura = (doc.Paisagem ? 16838 : 11906) - 2 * 720;

            if (doc.Seccoes.Count == 0) doc.NovaSeccao();
            for (int s = 0; s < doc.Seccoes.Count; s++)
            {
                var p = w.CreateParagraph();
                p.IsPageBreak = s > 0;
                Texto(p, doc.Titulo, true, 14);
                foreach (var e in doc.Seccoes[s].Elementos)
                {
                    if (e is Subtitulo)
                    {
                        p = w.CreateParagraph();
                        p.SpacingBefore = 120;
                        Texto(p, ((Subtitulo)e).Texto, true, 11);
                    }
                    else if (e is Campo)
                    {
                        var c = (Campo)e;
                        p = w.CreateParagraph();
                        p.SpacingAfter = 0;
                        if (!string.IsNullOrEmpty(c.Rotulo)) Texto(p, c.Rotulo + ": ", true, 9);
                        Texto(p, c.Valor, false, 9);
                    }
                    else if (e is Tabela) Tabela(w, (Tabela)e, largura);
                    else if (e is Imagem) Imagem(w, ((Imagem)e).Dados);
                }
            }
            using (var ms = new MemoryStream())
            {
                w.Write(ms);
                return ms.ToArray();
            }
        }

        static void Texto(XWPFParagraph p, string texto, bool negrito, int tamanho)
        {
            var linhas = (texto ?? "").Replace("\r\n", "\n").Replace('\r', '\n').TrimEnd('\n').Split('\n');
            var r = p.CreateRun();
            r.IsBold = negrito;
            r.FontSize = tamanho;
            for (int i = 0; i < linhas.Length; i++)
            {
                if (i > 0) r.AddBreak();
                r.AppendText(linhas[i]);
            }
        }

        static void Tabela(XWPFDocument w, Tabela t, int largura)
        {
            int n = t.Colunas.Length;
            if (n == 0) return;
            int tamanho = n > 14 ? 6 : n > 8 ? 7 : 8;
            var tab = w.CreateTable(t.Linhas.Count + 1, n);
            tab.SetCellMargins(0, 40, 0, 40);
            // Twips, from an estimate of the text's width (no font measuring here).
            var larg = t.Larguras(largura, p => p.Length * tamanho * 13 + 100, v => v.Length * tamanho * 12 + 100);
            for (int j = 0; j < n; j++) tab.SetColumnWidth(j, (ulong)larg[j]);
            for (int j = 0; j < n; j++) Celula(tab.GetRow(0).GetCell(j), t.Colunas[j].Titulo, true, tamanho, false);
            tab.GetRow(0).IsRepeatHeader = true;
            for (int i = 0; i < t.Linhas.Count; i++)
                for (int j = 0; j < n; j++)
                    Celula(tab.GetRow(i + 1).GetCell(j), j < t.Linhas[i].Length ? t.Linhas[i][j] : "", false, tamanho, t.Colunas[j].Direita);
            w.CreateParagraph();
        }

        static void Celula(XWPFTableCell cel, string texto, bool negrito, int tamanho, bool direita)
        {
            var p = cel.Paragraphs[0];
            p.SpacingAfter = 0;
            if (direita) p.Alignment = ParagraphAlignment.RIGHT;
            if (negrito) cel.SetColor("E6E6E6");
            Texto(p, texto, negrito, tamanho);
        }

        static void Imagem(XWPFDocument w, byte[] dados)
        {
            byte[] png;
            int lw, lh;
            try
            {
                using (var img = SixLabors.ImageSharp.Image.Load(dados))
                using (var ms = new MemoryStream())
                {
                    SixLabors.ImageSharp.ImageExtensions.SaveAsPng(img, ms);
                    png = ms.ToArray();
                    lw = img.Width; lh = img.Height;
                }
            }
            catch (Exception) { return; }
            double escala = Math.Min(1, 260.0 / Math.Max(lw, lh));
            using (var ms = new MemoryStream(png))
                w.CreateParagraph().CreateRun().AddPicture(ms, (int)PictureType.PNG, "imagem.png",
                    (int)(lw * escala * 12700), (int)(lh * escala * 12700));
        }
    }
}
