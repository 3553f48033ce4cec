namespace Dradetix.Models
{
    /// <summary>
    /// One asset's line of the depreciation map (ficha de amortizações).
    /// </summary>
    public class CFAmort
    {
        public int NumInventario { get; set; }
        public string ContaPat { get; set; }
        public string ContaSNC { get; set; }
        /// <summary>The year's depreciation up to the map's month.</summary>
        public double AmortDoAno { get; set; }
    }
}
