namespace InvDAL.Dto
{
    /// <summary>An asset in a list (InventarioService.DevDcInventario).</summary>
    public class DTOInventario
    {
        public int Pk_Inventario { get; set; }
        public int NumInventario { get; set; }
        public string Nome { get; set; }
    }
}
