/*
 * Plants deliberately broken rows directly in the inventory database, calls a maintenance endpoint
 * with the support-user client, then reads the tables back to check the repair and, where one is
 * written, its I_Log entry. The same calls made with the ordinary admin client check the refusals,
 * which come back as the text "Não tem permissões", the text "null", or NotFound, depending on the
 * endpoint. Database access goes through Valor for reads and through Bem, which builds a minimal
 * asset. A static counter supplies every inventory number and account code used here, so each one
 * is distinct within a run.
 */
using Dradetix.Services;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;
using static Dradetix.Tests.Apoio;

namespace Dradetix.Tests
{
    /// <summary>
    /// The maintenance tools of api/auxilio, for the maker's support users ("Inovar"), each run on
    /// data broken on purpose, and the SIC-AP export.
    /// </summary>
    [Collection("Servidor")]
    public class AuxilioTests
    {
        private readonly ServidorTeste s;
        /// <summary>
        /// Two clients on the same server: one carries a hand-built support token, and the other is
        /// the plain administrator, used to show what ordinary users get.
        /// </summary>
        private readonly HttpClient inovar, admin;
        /// <summary>
        /// Initialised once per class as 620000000 plus a random multiple of 10 from 0 to 999990,
        /// so the value lies between 620000000 and 620999990. Every use pre-increments it, so the
        /// first number actually used is the start plus one.
        /// </summary>
        private static int numero = 620000000 + new Random().Next(0, 100000) * 10;

        public AuxilioTests(ServidorTeste s)
        {
            this.s = s;
            // The token comes from Utils.CriaAuthToken with the login "admin" and the support
            // arguments shown, and this is the only client that gets the repairs and listings
            // through.
            inovar = s.Cliente(Utils.CriaAuthToken("admin", "Inovar", 5, true, "admin", 0));
            admin = s.Admin();
        }

        private static object Valor(string sql, params object[] nomesValores)
        {
            // Pairs the flat arguments as name, value, name, value. For example, ("P", 5, "Q", 7)
            // gives parameters P=5 and Q=7. An odd trailing argument is dropped by the integer
            // division.
            var p = Enumerable.Range(0, nomesValores.Length / 2).Select(i => SQL.Parameter((string)nomesValores[2 * i], nomesValores[2 * i + 1])).ToArray();
            var dt = SQL.Q(BdItem.InventarioBd, sql, p);
            // Returns null when no row comes back, so Assert.NotNull on the result checks that a
            // matching row, such as a log entry, exists.
            return dt.Rows.Count == 0 ? null : dt.Rows[0][0];
        }

        /// <summary>An asset with its acquisition row; returns its key.</summary>
        private static int Bem(string nome, string data = "2023-05-10", string designacao = "Mobiliário", int sala = 0, int piso = 0, int ed = 0)
        {
            // Each asset takes the next numero as its NumInventario and the fixed functional class
            // 0.9.5. The date string goes through DateTime.Parse, and building, floor and room
            // default to 0.
            int pk = Inteiro("INSERT INTO I_Inventario (NumInventario, Nome, Designacao, Data, ClassificacaoFuncional, FK_Edificio, FK_Piso, FK_Sala) " +
                "VALUES (@N, @Nome, @D, @Data, '0.9.5', @Ed, @P, @S) RETURNING Pk_Inventario",
                "N", ++numero, "Nome", nome, "D", designacao, "Data", DateTime.Parse(data), "Ed", ed, "P", piso, "S", sala);
            // Every asset gets exactly one acquisition row, worth 80 with codes 1 and 1. Tests
            // that need a repeated row insert the extra one themselves.
            Inteiro("INSERT INTO I_InventarioAquisicao (Fk_Inventario, Fk_CodAquisicao, Fk_TipoDespesaAquisicao, Valor) VALUES (@P, 1, 1, 80) RETURNING Pk_InventarioAquisicao", "P", pk);
            return pk;
        }

