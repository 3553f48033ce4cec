/*
 * Integration tests for the catalogue routes. Each test seeds rows straight into the inventory or
 * accounting databases, or changes the school configuration row, then calls the HTTP API as the
 * admin or as a newly created Gestor user. It checks the JSON, the response text, the status code,
 * or the rows written to log tables. Tests that change shared state (the year table, the selected
 * year, the NIF, the school name) read the old value first and restore it in a finally block. Many
 * inserted rows are never deleted, so assertions look for their own rows by key, unique name or
 * subset rather than by exact list contents.
 */
using ContabilidadeDAL.DALDTOs;
using Dradetix.Services.SNC;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Linq;
using System.Net;
using Xunit;
using static Dradetix.Tests.Apoio;

namespace Dradetix.Tests
{
    /// <summary>
    /// The catalogues: years, codes, classifications, the SNC chart, entities and suppliers.
    /// </summary>
    [Collection("Servidor")]
    public class CatalogosTests
    {
        private readonly ServidorTeste s;

        /// <summary>
        /// xUnit passes in the fixture for the "Servidor" collection, so this class shares it with
        /// the other classes in that collection and does not run in parallel with them.
        /// </summary>
        public CatalogosTests(ServidorTeste s)
        {
            this.s = s;
        }

        /// <summary>
        /// Returns the first cell of the first row of a query on the inventory database, as an int.
        /// The tests use it for COUNT(*) checks and for the key returned by INSERT … RETURNING. An
        /// empty result throws at Rows[0] instead of giving zero, and a NULL cell makes
        /// Convert.ToInt32 throw.
        /// </summary>
        private static int Inteiro(string sql, params System.Data.SqlClient.SqlParameter[] p)
        {
            return Convert.ToInt32(SQL.Q(BdItem.InventarioBd, sql, p).Rows[0][0]);
        }

        /// <summary>Sets a text column of the school's configuration; returns its value before.</summary>
        private static string MudaConfiguracao(string coluna, string valor)
        {
            // The column name is pasted into the SQL text, so it must be an existing column of
            // I_Configuracao. A NULL value comes back as DBNull, which "as string" turns into
            // null, so the caller then gets null.
            string antes = SQL.Q(BdItem.InventarioBd, "SELECT " + coluna + " FROM I_Configuracao WHERE Pk_Configuracao = 1").Rows[0][0] as string;
            // Only row 1 of I_Configuracao is read and written; the tests treat it as the single
            // configuration row.
            SQL.X(BdItem.InventarioBd, "UPDATE I_Configuracao SET " + coluna + " = @Valor WHERE Pk_Configuracao = 1", SQL.Parameter("Valor", valor));
            return antes;
        }

