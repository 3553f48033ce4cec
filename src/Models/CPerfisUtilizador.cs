namespace Dradetix.Models
{
    /// <summary>
    /// A profile of DRADETIX and whether the user belongs to it.
    /// </summary>
    public class CPerfisUtilizador
    {
        public int FK_Utilizador { get; set; }
        public int PK_UtilizadorNoPerfil { get; set; }
        public int FK_PerfilDaAplicacao { get; set; }
        public bool Pertence { get; set; }
    }
}
