using Dradetix.Models;
using Dradetix.Services;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;
using static Dradetix.Tests.Apoio;

namespace Dradetix.Tests
{
    /// <summary>
    /// Depreciation upkeep: bulk and monthly recalculation, useful lives, imports of useful lives and
    /// disposals from sheets, hand-edited lines and the disposal checks. The maker's staff account
    /// ("Inovar", with the Supervisor profile) is a token of that type. Figures: a life of 4 years on
    /// 1200 is 25 a month, from the month of acquisition.
    /// </summary>
    [Collection("Servidor")]
    public class ManutencaoAmortizacoesTests
    {
        private readonly ServidorTeste s;
        private readonly HttpClient admin, inovar;
        private const string SemPermissoes = "Não tem permisões para executar esta operação";

        public ManutencaoAmortizacoesTests(ServidorTeste s)
        {
            this.s = s;
            admin = s.Admin();
            // Both clients carry the Supervisor profile. Only this token gets past the maker-only
            // routes, as the refusals to admin show.
            inovar = s.Cliente(Utils.CriaAuthToken("admin", "Inovar", 5, true, "admin", 0));
        }

        /// <summary>A new asset of 1200 bought on 2023-01-10, of a class with a life of 4 years; its key and number.</summary>
        private Tuple<int, int> Bem()
        {
            string nome = Unico("Manutencao");
            // Each asset gets its own class row with a life of 4 and a rate of 25, so resetting
            // lives to the class gives 4 for this asset.
            int classe = Inteiro("INSERT INTO I_ClassificacaoInventario (Classe, Tipo, Bem, Designacao, VidaUtil, TaxaAmortizacao) VALUES ('3', '1', '2', @D, 4, 25) RETURNING Pk_ClassificacaoInventario", "D", nome);
            var bem = new
            {
                Nome = nome, Classificacao = "3.1.2 - Mobiliário", Fk_ClassificacaoInventario = classe, DataStr = "2023-01-10",
                Ceconomica = "07.01.10", Cfuncional = "0.9.5", ContaSNC = "435",
                Aquisicao = new { Fk_CodAquisicao = 1, Fk_TipoDespesaAquisicao = 1, Valor = 1200 }
            };
            // Saving the asset also writes its depreciation lines, which the tests below read,
            // delete and count.
            Assert.Equal("Processado com Sucesso", admin.Enviar("POST", "api/cadastro", bem).Texto());
            var linha = admin.Get("api/cadastro?search=" + Uri.EscapeDataString(nome)).Json().Single();
            return Tuple.Create((int)linha["pk_Inventario"], (int)linha["numInventario"]);
        }

        /// <summary>The asset's saved line of that day: charge and net value (null when there is none).</summary>
        private static Tuple<double, double> Gravada(int pk, string data)
        {
            var dt = SQL.Q(BdItem.InventarioBd, "SELECT ValorAmortizacao, ValorLiquido FROM I_Amortizacao WHERE FkInventario = @P AND Data = @D",
                SQL.Parameter("P", pk), SQL.Parameter("D", DateTime.Parse(data)));
            // Null when the asset has no line dated that day.
            return dt.Rows.Count == 0 ? null : Tuple.Create(Convert.ToDouble(dt.Rows[0][0]), Convert.ToDouble(dt.Rows[0][1]));
        }

        private static int VidaUtil(int pk)
        {
            // The life in use is kept per asset, apart from the class's.
            return Inteiro("SELECT VidaUtil FROM I_AmortizacaoInventario WHERE Fk_Inventario = @P", "P", pk);
        }

        /// <summary>A one-sheet workbook (.xls or .xlsx) of the rows given, each cell a number or a text.</summary>
        private static byte[] Folha(bool xlsx, params object[][] linhas)
        {
            // XSSF writes .xlsx and HSSF writes .xls.
            IWorkbook wb = xlsx ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
            var folha = wb.CreateSheet("Folha1");
            for (int i = 0; i < linhas.Length; i++)
            {
                var row = folha.CreateRow(i);
                for (int j = 0; j < linhas[i].Length; j++)
                {
                    // Any value that is not an int is cast to string, which throws for other
                    // types. Pass only int or string.
                    if (linhas[i][j] is int)
                        row.CreateCell(j).SetCellValue((int)linhas[i][j]);
                    else
                        row.CreateCell(j).SetCellValue((string)linhas[i][j]);
                }
            }
            using (var m = new MemoryStream())
            {
                wb.Write(m);
                return m.ToArray();
            }
        }