        [Fact]
        public void UmaBaseNovaComecaNoAnoCivilComUmCatalogoInicial()
        {
            // As on a new database, no year: the start-up adds the current civil year and selects it.
            object selecionado = SQL.Q(BdItem.InventarioBd, "SELECT Fk_Ano FROM I_Configuracao WHERE Pk_Configuracao = 1").Rows[0][0];
            // Copies every year into the work table t_anos before emptying I_Ano, so the finally
            // block can put them all back. The selected year read just above is restored along
            // with them.
            SQL.X(BdItem.InventarioBd, "CREATE TABLE t_anos AS SELECT * FROM I_Ano; DELETE FROM I_Ano", SQL.EmptyParam);
            try
            {
                // Runs the database updater against an empty year table, as on a first start,
                // calling prepare, run and close in that order. The assertion below shows the
                // result: the current calendar year exists and is the active one.
                var bds = new InvDAL.BDsUpdater(1, new[] { BdItem.InventarioBd });
                bds.PrepareUpdates(BdItem.InventarioBd);
                bds.Run();
                bds.CloseUpdates(BdItem.InventarioBd);
                var admin = s.Admin();
                int ano = DateTime.Today.Year;
                Assert.Equal(ano, (int)admin.Get("api/ano/ativo").Json()["ano"]);

                // The starting catalogue gives an asset its useful life: 900.00 over 3 years is 25.00 a month.
                int computadores = (int)admin.Get("api/classificacao").Json().Single(c => (string)c["classificacao"] == "106.02.01 - Computadores")["pk_ClassificacaoInventario"];
                string nome = Unico("Portatil");
                Assert.Equal("Processado com Sucesso", admin.Enviar("POST", "api/cadastro", new
                {
                    Nome = nome, Classificacao = "106.02.01 - Computadores", Fk_ClassificacaoInventario = computadores, DataStr = ano + "-01-10", Ceconomica = "07.01.08", Cfuncional = "0.9.5",
                    Aquisicao = new { Fk_CodAquisicao = 1, Fk_TipoDespesaAquisicao = 1, Valor = 900 }
                }).Texto());
                // The search by the generated name must return exactly one asset, otherwise Single
                // fails.
                int pk = (int)admin.Get("api/cadastro?search=" + nome).Json().Single()["pk_Inventario"];
                var linhas = admin.Get("api/cadastro/" + pk).Json()["lstAmortizacao"];
                // The request sends no useful life, so the 3 on every depreciation line comes from
                // the classification. Only the second line's amount is checked below.
                Assert.All(linhas, l => Assert.Equal(3, (int)l["vidaUtil"]));
                Assert.Equal(25, (double)linhas[1]["valorAmortizacao"]);
                // An alteration with code 1, value 300 and a 2-year life on 20 January must also
                // be accepted in the newly created year. Only the response text is checked, not
                // the new schedule.
                Assert.Equal("Processado com Sucesso", admin.Enviar("POST", "api/inventarioalteracao",
                    new { Fk_Inventario = pk, Fk_CodAlteracao = 1, Data = ano + "-01-20", ValorAlteracao = 300, VidaUtil = 2 }).Texto());
            }
            finally
            {
                // NULLIF turns the 0 sent for a DBNull selection back into NULL, because the
                // parameter always carries an int. For example, DBNull becomes 0 and then NULL,
                // while a selection of 5 stays 5.
                SQL.X(BdItem.InventarioBd, "DELETE FROM I_Ano; INSERT INTO I_Ano SELECT * FROM t_anos; DROP TABLE t_anos; " +
                    "UPDATE I_Configuracao SET Fk_Ano = NULLIF(@P, 0) WHERE Pk_Configuracao = 1", SQL.Parameter("P", selecionado is DBNull ? 0 : Convert.ToInt32(selecionado)));
            }
        }

        [Fact]
        public void AnosAbrirAtivarEEncerrar()
        {
            var admin = s.Admin();
            // At least one year must exist. The active year is kept so it can be reactivated at
            // the end.
            var anos = admin.Get("api/ano").Json();
            Assert.NotEmpty(anos);
            var ativo = admin.Get("api/ano/ativo").Json();
            int ultimo = anos.Max(a => (int)a["ano"]);

            // A POST with an empty body adds the year after the highest one; for example, a
            // highest year of 2025 gives 2026. The listing puts that new year first, so it is read
            // as anos[0].
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("POST", "api/ano", new { }).StatusCode);
            anos = admin.Get("api/ano").Json();
            Assert.Equal(ultimo + 1, (int)anos[0]["ano"]);
            var novo = anos[0];
            Assert.False((bool)novo["bloqueado"]);

            // Seeds one open conference for the new year and one for the year before it. The
            // activation below should leave the first open and lock the second.
            SQL.X(BdItem.InventarioBd, "INSERT INTO I_ConferenciasLog (AnoCivil, Trancado) VALUES (@A, 0), (@B, 0)",
                SQL.Parameter("A", (int)novo["ano"]), SQL.Parameter("B", (int)novo["ano"] - 1));
            string conferenciasAbertas = "SELECT COUNT(*) FROM I_ConferenciasLog WHERE AnoCivil = @Ano AND Trancado = 0";

            // Activating: every other year and its conferences are locked, the chosen one is open and selected.
            var corpo = new { Pk_Ano = (int)novo["pk_Ano"], Ano = (int)novo["ano"] };
            Assert.Equal("Processado com Sucesso", admin.Enviar("PUT", "api/ano/ativar/0", corpo).Texto());
            Assert.Equal((int)novo["pk_Ano"], (int)admin.Get("api/ano/ativo").Json()["pk_Ano"]);
            // For each year, bloqueado must be true exactly when its key differs from the
            // activated key.
            Assert.All(admin.Get("api/ano").Json(), a => Assert.Equal((int)a["pk_Ano"] != corpo.Pk_Ano, (bool)a["bloqueado"]));
            Assert.Equal(1, Inteiro(conferenciasAbertas, SQL.Parameter("Ano", corpo.Ano)));
            Assert.Equal(0, Inteiro(conferenciasAbertas, SQL.Parameter("Ano", corpo.Ano - 1)));

