/*
 * Drives the asset register through api/cadastro and its related endpoints with an admin client,
 * then checks the depreciation schedule that each asset returns. Bem builds the JSON body for a
 * new asset. Cria posts it and recovers its key by searching for its name. Linhas, Linha and
 * Confere read the schedule lines and compare one date's charge and net value to two decimals.
 * Almost every test calls Cria first, so a refused creation stops it at that assertion. Searches
 * on unique name prefixes keep each test's assets apart from the rest of the register.
 */
using InovarMais.Core;
using InovarMais.Core.Shared;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;
using static Dradetix.Tests.Apoio;

namespace Dradetix.Tests
{
    /// <summary>
    /// The asset register and each asset's depreciation. Figures in the comments are worked out by
    /// hand: a useful life of 4 years is 25% a year, so 1200 loses 300 a year, or 25 a month.
    /// </summary>
    [Collection("Servidor")]
    public class CadastroTests
    {
        private readonly ServidorTeste s;
        private readonly HttpClient admin;

        public CadastroTests(ServidorTeste s)
        {
            this.s = s;
            admin = s.Admin();
        }

        /// <summary>
        /// Every body has the same furniture class text, economic and functional codes and SNC
        /// account. Only the name, the date string, the acquisition value and the class taken from
        /// Classe(vida) vary, with a useful life of 4 unless another is given.
        /// </summary>
        private static JObject Bem(string nome, string data, double valor, int vida = 4)
        {
            return JObject.FromObject(new
            {
                Nome = nome, Classificacao = "3.1.2 - Mobiliário", Fk_ClassificacaoInventario = Classe(vida), DataStr = data,
                Ceconomica = "07.01.10", Cfuncional = "0.9.5", ContaSNC = "435",
                Aquisicao = new { Fk_CodAquisicao = 1, Fk_TipoDespesaAquisicao = 1, Valor = valor }
            });
        }

        private JArray Lista(string query)
        {
            // The query string is used exactly as given, so callers escape names themselves with
            // Uri.EscapeDataString.
            return (JArray)admin.Get("api/cadastro?" + query).Json();
        }

        private int Cria(JObject bem)
        {
            var r = admin.Enviar("POST", "api/cadastro", bem);
            Assert.Equal("Processado com Sucesso", r.Texto());
            // Single requires the searched name to match exactly one asset, so each name passed in
            // must be unique in the register.
            return (int)Lista("search=" + Uri.EscapeDataString((string)bem["Nome"])).Single()["pk_Inventario"];
        }

        private JArray Linhas(int pk)
        {
            return (JArray)admin.Get("api/cadastro/" + pk).Json()["lstAmortizacao"];
        }

        private static JToken Linha(JArray linhas, string data)
        {
            // Matches on the date formatted as yyyy-MM-dd. Single fails if no line, or more than
            // one line, has that date.
            return linhas.Single(l => ((DateTime)l["data"]).ToString("yyyy-MM-dd") == data);
        }

        private static void Confere(JArray linhas, string data, double valorAmortizacao, double valorLiquido)
        {
            var l = Linha(linhas, data);
            // Both figures are compared to 2 decimal places, which is enough for rounded charges
            // such as 27.78.
            Assert.Equal(valorAmortizacao, (double)l["valorAmortizacao"], 2);
            Assert.Equal(valorLiquido, (double)l["valorLiquido"], 2);
        }

