namespace Dradetix.Services
{
    /// <summary>
    /// Repair tools for the inventory data.
    /// </summary>
    public partial class AuxiliosService
    {
    }
}
