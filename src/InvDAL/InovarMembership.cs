using InovarMais.Core;
using InovarMais.Core.Shared;
using InvDAL.Dto;
using System;
using System.Configuration;
using System.Data;
using System.Security.Cryptography;
using System.Web.Security;

namespace InvDAL
{
    /// <summary>
    /// Local accounts of the users database (BdItem.AccessControl). Passwords are kept as salted
    /// PBKDF2 hashes.
    /// </summary>
    public static class InovarMembership
    {
        /// <summary>The administrator the code names: login "admin", PK_Utilizador 5.</summary>
        public const int PK_ADMIN = 5;
        public const string LOGIN_ADMIN = "admin";
        private const int ITERACOES = 10000;

        public static DTOLoginUtilizador GetUser(string userName)
        {
            if (string.IsNullOrEmpty(userName))
                return null;
            return LerUtilizador(SQL.Q(BdItem.AccessControl,
                "SELECT PK_Utilizador, Login, Email, Nome, CriadoEm FROM Utilizadores WHERE lower(Login) = lower(@Login) AND Ativo = 1",
                SQL.Parameter("Login", userName)));
        }

        public static MembershipUser GetUser(int pkUtilizador)
        {
            return LerUtilizador(SQL.Q(BdItem.AccessControl,
                "SELECT PK_Utilizador, Login, Email, Nome, CriadoEm FROM Utilizadores WHERE PK_Utilizador = @Pk AND Ativo = 1",
                SQL.Parameter("Pk", pkUtilizador)));
        }

        public static bool ValidateUser(string userName, string password)
        {
            if (string.IsNullOrEmpty(userName) || password == null)
                return false;
            DataTable dt = SQL.Q(BdItem.AccessControl,
                "SELECT PasswordHash FROM Utilizadores WHERE lower(Login) = lower(@Login) AND Ativo = 1",
                SQL.Parameter("Login", userName));
            return dt.Rows.Count == 1 && VerificaPassword(password, dt.Rows[0][0] as string);
        }

        /// <summary>
        /// Sign-in against an LDAP directory is not part of this build: accounts are always local.
        /// </summary>
        public static bool IsLDAP()
        {
            return false;
        }

        /// <summary>
        /// A fresh users database gets the administrator (PK 5, "admin") with the Supervisor
        /// profile of DRADETIX. The first password is the appSetting
        /// "PasswordInicialAdministrador"; without it no administrator is created.
        /// </summary>
        public static void CriaAdministradorInicial()
        {
            string password = ConfigurationManager.AppSettings["PasswordInicialAdministrador"];
            if (string.IsNullOrEmpty(password) || GetUser(PK_ADMIN) != null)
                return;
            SQL.X(BdItem.AccessControl,
                "INSERT INTO Utilizadores (PK_Utilizador, Login, PasswordHash, Email, Nome, CriadoEm, Ativo) " +
                "VALUES (@Pk, @Login, @Hash, '', 'Administrador', now(), 1) ON CONFLICT DO NOTHING",
                SQL.Parameter("Pk", PK_ADMIN), SQL.Parameter("Login", LOGIN_ADMIN), SQL.Parameter("Hash", HashPassword(password)));
            SQL.X(BdItem.AccessControl,
                "SELECT setval(pg_get_serial_sequence('utilizadores', 'pk_utilizador'), (SELECT MAX(PK_Utilizador) FROM Utilizadores))",
                SQL.EmptyParam);
            var acessos = new AcessoMenusAlunos.AcessoMenus();
            if (!acessos.ExistePerfil("DRADETIX", "Supervisor", 0))
                acessos.NovoPerfil("DRADETIX", "Supervisor");
            SQL.X(BdItem.AccessControl,
                "INSERT INTO UtilizadoresNoPerfil (FK_Utilizador, FK_PerfilDaAplicacao) " +
                "SELECT @Pk, PK_PerfilDaAplicacao FROM AplicacoesPerfis WHERE Aplicacao = 'DRADETIX' AND NomePerfil = 'Supervisor'",
                SQL.Parameter("Pk", PK_ADMIN));
        }

        public static string HashPassword(string password)
        {
            byte[] salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);
            using (var kdf = new Rfc2898DeriveBytes(password, salt, ITERACOES))
                return ITERACOES + "." + Convert.ToBase64String(salt) + "." + Convert.ToBase64String(kdf.GetBytes(32));
        }

        private static bool VerificaPassword(string password, string guardado)
        {
            var partes = (guardado ?? "").Split('.');
            if (partes.Length != 3)
                return false;
            using (var kdf = new Rfc2898DeriveBytes(password, Convert.FromBase64String(partes[1]), int.Parse(partes[0])))
            {
                byte[] esperado = Convert.FromBase64String(partes[2]);
                byte[] obtido = kdf.GetBytes(esperado.Length);
                int diferenca = 0;
                for (int i = 0; i < esperado.Length; i++)
                    diferenca |= esperado[i] ^ obtido[i];
                return diferenca == 0;
            }
        }

        private static DTOLoginUtilizador LerUtilizador(DataTable dt)
        {
            if (dt.Rows.Count == 0)
                return null;
            DataRow r = dt.Rows[0];
            return new DTOLoginUtilizador(Convert.ToInt32(r["PK_Utilizador"]), (string)r["Login"],
                r["Email"] as string ?? "", r["Nome"] as string ?? "", r["CriadoEm"] == DBNull.Value ? DateTime.MinValue : (DateTime)r["CriadoEm"]);
        }
    }
}
