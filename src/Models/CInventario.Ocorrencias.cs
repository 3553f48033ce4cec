namespace Dradetix.Models
{
    /// <summary>
    /// The asset as the incidents and alerts read it, until the asset-register issue brings
    /// Models/CInventario.cs into the build: this file then goes, the full class takes its place.
    /// </summary>
    public class CInventario
    {
        public int Pk_Inventario { get; set; }
    }
}
