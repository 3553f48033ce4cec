/*
 * Integration tests that drive the asset-file endpoints of a shared running server over HTTP, then
 * check both the responses and the rows or images left in the database. Each test creates its own
 * assets with NovoBem, which writes straight to the inventory table with an inventory number from
 * a static counter, so no two tests share an asset. Upload tests build multipart forms with Form
 * and Ficheiro from pictures drawn in memory by Imagem. Excel exports are parsed back with NPOI
 * through Folha and Linha, and label PDFs are checked by page count and page size. Multi-file
 * uploads answer with one line per file, in the order the files were sent.
 */
using Dradetix.Services;
using InvDAL.DAL;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using Xunit;
using static Dradetix.Tests.Apoio;

namespace Dradetix.Tests
{
    /// <summary>
    /// Asset files through the running host: photos, documents, the manual, the Excel export and
    /// the barcode labels. Assets and places are written straight to their tables, each test with
    /// its own numbers.
    /// </summary>
    [Collection("Servidor")]
    public class FicheirosTests
    {
        /// <summary>
        /// Server fixture shared by the "Servidor" collection; supplies the admin client, plain
        /// clients and session tokens that the tests use.
        /// </summary>
        private readonly ServidorTeste s;
        /// <summary>
        /// Static so that it outlives each test instance; the first NovoBem call gets 8800001, the
        /// next 8800002, and so on.
        /// </summary>
        private static int numInventario = 8800000;

        public FicheirosTests(ServidorTeste s)
        {
            this.s = s;
        }

        /// <summary>
        /// Saves a minimal asset and returns it; location keys default to 0, and EtiquetasPorLocal
        /// relies on a 0 room key keeping an asset out of that room's labels.
        /// </summary>
        private static I_Inventario NovoBem(string nome, int edificio = 0, int piso = 0, int sala = 0)
        {
            // Interlocked.Increment returns the new value, so each asset gets a distinct number.
            // Data is today, which the Excel test later compares with the exported date cell.
            var i = new I_Inventario { NumInventario = Interlocked.Increment(ref numInventario), Nome = nome, Data = DateTime.Today, FK_Edificio = edificio, FK_Piso = piso, FK_Sala = sala };
            // The tests read Pk_Inventario from this object after Save to reach the row through
            // the API.
            i.Save("teste");
            return i;
        }

        /// <summary>
        /// Returns the encoded bytes of a solid-colour bitmap with the given size and format; the
        /// upload tests use these to check resizing and the format that is kept.
        /// </summary>
        private static byte[] Imagem(int largura, int altura, ImageFormat formato)
        {
            using (var b = new Bitmap(largura, altura))
            using (var m = new MemoryStream())
            {
                // The Graphics object is disposed before the bitmap is encoded, so the fill is
                // finished when Save runs.
                using (var g = Graphics.FromImage(b))
                    g.Clear(Color.SteelBlue);
                b.Save(m, formato);
                return m.ToArray();
            }
        }

        /// <summary>
        /// Each file becomes its own part named f0, f1, … with the given file name, so the server
        /// receives one file per argument in argument order.
        /// </summary>
        private static MultipartFormDataContent Form(params Tuple<string, byte[]>[] ficheiros)
        {
            var form = new MultipartFormDataContent();
            int n = 0;
            foreach (var f in ficheiros)
                form.Add(new ByteArrayContent(f.Item2), "f" + n++, f.Item1);
            return form;
        }

        /// <summary>
        /// Pairs a file name with its contents for Form.
        /// </summary>
        private static Tuple<string, byte[]> Ficheiro(string nome, byte[] b)
        {
            return Tuple.Create(nome, b);
        }

        // --- Photos ---

