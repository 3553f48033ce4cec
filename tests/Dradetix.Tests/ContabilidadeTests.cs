/*
 * Builds accounting scenarios by inserting rows with raw SQL into the inventory and accounting
 * databases, then checks the answers of api/contabilidade, api/saldosiniciais and api/centrocustos
 * over HTTP or calls ContabilidadeService directly. Bem returns the new asset's key, which Linha,
 * Linhas, Abate and CentroCustos take to attach depreciation lines, disposals and cost centres to
 * it, while Lancamento and ContaAnalitica fill the accounting side. Inventory numbers and account
 * codes both come from the static counter behind Num, so within a run each call gets a new value
 * and DoBem can pick a test's rows out of an answer shared with other data. Get makes a new client
 * for each request and requires HTTP 200, so failures are read from the JSON body.
 */
using ContabilidadeDAL.Endpoint;
using Dradetix.Services;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;
using static Dradetix.Tests.Apoio;

namespace Dradetix.Tests
{
    /// <summary>
    /// The link to the accounting program: the maps and checks of api/contabilidade, the opening
    /// balances, the cost centres and the service jobs other parts call. Each test puts its own
    /// assets, depreciation lines and accounting entries straight into the tables, in a year of
    /// its own, and looks only at its own assets and accounts.
    /// </summary>
    [Collection("Servidor")]
    public class ContabilidadeTests
    {
        private readonly ServidorTeste s;
        /// <summary>
        /// A run starts at 700000 plus a random multiple of 10, at most 1699990; if it starts at
        /// 712340, the first Num gives 712341 and Conta("435") gives "435712341".
        /// </summary>
        private static int numero = 700000 + new Random().Next(0, 100000) * 10;

        public ContabilidadeTests(ServidorTeste s)
        {
            this.s = s;
            // The accounting program counts as linked once its database holds an economic year.
            SQL.X(BdItem.ContabilidadeBd, "INSERT INTO D_AnoEconomico (Ano, Ativo) SELECT 2046, 1 WHERE NOT EXISTS (SELECT 1 FROM D_AnoEconomico)");
        }

        // ---- test data, written straight to the tables ----

        private static int Num() { return ++numero; }

        /// <summary>A unique SNC account under the prefix (e.g. "435" → "4351234567").</summary>
        private static string Conta(string prefixo) { return prefixo + Num(); }

        /// <summary>
        /// Inserts the asset, then one acquisition row that carries its value and acquisition type
        /// with expense type fixed at 1; the location ids default to 0 for tests that ignore
        /// location.
        /// </summary>
        private static int Bem(string data, double valor, string contaSNC, string clPatrimonial = "", int codAquisicao = 1, int ed = 0, int piso = 0, int sala = 0)
        {
            int pk = Convert.ToInt32(SQL.Q(BdItem.InventarioBd,
                "INSERT INTO I_Inventario (NumInventario, Nome, Data, ContaSNC, ClassificacaoPatrimonial, FK_Edificio, FK_Piso, FK_Sala) " +
                "VALUES (@Num, 'Bem de teste', @Data, @Conta, @Cl, @Ed, @Piso, @Sala) RETURNING Pk_Inventario",
                SQL.Parameter("Num", Num()), SQL.Parameter("Data", DateTime.Parse(data)), SQL.Parameter("Conta", contaSNC), SQL.Parameter("Cl", clPatrimonial),
                SQL.Parameter("Ed", ed), SQL.Parameter("Piso", piso), SQL.Parameter("Sala", sala)).Rows[0][0]);
            // The value is stored only on this acquisition row, not on the asset row.
            SQL.X(BdItem.InventarioBd, "INSERT INTO I_InventarioAquisicao (Fk_Inventario, Fk_CodAquisicao, Fk_TipoDespesaAquisicao, Valor) VALUES (@Pk, @Cod, 1, @Valor)",
                SQL.Parameter("Pk", pk), SQL.Parameter("Cod", codAquisicao), SQL.Parameter("Valor", valor));
            return pk;
        }

        /// <summary>A saved depreciation line.</summary>
        private static void Linha(int pk, string data, double amortizacao, double liquido, string tipo = "")
        {
            SQL.X(BdItem.InventarioBd, "INSERT INTO I_Amortizacao (FkInventario, Data, ValorAmortizacao, ValorLiquido, Tipo) VALUES (@Pk, @Data, @Am, @Liq, @Tipo)",
                SQL.Parameter("Pk", pk), SQL.Parameter("Data", DateTime.Parse(data)), SQL.Parameter("Am", amortizacao), SQL.Parameter("Liq", liquido), SQL.Parameter("Tipo", tipo));
        }

        /// <summary>Saved monthly lines of the same charge from month (ano, mes) for n months, from the value.</summary>
        private static void Linhas(int pk, int ano, int mes, int n, double amortizacao, double valor)
        {
            // Example: Linhas(pk, 2033, 1, 3, 12.5, 600) writes 587.50 at the end of January,
            // 575.00 at the end of February and 562.50 at the end of March.
            var d = new DateTime(ano, mes, 1);
            for (int i = 0; i < n; i++, d = d.AddMonths(1))
                Linha(pk, d.AddMonths(1).AddDays(-1).ToString("yyyy-MM-dd"), amortizacao, Math.Round(valor - amortizacao * (i + 1), 2));
        }

        private static void Abate(int pk, string data, int codAbate)
        {
            // Receita is fixed at 0, so these disposals bring no income.
            SQL.X(BdItem.InventarioBd, "INSERT INTO I_InventarioAbate (Fk_Inventario, Fk_CodAbate, Data, Receita) VALUES (@Pk, @Cod, @Data, 0)",
                SQL.Parameter("Pk", pk), SQL.Parameter("Cod", codAbate), SQL.Parameter("Data", DateTime.Parse(data)));
        }

        private static void CentroCustos(int pk, int anoLetivo, string codNivel5, double percentagem)
        {
            // AnoLetivo and Ano both take the school year, while CodNivel1 is fixed at '941' and
            // IdEscola at 1.
            SQL.X(BdItem.InventarioBd, "INSERT INTO I_CentroCustos (FK_Inventario, AnoLetivo, Ano, Percentagem, CodNivel1, CodNivel5, IdEscola) VALUES (@Pk, @AL, @AL, @P, '941', @C5, 1)",
                SQL.Parameter("Pk", pk), SQL.Parameter("AL", anoLetivo), SQL.Parameter("P", percentagem), SQL.Parameter("C5", codNivel5));
        }

