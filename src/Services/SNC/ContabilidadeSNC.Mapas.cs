using System.Collections.Generic;
using Dradetix.Models;

namespace Dradetix.Services.SNC
{
    public partial class ContabilidadeSNC
    {
        /// <summary>
        /// The financial map at the end of the month, one line per asset held then: its value and
        /// accumulated depreciation on its account, the SNC account (from 2018) with ContasSNC, else
        /// its patrimonial (class 42) account.
        /// </summary>
        public List<CSaldosIniciais> GetValoresContaMapaFinanceiro(int Ano, int Mes, bool ContasSNC)
        {
            return new ContabilidadeService().DevValoresAmortizacoesSaldosIniciais(Ano, Mes, ContasSNC);
        }
    }
}