        [Fact]
        public void FotografiaDeUmBemEnviadaReduzidaELida()
        {
            var bem = NovoBem("Bem com fotografia");
            var form = Form(Ficheiro("foto.png", Imagem(400, 300, ImageFormat.Png)));
            // "Inv" carries the asset's primary key, not its inventory number; an "Imagem" value
            // of 0 asks for a new image row.
            form.Add(new StringContent(bem.Pk_Inventario.ToString()), "Inv");
            form.Add(new StringContent("0"), "Imagem");
            var r = s.Admin().PostAsync("api/upload", form).Result;
            Assert.Equal(HttpStatusCode.Created, r.StatusCode);
            Assert.Equal("foto.png - Processado", r.Texto());

            // The asset is read again from the database because the upload sets its image key
            // there.
            int pkImagem = new I_Inventario(bem.Pk_Inventario).FK_Imagem;
            var img = s.Admin().Get("api/imagens/" + pkImagem).Json();
            Assert.Equal(pkImagem, (int)img["pk_Imagem"]);
            using (var lida = Image.FromStream(new MemoryStream(Convert.FromBase64String((string)img["imagem"]))))
            {
                Assert.Equal(ImageFormat.Png, lida.RawFormat);
                // A 400 x 300 upload comes back 200 x 150: the width is brought down to 200 and
                // the height follows the same ratio.
                Assert.Equal(200, lida.Width);
                Assert.Equal(150, lida.Height);
            }

            // A new photo sent with the asset's image key takes its place; a narrow one keeps its width.
            form = Form(Ficheiro("foto.jpg", Imagem(120, 90, ImageFormat.Jpeg)));
            form.Add(new StringContent(bem.Pk_Inventario.ToString()), "Inv");
            form.Add(new StringContent(pkImagem.ToString()), "Imagem");
            Assert.Equal("foto.jpg - Processado", s.Admin().PostAsync("api/upload", form).Result.Texto());
            // The asset's image key is unchanged, so the existing image row was overwritten
            // instead of a new one being added.
            Assert.Equal(pkImagem, new I_Inventario(bem.Pk_Inventario).FK_Imagem);
            using (var lida = Image.FromStream(new MemoryStream(Convert.FromBase64String((string)s.Admin().Get("api/imagens/" + pkImagem).Json()["imagem"]))))
            {
                Assert.Equal(ImageFormat.Jpeg, lida.RawFormat);
                // Width 120 is under the 200 limit, so no resizing is done and the JPEG format is
                // kept.
                Assert.Equal(120, lida.Width);
            }
        }

        [Fact]
        public void RegrasDoEnvioDeFotografias()
        {
            var bem = NovoBem("Bem das regras de fotografias");
            // Adds the asset key and an "Imagem" of 0 to a form, so each case below asks for a new
            // photo.
            Func<MultipartFormDataContent, int, MultipartFormDataContent> comBem = (f, inv) =>
            {
                f.Add(new StringContent(inv.ToString()), "Inv");
                f.Add(new StringContent("0"), "Imagem");
                return f;
            };
            // 2049 × 1024 = 2,098,176 bytes, one KB over 2 MB (2,097,152 bytes).
            var grande = new byte[2049 * 1024];
            var r = s.Admin().PostAsync("api/upload", comBem(Form(Ficheiro("doc.pdf", Encoding.ASCII.GetBytes("%PDF-1.4")), Ficheiro("grande.png", grande)), bem.Pk_Inventario)).Result;
            Assert.Equal(HttpStatusCode.Created, r.StatusCode);
            // One request with two bad files still answers Created; each file gives one line
            // joined by Environment.NewLine, and error lines do not repeat the file name.
            Assert.Equal(new[] { "Erro: Formato não Permitido", "Erro: O limite máximo para a imagem é de 2Mb" }, r.Texto().Split(new[] { Environment.NewLine }, StringSplitOptions.None));
            // No accepted file, so the asset still has no image.
            Assert.Equal(0, new I_Inventario(bem.Pk_Inventario).FK_Imagem);

            // 999999999 is an asset key that no test creates, so a valid image fails here.
            Assert.Equal("Erro ao processar imagem", s.Admin().PostAsync("api/upload", comBem(Form(Ficheiro("a.png", Imagem(10, 10, ImageFormat.Png))), 999999999)).Result.Texto());

            // A form with fields but no file part is refused with BadRequest.
            r = s.Admin().PostAsync("api/upload", comBem(new MultipartFormDataContent(), bem.Pk_Inventario)).Result;
            Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
            Assert.Equal("Não há documento a processar", r.Texto());

            // A fresh random login per run, so user creation never collides with an earlier run.
            string login = "fi" + Guid.NewGuid().ToString("N").Substring(0, 10);
            Apoio.CriaUtilizador(login, "segredo1", "Gestor");
            // A user with the "Gestor" role gets a permissions refusal for photo uploads.
            Assert.Equal("Não tem permissões", s.Cliente(s.Atk(login, "segredo1")).PostAsync("api/upload", comBem(Form(Ficheiro("a.png", Imagem(10, 10, ImageFormat.Png))), bem.Pk_Inventario)).Result.Texto());
        }

