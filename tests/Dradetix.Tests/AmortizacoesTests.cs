/*
 * Exercises the depreciation routes end to end. Each test writes its asset rows straight into the
 * inventory database and has InvService save the schedule. It then calls the routes through a
 * client of the shared test server and checks the JSON reply against 25 a month. Replies that
 * carry a list send it as a gzip byte array, which Lista unzips. Tests keep only the rows of their
 * own asset keys, because the database and the static InvService.EstaAGravarAmortizacoes flag are
 * shared with the other tests of the collection.
 */
using Dradetix.Services;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Xunit;
using static Dradetix.Tests.Apoio;

namespace Dradetix.Tests
{
    /// <summary>
    /// Depreciation for the accounting program (api/amortizacoes). Each test works in 2061 on
    /// assets of its own, bought in 2060 for 1200 with a life of 4 years: 300 a year, 25 a month.
    /// The month's cost centres are those of school year 2060 (posting months up to August).
    /// </summary>
    [Collection("Servidor")]
    public class AmortizacoesTests
    {
        private readonly ServidorTeste s;
        /// <summary>
        /// Starts at a random multiple of 10 from 610000000 to 610999990, and each Bem call takes
        /// the next number. Inventory numbers and the SNC account "435" + number therefore differ
        /// between runs and between assets, for example 610000001 gives account 435610000001.
        /// </summary>
        private static int numero = 610000000 + new Random().Next(0, 100000) * 10;
        /// <summary>
        /// The key the api/amortizacoes routes accept in the apikey header;
        /// ChaveAnosAntigosESemCentrosDeCustos checks that no key, or another key, is refused.
        /// </summary>
        private const string ApiKey = "YOUR_API_KEY";

        /// <summary>
        /// xUnit hands in the server fixture shared by the Servidor collection.
        /// </summary>
        public AmortizacoesTests(ServidorTeste s)
        {
            this.s = s;
        }

        /// <summary>An asset of 1200 on an SNC account 435…, life 4, with its schedule saved to the end of 2061.</summary>
        private static int Bem(string data = "2060-01-10")
        {
            // Each call inserts its own classification, with a life of 4 years and a rate of 25,
            // which is 100 / 4.
            int cl = Inteiro("INSERT INTO I_ClassificacaoInventario (Classe, Tipo, Bem, Designacao, VidaUtil, TaxaAmortizacao) VALUES ('3', '1', '2', 'Mobiliário', 4, 25) RETURNING Pk_ClassificacaoInventario");
            int num = ++numero;
            int pk = Inteiro("INSERT INTO I_Inventario (NumInventario, Nome, Designacao, Data, ContaSNC, Fk_ClassificacaoInventario) VALUES (@N, 'Mesa', 'Mobiliário', @D, @C, @Cl) RETURNING Pk_Inventario",
                "N", num, "D", DateTime.Parse(data), "C", "435" + num, "Cl", cl);
            // The acquisition value of 1200 is what the routes report as Val and what gives 300 a
            // year.
            Inteiro("INSERT INTO I_InventarioAquisicao (Fk_Inventario, Fk_CodAquisicao, Fk_TipoDespesaAquisicao, Valor) VALUES (@P, 1, 1, 1200) RETURNING Pk_InventarioAquisicao", "P", pk);
            Inteiro("INSERT INTO I_AmortizacaoInventario (Fk_Inventario, VidaUtil, Taxa) VALUES (@P, 4, 25) RETURNING Pk_AmortizacaoInventario", "P", pk);
            // This overload takes the asset key, so only this asset's lines are saved. The tests
            // then delete some of those lines and check that they are saved again.
            new InvService().GravaNovasAmortizacoes(2061, 12, pk, "teste", "TESTE", null);
            return pk;
        }