        [Fact]
        public void ContarEReDatarBensIguais()
        {
            // Three assets share one unique name. a and b are dated 2023-05-10 and the third a day
            // later, so asking with a's date counts 2 identical assets.
            string nome = Unico("Cadeira");
            int a = Bem(nome), b = Bem(nome);
            Bem(nome, "2023-05-11");
            var corpo = JObject.FromObject(new { Pk_Inventario = a, Nome = nome, Classificacao = "Mobiliário", Cfuncional = "0.9.5", Data = "2023-05-10T00:00:00",
                Aquisicao = new { Valor = 80 }, Abate = new { } });
            Assert.Equal("2", inovar.Enviar("POST", "api/auxilio", corpo).Texto());

            // The impossible date of 30 February gets BadRequest with "Data Inválida".
            var r = inovar.Enviar("PUT", "api/auxilio/0?ndata=2023-02-30", corpo);
            Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
            Assert.Equal("Data Inválida", r.Texto());
            // The new date is sent as a URL-encoded JSON string, where %22 is a double quote.
            // After the PUT, b carries 2024-02-01 and a log row records the change.
            Assert.Equal("Processado com Sucesso", inovar.Enviar("PUT", "api/auxilio/0?ndata=%222024-02-01T00:00:00%22", corpo).Texto());
            Assert.Equal(new DateTime(2024, 2, 1), (DateTime)Valor("SELECT Data FROM I_Inventario WHERE Pk_Inventario = @P", "P", b));
            // The old date no longer matches anything, while the body moved to the new date
            // matches the same two assets again.
            Assert.Equal("0", inovar.Enviar("POST", "api/auxilio", corpo).Texto());
            corpo["Data"] = "2024-02-01T00:00:00";
            Assert.Equal("2", inovar.Enviar("POST", "api/auxilio", corpo).Texto());
            // Their depreciation is worked out again: nothing saved before the new date.
            Assert.Equal(0L, (long)Valor("SELECT COUNT(*) FROM I_Amortizacao WHERE FkInventario IN (@A, @B) AND Data < '2024-02-01'", "A", a, "B", b));
            Assert.NotNull(Valor("SELECT 1 FROM I_Log WHERE Accao = 'DATA AQUISICAO ALTERADA' AND Id = @P", "P", b));
            // A name with no equals gets an explanatory text instead of a count.
            Assert.Equal("Não existem bens iguais ao indicado", inovar.Enviar("PUT", "api/auxilio/0?ndata=2024-03-01", JObject.FromObject(new { Nome = Unico("Nada"),
                Aquisicao = new { }, Abate = new { } })).Texto());
        }

