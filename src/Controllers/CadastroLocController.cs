/*
 * Exposes two HTTP endpoints over inventory locations. The GET reads optional query-string
 * filters, turns them into numbers and a flag with defaults, and returns the matching inventory
 * rows from InventarioService as JSON. The PUT binds the request body to InfoLocal and asks the
 * same service to correct one item's location. Before any change it checks that the body is not
 * null and that the caller may edit under "Menu Cadastro". A failure inside the service call is
 * rethrown as DradetixAppException with BadRequest.
 */
using Dradetix.Models;
using Dradetix.Services;
using InvDAL.DAL;
using InvDAL.Dto;
using Nancy;
using Nancy.ModelBinding;
using System;
using System.Collections.Generic;

namespace Dradetix.Controllers
{
    public class CadastroLocController : SecureNancyModule
    {
        public CadastroLocController()
        {
            Get["api/cadastroloc"] = x =>
            {
                return Response.AsJson(GetL(), HttpStatusCode.OK);
            };

            Put["api/cadastroloc/mudar/{id}"] = x =>
            {
                InfoLocal info = this.Bind();
                return MudarLocal(info);
            };
        }

        /// <summary>
        /// Each filter comes from a query key (ed, pi, sa, lcomp, pos, n) and replaces its default
        /// only when Utils.IsDigit or Utils.IsBoolean accepts it; for example, a missing or
        /// non-numeric ed leaves idEdificio at 0.
        /// </summary>
        public List<DTOInventario> GetL()
        {
            string strEdificio = Context.Request.Query.ed;
            string strPiso = Context.Request.Query.pi;
            string strSala = Context.Request.Query.sa;
            string strLocalCompleto = Context.Request.Query.lcomp;
            string strAbate = Context.Request.Query.pos;
            string strAquisicao = Context.Request.Query.n;

            int idEdificio = 0, idPiso = 0, idSala = 0;
            bool localCompleto = true;
            // Unlike the location ids, aquisicao defaults to -1 and abate to 0; these defaults go
            // to the service unchanged when n or pos is absent or not digits.
            int aquisicao = -1, abate = 0;

            if (Utils.IsDigit(strAquisicao))
            {
                aquisicao = Convert.ToInt32(strAquisicao);
            }

            if (Utils.IsDigit(strAbate))
            {
                abate = Convert.ToInt32(strAbate);
            }
            if (Utils.IsDigit(strEdificio))
            {
                idEdificio = Convert.ToInt32(strEdificio);
            }

            if (Utils.IsDigit(strPiso))
            {
                idPiso = Convert.ToInt32(strPiso);
            }

            if (Utils.IsDigit(strSala))
            {
                idSala = Convert.ToInt32(strSala);
            }

            // localCompleto starts as true, so only a parseable false value in lcomp turns it off.
            if (Utils.IsBoolean(strLocalCompleto))
            {
                localCompleto = Convert.ToBoolean(strLocalCompleto);
            }

            InventarioService invService = new InventarioService();

            return invService.ListarInventarioLocalizacao(idEdificio, idPiso, idSala, localCompleto, aquisicao, abate);
        }
        /// <summary>
        /// A null body or missing permission returns an error message response instead of throwing;
        /// only a failure inside the service call becomes an exception.
        /// </summary>
        public Response MudarLocal(InfoLocal inv)
        {
            if (inv == null)
            {
                return Utils.EnviarMensagemErro("Inventário Nulo");
            }

            CLogin login = new CLogin();
            if (!login.TemAcessoMenu(Context, "Menu Cadastro", "PEditar"))
            {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }

            try
            {
                InventarioService service = new InventarioService();
                // IdErro is passed before the inventory key and the three location ids, in the
                // order the service expects.
                service.CorrigirLocalInventario(inv.IdErro, inv.Pk_Inventario, inv.FK_Edificio, inv.FK_Piso, inv.FK_Sala);

                return Utils.EnviarMensagemSucesso("Processado com Sucesso");
            }
            catch (Exception exc)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", exc);
            }
        }

        /// <summary>
        /// Request body for the location change; Nancy's Bind fills these by property name, so
        /// fields the client leaves out stay 0.
        /// </summary>
        public class InfoLocal
        {
            public int FK_Edificio { get; set; }

            public int FK_Piso { get; set; }

            public int FK_Sala { get; set; }

            public int Pk_Inventario { get; set; }

            public int IdErro { get; set; }
        }
    }
}
