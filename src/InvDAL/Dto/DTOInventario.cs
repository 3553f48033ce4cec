using System;
using System.Linq;

namespace InvDAL.Dto
{
    /// <summary>
    /// An asset as the lists show it: its number, name, where it is and whether it was written off.
    /// </summary>
    public partial class DTOInventario
    {
        public int Pk_Inventario { get; set; }
        public int NumInventario { get; set; }
        public string Nome { get; set; }
        public string Designacao { get; set; }
        public DateTime Data { get; set; }
        public int FK_Edificio { get; set; }
        public int FK_Piso { get; set; }
        public int FK_Sala { get; set; }
        public int Fk_Responsavel { get; set; }
        public string Localizacao { get; set; }
        public bool TemAbate { get; set; }

        /// <summary>Whether the user may change the asset (the register's list sets it).</summary>
        public bool PodeMexer { get; set; } = true;

        /// <summary>
        /// "Entity - Building - Floor - Room", leaving out the parts that are empty.
        /// </summary>
        public static string ControiNomeLocalizacao(string entidade, string edificio, string piso, string sala)
        {
            return string.Join(" - ", new[] { entidade, edificio, piso, sala }.Where(x => !string.IsNullOrWhiteSpace(x)));
        }
    }
}
