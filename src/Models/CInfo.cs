namespace Dradetix.Models
{
    /// <summary>
    /// A small general-purpose value: an id, a number, a message and a text value.
    /// </summary>
    public class CInfo
    {
        public int Id { get; set; }
        public int Valor { get; set; }
        public string Msg { get; set; }
        public string ValorStr { get; set; }
    }
}
