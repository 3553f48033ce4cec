using System.Collections.Generic;
using System.Linq;
using Dradetix.Models;
using InvDAL.DAL;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;

namespace Dradetix.Controllers
{
    public class ActividadeController : SecureNancyModule
    {
        public ActividadeController()
        {
            Get["api/actividade"] = x =>
            {
                var listaActividades = GetA();
                return Response.AsJson(listaActividades);
            };
        }

        /// <summary>
        /// Activities are sorted by their Actividade field (a numeric code) before mapping, so the API
        /// returns them in ascending order of code.
        /// </summary>
        public List<CActividade> GetA()
        {
            var invService = new InventarioService();
            var actividades = invService.CarregaActividades();
            // OrderBy is a stable sort, so rows with the same Actividade keep their loaded order.
            List<I_Actividade> listaOrdenada = actividades.GetList().OrderBy(x => x.Actividade).ToList();

            List<CActividade> listaRetorno = new List<CActividade>();

            foreach (var it in listaOrdenada)
            {
                var item = new CActividade(it);
                listaRetorno.Add(item);
            }
            return listaRetorno;
        }
    }
}
