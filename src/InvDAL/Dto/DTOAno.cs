namespace InvDAL.Dto
{
    /// <summary>A civil (economic) year of the inventory and whether it is closed.</summary>
    public class DTOAno
    {
        public int Pk_Ano { get; set; }
        public int Ano { get; set; }
        public string Fk_AnoLog { get; set; }
        public bool Bloqueado { get; set; }
    }
}
