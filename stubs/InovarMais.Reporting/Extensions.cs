// Stands in for the maker's report renderer (InovarMais.Reporting.Extensions over Telerik
// Reporting): a report of Relatorios.Inventario rendered to PDF (PdfSharpCore) or Word 2007 (NPOI
// XWPF) from its own data, and several PDFs joined into one.
using System.Collections.Generic;
using System.IO;
using InovarMais.Reporting.Renderizacao;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using Relatorios.Inventario;

namespace InovarMais.Reporting
{
    public static class Extensions
    {
        /// <summary>The report as one PDF document.</summary>
        public static byte[] ToPDF(this RelatorioBase relatorio)
        {
            return EscritorPdf.Escreve(relatorio.Conteudo());
        }

        /// <summary>The report as one Word 2007 (.docx) document.</summary>
        public static byte[] ToWord2007(this RelatorioBase relatorio)
        {
            return EscritorWord.Escreve(relatorio.Conteudo());
        }

        /// <summary>The pages of every PDF, in order, in one PDF document.</summary>
        public static byte[] JuntarPDFs(IEnumerable<Stream> pdfs)
        {
            using (var saida = new PdfDocument())
            {
                foreach (var s in pdfs)
                {
                    if (s.CanSeek) s.Position = 0;
                    using (var entrada = PdfReader.Open(s, PdfDocumentOpenMode.Import))
                        foreach (var pagina in entrada.Pages) saida.AddPage(pagina);
                }
                using (var ms = new MemoryStream())
                {
                    saida.Save(ms, false);
                    return ms.ToArray();
                }
            }
        }
    }
}
