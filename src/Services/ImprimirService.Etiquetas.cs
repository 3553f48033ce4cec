using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace Dradetix.Services
{
    /// <summary>
    /// Barcode labels (EAN-13) as a PDF. Sizes are in mm, text in pt. Each label is
    /// larguraPagina wide and altura high, with the margins inside it; labels go in nc columns
    /// espH apart and rows espV apart from the top left of an A4 sheet (wider or taller when a row
    /// or a label does not fit), or one label per page when uep. A label holds the logo on the
    /// left, the bars, the 13 digits under them when legenda, a text line and, when asked, the
    /// asset's location.
    /// </summary>
    public partial class ImprimirService
    {
        private const string Letra = "DejaVu Sans";

        private class Etiqueta
        {
            public string Codigo;
            public string Texto;
            public string Local;
        }

        /// <summary>
        /// Labels of the assets numbered numIni to numFim (no upper limit when numFim is 0), or of
        /// every asset when todos or todosBens; when porLocal, only those in the building, floor
        /// and room given (0 = any).
        /// </summary>
        public byte[] GetEtiquetas(double altura, int nc, double ml, double mr, double mt, double mb, bool legenda, int numIni, int numFim,
            double larguraPagina, double espV, bool todos, bool mostrarLocal, bool uep, int idEdificio, int idPiso, int idSala, bool porLocal,
            double tamanhoTexto, bool todosBens, byte[] logotipo, double espH, bool MostrarLocal)
        {
            string sql = "SELECT i.NumInventario, i.Nome, e.Descricao AS Edificio, p.Descricao AS Piso, s.Descricao AS Sala FROM I_Inventario i " +
                "LEFT JOIN I_Edificio e ON e.PK_Edificio = i.FK_Edificio LEFT JOIN I_Piso p ON p.PK_Piso = i.FK_Piso " +
                "LEFT JOIN I_Sala s ON s.PK_Sala = i.FK_Sala WHERE 1 = 1";
            var parametros = new List<SqlParameter>();
            if (!todos && !todosBens)
            {
                sql += " AND i.NumInventario >= @Ini";
                parametros.Add(SQL.Parameter("Ini", numIni));
                if (numFim > 0)
                {
                    sql += " AND i.NumInventario <= @Fim";
                    parametros.Add(SQL.Parameter("Fim", numFim));
                }
            }
            if (porLocal)
            {
                if (idEdificio > 0) { sql += " AND i.FK_Edificio = @Ed"; parametros.Add(SQL.Parameter("Ed", idEdificio)); }
                if (idPiso > 0) { sql += " AND i.FK_Piso = @Piso"; parametros.Add(SQL.Parameter("Piso", idPiso)); }
                if (idSala > 0) { sql += " AND i.FK_Sala = @Sala"; parametros.Add(SQL.Parameter("Sala", idSala)); }
            }
            DataTable dt = SQL.Q(BdItem.InventarioBd, sql + " ORDER BY i.NumInventario", parametros.ToArray());

            var etiquetas = new List<Etiqueta>();
            foreach (DataRow r in dt.Rows)
            {
                string local = string.Join(" / ", new[] { r["Edificio"], r["Piso"], r["Sala"] }.Where(v => v != DBNull.Value).Select(v => v.ToString()));
                etiquetas.Add(new Etiqueta
                {
                    Codigo = Convert.ToString(r["NumInventario"]),
                    Texto = "Nº " + r["NumInventario"] + " " + Convert.ToString(r["Nome"]),
                    Local = mostrarLocal || MostrarLocal ? local : null
                });
            }
            return Desenha(etiquetas, altura, nc, ml, mr, mt, mb, legenda, larguraPagina, espV, uep, tamanhoTexto, logotipo, espH);
        }

        /// <summary>
        /// Labels of the uploaded (code, reference) pairs, in order; a pair without a code is left
        /// out unless todos (it then prints its reference alone).
        /// </summary>
        public byte[] GetEtiquetasByEcxel(double altura, int nc, double ml, double mr, double mt, double mb, bool legenda, int numIni, int numFim,
            double larguraPagina, double espV, bool todos, bool mostrarLocal, IEnumerable<Tuple<string, string>> dados, bool uep,
            double tamanhoTexto, byte[] logotipo, double espH)
        {
            var etiquetas = (dados ?? new List<Tuple<string, string>>())
                .Where(d => todos || !string.IsNullOrWhiteSpace(d.Item1))
                .Select(d => new Etiqueta { Codigo = (d.Item1 ?? "").Trim(), Texto = d.Item2 })
                .ToList();
            return Desenha(etiquetas, altura, nc, ml, mr, mt, mb, legenda, larguraPagina, espV, uep, tamanhoTexto, logotipo, espH);
        }

        /// <summary>
        /// The 13 digits of the EAN-13 code of a number of up to 12 digits (zeros on the left, check
        /// digit added) or of a 13-digit code whose check digit is right; null for anything else.
        /// </summary>
        private static string CodigoEAN13(string codigo)
        {
            if (string.IsNullOrEmpty(codigo) || codigo.Length > 13 || !codigo.All(char.IsDigit))
                return null;
            string doze = codigo.Length == 13 ? codigo.Substring(0, 12) : codigo.PadLeft(12, '0');
            int soma = 0;
            for (int i = 0; i < 12; i++)
                soma += (doze[i] - '0') * (i % 2 == 0 ? 1 : 3);
            string ean = doze + (10 - soma % 10) % 10;
            return codigo.Length == 13 && codigo != ean ? null : ean;
        }

        private byte[] Desenha(List<Etiqueta> etiquetas, double altura, int nc, double ml, double mr, double mt, double mb, bool legenda,
            double largura, double espV, bool uep, double tamanhoTexto, byte[] logotipo, double espH)
        {
            if (etiquetas.Count == 0)
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Não existem bens para imprimir etiquetas");

            Func<double, double> pt = mm => mm * 72 / 25.4;
            double w = pt(largura), h = pt(altura), eh = pt(Math.Max(0, espH)), ev = pt(Math.Max(0, espV));
            double paginaL = uep ? w : Math.Max(pt(210), nc * w + (nc - 1) * eh);
            double paginaA = uep ? h : Math.Max(pt(297), h);
            int linhas = uep ? 1 : Math.Max(1, (int)((paginaA + ev) / (h + ev)));
            int porPagina = uep ? 1 : linhas * nc;

            var fonte = new XFont(Letra, tamanhoTexto, XFontStyle.Regular, new XPdfFontOptions(PdfFontEncoding.Unicode));
            double linhaTexto = tamanhoTexto * 1.2;
            XImage logo = null;
            if (logotipo != null && logotipo.Length > 0)
            {
                try { logo = XImage.FromStream(() => new MemoryStream(logotipo)); }
                catch (Exception) { logo = null; }
            }

            var pdf = new PdfDocument();
            pdf.Info.Title = "Etiquetas";
            XGraphics g = null;
            var escritor = new ZXing.OneD.EAN13Writer();
            for (int n = 0; n < etiquetas.Count; n++)
            {
                if (n % porPagina == 0)
                {
                    if (g != null) g.Dispose();
                    var pagina = pdf.AddPage();
                    pagina.Width = XUnit.FromPoint(paginaL);
                    pagina.Height = XUnit.FromPoint(paginaA);
                    g = XGraphics.FromPdfPage(pagina);
                }
                int k = n % porPagina;
                double x = (k % nc) * (w + eh) + pt(ml);
                double y = (k / nc) * (h + ev) + pt(mt);
                double cw = w - pt(ml) - pt(mr);
                double ch = h - pt(mt) - pt(mb);
                var e = etiquetas[n];

                if (logo != null && ch > 0)
                {
                    double lw = Math.Min(ch * logo.PointWidth / Math.Max(1, logo.PointHeight), cw / 4);
                    double lh = lw * logo.PointHeight / Math.Max(1, logo.PointWidth);
                    g.DrawImage(logo, x, y + (ch - lh) / 2, lw, lh);
                    x += lw + pt(1);
                    cw -= lw + pt(1);
                }

                string ean = CodigoEAN13(e.Codigo);
                var linhasTexto = new List<string>();
                if (ean == null && !string.IsNullOrEmpty(e.Codigo)) linhasTexto.Add(e.Codigo);
                if (!string.IsNullOrEmpty(e.Texto)) linhasTexto.Add(e.Texto);
                if (!string.IsNullOrEmpty(e.Local)) linhasTexto.Add(e.Local);
                double barras = ch - linhasTexto.Count * linhaTexto - (ean != null && legenda ? linhaTexto : 0);
                double yy = y;
                if (ean != null && barras > 0)
                {
                    // The bars keep the quiet zones a reader needs: 11 modules on the left, 7 on the right.
                    bool[] modulos = escritor.encode(ean);
                    double m = cw / (modulos.Length + 18);
                    for (int i = 0; i < modulos.Length; i++)
                        if (modulos[i])
                            g.DrawRectangle(XBrushes.Black, x + (i + 11) * m, yy, m, barras);
                    yy += barras;
                    if (legenda)
                    {
                        g.DrawString(ean, fonte, XBrushes.Black, new XRect(x, yy, cw, linhaTexto), XStringFormats.Center);
                        yy += linhaTexto;
                    }
                }
                foreach (var t in linhasTexto)
                {
                    g.DrawString(Cabe(g, t, fonte, cw), fonte, XBrushes.Black, new XRect(x, yy, cw, linhaTexto), XStringFormats.CenterLeft);
                    yy += linhaTexto;
                }
            }
            if (g != null) g.Dispose();
            if (logo != null) logo.Dispose();
            using (var ms = new MemoryStream())
            {
                pdf.Save(ms, false);
                return ms.ToArray();
            }
        }

        /// <summary>The text cut to fit the width, with "…" when cut.</summary>
        private static string Cabe(XGraphics g, string texto, XFont fonte, double largura)
        {
            if (g.MeasureString(texto, fonte).Width <= largura)
                return texto;
            while (texto.Length > 0 && g.MeasureString(texto + "…", fonte).Width > largura)
                texto = texto.Substring(0, texto.Length - 1);
            return texto + "…";
        }
    }
}
