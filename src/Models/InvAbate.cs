namespace Dradetix.Models
{
    /// <summary>A disposal read from a sheet: the asset, its date (yyyy-MM-dd) and the disposal code ("01"…"08").</summary>
    public class InvAbate
    {
        public int IdInventario { get; set; }
        public int NumInventario { get; set; }
        public string DataAbateStr { get; set; }
        public string CodAbate { get; set; }

        public InvAbate()
        {
        }

        public InvAbate(int idInventario, int numInventario, string dataAbateStr, string codAbate)
        {
            IdInventario = idInventario;
            NumInventario = numInventario;
            DataAbateStr = dataAbateStr;
            CodAbate = codAbate;
        }
    }
}
