/*
 * Holds the profile names that NotificacoesService compares, after ToUpper, against the caller's
 * profile list.
 */
namespace Dradetix.Services
{
    public class NomesPerfis
    {
        public const string RESPONSAVEL = "Responsável";

        public const string GESTOR = "Gestor";

        public const string SUPERVISOR = "Supervisor";

        public const string ADMINISTRATIVO = "Administrativo";
        
    }
}
