using Dradetix.Services;
using InovarMais.Core;
using InovarMais.Core.Shared;
using System;
using System.Net;
using Xunit;

namespace Dradetix.Tests
{
    [Collection("Servidor")]
    public class LoginTests
    {
        private readonly ServidorTeste s;

        public LoginTests(ServidorTeste s)
        {
            this.s = s;
        }

        [Fact]
        public void EntrarComCredenciaisLocais()
        {
            // With no token but the right user and password, sign-in returns the user's key,
            // profiles and a new token.
            var j = s.Cliente(null, "admin", ServidorTeste.PasswordAdmin).Get("api/login").Json();
            Assert.True((bool)j["autenticado"]);
            Assert.Equal(5, (int)j["pK_Utilizador"]);
            Assert.Equal("Supervisor", (string)j["perfis"][0]["nomePerfil"]);
            Assert.False(string.IsNullOrEmpty((string)j["atk"]));
            // The second sign-in reports the first one.
            Assert.StartsWith(" Último acesso ", (string)s.Cliente(null, "admin", ServidorTeste.PasswordAdmin).Get("api/login").Json()["ultimaEntradaStr"]);
        }

        [Fact]
        public void PasswordErradaOuUtilizadorSemPerfis()
        {
            // A wrong password still answers 200. The failure is only in autenticado and msg.
            var r = s.Cliente(null, "admin", "errada").Get("api/login");
            Assert.Equal(HttpStatusCode.OK, r.StatusCode);
            var j = r.Json();
            Assert.False((bool)j["autenticado"]);
            Assert.Equal("Username ou Password Incorrecto", (string)j["msg"]);

            // The password is right but the user has no access profile, and that alone refuses
            // sign-in.
            Apoio.CriaUtilizador("semperfis", "semperfis1", "Inexistente");
            j = s.Cliente(null, "semperfis", "semperfis1").Get("api/login").Json();
            Assert.False((bool)j["autenticado"]);
            Assert.Equal("Utilizador Sem Perfis de Acesso", (string)j["msg"]);
        }

        [Fact]
        public void SemCredenciaisDa403()
        {
            // With no credentials at all the answer is 403, unlike the 200 for wrong ones.
            var r = s.Cliente().Get("api/login");
            Assert.Equal(HttpStatusCode.Forbidden, r.StatusCode);
            Assert.Equal("Dados de autenticação em falta", r.Texto());
        }

        [Fact]
        public void Ldap()
        {
            Assert.False((bool)s.Cliente().Get("api/login/ldap").Json());
        }

        [Fact]
        public void RotaSeguraPedeTokenOuCredenciais()
        {
            string atk = s.Atk();
            // No token, a wrong password or an unknown token all give 401. A valid token or the
            // right credentials both give the user name.
            Assert.Equal(HttpStatusCode.Unauthorized, s.Cliente().Get("api/teste/seguro").StatusCode);
            Assert.Equal("admin", s.Cliente(atk).Get("api/teste/seguro").Texto());
            Assert.Equal("admin", s.Cliente(null, "admin", ServidorTeste.PasswordAdmin).Get("api/teste/seguro").Texto());
            Assert.Equal(HttpStatusCode.Unauthorized, s.Cliente(null, "admin", "errada").Get("api/teste/seguro").StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, s.Cliente("desconhecido").Get("api/teste/seguro").StatusCode);
        }

        [Fact]
        public void SairRemoveOToken()
        {
            string atk = s.Atk();
            // Logout answers true only when it removed a token, so a second logout, or one with no
            // token, answers false.
            Assert.True((bool)s.Cliente(atk).Get("api/logout").Json());
            Assert.Equal(HttpStatusCode.Unauthorized, s.Cliente(atk).Get("api/teste/seguro").StatusCode);
            Assert.False((bool)s.Cliente(atk).Get("api/logout").Json());
            Assert.False((bool)s.Cliente().Get("api/logout").Json());
        }

        [Fact]
        public void TokenParadoExpiraEEApagado()
        {
            string atk = s.Atk();
            // Last use is set one minute past the validity window, so the token counts as idle.
            SQL.X(BdItem.InventarioBd, "UPDATE I_TokensAutenticacao SET UltimoUso = @D WHERE Token = @T",
                SQL.Parameter("D", DateTime.Now - Utils.ValidadeToken - TimeSpan.FromMinutes(1)), SQL.Parameter("T", atk));
            Assert.Null(Utils.VerificaAuthToken(atk));
            Utils.RemoveAuthTokenAntigas();
            Assert.Equal(0, SQL.Q(BdItem.InventarioBd, "SELECT 1 FROM I_TokensAutenticacao WHERE Token = @T", SQL.Parameter("T", atk)).Rows.Count);
            // A new token still passes, so the cleanup only takes idle ones.
            Assert.NotNull(Utils.VerificaAuthToken(s.Atk()));
        }
    }
}