        private static JToken Carrega(HttpClient c, string rota, params Tuple<string, byte[]>[] ficheiros)
        {
            var form = new MultipartFormDataContent();
            int n = 0;
            foreach (var f in ficheiros)
                form.Add(new ByteArrayContent(f.Item2), "f" + n++, f.Item1);
            return c.PostAsync(rota, form).Result.Json();
        }

        [Fact]
        public void RecalcularAmortizacoesDeUmMes()
        {
            int pk = Bem().Item1;
            // Only March 2024's line is removed, so the monthly run must write exactly that one
            // back.
            SQL.X(BdItem.InventarioBd, "DELETE FROM I_Amortizacao WHERE FkInventario = @P AND Data >= '2024-03-01' AND Data < '2024-04-01'", SQL.Parameter("P", pk));
            Assert.Equal("Processado com Sucesso", admin.Enviar("POST", "api/cadastro/recalcular/amortizacoes/mensal", new { Ano = 2024, Mes = 3 }).Texto());
            // 15 months, January 2023 to March 2024: 1200 - 375 = 825.
            Assert.Equal(Tuple.Create(25.0, 825.0), Gravada(pk, "2024-03-31"));
        }

        [Fact]
        public void RecalcularTodasEVerificarSeFicaramGravadas()
        {
            int pk = Bem().Item1;
            // The count is taken before the delete, so the bulk rewrite can be checked to restore
            // the same number of lines.
            int linhas = Inteiro("SELECT COUNT(*) FROM I_Amortizacao WHERE FkInventario = @P", "P", pk);
            SQL.X(BdItem.InventarioBd, "DELETE FROM I_Amortizacao WHERE FkInventario = @P", SQL.Parameter("P", pk));
            var r = inovar.Get("api/cadastro/verifica/amortizacoesGravadas");
            Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
            Assert.Equal("As amortizações gravadas em massa não foram concluidas com sucesso", r.Texto());

            Assert.Equal("Processado com Sucesso", inovar.Enviar("POST", "api/cadastro/recalcular/gravarAmortizacoes/inovar").Texto());
            Assert.Equal(linhas, Inteiro("SELECT COUNT(*) FROM I_Amortizacao WHERE FkInventario = @P", "P", pk));
            Assert.Equal(Tuple.Create(25.0, 825.0), Gravada(pk, "2024-03-31"));
            Assert.Equal("As amortizações gravadas em massa foram concluidas com sucesso", inovar.Get("api/cadastro/verifica/amortizacoesGravadas").Texto());
        }

        [Fact]
        public void RecalcularUmBemComOutraVidaUtil()
        {
            int pk = Bem().Item1;
            // Valor is the new life in years.
            Assert.Equal("Processado com Sucesso", admin.Enviar("POST", "api/cadastro/recalcular/gravarAmortizacoes/individual", new { Id = pk, Valor = 8 }).Texto());
            Assert.Equal(8, VidaUtil(pk));
            // 8 years: 150 a year, 12.50 a month.
            Assert.Equal(Tuple.Create(12.5, 1187.5), Gravada(pk, "2023-01-31"));

            // A life outside 0 to 100 is not saved; the depreciation is worked out again as it was.
            Assert.Equal("Processado com Sucesso", admin.Enviar("POST", "api/cadastro/recalcular/gravarAmortizacoes/individual", new { Id = pk, Valor = 101 }).Texto());
            Assert.Equal(8, VidaUtil(pk));
        }

        [Fact]
        public void ReporAVidaUtilDeTodosOsBens()
        {
            int pk = Bem().Item1;
            // The life is moved to 8 first, so the reset has something to undo.
            admin.Enviar("POST", "api/cadastro/recalcular/gravarAmortizacoes/individual", new { Id = pk, Valor = 8 });
            Assert.Equal("Processado com Sucesso", inovar.Enviar("POST", "api/cadastro/recalcular/gravarVidaUtil/inovar").Texto());
            // Back to the 4 years of its classification, and its lines with it.
            Assert.Equal(4, VidaUtil(pk));
            // January 2023: 1200 - 25 = 1175.
            Assert.Equal(Tuple.Create(25.0, 1175.0), Gravada(pk, "2023-01-31"));
        }

