/*
 * Tests user accounts end to end through the shared server fixture: creating users with profiles,
 * logging in with Basic credentials, changing and deleting accounts, and the rules on who may see,
 * create or remove whom. Helpers build request bodies and look up profile and user keys from the
 * admin listings. Each test then checks HTTP status and response text, and for deletions the
 * InventarioBd log.
 */
using InovarMais.Core;
using InovarMais.Core.Shared;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net;
using Xunit;

namespace Dradetix.Tests
{
    [Collection("Servidor")]
    public class UtilizadoresTests
    {
        private readonly ServidorTeste s;

        public UtilizadoresTests(ServidorTeste s)
        {
            this.s = s;
        }

        /// <summary>
        /// Looks up a profile's id by name in the admin listing; First takes the earliest match and
        /// throws when there is none.
        /// </summary>
        private int IdPerfil(string nome)
        {
            return (int)s.Admin().Get("api/perfil").Json().First(p => (string)p["nomePerfil"] == nome)["idPerfil"];
        }

        private object NovoUtilizador(string login, string password, params string[] perfis)
        {
            return new
            {
                Login = login, Nome = "Nome " + login, Email = login + "@escola.pt", Password = password, CPassword = password,
                Perfis = perfis.Select(p => new { FK_PerfilDaAplicacao = IdPerfil(p), Pertence = true }).ToArray()
            };
        }

        private int Pk(string login)
        {
            return (int)s.Admin().Get("api/utilizador").Json().First(u => (string)u["login"] == login)["pK_Utilizador"];
        }

        [Fact]
        public void CriarEntrarAlterarEApagarUtilizador()
        {
            var admin = s.Admin();
            // The email is swapped in on the JObject to check that an apostrophe is stored and
            // comes back unchanged in the listing.
            var nova = JObject.FromObject(NovoUtilizador("ana", "segredo1", "Gestor"));
            nova["Email"] = "ana.o'neil@escola.pt";
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("POST", "api/utilizador", nova).StatusCode);
            // Login uses Basic credentials against api/login, and the test reads its autenticado
            // flag.
            Assert.True((bool)s.Cliente(null, "ana", "segredo1").Get("api/login").Json()["autenticado"]);
            int pk = Pk("ana");
            var ana = admin.Get("api/utilizador").Json().First(u => (int)u["pK_Utilizador"] == pk);
            Assert.Equal("Gestor", (string)ana["nomesPerfisAssociados"]);
            Assert.Equal("ana.o'neil@escola.pt", (string)ana["email"]);

            var alteracao = new
            {
                PK_Utilizador = pk, Login = "ana", Nome = "Ana Silva", Email = "ana@escola.pt", Password = "outra123", CPassword = "outra123",
                Perfis = new[] { new { FK_PerfilDaAplicacao = IdPerfil("Responsável"), Pertence = true } }
            };
            // The PUT replaces both the password and the profile set: afterwards the new password
            // logs in and the first profile is Responsável.
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("PUT", "api/utilizador/" + pk, alteracao).StatusCode);
            var j = s.Cliente(null, "ana", "outra123").Get("api/login").Json();
            Assert.True((bool)j["autenticado"]);
            Assert.Equal("Responsável", (string)j["perfis"][0]["nomePerfil"]);

            // The atk returned by login goes into the Atk header, so this DELETE is made as ana
            // herself and is refused.
            string atkAna = (string)j["atk"];
            var r = s.Cliente(atkAna).Enviar("DELETE", "api/utilizador/" + pk);
            Assert.Equal("Não Pode Remover o seu Próprio Utilizador", r.Texto());
            Assert.Equal(HttpStatusCode.OK, admin.Enviar("DELETE", "api/utilizador/" + pk).StatusCode);
            // After deletion the old credentials no longer authenticate.
            Assert.False((bool)s.Cliente(null, "ana", "outra123").Get("api/login").Json()["autenticado"]);
            Assert.Equal(1, SQL.Q(BdItem.InventarioBd, "SELECT 1 FROM I_Log WHERE Accao = 'UTILIZADOR REMOVIDO' AND Id = @Id", SQL.Parameter("Id", pk)).Rows.Count);
            // Key 5 gives the admin the self-removal message, while a Gestor account asking the
            // same gets the administrator message.
            Assert.Equal("Não Pode Remover o seu Próprio Utilizador", admin.Enviar("DELETE", "api/utilizador/5").Texto());
            admin.Enviar("POST", "api/utilizador", NovoUtilizador("gestora", "segredo8", "Gestor"));
            Assert.Equal("Não pode apagar o administrador", s.Cliente(s.Atk("gestora", "segredo8")).Enviar("DELETE", "api/utilizador/5").Texto());
        }

        [Fact]
        public void QuemVeQuemERegrasDeCriacao()
        {
            var admin = s.Admin();
            admin.Enviar("POST", "api/utilizador", NovoUtilizador("rui", "segredo2", "Gestor"));
            var rui = s.Cliente(s.Atk("rui", "segredo2"));
            var lista = rui.Get("api/utilizador").Json();
            // A Gestor sees only his own account, while the admin listing holds at least two
            // accounts, more when other tests have added users to the shared database.
            Assert.Equal("rui", (string)lista.Single()["login"]);
            Assert.True(admin.Get("api/utilizador").Json().Count() >= 2);

            var r = admin.Enviar("POST", "api/utilizador", NovoUtilizador("rui", "segredo2", "Gestor"));
            Assert.Equal("Já existe um Login com o mesmo Nome", r.Texto());
            r = admin.Enviar("POST", "api/utilizador", new { Login = "x1", Password = "abcdef", CPassword = "abcdeg" });
            Assert.Equal("As passwords não coincidem", r.Texto());
            // Matching two-character passwords are still refused with 400.
            r = admin.Enviar("POST", "api/utilizador", new { Login = "x1", Password = "x1", CPassword = "x1" });
            Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);

            // A profile with the default rights has none on "Menu Utilizadores".
            admin.Enviar("POST", "api/menuacessos", new { NomePerfil = "Consulta" });
            admin.Enviar("POST", "api/utilizador", NovoUtilizador("leitor", "segredo3", "Consulta"));
            // The new profile was created with only a name, so leitor has no right to create
            // users.
            r = s.Cliente(s.Atk("leitor", "segredo3")).Enviar("POST", "api/utilizador", NovoUtilizador("outro", "segredo4", "Consulta"));
            Assert.Equal("Não tem permissões", r.Texto());

            // Someone who saves another user with no profile gets no 401: that is only for oneself.
            int pkRui = Pk("rui");
            r = admin.Enviar("PUT", "api/utilizador/" + pkRui, new { PK_Utilizador = pkRui, Login = "rui", Password = "segredo5", CPassword = "segredo5", Perfis = new object[0] });
            Assert.Equal(HttpStatusCode.OK, r.StatusCode);
            // rui's token, obtained before his profiles were removed, still gets through to the
            // save, which answers 401 with the text below.
            r = rui.Enviar("PUT", "api/utilizador/" + pkRui, new { PK_Utilizador = pkRui, Login = "rui", Password = "segredo6", CPassword = "segredo6", Perfis = new object[0] });
            Assert.Equal(HttpStatusCode.Unauthorized, r.StatusCode);
            Assert.Equal("rui agora é um utilizador sem perfis.", r.Texto());
        }
    }
}