        private static int Lancamento(int ano, string data, string conta, double debito, double credito, string tipo, int anulaPk = 0)
        {
            // anulaPk holds the key of the entry that this one reverses, with 0 meaning none.
            return Convert.ToInt32(SQL.Q(BdItem.ContabilidadeBd,
                "INSERT INTO M_LancamentosPOC (AnoEconomico, FK_Escola, DataLancamento, ContaPOC, ValorDebito, ValorCredito, CodigoTipoLancamento, AnulacaoDePK_LancamentoPOC) " +
                "VALUES (@Ano, 1, @Data, @Conta, @D, @C, @Tipo, @Anula) RETURNING PK_LancamentoPOC",
                SQL.Parameter("Ano", ano), SQL.Parameter("Data", DateTime.Parse(data)), SQL.Parameter("Conta", conta), SQL.Parameter("D", debito),
                SQL.Parameter("C", credito), SQL.Parameter("Tipo", tipo), SQL.Parameter("Anula", anulaPk)).Rows[0][0]);
        }

        /// <summary>An account of the analytic (cost) plan of the accounting stand-in.</summary>
        private static void ContaAnalitica(int anoLetivo, string conta, int camada, string descricao)
        {
            SQL.X(BdItem.ContabilidadeBd, "INSERT INTO D_PlanoAnalitico (FK_Escola, AnoLetivo, Conta, Camada, Descricao) VALUES (1, @AL, @Conta, @Camada, @Desc)",
                SQL.Parameter("AL", anoLetivo), SQL.Parameter("Conta", conta), SQL.Parameter("Camada", camada), SQL.Parameter("Desc", descricao));
        }

        private static List<JToken> DoBem(JToken lista, int pk, string campo = "idInventario")
        {
            // The key field differs between endpoints (idInventario, idInv or id), hence the campo
            // parameter.
            return lista.Where(x => (int)x[campo] == pk).ToList();
        }

        private JToken Get(string url, string apikey = null)
        {
            // A new client for each call keeps the apikey header from reaching other requests.
            var c = s.Cliente();
            if (apikey != null)
                c.DefaultRequestHeaders.Add("apikey", apikey);
            var r = c.Get(url);
            // Every route is expected to answer 200 even when it refuses, as RotasComApikey shows
            // with status 401 or success false inside the body.
            Assert.Equal(HttpStatusCode.OK, r.StatusCode);
            return r.Json();
        }

        // ---- api/contabilidade ----

        [Fact]
        public void AquisicoesDoMesEDeUmIntervalo()
        {
            int a = Bem("2031-02-10", 1200, Conta("435"), codAquisicao: 1);
            int b = Bem("2031-04-05", 960.5, Conta("433"), codAquisicao: 2);
            // Month 2 holds only asset a, bought in February, while b, bought in April, is absent.
            var mes = Get("api/contabilidade/aquisicaobens/2031/2")["dados"];
            Assert.Single(DoBem(mes, a));
            Assert.Empty(DoBem(mes, b));
            Assert.Equal(1200, (double)DoBem(mes, a)[0]["valor"]);
            // The acquisition type comes back as two-digit text, so 1 → "01".
            Assert.Equal("01", (string)DoBem(mes, a)[0]["codAquisicao"]);
            // Months 1 to 4 include both assets, and b is reported with its month, 4.
            var intervalo = Get("api/contabilidade/aquisicaobens/2031/1/4")["dados"];
            Assert.Equal(4, (int)DoBem(intervalo, b)[0]["mes"]);
            Assert.Equal("02", (string)DoBem(intervalo, b)[0]["codAquisicao"]);
            Assert.Single(DoBem(intervalo, a));
        }

        [Fact]
        public void AbatesComValorLiquidoPorCentroDeCustos()
        {
            // Bought 01-2036 for 1000.00, 10.00 a month; disposed of 05-2037 with 830.00 left; cost
            // centres of school year 2036 (posting months 1 to 8 of 2037) split 2/3 and 1/3.
            int pk = Bem("2036-01-10", 1000, Conta("435"));
            // Sixteen monthly lines of 10.00, from January of the first year to April of the next,
            // leave 1000 − 160 = 840.00.
            Linhas(pk, 2036, 1, 16, 10, 1000);
            // The disposal line carries the net value 840.00 and no charge.
            Linha(pk, "2037-05-20", 0, 840, "Abate");
            Abate(pk, "2037-05-20", 5);
            CentroCustos(pk, 2036, "94101014", 66.6667);
            CentroCustos(pk, 2036, "94101024", 33.3333);

            var linhas = DoBem(Get("api/contabilidade/abatebens/2037/5")["dados"], pk);
            Assert.Equal(2, linhas.Count);
            // The 840.00 is split by the cost-centre percentages: 66.6667% gives 560.00 and
            // 33.3333% gives the remaining 280.00.
            Assert.Equal(840, linhas.Sum(x => (double)x["valorLiquido"]), 2);
            Assert.Equal(560, (double)linhas.First(x => (string)x["codNivel5"] == "94101014")["valorLiquido"], 2);
            // The previous year's charge is 12 × 10.00 = 120.00, and the months before the
            // disposal month in its year give 4 × 10.00 = 40.00.
            Assert.Equal(120, linhas.Sum(x => (double)x["amortAnoAnterior"]), 2);
            Assert.Equal(40, linhas.Sum(x => (double)x["amortMesAnterior"]), 2);
            Assert.Equal("6874", (string)linhas[0]["classe6"]);
            Assert.Equal("4385", (string)linhas[0]["classe48"]);
            Assert.Equal("901414", (string)linhas[0]["contaRefletida"]);

            // A posting month from September belongs to school year 2037, which has no cost centres.
            var semCC = Get("api/contabilidade/abatebens/2037/5?mesLancamento=10");
            // The missing cost centres come back as success false in a 200 answer, as Get
            // requires.
            Assert.False((bool)semCC["success"]);
            Assert.Equal("Não existem centro de custos definidos para a data pretendida", (string)semCC["message"]);
            // Months 1 to 6 take in the May disposal and give the same two cost-centre rows.
            Assert.Equal(2, DoBem(Get("api/contabilidade/abatebens/2037/1/6")["dados"], pk).Count);
        }