        [Fact]
        public void AquisicoesEAbatesRepetidos()
        {
            // Two separate assets are given one duplicate kind each: a gets a second acquisition
            // worth 999, and b gets two disposal rows.
            int a = Bem(Unico("Mesa")), b = Bem(Unico("Mesa"));
            // The key of a's original acquisition row is read before the duplicate exists, so the
            // test can later show that the repair keeps this row and drops the added one.
            int primeira = Convert.ToInt32(Valor("SELECT Pk_InventarioAquisicao FROM I_InventarioAquisicao WHERE Fk_Inventario = @P", "P", a));
            Inteiro("INSERT INTO I_InventarioAquisicao (Fk_Inventario, Valor) VALUES (@P, 999) RETURNING Pk_InventarioAquisicao", "P", a);
            Inteiro("INSERT INTO I_InventarioAbate (Fk_Inventario, Fk_CodAbate) VALUES (@P, 0), (@P, 0) RETURNING Pk_InventarioAbate", "P", b);

            // The listing is a JSON array of objects with id and msg. Single requires exactly one
            // message per asset, naming its inventory number and the kind of repeated row.
            var lista = inovar.Get("api/auxilioInvRepetidos").Json();
            Assert.Equal("NºInv " + NumInv(a) + ", tem 2 registos de aquisição", (string)lista.Single(x => (int)x["id"] == a)["msg"]);
            Assert.Equal("NºInv " + NumInv(b) + ", tem 2 registos de abate", (string)lista.Single(x => (int)x["id"] == b)["msg"]);
            // Other users get nothing and may not fix them.
            Assert.Equal("null", admin.Get("api/auxilioInvRepetidos").Texto());
            Assert.Equal("Não tem permissões", admin.Enviar("POST", "api/auxilioInvRepetidos").Texto());

            Assert.Equal("Processado com Sucesso", inovar.Enviar("POST", "api/auxilioInvRepetidos").Texto());
            lista = inovar.Get("api/auxilioInvRepetidos").Json();
            // After the repair neither asset is listed, a keeps only its first acquisition, b
            // keeps one disposal, and the removal is logged against a.
            Assert.DoesNotContain(lista, x => (int)x["id"] == a || (int)x["id"] == b);
            Assert.Equal(primeira, Convert.ToInt32(Valor("SELECT Pk_InventarioAquisicao FROM I_InventarioAquisicao WHERE Fk_Inventario = @P", "P", a)));
            Assert.Equal(1L, (long)Valor("SELECT COUNT(*) FROM I_InventarioAbate WHERE Fk_Inventario = @P", "P", b));
            Assert.NotNull(Valor("SELECT 1 FROM I_Log WHERE Accao = 'AQUISICAO REPETIDA REMOVIDA' AND Id = @P", "P", a));
        }

        [Fact]
        public void CorrigirLocais()
        {
            // Builds a complete location chain of entity, building, floor and room, each linked to
            // the one above by its key.
            int ent = Inteiro("INSERT INTO I_Entidade (NomeEntidade) VALUES (@N) RETURNING PK_Entidade", "N", Unico("Escola"));
            int ed = Inteiro("INSERT INTO I_Edificio (Descricao, Fk_Entidade) VALUES ('Bloco', @E) RETURNING PK_Edificio", "E", ent);
            int piso = Inteiro("INSERT INTO I_Piso (Descricao, FK_Edificio) VALUES ('Piso 1', @E) RETURNING PK_Piso", "E", ed);
            int sala = Inteiro("INSERT INTO I_Sala (Descricao, FK_Piso) VALUES ('Sala 1', @P) RETURNING PK_Sala", "P", piso);
            // semPiso has only its room set, so the repair must fill floor, building and entity
            // from that room. semSala points at room key 987654321, which nothing here creates,
            // and must end with its floor, building and entity and a room of 0.
            int semPiso = Bem(Unico("Mesa"), sala: sala), semSala = Bem(Unico("Mesa"), sala: 987654321, piso: piso, ed: ed);

            Assert.Equal("Não tem permissões", admin.Enviar("POST", "api/auxilio/corrigirlocais").Texto());
            Assert.Equal("Processado com Sucesso", inovar.Enviar("POST", "api/auxilio/corrigirlocais").Texto());
            // Joins an asset's four location columns with commas, such as "12,34,56,78", so a
            // whole location compares as one string.
            Func<int, string> local = pk => string.Join(",", SQL.Q(BdItem.InventarioBd, "SELECT Fk_Entidade, FK_Edificio, FK_Piso, FK_Sala FROM I_Inventario WHERE Pk_Inventario = @P",
                SQL.Parameter("P", pk)).Rows[0].ItemArray);
            Assert.Equal(string.Join(",", ent, ed, piso, sala), local(semPiso));
            Assert.Equal(string.Join(",", ent, ed, piso, 0), local(semSala));
            Assert.NotNull(Valor("SELECT 1 FROM I_Log WHERE Accao = 'Corrigir Associação de localização de bens'"));
        }