        /// <summary>
        /// The percentage splits each month's 25 between the cost centres: 60 gives 15 and 40 gives
        /// 10. The same year is written as both AnoLetivo and Ano.
        /// </summary>
        private static void CentroCustos(int pk, string codNivel5, double percentagem, int anoLetivo = 2060)
        {
            SQL.X(BdItem.InventarioBd, "INSERT INTO I_CentroCustos (FK_Inventario, AnoLetivo, Ano, Valor, Percentagem, CodNivel1, CodNivel5, IdEscola) VALUES (@Pk, @AL, @AL, 1200, @P, '1', @C5, 1)",
                SQL.Parameter("Pk", pk), SQL.Parameter("AL", anoLetivo), SQL.Parameter("P", percentagem), SQL.Parameter("C5", codNivel5));
        }

        /// <summary>
        /// The apikey header is added only when a key is given. The body is parsed as a JSON object
        /// whatever the status code, so refusals can be checked through their message fields.
        /// </summary>
        private JObject Get(string url, string apikey = null)
        {
            var c = s.Cliente();
            if (apikey != null)
                c.DefaultRequestHeaders.Add("apikey", apikey);
            return (JObject)c.Get(url).Json();
        }

        /// <summary>The zipped JSON list of a reply's data, unzipped.</summary>
        private static JArray Lista(JObject r)
        {
            // Each element of dados is read as an int and narrowed to a byte. The bytes are gzip
            // data holding the UTF-8 text of a JSON array.
            var bytes = r["dados"].Select(b => (byte)(int)b).ToArray();
            using (var gz = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
            using (var leitor = new StreamReader(gz, Encoding.UTF8))
                return JArray.Parse(leitor.ReadToEnd());
        }

        [Fact]
        public void MesPorCentroDeCustosParaAContabilidade()
        {
            int pk = Bem();
            CentroCustos(pk, "CC.A", 60);
            CentroCustos(pk, "CC.B", 40);
            // The 2060 total saved for this asset, compared later with the sum of AmAnoAnt over
            // its cost-centre lines.
            double anoAnterior = Convert.ToDouble(SQL.Q(BdItem.InventarioBd, "SELECT SUM(ValorAmortizacao) FROM I_Amortizacao WHERE FkInventario = @P AND Data < '2061-01-01'",
                SQL.Parameter("P", pk)).Rows[0][0]);
            // The month's saved line goes, and the request saves it again first.
            SQL.X(BdItem.InventarioBd, "DELETE FROM I_Amortizacao WHERE FkInventario = @P AND Data >= '2061-03-01' AND Data < '2061-04-01'", SQL.Parameter("P", pk));

            var r = Get("api/amortizacoes/2061?mes=3", ApiKey);
            Assert.True((bool)r["success"]);
            // Rows of other tests' assets come back too, so only this asset's rows are kept,
            // ordered by cost centre.
            var linhas = Lista(r).Where(x => (int)x["IdInv"] == pk).OrderBy(x => (string)x["CN5"]).ToList();
            Assert.Equal(new[] { "CC.A", "CC.B" }, linhas.Select(x => (string)x["CN5"]));
            // The month's 25 split 60/40.
            Assert.Equal(new[] { 15.0, 10.0 }, linhas.Select(x => (double)x["AmMesCorr"]));
            // January plus February is 50, split 60/40 into 30 and 20.
            Assert.Equal(new[] { 30.0, 20.0 }, linhas.Select(x => (double)x["AmMesAnt"]));
            Assert.Equal(Math.Round(anoAnterior, 2), linhas.Sum(x => (double)x["AmAnoAnt"]), 2);
            Assert.All(linhas, x => Assert.Equal("6425", (string)x["Cl6"]));
            Assert.All(linhas, x => Assert.Equal(2060, (int)x["AnoLetivo"]));
            // Exactly one March line shows the request saved the deleted month again, and only
            // once.
            Assert.Equal(1, SQL.Q(BdItem.InventarioBd, "SELECT 1 FROM I_Amortizacao WHERE FkInventario = @P AND Data >= '2061-03-01' AND Data < '2061-04-01'",
                SQL.Parameter("P", pk)).Rows.Count);
        }

        [Fact]
        public void ChaveAnosAntigosESemCentrosDeCustos()
        {
            // No header and a wrong key are both refused, with the status 401 given inside the
            // body.
            foreach (var chave in new[] { null, "outra" })
            {
                var r = Get("api/amortizacoes/2061?mes=3", chave);
                Assert.False((bool)r["success"]);
                Assert.Equal("Não autenticado", (string)r["message"]);
                Assert.Equal(401, (int)r["status"]);
            }
            // Before 2016, and with no month, there is nothing to send.
            Assert.Empty(Get("api/amortizacoes/2015?mes=3", ApiKey)["dados"]);
            Assert.Empty(Get("api/amortizacoes/2061", ApiKey)["dados"]);
            // No cost centres exist for the school year of March 2090.
            Assert.Equal("Não existem centro de custos definidos para a data pretendida", (string)Get("api/amortizacoes/2090?mes=3", ApiKey)["message"]);

            // The flag is static and shared by the whole process, so the finally block clears it
            // even if the assertion fails; otherwise later requests would keep getting the wait
            // message.
            InvService.EstaAGravarAmortizacoes = true;
            try
            {
                Assert.Equal("Existem amortizações a serem gravadas, por favor aguarde", (string)Get("api/amortizacoes/2061?mes=3", ApiKey)["message"]);
            }
            finally
            {
                InvService.EstaAGravarAmortizacoes = false;
            }
        }

        [Fact]
        public void IntervaloDeMeses()
        {
            int pk = Bem();
            CentroCustos(pk, "CC.A", 100);
            // Sent without apikey: this route returns data to a plain client. With one cost centre
            // at 100, each of months 1 to 3 carries the full 25.
            var linhas = Lista(Get("api/amortizacoes/2061/1/3")).Where(x => (int)x["IdInv"] == pk).ToList();
            Assert.Equal(new[] { 1, 2, 3 }, linhas.Select(x => (int)x["Mes"]));
            Assert.All(linhas, x => Assert.Equal(25.0, (double)x["AmMesCorr"]));
            Assert.All(linhas, x => Assert.Equal(NumInv(pk), (int)x["NumInv"]));
            Assert.All(linhas, x => Assert.Equal(1200.0, (double)x["Val"]));
        }

        [Fact]
        public void BensSemCentroDeCustos()
        {
            // Only com gets a cost centre, so only sem is listed for school year 2060.
            int com = Bem(), sem = Bem();
            CentroCustos(com, "CC.A", 100);
            string esperado = "Nº Inv. " + NumInv(sem) + ", Data: 10-01-2060, Valor: 1200, sem C.Custos no Ano Letivo 2060/2061";
            // The single-month route and the range route (p/2061/1/3) both answer a map keyed by
            // asset key as text.
            foreach (var url in new[] { "api/amortizacoes/bens/centrocustos/naoatribuidos/2061/3", "api/amortizacoes/bens/centrocustos/naoatribuidos/p/2061/1/3" })
            {
                var dados = (JObject)Get(url)["dados"];
                Assert.Equal(esperado, (string)dados[sem.ToString()]);
                Assert.Null(dados[com.ToString()]);
            }
            // From posting month 9 the cost centres are those of school year 2061.
            Assert.Contains("sem C.Custos no Ano Letivo 2061/2062", (string)Get("api/amortizacoes/bens/centrocustos/naoatribuidos/2061/3?mesLancamento=9")["dados"][com.ToString()]);
        }

        [Fact]
        public void ValidacaoComAContabilidade()
        {
            int pk = Bem();
            CentroCustos(pk, "CC.A", 100);
            // The expected reference has two spaces before the one-digit month. Months 1 and 2
            // have not been posted in the accounting program, so each gets a message.
            var dados = Get("api/amortizacoes/validacao/contabilidade/2061/1/2")["dados"];
            Assert.Contains(dados, x => (string)x["referencia"] == "Ano 2061, Mês  1" && (string)x["mensagem"] == "O mês não está gravado na contabilidade.");
            Assert.Contains(dados, x => (string)x["referencia"] == "Ano 2061, Mês  2");
        }

        [Fact]
        public void AmortizacaoAnteriorAAquisicao()
        {
            int pk = Bem("2060-06-15");
            // The schedule was saved from June 2060. Moving the acquisition date to September
            // leaves the June to August lines before it, which the route reports.
            SQL.X(BdItem.InventarioBd, "UPDATE I_Inventario SET Data = '2060-09-01' WHERE Pk_Inventario = @P", SQL.Parameter("P", pk));
            var r = Get("api/amortizacoes/validacao/contabilidade/DataAmortizacaoInferior", ApiKey);
            var msg = r["dados"].Select(x => (string)x).Single(x => x.StartsWith("NºInv " + NumInv(pk) + ","));
            Assert.EndsWith(", inferior à data de aquisição 01-09-2060", msg);
            Assert.Equal("Não autenticado", (string)Get("api/amortizacoes/validacao/contabilidade/DataAmortizacaoInferior")["message"]);
        }

        [Fact]
        public void RecalculosPedemAPasseDiaria()
        {
            var c = s.Cliente();
            // This credential pair is refused with 400 and the permission message.
            var r = c.Enviar("POST", "api/amortizacoes/recalcular/gravarAmortizacoes/inovar", new { ValorStr = "suporte", Msg = "123456" });
            Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
            Assert.Equal("Não tem permisões para executar esta operação", r.Texto());
            foreach (var user in new[] { "Importador_dradetix", "outro" })
            {
                // Username and password travel as headers with a body of year and month; even the
                // importer's name is refused with 401 under this password.
                var m = new HttpRequestMessage(HttpMethod.Post, "api/amortizacoes/recalcular/gravarAmortizacoes/mensal/ano/mes")
                {
                    Content = new StringContent("{\"Ano\":2061,\"Mes\":4}", Encoding.UTF8, "application/json")
                };
                m.Headers.Add("username", user);
                m.Headers.Add("password", "123456");
                r = c.SendAsync(m).Result;
                Assert.Equal(HttpStatusCode.Unauthorized, r.StatusCode);
                Assert.Equal("Não tem permisões para executar esta operação", r.Texto());
            }

            // What the importer's route runs once let in: the month worked out and saved for every asset.
            int pk = Bem();
            // Deletes April to December so that only the month about to be saved can appear.
            SQL.X(BdItem.InventarioBd, "DELETE FROM I_Amortizacao WHERE FkInventario = @P AND Data >= '2061-04-01'", SQL.Parameter("P", pk));
            // This overload takes no asset key and saves month 4 of 2061 for every asset, logging
            // the given user and action.
            new InvService().GravaNovasAmortizacoes(2061, 4, "Importador_dradetix", "PROCESSO_RECALC_TODAS_AMORTIZACOES_ANO_MES_2061/4");
            var linhas = SQL.Q(BdItem.InventarioBd, "SELECT ValorAmortizacao FROM I_Amortizacao WHERE FkInventario = @P AND Data >= '2061-04-01'", SQL.Parameter("P", pk));
            // A single line shows that only April was saved again, at 25.
            Assert.Equal(25.0, Convert.ToDouble(linhas.Rows.Cast<System.Data.DataRow>().Single()[0]));
            // The run must leave an I_Log row with that action and user.
            Assert.NotEmpty(SQL.Q(BdItem.InventarioBd, "SELECT 1 FROM I_Log WHERE Accao = 'PROCESSO_RECALC_TODAS_AMORTIZACOES_ANO_MES_2061/4' AND Utilizador = 'Importador_dradetix'").Rows);
        }
    }
}
