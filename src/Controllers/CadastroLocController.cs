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

        public List<DTOInventario> GetL()
        {
            string strOrdered = Context.Request.Query.ed;
            string strPage = Context.Request.Query.pi;
            string strRegistosPP = Context.Request.Query.sa;
            string strFiltro = Context.Request.Query.lcomp;
            string strPesquisa = Context.Request.Query.pos;
            string strNome = Context.Request.Query.n;

            int inOrdered = 0, inPage = 0, inRegistosPP = 0;
            bool boAll = true;
            int idEdificio = -1, idPiso = 0;

            if (Utils.IsDigit(strNome))
            {
                idEdificio = Convert.ToInt32(strNome);
            }

            if (Utils.IsDigit(strPesquisa))
            {
                idPiso = Convert.ToInt32(strPesquisa);
            }
            if (Utils.IsDigit(strOrdered))
            {
                inOrdered = Convert.ToInt32(strOrdered);
            }

            if (Utils.IsDigit(strPage))
            {
                inPage = Convert.ToInt32(strPage);
            }

            if (Utils.IsDigit(strRegistosPP))
            {
                inRegistosPP = Convert.ToInt32(strRegistosPP);
            }

            if (Utils.IsBoolean(strFiltro))
            {
                boAll = Convert.ToBoolean(strFiltro);
            }

            InventarioService fs = new InventarioService();

            return fs.ListarInventarioLocalizacao(inOrdered, inPage, inRegistosPP, boAll, idEdificio, idPiso);
        }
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
                service.CorrigirLocalInventario(inv.IdErro, inv.Pk_Inventario, inv.FK_Edificio, inv.FK_Piso, inv.FK_Sala);

                return Utils.EnviarMensagemSucesso("Processado com Sucesso");
            }
            catch (Exception exc)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", exc);
            }
        }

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