        [Fact]
        public void AquisicoesComparadasComOsLancamentosSNC()
        {
            string igual = Conta("435"), diferente = Conta("433"), soContab = Conta("44");
            // Account igual totals 500 + 300 = 800 in the inventory, matching its 800 entry, so no
            // message names it.
            Bem("2032-03-01", 500, igual);
            Bem("2032-04-01", 300, igual);
            Bem("2032-05-01", 1000, diferente);
            Lancamento(2032, "2032-03-31", igual, 800, 0, "AQUISICAOBENS");
            // For diferente the inventory holds 1000, while the entries count 900 once the 100
            // entry and its reversal drop out, which gives the 1000,00 against 900,00 message.
            Lancamento(2032, "2032-05-31", diferente, 900, 0, "RDF");
            // A reversed entry counts for nothing.
            int errado = Lancamento(2032, "2032-05-31", diferente, 100, 0, "RDF");
            Lancamento(2032, "2032-06-01", diferente, 0, 100, "RDF", errado);
            // soContab has an entry but no asset, so it is reported as missing from the
            // inventory's assets.
            Lancamento(2032, "2032-06-30", soContab, 70, 0, "AQUISICAOBENS");

            var l = Get("api/contabilidade/aquisicaobens/validapoc/2032")["dados"].Select(x => (string)x).ToList();
            Assert.DoesNotContain(l, x => x.Contains(igual));
            // Amounts are written with a comma as the decimal separator and two decimals.
            Assert.Contains("SNC 43 - A Conta " + diferente + ", tem no inventário o valor 1000,00 e na contabilidade 900,00", l);
            Assert.Contains("SNC 44 - A Conta " + soContab + ", com valor 70,00 não existe nos 'Bens' do inventário", l);
            Assert.Contains(l, x => x.StartsWith("SNC 43 - O valor total no inventário das contas 43 em 2032"));
        }

        [Fact]
        public void AquisicoesPOCSomadasPorContaAntesDaComparacao()
        {
            // Before 2018: "42.3.6" and "4236#OI#…" are one account, compared on its total (1500.00).
            Bem("2010-02-01", 1000, "", "42.3.6");
            Bem("2010-03-01", 500, "", "4236#OI#Nº 35");
            // Sets acquisition type 2 on every asset dated in 2010, including the two just
            // inserted.
            SQL.X(BdItem.InventarioBd, "UPDATE I_InventarioAquisicao SET Fk_CodAquisicao = 2 WHERE Fk_Inventario IN (SELECT Pk_Inventario FROM I_Inventario WHERE YEAR(Data) = 2010)");
            Lancamento(2010, "2010-03-31", "42.3.6", 1500, 0, "AQUISICAOBENS");
            // 1000 + 500 = 1500 in the inventory against a 1500 entry on 42.3.6 gives no messages,
            // so the dotted and the "#"-suffixed codes are summed as one account.
            Assert.Empty(Get("api/contabilidade/aquisicaobens/validapoc/2010")["dados"]);

            // A further 20 on 4236 raises the accounting total to 1520, so 4236 and 42.3.6 are
            // summed together and both totals are reported with four decimals.
            Lancamento(2010, "2010-04-30", "4236", 20, 0, "AQUISICAOBENS");
            var l = Get("api/contabilidade/aquisicaobens/validapoc/2010")["dados"].Select(x => (string)x).ToList();
            Assert.Equal("AQUIS. - O Valor total no inventário das contas 42 é de 1500,0000 (valor total da conta 42) e na contabilidade é de 1520,0000", l[0]);
            Assert.Contains("AQUIS. - A Conta 4236, tem um valor total de 1520,0000", l);
        }

        [Fact]
        public void AmortizacoesDoMesEValidacaoComAContabilidade()
        {
            // 12.50 a month from 01-2033; the accounting has January right, February wrong (12.00)
            // and March missing.
            int pk = Bem("2033-01-05", 600, Conta("435"));
            Linhas(pk, 2033, 1, 3, 12.5, 600);
            // February's line reports the monthly charge of 12.50.
            var doMes = DoBem(Get("api/contabilidade/amortizacoesmes/2033/2")["dados"], pk, "idInv");
            Assert.Equal(12.5, (double)doMes.Single()["amortCor"]);
            Assert.True((bool)doMes.Single()["temAmort"]);
            var intervalo = DoBem(Get("api/contabilidade/amortizacoesmes/2033/3/4")["dados"], pk, "idInv");
            // Months 3 and 4: March has a saved line and April has none, so temAmort is true and
            // then false.
            Assert.Equal(new[] { true, false }, intervalo.Select(x => (bool)x["temAmort"]));

            int num = NumInv(pk);
            // Each pass adds one depreciation run for its month and one value row for the asset;
            // MAX over the year's runs picks the run inserted just before in the same pass.
            foreach (var m in new[] { new { Pk = 9301, Mes = 1, Valor = 12.5 }, new { Pk = 9302, Mes = 2, Valor = 12.0 } })
            {
                SQL.X(BdItem.ContabilidadeBd, "INSERT INTO D_POCEAmortizacoes (Ano, Mes) VALUES (2033, @Mes)", SQL.Parameter("Mes", m.Mes));
                SQL.X(BdItem.ContabilidadeBd,
                    "INSERT INTO D_POCEAmortizacoesValores (FK_POCEAmortizacoes, FkInventario, NumInventario, CodNivel5, Valor, AmortMesCorrente) " +
                    "SELECT MAX(PK_POCEAmortizacoes), @Pk, @Num, '94101014', 600, @V FROM D_POCEAmortizacoes WHERE Ano = 2033",
                    SQL.Parameter("Pk", pk), SQL.Parameter("Num", num), SQL.Parameter("V", m.Valor));
            }
            // Messages are kept by the asset's number prefix: January matches at 12.50 and gives
            // none, February (12.00) gives one, and March, with no accounting row, is reported
            // against 0.
            var l = Get("api/contabilidade/amortizacoesmes/validar/2033/1/3")["dados"].Select(x => (string)x).Where(x => x.StartsWith("Nº Inv. " + num + ",")).ToList();
            Assert.Equal(2, l.Count);
            Assert.Contains(l, x => x.Contains("mês 2,") && x.EndsWith("tem valor amortiz. 12,5000, e na contabilidade está como 12,0000"));
            Assert.Contains(l, x => x.Contains("mês 3,") && x.EndsWith("e na contabilidade está como 0,0000"));
        }

