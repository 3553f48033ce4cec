/*
 * Builds the plain-text error and success replies, records sign-ins, and manages sign-in tokens.
 * The key from GravaRegistoEntradaUtilizador is what CriaAuthToken stores and what
 * GetUltimoAcessoUtilizador excludes. Tokens live in I_TokensAutenticacao with a sliding expiry of
 * ValidadeToken, counted from UltimoUso. VerificaAuthToken and RemoveAuthTokenAntigas use the same
 * boundary. Menu rights per profile are one serialized list, read whole, changed and saved back.
 */
using InovarMais.Core;
using InovarMais.Core.Shared;
using InvDAL;
using InvDAL.AcessoMenusAlunos;
using Nancy;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;

namespace Dradetix.Services
{
    public static partial class Utils
    {
        /// <summary>A sign-in token unused for this long is no longer accepted.</summary>
        public static readonly TimeSpan ValidadeToken = TimeSpan.FromHours(12);

        /// <summary>
        /// The error reply for an exception: the status and message of the first
        /// DradetixAppException in the chain (400 when it has no status), else 500 with the
        /// exception's own message.
        /// </summary>
        public static Response EnviarMensagemErro(Exception ex)
        {
            Exception e = ex;
            // The search follows the first inner exception of an AggregateException and
            // InnerException otherwise. For example, an AggregateException holding a
            // DradetixAppException resolves to that DradetixAppException.
            while (e != null && !(e is DradetixAppException))
                e = e is AggregateException && ((AggregateException)e).InnerExceptions.Count > 0 ? ((AggregateException)e).InnerExceptions[0] : e.InnerException;
            var app = e as DradetixAppException;
            // With no DradetixAppException in the chain, the reply is 500 and is built from the
            // outermost exception, not the last one visited.
            if (app == null)
                return EnviarMensagemErro(ex.Message, ex, HttpStatusCode.InternalServerError);
            // A zero status counts as unset and becomes 400. The DradetixAppException's own inner
            // message, if any, is appended.
            return EnviarMensagemErro(app.Message, app.InnerException, app.HttpStatus == 0 ? HttpStatusCode.BadRequest : app.HttpStatus);
        }

        public static Response EnviarMensagemErro(string mensagem, Exception inner = null, HttpStatusCode status = HttpStatusCode.BadRequest)
        {
            // A message "Falha" with an inner message "x" becomes "Falha: x".
            return Mensagem(inner == null ? mensagem : mensagem + ": " + inner.Message, status);
        }

        public static Response EnviarMensagemSucesso(string mensagem, HttpStatusCode status = HttpStatusCode.OK)
        {
            return Mensagem(mensagem, status);
        }

        private static Response Mensagem(string mensagem, HttpStatusCode status)
        {
            // Nancy's implicit conversion from string puts the text in the body. The status and
            // content type are then set over its defaults.
            Response r = mensagem;
            r.StatusCode = status;
            r.ContentType = "text/plain; charset=utf-8";
            return r;
        }

        public static string GetOSInfo()
        {
            return Environment.OSVersion + (Environment.Is64BitOperatingSystem ? " 64 bits" : " 32 bits");
        }

        /// <summary>
        /// Records a sign-in and returns its session key.
        /// </summary>
        public static int GravaRegistoEntradaUtilizador(int pkUtilizador, string loginInovar, string ip)
        {
            // RETURNING gives the generated session key in the same statement. A null login or IP
            // is stored as "".
            DataTable dt = SQL.Q(BdItem.InventarioBd,
                "INSERT INTO I_RegistoEntradas (Fk_Utilizador, LoginInovar, IP, DataEntrada) VALUES (@Pk, @Login, @IP, @Data) RETURNING Pk_Sessao",
                SQL.Parameter("Pk", pkUtilizador), SQL.Parameter("Login", loginInovar ?? ""), SQL.Parameter("IP", ip ?? ""), SQL.Parameter("Data", DateTime.Now));
            return Convert.ToInt32(dt.Rows[0][0]);
        }