        [Fact]
        public void VidaUtilPorFolhaDeCalculo()
        {
            var a = Bem();
            var b = Bem();
            // Each row holds the inventory number and a life. The answer maps numbers to keys,
            // hence IdInventario.
            var folha = Folha(true, new object[] { a.Item2, 6 }, new object[] { b.Item2, 10 });
            var r = Carrega(inovar, "api/cadastro/carregar/BensVidaUtil/excel", Tuple.Create("vidas.xlsx", folha));
            Assert.True((bool)r["success"]);
            var dados = r["dados"].ToObject<List<InventarioVidaUtil>>();
            Assert.Equal(new[] { a.Item1, b.Item1 }, dados.Select(x => x.IdInventario));
            Assert.Equal(new[] { 6, 10 }, dados.Select(x => x.VidaUtil));
            var xls = Carrega(inovar, "api/cadastro/carregar/BensVidaUtil/excel", Tuple.Create("vidas.xls", Folha(false, new object[] { a.Item2, 6 })));
            Assert.Equal(a.Item1, (int)xls["dados"].Single()["idInventario"]);

            // Applying them asks for the maker's daily password, which nothing here has.
            var m = new HttpRequestMessage(HttpMethod.Post, "api/cadastro/recalcular/gravarAmortizacoes/VidaUtil/inovar")
            {
                Content = new StringContent(r["dados"].ToString(), System.Text.Encoding.UTF8, "application/json")
            };
            m.Headers.Add("pass", "123456");
            var recusa = inovar.SendAsync(m).Result;
            Assert.Equal(HttpStatusCode.BadRequest, recusa.StatusCode);
            Assert.Equal(SemPermissoes + ". Acesso inválido", recusa.Texto());
            // The refused request left the life at 4.
            Assert.Equal(4, VidaUtil(a.Item1));

            // What the route runs past that password.
            new InvService().RecalcularGravarAmortizacoesVidaUtil(dados, "teste", "LOG_RECALCULO_AMORTIZACOES_POR_EXCEL");
            Assert.Equal(6, VidaUtil(a.Item1));
            Assert.Equal(10, VidaUtil(b.Item1));
            // 1200 over 6 years is 200 a year, 16.67 a month; over 10 years, 10 a month.
            Assert.Equal(Tuple.Create(16.67, 1183.33), Gravada(a.Item1, "2023-01-31"));
            Assert.Equal(Tuple.Create(10.0, 1190.0), Gravada(b.Item1, "2023-01-31"));
        }

        [Fact]
        public void FolhaDeVidaUtilComErros()
        {
            var a = Bem();
            Func<byte[], string> mensagem = f => (string)Carrega(inovar, "api/cadastro/carregar/BensVidaUtil/excel", Tuple.Create("v.xlsx", f))["message"];
            // A life of 150 makes the whole file fail.
            Assert.Equal("A estrutura do ficheiro não é válida. Foram encontrados bens com vida útil inválido.",
                mensagem(Folha(true, new object[] { a.Item2, 150 })));
            Assert.Equal("A estrutura do ficheiro não é válida. O Bem nº2000000000 não existe.",
                mensagem(Folha(true, new object[] { 2000000000, 5 })));
            // A heading row makes the file fail, while the same kind of text row at the end is
            // passed over.
            Assert.Equal("A estrutura do ficheiro não é válida. Foram encontrados bens com nº de inventário inválido.",
                mensagem(Folha(true, new object[] { "Nº", "Vida" }, new object[] { a.Item2, 5 })));
            // A last row that is not a number (a total, say) is passed over.
            var r = Carrega(inovar, "api/cadastro/carregar/BensVidaUtil/excel", Tuple.Create("v.xlsx", Folha(true, new object[] { a.Item2, 5 }, new object[] { "Total", "" })));
            Assert.Single(r["dados"]);

            // A .csv name is refused.
            Assert.Equal("Erro: Formato não Permitido", (string)Carrega(inovar, "api/cadastro/carregar/BensVidaUtil/excel", Tuple.Create("v.csv", new byte[] { 49 }))["message"]);
            Assert.Equal("Não há documento a processar", (string)Carrega(inovar, "api/cadastro/carregar/BensVidaUtil/excel")["message"]);
            var folha = Folha(true, new object[] { a.Item2, 5 });
            // Two parts are refused even when both hold the same sheet.
            Assert.Equal("Só é perimitido tratar de um ficheiro de cada vez.",
                (string)Carrega(inovar, "api/cadastro/carregar/BensVidaUtil/excel", Tuple.Create("1.xlsx", folha), Tuple.Create("2.xlsx", folha))["message"]);
        }

