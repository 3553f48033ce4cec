using System;

namespace InvDAL.Dto
{
    /// <summary>
    /// An error found in a room's stock check: the asset scanned there and what was wrong.
    /// </summary>
    public class DTOErrosConferencia
    {
        public int PK_ErrosConferenciaLog { get; set; }
        public int AnoCivil { get; set; }
        public int FK_Entidade { get; set; }
        public int FK_Edificio { get; set; }
        public int FK_Piso { get; set; }
        public int FK_Sala { get; set; }
        public string Local { get; set; }
        public string NomeBem { get; set; }
        public int FkLog { get; set; }
        public string Erro { get; set; }
        public int NumInventario { get; set; }
        public int FK_Inventario { get; set; }
        public string Utilizador { get; set; }
        public DateTime Data { get; set; }
    }
}
