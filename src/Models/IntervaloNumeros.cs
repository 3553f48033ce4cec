namespace Dradetix.Models
{
    /// <summary>A range of inventory numbers, both ends included.</summary>
    public class IntervaloNumeros
    {
        public int NumInicial { get; set; }
        public int NumFinal { get; set; }
    }
}
