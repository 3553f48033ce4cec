/*
 * Reads the saved depreciation lines (I_Amortizacao) of the inventory database for two checks:
 * which assets have lines in a given month, and which have lines dated before their acquisition,
 * turned into one readable message per asset.
 */
using System;
using System.Collections.Generic;
using System.Data;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;

namespace Dradetix.Services
{
    public partial class InvService
    {
        /// <summary>The assets with depreciation lines saved in that month.</summary>
        public HashSet<int> GetIdsBensAmortizacoesDoMes(int Ano, int Mes)
        {
            // YEAR and MONTH compare only the date part, so every line of the month counts
            // whatever its day.
            DataTable dt = SQL.Q(BdItem.Inventario, "SELECT DISTINCT FkInventario FROM I_Amortizacao WHERE YEAR(Data) = @Ano AND MONTH(Data) = @Mes",
                SQL.Parameter("Ano", Ano), SQL.Parameter("Mes", Mes));
            // An empty result gives an empty set.
            return new HashSet<int>(dt.ColumnAsList<int>("FkInventario"));
        }

        /// <summary>One message per asset with depreciation saved on a day before its acquisition date (the earliest such line).</summary>
        public List<string> GetAmortizacoesComDataInferiorAquisicao()
        {
            // Grouping per asset with MIN keeps just the earliest offending date, so three early
            // lines still give one message.
            DataTable dt = SQL.Q(BdItem.Inventario,
                "SELECT I_Inventario.NumInventario, I_Inventario.Data AS DataAquisicao, MIN(I_Amortizacao.Data) AS DataAmortizacao FROM I_Amortizacao " +
                "INNER JOIN I_Inventario ON I_Inventario.Pk_Inventario = I_Amortizacao.FkInventario " +
                "WHERE I_Amortizacao.Data < I_Inventario.Data " +
                "GROUP BY I_Inventario.NumInventario, I_Inventario.Data ORDER BY I_Inventario.NumInventario");
            var lst = new List<string>();
            // A missing value falls back to 0 or DateTime.MinValue, printed as 01-01-0001.
            foreach (DataRow r in dt.Rows)
                lst.Add("NºInv " + r.Try("NumInventario", 0) + ", tem amortizações com data " + r.Try("DataAmortizacao", DateTime.MinValue).ToString("dd-MM-yyyy") +
                    ", inferior à data de aquisição " + r.Try("DataAquisicao", DateTime.MinValue).ToString("dd-MM-yyyy"));
            return lst;
        }
    }
}