        [Fact]
        public void ListarEPesquisarBens()
        {
            // Two assets share one prefix, one from 2014 and one from 2023. The search returns
            // them in the order they were created, and admin may change both.
            string p = Unico("Lista");
            int velho = Cria(Bem(p + " cadeira", "2014-06-10", 500));
            int novo = Cria(Bem(p + " mesa", "2023-01-10", 1200));
            var todos = Lista("search=" + Uri.EscapeDataString(p));
            Assert.Equal(new[] { velho, novo }, todos.Select(x => (int)x["pk_Inventario"]));
            Assert.All(todos, x => Assert.True((bool)x["podeMexer"]));

            // With pdata=true and an ISO range covering 2014, only the older asset is left.
            Assert.Equal(velho, (int)Lista("search=" + Uri.EscapeDataString(p) + "&pdata=true&di=2014-01-01&df=2014-12-31").Single()["pk_Inventario"]);
            // A date in another format drops the date filter.
            Assert.Equal(2, Lista("search=" + Uri.EscapeDataString(p) + "&pdata=true&di=01-01-2014&df=2014-12-31").Count);
            int num = (int)todos[1]["numInventario"];
            Assert.Equal(novo, (int)Lista("search=" + Uri.EscapeDataString(p) + "&ni=" + num + "&nf=" + num).Single()["pk_Inventario"]);

            // A manager sees every asset, but may change only those in their charge.
            string login = "gestor" + Guid.NewGuid().ToString("N").Substring(0, 6), nome = Unico("Gestor");
            Apoio.CriaUtilizador(login, "segredo1", "Gestor");
            // The new manager's user key is read from access control and linked to a new
            // I_Responsavel row. That manager is then given only the newer asset.
            int pkUt = Convert.ToInt32(SQL.Q(BdItem.AccessControl, "SELECT PK_Utilizador FROM Utilizadores WHERE Login = @L", SQL.Parameter("L", login)).Rows[0][0]);
            int resp = Inteiro("INSERT INTO I_Responsavel (Nome, Fk_Utilizador) VALUES (@N, @U) RETURNING Pk_Responsavel", "N", nome, "U", pkUt);
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("POST", "api/cadastro/aplicar/responsavel/listabens", new { IdResponsavel = resp, LstIdsInv = new[] { novo } }).StatusCode);
            var doGestor = (JArray)s.Cliente(s.Atk(login, "segredo1")).Get("api/cadastro?search=" + Uri.EscapeDataString(p)).Json();
            Assert.False((bool)doGestor.Single(x => (int)x["pk_Inventario"] == velho)["podeMexer"]);
            Assert.True((bool)doGestor.Single(x => (int)x["pk_Inventario"] == novo)["podeMexer"]);
            // The gestor filter matches the manager by name and returns only the asset assigned to
            // them.
            Assert.Equal(novo, (int)Lista("search=" + Uri.EscapeDataString(p) + "&gestor=" + Uri.EscapeDataString(nome)).Single()["pk_Inventario"]);
        }

        [Fact]
        public void VerUmBemCompleto()
        {
            // Building, floor and room descriptions come back joined with " - " in localizacao.
            int ed = Inteiro("INSERT INTO I_Edificio (Descricao) VALUES ('Bloco B') RETURNING PK_Edificio");
            int piso = Inteiro("INSERT INTO I_Piso (Descricao, FK_Edificio) VALUES ('Piso 0', @E) RETURNING PK_Piso", "E", ed);
            int sala = Inteiro("INSERT INTO I_Sala (Descricao, FK_Piso) VALUES ('Sala 0.2', @P) RETURNING PK_Sala", "P", piso);
            var bem = Bem(Unico("Completo"), "2023-01-10", 1200);
            bem["FK_Edificio"] = ed;
            bem["FK_Piso"] = piso;
            bem["FK_Sala"] = sala;
            var inv = admin.Get("api/cadastro/" + Cria(bem)).Json();

            Assert.Equal(1200, (double)inv["aquisicao"]["valor"]);
            // A new asset has disposal code 0, no changes, and a first schedule line of type
            // acquisition carrying the class life of 4.
            Assert.Equal(0, (int)inv["abate"]["fk_CodAbate"]);
            Assert.Empty(inv["lstAlteracao"]);
            Assert.Equal("Bloco B - Piso 0 - Sala 0.2", (string)inv["localizacao"]);
            var primeira = inv["lstAmortizacao"][0];
            Assert.Equal("Aquisição", (string)primeira["tipo"]);
            Assert.Equal(4, (int)primeira["vidaUtil"]);
            Assert.NotEqual("", (string)inv["dataGravAmortiz"]);
        }

