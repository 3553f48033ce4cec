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
                var x1 = this.Context.CurrentUser;
                return Response.AsJson<List<CCodAquisicao>>(GetCod());
            };
        }

        public List<CCodAquisicao> GetCod()
        {
            List<I_CodAquisicao> L = ((BindingListEx<I_CodAquisicao>)new InventarioService().CarregaCodigoAquisicao()).GetList();
            List<CCodAquisicao> LL = new List<CCodAquisicao>();
            foreach(I_CodAquisicao LA in L)
            {
                LL.Add(new CCodAquisicao(LA));
            }
            return LL;
        }

    }
}