        [Fact]
        public void EditarEApagarUmaLinha()
        {
            int pk = Bem().Item1;
            var linha = (JObject)admin.Get("api/cadastro/" + pk).Json()["lstAmortizacao"].Single(x => (DateTime)x["data"] == new DateTime(2023, 3, 31));
            linha["valorAmortizacao"] = 20;
            // Net after January and February at 25 each, then this charge of 20: 1200 - 25 - 25 -
            // 20 = 1130.
            linha["valorLiquido"] = 1130;
            Assert.Equal("Processado com Sucesso", inovar.Enviar("POST", "api/cadastro/gravarAmortizacao/individual", linha).Texto());
            Assert.Equal(Tuple.Create(20.0, 1130.0), Gravada(pk, "2023-03-31"));

            int id = (int)linha["pk_Amortizacao"];
            Assert.Equal("Processado com Sucesso", inovar.Enviar("DELETE", "api/cadastro/apagaAmortizacao/" + id).Texto());
            Assert.Null(Gravada(pk, "2023-03-31"));
            // The deletion is logged under the line's own key.
            Assert.Equal(1, Inteiro("SELECT COUNT(*) FROM I_Log WHERE Accao = 'AMORT. REMOVIDO' AND Id = @I", "I", id));
            // A line no longer there is nothing to delete.
            Assert.Equal("Processado com Sucesso", inovar.Enviar("DELETE", "api/cadastro/apagaAmortizacao/" + id).Texto());
        }

        [Fact]
        public void CorrigirAbatesComAmortizacoesErradas()
        {
            // The check looks at the selected year: 2024 for this test, then back to what it was.
            NoAnoAtivo(2024, CorrigeAbates);
        }

        private void CorrigeAbates()
        {
            // All three are written off on 2024-10-20. Then one loses its disposal line and one
            // gets a November line after the disposal, while the third stays as written.
            int semAbate = Bem().Item1, comMais = Bem().Item1, certo = Bem().Item1;
            foreach (int pk in new[] { semAbate, comMais, certo })
                Assert.Equal("Processado com Sucesso", admin.Enviar("PUT", "api/inventarioabate/" + pk, new { Fk_Inventario = pk, Fk_CodAbate = 1, Data = "2024-10-20" }).Texto());
            SQL.X(BdItem.InventarioBd, "DELETE FROM I_Amortizacao WHERE FkInventario = @P AND Tipo = 'Abate'", SQL.Parameter("P", semAbate));
            SQL.X(BdItem.InventarioBd, "INSERT INTO I_Amortizacao (FkInventario, Data, ValorAmortizacao, ValorLiquido, ValorBruto, Taxa, VidaUtil, Tipo, TipoInfo) " +
                "VALUES (@P, '2024-11-30', 25, 650, 1200, 25, 3, '', 'Normal')", SQL.Parameter("P", comMais));

            var erros = (JArray)inovar.Get("api/cadastro/verifica/ErrosAbatesAmortizacoes").Json()["dados"];
            // Only this test's assets are kept, since other assets in the shared database may also
            // be reported.
            var meus = new JArray(erros.Where(x => new[] { semAbate, comMais, certo }.Contains((int)x["idInventario"])));
            // The untouched asset is not reported, and the two faults come in this order.
            Assert.Equal(new[] { semAbate, comMais }, meus.Select(x => (int)x["idInventario"]));
            Assert.Equal("Não tem a linha de abate gravada", (string)meus[0]["erro"]);
            Assert.Equal("Tem amortizações gravadas depois do abate", (string)meus[1]["erro"]);

            // Posting the reported errors back is what corrects them.
            Assert.Equal("Processado com Sucesso", inovar.Enviar("POST", "api/cadastro/gravarAmortizacao/Lista", meus).Texto());
            erros = (JArray)inovar.Get("api/cadastro/verifica/ErrosAbatesAmortizacoes").Json()["dados"];
            Assert.DoesNotContain(erros, x => new[] { semAbate, comMais }.Contains((int)x["idInventario"]));
            // January 2023 to September 2024 leave 675; the charge of November is undone.
            Assert.Equal(Tuple.Create(0.0, 675.0), Gravada(semAbate, "2024-10-20"));
            Assert.Equal(Tuple.Create(0.0, 675.0), Gravada(comMais, "2024-11-30"));
        }

