/*
 * Duplicates an existing inventory record a requested number of times through a POST endpoint. The
 * request body is bound to a CInventario, and the copy count is read from the n query parameter.
 * Before InvService.DuplicaInventario does the copying under the current user's name, the code
 * checks the record's dates, the user's create permission on the registry menu and the first
 * amortization entry's useful life. All of this runs under one static lock, and service failures
 * are rethrown as a BadRequest application exception.
 */
using System;
using InovarMais.Core;
using Nancy;
using Nancy.ModelBinding;
using System.Linq;
using Dradetix.Models;
using Dradetix.Services;
using SubSonic;
using InvDAL.DAL;
using System.Data;

namespace Dradetix.Controllers
{
    public class DuplicaInvController : SecureNancyModule
    {
        /// <summary>
        /// This lock is static, so it is shared by every instance, and duplication requests in this
        /// process run one at a time.
        /// </summary>
        private static readonly object sem = new object();

        public DuplicaInvController()
        {
            Post["api/duplicainv"] = x =>
            {
                CInventario inv = this.Bind();
                return Novo(inv);
            };
        }



        public Response Novo(CInventario inv)
        {
            lock (sem)
            {

                DataTable dtCount;
                // The inventory table is counted twice in a row. If the second count is higher,
                // another insert landed in between, and the request is refused with a retry
                // message.
                dtCount = DB.Select(SubSonic.Aggregate.Count(I_Inventario.Columns.Pk_Inventario)).From(I_Inventario.Schema).ExecuteDataSet().Tables[0];

                Int32 totalBefore = 0;

                if (dtCount.Rows.Count > 0) totalBefore = Convert.ToInt32(dtCount.Rows[0][0]);
                dtCount = DB.Select(SubSonic.Aggregate.Count(I_Inventario.Columns.Pk_Inventario)).From(I_Inventario.Schema).ExecuteDataSet().Tables[0];
                Int32 totalAfter = 0;
                if (dtCount.Rows.Count > 0) totalAfter = Convert.ToInt32(dtCount.Rows[0][0]);

                if (totalAfter > totalBefore) return Utils.EnviarMensagemErro("Existe outro processo a executar a mesma tarefa. Por favor Tente mais tarde.");

                if (inv == null)
                    return Utils.EnviarMensagemErro("Valor Nulo");


                CLogin login = new CLogin();

                if (!login.TemAcessoMenu(this.Context, "Menu Cadastro", "PCriar"))
                    return Utils.EnviarMensagemErro("Não tem permissões");

                Int32 qt = 0;

                // n must be all digits. For example, n=3 gives three copies, while n=abc or n=0
                // leave qt at 0 and return the no-records message. A digit string beyond Int32
                // range makes Convert.ToInt32 throw outside the try block.
                string qtStr = Request.Query["n"];
                if (qtStr == null)
                {
                    return Utils.EnviarMensagemErro("Nenhum registo duplicado");
                }
                else
                {
                    if (Utils.IsDigit(qtStr))
                        qt = Convert.ToInt32(qtStr);
                }

                if (qt == 0)
                {
                    return Utils.EnviarMensagemErro("Nenhum registo duplicado");
                }

                // CheckDatas records any date problem, and RespostaErro returns it as text. An
                // empty string means the dates passed.
                inv.CheckDatas();

                if (inv.RespostaErro() != "")
                    return Utils.EnviarMensagemErro(inv.RespostaErro());
                try
                {

                    InvService servInv = new InvService();
                    // verificar os anos de vida util
                    Int32 anoVidaUtil = 0;
                    // Only the first amortization entry is considered. A useful life outside 0 to
                    // 100, say 120, is passed on as 0.
                    if (inv.LstAmortizacao.Count > 0)
                    {
                        CAmortizacaoInventario amortizacao = inv.LstAmortizacao.First<CAmortizacaoInventario>();
                        if (amortizacao.VidaUtil >= 0 && amortizacao.VidaUtil <= 100)
                        {
                            anoVidaUtil = amortizacao.VidaUtil;
                        }
                    }


                    // A false result is reported as the source record having been removed or not
                    // existing.
                    if (!servInv.DuplicaInventario(inv.Pk_Inventario, qt, inv.FK_Edificio,inv.FK_Piso,inv.FK_Sala,anoVidaUtil, inv.LstAmortizacao, Context.CurrentUser.UserName))
                        return Utils.EnviarMensagemErro("Item Removido ou não existente");

                    return Utils.EnviarMensagemSucesso("Processado com Sucesso");
                }
                catch (Exception ex)
                {
                    // Any exception from the service is wrapped, so the caller gets BadRequest
                    // with the original exception kept as the inner one.
                    throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", ex);
                }
            }
        }
    }
}