        [Fact]
        public void BensSemOuComClassificacaoPatrimonialInvalida()
        {
            // Registers 42361 as an active account of civil year 2017, so an asset carrying that
            // classification is not reported as invalid.
            SQL.X(BdItem.ContabilidadeBd, "INSERT INTO D_ContasPOC (FK_Escola, AnoCivil, CodigoConta, Descricao, Ativa, Deleted) VALUES (1, 2017, '42361', 'Desporto', 1, 0)");
            int valida = Bem("2016-01-01", 100, "", "42361");
            int invalida = Bem("2016-01-01", 100, "", "42999");
            int sem = Bem("2016-01-01", 100, "", "");
            // A code written with dots and a "#" suffix is expected to pass the invalid check as
            // well.
            int formatada = Bem("2016-01-01", 100, "", "42.3.6.1#OI");
            var semClassf = Get("api/contabilidade/classpat/validar/semclassf");
            Assert.Equal("NºInv " + NumInv(sem) + ", sem cl. patrimonial", (string)DoBem(semClassf, sem, "id").Single()["msg"]);
            // Each check reports only its own case: the wrong classification is absent from the
            // list of assets without one, and the empty one is absent from the invalid list.
            Assert.Empty(DoBem(semClassf, invalida, "id"));
            var invalidas = Get("api/contabilidade/classpat/validar/classfinvalida");
            Assert.Equal("NºInv " + NumInv(invalida) + ", tem a cl. patrimonial: 42999 inválida", (string)DoBem(invalidas, invalida, "id").Single()["msg"]);
            Assert.Empty(DoBem(invalidas, valida, "id"));
            Assert.Empty(DoBem(invalidas, formatada, "id"));
            Assert.Empty(DoBem(invalidas, sem, "id"));
        }

        [Fact]
        public void AcrescimosEDiminuicoesPorConta()
        {
            string c1 = Conta("435"), c2 = Conta("433");
            int a = Bem("2034-01-01", 1000, c1), b = Bem("2034-01-01", 1000, c2);
            // The assertions treat types 1, 2 and 4 as increases and type 3 as a decrease: c1
            // gains 150 + 50 = 200 in 2034 and 230 with the type 2 row of 2035, while c2 loses 80.
            SQL.X(BdItem.InventarioBd, "INSERT INTO I_InventarioAlteracao (Fk_Inventario, Fk_CodAlteracao, Data, ValorAlteracao, VidaUtil) VALUES " +
                "(@A, 1, '2034-03-01', 150, 0), (@A, 4, '2034-04-01', 50, 0), (@B, 3, '2034-05-01', 80, 0), (@A, 2, '2035-01-01', 30, 0)",
                SQL.Parameter("A", a), SQL.Parameter("B", b));
            // This gives null when the account has no row, which is how c2's absence from the
            // increases is checked.
            Func<JToken, string, double?> valor = (lista, conta) => lista.Where(x => (string)x["conta"] == conta).Select(x => (double?)x["valor"]).FirstOrDefault();
            Assert.Equal(200, valor(Get("api/contabilidade/alteracoespatrim/acrescimos/2034")["dados"], c1));
            Assert.Null(valor(Get("api/contabilidade/alteracoespatrim/acrescimos/2034")["dados"], c2));
            Assert.Equal(230, valor(Get("api/contabilidade/alteracoespatrim/acrescimos")["dados"], c1));
            Assert.Equal(80, valor(Get("api/contabilidade/alteracoespatrim/diminuicoes/2034")["dados"], c2));
            Assert.Equal(80, valor(Get("api/contabilidade/alteracoespatrim/diminuicoes")["dados"], c2));
        }

        [Fact]
        public void ValoresPorContaETipoDeAquisicaoEDeAbate()
        {
            string c = Conta("435");
            Bem("2035-02-01", 100, c, codAquisicao: 1);
            Bem("2035-03-01", 250, c, codAquisicao: 1);
            int x = Bem("2035-04-01", 70, c, codAquisicao: 3);
            int y = Bem("2030-01-01", 500, c);
            Linha(y, "2035-06-10", 0, 120.40, "Abate");
            Abate(y, "2035-06-10", 5);
            Linha(x, "2035-09-01", 0, 65.10, "Abate");
            Abate(x, "2035-09-01", 5);
            var aq = Get("api/contabilidade/valorporconta/tipoaquisicao/2035")["dados"].Where(v => (string)v["conta"] == c).ToList();
            // Type 01 sums the two acquisitions, 100 + 250 = 350, and the type 03 asset x gives 70
            // on its own line.
            Assert.Equal(350, (double)aq.Single(v => (string)v["tipo"] == "01")["valor"]);
            Assert.Equal(70, (double)aq.Single(v => (string)v["tipo"] == "03")["valor"]);
            var ab = Get("api/contabilidade/valorporconta/tipoabate/2035")["dados"].Single(v => (string)v["conta"] == c);
            Assert.Equal("05", (string)ab["tipo"]);
            // Both disposals of the year are of type 5, so y with 120.40 left and x with 65.10
            // left give 185.50 under "05"; y's acquisition falls outside the year's acquisition
            // sums.
            Assert.Equal(185.5, (double)ab["valor"]);
        }