        [Fact]
        public void AbatesPorFolhaDeCalculo()
        {
            var a = Bem();
            var b = Bem();
            // Each row holds the inventory number, the disposal date as yyyy-MM-dd text and the
            // disposal code as text.
            var folha = Folha(true, new object[] { a.Item2, "2024-06-30", "01" }, new object[] { b.Item2, "2024-07-15", "02" });
            var r = Carrega(inovar, "api/cadastro/carregar/BensAbater/excel", Tuple.Create("abates.xlsx", folha));
            Assert.True((bool)r["success"]);
            Assert.Equal(new[] { a.Item1, b.Item1 }, r["dados"].Select(x => (int)x["idInventario"]));

            Assert.Equal("Processado com Sucesso", inovar.Enviar("POST", "api/cadastro/recalcular/abates/lista", r["dados"]).Texto());
            Assert.Equal("01", CodigoAbate(a.Item1));
            Assert.Equal("02", CodigoAbate(b.Item1));
            // January 2023 to May 2024 leave 1200 - 17 x 25 = 775; the disposal ends the lines.
            Assert.Equal(Tuple.Create(0.0, 775.0), Gravada(a.Item1, "2024-06-30"));
            // No line is kept after the disposal date.
            Assert.Equal(0, Inteiro("SELECT COUNT(*) FROM I_Amortizacao WHERE FkInventario = @P AND Data > '2024-06-30'", "P", a.Item1));

            // Loading the same sheet after the disposals are applied is refused.
            Assert.Equal("O Bem nº" + a.Item2 + " já tem abate.",
                (string)Carrega(inovar, "api/cadastro/carregar/BensAbater/excel", Tuple.Create("abates.xlsx", folha))["message"]);
        }

        private static string CodigoAbate(int pk)
        {
            return (string)SQL.Q(BdItem.InventarioBd, "SELECT c.Codigo FROM I_InventarioAbate a INNER JOIN I_CodAbate c ON c.Pk_CodAbate = a.Fk_CodAbate WHERE a.Fk_Inventario = @P",
                SQL.Parameter("P", pk)).Rows[0][0];
        }

        [Fact]
        public void FolhaDeAbatesComErros()
        {
            var a = Bem();
            // Each case puts one valid row first, then the rows given.
            Func<object[][], string> mensagem = l => (string)Carrega(inovar, "api/cadastro/carregar/BensAbater/excel",
                Tuple.Create("a.xlsx", Folha(true, new[] { new object[] { a.Item2, "2024-06-30", "01" } }.Concat(l).ToArray())))["message"];
            // Code "09" is refused as a disposal code.
            Assert.Equal("O Bem nº" + a.Item2 + " tem código de abate inválido.", mensagem(new[] { new object[] { a.Item2, "2024-06-30", "09" } }));
            Assert.Equal("A estrutura do ficheiro não é válida. Foram encontrados bens com data de abate inválida.",
                mensagem(new[] { new object[] { a.Item2, "30-06-2024", "01" }, new object[] { "" } }));
            // The asset was bought on 2023-01-10, so a disposal on 2022-12-31 comes before it and
            // is refused.
            Assert.Equal("O Bem nº" + a.Item2 + " tem data superior à data de abate pretendida", mensagem(new[] { new object[] { a.Item2, "2022-12-31", "01" } }));
            Assert.Equal("A estrutura do ficheiro não é válida. O Bem nº2000000000 não existe.", mensagem(new[] { new object[] { 2000000000, "2024-06-30", "01" } }));
        }