        /// <summary>
        /// Date and time of the user's sign-in before the current session, or "" when there is none.
        /// </summary>
        public static string GetUltimoAcessoUtilizador(int pkUtilizador, int pkSessaoAtual)
        {
            // MAX over no rows still yields one row holding NULL, hence the DBNull check.
            // Excluding the current session makes a first sign-in return "".
            DataTable dt = SQL.Q(BdItem.InventarioBd,
                "SELECT MAX(DataEntrada) FROM I_RegistoEntradas WHERE Fk_Utilizador = @Pk AND Pk_Sessao <> @Sessao",
                SQL.Parameter("Pk", pkUtilizador), SQL.Parameter("Sessao", pkSessaoAtual));
            if (dt.Rows.Count == 0 || dt.Rows[0][0] == DBNull.Value)
                return "";
            return ((DateTime)dt.Rows[0][0]).ToString("dd/MM/yyyy HH:mm");
        }

        public static string CriaAuthToken(string username, string tipoUt, int pkUtilizador, bool utilizadorInovar, string loginInovar, int pkSessao)
        {
            // 32 bytes from a cryptographic generator make 64 lowercase hex characters after the
            // formatting below.
            byte[] bytes = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            string token = string.Concat(bytes.Select(b => b.ToString("x2")));
            // UltimoUso starts at creation, so an unused token expires ValidadeToken after it was
            // issued.
            SQL.X(BdItem.InventarioBd,
                "INSERT INTO I_TokensAutenticacao (Token, Utilizador, TipoUt, Pk_Utilizador, UtilizadorInovar, LoginInovar, Pk_Sessao, UltimoUso) " +
                "VALUES (@Token, @Utilizador, @TipoUt, @Pk, @Inovar, @Login, @Sessao, @Agora)",
                SQL.Parameter("Token", token), SQL.Parameter("Utilizador", username), SQL.Parameter("TipoUt", tipoUt ?? ""),
                SQL.Parameter("Pk", pkUtilizador), SQL.Parameter("Inovar", utilizadorInovar), SQL.Parameter("Login", loginInovar ?? ""),
                SQL.Parameter("Sessao", pkSessao), SQL.Parameter("Agora", DateTime.Now));
            return token;
        }

        /// <summary>
        /// The data of a token in use, or null for an empty, unknown, removed or expired one.
        /// Each use keeps the token alive for another ValidadeToken.
        /// </summary>
        public static DadosToken VerificaAuthToken(string token)
        {
            // Blank text never reaches the database.
            if (string.IsNullOrWhiteSpace(token))
                return null;
            // The check and the refresh are one statement. Only a token used within the last
            // ValidadeToken matches, and that use moves UltimoUso to now. For example, last use at
            // 10:00 and a check at 21:00 gives a limit of 09:00, so the token passes and UltimoUso
            // becomes 21:00. An expired row that is not yet deleted still never matches.
            DataTable dt = SQL.Q(BdItem.InventarioBd,
                "UPDATE I_TokensAutenticacao SET UltimoUso = @Agora WHERE Token = @Token AND UltimoUso > @Limite " +
                "RETURNING Utilizador, TipoUt, Pk_Utilizador, UtilizadorInovar, LoginInovar, Pk_Sessao",
                SQL.Parameter("Agora", DateTime.Now), SQL.Parameter("Token", token), SQL.Parameter("Limite", DateTime.Now - ValidadeToken));
            if (dt.Rows.Count == 0)
                return null;
            DataRow r = dt.Rows[0];
            // UtilizadorInovar is read as a number equal to 1. TipoUt and LoginInovar fall back to
            // "" when NULL.
            return new DadosToken
            {
                Utilizador = (string)r["Utilizador"],
                TipoUt = r["TipoUt"] as string ?? "",
                PK_Utilizador = Convert.ToInt32(r["Pk_Utilizador"]),
                UtilizadorInovar = Convert.ToInt32(r["UtilizadorInovar"]) == 1,
                LoginInovar = r["LoginInovar"] as string ?? "",
                PK_Sessao = Convert.ToInt32(r["Pk_Sessao"])
            };
        }