        [Fact]
        public void RotasComApikey()
        {
            foreach (var rota in new[] { "ValoresPorTipoAquisicao/2038", "ValidaMapaFinanceiro/2038", "ValidaAbateComDiferencas/2038" })
            {
                // Without the header the answer is still HTTP 200, with 401 in its status field,
                // and a wrong key gives success false.
                var semChave = Get("api/contabilidade/" + rota);
                Assert.Equal(401, (int)semChave["status"]);
                Assert.Equal("Requer autenticação", (string)semChave["message"]);
                Assert.False((bool)Get("api/contabilidade/" + rota, "outra")["success"]);
            }
            const string chave = "API_KEY_PLACEHOLDER";
            string c = Conta("435");
            int a = Bem("2038-02-01", 400, c, codAquisicao: 4), b = Bem("2038-03-01", 600, c, codAquisicao: 4);
            var tipo = Get("api/contabilidade/ValoresPorTipoAquisicao/2038", chave)["dados"].Single(x => (string)x["codAquisicao"] == "04");
            // lstNumInventario holds the inventory numbers of the type 04 assets, and their values
            // add up to 400 + 600 = 1000.
            Assert.Equal(new[] { NumInv(a), NumInv(b) }, tipo["lstNumInventario"].Select(x => (int)x));
            Assert.Equal(1000, (double)tipo["valor"]);

            // Map at 31-12-2038: 1000.00 in the inventory against 950.00 in the accounting.
            Linhas(a, 2038, 2, 11, 10, 400);
            Linhas(b, 2038, 3, 10, 10, 600);
            Lancamento(2038, "2038-03-31", c, 950, 0, "AQUISICAOBENS");
            var mapa = Get("api/contabilidade/ValidaMapaFinanceiro/2038", chave)["dados"][c];
            // The account's entry holds the inventory value, the accounting value and the
            // difference: 1000 − 950 = 50; the depreciation lines do not reduce the first figure.
            Assert.Equal(new[] { 1000.0, 950.0, 50.0 }, mapa.Select(x => (double)x));

            // A disposal line whose net value is not the last line's.
            int d = Bem("2037-01-01", 300, c);
            // The last line before the disposal leaves 200.00, but the disposal line records
            // 210.00, and this 10.00 gap is what gets reported.
            Linha(d, "2038-01-31", 10, 200);
            Linha(d, "2038-02-15", 0, 210, "Abate");
            Abate(d, "2038-02-15", 1);
            var dif = Get("api/contabilidade/ValidaAbateComDiferencas/2038", chave)["dados"].Select(x => (string)x).ToList();
            Assert.Contains("Nº Inv. " + NumInv(d) + ", abatido em 15-02-2038 com o valor líquido 210,00, e a última amortização (31-01-2038) deixa o valor líquido 200,00", dif);
            // Asset a has no disposal, so no message starts with its number.
            Assert.DoesNotContain(dif, x => x.StartsWith("Nº Inv. " + NumInv(a) + ","));
        }

        // ---- api/saldosiniciais ----

        [Fact]
        public void SaldosIniciaisDe2015()
        {
            // 1000.00 bought 05-2012 over 5 years (yearly before 2016): 200.00 each 31 December
            // from 2012 to 2015 gives 800.00 by 31-12-2015.
            int classe = Convert.ToInt32(SQL.Q(BdItem.InventarioBd,
                "INSERT INTO I_ClassificacaoInventario (Classe, Tipo, Bem, Designacao, Classificacao, TaxaAmortizacao, VidaUtil) VALUES " +
                "('S5', '00', '00', 'Equipamento', 'S5.00.00', 0, 0), ('S5', '01', '00', 'Informático', 'S5.01.00', 0, 0), " +
                "('S5', '01', '01', 'Servidores', 'S5.01.01', 20, 5) RETURNING Pk_ClassificacaoInventario").Rows[2][0]);
            int pk = Bem("2012-05-01", 1000, "", "42.6.1 Equipamento informático");
            // classe holds Rows[2], the key of the third inserted classification (rate 20 over 5
            // years), and the asset is linked to it here.
            SQL.X(BdItem.InventarioBd, "UPDATE I_Inventario SET Fk_ClassificacaoInventario = @C WHERE Pk_Inventario = @Pk", SQL.Parameter("C", classe), SQL.Parameter("Pk", pk));
            // Without a login the route gives 401.
            Assert.Equal(HttpStatusCode.Unauthorized, s.Cliente().Get("api/saldosiniciais/2016").StatusCode);
            // For 2016 the asset shows its value of 1000 against 800 of depreciation: four yearly
            // charges of 200.00.
            var saldo = DoBem(s.Admin().Get("api/saldosiniciais/2016").Json(), pk).Single();
            Assert.Equal(800, (double)saldo["valorAmortizacao"]);
            Assert.Equal(1000, (double)saldo["valor"]);
            Assert.Equal("426.1", (string)saldo["codigoConta"]);
            Assert.Equal("482.61", (string)saldo["classe48"]);
            Assert.Equal(2016, (int)saldo["anoEconomico"]);
            // For 2017 the answer is expected to be empty.
            Assert.Empty(s.Admin().Get("api/saldosiniciais/2017").Json());
        }

        // ---- api/centrocustos ----

        private static void PlanoAnalitico(int anoLetivo)
        {
            // The plan holds one level 1 account, one level 2 account and four level 5 accounts;
            // three of the level 5 codes end in 4 and one ends in 2.
            ContaAnalitica(anoLetivo, "941", 1, "Ensino");
            ContaAnalitica(anoLetivo, "9410", 2, "Ensino básico");
            ContaAnalitica(anoLetivo, "94101014", 5, "Sala 1 - amortizações");
            ContaAnalitica(anoLetivo, "94101024", 5, "Sala 2 - amortizações");
            ContaAnalitica(anoLetivo, "94101034", 5, "Sala 3 - amortizações");
            ContaAnalitica(anoLetivo, "94101012", 5, "Sala 1 - custos");
        }

        private static object Linha5(string codNivel5, double percent)
        {
            // One selected cost-centre line as the POST bodies send it; nivel5 is a fixed label.
            return new { codNivel1 = "941", codNivel2 = "9410", codNivel5 = codNivel5, nivel5 = "Sala", percent = percent };
        }