        [Fact]
        public void AnosCivisEmFaltaEEmExcesso()
        {
            // Works from the current year. The previous year is deleted, the year two back is made
            // to exist locked, and a year six ahead is added unlocked, so the repair faces one
            // missing year and one extra year.
            int atual = DateTime.Today.Year;
            admin.Get("api/ano");
            SQL.X(BdItem.InventarioBd, "DELETE FROM I_Ano WHERE Ano IN (@A1, @A2); INSERT INTO I_Ano (Ano, Bloqueado) SELECT @A2, 1 WHERE NOT EXISTS (SELECT 1 FROM I_Ano WHERE Ano = @A2); " +
                "INSERT INTO I_Ano (Ano, Bloqueado) SELECT @Excesso, 0 WHERE NOT EXISTS (SELECT 1 FROM I_Ano WHERE Ano = @Excesso)",
                SQL.Parameter("A1", atual - 1), SQL.Parameter("A2", atual - 2), SQL.Parameter("Excesso", atual + 6));

            // The message counts only duplicate years. None are planted here, so it reads 0 even
            // though the missing and extra years are handled.
            Assert.Equal("Foram Removidos 0 Anos Duplicados", inovar.Enviar("POST", "api/auxilio/corrigeDuplicacaoAnos").Texto());
            var anos = admin.Get("api/ano").Json();
            // After the repair the previous year exists and is locked, the year six ahead is gone,
            // and the current year appears once.
            Assert.True((bool)anos.Single(a => (int)a["ano"] == atual - 1)["bloqueado"]);
            Assert.DoesNotContain(anos, a => (int)a["ano"] == atual + 6);
            Assert.Single(anos, a => (int)a["ano"] == atual);
            Assert.Equal("Não tem permissões", admin.Enviar("POST", "api/auxilio/corrigeDuplicacaoAnos").Texto());
        }

        [Fact]
        public void AssociarBensATaxaDeAmortizacao()
        {
            // A class with a useful life of 8 and a rate of 12.5 is created. The asset is then
            // pointed at it, but Bem writes no I_AmortizacaoInventario row, so the service lists
            // the asset as having no depreciation.
            int cl = Inteiro("INSERT INTO I_ClassificacaoInventario (Classe, Tipo, Bem, Designacao, VidaUtil, TaxaAmortizacao) VALUES ('3', '1', '2', 'Mobiliário', 8, 12.5) RETURNING Pk_ClassificacaoInventario");
            int pk = Bem(Unico("Estante"));
            SQL.X(BdItem.InventarioBd, "UPDATE I_Inventario SET Fk_ClassificacaoInventario = @C WHERE Pk_Inventario = @P", SQL.Parameter("C", cl), SQL.Parameter("P", pk));
            // The service is called directly, not through HTTP, to read its list of assets without
            // depreciation.
            Assert.Contains(new AuxiliosService().DevListaInventarioSemAmortizacao(), x => x.Pk_Inventario == pk);

            Assert.Equal("Processado com sucesso", inovar.Enviar("POST", "api/auxilio/AssociaInventarioAmortizacao").Texto());
            // The repair copies the class's life of 8 onto the asset and creates its depreciation
            // rows.
            Assert.Equal(8, Convert.ToInt32(Valor("SELECT VidaUtil FROM I_AmortizacaoInventario WHERE Fk_Inventario = @P", "P", pk)));
            Assert.NotEqual(0L, (long)Valor("SELECT COUNT(*) FROM I_Amortizacao WHERE FkInventario = @P", "P", pk));

            // The notification of assets without a rate does the same.
            SQL.X(BdItem.InventarioBd, "DELETE FROM I_AmortizacaoInventario WHERE Fk_Inventario = @P", SQL.Parameter("P", pk));
            Assert.Equal("Processado com sucesso", inovar.Enviar("POST", "api/auxilio/trataDaNotificacao", new { TipoNotificacao = 5 }).Texto());
            Assert.DoesNotContain(new AuxiliosService().DevListaInventarioSemAmortizacao(), x => x.Pk_Inventario == pk);
        }

