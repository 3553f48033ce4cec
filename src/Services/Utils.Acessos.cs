/*
 * Shared helpers for downloads, date text, URI queries and the sign-in log. GetListagemAcessos
 * joins I_RegistoEntradas rows with membership logins and names. The Excel export passes that list
 * through CriaFolhaExcel and writes the bytes to a temporary file. The path of a file download
 * reaches SendFile, which reads the bytes and hands them to the byte overload for the content
 * type.
 */
using Dradetix.Models;
using InovarMais.Core;
using InovarMais.Core.Shared;
using InvDAL;
using InvDAL.SubSonicHelper.ConnString;
using Nancy;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Dradetix.Services
{
    public static partial class Utils
    {
        /// <summary>
        /// The byte overload of SendFile turns PDF, Excel and Zip into their MIME types.
        /// OctetStream, like any other value, gets the generic binary type.
        /// </summary>
        public enum TipoFicheiro { PDF, Excel, OctetStream, Zip }

        /// <summary>Connection string of the users database.</summary>
        public static string CnnStrUt
        {
            // The connection string is built again on every read; nothing is cached here.
            get { return SubsonicProviderHelpers.BuildConnectionUtilizadores(); }
        }

        /// <summary>
        /// The file as a download under the given name.
        /// </summary>
        public static Response SendFile(string caminho, string nomeFicheiro, TipoFicheiro tipo)
        {
            // The whole file is read into memory first, and a missing file throws from
            // File.ReadAllBytes before any response exists.
            return SendFile(File.ReadAllBytes(caminho), nomeFicheiro, tipo);
        }

        public static bool CheckDataFormatYYYY_MM_dd(this string data)
        {
            DateTime d;
            // The text must match the format exactly, so "2024-05-01T10:00" fails because the
            // trailing time is not allowed.
            return DateTime.TryParseExact(data, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
        }

        public static DateTime getDataFromYYYY_MM_dd(this string data)
        {
            // This throws a FormatException where CheckDataFormatYYYY_MM_dd would return false, so
            // call that first when the text is unchecked.
            return DateTime.ParseExact(data, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public static string SQLEscapeString(string valor)
        {
            // Each single quote is doubled, so "O'Neil" becomes "O''Neil"; null passes through as
            // null.
            return valor == null ? null : valor.Replace("'", "''");
        }

        public static void ChangePassword(string userName, string password)
        {
            InovarMembership.ChangePassword(userName, password);
        }

        public static Uri AddOrUpdateParameters(Uri uri, Dictionary<string, string> parametros)
        {
            // System.Web's HttpUtility is not used: under Mono it replaces the program's
            // configuration with web.config's.
            var query = uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(p => !parametros.ContainsKey(Uri.UnescapeDataString(p.Split('=')[0]))).ToList();
            // Every parameter named in parametros is first dropped from the old query and then
            // appended at the end, so each name appears once. For example, "?a=1&b=2" with {b:"3"}
            // gives "a=1&b=3". A null value becomes an empty one.
            query.AddRange(parametros.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
            return new UriBuilder(uri) { Query = string.Join("&", query) }.Uri;
        }

        /// <summary>
        /// Sign-ins since the date, newest first. Sign-ins of platform users (no local account)
        /// are listed only for a platform caller.
        /// </summary>
        public static List<ControloAcessos> GetListagemAcessos(DateTime desde, bool chamadorInovar)
        {
            // Rows with Fk_Utilizador 0 pass only when @Inovar is 1. desde.Date drops the time, so
            // the whole starting day is included.
            DataTable dt = SQL.Q(BdItem.InventarioBd,
                "SELECT Pk_Sessao, Fk_Utilizador, LoginInovar, IP, DataEntrada FROM I_RegistoEntradas " +
                "WHERE DataEntrada >= @Desde AND (Fk_Utilizador <> 0 OR @Inovar = 1) ORDER BY DataEntrada DESC",
                SQL.Parameter("Desde", desde.Date), SQL.Parameter("Inovar", chamadorInovar));
            var nomes = InovarMembership.GetAllUserNames();
            // The provider key of each local account maps to its login, for lookup by
            // Fk_Utilizador.
            var logins = InovarMembership.GetAllUsers().Cast<System.Web.Security.MembershipUser>()
                .ToDictionary(u => (int)u.ProviderUserKey, u => u.UserName);
            var lista = new List<ControloAcessos>();
            foreach (DataRow r in dt.Rows)
            {
                // Key 0 marks a platform sign-in, whose login comes from the LoginInovar column. A
                // local key whose account is gone gets "" for both login and name.
                int pk = Convert.ToInt32(r["Fk_Utilizador"]);
                string login, nome;
                // The cast needs a non-null DataEntrada in every row.
                var data = (DateTime)r["DataEntrada"];
                lista.Add(new ControloAcessos
                {
                    PK_Sessao = Convert.ToInt32(r["Pk_Sessao"]),
                    PK_Utilizador = pk,
                    UtilizadorInovar = pk == 0,
                    Login = pk == 0 ? r["LoginInovar"] as string : (logins.TryGetValue(pk, out login) ? login : ""),
                    Nome = nomes.TryGetValue(pk, out nome) ? nome : "",
                    IP = r["IP"] as string,
                    DataEntrada = data,
                    DataEntradaStr = data.ToString("dd/MM/yyyy HH:mm")
                });
            }
            return lista;
        }

        /// <summary>
        /// Writes the access log since the date to an Excel file and returns its path.
        /// </summary>
        public static string GetListagemAcessosUtilizadoresExcel(DateTime desde, bool chamadorInovar)
        {
            // The title order must match the order of the values in each row built below.
            string[] titulos = { "Login", "Nome", "Utilizador Inovar", "IP", "Data" };
            // The yes/no flag and the already formatted date go in as text, because CriaFolhaExcel
            // only writes int and double values as numbers.
            byte[] xls = CriaFolhaExcel("Acessos", titulos, GetListagemAcessos(desde, chamadorInovar)
                .Select(a => new object[] { a.Login, a.Nome, a.UtilizadorInovar ? "Sim" : "Não", a.IP, a.DataEntradaStr }));
            // A GUID in the name keeps concurrent exports from overwriting each other. Nothing
            // here deletes the file afterwards.
            string caminho = Path.Combine(Path.GetTempPath(), "AcessosUtilizadores_" + Guid.NewGuid().ToString("N") + ".xls");
            File.WriteAllBytes(caminho, xls);
            return caminho;
        }
    }

    public class UtilService
    {
        /// <summary>Passwords and accounts can be edited here unless they come from LDAP.</summary>
        public bool CanEditCredentials()
        {
            return !InovarMembership.IsLDAP();
        }
    }
}