        [Fact]
        public void ImportacaoDeFotografiasPeloNumeroDeInventario()
        {
            var bem = NovoBem("Bem da importação");
            // Files are matched by inventory number (NumInventario) in the name, not by primary
            // key; only one of the four can be attached.
            var resp = s.Admin().PostAsync("api/importarImagensInv", Form(
                Ficheiro(bem.NumInventario + ".png", Imagem(300, 100, ImageFormat.Png)),
                Ficheiro("999999999.png", Imagem(20, 20, ImageFormat.Png)),
                Ficheiro("sem-numero.png", Imagem(20, 20, ImageFormat.Png)),
                Ficheiro(bem.NumInventario + ".txt", Encoding.ASCII.GetBytes("texto")))).Result.Json();
            // The answer is a JSON array with one line per file in upload order; both an unknown
            // number and a name with no number get the same message, and a .txt file fails on
            // format even though its number matches.
            Assert.Equal(new[]
            {
                bem.NumInventario + ".png - Associado ao Bem Nº" + bem.NumInventario,
                "999999999.png - O nome do ficheiro não corresponde a nenhum numero de inventário",
                "sem-numero.png - O nome do ficheiro não corresponde a nenhum numero de inventário",
                bem.NumInventario + ".txt - Formato não Permitido"
            }, resp.Select(x => (string)x).ToArray());
            int pkImagem = new I_Inventario(bem.Pk_Inventario).FK_Imagem;
            // Reads the stored bytes through ImagensService directly, bypassing HTTP; the 300-wide
            // import is narrowed to 200 like a normal upload.
            using (var lida = Image.FromStream(new MemoryStream(new ImagensService().GetObjImagem(pkImagem).Imagem)))
                Assert.Equal(200, lida.Width);

            // An empty form gives an array holding a single message.
            Assert.Equal("Não há imagens a processar", (string)s.Admin().PostAsync("api/importarImagensInv", new MultipartFormDataContent()).Result.Json().Single());
        }

        // --- Documents ---

        [Fact]
        public void DocumentosDeUmBemEnviadosListadosDescarregadosEApagados()
        {
            var bem = NovoBem("Bem com documentos");
            var pdf = Encoding.ASCII.GetBytes("%PDF-1.4 fatura");
            var form = Form(Ficheiro("fatura.pdf", pdf));
            // Documents use "tipo" for the section and "id" for the asset key, unlike the photo
            // form's "Inv" and "Imagem".
            form.Add(new StringContent("Aquisicao"), "tipo");
            form.Add(new StringContent(bem.Pk_Inventario.ToString()), "id");
            var r = s.Admin().PostAsync("api/documentos", form).Result;
            Assert.Equal(HttpStatusCode.Created, r.StatusCode);
            Assert.Equal("fatura.pdf - Processado", r.Texto());

            // Listing filters by both section (Parte) and asset; the other section for the same
            // asset is empty.
            var lista = s.Admin().Get("api/documentos?Parte=Aquisicao&Id=" + bem.Pk_Inventario).Json();
            var doc = lista.Single();
            Assert.Equal("fatura.pdf", (string)doc["nomeDocumento"]);
            Assert.Empty(s.Admin().Get("api/documentos?Parte=Abate&Id=" + bem.Pk_Inventario).Json());
            // Leaving out Id gives JSON null, not an empty array.
            Assert.Equal(JTokenType.Null, s.Admin().Get("api/documentos?Parte=Aquisicao").Json().Type);

            int pk = (int)doc["pk_Documento"];
            // The download is authorised by a token in the query string, so a plain client without
            // admin headers is used.
            var d = s.Cliente().Get("api/downloaddoc/" + pk + "?tk=" + s.Atk());
            Assert.Equal(HttpStatusCode.OK, d.StatusCode);
            Assert.Equal("application/octet-stream", d.Content.Headers.ContentType.MediaType);
            // The body must match the uploaded bytes exactly, sent as a generic binary stream.
            Assert.Equal(pdf, Bytes(d));
            // A wrong token answers NotFound, not Unauthorized.
            Assert.Equal(HttpStatusCode.NotFound, s.Cliente().Get("api/downloaddoc/" + pk + "?tk=errado").StatusCode);

            Assert.Equal("Removido", s.Admin().Enviar("DELETE", "api/documentos/" + pk).Texto());
            Assert.Empty(s.Admin().Get("api/documentos?Parte=Aquisicao&Id=" + bem.Pk_Inventario).Json());
            // Deleting the same key again fails with BadRequest; only the start of the message is
            // checked.
            r = s.Admin().Enviar("DELETE", "api/documentos/" + pk);
            Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
            Assert.StartsWith("Erro ao remover documento", r.Texto());
        }