        [Fact]
        public void CriarAlterarEApagarBem()
        {
            var semClasse = Bem(Unico("Sem classe"), "2023-01-10", 1200);
            // A class key of 0 is refused with BadRequest and a message asking for the
            // classification.
            semClasse["Fk_ClassificacaoInventario"] = 0;
            var erro = admin.Enviar("POST", "api/cadastro", semClasse);
            Assert.Equal(HttpStatusCode.BadRequest, erro.StatusCode);
            Assert.Equal("Indique a Classificação do Inventário", erro.Texto());

            // With n=2 the new asset gets two copies, numbered after it.
            string nome = Unico("Criar");
            Assert.Equal("Processado com Sucesso", admin.Enviar("POST", "api/cadastro?n=2", Bem(nome, "2023-01-10", 1200)).Texto());
            var criados = Lista("search=" + Uri.EscapeDataString(nome));
            Assert.Equal(3, criados.Count);
            int num = (int)criados[0]["numInventario"];
            // The three numbers are consecutive, for example 1500, 1501 and 1502.
            Assert.Equal(new[] { num, num + 1, num + 2 }, criados.Select(x => (int)x["numInventario"]));
            int pk = (int)criados[0]["pk_Inventario"];
            // The useful life is saved on the new asset itself.
            Assert.Equal(4, Inteiro("SELECT VidaUtil FROM I_AmortizacaoInventario WHERE Fk_Inventario = @P", "P", pk));
            // Each of the three gets the same first month: 1200 / 48 months = 25, leaving 1175.
            Assert.All(criados, c => Confere(Linhas((int)c["pk_Inventario"]), "2023-01-31", 25, 1175));

            // A new acquisition value changes the depreciation: refused until asked to recalculate.
            var inv = (JObject)admin.Get("api/cadastro/" + pk).Json();
            inv["aquisicao"]["valor"] = 2400;
            var recusado = admin.Enviar("PUT", "api/cadastro/" + pk, inv);
            Assert.Equal(HttpStatusCode.BadRequest, recusado.StatusCode);
            // The refusal text ends with the code ":MsgCode=TIPO_ERRO_AMORTIZACAO".
            Assert.EndsWith(":MsgCode=TIPO_ERRO_AMORTIZACAO", recusado.Texto());
            // The same body with recalcAmort set is accepted: 2400 / 48 = 50 a month, so January
            // leaves 2350.
            inv["recalcAmort"] = true;
            Assert.Equal("Processado com Sucesso", admin.Enviar("PUT", "api/cadastro/" + pk, inv).Texto());
            Confere(Linhas(pk), "2023-01-31", 50, 2350);

            // Deleting removes the asset and its depreciation rows, and the two copies remain.
            Assert.Equal("Processado com Sucesso", admin.Enviar("DELETE", "api/cadastro/" + pk).Texto());
            Assert.Equal(2, Lista("search=" + Uri.EscapeDataString(nome)).Count);
            Assert.Equal(0, Inteiro("SELECT COUNT(*) FROM I_Amortizacao WHERE FkInventario = @P", "P", pk));
        }

        [Fact]
        public void DuplicarBem()
        {
            string nome = Unico("Duplicar");
            int pk = Cria(Bem(nome, "2023-01-10", 1200));
            var inv = admin.Get("api/cadastro/" + pk).Json();
            // Without n nothing is duplicated. With n=2 two copies are made, and each has as many
            // schedule lines as the source.
            Assert.Equal("Nenhum registo duplicado", admin.Enviar("POST", "api/duplicainv", inv).Texto());
            Assert.Equal("Processado com Sucesso", admin.Enviar("POST", "api/duplicainv?n=2", inv).Texto());
            var todos = Lista("search=" + Uri.EscapeDataString(nome));
            Assert.Equal(3, todos.Count);
            int linhas = Linhas(pk).Count;
            Assert.All(todos, c => Assert.Equal(linhas, Linhas((int)c["pk_Inventario"]).Count));
        }

