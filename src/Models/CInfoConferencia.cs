using System.Collections.Generic;
using InvDAL.Dto;

namespace Dradetix.Models
{
    /// <summary>A room's check list: its log, the year and whether it is locked.</summary>
    public class CInfoConferencia
    {
        public bool EstaTrancado { get; set; }
        public List<CLinhaConferencia> LinhasConf { get; set; } = new List<CLinhaConferencia>();
        public int IdConf { get; set; }
        public int AnoCivil { get; set; }
    }

    /// <summary>The errors of the stock checks of a civil year (the error report).</summary>
    public class CInfoErrosConferencia
    {
        public int AnoCivil { get; set; }
        public List<DTOErrosConferencia> Erros { get; set; } = new List<DTOErrosConferencia>();
    }
}
