// Stands in for the maker's MembershipRolesProfiles library (MembershipRolesProfiles.RGPD): the log
// of who viewed whose personal data (GDPR), kept in the users database's table RGPD_Log.
using System.Collections.Generic;
using System.Data;
using Npgsql;

namespace MembershipRolesProfiles.RGPD
{
    /// <summary>A person in the log: a data subject shown, or the user who viewed them.</summary>
    public class RGPD_LOG_Entidade
    {
        public RGPD_LOG_Entidade(string nome, string nif, string info1, string info2, string info3, string info4, int id, string login, string info5, int tipo)
        {
            Nome = nome; NIF = nif; Info1 = info1; Info2 = info2; Info3 = info3; Info4 = info4;
            Id = id; Login = login; Info5 = info5; Tipo = tipo;
        }

        public string Nome { get; set; }
        public string NIF { get; set; }
        public string Info1 { get; set; }
        public string Info2 { get; set; }
        public string Info3 { get; set; }
        public string Info4 { get; set; }
        public int Id { get; set; }
        public string Login { get; set; }
        public string Info5 { get; set; }
        /// <summary>The kind of person (8 a responsible, 12 a user of this program…).</summary>
        public int Tipo { get; set; }
    }

    /// <summary>One viewing: where, in which application and view, by whom, of whom.</summary>
    public class RGPD_Log
    {
        public RGPD_Log(string ip, string aplicacao, string vista, List<RGPD_LOG_Entidade> titulares, RGPD_LOG_Entidade utilizador)
        {
            IP = ip; Aplicacao = aplicacao; Vista = vista;
            Titulares = titulares ?? new List<RGPD_LOG_Entidade>();
            Utilizador = utilizador;
        }

        public string IP { get; set; }
        public string Aplicacao { get; set; }
        public string Vista { get; set; }
        public List<RGPD_LOG_Entidade> Titulares { get; set; }
        public RGPD_LOG_Entidade Utilizador { get; set; }
    }

    public class RGPD_Logger
    {
        private readonly string connectionString;

        public RGPD_Logger(string connectionString) { this.connectionString = connectionString; }

        /// <summary>Writes one RGPD_Log row per data subject shown (one row without subject when none).</summary>
        public void SaveLog(RGPD_Log log)
        {
            var viewer = log.Utilizador ?? new RGPD_LOG_Entidade("", "", "", "", "", "", 0, "", "", 0);
            var titulares = log.Titulares.Count > 0 ? log.Titulares : new List<RGPD_LOG_Entidade> { null };
            foreach (var t in titulares)
                SqlServer.Executor.Execute(connectionString,
                    "INSERT INTO RGPD_Log (DataHora, IP, Aplicacao, Vista, FK_Utilizador, LoginUtilizador, NomeUtilizador, TipoUtilizador, " +
                    "IdTitular, NomeTitular, NIFTitular, LoginTitular, TipoTitular) " +
                    "VALUES (LOCALTIMESTAMP, @IP, @Aplicacao, @Vista, @FK_Utilizador, @LoginUtilizador, @NomeUtilizador, @TipoUtilizador, " +
                    "@IdTitular, @NomeTitular, @NIFTitular, @LoginTitular, @TipoTitular)",
                    P("IP", log.IP), P("Aplicacao", log.Aplicacao), P("Vista", log.Vista),
                    P("FK_Utilizador", viewer.Id), P("LoginUtilizador", viewer.Login), P("NomeUtilizador", viewer.Nome), P("TipoUtilizador", viewer.Tipo),
                    P("IdTitular", t == null ? null : (object)t.Id), P("NomeTitular", t?.Nome), P("NIFTitular", t?.NIF),
                    P("LoginTitular", t?.Login), P("TipoTitular", t == null ? null : (object)t.Tipo));
        }

        private static IDataParameter P(string name, object value) { return new NpgsqlParameter(name, value ?? System.DBNull.Value); }
    }
}
