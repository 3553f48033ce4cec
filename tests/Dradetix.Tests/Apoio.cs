using InovarMais.Core;
using InovarMais.Core.Shared;
using InvDAL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PdfSharpCore.Pdf.IO;
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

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

        /// <summary>A client signed in as the administrator.</summary>
        public static HttpClient Admin(this ServidorTeste s)
        {
            return s.Cliente(s.Atk());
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

        /// <summary>The name with a unique ending, so that a test finds only what it made.</summary>
        public static string Unico(string prefixo)
        {
            return prefixo + " " + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>Runs SQL on the inventory database with parameters given as name, value, ...; the first column of its first row as a number.</summary>
        public static int Inteiro(string sql, params object[] nomesValores)
        {
            var p = Enumerable.Range(0, nomesValores.Length / 2).Select(i => SQL.Parameter((string)nomesValores[2 * i], nomesValores[2 * i + 1])).ToArray();
            return Convert.ToInt32(SQL.Q(BdItem.InventarioBd, sql, p).Rows[0][0]);
        }

        /// <summary>The inventory number of the asset.</summary>
        public static int NumInv(int pk)
        {
            return Inteiro("SELECT NumInventario FROM I_Inventario WHERE Pk_Inventario = @P", "P", pk);
        }

        /// <summary>A classification of the catalogue with that useful life.</summary>
        public static int Classe(int vida)
        {
            return Inteiro("INSERT INTO I_ClassificacaoInventario (Classe, Tipo, Bem, Designacao, VidaUtil, TaxaAmortizacao) VALUES ('3', '1', '2', @D, @V, @T) RETURNING Pk_ClassificacaoInventario",
                "D", Unico("Classe"), "V", vida, "T", 100.0 / vida);
        }

        /// <summary>
        /// Runs the action with the year open and selected (value changes go only in the selected
        /// year), then leaves the years and the selection as they were, for the other tests.
        /// </summary>
        public static void NoAnoAtivo(int ano, Action accao)
        {
            object antes = SQL.Q(BdItem.InventarioBd, "SELECT Fk_Ano FROM I_Configuracao WHERE Pk_Configuracao = 1").Rows[0][0];
            bool existia = Inteiro("SELECT COUNT(*) FROM I_Ano WHERE Ano = @A", "A", ano) > 0;
            int pk = Inteiro("INSERT INTO I_Ano (Ano) VALUES (@A) ON CONFLICT (Ano) DO UPDATE SET Bloqueado = 0 RETURNING Pk_Ano", "A", ano);
            SQL.X(BdItem.InventarioBd, "UPDATE I_Configuracao SET Fk_Ano = @P WHERE Pk_Configuracao = 1", SQL.Parameter("P", pk));
            try
            {
                accao();
            }
            finally
            {
                SQL.X(BdItem.InventarioBd, "UPDATE I_Configuracao SET Fk_Ano = NULLIF(@P, 0) WHERE Pk_Configuracao = 1", SQL.Parameter("P", antes is DBNull ? 0 : Convert.ToInt32(antes)));
                if (!existia)
                    SQL.X(BdItem.InventarioBd, "DELETE FROM I_Ano WHERE Pk_Ano = @P", SQL.Parameter("P", pk));
            }
        }

        public static byte[] Bytes(HttpResponseMessage r)
        {
            return r.Content.ReadAsByteArrayAsync().Result;
        }

        /// <summary>The page count of a PDF.</summary>
        public static int Paginas(byte[] pdf)
        {
            Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
            using (var m = new MemoryStream(pdf))
                return PdfReader.Open(m, PdfDocumentOpenMode.Import).PageCount;
        }

        /// <summary>The text lines a PDF of the report renderer shows: each text run read through its font's ToUnicode map.</summary>
        public static string[] TextoPdf(byte[] pdf)
        {
            var linhas = new System.Collections.Generic.List<string>();
            using (var m = new MemoryStream(pdf))
                foreach (PdfSharpCore.Pdf.PdfPage pagina in PdfReader.Open(m, PdfDocumentOpenMode.ReadOnly).Pages)
                {
                    var letras = pagina.Resources.Elements.GetDictionary("/Font");
                    var mapas = letras.Elements.Keys.ToDictionary(k => k, k => Regex.Matches(Encoding.ASCII.GetString(
                        letras.Elements.GetDictionary(k).Elements.GetDictionary("/ToUnicode").Stream.UnfilteredValue), "<(\\w{4})><\\w{4}><(\\w{4})>")
                        .Cast<Match>().ToDictionary(x => x.Groups[1].Value, x => (char)Convert.ToInt32(x.Groups[2].Value, 16)));
                    string letra = null;
                    foreach (Match x in Regex.Matches(Encoding.ASCII.GetString(pagina.Contents.CreateSingleContent().Stream.UnfilteredValue), "(/F\\d+) [\\d.]+ Tf|<([0-9A-F\\s]+)> Tj"))
                    {
                        string hex = Regex.Replace(x.Groups[2].Value, "\\s", "");
                        if (x.Groups[1].Success)
                            letra = x.Groups[1].Value;
                        else
                            linhas.Add(string.Concat(Enumerable.Range(0, hex.Length / 4).Select(i => mapas[letra][hex.Substring(i * 4, 4)])));
                    }
                }
            return linhas.ToArray();
        }

        /// <summary>Runs with the appSetting UsarSemProgramaContabilidade ("true": no accounting program) set to the value, then restores it.</summary>
        public static void ComDefinicao(string valor, Action a)
        {
            string antes = ConfigurationManager.AppSettings["UsarSemProgramaContabilidade"];
            Define("UsarSemProgramaContabilidade", valor);
            try { a(); }
            finally { Define("UsarSemProgramaContabilidade", antes); }
        }

        private static void Define(string chave, string valor)
        {
            // Mono builds AppSettings afresh on every read from the Configuration it keeps; .NET
            // keeps one read-only collection.
            var sistema = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null);
            var configuracao = sistema?.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance);
            if (configuracao != null)
            {
                ((Configuration)configuracao.GetValue(sistema)).AppSettings.Settings[chave].Value = valor;
                return;
            }
            var settings = ConfigurationManager.AppSettings;
            var soLeitura = typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance);
            soLeitura.SetValue(settings, false);
            settings[chave] = valor;
            soLeitura.SetValue(settings, true);
        }
    }
}
