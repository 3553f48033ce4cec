using System;
using System.Collections.Generic;
using System.Data;
using Dradetix.Models;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using Newtonsoft.Json;

namespace Dradetix.Services
{
    public partial class InvService
    {
        /// <summary>An asset of a room's check as I_ConferenciasLog.Verificacoes keeps it.</summary>
        private class BemVerificado
        {
            public int NumInv { get; set; }
            public bool Conf { get; set; }
        }

        /// <summary>The saved schedule lines of those assets, by asset, in date order.</summary>
        public Dictionary<int, List<CAmortizacaoInventario>> GetDicIdInvAmortizacaoGravada(List<int> LstIds)
        {
            if (LstIds == null || LstIds.Count == 0)
                return new Dictionary<int, List<CAmortizacaoInventario>>();
            return GetDicIdInvAmortizacaoGravada(LstIds, 0, 0);
        }

        /// <summary>
        /// The dates of the room checks in which each asset (by inventory number) was found, the
        /// latest first: a check's date is when it was last saved.
        /// </summary>
        public Dictionary<int, List<DateTime>> GetDcNumInvDatasControlo()
        {
            var dc = new Dictionary<int, List<DateTime>>();
            DataTable dt = SQL.Q(BdItem.Inventario,
                "SELECT Verificacoes, ModifiedOn FROM I_ConferenciasLog WHERE ModifiedOn IS NOT NULL ORDER BY ModifiedOn DESC");
            foreach (DataRow r in dt.Rows)
            {
                string json = r.Try("Verificacoes", "");
                if (string.IsNullOrWhiteSpace(json))
                    continue;
                DateTime data = r.Try("ModifiedOn", DateTime.MinValue);
                foreach (var v in JsonConvert.DeserializeObject<List<BemVerificado>>(json) ?? new List<BemVerificado>())
                {
                    if (!v.Conf)
                        continue;
                    if (!dc.ContainsKey(v.NumInv))
                        dc.Add(v.NumInv, new List<DateTime>());
                    if (!dc[v.NumInv].Contains(data))
                        dc[v.NumInv].Add(data);
                }
            }
            return dc;
        }

        /// <summary>The date of the latest room check that found the asset; DateTime.MinValue when none did.</summary>
        public DateTime GetUltimaDataControlo(int NumInventario)
        {
            List<DateTime> datas;
            return GetDcNumInvDatasControlo().TryGetValue(NumInventario, out datas) && datas.Count > 0 ? datas[0] : DateTime.MinValue;
        }
    }
}
