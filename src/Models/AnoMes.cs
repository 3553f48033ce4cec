namespace Dradetix.Models
{
    /// <summary>A year and a month (1 to 12).</summary>
    public class AnoMes
    {
        public int Ano { get; set; }
        public int Mes { get; set; }
    }
}
