namespace Dradetix.Models
{
    /// <summary>A new useful life (years) for an asset, read from a sheet by its inventory number.</summary>
    public class InventarioVidaUtil
    {
        public int IdInventario { get; set; }
        public int VidaUtil { get; set; }
        public int NumInventario { get; set; }

        public InventarioVidaUtil()
        {
        }

        public InventarioVidaUtil(int idInventario, int vidaUtil, int numInventario)
        {
            IdInventario = idInventario;
            VidaUtil = vidaUtil;
            NumInventario = numInventario;
        }
    }
}