        [Fact]
        public void ClassificacoesFuncionaisEPatrimoniais()
        {
            // Both assets get the functional class 9.9.9. The repair gives the 2019 asset 2.1.3
            // and the 2022 asset 0.9.5, so the value chosen follows the acquisition date.
            int antigo = Bem(Unico("Mesa"), "2019-03-01"), novo = Bem(Unico("Mesa"), "2022-03-01");
            SQL.X(BdItem.InventarioBd, "UPDATE I_Inventario SET ClassificacaoFuncional = '9.9.9' WHERE Pk_Inventario IN (@A, @B)", SQL.Parameter("A", antigo), SQL.Parameter("B", novo));
            Assert.Equal("Processado com sucesso", inovar.Enviar("POST", "api/auxilio/corrigeClfuncional").Texto());
            Assert.Equal("2.1.3", (string)Valor("SELECT ClassificacaoFuncional FROM I_Inventario WHERE Pk_Inventario = @P", "P", antigo));
            Assert.Equal("0.9.5", (string)Valor("SELECT ClassificacaoFuncional FROM I_Inventario WHERE Pk_Inventario = @P", "P", novo));

            // A notification of assets without patrimonial class carries the class chosen for each.
            var r = inovar.Enviar("POST", "api/auxilio/trataDaNotificacao", new { TipoNotificacao = 4, Dados = new[] { new { Id = antigo, Valor = NumInv(antigo), ValorStr = "" } } });
            Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
            Assert.Equal("Indique a cl. patrimonial do NºInv " + NumInv(antigo), r.Texto());
            // Account codes are "42" followed by the next numero. For example, numero 620000051
            // gives "42620000051", so each code is new.
            string conta = "42" + (++numero);
            Assert.Equal("Processado com sucesso", inovar.Enviar("POST", "api/auxilio/trataDaNotificacao",
                new { TipoNotificacao = 4, Dados = new[] { new { Id = antigo, Valor = 0, ValorStr = conta }, new { Id = novo, Valor = 0, ValorStr = conta } } }).Texto());
            // Type 4 with no Dados, and the unknown type 8, both get the same invalid-operation
            // message.
            Assert.Equal("O tipo de operação não é válido", inovar.Enviar("POST", "api/auxilio/trataDaNotificacao", new { TipoNotificacao = 4 }).Texto());
            Assert.Equal("O tipo de operação não é válido", inovar.Enviar("POST", "api/auxilio/trataDaNotificacao", new { TipoNotificacao = 8 }).Texto());

            // Changing the account moves every asset that has it.
            string nova = "42" + (++numero);
            // The old and new codes travel in the URL path, and the admin client is refused.
            Assert.Equal("Não tem permissões", admin.Enviar("POST", "api/auxilio/alteraContaPatrimonial/" + conta + "/" + nova).Texto());
            r = inovar.Enviar("POST", "api/auxilio/alteraContaPatrimonial/" + conta + "/" + nova);
            Assert.Equal("Processado com sucesso", r.Texto());
            // Both assets that received conta now carry nova, and the log row stores the old code
            // in Descricao and the new one in Detalhe.
            Assert.Equal(2L, (long)Valor("SELECT COUNT(*) FROM I_Inventario WHERE ClassificacaoPatrimonial = @C", "C", nova));
            Assert.NotNull(Valor("SELECT 1 FROM I_Log WHERE Accao = 'Alteração Conta Patrimonial' AND Descricao = @A AND Detalhe = @B", "A", conta, "B", nova));
        }

