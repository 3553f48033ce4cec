/*
 * Lists the acquisition expense types on GET api/tipodespesa, loading I_TipoDespesaAquisicao
 * records through InventarioService and wrapping each one in a CTipoDespesa for JSON output.
 */
using Dradetix.Models;
using Nancy;
using System.Collections.Generic;
using InvDAL.DAL;


namespace Dradetix.Controllers
{
    public class TipodespesaController : SecureNancyModule
    {
        public TipodespesaController()
        {
            

            Get["api/tipodespesa"] = x =>
            {
                UserIdentity userIdentity = (UserIdentity)this.Context.CurrentUser;
                return Response.AsJson(GetTipo());
            };
            
        }

        public List<CTipoDespesa> GetTipo()
        {
            // GetList turns the loaded collection into a List, and the loop below keeps the same
            // order, one CTipoDespesa for each record.
            List<I_TipoDespesaAquisicao> td = new InventarioService().CarregaTipoDespesasAquisicao().GetList();

            List<CTipoDespesa> lcTD = new List<CTipoDespesa>();
            foreach (I_TipoDespesaAquisicao itd in td)
            {
                lcTD.Add(new CTipoDespesa(itd));
            }
            return lcTD;

        }
        

    }
}
