using InovarMais.Core;
using InovarMais.Core.Shared;

namespace Dradetix.Services
{
    public partial class ContabilidadeService
    {
        /// <summary>
        /// True when the accounting database holds an economic year. Whether the school works
        /// with the accounting program (the appSetting UsarSemProgramaContabilidade) is asked apart.
        /// </summary>
        public bool TemContabilidade()
        {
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
