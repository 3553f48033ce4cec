using InovarMais.Core;
using InovarMais.Core.Shared;
using InvDAL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Net.Http;
using System.Text;

namespace Dradetix.Tests
{
    /// <summary>
    /// A secured route for the tests of authentication: it answers the signed-in user's name.
    /// </summary>
    public class ModuloSeguroTeste : SecureNancyModule
    {
        public ModuloSeguroTeste()
        {
            Get["api/teste/seguro"] = x => Context.CurrentUser.UserName;
        }
    }

    public static class Apoio
    {
        public static JToken Json(this HttpResponseMessage r)
        {
            return JToken.Parse(r.Content.ReadAsStringAsync().Result);
        }

        public static string Texto(this HttpResponseMessage r)
        {
            return r.Content.ReadAsStringAsync().Result;
        }

        public static HttpResponseMessage Get(this HttpClient c, string url)
        {
            return c.GetAsync(url).Result;
        }

        public static HttpResponseMessage Enviar(this HttpClient c, string metodo, string url, object corpo = null)
        {
            var m = new HttpRequestMessage(new HttpMethod(metodo), url);
            if (corpo != null)
                m.Content = new StringContent(JsonConvert.SerializeObject(corpo), Encoding.UTF8, "application/json");
            return c.SendAsync(m).Result;
        }

        /// <summary>Signs in with Basic credentials and returns the token.</summary>
        public static string Atk(this ServidorTeste s, string user = "admin", string password = ServidorTeste.PasswordAdmin)
        {
            return (string)s.Cliente(null, user, password).Get("api/login").Json()["atk"];
        }

        /// <summary>A local account with one DRADETIX profile, written straight to the users database.</summary>
        public static void CriaUtilizador(string login, string password, string perfil)
        {
            DataTable dt = SQL.Q(BdItem.AccessControl,
                "INSERT INTO Utilizadores (Login, PasswordHash, Email, Nome, CriadoEm, Ativo) VALUES (@L, @H, '', @L, now(), 1) RETURNING PK_Utilizador",
                SQL.Parameter("L", login), SQL.Parameter("H", InovarMembership.HashPassword(password)));
            SQL.X(BdItem.AccessControl,
                "INSERT INTO UtilizadoresNoPerfil (FK_Utilizador, FK_PerfilDaAplicacao) SELECT @U, PK_PerfilDaAplicacao FROM AplicacoesPerfis WHERE NomePerfil = @P",
                SQL.Parameter("U", Convert.ToInt32(dt.Rows[0][0])), SQL.Parameter("P", perfil));
        }
    }
}
