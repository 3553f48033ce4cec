/*
 * Lists the assets acquired from 1 January 2018 whose SNC account is missing or absent from the
 * current year's active, non-deleted chart. The chart is read from the accounting database into a
 * set, and the inventory database is read row by row against that set. Account codes are compared
 * with their dots removed, so "43.3" and "433" count as the same account. Each rejected asset
 * becomes one CInfo whose message says which of the two cases it is.
 */
using Dradetix.Models;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using InvDAL.DAL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Dradetix.Services.SNC
{
    public partial class ContabilidadeSNC
    {
        /// <summary>
        /// Assets acquired from 2018 on (SNC) whose SNC account is missing or is not an active
        /// account of this year's chart in the accounting program. Without accounting nothing is
        /// reported.
        /// </summary>
        public List<CInfo> GetBensComContaSNCInvalidas()
        {
            var lstInfo = new List<CInfo>();
            // With no accounting there is no chart to check against, so the empty list is returned
            // rather than every asset being flagged.
            if (!new ContabilidadeService().TemContabilidade())
                return lstInfo;

            // The chart is that of today's calendar year, not of each asset's acquisition year.
            // The dots are stripped here and again on each asset's account, so both sides compare
            // in the same form.
            var contas = new HashSet<string>(SQL.Q(BdItem.Contabilidade,
                "SELECT REPLACE(CodigoConta,'.','') AS CodigoConta FROM D_ContasPOC WHERE AnoCivil = @Ano AND Ativa = 1 AND ISNULL(Deleted,0) = 0",
                SQL.Parameter("Ano", DateTime.Today.Year)).Rows.Cast<DataRow>().Select(r => r.Try("CodigoConta", "")));

            string sql = DB.Select(I_Inventario.Columns.Pk_Inventario, I_Inventario.Columns.NumInventario, I_Inventario.Columns.ContaSNC)
                .From(I_Inventario.Schema).BuildSqlStatement();
            // Only the WHERE clause is appended to the built statement, so no asset is filtered
            // out before the date bound.
            sql += "WHERE " + I_Inventario.Columns.Data + " >= @Inicio";
            // The bound is inclusive: an asset dated 2018-01-01 is checked.
            foreach (DataRow item in SQL.Q(BdItem.Inventario, sql, SQL.Parameter("Inicio", new DateTime(2018, 1, 1))).Rows)
            {
                var conta = item.Try(I_Inventario.Columns.ContaSNC, "");
                // Assets whose account is in the active chart are skipped, so only the invalid
                // ones reach the list.
                if (contas.Contains(conta.Replace(".", "")))
                    continue;
                var numInv = item.Try(I_Inventario.Columns.NumInventario, 0);
                // Id carries the asset key and Valor the inventory number. ValorStr keeps the
                // account as stored, dots included, so the message shows it as the user typed it.
                lstInfo.Add(new CInfo
                {
                    Id = item.Try(I_Inventario.Columns.Pk_Inventario, 0),
                    Valor = numInv,
                    Msg = "NºInv " + numInv + (conta == "" ? ", sem conta SNC" : ", tem a conta SNC: " + conta + " inválida"),
                    ValorStr = conta
                });
            }
            return lstInfo;
        }
    }
}
