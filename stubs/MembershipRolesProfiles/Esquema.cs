// Stands in for the maker's MembershipRolesProfiles library (the users database): its schema,
// Schema/Utilizadores.sql, embedded in this assembly.
namespace MembershipRolesProfiles
{
    public static class Esquema
    {
        /// <summary>The users database's tables (Utilizadores, AplicacoesPerfis, UtilizadoresNoPerfil, RGPD_Log); idempotent.</summary>
        public static string Sql()
        {
            return SqlServer.Executor.ReadResource("MembershipRolesProfiles.Schema.Utilizadores.sql");
        }
    }
}

// Imported by the program, nothing used from it.
namespace MembershipRolesProfiles.MembershipHelpers { internal static class Placeholder { } }
