using InovarMais.Core;
using InovarMais.Core.Shared;
using System.Collections.Generic;
using System.Linq;
using System.Web.Security;

namespace Dradetix.Models
{
    /// <summary>
    /// A local account as the users screen shows and saves it, with its DRADETIX profiles.
    /// </summary>
    public class CUtilizador
    {
        public const int TAMANHO_MINIMO_PASSWORD = 6;

        public int PK_Utilizador { get; set; }
        public string Nome { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string CPassword { get; set; }
        public string Email { get; set; }
        public string NomesPerfisAssociados { get; set; } = "";
        public List<CPerfisUtilizador> Perfis { get; set; } = new List<CPerfisUtilizador>();

        public CUtilizador()
        {
        }

        public CUtilizador(Dictionary<int, string> nomes, MembershipUser u)
        {
            PK_Utilizador = (int)u.ProviderUserKey;
            Login = u.UserName;
            Email = u.Email;
            string nome;
            Nome = nomes.TryGetValue(PK_Utilizador, out nome) ? nome : "";
        }

        /// <summary>
        /// "" when a new user can be created, else the reason it cannot.
        /// </summary>
        public string RespostaErro()
        {
            if (string.IsNullOrWhiteSpace(Login))
                return "Indique o Login";
            if (string.IsNullOrEmpty(Password))
                return "Indique a Password";
            return ErroPassword();
        }

        /// <summary>
        /// "" when the changes can be saved, "401" when no profile is selected, else the reason
        /// they cannot.
        /// </summary>
        public string RespostaErroActualizar()
        {
            string erro = ErroPassword();
            if (erro != "")
                return erro;
            if (Perfis == null || !Perfis.Any(p => p.Pertence))
                return "401";
            return "";
        }

        private string ErroPassword()
        {
            if (Password != CPassword)
                return "As passwords não coincidem";
            if ((Password ?? "").Length < TAMANHO_MINIMO_PASSWORD)
                return "A password tem de ter pelo menos " + TAMANHO_MINIMO_PASSWORD + " caracteres";
            return "";
        }

        /// <summary>
        /// Links the user to the DRADETIX profiles marked Pertence and unlinks it from the others.
        /// </summary>
        public void ActualizaPerfis()
        {
            var perfis = (Perfis ?? new List<CPerfisUtilizador>()).Where(p => p.Pertence).Select(p => p.FK_PerfilDaAplicacao).Distinct().ToList();
            SQL.X(BdItem.AccessControl,
                "DELETE FROM UtilizadoresNoPerfil WHERE FK_Utilizador = @Pk AND FK_PerfilDaAplicacao IN " +
                "(SELECT PK_PerfilDaAplicacao FROM AplicacoesPerfis WHERE Aplicacao = 'DRADETIX')",
                SQL.Parameter("Pk", PK_Utilizador));
            foreach (int perfil in perfis)
                SQL.X(BdItem.AccessControl,
                    "INSERT INTO UtilizadoresNoPerfil (FK_Utilizador, FK_PerfilDaAplicacao) " +
                    "SELECT @Pk, PK_PerfilDaAplicacao FROM AplicacoesPerfis WHERE PK_PerfilDaAplicacao = @Perfil AND Aplicacao = 'DRADETIX'",
                    SQL.Parameter("Pk", PK_Utilizador), SQL.Parameter("Perfil", perfil));
        }
    }
}