        [Fact]
        public void RegrasDoEnvioDeDocumentos()
        {
            var bem = NovoBem("Bem das regras de documentos");
            // A null tipo or id leaves that field out of the form, which lets the missing-data
            // case be built.
            Func<MultipartFormDataContent, string, string, MultipartFormDataContent> com = (f, tipo, id) =>
            {
                if (tipo != null) f.Add(new StringContent(tipo), "tipo");
                if (id != null) f.Add(new StringContent(id), "id");
                return f;
            };
            string inv = bem.Pk_Inventario.ToString();
            // 4097 × 1024 = 4,195,328 bytes is refused while 4096 × 1024 + 1023 = 4,195,327 is
            // accepted, so the 4 MB boundary lies between these two sizes, one byte apart. An
            // .xlsx is accepted and an .exe is not.
            var r = s.Admin().PostAsync("api/documentos", com(Form(
                Ficheiro("mapa.xlsx", new byte[] { 1 }),
                Ficheiro("programa.exe", new byte[] { 1 }),
                Ficheiro("grande.pdf", new byte[4097 * 1024]),
                Ficheiro("limite.pdf", new byte[4096 * 1024 + 1023])), "Geral", inv)).Result;
            Assert.Equal(new[] { "mapa.xlsx - Processado", "Erro: Formato não Permitido", "Erro: O limite máximo para o documento é de 4Mb", "limite.pdf - Processado" },
                r.Texto().Split(new[] { Environment.NewLine }, StringSplitOptions.None));
            // Sorted because listing order is not asserted; the two rejected files were not
            // stored.
            Assert.Equal(new[] { "limite.pdf", "mapa.xlsx" }, s.Admin().Get("api/documentos?Parte=Geral&Id=" + inv).Json().Select(x => (string)x["nomeDocumento"]).OrderBy(x => x).ToArray());

            Func<MultipartFormDataContent, HttpResponseMessage> envia = f => s.Admin().PostAsync("api/documentos", f).Result;
            // No "tipo" gives BadRequest with the missing-data message.
            var semTipo = envia(com(Form(Ficheiro("a.pdf", new byte[] { 1 })), null, inv));
            Assert.Equal(HttpStatusCode.BadRequest, semTipo.StatusCode);
            Assert.Equal("Documento não processado por falta de dados", semTipo.Texto());
            // A non-numeric "id" gives a different message from a missing one.
            Assert.Equal("Documento não processado por dados incorrectos", envia(com(Form(Ficheiro("a.pdf", new byte[] { 1 })), "Geral", "x1")).Texto());
            Assert.Equal("Não há documento a processar", envia(com(new MultipartFormDataContent(), "Geral", inv)).Texto());

            string login = "fd" + Guid.NewGuid().ToString("N").Substring(0, 10);
            Apoio.CriaUtilizador(login, "segredo1", "Gestor");
            var gestor = s.Cliente(s.Atk(login, "segredo1"));
            // The "Gestor" role cannot upload documents either.
            Assert.Equal("Não tem permissões", gestor.PostAsync("api/documentos", com(Form(Ficheiro("a.pdf", new byte[] { 1 })), "Geral", inv)).Result.Texto());
        }

        [Fact]
        public void ManualDeUtilizacao()
        {
            // The manual is fetched with the word "manual" in place of a document key; it must be
            // a one-page PDF.
            var r = s.Cliente().Get("api/downloaddoc/manual?tk=" + s.Atk());
            Assert.Equal(HttpStatusCode.OK, r.StatusCode);
            Assert.Equal("application/pdf", r.Content.Headers.ContentType.MediaType);
            Assert.Equal(1, Paginas(Bytes(r)));
            // Without a token the manual is NotFound.
            Assert.Equal(HttpStatusCode.NotFound, s.Cliente().Get("api/downloaddoc/manual").StatusCode);
        }

        // --- Excel export ---

