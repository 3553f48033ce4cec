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
                var x1 = this.Context.CurrentUser;
                return Response.AsJson<List<CCodAlteracao>>(GetL());
            };
        }

        public List<CCodAlteracao> GetL()
        {
            List<I_CodAlteracao> L = ((BindingListEx<I_CodAlteracao>)new InventarioService().CarregaCodigoAlteracao()).GetList();
            List<CCodAlteracao> LL = new List<CCodAlteracao>();
            foreach (I_CodAlteracao LA in L)
            {
                LL.Add(new CCodAlteracao(LA));
            }
            return LL;
        }

    }
}
