/*
 * Exercises the profile, access-rights and companion-application endpoints end to end through a
 * shared test server, mostly via the admin client returned by s.Admin(). Each test sends HTTP
 * requests, parses the JSON or text reply, and checks status codes and the exact message strings
 * the server returns for refused operations. Profiles created in one test stay on the server, so
 * each test uses its own profile names and looks ids up by name. The last test also writes a
 * privacy log entry through RGPDService directly and reads the database to confirm it.
 */
using Dradetix.Models;
using Dradetix.Services;
using InovarMais.Core;
using InovarMais.Core.Shared;
using MembershipRolesProfiles.RGPD;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace Dradetix.Tests
{
    /// <summary>
    /// xUnit gives every test class in the "Servidor" collection the same ServidorTeste instance,
    /// so server state persists between tests.
    /// </summary>
    [Collection("Servidor")]
    public class PerfisTests
    {
        private readonly ServidorTeste s;

        public PerfisTests(ServidorTeste s)
        {
            this.s = s;
        }

        [Fact]
        public void ListarERenomearPerfil()
        {
            var admin = s.Admin();
            admin.Enviar("POST", "api/menuacessos", new { NomePerfil = "Secretaria" });
            // The id is found by name in the full list rather than assumed, because ids depend on
            // what earlier tests created.
            int id = (int)admin.Get("api/perfil").Json().First(p => (string)p["nomePerfil"] == "Secretaria")["idPerfil"];
            // Asking for id 0 yields a list whose single entry is Supervisor.
            Assert.Equal("Supervisor", (string)admin.Get("api/perfil/0").Json().Single()["nomePerfil"]);

            Assert.Equal(HttpStatusCode.OK, admin.Enviar("PUT", "api/perfil", new { IdPerfil = id, NomePerfil = "Secretaria Escolar" }).StatusCode);
            var perfil = admin.Get("api/menuacessos/" + id).Json();
            Assert.Equal("Secretaria Escolar", (string)perfil["nomePerfil"]);
            // A rename must reach every access entry of the profile, not only its header.
            Assert.All(perfil["acessos"], a => Assert.Equal("Secretaria Escolar", (string)a["nomePerfil"]));

            int sup = (int)admin.Get("api/perfil").Json().First(p => (string)p["nomePerfil"] == "Supervisor")["idPerfil"];
            // Supervisor is protected from renaming.
            Assert.Equal("Não pode Alterar este Perfil", admin.Enviar("PUT", "api/perfil", new { IdPerfil = sup, NomePerfil = "Chefe" }).Texto());
            // Renaming to "gestor" is refused as a duplicate, so the server must already hold a
            // profile matching that name.
            Assert.Equal("Já Existe este Perfil", admin.Enviar("PUT", "api/perfil", new { IdPerfil = id, NomePerfil = "gestor" }).Texto());
        }

        [Fact]
        public void AcessosDosMenus()
        {
            var admin = s.Admin();
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("POST", "api/menuacessos", new { NomePerfil = "Biblioteca" }).StatusCode);
            // The duplicate check ignores case: "biblioteca" collides with the "Biblioteca"
            // created just above.
            Assert.Equal("Já Existe este Perfil", admin.Enviar("POST", "api/menuacessos", new { NomePerfil = "biblioteca" }).Texto());
            var todos = admin.Get("api/menuacessos").Json();
            var bib = todos.First(p => (string)p["nomePerfil"] == "Biblioteca");
            // A newly created profile starts with no create right on any menu.
            Assert.All(bib["acessos"], a => Assert.False((bool)a["pCriar"]));

            // The whole configuration goes back with Supervisor stripped of rights: it comes back full.
            foreach (var a in todos.First(p => (string)p["nomePerfil"] == "Supervisor")["acessos"])
                a["pCriar"] = false;
            var semSupervisor = new JArray(todos.Where(p => (string)p["nomePerfil"] != "Supervisor"));
            // A configuration that omits Supervisor is refused as a whole.
            Assert.Equal("Erro! Supervisor não encontrado", admin.Enviar("PUT", "api/menuacessos", semSupervisor).Texto());
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("PUT", "api/menuacessos", todos).StatusCode);
            var sup = admin.Get("api/menuacessos").Json().First(p => (string)p["nomePerfil"] == "Supervisor");
            Assert.All(sup["acessos"], a => Assert.True((bool)a["pCriar"]));

            int idSup = (int)sup["idPerfil"];
            // Supervisor cannot be deleted.
            Assert.Equal("Não pode Remover este Perfil", admin.Enviar("DELETE", "api/menuacessos/" + idSup).Texto());
            int idBib = (int)bib["idPerfil"];
            // Binding a user to Biblioteca is what makes the following delete fail.
            Apoio.CriaUtilizador("bibliotecaria", "segredo7", "Biblioteca");
            Assert.Equal("Não é possível apagar este perfil devido a ter utilizadores associados", admin.Enviar("DELETE", "api/menuacessos/" + idBib).Texto());
            admin.Enviar("POST", "api/menuacessos", new { NomePerfil = "Temporario" });
            int idTemp = (int)admin.Get("api/perfil").Json().First(p => (string)p["nomePerfil"] == "Temporario")["idPerfil"];
            // A profile with no users can be deleted, and it then disappears from the list.
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("DELETE", "api/menuacessos/" + idTemp).StatusCode);
            Assert.DoesNotContain(admin.Get("api/menuacessos").Json(), p => (string)p["nomePerfil"] == "Temporario");
        }

        [Fact]
        public void RegistoDeAcessos()
        {
            s.Atk();
            var admin = s.Admin();
            var m = new HttpRequestMessage(HttpMethod.Get, "api/menuacessos/acesso/utilizadores");
            // The filter date goes in the DataStr header as yyyy-MM-dd; today's list holds admin
            // because admin signed in during this run.
            m.Headers.Add("DataStr", DateTime.Today.ToString("yyyy-MM-dd"));
            var lista = JToken.Parse(admin.SendAsync(m).Result.Texto());
            Assert.Contains(lista, a => (string)a["login"] == "admin");
            m = new HttpRequestMessage(HttpMethod.Get, "api/menuacessos/acesso/utilizadores");
            // A past date in day-month-year form returns an empty list.
            m.Headers.Add("DataStr", "31-12-2020");
            Assert.Empty(JToken.Parse(admin.SendAsync(m).Result.Texto()));

            // The Excel export reads its date from a form field named data, holding a JSON object
            // with ValorStr.
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "data", "{\"ValorStr\":\"" + DateTime.Today.ToString("yyyy-MM-dd") + "\"}" } });
            var r = admin.PostAsync("api/menuacessos/acesso/utilizadores/excel", form).Result;
            Assert.Equal("application/vnd.ms-excel", r.Content.Headers.ContentType.MediaType);
            // Besides the media type, the test compares the first four bytes of the body with a
            // fixed header.
            Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, r.Content.ReadAsByteArrayAsync().Result.Take(4).ToArray());
        }

        [Fact]
        public void AplicacoesCompanheiras()
        {
            var admin = s.Admin();
            var apps = admin.Get("api/application/apps").Json();
            // Exactly two applications are expected, in this order.
            Assert.Equal(new[] { "Airc", "BPM" }, apps.Select(a => (string)a["nome"]).ToArray());
            var r = admin.Enviar("POST", "api/application/apps/redirectUrl", new { Url = "http://bpm.escola.test/bpm/inicio.html" }).Json();
            Assert.True((bool)r["success"]);
            var url = new Uri((string)r["dados"]);
            Assert.Equal("/bpm/post.inicial.wgx", url.AbsolutePath);
            // Substring(7) drops the seven characters of "I9SSTK=", and the rest is unescaped to
            // recover the raw code.
            string codigo = Uri.UnescapeDataString(url.Query.Split('&').Single(p => p.StartsWith("I9SSTK=")).Substring(7));

            // The code signs the same user in once, from the same address.
            var j = s.Cliente().Get("api/login?I9SSTK=" + Uri.EscapeDataString(codigo)).Json();
            Assert.True((bool)j["autenticado"]);
            Assert.Equal("admin", (string)j["username"]);
            // A second login with the same code is refused with 403, so the code works once.
            Assert.Equal(HttpStatusCode.Forbidden, s.Cliente().Get("api/login?I9SSTK=" + Uri.EscapeDataString(codigo)).StatusCode);
        }

        [Fact]
        public void TarefasDeArranqueERegistoRGPD()
        {
            Assert.Equal(HttpStatusCode.OK, s.Admin().Enviar("POST", "api/tarefas/arranque").StatusCode);
            // An anonymous client gets 401 on the startup tasks.
            Assert.Equal(HttpStatusCode.Unauthorized, s.Cliente().Enviar("POST", "api/tarefas/arranque").StatusCode);

            var titular = new RGPD_LOG_Entidade("Maria Titular", "123456789", "", "", "", "", 42, "", "", 8);
            new RGPDService().SaveLogVisualizacaoDados("127.0.0.1", Vistas.FornecedorIdentificacao,
                new CUtilizador { PK_Utilizador = 5, Login = "admin", Nome = "Administrador" }, new List<RGPD_LOG_Entidade> { titular });
            // The holder's name and view must match exactly one row in RGPD_Log.
            Assert.Equal(1, SQL.Q(BdItem.AccessControl, "SELECT 1 FROM RGPD_Log WHERE Vista = @V AND NomeTitular = 'Maria Titular'",
                SQL.Parameter("V", Vistas.FornecedorIdentificacao)).Rows.Count);
        }
    }
}