        private static ISheet Folha(HttpResponseMessage r)
        {
            // Checks status, type and file name, then reads the body as a binary .xls workbook and
            // returns its first sheet.
            Assert.Equal(HttpStatusCode.OK, r.StatusCode);
            Assert.Equal("application/vnd.ms-excel", r.Content.Headers.ContentType.MediaType);
            Assert.Contains("Inventario.xls", r.Content.Headers.ContentDisposition.ToString());
            return new HSSFWorkbook(new MemoryStream(Bytes(r))).GetSheetAt(0);
        }

        /// <summary>
        /// Scans data rows from 1 (row 0 holds the headers) for a numeric cell in the given column
        /// equal to the number; returns null when no row matches. The null check skips rows whose
        /// cell in that column is empty.
        /// </summary>
        private static IRow Linha(ISheet folha, int coluna, int numero)
        {
            for (int i = 1; i <= folha.LastRowNum; i++)
                if (folha.GetRow(i).GetCell(coluna) != null && folha.GetRow(i).GetCell(coluna).NumericCellValue == numero)
                    return folha.GetRow(i);
            return null;
        }

        [Fact]
        public void ExportacaoDoInventarioParaExcel()
        {
            var ed = new I_Edificio { Descricao = "Edifício da exportação" };
            ed.Save("teste");
            var bem = NovoBem("Bem exportado", ed.PK_Edificio);
            // Acquisition value stored in its own table; it appears in column 6 of the default
            // layout.
            new I_InventarioAquisicao { Fk_Inventario = bem.Pk_Inventario, Valor = 1234.5 }.Save("teste");

            var folha = Folha(s.Cliente().Get("api/ExportarInventarioExcel?tk=" + s.Atk()));
            Assert.Equal("Nº Inventário", folha.GetRow(0).GetCell(0).StringCellValue);
            // In the default layout column 0 holds the inventory number; columns 1, 5, 6 and 7
            // hold name, date, value and building.
            var linha = Linha(folha, 0, bem.NumInventario);
            Assert.Equal("Bem exportado", linha.GetCell(1).StringCellValue);
            Assert.Equal(DateTime.Today, (DateTime)linha.GetCell(5).DateCellValue);
            Assert.Equal(1234.5, linha.GetCell(6).NumericCellValue);
            Assert.Equal("Edifício da exportação", linha.GetCell(7).StringCellValue);

            // The "Inovar" account type gets the layout with the internal key first.
            string tk = Utils.CriaAuthToken("admin", "Inovar", 5, true, "", 0);
            folha = Folha(s.Cliente().Get("api/ExportarInventarioExcel?tk=" + tk));
            Assert.Equal("Id", folha.GetRow(0).GetCell(0).StringCellValue);
            Assert.Equal("Conta SNC", folha.GetRow(0).GetCell(19).StringCellValue);
            // In this layout the inventory number moves to column 1 and column 0 holds the primary
            // key; the header row reaches at least column 19.
            Assert.Equal(bem.Pk_Inventario, (int)Linha(folha, 1, bem.NumInventario).GetCell(0).NumericCellValue);

            var r = s.Cliente().Get("api/ExportarInventarioExcel?tk=errado");
            // A bad token here answers Unauthorized with a message, unlike the download and label
            // endpoints, which answer NotFound.
            Assert.Equal(HttpStatusCode.Unauthorized, r.StatusCode);
            Assert.Equal("Requer autenticação", r.Texto());
        }

        // --- Labels ---

        [Fact]
        public void EtiquetasPorIntervaloDeNumeros()
        {
            // Created in order, so A and C bound a range holding A, B and C; the fourth gets a
            // higher number and is outside it.
            var a = NovoBem("Etiqueta A");
            NovoBem("Etiqueta B");
            var c = NovoBem("Etiqueta C");
            NovoBem("Fora do intervalo");
            string tk = s.Atk();
            // As the config read below shows, al, lp, ev and tamanhoTexto_pt are stored as altura,
            // larguraPagina_mm, espacamentoVertical and tamanhoTexto_pt; legenda=1 comes back as
            // legendaNoCodigo true.
            var r = s.Cliente().Get("api/etiquetas?tk=" + tk + "&uep=true&legenda=1&al=30&lp=65.5&ev=4.5&inicial=" + a.NumInventario + "&Final=" + c.NumInventario + "&tamanhoTexto_pt=7.5");
            Assert.Equal(HttpStatusCode.OK, r.StatusCode);
            Assert.Equal("application/pdf", r.Content.Headers.ContentType.MediaType);
            Assert.Contains("Etiquetas.pdf", r.Content.Headers.ContentDisposition.ToString());
            var pdf = Bytes(r);
            // One label a page, each page the size of a label (65.5 x 30 mm).
            Assert.Equal(3, Paginas(pdf));
            using (var doc = PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import))
            {
                // Rounded because the page size is converted from PDF points to millimetres.
                Assert.Equal(65.5, Math.Round(doc.Pages[0].Width.Millimeter, 1));
                Assert.Equal(30, Math.Round(doc.Pages[0].Height.Millimeter));
            }

