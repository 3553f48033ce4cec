using System.Collections.Generic;
using InvDAL.Dto;

namespace Dradetix.Models
{
    /// <summary>
    /// What the depreciation schedules of many assets are worked out from, read once: each asset's
    /// depreciation settings and acquisition (keyed by Pk_Inventario), the value changes and
    /// disposals up to a date, and the codes of the changes, disposals and acquisitions by key.
    /// </summary>
    public class CDadosAmortizacao
    {
        public Dictionary<int, DTOAmortizacao> DicAmortizacoes { get; set; }
        public List<CInventarioAlteracao> LstAlteracoes { get; set; }
        public List<CInventarioAbate> LstAbates { get; set; }
        public Dictionary<int, CInventarioAquisicao> DicAquisicao { get; set; }
        public Dictionary<int, string> DicCodAl { get; set; }
        public Dictionary<int, string> DicCodAbates { get; set; }
        public Dictionary<int, string> DicCodAq { get; set; }
    }
}