        [Fact]
        public void ApagarIntervaloDeNumeros()
        {
            string nome = Unico("Intervalo");
            admin.Enviar("POST", "api/cadastro?n=2", Bem(nome, "2023-01-10", 100));
            var bens = Lista("search=" + Uri.EscapeDataString(nome));
            int num = (int)bens[0]["numInventario"];
            // A reversed range is refused. The valid range removes the first two of the three
            // consecutive numbers, leaving only num + 2.
            Assert.Equal("O intervalo de números não é válido", admin.Enviar("POST", "api/cadastro/removerInt", new { NumInicial = num + 1, NumFinal = num }).Texto());
            Assert.Equal("Processado com Sucesso", admin.Enviar("POST", "api/cadastro/removerInt", new { NumInicial = num, NumFinal = num + 1 }).Texto());
            Assert.Equal(num + 2, (int)Lista("search=" + Uri.EscapeDataString(nome)).Single()["numInventario"]);
        }

        [Fact]
        public void AplicarGestorAosBensDoLocal()
        {
            int ed = Inteiro("INSERT INTO I_Edificio (Descricao) VALUES ('Bloco C') RETURNING PK_Edificio");
            int piso = Inteiro("INSERT INTO I_Piso (Descricao, FK_Edificio) VALUES ('Piso 2', @E) RETURNING PK_Piso", "E", ed);
            int resp = Inteiro("INSERT INTO I_Responsavel (Nome) VALUES (@N) RETURNING Pk_Responsavel", "N", Unico("Gestor"));
            string nome = Unico("Local");
            var noLocal = Bem(nome + " no piso", "2023-01-10", 100);
            noLocal["FK_Edificio"] = ed;
            noLocal["FK_Piso"] = piso;
            Cria(noLocal);
            Cria(Bem(nome + " fora", "2023-01-10", 100));

            // Only the asset on building ed and floor piso gets the manager. The asset created
            // without a location keeps 0.
            Assert.Equal("Processado com Sucesso", admin.Enviar("POST", "api/cadastro/aplicar/responsavel/local", new { IdResponsavel = resp, IdEdificio = ed, IdPiso = piso }).Texto());
            var bens = Lista("search=" + Uri.EscapeDataString(nome));
            Assert.Equal(resp, (int)bens.Single(b => ((string)b["nome"]).EndsWith("no piso"))["fk_Responsavel"]);
            Assert.Equal(0, (int)bens.Single(b => ((string)b["nome"]).EndsWith("fora"))["fk_Responsavel"]);

            // An empty list of asset keys gets a message and nothing is applied.
            var vazio = admin.Enviar("POST", "api/cadastro/aplicar/responsavel/listabens", new { IdResponsavel = resp, LstIdsInv = new int[0] });
            Assert.Equal("Não existem bens selecionados para aplicar o gestor", vazio.Texto());
        }