            // The layout printed is kept as the label settings.
            var conf = s.Cliente().Get("api/etiquetas/config").Json();
            Assert.Equal(30, (double)conf["altura"]);
            Assert.Equal(65.5, (double)conf["larguraPagina_mm"]);
            Assert.Equal(4.5, (double)conf["espacamentoVertical"]);
            Assert.Equal(7.5, (double)conf["tamanhoTexto_pt"]);
            Assert.True((bool)conf["legendaNoCodigo"]);

            // Several columns go on one sheet.
            r = s.Cliente().Get("api/etiquetas?tk=" + tk + "&c=3&lp=60&inicial=" + a.NumInventario + "&Final=" + c.NumInventario + "&tamanhoTexto_pt=x");
            Assert.Equal(1, Paginas(Bytes(r)));
            // A value that is not a number gives the default text size.
            Assert.Equal(5.67, (double)s.Cliente().Get("api/etiquetas/config").Json()["tamanhoTexto_pt"]);
        }

        [Fact]
        public void EtiquetasPorLocal()
        {
            var ed = new I_Edificio { Descricao = "Edifício das etiquetas" };
            ed.Save("teste");
            var piso = new I_Piso { Descricao = "Piso 0", FK_Edificio = ed.PK_Edificio };
            piso.Save("teste");
            var sala = new I_Sala { Descricao = "Sala 1", FK_Piso = piso.PK_Piso };
            sala.Save("teste");
            NovoBem("Na sala", ed.PK_Edificio, piso.PK_Piso, sala.PK_Sala);
            NovoBem("Também na sala", ed.PK_Edificio, piso.PK_Piso, sala.PK_Sala);
            NovoBem("No piso", ed.PK_Edificio, piso.PK_Piso);
            // porLocal=1 selects by place: building plus floor takes the two assets in the room
            // and the one only on the floor, three in all.
            string q = "api/etiquetas?tk=" + s.Atk() + "&uep=true&rp=true&porLocal=1&idEdificio=" + ed.PK_Edificio + "&idPiso=" + piso.PK_Piso;
            Assert.Equal(3, Paginas(Bytes(s.Cliente().Get(q))));
            // Adding the room key narrows the selection to the two assets placed in that room.
            Assert.Equal(2, Paginas(Bytes(s.Cliente().Get(q + "&idSala=" + sala.PK_Sala))));
        }

        [Fact]
        public void EtiquetasDeUmaFolhaDeCalculo()
        {
            var wb = new HSSFWorkbook();
            var folha = wb.CreateSheet("Etiquetas");
            // Column 0 holds the code and column 1 the text; the third row has an empty code, and
            // codes of different shapes are mixed.
            string[,] dados = { { "123", "Referência 1" }, { "5601234567892", "Referência 2" }, { "", "Sem código" }, { "ABC-1", "Código livre" } };
            for (int i = 0; i < dados.GetLength(0); i++)
            {
                var row = folha.CreateRow(i);
                row.CreateCell(0).SetCellValue(dados[i, 0]);
                row.CreateCell(1).SetCellValue(dados[i, 1]);
            }
            byte[] xls;
            using (var m = new MemoryStream())
            {
                wb.Write(m);
                xls = m.ToArray();
            }
            // Posts the sheet with a "data" field holding JSON options; here the token travels
            // inside that JSON, not in the query string.
            Func<string, HttpResponseMessage> envia = data =>
            {
                var form = Form(Ficheiro("etiquetas.xls", xls));
                form.Add(new StringContent(data), "data");
                return s.Cliente().PostAsync("api/etiquetas", form).Result;
            };
            string tk = s.Atk();
            var r = envia("{\"tk\":\"" + tk + "\",\"uep\":true,\"legenda\":\"1\",\"TamanhoTexto_pt\":6}");
            Assert.Equal(HttpStatusCode.OK, r.StatusCode);
            // The row without a code is left out, unless all rows are asked for.
            Assert.Equal(3, Paginas(Bytes(r)));
            // With "est" set to "true" the row without a code is printed too, giving four pages.
            Assert.Equal(4, Paginas(Bytes(envia("{\"tk\":\"" + tk + "\",\"uep\":true,\"est\":\"true\",\"TamanhoTexto_pt\":6}"))));
            // A wrong token inside the JSON answers NotFound.
            Assert.Equal(HttpStatusCode.NotFound, envia("{\"tk\":\"errado\",\"TamanhoTexto_pt\":6}").StatusCode);
        }

