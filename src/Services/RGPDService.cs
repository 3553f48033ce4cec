/*
 * Records that a user viewed personal data by building a log entry for the viewing user from Ut
 * and saving it, with the viewed data subjects, through an RGPD_Logger on the user connection
 * string.
 */
using MembershipRolesProfiles.RGPD;
using System.Collections.Generic;
using System.Web;

namespace Dradetix.Services
{
    public class RGPDService
    {
        public void SaveLogVisualizacaoDados(string ip, string Vista, Models.CUtilizador Ut, List<RGPD_LOG_Entidade> LstEntTitulares)
        {
            
            RGPD_Logger l = new RGPD_Logger(Utils.CnnStrUt);
            RGPD_LOG_Entidade E = new RGPD_LOG_Entidade(Ut.Nome, "", "", "", "", "", Ut.PK_Utilizador, Ut.Login,"",12);
                        
            RGPD_Log Log = new RGPD_Log(ip, "InovarInventário", Vista, LstEntTitulares, E);
            l.SaveLog(Log);
        }

     
    }
}