        [Fact]
        public void CentrosDeCustosDeUmaSalaEDeUmBem()
        {
            PlanoAnalitico(2039);
            // New numbers for the building and room keep this location free of other tests'
            // assets.
            int ed = Num(), sala = Num();
            int a = Bem("2039-01-01", 1000, Conta("435"), ed: ed, piso: 1, sala: sala);
            int b = Bem("2039-01-01", 500, Conta("435"), ed: ed, piso: 1, sala: sala);
            var c = s.Admin();

            // The 60/40 split saved for the room reaches asset a: 60% of 1000 gives the 600
            // checked at the end.
            var r = c.Enviar("POST", "api/centrocustos", new { idEdificio = ed, idPiso = 1, idSala = sala, anoLetivo = 2039, ano = 2040, lst = new[] { Linha5("94101014", 60), Linha5("94101024", 40) } });
            Assert.Equal(HttpStatusCode.OK, r.StatusCode);
            Assert.Equal("Processado com Sucesso", r.Texto());
            var local = c.Get("api/centrocustos/local/2039/2040?edificio=" + ed + "&piso=1&sala=" + sala).Json();
            // Only level 5 codes ending in 4 are offered, in code order, and 94101012 is left out.
            Assert.Equal(new[] { "94101014", "94101024", "94101034" }, local["lstAnalitica"].Select(x => (string)x["codNivel5"]));
            Assert.Equal("Ensino básico", (string)local["lstAnalitica"][0]["nivel2"]);
            Assert.Equal(new[] { 60.0, 40.0 }, local["listaSelecionados"].OrderBy(x => (string)x["codNivel5"]).Select(x => (double)x["percent"]));

            // Saving for asset b alone leaves it a single line at 100%, worth 100% of 500 = 500.
            r = c.Enviar("POST", "api/centrocustos/inv", new { idInventario = b, anoLetivo = 2039, ano = 2040, lst = new[] { Linha5("94101024", 100) } });
            Assert.Equal(HttpStatusCode.OK, r.StatusCode);
            var doBem = c.Get("api/centrocustos/" + b + "/2039/2040").Json()["listaSelecionados"].Single();
            Assert.Equal("94101024", (string)doBem["codNivel5"]);
            Assert.Equal(500, (double)doBem["valor"]);
            Assert.Equal(600, (double)c.Get("api/centrocustos/" + a + "/2039/2040").Json()["listaSelecionados"].Single(x => (string)x["codNivel5"] == "94101014")["valor"]);
        }

