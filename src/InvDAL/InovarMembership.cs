using InovarMais.Core;
using InovarMais.Core.Shared;
using InvDAL.Dto;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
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

        public static MembershipUserCollection GetAllUsers()
        {
            var todos = new MembershipUserCollection();
            DataTable dt = SQL.Q(BdItem.AccessControl,
                "SELECT PK_Utilizador, Login, Email, Nome, CriadoEm FROM Utilizadores WHERE Ativo = 1 ORDER BY Login", SQL.EmptyParam);
            foreach (DataRow r in dt.Rows)
                todos.Add(LerUtilizador(r));
            return todos;
        }

        /// <summary>PK_Utilizador → the person's name.</summary>
        public static Dictionary<int, string> GetAllUserNames()
        {
            DataTable dt = SQL.Q(BdItem.AccessControl, "SELECT PK_Utilizador, Nome FROM Utilizadores", SQL.EmptyParam);
            return dt.Rows.Cast<DataRow>().ToDictionary(r => Convert.ToInt32(r[0]), r => r[1] as string ?? "");
        }

        /// <summary>The person's name ("" when there is no account with that key).</summary>
        public static string GetNome(int pkUtilizador)
        {
            DataTable dt = SQL.Q(BdItem.AccessControl, "SELECT Nome FROM Utilizadores WHERE PK_Utilizador = @Pk", SQL.Parameter("Pk", pkUtilizador));
            return dt.Rows.Count == 0 ? "" : dt.Rows[0][0] as string ?? "";
        }

        /// <summary>
        /// The profile links of the application: PK_UtilizadorNoPerfil → { FK_Utilizador, FK_PerfilDaAplicacao }.
        /// </summary>
        public static Dictionary<int, int[]> GetPerfisUtilizadoresAplicacao(string aplicacao)
        {
            DataTable dt = SQL.Q(BdItem.AccessControl,
                "SELECT up.PK_UtilizadorNoPerfil, up.FK_Utilizador, up.FK_PerfilDaAplicacao FROM UtilizadoresNoPerfil up " +
                "INNER JOIN AplicacoesPerfis p ON p.PK_PerfilDaAplicacao = up.FK_PerfilDaAplicacao WHERE p.Aplicacao = @Aplicacao",
                SQL.Parameter("Aplicacao", aplicacao));
            return dt.Rows.Cast<DataRow>().ToDictionary(r => Convert.ToInt32(r[0]), r => new[] { Convert.ToInt32(r[1]), Convert.ToInt32(r[2]) });
        }

        /// <summary>
        /// The callers hand the e-mail escaped for SQL written as text (Utils.SQLEscapeString); it is
        /// bound as a parameter, so it is stored as typed.
        /// </summary>
        public static MembershipUser CreateUser(string login, string password, string email)
        {
            SQL.X(BdItem.AccessControl,
                "INSERT INTO Utilizadores (Login, PasswordHash, Email, Nome, CriadoEm, Ativo) VALUES (@Login, @Hash, @Email, '', now(), 1)",
                SQL.Parameter("Login", login), SQL.Parameter("Hash", HashPassword(password)), SQL.Parameter("Email", (email ?? "").Replace("''", "'")));
            return GetUser(login);
        }

        public static void ChangePassword(string userName, string password)
        {
            SQL.X(BdItem.AccessControl, "UPDATE Utilizadores SET PasswordHash = @Hash WHERE lower(Login) = lower(@Login)",
                SQL.Parameter("Hash", HashPassword(password)), SQL.Parameter("Login", userName));
        }

        public static void UpdateUser(MembershipUser user)
        {
            SQL.X(BdItem.AccessControl, "UPDATE Utilizadores SET Email = @Email WHERE PK_Utilizador = @Pk",
                SQL.Parameter("Email", user.Email ?? ""), SQL.Parameter("Pk", (int)user.ProviderUserKey));
        }

        public static void InserirNome(int pkUtilizador, string nome)
        {
            UpdateNome(pkUtilizador, nome);
        }

        public static void UpdateNome(int pkUtilizador, string nome)
        {
            SQL.X(BdItem.AccessControl, "UPDATE Utilizadores SET Nome = @Nome WHERE PK_Utilizador = @Pk",
                SQL.Parameter("Nome", nome ?? ""), SQL.Parameter("Pk", pkUtilizador));
        }

        public static void ApagarNome(int pkUtilizador)
        {
            UpdateNome(pkUtilizador, "");
        }

        /// <summary>
        /// The administrator and unknown accounts cannot be deleted; erro says why.
        /// </summary>
        public static bool PodeApagarUser(int pkUtilizador, ref string erro, out bool sendMensagem)
        {
            sendMensagem = false;
            if (pkUtilizador == PK_ADMIN)
                erro = "Não pode apagar o administrador";
            else if (GetUser(pkUtilizador) == null)
                erro = "Utilizador inválido";
            return erro == "";
        }

        public static void DeleteUser(int pkUtilizador)
        {
            SQL.X(BdItem.AccessControl, "DELETE FROM UtilizadoresNoPerfil WHERE FK_Utilizador = @Pk", SQL.Parameter("Pk", pkUtilizador));
            SQL.X(BdItem.AccessControl, "DELETE FROM Utilizadores WHERE PK_Utilizador = @Pk", SQL.Parameter("Pk", pkUtilizador));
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
            return dt.Rows.Count == 0 ? null : LerUtilizador(dt.Rows[0]);
        }

        private static DTOLoginUtilizador LerUtilizador(DataRow r)
        {
            return new DTOLoginUtilizador(Convert.ToInt32(r["PK_Utilizador"]), (string)r["Login"],
                r["Email"] as string ?? "", r["Nome"] as string ?? "", r["CriadoEm"] == DBNull.Value ? DateTime.MinValue : (DateTime)r["CriadoEm"]);
        }
    }
}
