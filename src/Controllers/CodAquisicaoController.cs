/*
 * Serves GET api/codaquisicao by reading the I_CodAquisicao rows through InventarioService,
 * wrapping each in a CCodAquisicao model and returning the list as JSON.
 */
using Dradetix.Models;
using InvDAL.DAL;
using Nancy;
using SubSonic;
using System.Collections.Generic;

namespace Dradetix.Controllers
{
    public class CodAquisicaoController : SecureNancyModule
    {
        public CodAquisicaoController()
            :base()
        {
            Get["api/codaquisicao"] = x =>
            {
                return Response.AsJson<List<CCodAquisicao>>(GetCod());
            };
        }

        public List<CCodAquisicao> GetCod()
        {
            List<I_CodAquisicao> lstCodigos = new InventarioService().CarregaCodigoAquisicao().GetList();
            List<CCodAquisicao> lstCodAquisicao = new List<CCodAquisicao>();
            // The output keeps the order in which GetList returns the rows, and an empty source
            // gives an empty JSON array.
            foreach(I_CodAquisicao codigo in lstCodigos)
            {
                lstCodAquisicao.Add(new CCodAquisicao(codigo));
            }
            return lstCodAquisicao;
        }

    }
}