        [Fact]
        public void CentrosDeCustosRepetidos()
        {
            int pk = Bem(Unico("Mesa"));
            // The school year is random from 2070 to 2089, and it is written to both AnoLetivo and
            // Ano.
            int anoLetivo = 2070 + new Random().Next(0, 20);
            // CC.X is repeated for one asset and year, at 30 and 50, and CC.Y appears once, at 20.
            SQL.X(BdItem.InventarioBd, "INSERT INTO I_CentroCustos (FK_Inventario, AnoLetivo, Ano, Valor, Percentagem, CodNivel5) VALUES (@P, @AL, @AL, 30, 30, 'CC.X'), (@P, @AL, @AL, 50, 50, 'CC.X'), (@P, @AL, @AL, 20, 20, 'CC.Y')",
                SQL.Parameter("P", pk), SQL.Parameter("AL", anoLetivo));
            // The admin client gets the text "null" instead of a list of messages.
            Assert.Equal("null", admin.Enviar("POST", "api/auxilio/centroCustosDuplicados").Texto());

            var msgs = inovar.Enviar("POST", "api/auxilio/centroCustosDuplicados").Json().Select(x => (string)x).ToList();
            // The repeated pair is merged into one row holding their sum, 30 + 50 = 80. The year
            // is written as a pair, so for anoLetivo 2075 the message reads "2075/2076".
            Assert.Contains("NºInv " + NumInv(pk) + ": o centro de custos CC.X estava repetido 2 vezes em " + anoLetivo + "/" + (anoLetivo + 1) + ", ficou um só com 80%", msgs);
            var linhas = SQL.Q(BdItem.InventarioBd, "SELECT CodNivel5, Percentagem, Valor FROM I_CentroCustos WHERE FK_Inventario = @P ORDER BY CodNivel5", SQL.Parameter("P", pk));
            // Rows are ordered by code and formatted as code:percent:value, so CC.X ends at 80:80
            // and CC.Y stays untouched at 20:20.
            Assert.Equal(new[] { "CC.X:80:80", "CC.Y:20:20" }, linhas.Rows.Cast<System.Data.DataRow>().Select(x => x[0] + ":" + x[1] + ":" + x[2]));
        }

        [Fact]
        public void TabelaDeEquivalenciasSNC()
        {
            // Spoils one mapping row. The repair restores 433 for class 423 and leaves eight rows,
            // the same count the start-up test expects.
            SQL.X(BdItem.InventarioBd, "UPDATE I_EquivalenciaContasSNC SET ContaSNC = 'x' WHERE Classe42 = '423'");
            Assert.Equal("Não tem permissões", admin.Enviar("POST", "api/auxilio/equiv/contasSNC").Texto());
            Assert.Equal("Processado com sucesso", inovar.Enviar("POST", "api/auxilio/equiv/contasSNC").Texto());
            Assert.Equal("433", (string)Valor("SELECT ContaSNC FROM I_EquivalenciaContasSNC WHERE Classe42 = '423'"));
            Assert.Equal(8L, (long)Valor("SELECT COUNT(*) FROM I_EquivalenciaContasSNC"));
        }

