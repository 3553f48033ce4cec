using InovarMais.Core;
using InovarMais.Core.Shared;
using System;

namespace Dradetix.Services
{
    public partial class ContabilidadeService
    {
        /// <summary>True when the accounting program's database is in use: it has an economic year.</summary>
        public bool TemContabilidade()
        {
            var dt = SQL.Q(BdItem.ContabilidadeBd, "SELECT COUNT(*) FROM D_AnoEconomico");
            return Convert.ToInt32(dt.Rows[0][0]) > 0;
        }
    }
}
