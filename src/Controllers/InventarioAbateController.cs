/*
 * Reads and saves the write-off record of an inventory item. The update path validates the
 * request, then rejects items that already have a write-off or a depreciation on the same date. It
 * stores the write-off and then has InvService recompute depreciation for the item from the
 * current year and month.
 */
using System;
using System.Web;
using Nancy.ModelBinding;
using Dradetix.Models;
using Dradetix.Services;
using Nancy;

namespace Dradetix.Controllers
{
    public class InventarioAbateController : SecureNancyModule
    {
        public InventarioAbateController()
        {
            Get["api/inventarioabate/{id}"] = x =>
            {
                // Passes the route id to CarregaInventarioAbate and wraps the result in
                // CInventarioAbate.
                return Response.AsJson(GetA((int)x.id), HttpStatusCode.OK);
            };

            Put["api/inventarioabate/{id}"] = x =>
            {
                // Pk_InventarioAbate and Fk_Inventario come from the body; the {id} route segment
                // is not read.
                var inventarioAbate = this.Bind<CInventarioAbate>();
                return Actualizar(inventarioAbate);
            };
        }


        public CInventarioAbate GetA(int id)
        {
            InvDAL.DAL.InventarioService serv = new InvDAL.DAL.InventarioService();
            return new CInventarioAbate(serv.CarregaInventarioAbate(id));
        }


        public Response Actualizar(CInventarioAbate inv)
        {
            if (inv == null)
            {
                return Utils.EnviarMensagemErro("Valor Nulo", null, HttpStatusCode.BadRequest);
            }
            Dradetix.Models.CLogin login = new CLogin();
            if (!login.TemAcessoMenu(Context, "Menu Valorização", "PEditar"))
            {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }

            //validações 
            if (inv.RespostaErro() != "")
            {
                return Utils.EnviarMensagemErro(inv.RespostaErro());
            }
            // An item key of 0 is rejected after field validation and before any service call.
            if (inv.Fk_Inventario == 0)
            {
                return Utils.EnviarMensagemErro("O Identificador (" + inv.Fk_Inventario + ") do 'Bem' não é válido");
            }

            try
            {
                InvDAL.DAL.InventarioService serv = new InvDAL.DAL.InventarioService();

                var inventario = serv.CarregaInventarioPorPk(inv.Fk_Inventario);

                InvService servInv = new InvService();
                // Checks the amortization list, fetched with false as the second argument, for any
                // entry typed "Abate" and for any entry with the requested date. Either one stops
                // the save.
                var listaAmortizacoes = servInv.GetAmortizacoes(inv.Fk_Inventario, false);

                // Keeps the date as received, for the recalculation call after the save.
                DateTime? dataOriginal = inv.Data;
                if (listaAmortizacoes.Count > 0)
                {
                    if (listaAmortizacoes.Exists(y => y.Tipo == "Abate"))
                    {
                        return Utils.EnviarMensagemErro("O inventário nº (" + inventario.NumInventario + ") já tem um abate gravado");
                    }
                    if (listaAmortizacoes.Exists(y => y.Data == inv.Data))
                    {
                        return Utils.EnviarMensagemErro("O inventário nº (" + inventario.NumInventario + ") já tem uma amortização com a mesma data");
                    }
                }

                // Rejects a write-off dated before the item's own date.
                if(inv.Data < inventario.Data)
                {
                    return Utils.EnviarMensagemErro("A Data de Abate Não é Válida");
                }

                //gravar

                serv.GravaInventarioAbate(inv.Pk_InventarioAbate, inv.Fk_Inventario, inv.Fk_CodAbate, Utils.ToDate(inv.Data), inv.Receita, inv.ClassificacaoReceita, inv.Fk_MotivoAbate, Context.CurrentUser.UserName);

                InvService servRecalculo = new InvService();
                // Runs only after GravaInventarioAbate has returned, passing the current year and
                // month, the log tag and the request's date.
                servRecalculo.GravaNovasAmortizacoes(DateTime.Today.Year, DateTime.Today.Month, inv.Fk_Inventario, Context.CurrentUser.UserName, "LOG_RECALCULO_AMORTIZACOES_ABATES", dataOriginal);//vai recalcular este e os posteriores

                return Utils.EnviarMensagemSucesso("Processado com Sucesso");
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by the recalculation after the save, becomes
                // a BadRequest DradetixAppException that keeps the original as inner.
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Pedido", ex);

            }

        }
    }
}
