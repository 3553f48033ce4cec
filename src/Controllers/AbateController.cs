/*
 * Serves two read-only JSON GET endpoints over inventory data, one listing abate codes and one
 * listing abate reasons. Each request creates its own InventarioService, loads the data and maps
 * every item into a model object, so nothing is shared between requests.
 */
using System.Collections.Generic;
using Dradetix.Models;
using InvDAL.DAL;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;

namespace Dradetix.Controllers
{
    public class AbateController : SecureNancyModule
    {
        public AbateController()
        {
            Get["api/abate"] = x =>
            {
                var listaAbates = GetAb();
                return Response.AsJson(listaAbates);
            };

            Get["api/abate/motivoabate"] = x =>
            {
                var motivos = GetMotivosAbate();
                return Response.AsJson(motivos);
            };
        }

        /// <summary>
        /// Wraps each I_CodAbate from the loaded collection in a CAbate, in the order the
        /// collection returns them; an empty collection gives an empty list.
        /// </summary>
        public List<CAbate> GetAb()
        {
            var invService = new InventarioService();
            var colCodAbate = invService.CarregaCodigoAbate();

            List<I_CodAbate> lstCodAbate = colCodAbate.GetList();
            List<CAbate> listaRetorno = new List<CAbate>();

            foreach (var codAbate in lstCodAbate)
            {
                var item = new CAbate(codAbate);
                listaRetorno.Add(item);
            }
            return listaRetorno;
        }

        public List<CMotivoAbate> GetMotivosAbate()
        {
            List<CMotivoAbate> listaRetorno = new List<CMotivoAbate>();
            var invService = new InventarioService();
            var listaResults = invService.DevDcMotivosAbate();

            // Each key of the keyed result becomes one CMotivoAbate paired with its value, in the
            // result's own enumeration order.
            foreach (var item in listaResults.Keys)
            {
                listaRetorno.Add(new CMotivoAbate(item, listaResults[item]));
            }

            return listaRetorno;
        }
    }
}
