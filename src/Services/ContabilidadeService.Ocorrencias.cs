using InovarMais.Core;
using InovarMais.Core.Shared;

namespace Dradetix.Services
{
    public partial class ContabilidadeService
    {
        /// <summary>
        /// True when the school works with the accounting program (the appSetting
        /// UsarSemProgramaContabilidade) and its database holds an economic year.
        /// </summary>
        public bool TemContabilidade()
        {
            if (!Helpers.ApplicationHelper.UsaProgramaContabilidade())
                return false;
            try
            {
                return SQL.Q(BdItem.Contabilidade, "SELECT 1 FROM D_AnoEconomico", SQL.EmptyParam).Rows.Count > 0;
            }
            catch
            {
                return false;
            }
        }
    }
}