        [Fact]
        public void RegrasDaGravacaoDeCentrosDeCustos()
        {
            PlanoAnalitico(2041);
            int ed = Num();
            int pk = Bem("2041-01-01", 100, Conta("435"), ed: ed, piso: 1, sala: 1);
            var c = s.Admin();
            // Wraps the response so that its status and text are each read only once.
            Func<object, HttpResponseMessageInfo> local = corpo => new HttpResponseMessageInfo(c.Enviar("POST", "api/centrocustos", corpo));

            // 60 + 30 = 90, so the save is refused.
            var r = local(new { idEdificio = ed, idPiso = 1, idSala = 1, anoLetivo = 2041, ano = 2042, lst = new[] { Linha5("94101014", 60), Linha5("94101024", 30) } });
            Assert.Equal(HttpStatusCode.BadRequest, r.Status);
            Assert.Equal("A soma da percentagem deve ser igual a 100", r.Texto);
            // 3 decimal places absorb the floating error: 33.333 + 33.333 + 33.334.
            r = local(new { idEdificio = ed, idPiso = 1, idSala = 1, anoLetivo = 2041, ano = 2042, lst = new[] { Linha5("94101014", 33.333), Linha5("94101024", 33.333), Linha5("94101034", 33.334) } });
            Assert.Equal(HttpStatusCode.OK, r.Status);
            // Eleven lines of 10% get the count-limit message.
            r = local(new { idEdificio = ed, idPiso = 1, idSala = 1, anoLetivo = 2041, ano = 2042, lst = Enumerable.Range(0, 11).Select(i => Linha5("94101014", 10)).ToArray() });
            Assert.Equal("O máximo de contas permitido é de 10", r.Texto);
            r = local(new { idEdificio = ed, idPiso = 1, idSala = 1, anoLetivo = 2041, ano = 2042, lst = new[] { Linha5("94109994", 100) } });
            Assert.Equal(HttpStatusCode.BadRequest, r.Status);
            Assert.Contains("Não é possivel gravar, pois existem contas inválidas", r.Texto);
            // The refused codes are written to a file under the app folder, and here it holds just
            // the one unknown code.
            Assert.Equal("94109994", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app", "ListaContasInvalidas.txt")));
            // Codes ending in another digit than 4 are not depreciation centres from 2019.
            Assert.DoesNotContain(c.Get("api/centrocustos/local/2041/2042?edificio=" + ed + "&piso=1&sala=1").Json()["lstAnalitica"], x => (string)x["codNivel5"] == "94101012");
            // A new building number has no assets, so there is nothing to save for it.
            r = local(new { idEdificio = Num(), idPiso = 1, idSala = 1, anoLetivo = 2041, ano = 2042, lst = new[] { Linha5("94101014", 100) } });
            Assert.Equal("Não existem bens no local selecionado", r.Texto);
            // The asset keeps the last accepted split of 33.333, 33.333 and 33.334; none of the
            // refused saves changed it.
            Assert.Equal(new[] { 33.333, 33.333, 33.334 }, c.Get("api/centrocustos/" + pk + "/2041/2042").Json()["listaSelecionados"].Select(x => (double)x["percent"]));
        }

        private class HttpResponseMessageInfo
        {
            public readonly HttpStatusCode Status;
            public readonly string Texto;

            public HttpResponseMessageInfo(System.Net.Http.HttpResponseMessage r)
            {
                Status = r.StatusCode;
                Texto = r.Texto();
            }
        }

        [Fact]
        public void CentrosDeCustosValidadosPelaContabilidadeAte2018()
        {
            // Up to school year 2018 the accounts come from the accounting program's web API.
            ContaAnalitica(2017, "941", 1, "Ensino");
            ContaAnalitica(2017, "94101012", 5, "Sala 1 - custos");
            int pk = Bem("2017-10-01", 100, Conta("435"));
            var c = s.Admin();
            // Port 0 lets the operating system choose a free port, and stopping the listener at
            // once leaves that address with nothing behind it until ServidorContabilidade opens
            // it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            string url = "http://localhost:" + ((IPEndPoint)l.LocalEndpoint).Port + "/";
            l.Stop();
            // With the endpoint pointing at the closed port, the save below cannot validate its
            // accounts.
            SQL.X(BdItem.InventarioBd, "UPDATE I_Configuracao SET EndPointContab = @Url WHERE Pk_Configuracao = 1", SQL.Parameter("Url", url));

            var r = c.Enviar("POST", "api/centrocustos/inv", new { idInventario = pk, anoLetivo = 2017, ano = 2018, lst = new[] { Linha5("94101012", 100) } });
            Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
            Assert.StartsWith("Não é possivel gravar pois o programa não conseguiu validar contas", r.Texto());
            using (new ServidorContabilidade(url))
            {
                Assert.Equal("Sala 1 - custos", (string)c.Get("api/centrocustos/" + pk + "/2017/2018").Json()["lstAnalitica"].Single()["nivel5"]);
                r = c.Enviar("POST", "api/centrocustos/inv", new { idInventario = pk, anoLetivo = 2017, ano = 2018, lst = new[] { Linha5("94101012", 100) } });
                Assert.Equal(HttpStatusCode.OK, r.StatusCode);
                Assert.Equal(HttpStatusCode.OK, c.Get("api/centrocustos/verificaEndpoint").StatusCode);
            }
            // An empty endpoint makes the check route answer 400.
            SQL.X(BdItem.InventarioBd, "UPDATE I_Configuracao SET EndPointContab = '' WHERE Pk_Configuracao = 1");
            r = c.Get("api/centrocustos/verificaEndpoint");
            Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
            Assert.StartsWith("O EndPoint da contabilidade não está correctamente configurado", r.Texto());
        }

        [Fact]
        public void ContasDeCentrosDeCustosQueNaoEstaoNoPlano()
        {
            PlanoAnalitico(2043);
            int pk = Bem("2043-01-01", 100, Conta("435"));
            CentroCustos(pk, 2043, "94101014", 50);
            CentroCustos(pk, 2043, "94177774", 50);
            Lancamento(2043, "2043-10-31", "94188884", 5, 0, "AMORTIZACOES");
            // Linking the entry to depreciation run 1 puts its account, absent from the plan,
            // among the reported codes, as the asset's cost centre 94177774 is.
            SQL.X(BdItem.ContabilidadeBd, "UPDATE M_LancamentosPOC SET FK_POCEAmortizacoes = 1 WHERE ContaPOC = '94188884'");
            var invalidas = s.Admin().Get("api/centrocustos/geral/2043/2044").Json()["listaSelecionados"].Select(x => (string)x["codNivel5"]).ToList();
            Assert.Contains("94177774", invalidas);
            Assert.Contains("94188884", invalidas);
            // 94101014 is in the plan, so it is not listed.
            Assert.DoesNotContain("94101014", invalidas);
        }

        [Fact]
        public void SubstituicaoDeUmCentroDeCustos()
        {
            PlanoAnalitico(2044);
            int so = Bem("2044-01-01", 100, Conta("435")), ambos = Bem("2044-01-01", 100, Conta("435"));
            CentroCustos(so, 2044, "94101024", 100);
            CentroCustos(ambos, 2044, "94101024", 50);
            CentroCustos(ambos, 2044, "94101014", 50);
            var corpo = new { contaSubstituir = "94101024", anoLetivo = 2044, dados = new { codNivel5 = "94101014" } };

            var r = s.Admin().Enviar("POST", "api/centrocustos/corrigeContas/geral", corpo);
            // The admin login may not run this replacement.
            Assert.Equal("Não tem permissões para efetuar esta operação", r.Texto());

            // A token built with Utils.CriaAuthToken for user admin and "Inovar" passes the
            // permission check that the admin login failed.
            var inovar = s.Cliente(Utils.CriaAuthToken("admin", "Inovar", 5, true, "admin", 0));
            Assert.Equal("A conta não é válida", inovar.Enviar("POST", "api/centrocustos/corrigeContas/geral",
                new { contaSubstituir = "94101024", anoLetivo = 2044, dados = new { codNivel5 = "94109994" } }).Texto());
            // The asset that would end with the centre twice keeps its lines; the other changes. The
            // accounting side of the change is not made (the code refuses it), so the answer is 400.
            r = inovar.Enviar("POST", "api/centrocustos/corrigeContas/geral", corpo);
            Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
            Assert.Equal("Erro ao Processar Registo: De momento não é possivel executar este método", r.Texto());
            Func<int, string> centros = pk => string.Join(",", SQL.Q(BdItem.InventarioBd, "SELECT CodNivel5 FROM I_CentroCustos WHERE FK_Inventario = @Pk ORDER BY CodNivel5",
                SQL.Parameter("Pk", pk)).Rows.Cast<DataRow>().Select(x => (string)x[0]));
            Assert.Equal("94101014", centros(so));
            Assert.Equal("94101014,94101024", centros(ambos));
            // The skipped asset is written to CCRepetidos.txt with its number and the centre that
            // would repeat.
            Assert.Contains("nº " + NumInv(ambos) + " porque fica com a C.Custos 94101014 repetido",
                File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app", "CCRepetidos.txt")));
        }

        [Fact]
        public void ContasDoPlanoAnalitico()
        {
            var c = s.Admin();
            var r = c.Enviar("POST", "api/centrocustos/gravarConta", new { camada = 5, conta = "94101034", descricao = "Sala 3", anoLetivo = 2045, ativa = true });
            // The same call is refused here, before the ComDefinicao("true", ...) block, and
            // accepted inside it.
            Assert.Equal("Não tem permisões para executar esta operação", r.Texto());
            ComDefinicao("true", () =>
            {
                // Level 6, an account with a letter and an empty description are each refused with
                // their own message.
                Assert.Equal("O nivel selecionado não é válido", c.Enviar("POST", "api/centrocustos/gravarConta", new { camada = 6, conta = "9", descricao = "X", anoLetivo = 2045 }).Texto());
                Assert.Equal("A conta não é válida", c.Enviar("POST", "api/centrocustos/gravarConta", new { camada = 1, conta = "9A", descricao = "X", anoLetivo = 2045 }).Texto());
                Assert.Equal("A descrição não pode ser vazia", c.Enviar("POST", "api/centrocustos/gravarConta", new { camada = 1, conta = "9", descricao = "", anoLetivo = 2045 }).Texto());
                foreach (var conta in new[] { new { Camada = 1, Conta = "941", Desc = "Ensino" }, new { Camada = 5, Conta = "94101034", Desc = "Sala 3" } })
                {
                    r = c.Enviar("POST", "api/centrocustos/gravarConta", new { camada = conta.Camada, conta = conta.Conta, descricao = conta.Desc, anoLetivo = 2045, ativa = true });
                    Assert.Equal("Processado com Sucesso", r.Texto());
                }
                r = c.Enviar("POST", "api/centrocustos/gravarConta", new { camada = 5, conta = "94101034", descricao = "Outra", anoLetivo = 2045, ativa = true });
                Assert.Equal("A conta já existe no ano ano letivo", r.Texto());
                // The saved account's key is fetched so that the next post, which carries
                // pk_Conta, updates it instead of failing as a duplicate.
                int pk = new Dradetix.Services.SNC.ContabilidadeSNC().GetPkContaCustos(2045, "94101034");
                r = c.Enviar("POST", "api/centrocustos/gravarConta", new { pk_Conta = pk, camada = 5, conta = "94101034", descricao = "Sala 3 (bloco B)", anoLetivo = 2045, ativa = true });
                Assert.Equal("Processado com Sucesso", r.Texto());
            });
            // Asset 0 for 2045/2046 lists the plan's one level 5 account, with the updated
            // description and the level 1 name from account 941.
            var conta5 = c.Get("api/centrocustos/0/2045/2046").Json()["lstAnalitica"].Single();
            Assert.Equal("94101034", (string)conta5["codNivel5"]);
            Assert.Equal("Sala 3 (bloco B)", (string)conta5["nivel5"]);
            Assert.Equal("Ensino", (string)conta5["nivel1"]);
        }

        // ---- service jobs other parts call ----

        [Fact]
        public void CompromissosPorRegistar()
        {
            // A commitment of 246 with RDF number 77; its two product lines have quantities 2 and
            // 1.
            int encargo = Convert.ToInt32(SQL.Q(BdItem.ContabilidadeBd,
                "INSERT INTO M_Encargo (FK_EncargoSASE, AnoEconomico, NumeroRDF, DataRDF, ValorTotalComIva) VALUES (0, 2046, 77, '2046-03-05', 246) RETURNING PK_Encargo").Rows[0][0]);
            int comp = Convert.ToInt32(SQL.Q(BdItem.ContabilidadeBd,
                "INSERT INTO M_CompromissosInventario (FK_Encargo, EncargoDoSASE, AnoEconomico) VALUES (@E, 0, 2046) RETURNING PK_CompromissosInventario",
                SQL.Parameter("E", encargo)).Rows[0][0]);
            SQL.X(BdItem.ContabilidadeBd, "INSERT INTO M_CompromissosInventarioValores (FK_CompromissosInventario, PK_EncargoProduto, ClPatrimonial, NomeProduto, PrecoSIva, QT, ValorIva) " +
                "VALUES (@C, 1, '4351', 'Cadeira', 50, 2, 0.23), (@C, 2, '4351', 'Mesa', 100, 1, 0.23)", SQL.Parameter("C", comp));
            var e = new ContabilidadeService().GetBensPorRegistarDaContabilidade().Single(x => x.IdEncargo == encargo);
            Assert.False(e.RegistoASE);
            Assert.Equal(new DateTime(2046, 3, 5), e.Inv.Data);
            // The product count adds the quantities, 2 + 1 = 3, and the total is formatted with
            // "0.00" in the current culture, the same way the message is.
            Assert.Equal("Data RDF: 05-03-2046, Nº RDF: 77, Valor: " + 246.ToString("0.00") + ", (3) produto(s)", e.Msg);

            // Once numbered in the register, the commitment no longer shows.
            SQL.X(BdItem.ContabilidadeBd, "UPDATE M_CompromissosInventarioValores SET NumInv = 1 WHERE FK_CompromissosInventario = @C", SQL.Parameter("C", comp));
            Assert.DoesNotContain(new ContabilidadeService().GetBensPorRegistarDaContabilidade(), x => x.IdEncargo == encargo);
        }

        [Fact]
        public void AnoEconomicoAberto()
        {
            SQL.X(BdItem.ContabilidadeBd, "INSERT INTO D_AnoEconomico (Ano, Ativo) VALUES (2047, 0)");
            // 2047 exists with Ativo 0 and still counts as open, while 2048 has no row and does
            // not.
            Assert.True(new ContabilidadeService().AnoEconomicoAberto(2047));
            Assert.False(new ContabilidadeService().AnoEconomicoAberto(2048));
        }

        [Fact]
        public void ValoresDoMapaFinanceiro()
        {
            // At 30-06-2049: 1000.00 plus an increase of 200.00, less the depreciation of February
            // to June (5 × 20.00); a second asset disposed of in May is no longer on the map.
            string c = Conta("433");
            int pk = Bem("2049-02-01", 1000, c);
            // Eight monthly lines of 20.00 from February; five of them fall by June, giving
            // 100.00.
            Linhas(pk, 2049, 2, 8, 20, 1000);
            // The type 1 alteration of 200 is added to the 1000, giving 1200.
            SQL.X(BdItem.InventarioBd, "INSERT INTO I_InventarioAlteracao (Fk_Inventario, Fk_CodAlteracao, Data, ValorAlteracao) VALUES (@Pk, 1, '2049-04-01', 200)",
                SQL.Parameter("Pk", pk));
            int abatido = Bem("2049-01-01", 300, c);
            Abate(abatido, "2049-05-02", 5);
            var mapa = new ContabilidadeService().DevValoresAmortizacoesSaldosIniciais(2049, 6, true);
            var linha = mapa.Single(x => x.IdInventario == pk);
            Assert.Equal(1200, linha.Valor);
            Assert.Equal(100, linha.ValorAmortizacao);
            Assert.Equal(c, linha.CodigoConta);
            Assert.Equal("4383", linha.Classe48);
            Assert.Equal("6423", linha.Classe6);
            // The asset disposed of in May has no row, even though it has no depreciation lines.
            Assert.DoesNotContain(mapa, x => x.IdInventario == abatido);
        }

        [Fact]
        public void CentrosDeCustosNaFichaDoBem()
        {
            int pk = Bem("2050-01-01", 100, Conta("435"));
            CentroCustos(pk, 2049, "94101014", 100);
            CentroCustos(pk, 2050, "94101014", 70);
            CentroCustos(pk, 2050, "94101024", 30);
            var cs = new ContabilidadeService();
            // 2050 is the latest school year with cost centres, and the unknown key −1 gives 0.
            Assert.Equal(2050, cs.GetUltimoAnoLetivoGravadoCentroCustos(pk));
            Assert.Equal(0, cs.GetUltimoAnoLetivoGravadoCentroCustos(-1));
            Assert.Equal(new[] { "94101014", "94101024" }, cs.DevContasCentroCustos(pk, 2050).Select(x => x.CodNivel5));
            // The dictionary is keyed by asset key: with no year it holds all three lines, and for
            // 2049 only that year's line.
            Assert.Equal(new[] { 2049, 2050, 2050 }, cs.DevDcContasCentroCustos()[pk].Select(x => x.AnoLetivo));
            Assert.Single(cs.DevDcContasCentroCustos(2049)[pk]);
        }
    }
}
