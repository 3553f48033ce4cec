/*
 * Maps every entity key to its name through InventarioService.DevDcNomes, with the columns aliased
 * as Pk and Nome.
 */
using InvDAL.DAL;
using System.Collections.Generic;

namespace Dradetix.Services
{
    public partial class MapasService
    {
        /// <summary>Every entity: PK_Entidade → NomeEntidade.</summary>
        public Dictionary<int, string> DevDcNomesEntidades()
        {
            return InventarioService.DevDcNomes("SELECT PK_Entidade AS Pk, NomeEntidade AS Nome FROM I_Entidade");
        }
    }
}