        /// <summary>
        /// Each case changes one query parameter and expects BadRequest with the exact message,
        /// including the trailing space in the page-width text.
        /// </summary>
        [Theory]
        [InlineData("c=0", "O numero de colunas tem valor incorrecto")]
        [InlineData("c=6", "O numero de colunas tem valor incorrecto")]
        [InlineData("al=51", "O limite de altura tem valor incorrecto")]
        [InlineData("lp=39", "Largura de pagina deve estar entre 40 e 270 mm ")]
        [InlineData("lp=271", "Largura de pagina deve estar entre 40 e 270 mm ")]
        [InlineData("lp=60&ml=15&mr=10", "Os parametros originam uma largura incorrecta para o codigo de barras. A largura minima: 40 mm")]
        [InlineData("tamanhoTexto_pt=0", "O valor mínimo para o tamanho de texto é de 3pt")]
        [InlineData("tamanhoTexto_pt=26", "O valor máximo para o tamanho de texto é de 25pt")]
        [InlineData("inicial=999999990&Final=999999999", "Não existem bens para imprimir etiquetas")]
        public void RegrasDasEtiquetas(string parametros, string erro)
        {
            // Only the parameter under test is added, so the other settings keep their defaults
            // and cannot trigger a different error first.
            var r = s.Cliente().Get("api/etiquetas?tk=" + s.Atk() + "&" + parametros);
            Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
            Assert.Equal(erro, r.Texto());
        }

        [Fact]
        public void EtiquetasSemSessaoValida()
        {
            // A wrong token answers NotFound before the number range is used.
            Assert.Equal(HttpStatusCode.NotFound, s.Cliente().Get("api/etiquetas?tk=errado&inicial=1&Final=2").StatusCode);
        }

        [Fact]
        public void LogotipoDasEtiquetas()
        {
            // PNG is accepted and GIF refused in the same request, each file giving one line.
            var r = s.Admin().PostAsync("api/etiquetas/upload/logotipo", Form(Ficheiro("logo.png", Imagem(800, 200, ImageFormat.Png)), Ficheiro("logo.gif", Imagem(10, 10, ImageFormat.Gif)))).Result;
            Assert.Equal(HttpStatusCode.Created, r.StatusCode);
            Assert.Equal(new[] { "logo.png - Processado", "Erro: Formato não Permitido" }, r.Texto().Split(new[] { Environment.NewLine }, StringSplitOptions.None));
            var logo = (string)s.Cliente().Get("api/etiquetas/config").Json()["logotipo"];
            using (var lida = Image.FromStream(new MemoryStream(Convert.FromBase64String(logo))))
                Assert.Equal(640, lida.Width);

            // 1025 × 1024 bytes is one KB over 1 MB; the logo limit is half that of asset photos.
            Assert.Equal("Erro: O limite máximo para a imagem é de 1Mb", s.Admin().PostAsync("api/etiquetas/upload/logotipo", Form(Ficheiro("grande.png", new byte[1025 * 1024]))).Result.Texto());

            string login = "fl" + Guid.NewGuid().ToString("N").Substring(0, 10);
            Apoio.CriaUtilizador(login, "segredo1", "Gestor");
            // The "Gestor" role cannot remove the logo.
            Assert.Equal("Não tem permissões", s.Cliente(s.Atk(login, "segredo1")).Enviar("DELETE", "api/etiquetas/remover/logotipo/1").Texto());

            // The admin removes logo 1, after which the config reports the logo as null, so later
            // config reads see no logo.
            Assert.Equal("Removido com sucesso", s.Admin().Enviar("DELETE", "api/etiquetas/remover/logotipo/1").Texto());
            Assert.Equal(JTokenType.Null, s.Cliente().Get("api/etiquetas/config").Json()["logotipo"].Type);
        }
    }
}
