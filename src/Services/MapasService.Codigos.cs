/*
 * Both code lookups pass straight through to a new InventarioService and return its dictionaries
 * as they are.
 */
using System.Collections.Generic;
using InvDAL.DAL;

namespace Dradetix.Services
{
    public partial class MapasService
    {
        /// <summary>Acquisition codes ("01"…) by key.</summary>
        public Dictionary<int, string> DevDcCodigoAquisicao()
        {
            return new InventarioService().DevDcCodigoAquisicao();
        }

        /// <summary>Disposal codes ("01"…) by key.</summary>
        public Dictionary<int, string> DevDcCodigoAbate()
        {
            return new InventarioService().DevDcCodigoAbate();
        }
    }
}