        public static void RemoveAuthToken(string token)
        {
            // After this, VerificaAuthToken returns null for that token.
            SQL.X(BdItem.InventarioBd, "DELETE FROM I_TokensAutenticacao WHERE Token = @Token", SQL.Parameter("Token", token));
        }

        public static void RemoveAuthTokenAntigas()
        {
            // This uses "<=" against the same limit that VerificaAuthToken tests with ">", so
            // every row is either still accepted or deleted here.
            SQL.X(BdItem.InventarioBd, "DELETE FROM I_TokensAutenticacao WHERE UltimoUso <= @Limite",
                SQL.Parameter("Limite", DateTime.Now - ValidadeToken));
        }

        /// <summary>
        /// Creates the DRADETIX profile when missing, with full rights on the named menus and none
        /// on the others.
        /// </summary>
        public static void CriaPerfil(string nomePerfil, List<string> menus)
        {
            var acessos = new AcessoMenus();
            // The profile in access control is created only when missing. The menu configuration
            // below is handled separately.
            if (!acessos.ExistePerfil("DRADETIX", nomePerfil, 0))
                acessos.NovoPerfil("DRADETIX", nomePerfil);
            var config = LerConfiguracaoMenus();
            // If the configuration holds any entry for this profile, on any menu, nothing is
            // added, and the given menus are ignored.
            if (config.Any(a => MesmoNome(a.NomePerfil, nomePerfil)))
                return;
            config.AddRange(AcessoMenus.AcessosPerfil(nomePerfil, menus, false));
            // The whole list is saved back, replacing what was stored.
            ModelPersistence.SerializeModel(config, AcessoMenus.CHAVE_CONFIGURACAO);
        }

        /// <summary>
        /// Gives each named profile full rights on the menu.
        /// </summary>
        public static void AdicionaMenuPerfis(int idMenu, string nomeMenu, List<string> perfis)
        {
            // All three rights are granted, and the profile is not marked as having no access.
            AtualizaAcessosMenuPerfil(idMenu, nomeMenu, perfis, true, true, true, false);
        }

        /// <summary>
        /// Sets the rights of each named profile on the menu with that id (and its name).
        /// </summary>
        public static void AtualizaAcessosMenuPerfil(int idMenu, string nomeMenu, List<string> perfis, bool pCriar, bool pEditar, bool pApagar, bool semAcesso)
        {
            var config = LerConfiguracaoMenus();
            foreach (var perfil in perfis)
            {
                // An entry matches on the menu id and a case-insensitive profile name. A profile
                // with no entry for this menu gets a new one.
                var acesso = config.FirstOrDefault(a => a.IdMenu == idMenu && MesmoNome(a.NomePerfil, perfil));
                if (acesso == null)
                    config.Add(acesso = new configuracaodeAcesso { NomePerfil = perfil, IdMenu = idMenu });
                // The menu name is overwritten on existing entries too, so it follows the name
                // given here.
                acesso.NomeMenu = nomeMenu;
                acesso.PCriar = pCriar;
                acesso.PEditar = pEditar;
                acesso.PApagar = pApagar;
                acesso.SemAcesso = semAcesso;
            }
            // The list is saved once, after every profile is updated.
            ModelPersistence.SerializeModel(config, AcessoMenus.CHAVE_CONFIGURACAO);
        }

        private static List<configuracaodeAcesso> LerConfiguracaoMenus()
        {
            // When nothing is stored yet, an empty list is returned so callers can add to it and
            // save.
            return ModelPersistence.DeSerializeModel<List<configuracaodeAcesso>>(AcessoMenus.CHAVE_CONFIGURACAO) ?? new List<configuracaodeAcesso>();
        }

        private static bool MesmoNome(string a, string b)
        {
            // The comparison ignores case under the current culture, so "Admin" and "ADMIN" count
            // as one profile.
            return string.Equals(a, b, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
