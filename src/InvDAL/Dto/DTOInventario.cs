using System;

namespace InvDAL.Dto
{
    /// <summary>
    /// An asset as the register's lists show it, with whether the user may change it (PodeMexer).
    /// </summary>
    public class DTOInventario
    {
        public int Pk_Inventario { get; set; }
        public int NumInventario { get; set; }
        public string Nome { get; set; }
        public string Classificacao { get; set; }
        public DateTime Data { get; set; }
        public double Valor { get; set; }
        public int Fk_Responsavel { get; set; }
        public string NomeResponsavel { get; set; }
        public int FK_Edificio { get; set; }
        public int FK_Piso { get; set; }
        public int FK_Sala { get; set; }
        public string Localizacao { get; set; }
        public string ContaSNC { get; set; }
        public bool TemAbate { get; set; }
        public bool PodeMexer { get; set; }

        public DTOInventario()
        {
            PodeMexer = true;
        }
    }
}