        [Fact]
        public void SoOPessoalDoFabricanteComPerfilSupervisor()
        {
            var bem = Bem();
            // These refusals answer BadRequest with plain text. The sheet loads and the disposal
            // check answer JSON with a message instead.
            Func<HttpResponseMessage, string> recusa = r => { Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode); return r.Texto(); };
            Assert.Equal(SemPermissoes, recusa(admin.Enviar("POST", "api/cadastro/recalcular/gravarAmortizacoes/inovar")));
            Assert.Equal(SemPermissoes, recusa(admin.Get("api/cadastro/verifica/amortizacoesGravadas")));
            Assert.Equal(SemPermissoes, recusa(admin.Enviar("POST", "api/cadastro/recalcular/gravarVidaUtil/inovar")));
            Assert.Equal(SemPermissoes, recusa(admin.Enviar("POST", "api/cadastro/recalcular/abates/lista", new object[0])));
            Assert.Equal(SemPermissoes, recusa(admin.Enviar("POST", "api/cadastro/gravarAmortizacao/individual", new { Fk_Iventario = bem.Item1 })));
            Assert.Equal(SemPermissoes, recusa(admin.Enviar("DELETE", "api/cadastro/apagaAmortizacao/1")));
            Assert.Equal(SemPermissoes, recusa(admin.Enviar("POST", "api/cadastro/gravarAmortizacao/Lista", new object[0])));
            Assert.Equal(SemPermissoes, (string)admin.Get("api/cadastro/verifica/ErrosAbatesAmortizacoes").Json()["message"]);
            var folha = Tuple.Create("v.xlsx", Folha(true, new object[] { bem.Item2, 5 }));
            Assert.Equal(SemPermissoes, (string)Carrega(admin, "api/cadastro/carregar/BensVidaUtil/excel", folha)["message"]);
            Assert.Equal(SemPermissoes, (string)Carrega(admin, "api/cadastro/carregar/BensAbater/excel", folha)["message"]);

            // The monthly and single-asset recalculations are open to any Supervisor, and to no one else.
            string login = "gestor" + Guid.NewGuid().ToString("N").Substring(0, 6);
            Apoio.CriaUtilizador(login, "segredo1", "Gestor");
            var gestor = s.Cliente(s.Atk(login, "segredo1"));
            const string SoSupervisor = "Só utilizadores com perfil Supervisor é que podem executar esta tarefa";
            Assert.Equal(SoSupervisor, recusa(gestor.Enviar("POST", "api/cadastro/recalcular/amortizacoes/mensal", new { Ano = 2024, Mes = 3 })));
            Assert.Equal(SoSupervisor, recusa(gestor.Enviar("POST", "api/cadastro/recalcular/gravarAmortizacoes/individual", new { Id = bem.Item1, Valor = 8 })));
            // The refused change left the life at 4.
            Assert.Equal(4, VidaUtil(bem.Item1));
            // Month and year are checked even for a Supervisor: 13 and 1800 are refused.
            Assert.Equal("O mês não é válido", recusa(admin.Enviar("POST", "api/cadastro/recalcular/amortizacoes/mensal", new { Ano = 2024, Mes = 13 })));
            Assert.Equal("O ano está fora do alcançe", recusa(admin.Enviar("POST", "api/cadastro/recalcular/amortizacoes/mensal", new { Ano = 1800, Mes = 3 })));
        }

        [Fact]
        public void UmaRecalculacaoDeCadaVez()
        {
            int pk = Bem().Item1;
            // This static flag marks a recalculation in progress. The finally clears it, so a
            // failed assertion cannot block the other tests sharing the server.
            InvService.EstaAGravarAmortizacoes = true;
            try
            {
                const string ACorrer = "Neste momento está a correr uma tarefa para recalcular as amortizações. Por favor aguarde.";
                Assert.Equal(ACorrer, inovar.Enviar("POST", "api/cadastro/recalcular/gravarAmortizacoes/inovar").Texto());
                Assert.Equal(ACorrer, inovar.Get("api/cadastro/verifica/amortizacoesGravadas").Texto());
                Assert.Equal(ACorrer, admin.Enviar("POST", "api/cadastro/recalcular/gravarAmortizacoes/individual", new { Id = pk, Valor = 8 }).Texto());
                Assert.Equal(ACorrer, inovar.Enviar("POST", "api/cadastro/recalcular/abates/lista", new object[0]).Texto());
                Assert.Equal("Neste momento está a correr uma tarefa para recalcular as amortizações mensais. Por favor aguarde.",
                    admin.Enviar("POST", "api/cadastro/recalcular/amortizacoes/mensal", new { Ano = 2024, Mes = 3 }).Texto());
            }
            finally
            {
                InvService.EstaAGravarAmortizacoes = false;
            }
            // None of the refused runs changed the life.
            Assert.Equal(4, VidaUtil(pk));
        }
    }
}
