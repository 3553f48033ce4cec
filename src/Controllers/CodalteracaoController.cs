/*
 * Serves GET api/codalteracao by reading the I_CodAlteracao rows through InventarioService,
 * wrapping each in a CCodAlteracao model and returning the list as JSON.
 */
using Dradetix.Models;
using InvDAL.DAL;
using Nancy;
using SubSonic;
using System.Collections.Generic;

namespace Dradetix.Controllers
{
    public class CodalteracaoController : SecureNancyModule
    {
        public CodalteracaoController()
            : base()
        {
            Get["api/codalteracao"] = x =>
            {
                return Response.AsJson<List<CCodAlteracao>>(GetL());
            };
        }

        public List<CCodAlteracao> GetL()
        {
            List<I_CodAlteracao> lstCodigos = new InventarioService().CarregaCodigoAlteracao().GetList();
            List<CCodAlteracao> lstCodAlteracao = new List<CCodAlteracao>();
            // The output keeps the order in which GetList returns the rows, and an empty source
            // gives an empty JSON array.
            foreach (I_CodAlteracao codigo in lstCodigos)
            {
                lstCodAlteracao.Add(new CCodAlteracao(codigo));
            }
            return lstCodAlteracao;
        }

    }
}
