using Dradetix.Models;
using InovarMais.Core;
using InovarMais.Core.Shared;
using System;
using System.Collections.Generic;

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

        // The two members below are written in ContabilidadeService.4.cs and .6.cs, which the
        // accounting issue brings into the build; until then the alerts read no accounting
        // commitments and no invalid patrimonial classes. They go when those files come in.

        public List<InventarioEncargo> GetBensPorRegistarDaContabilidade()
        {
            return new List<InventarioEncargo>();
        }

        public List<CInfo> GetBensComClassPatrimonialInvalidas()
        {
            return new List<CInfo>();
        }
    }
}
