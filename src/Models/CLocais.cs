/*
 * Holds one location as entity, building, floor and room keys plus their names, with the
 * constructor starting the names empty.
 */
namespace Dradetix.Models
{
    public class CLocais
    {
        public int FkEntidade { get; set; }
        public int FkEdificio { get; set; }
        public int FkPiso { get; set; }
        public int FkSala { get; set; }
        public string NomeEnt { get; set; }
        public string NomeEdificio { get; set; }
        public string NomePiso { get; set; }
        public string NomeSala { get; set; }
        public string Descricao { get; set; }

        /// <summary>
        /// Descricao is not set here and stays null.
        /// </summary>
        public CLocais()
        {
            this.NomeEdificio = "";
            this.NomePiso = "";
            this.NomeSala = "";
            this.NomeEnt = "";
        }
    }

}
