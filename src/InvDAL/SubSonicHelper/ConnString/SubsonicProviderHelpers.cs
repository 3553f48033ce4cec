using System.Configuration;

namespace InvDAL.SubSonicHelper.ConnString
{
    public static class SubsonicProviderHelpers
    {
        /// <summary>
        /// Connection string of the users database (accounts, profiles), from the connection
        /// string "Utilizadores" of the program's configuration.
        /// </summary>
        public static string BuildConnectionUtilizadores()
        {
            return ConfigurationManager.ConnectionStrings["Utilizadores"].ConnectionString;
        }
    }
}