        [Fact]
        public void ExportacaoSIC()
        {
            // Five assets share one date but have different designations (null, 401.01, 101.02.01,
            // 106.05.01 and 2.01.01), and each is then looked for on a different sheet.
            int movel = Bem(Unico("Secretária"), "2023-01-15", null);
            int edificio = Bem(Unico("Pavilhão"), "2023-01-15", "401.01");
            int incorporeo = Bem(Unico("Licença"), "2023-01-15", "101.02.01"), livro = Bem(Unico("Livro"), "2023-01-15", "106.05.01");
            int viatura = Bem(Unico("Carrinha"), "2023-01-15", "2.01.01");
            // The movable asset gets a disposal dated in July 2024, one month after the June
            // period exported below.
            Inteiro("INSERT INTO I_InventarioAbate (Fk_Inventario, Fk_CodAbate, Data) VALUES (@P, 1, '2024-07-01') RETURNING Pk_InventarioAbate", "P", movel);
            // The filter is one form field named data holding JSON, here {"Ano":2024,"Mes":6}.
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "data", JsonConvert.SerializeObject(new { Ano = 2024, Mes = 6 }) } });
            var r = inovar.PostAsync("api/auxilio/exporta/SICEstrDados", form).Result;
            Assert.Equal("SIC_EstrDados.zip", r.Content.Headers.ContentDisposition.FileName.Trim('"'));
            // The whole response body is read into memory and opened as a zip archive of workbook
            // files.
            using (var zip = new ZipArchive(new MemoryStream(r.Content.ReadAsByteArrayAsync().Result)))
            {
                Assert.Equal(24, zip.Entries.Count);
                Assert.Contains(zip.Entries, e => e.Name == "SIC_EstruDados_Responsáveis.xls");
                // Opens one .xls entry by name and copies it into memory before HSSFWorkbook reads
                // it. Returns the first sheet as rows of cell text, skipping null rows and using
                // "" for absent cells.
                Func<string, List<string[]>> folha = nome =>
                {
                    var ms = new MemoryStream();
                    using (var st = zip.GetEntry(nome + ".xls").Open()) st.CopyTo(ms);
                    var sh = new HSSFWorkbook(new MemoryStream(ms.ToArray())).GetSheetAt(0);
                    // LastRowNum is the index of the last row, hence the + 1. For example,
                    // LastRowNum 3 gives rows 0 to 3. LastCellNum is passed as the count of cells.
                    return Enumerable.Range(0, sh.LastRowNum + 1).Select(i => sh.GetRow(i)).Where(x => x != null)
                        .Select(x => Enumerable.Range(0, x.LastCellNum).Select(j => x.GetCell(j)?.StringCellValue ?? "").ToArray()).ToList();
                };
                // An asset without classification is movable; one under 4 is a building; the
                // quantity goes to its own column on each sheet.
                Assert.Equal("Nº Inventário", folha("SIC_EstruDados_Moveis")[0][0]);
                Assert.Contains(folha("SIC_EstruDados_Moveis"), x => x[0] == NumInv(movel).ToString() && x[19] == "0" && x[22] == "");
                // On the building sheet the designation appears without its dot, so 401.01 becomes
                // 40101.
                Assert.Contains(folha("SIC_EstruDados_Edificios"), x => x[0] == NumInv(edificio).ToString() && x[2] == "40101");
                Assert.Contains(folha("SIC_EstruDados_Incorporeos"), x => x[0] == NumInv(incorporeo).ToString() && x[16] == "01" && x[17] == "0");
                Assert.Contains(folha("SIC_EstruDados_Livros"), x => x[0] == NumInv(livro).ToString() && x[16] == "0" && x[17] == "1");
                Assert.Contains(folha("SIC_EstruDados_Viaturas"), x => x[0] == NumInv(viatura).ToString() && x[17] == "0" && x[19] == "");
                // The disposal of July is not in June's export.
                Assert.DoesNotContain(folha("SIC_EstruDados_Abates_v1_00"), x => x[1] == NumInv(movel).ToString());
                // The depreciation sheet stops at the end of the month asked for.
                var am = folha("SIC_EstruDados_Amortizacoes_v3_00").Single(x => x[1] == NumInv(edificio).ToString());
                Assert.Equal("8", am[0]);
                Assert.True(am[2] == "" || string.CompareOrdinal(am[2], "2024-06-30") <= 0);
                // The zones sheet holds a single row.
                Assert.Single(folha("SIC_EstruDados_Zonas"));
            }
            // Posting with no data field gives 500, and the admin client gets 404 from the export.
            var semFiltro = inovar.PostAsync("api/auxilio/exporta/SICEstrDados", new FormUrlEncodedContent(new Dictionary<string, string>())).Result;
            Assert.Equal(HttpStatusCode.InternalServerError, semFiltro.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, admin.PostAsync("api/auxilio/exporta/SICEstrDados", form).Result.StatusCode);
        }
    }
}
