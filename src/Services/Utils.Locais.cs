using Dradetix.Models;
using InovarMais.Core;
using InovarMais.Core.Extensions.Collections;
using InovarMais.Core.Shared;
using InvDAL;

namespace Dradetix.Services
{
    public static partial class Utils
    {
        /// <summary>
        /// True when the text is not empty and every character is a digit (null gives false).
        /// </summary>
        public static bool IsDigit(string valor)
        {
            return valor.IsDigit();
        }

        /// <summary>
        /// True when the text reads as a bool ("true"/"false", case ignored).
        /// </summary>
        public static bool IsBoolean(string valor)
        {
            bool b;
            return bool.TryParse(valor, out b);
        }

        /// <summary>
        /// Puts the local account in the DRADETIX profile of that name, unless it is there already
        /// (an unknown account or profile changes nothing).
        /// </summary>
        public static void AssociaPerfilAoUtilizador(int idUtilizador, string perfil)
        {
            SQL.X(BdItem.AccessControl,
                "INSERT INTO UtilizadoresNoPerfil (FK_Utilizador, FK_PerfilDaAplicacao) " +
                "SELECT u.PK_Utilizador, p.PK_PerfilDaAplicacao FROM Utilizadores u, AplicacoesPerfis p " +
                "WHERE u.PK_Utilizador = @Pk AND p.Aplicacao = 'DRADETIX' AND lower(p.NomePerfil) = lower(@Perfil) " +
                "AND NOT EXISTS (SELECT 1 FROM UtilizadoresNoPerfil up WHERE up.FK_Utilizador = u.PK_Utilizador AND up.FK_PerfilDaAplicacao = p.PK_PerfilDaAplicacao)",
                SQL.Parameter("Pk", idUtilizador), SQL.Parameter("Perfil", perfil));
        }

        /// <summary>
        /// Creates the local account (login, password, e-mail and name) and sets its PK_Utilizador.
        /// </summary>
        public static void CriaNovoUtilizador(ref CUtilizador utilizador)
        {
            utilizador.PK_Utilizador = (int)InovarMembership.CreateUser(utilizador.Login, utilizador.Password, SQLEscapeString(utilizador.Email)).ProviderUserKey;
            InovarMembership.InserirNome(utilizador.PK_Utilizador, utilizador.Nome);
        }
    }
}
