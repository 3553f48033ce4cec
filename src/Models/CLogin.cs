using Dradetix.Services;
using InovarMais.Core;
using InovarMais.Core.Shared;
using InvDAL;
using InvDAL.AcessoMenusAlunos;
using Nancy;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Dradetix.Models
{
    /// <summary>
    /// The sign-in reply, and the signed-in user of a request with the profiles and menu rights
    /// that the permission checks read.
    /// </summary>
    public class CLogin
    {
        public enum PERMISSOES { PCriar, PEditar, PApagar }

        public bool Autenticado { get; set; }
        public bool UtilizadorInovar { get; set; }
        public string TipoUt { get; set; }
        public List<CTipoPerfil> Perfis { get; set; }
        public string Msg { get; set; }
        public string Username { get; set; }
        public int PK_Utilizador { get; set; }
        public string Atk { get; set; }
        public string UltimaEntradaStr { get; set; }
        public string UsernameAlt { get; set; }

        public CLogin()
        {
        }

        public CLogin(int pkUtilizador, string username, bool autenticado, string msg)
        {
            PK_Utilizador = pkUtilizador;
            Username = username;
            Autenticado = autenticado;
            Msg = msg;
        }

        /// <summary>
        /// The user of the request: from the Atk token, or for Basic credentials from the local
        /// account. Null when the request has neither.
        /// </summary>
        public CLogin Valido(NancyContext ctx)
        {
            var atk = ctx.Request.Headers["Atk"].FirstOrDefault();
            if (!string.IsNullOrEmpty(atk))
            {
                DadosToken t = Utils.VerificaAuthToken(atk);
                if (t == null)
                    return null;
                return new CLogin(t.PK_Utilizador, t.Utilizador, true, "") { UtilizadorInovar = t.UtilizadorInovar, TipoUt = t.TipoUt };
            }
            if (ctx.CurrentUser == null || string.IsNullOrEmpty(ctx.CurrentUser.UserName))
                return null;
            var u = InovarMembership.GetUser(ctx.CurrentUser.UserName);
            if (u == null)
                return null;
            return new CLogin((int)u.ProviderUserKey, u.UserName, true, "") { TipoUt = "" };
        }

        /// <summary>
        /// Platform users have no local account; they get the Supervisor profile.
        /// </summary>
        public List<CTipoPerfil> GetPerfisAcessosUTInovar()
        {
            return PerfisComAcessos(new AcessoMenus().ConstroiDCPerfis("DRADETIX")
                .Where(p => p.Value.Equals(NomesPerfis.SUPERVISOR, StringComparison.CurrentCultureIgnoreCase)));
        }

        /// <summary>
        /// The profiles of the given user (not of this instance) with their menu rights.
        /// </summary>
        public List<CTipoPerfil> GetPerfisAcessos(CLogin utilizador)
        {
            if (utilizador == null)
                return new List<CTipoPerfil>();
            if (utilizador.UtilizadorInovar)
                return GetPerfisAcessosUTInovar();
            DataTable dt = SQL.Q(BdItem.AccessControl,
                "SELECT p.PK_PerfilDaAplicacao, p.NomePerfil FROM UtilizadoresNoPerfil up " +
                "INNER JOIN AplicacoesPerfis p ON p.PK_PerfilDaAplicacao = up.FK_PerfilDaAplicacao " +
                "WHERE up.FK_Utilizador = @Pk AND p.Aplicacao = 'DRADETIX'",
                SQL.Parameter("Pk", utilizador.PK_Utilizador));
            return PerfisComAcessos(dt.Rows.Cast<DataRow>().Select(r => new KeyValuePair<int, string>(Convert.ToInt32(r[0]), (string)r[1])));
        }

        /// <summary>
        /// Supervisor first, then Gestor, Responsável and Administrativo, then the others by name.
        /// </summary>
        public static List<CTipoPerfil> GetListaPerisOrdem(List<CTipoPerfil> perfis)
        {
            var ordem = new List<string> { NomesPerfis.SUPERVISOR.ToUpper(), NomesPerfis.GESTOR.ToUpper(), NomesPerfis.RESPONSAVEL.ToUpper(), NomesPerfis.ADMINISTRATIVO.ToUpper() };
            return perfis.OrderBy(p => { int i = ordem.IndexOf((p.NomePerfil ?? "").ToUpper()); return i < 0 ? ordem.Count : i; })
                .ThenBy(p => p.NomePerfil).ToList();
        }

        /// <summary>
        /// True when one of the request user's profiles has the permission (PCriar, PEditar or
        /// PApagar) on the menu.
        /// </summary>
        public bool TemAcessoMenu(NancyContext ctx, string menu, string permissao)
        {
            var prop = typeof(CConfiguracaoAcesso).GetProperty(permissao);
            var perfis = GetPerfisAcessos(Valido(ctx));
            return perfis.SelectMany(p => p.Acessos).Any(a => !a.SemAcesso
                && string.Equals(a.NomeMenu, menu, StringComparison.CurrentCultureIgnoreCase)
                && prop != null && (bool)prop.GetValue(a));
        }

        private static List<CTipoPerfil> PerfisComAcessos(IEnumerable<KeyValuePair<int, string>> perfis)
        {
            var acessos = ModelPersistence.DeSerializeModel<List<configuracaodeAcesso>>(AcessoMenus.CHAVE_CONFIGURACAO) ?? new List<configuracaodeAcesso>();
            var lista = new List<CTipoPerfil>();
            foreach (var p in perfis)
            {
                var perfil = new CTipoPerfil(p.Key, p.Value);
                perfil.Acessos.AddRange(acessos.Where(a => string.Equals(a.NomePerfil, p.Value, StringComparison.CurrentCultureIgnoreCase))
                    .Select(a => new CConfiguracaoAcesso(a)));
                lista.Add(perfil);
            }
            return lista;
        }
    }
}