        [Fact]
        public void RegistarOAbateDeUmBem()
        {
            int pk = Cria(Bem(Unico("Abate"), "2023-01-10", 1200));
            // A new asset reports disposal code 0 until a disposal is saved.
            Assert.Equal(0, (int)admin.Get("api/inventarioabate/" + pk).Json()["fk_CodAbate"]);

            var malDatado = new { Fk_Inventario = pk, Fk_CodAbate = 1, Data = "20/10/2024", Receita = 40 };
            // The disposal date must be ISO; 20/10/2024 gets the invalid-date message.
            Assert.Equal("A Data de Abate Não é Válida", admin.Enviar("PUT", "api/inventarioabate/" + pk, malDatado).Texto());
            var abate = new { Fk_Inventario = pk, Fk_CodAbate = 1, Data = "2024-10-20", Receita = 40 };
            Assert.Equal("Processado com Sucesso", admin.Enviar("PUT", "api/inventarioabate/" + pk, abate).Texto());

            // January 2023 to September 2024 is 21 months: 1200 - 21 x 25 = 675. October, the month
            // of the disposal, is not charged; the disposal line ends the schedule.
            var linhas = Linhas(pk);
            Confere(linhas, "2024-09-30", 25, 675);
            var ultima = linhas.Last();
            Assert.Equal("Abate", (string)ultima["tipo"]);
            Assert.Equal(new DateTime(2024, 10, 20), (DateTime)ultima["data"]);
            Assert.Equal(675, (double)ultima["valorLiquido"], 2);
            // The disposal line carries the receipt of 40 as valorVariacao, and the disposal
            // record returns it as receita.
            Assert.Equal(40, (double)ultima["valorVariacao"], 2);
            Assert.Equal(40, (double)admin.Get("api/inventarioabate/" + pk).Json()["receita"]);

            // A second disposal for the same asset is refused.
            Assert.Contains("já tem um abate gravado", admin.Enviar("PUT", "api/inventarioabate/" + pk, abate).Texto());
        }

        [Fact]
        public void AlteracoesDeValorDeUmBem()
        {
            // Value changes go only in the selected year: 2024 for this test, then back to what it was.
            NoAnoAtivo(2024, AlteracoesDeValor);
        }

        private void AlteracoesDeValor()
        {
            int pk = Cria(Bem(Unico("Alteracao"), "2023-01-10", 1200));
            // A change dated 2025 is refused while the active year is 2024.
            var foraDoAno = new { Fk_Inventario = pk, Fk_CodAlteracao = 1, Data = "2025-03-01", ValorAlteracao = 300, VidaUtil = 1 };
            Assert.Equal("A Ano da Alteração deve ser igual ao Ano Civil Ativo", admin.Enviar("POST", "api/inventarioalteracao", foraDoAno).Texto());

            // A value increase (code 1) of 300 with VidaUtil 1. It comes back listed as AV with a
            // rate of 100.
            var aumento = new { Fk_Inventario = pk, Fk_CodAlteracao = 1, Data = "2024-07-15", ValorAlteracao = 300, VidaUtil = 1 };
            Assert.Equal("Processado com Sucesso", admin.Enviar("POST", "api/inventarioalteracao", aumento).Texto());
            var alt = admin.Get("api/inventarioalteracao/" + pk).Json().Single();
            Assert.Equal("AV", (string)alt["codigoAlteracao"]);
            Assert.Equal(100, (double)alt["taxaAmortisacao"]);

            // 18 months to June 2024 leave 1200 - 450 = 750 and 30 months of life. The increase
            // makes 750 + 300 = 1050 over 30 + 12 = 42 months: still 25 a month.
            var linhas = Linhas(pk);
            Confere(linhas, "2024-06-30", 25, 750);
            var l = Linha(linhas, "2024-07-15");
            Assert.Equal("Alteração", (string)l["tipo"]);
            Assert.Equal(1050, (double)l["valorBruto"], 2);
            Confere(linhas, "2024-07-31", 25, 1025);
            Confere(linhas, "2024-12-31", 25, 900);

            // Moved to September as a decrease of 100 with no life of its own: 20 months leave 700
            // and 28 months; 600 over 28 months is 21.43 a month.
            int id = (int)alt["pk_InventarioAlteracao"];
            // Code 3 with VidaUtil 0 turns the same record into a decrease dated in September, and
            // the old July line must disappear.
            var diminuicao = new { Pk_InventarioAlteracao = id, Fk_Inventario = pk, Fk_CodAlteracao = 3, Data = "2024-09-10", ValorAlteracao = 100, VidaUtil = 0 };
            Assert.Equal("Processado com Sucesso", admin.Enviar("PUT", "api/inventarioalteracao/" + id, diminuicao).Texto());
            linhas = Linhas(pk);
            Assert.DoesNotContain(linhas, x => ((DateTime)x["data"]) == new DateTime(2024, 7, 15));
            Confere(linhas, "2024-08-31", 25, 700);
            // From September, 700 - 100 = 600 over 28 months is 21.428..., rounded to 21.43, which
            // leaves 600 - 21.43 = 578.57.
            Confere(linhas, "2024-09-30", 21.43, 578.57);
            // Edited again on its own date.
            Assert.Equal("Processado com Sucesso", admin.Enviar("PUT", "api/inventarioalteracao/" + id,
                new { Pk_InventarioAlteracao = id, Fk_Inventario = pk, Fk_CodAlteracao = 3, Data = "2024-09-10", ValorAlteracao = 150, VidaUtil = 0 }).Texto());

            // Deleting needs idinv for the asset. Afterwards the plan is 25 a month again: 21
            // months give 1200 - 525 = 675 at September 2024.
            Assert.Equal("Processado com Sucesso", admin.Enviar("DELETE", "api/inventarioalteracao/" + id + "?idinv=" + pk).Texto());
            Assert.Empty(admin.Get("api/inventarioalteracao/" + pk).Json());
            Confere(Linhas(pk), "2024-09-30", 25, 675);
        }

