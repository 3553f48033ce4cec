/*
 * Serves GET api/clpatrimonial as JSON, returning only the active patrimonial classification
 * accounts whose code starts with "42" or matches one of five listed codes.
 */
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
                return Response.AsJson<List<DTOContas>>(GetCl());
            };
        }


        public List<DTOContas> GetCl()
        {
            ClassificacoesService servClassificacoes = new ClassificacoesService();
            List<DTOContas> lstContas = servClassificacoes.LoadClassificacoesPatrimoniais();
            List<string> lstContas43 = new List<string> { "431", "4321", "4322", "433", "435" };
            // For example, "4211" passes on its prefix and "431" passes on an exact match, but
            // "4311" fails; inactive accounts are dropped in every case.
            return lstContas.FindAll(x => (Utils.StrLeft(x._CodigoConta, 2) == "42" || lstContas43.Contains(x._CodigoConta)) && x._ContaAtiva == true);
        }

    }

}
