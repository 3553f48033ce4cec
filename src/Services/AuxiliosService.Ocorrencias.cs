using System.Collections.Generic;

namespace Dradetix.Services
{
    public partial class AuxiliosService
    {
        /// <summary>
        /// Assets not yet linked to their depreciation record. The link and its repair
        /// (VerificaAssociaInventarioAmortizacao) come with the depreciation upkeep issue, on the
        /// asset register's depreciation table; until then there is none to report, and this body
        /// goes with it.
        /// </summary>
        public List<InvDAL.Dto.DTOInventario> DevListaInventarioSemAmortizacao()
        {
            return new List<InvDAL.Dto.DTOInventario>();
        }
    }
}