        [Fact]
        public void AmortizacaoAnualAte2015EMensalDepois()
        {
            // Yearly before 2016, a full year in the year of acquisition: 300 in 2014 and in 2015.
            // The 600 left go over the 2 years of life left, 25 a month, to 0 in December 2017.
            var linhas = Linhas(Cria(Bem(Unico("Anual"), "2014-06-10", 1200)));
            // The first line is the acquisition on its own date, followed by the two yearly lines
            // and the 24 monthly ones.
            Assert.Equal(new DateTime(2014, 6, 10), (DateTime)linhas[0]["data"]);
            Confere(linhas, "2014-12-31", 300, 900);
            Confere(linhas, "2015-12-31", 300, 600);
            Confere(linhas, "2016-01-31", 25, 575);
            Confere(linhas, "2017-12-31", 25, 0);
            Assert.Equal(new DateTime(2017, 12, 31), (DateTime)linhas.Last()["data"]);
            Assert.Equal(1 + 2 + 24, linhas.Count);
        }

        [Fact]
        public void AmortizacaoMensalAcertaOUltimoMes()
        {
            // 1000 over 3 years: 27.78 a month from March 2020, the month of acquisition included;
            // the 36th month (February 2023) takes what is left, 1000 - 35 x 27.78 = 27.70.
            var linhas = Linhas(Cria(Bem(Unico("Mensal"), "2020-03-15", 1000, 3)));
            Confere(linhas, "2020-03-31", 27.78, 972.22);
            Confere(linhas, "2023-01-31", 27.78, 27.70);
            Confere(linhas, "2023-02-28", 27.70, 0);
            // One acquisition line plus 36 monthly lines.
            Assert.Equal(1 + 36, linhas.Count);
        }

        [Fact]
        public void AmortizacaoDoValorTotal()
        {
            // Five months (January to May 2023) leave 1075, all of it written off on 15 June.
            var bem = Bem(Unico("Total"), "2023-01-10", 1200);
            // DataAmortizTotalStr sets the day on which the remaining value is written off in one
            // line.
            bem["DataAmortizTotalStr"] = "2023-06-15";
            var linhas = Linhas(Cria(bem));
            Confere(linhas, "2023-05-31", 25, 1075);
            var total = linhas.Last();
            Assert.Equal("Amort. valor total", (string)total["tipo"]);
            Assert.Equal(new DateTime(2023, 6, 15), (DateTime)total["data"]);
            Assert.Equal(1075, (double)total["valorAmortizacao"], 2);
            Assert.Equal(0, (double)total["valorLiquido"], 2);
            // The acquisition line, five month-end lines and the full write-off make 7 lines.
            Assert.Equal(7, linhas.Count);
        }
    }
}
