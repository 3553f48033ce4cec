using Dradetix.Services;
using ContabilidadeDAL.DALDTOs;
using InvDAL;
using Nancy;
using System.Collections.Generic;

namespace Dradetix.Controllers
{
    public class ClPatrimonial : SecureNancyModule
    {
        public ClPatrimonial()
            : base()
        {
            Get["api/clpatrimonial"] = x =>
            {
                var x1 = this.Context.CurrentUser;
                return Response.AsJson<List<DTOContas>>(GetCl());
            };
        }


        public List<DTOContas> GetCl()
        {
            ClassificacoesService KS = new ClassificacoesService();
            List<DTOContas> LD = KS.LoadClassificacoesPatrimoniais();
            List<string> Lc = new List<string> { "431", "4321", "4322", "433", "435" };
            return LD.FindAll(x => (Utils.StrLeft(x._CodigoConta, 2) == "42" || Lc.Contains(x._CodigoConta)) && x._ContaAtiva == true);
        }

    }

}
