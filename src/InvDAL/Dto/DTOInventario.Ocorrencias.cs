using System.Linq;

namespace InvDAL.Dto
{
    public partial class DTOInventario
    {
        /// <summary>
        /// The location as one text: entity, building, floor and room, the empty ones left out,
        /// joined by " - " (as the asset sheet shows building - floor - room).
        /// </summary>
        public static string ControiNomeLocalizacao(string entidade, string edificio, string piso, string sala)
        {
            return string.Join(" - ", new[] { entidade, edificio, piso, sala }.Where(x => !string.IsNullOrWhiteSpace(x)));
        }
    }
}
