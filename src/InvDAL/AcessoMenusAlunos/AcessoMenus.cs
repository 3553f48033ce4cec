using InovarMais.Core;
using InovarMais.Core.Shared;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace InvDAL.AcessoMenusAlunos
{
    /// <summary>
    /// Profiles of an application in the users database, and the menus their rights refer to.
    /// </summary>
    public partial class AcessoMenus
    {
        /// <summary>Key of the stored menu configuration of DRADETIX.</summary>
        public const string CHAVE_CONFIGURACAO = "ConfigMenuDRADETIX";

        /// <summary>The menus every profile has rights on.</summary>
        public static readonly Dictionary<int, string> Menus = new Dictionary<int, string>
        {
            { 1, "Menu Cadastro" },
            { 2, "Menu de Dados Gerais" },
            { 3, "Menu Cadastro - Geral" },
            { 4, "Menu Valorização" },
            { 5, "Menu Utilizadores" },
            { 6, "Menu Tabelas" },
            { 7, "Menu Configurações" },
            { 8, "Acesso Menus" },
            { 9, "Menu Mapas" },
            { 10, "Menu gestão" },
            { 11, "Menu manutenção" },
        };

        /// <summary>
        /// One entry per menu for the profile: full rights with todos, or on the menus named in
        /// menusComAcesso; no rights on the others.
        /// </summary>
        public static List<configuracaodeAcesso> AcessosPerfil(string nomePerfil, IEnumerable<string> menusComAcesso, bool todos)
        {
            var lista = new List<configuracaodeAcesso>();
            foreach (var menu in Menus)
            {
                bool acesso = todos || (menusComAcesso != null && menusComAcesso.Contains(menu.Value, StringComparer.CurrentCultureIgnoreCase));
                // Create, edit and delete rights are set together from the one flag, and SemAcesso
                // is left false.
                lista.Add(new configuracaodeAcesso { NomePerfil = nomePerfil, IdMenu = menu.Key, NomeMenu = menu.Value, PCriar = acesso, PEditar = acesso, PApagar = acesso });
            }
            return lista;
        }

        public Dictionary<int, string> ConstroiDCPerfis(string aplicacao)
        {
            DataTable dt = SQL.Q(BdItem.AccessControl,
                "SELECT PK_PerfilDaAplicacao, NomePerfil FROM AplicacoesPerfis WHERE Aplicacao = @Aplicacao ORDER BY PK_PerfilDaAplicacao",
                SQL.Parameter("Aplicacao", aplicacao));
            // Maps profile key to name; no profiles gives an empty dictionary, and a NULL
            // NomePerfil would fail the string cast.
            return dt.Rows.Cast<DataRow>().ToDictionary(r => Convert.ToInt32(r[0]), r => (string)r[1]);
        }

        /// <summary>
        /// True when another profile of the application (not idExcluir) has the name.
        /// </summary>
        public bool ExistePerfil(string aplicacao, string nomePerfil, int idExcluir)
        {
            // When renaming, pass the profile's own key so its current name does not count as a
            // clash; when creating, pass a key no profile has.
            return SQL.Q(BdItem.AccessControl,
                "SELECT 1 FROM AplicacoesPerfis WHERE Aplicacao = @Aplicacao AND lower(NomePerfil) = lower(@Nome) AND PK_PerfilDaAplicacao <> @Id",
                SQL.Parameter("Aplicacao", aplicacao), SQL.Parameter("Nome", nomePerfil), SQL.Parameter("Id", idExcluir)).Rows.Count > 0;
        }

        public bool NovoPerfil(string aplicacao, string nomePerfil)
        {
            // True only when exactly one row was inserted.
            return SQL.X(BdItem.AccessControl,
                "INSERT INTO AplicacoesPerfis (Aplicacao, NomePerfil) VALUES (@Aplicacao, @Nome)",
                SQL.Parameter("Aplicacao", aplicacao), SQL.Parameter("Nome", nomePerfil)) == 1;
        }
    
        public string DevolveNomePerfil(int id)
        {
            DataTable dt = SQL.Q(BdItem.AccessControl, "SELECT NomePerfil FROM AplicacoesPerfis WHERE PK_PerfilDaAplicacao = @Id",
                SQL.Parameter("Id", id));
            // Returns an empty string when no profile has the key.
            return dt.Rows.Count == 0 ? "" : (string)dt.Rows[0][0];
        }

        public bool TemUtilizadoresAssociados(string nomePerfil)
        {
            // The application is fixed as DRADETIX here, and the name match ignores case, so any
            // casing of nomePerfil gives the same answer.
            return SQL.Q(BdItem.AccessControl,
                "SELECT 1 FROM UtilizadoresNoPerfil up INNER JOIN AplicacoesPerfis p ON p.PK_PerfilDaAplicacao = up.FK_PerfilDaAplicacao " +
                "WHERE p.Aplicacao = 'DRADETIX' AND lower(p.NomePerfil) = lower(@Nome)",
                SQL.Parameter("Nome", nomePerfil)).Rows.Count > 0;
        }

        public bool RemoverPerfil(string aplicacao, int id)
        {
            // User links are deleted first so none is left pointing at the profile deleted next;
            // the result is true only when that one profile row is removed.
            SQL.X(BdItem.AccessControl, "DELETE FROM UtilizadoresNoPerfil WHERE FK_PerfilDaAplicacao = @Id", SQL.Parameter("Id", id));
            return SQL.X(BdItem.AccessControl, "DELETE FROM AplicacoesPerfis WHERE Aplicacao = @Aplicacao AND PK_PerfilDaAplicacao = @Id",
                SQL.Parameter("Aplicacao", aplicacao), SQL.Parameter("Id", id)) == 1;
        }

        public bool ActualizarPerfil(string aplicacao, int id, string nomePerfil)
        {
            // True only when one row of the application changed; a missing key or another
            // application's key gives false.
            return SQL.X(BdItem.AccessControl, "UPDATE AplicacoesPerfis SET NomePerfil = @Nome WHERE Aplicacao = @Aplicacao AND PK_PerfilDaAplicacao = @Id",
                SQL.Parameter("Nome", nomePerfil), SQL.Parameter("Aplicacao", aplicacao), SQL.Parameter("Id", id)) == 1;
        }
    }
}