            // Closing: the year and its conferences are locked.
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("PUT", "api/ano/encerrar/0", corpo).StatusCode);
            Assert.True((bool)admin.Get("api/ano").Json().First(a => (int)a["pk_Ano"] == corpo.Pk_Ano)["bloqueado"]);
            Assert.Equal(0, Inteiro(conferenciasAbertas, SQL.Parameter("Ano", corpo.Ano)));

            // Reactivates the year that was active before; only the resulting active year is
            // checked. By the rule above, the added year now stays in the table locked.
            admin.Enviar("PUT", "api/ano/ativar/0", new { Pk_Ano = (int)ativo["pk_Ano"], Ano = (int)ativo["ano"] });
            Assert.Equal((int)ativo["ano"], (int)admin.Get("api/ano/ativo").Json()["ano"]);
        }

        [Fact]
        public void AnosSoComPerfilSupervisor()
        {
            // Creates a user with the Gestor profile and a client built from that user's
            // credentials.
            Apoio.CriaUtilizador("gestor.anos", "segredo4", "Gestor");
            var gestor = s.Cliente(s.Atk("gestor.anos", "segredo4"));
            int total = gestor.Get("api/ano").Json().Count();
            var ano = gestor.Get("api/ano/ativo").Json();
            var corpo = new { Pk_Ano = (int)ano["pk_Ano"], Ano = (int)ano["ano"] };

            // The body is a real year, the active one, so each refusal below comes from the
            // profile check and not from bad input. Each of the three operations has its own
            // message.
            var r = gestor.Enviar("PUT", "api/ano/encerrar/0", corpo);
            Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
            Assert.Equal("Só utilizadores com perfil Supervisor é que podem encerrar o ano", r.Texto());
            Assert.Equal("Só utilizadores com perfil Supervisor é que podem Ativar o ano", gestor.Enviar("PUT", "api/ano/ativar/0", corpo).Texto());
            Assert.Equal("Só utilizadores com perfil Supervisor é que podem adicionar novo ano", gestor.Enviar("POST", "api/ano", corpo).Texto());
            // The refused calls changed nothing: the active year is still unlocked and the number
            // of years is the same.
            Assert.False((bool)gestor.Get("api/ano/ativo").Json()["bloqueado"]);
            Assert.Equal(total, gestor.Get("api/ano").Json().Count());
        }

        [Fact]
        public void CodigosEMotivosDeAbate()
        {
            var c = s.Admin();
            // The write-off codes must be exactly "01" to "08", in that order; ToString("00") pads
            // 1 to "01".
            Assert.Equal(Enumerable.Range(1, 8).Select(i => i.ToString("00")), c.Get("api/abate").Json().Select(a => (string)a["codigo"]));

            // RETURNING gives the new key, so the reason is found by key rather than by a
            // description other rows may share.
            int pk = Inteiro("INSERT INTO I_MotivoAbate (Descricao) VALUES ('Furto') RETURNING Pk_MotivoAbate");
            var motivo = c.Get("api/abate/motivoabate").Json().Single(m => (int)m["pk_MotivoAbate"] == pk);
            Assert.Equal("Furto", (string)motivo["descricao"]);
        }

        [Fact]
        public void ActividadesPorOrdemDoCodigo()
        {
            // Inserted out of order, 930 first, so a sorted listing shows the route orders by code
            // and not by insertion.
            SQL.X(BdItem.InventarioBd, "INSERT INTO I_Actividade (Actividade) VALUES (930), (910), (920)");
            var codigos = s.Admin().Get("api/actividade").Json().Select(a => (int)a["actividade"]).ToList();
            Assert.Equal(codigos.OrderBy(x => x), codigos);
            // Assert.Subset takes the superset first, so only these three codes must be present;
            // rows from earlier runs stay in the table.
            Assert.Subset(codigos.ToHashSet(), new[] { 910, 920, 930 }.ToHashSet());
        }

        [Fact]
        public void CodigosDeAquisicaoAlteracaoETiposDeDespesa()
        {
            var c = s.Admin();
            // Acquisition codes must be exactly "01" to "09", in order. Alteration codes must be
            // exactly these four, in this order.
            Assert.Equal(Enumerable.Range(1, 9).Select(i => i.ToString("00")), c.Get("api/codaquisicao").Json().Select(a => (string)a["codigo"]));
            Assert.Equal(new[] { "AV", "GR", "DE", "VE" }, c.Get("api/codalteracao").Json().Select(a => (string)a["codigo"]));
            var tipos = c.Get("api/tipodespesa").Json();
            // Expense types must be keys 1 to 4 in key order, and key 1 is described as
            // "Aquisição".
            Assert.Equal(new[] { 1, 2, 3, 4 }, tipos.Select(t => (int)t["pk_TipoDespesaAquisicao"]));
            Assert.Equal("Aquisição", (string)tipos[0]["descricao"]);
        }

        [Fact]
        public void ClassificacoesComTextosCompostos()
        {
            // Stored out of order: the listing still reads each class's and type's header first.
            SQL.X(BdItem.InventarioBd,
                "INSERT INTO I_ClassificacaoInventario (Classe, Tipo, Bem, Designacao, Classificacao, TaxaAmortizacao, VidaUtil) VALUES " +
                "('T9', '01', '02', 'Cadeiras', 'T9.01.02', 12.5, 8), ('T9', '01', '00', 'Mobiliário', 'T9.01.00', 0, 0), ('T9', '00', '00', 'Equipamento', 'T9.00.00', 0, 0)");
            // Of the three T9 rows, the class header T9.00.00 is left out of the listing. The type
            // header T9.01.00 and the item T9.01.02 are listed, in code order.
            var lista = s.Admin().Get("api/classificacao").Json().Where(x => (string)x["classe"] == "T9").ToList();
            Assert.Equal(2, lista.Count);
            // descricaoFinal joins the designations of the class header, the type header and the
            // row itself. The type row gives "Equipamento Mobiliário", and the item row adds
            // "Cadeiras".
            Assert.Equal("T9.01.00 - Equipamento Mobiliário", (string)lista[0]["descricaoFinal"]);
            var cadeiras = lista[1];
            Assert.Equal("T9.01.02 - Equipamento Mobiliário Cadeiras", (string)cadeiras["descricaoFinal"]);
            // In the listing, classificacao is the code plus only the row's own designation,
            // unlike descricaoFinal.
            Assert.Equal("T9.01.02 - Cadeiras", (string)cadeiras["classificacao"]);
            Assert.Equal(8, (double)cadeiras["vidaUtil"]);

            // A read by key returns the bare code and the 12.5 rate, with descricaoFinal as JSON
            // null.
            var um = s.Admin().Get("api/classificacao/" + (int)cadeiras["pk_ClassificacaoInventario"]).Json();
            Assert.Equal("T9.01.02", (string)um["classificacao"]);
            Assert.Equal(12.5, (double)um["taxaAmortizacao"]);
            Assert.Equal(JTokenType.Null, um["descricaoFinal"].Type);
        }

        [Fact]
        public void ClassificacaoFuncionalPeloAnoOuPeloBem()
        {
            var c = s.Admin();
            // Each funcional route must answer exactly one code.
            Func<string, string> codigo = url => (string)c.Get(url).Json().Single()["codigo"];
            Assert.Equal("2.1.3", codigo("api/classificacao/funcional/ano/2020"));
            Assert.Equal("0.9.5", codigo("api/classificacao/funcional/ano/2021"));

            // By asset, the asset's date decides, so a 2019 asset gets 2.1.3. Asset key 0 falls
            // back to the current year, so the expected code depends on the clock.
            int bem2019 = Inteiro("INSERT INTO I_Inventario (Nome, Data) VALUES ('Mesa antiga', '2019-05-01') RETURNING Pk_Inventario");
            Assert.Equal("2.1.3", codigo("api/classificacao/funcional/idInv/" + bem2019));
            Assert.Equal(DateTime.Today.Year >= 2021 ? "0.9.5" : "2.1.3", codigo("api/classificacao/funcional/idInv/0"));

            // With the school NIF set to this value, 2020 gives 1013 instead of 2.1.3. The
            // previous NIF is restored even if the assertion fails.
            string antes = MudaConfiguracao("NIF", "600084035");
            try
            {
                Assert.Equal("1013", codigo("api/classificacao/funcional/ano/2020"));
            }
            finally
            {
                MudaConfiguracao("NIF", antes);
            }
        }

        [Fact]
        public void ClassificacoesEconomicas()
        {
            // Seeds a 03.* code in the accounting database. The default listing must hide it, and
            // the listing inside ComDefinicao("true") must show it.
            SQL.X(BdItem.Contabilidade, "INSERT INTO D_ClassificacaoEconomica (Val1, Val2, Val3, Valor, Descricao) VALUES ('03', '01', '00', '03.01.00', 'Juros')");
            var c = s.Admin();
            var corpo = new { Val1 = "07", Val2 = "01", Val3 = "07", Descricao = "Equipamento de informática" };

            // With an accounting program: only 07.* and 02.01.*, and no writing.
            var valores = c.Get("api/cleconomica").Json().Select(x => (string)x["value"]).ToList();
            Assert.Contains("02.01.00", valores);
            Assert.Contains("07.01.00", valores);
            Assert.DoesNotContain("03.01.00", valores);
            // In the default mode, saving is refused with 400 and a permission message.
            var r = c.Enviar("POST", "api/cleconomica/gravar", corpo);
            Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
            Assert.Equal("Não tem permisões para executar esta operação", r.Texto());

            // Inside ComDefinicao("true", …), the listing includes 03.01.00 and saving is
            // accepted, the opposite of the checks above.
            ComDefinicao("true", () =>
            {
                Assert.Contains("03.01.00", c.Get("api/cleconomica").Json().Select(x => (string)x["value"]));
                Assert.Equal("Processado com Sucesso", c.Enviar("POST", "api/cleconomica/gravar", corpo).Texto());
                // Saving 07.01.07 a second time updates it rather than adding it: Single below
                // finds one entry carrying the second description.
                Assert.Equal("Processado com Sucesso", c.Enviar("POST", "api/cleconomica/gravar", new { Val1 = "07", Val2 = "01", Val3 = "07", Descricao = "Informática" }).Texto());
                var gravada = c.Get("api/cleconomica").Json().Single(x => (string)x["value"] == "07.01.07");
                Assert.Equal("Informática", (string)gravada["descricao"]);
                // After two saves, D_ClassificacaoEconomicaAno holds exactly one row for 07.01.07,
                // dated in the current calendar year.
                DataTable ano = SQL.Q(BdItem.Contabilidade, "SELECT AnoEconomico, Descricao FROM D_ClassificacaoEconomicaAno WHERE Valor = '07.01.07'");
                Assert.Equal(DateTime.Today.Year, Convert.ToInt32(ano.Rows.Cast<DataRow>().Single()["AnoEconomico"]));

                // A missing Val2 makes the code invalid. A missing description is refused with its
                // own message.
                Assert.Equal("A classificação não é válida", c.Enviar("POST", "api/cleconomica/gravar", new { Val1 = "07", Val3 = "01", Descricao = "x" }).Texto());
                Assert.Equal("A descrição não pode ser vazia", c.Enviar("POST", "api/cleconomica/gravar", new { Val1 = "07", Val2 = "01", Val3 = "08" }).Texto());
            });
        }

        [Fact]
        public void ContasPatrimoniaisAtivasDoConjuntoPrevisto()
        {
            // Seeds for school 1 an active 4281, an inactive 4282 and an active 434. Only the
            // first may appear below, so both the active flag and the set of codes filter the
            // list.
            SQL.X(BdItem.Contabilidade, "INSERT INTO D_ContasPOC_Antiga_V4 (FK_Escola, CodigoConta, Descricao, Ativa) VALUES " +
                "(1, '4281', 'Subconta de 42', 1), (1, '4282', 'Inativa', 0), (1, '434', 'Fora do conjunto', 1)");
            var contas = s.Admin().Get("api/clpatrimonial").Json().Select(x => (string)x["_CodigoConta"]).ToList();
            // All these codes must be present; other rows may also appear.
            Assert.Subset(contas.ToHashSet(), new[] { "421", "429", "4281", "431", "4321", "4322", "433", "435" }.ToHashSet());
            Assert.DoesNotContain("4282", contas);
            Assert.DoesNotContain("434", contas);
        }

        /// <summary>
        /// The SNC chart of api/SNC/contabilidade/plano: accounts saved per year, found by code, and
        /// edited under their key.
        /// </summary>
        [Fact]
        public void PlanoSNCPorAno()
        {
            // Calls the service directly, not through HTTP.
            var snc = new ContabilidadeSNC();
            // Key 0 creates a new account in 2031. The 5 passed here is read back as
            // VidaUtilControlo.
            snc.CriaContaNoPlano(2031, new DTOContas(0, "43311", "Equipamento informático", true, false, "", "", "", "", 5, "", "", "", false, "", false), "admin");
            var conta = snc.CarregaPlanoSNC(2031).Single();
            Assert.Equal("43311", conta.ContaSNC);
            Assert.Equal(5, conta.VidaUtilControlo);
            // Charts are kept per year, so 2032 has no accounts.
            Assert.Empty(snc.CarregaPlanoSNC(2032));

            // With key 0 the code is found. Passing the account's own key excludes it, so an edit
            // can keep its code. Another year does not see it.
            Assert.True(snc.ExisteContaPlano(2031, "43311", 0));
            Assert.False(snc.ExisteContaPlano(2031, "43311", conta.Pk_Conta));
            Assert.False(snc.ExisteContaPlano(2032, "43311", 0));

            // Saving under the same key replaces the description and turns the active flag from
            // true to false, without adding a second account, as Single checks.
            snc.CriaContaNoPlano(2031, new DTOContas(conta.Pk_Conta, "43311", "Informática", false, false, "", "", "", "", 4, "", "", "", false, "", false), "admin");
            conta = snc.CarregaPlanoSNC(2031).Single();
            Assert.Equal("Informática", conta.Descricao);
            Assert.False(conta.Ativa);

            // Through the routes: the chart of a year open in the accounting program, without the
            // accounts that program keeps itself; a year not open there; saving is refused.
            snc.CriaContaNoPlano(2031, new DTOContas(0, "4381", "Depreciações acumuladas", true, false, "", "", "", "", 0, "", "", "", false, "", false), "admin");
            // Marks 2031 as open in the accounting data. Without such a row the route answers with
            // the "not open" message, as 2032 shows.
            SQL.X(BdItem.Contabilidade, "INSERT INTO D_AnoEconomico (Ano, Ativo) VALUES (2031, 1)", SQL.EmptyParam);
            var c = s.Admin();
            // Only 43311 comes back; 4381, saved to the same year, is absent.
            Assert.Equal(new[] { "43311" }, c.Get("api/SNC/contabilidade/plano/ano/2031").Json().Select(x => (string)x["contaSNC"]).ToArray());
            Assert.StartsWith("O ano económico 2032 ainda não está aberto", c.Get("api/SNC/contabilidade/plano/ano/2032").Texto());
            // In the default mode, saving through the route is refused.
            Assert.Equal("Não tem permisões para executar esta operação",
                c.Enviar("POST", "api/SNC/contabilidade/plano/gravarConta", new { AnoEconomico = 2031, ContaSNC = "43312", Descricao = "X" }).Texto());
        }

        [Fact]
        public void PlanoSNCSemProgramaDeContabilidade()
        {
            // A school without the accounting program saves its own chart; an asset's form lists the
            // accounts of the asset's year once that year is in the accounting data.
            int bem2033 = Inteiro("INSERT INTO I_Inventario (Nome, Data) VALUES ('Quadro', '2033-03-01') RETURNING Pk_Inventario");
            int bem2034 = Inteiro("INSERT INTO I_Inventario (Nome, Data) VALUES ('Quadro', '2034-03-01') RETURNING Pk_Inventario");
            // 2033 is entered with Ativo = 0 and still counts as present; 2034 is not entered at
            // all.
            SQL.X(BdItem.Contabilidade, "INSERT INTO D_AnoEconomico (Ano, Ativo) VALUES (2033, 0)", SQL.EmptyParam);
            var c = s.Admin();
            // Inside ComDefinicao("true", …), saving the chart through the route is accepted.
            ComDefinicao("true", () =>
            {
                Assert.Equal("Processado com Sucesso",
                    c.Enviar("POST", "api/SNC/contabilidade/plano/gravarConta", new { AnoEconomico = 2033, ContaSNC = "43313", Descricao = "Quadros", Ativa = true }).Texto());
                // By asset key, the year comes from the asset's date, so the 2033 asset lists the
                // account just saved for 2033.
                Assert.Equal(new[] { "43313" }, c.Get("api/SNC/contabilidade/plano/" + bem2033).Json().Select(x => (string)x["contaSNC"]).ToArray());
                Assert.StartsWith("O ano económico 2034 ainda não está aberto", c.Get("api/SNC/contabilidade/plano/" + bem2034).Texto());
            });
        }

        [Fact]
        public void EntidadesCriarAlterarEApagar()
        {
            var c = s.Admin();
            // Creation answers "Processado", not "Processado com Sucesso". The key is then found
            // by name, so that name must be unique in the table.
            Assert.Equal("Processado", c.Enviar("POST", "api/entidade", new { NomeEntidade = "Agrupamento Norte", Abreviatura = "AN" }).Texto());
            int pk = (int)c.Get("api/entidade").Json().Single(e => (string)e["nomeEntidade"] == "Agrupamento Norte")["pK_Entidade"];

            // The update sends the key both in the route and in the body.
            Assert.Equal(HttpStatusCode.OK, c.Enviar("PUT", "api/entidade/" + pk, new { PK_Entidade = pk, NomeEntidade = "Agrupamento Sul", Abreviatura = "AS" }).StatusCode);
            var e1 = c.Get("api/entidade/" + pk).Json();
            Assert.Equal("Agrupamento Sul", (string)e1["nomeEntidade"]);
            Assert.Equal("AS", (string)e1["abreviatura"]);

            // Deleting writes an I_Log row with the action, the key and the name at the time of
            // deletion, which is the renamed one.
            Assert.Equal("Processado", c.Enviar("DELETE", "api/entidade/" + pk).Texto());
            Assert.DoesNotContain(c.Get("api/entidade").Json(), e => (int)e["pK_Entidade"] == pk);
            Assert.Equal(1, Inteiro("SELECT COUNT(*) FROM I_Log WHERE Accao = 'ENTIDADE REMOVIDA' AND Id = @Id AND Descricao = 'Nome:Agrupamento Sul'", SQL.Parameter("Id", pk)));
        }

        [Fact]
        public void EntidadesRegras()
        {
            var c = s.Admin();
            // A name made only of a space counts as no name.
            var r = c.Enviar("POST", "api/entidade", new { NomeEntidade = " ", Abreviatura = "X" });
            Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
            Assert.Equal("Indique o Nome da Entidade", r.Texto());

            // An entity without a name shows the school's.
            int semNome = Inteiro("INSERT INTO I_Entidade (NomeEntidade) VALUES ('') RETURNING PK_Entidade");
            string antes = MudaConfiguracao("NomeEscola", "Escola dos Catálogos");
            try
            {
                // Both the read by key and the list show the school name in place of an empty
                // NomeEntidade.
                Assert.Equal("Escola dos Catálogos", (string)c.Get("api/entidade/" + semNome).Json()["nomeEntidade"]);
                Assert.Equal("Escola dos Catálogos", (string)c.Get("api/entidade").Json().Single(e => (int)e["pK_Entidade"] == semNome)["nomeEntidade"]);
            }
            finally
            {
                MudaConfiguracao("NomeEscola", antes);
            }

            // Deletion is refused while a building or an asset points at the entity, and also for
            // a key with no entity. The final count confirms both refused entities still exist.
            int comEdificio = Inteiro("INSERT INTO I_Entidade (NomeEntidade) VALUES ('Com edifício') RETURNING PK_Entidade");
            SQL.X(BdItem.InventarioBd, "INSERT INTO I_Edificio (Descricao, Fk_Entidade) VALUES ('Bloco A', @E)", SQL.Parameter("E", comEdificio));
            Assert.Equal("A entidade tem edifícios associados", c.Enviar("DELETE", "api/entidade/" + comEdificio).Texto());
            int comBens = Inteiro("INSERT INTO I_Entidade (NomeEntidade) VALUES ('Com bens') RETURNING PK_Entidade");
            SQL.X(BdItem.InventarioBd, "INSERT INTO I_Inventario (Nome, Fk_Entidade) VALUES ('Projetor', @E)", SQL.Parameter("E", comBens));
            Assert.Equal("A entidade tem bens associados", c.Enviar("DELETE", "api/entidade/" + comBens).Texto());
            Assert.Equal("A entidade não existe", c.Enviar("DELETE", "api/entidade/987654").Texto());
            Assert.Equal(2, c.Get("api/entidade").Json().Count(e => (int)e["pK_Entidade"] == comEdificio || (int)e["pK_Entidade"] == comBens));
        }

        [Fact]
        public void FornecedoresCriarAlterarApagarEVer()
        {
            var c = s.Admin();
            Assert.Equal("Processado com Sucesso", c.Enviar("POST", "api/fornecedor", new { Nome = "Papelaria Central", NIF = "501964843" }).Texto());
            // Found by name, so this name must be unique in the table.
            int pk = (int)c.Get("api/fornecedor").Json().Single(f => (string)f["nome"] == "Papelaria Central")["pk_Fornecedor"];

            Assert.Equal(HttpStatusCode.OK, c.Enviar("PUT", "api/fornecedor/" + pk, new { Pk_Fornecedor = pk, Nome = "Papelaria Central SA", NIF = "501964843" }).StatusCode);
            Assert.Equal("Papelaria Central SA", (string)c.Get("api/fornecedor").Json().Single(f => (int)f["pk_Fornecedor"] == pk)["nome"]);

            // The RGPD route records a view: one RGPD_Log row in the access-control database with
            // the view name, holder type 8 and the caller's login.
            Assert.Equal(HttpStatusCode.OK, c.Enviar("POST", "api/fornecedor/RGPD", new { Pk_Fornecedor = pk, Nome = "Papelaria Central SA", NIF = "501964843" }).StatusCode);
            DataTable vista = SQL.Q(BdItem.AccessControl, "SELECT Vista, NomeTitular, TipoTitular, LoginUtilizador FROM RGPD_Log WHERE IdTitular = @Id AND NIFTitular = '501964843'", SQL.Parameter("Id", pk));
            var linha = vista.Rows.Cast<DataRow>().Single();
            Assert.Equal("Fornecedor-Identificação", linha["Vista"]);
            Assert.Equal(8, Convert.ToInt32(linha["TipoTitular"]));
            Assert.Equal("admin", linha["LoginUtilizador"]);

            Assert.Equal("Processado com Sucesso", c.Enviar("DELETE", "api/fornecedor/" + pk).Texto());
            Assert.DoesNotContain(c.Get("api/fornecedor").Json(), f => (int)f["pk_Fornecedor"] == pk);
            // Deleting logs the supplier's last name and NIF in Descricao, in the form "Nome:…,
            // NIF:…".
            Assert.Equal(1, Inteiro("SELECT COUNT(*) FROM I_Log WHERE Accao = 'FORNECEDOR REMOVIDO' AND Id = @Id AND Descricao = 'Nome:Papelaria Central SA, NIF:501964843'", SQL.Parameter("Id", pk)));
        }

        [Fact]
        public void FornecedoresRegrasDoNIFEPermissoes()
        {
            var c = s.Admin();
            Func<object, string> novo = f => c.Enviar("POST", "api/fornecedor", f).Texto();
            // Rejected as invalid: one digit changed, eight digits, and a letter in place of the
            // last digit.
            Assert.Equal("NIF inválido", novo(new { Nome = "Livraria A", NIF = "501964844" }));
            Assert.Equal("NIF inválido", novo(new { Nome = "Livraria A", NIF = "50196484" }));
            Assert.Equal("NIF inválido", novo(new { Nome = "Livraria A", NIF = "50196484X" }));
            Assert.Equal("Indique o Nome do Fornecedor", novo(new { Nome = "", NIF = "501964843" }));
            // A missing NIF is accepted; only a NIF that is present is checked.
            Assert.Equal("Processado com Sucesso", novo(new { Nome = "Livraria sem NIF" }));

            // A NIF equal to the school's is refused on create and on edit, and the edit also
            // answers 400.
            string antes = MudaConfiguracao("NIF", "600084035");
            try
            {
                Assert.Equal("O NIF do fornecedor não pode ser o da escola", novo(new { Nome = "Livraria B", NIF = "600084035" }));
                int pk = (int)c.Get("api/fornecedor").Json().Single(f => (string)f["nome"] == "Livraria sem NIF")["pk_Fornecedor"];
                var r = c.Enviar("PUT", "api/fornecedor/" + pk, new { Pk_Fornecedor = pk, Nome = "Livraria sem NIF", NIF = "600084035" });
                Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
                Assert.Equal("O NIF do fornecedor não pode ser o da escola", r.Texto());
            }
            finally
            {
                MudaConfiguracao("NIF", antes);
            }

            // A manager may see the suppliers but not change them.
            Apoio.CriaUtilizador("gestor.fornecedores", "segredo5", "Gestor");
            var gestor = s.Cliente(s.Atk("gestor.fornecedores", "segredo5"));
            Assert.Contains(gestor.Get("api/fornecedor").Json(), f => (string)f["nome"] == "Livraria sem NIF");
            Assert.Equal("Não tem permissões", gestor.Enviar("POST", "api/fornecedor", new { Nome = "Livraria C", NIF = "501964843" }).Texto());
            // The delete gets the permission message too, whatever supplier key 1 holds.
            Assert.Equal("Não tem permissões", gestor.Enviar("DELETE", "api/fornecedor/1").Texto());
        }
    }
}
