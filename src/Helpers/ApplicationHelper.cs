using InvDAL.DAL;
using System;
using System.Configuration;

namespace Dradetix.Helpers
{
    public static class ApplicationHelper
    {
        /// <summary>
        /// Always reads configuration row 1, and always clears NIF to an empty string.
        /// </summary>
        public static void GetFromApplication(ref string NomeEscola, ref string NIF)
        {
            var appConfig = new I_Configuracao(1);
            NomeEscola = appConfig.NomeEscola;
            NIF = "";
        }

        /// <summary>
        /// Devolve "true" se a configuração UsarSemProgramaContabilidade for igual a "false" ou se for
        /// null (para não gerar roturas na configuração). Caso seja igual a "true", sai a false.
        /// </summary>
        public static bool UsaProgramaContabilidade()
        {
            // The setting is inverted: "false" means an accounting program is used.
            string configStr = ConfigurationManager.AppSettings["UsarSemProgramaContabilidade"];
            // A missing or blank setting counts as using an accounting program, so older configs
            // keep working.
            if (string.IsNullOrWhiteSpace(configStr))
                return true;
            // Any value other than "false", case-insensitive, including "true" or a typo, returns
            // false.
            return configStr.ToLower() == "false";
        }
		
        /// <summary>
        /// Returns the configured monetary unit (e.g., "EUR", "USD").
        /// If not configured, returns "EUR" as the default.
        /// </summary>
        /// <returns>The monetary unit (e.g., "EUR" for Euro).</returns>

        public static string UnidadeMonetaria()
        {
            var configStr = ConfigurationManager.AppSettings["UnidadeMonetaria"];
            if (string.IsNullOrWhiteSpace(configStr))
                return "EUR";
            else
                return configStr;
        }
    }
}
