/*
 * Exposes REST routes for reading, adding, editing and deleting value alterations on an inventory
 * item. GetA joins each stored alteration with its code text. Novo and Actualizar run one shared
 * chain of checks: permission, model errors, negative net value, date clashes, acquisition date
 * and full-amortization date. After those checks they save the alteration and ask InvService to
 * recalculate amortizations from the alteration date, and Novo also requires the alteration year
 * to match the selected civil year. Apagar checks a lock, removes the row, recalculates from the
 * removed row's date and writes a log entry, and each call builds its own service objects, so
 * requests share no state.
 */
namespace Dradetix.Controllers {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using InvDAL.DAL;
    using InvDAL.Dto;
    using Nancy;
    using Nancy.ModelBinding;
    using Dradetix.Models;
    using Dradetix.Services;

    // TIPO ALTERAÇÃO
    public class InventarioAlteracaoController : SecureNancyModule {

        public InventarioAlteracaoController() {

            Get["api/inventarioalteracao/{id}"] = x => {

                // x is dynamic, so the route value is converted to int on assignment.
                int id = x.id;
                return Response.AsJson(GetA(id));
            };

            // The {id} segment is not read here; Actualizar takes the key from
            // Pk_InventarioAlteracao in the bound body.
            Put["api/inventarioalteracao/{id}"] = x => {
                var alteracao = this.Bind<CInventarioAlteracao>();
                return Actualizar(alteracao);
            };

            Post["api/inventarioalteracao"] = x => {
                var alteracao = this.Bind<CInventarioAlteracao>();
                return Novo(alteracao);
            };

            Delete["api/inventarioalteracao/{id}"] = x => {
                int id = x.id;
                return Apagar(id);
            };
        }

        /// <summary>
        /// Returns one entry per loaded alteration, in the same order, each with CodigoAlteracao
        /// filled in from the code table through a dictionary keyed by Pk_CodAlteracao.
        /// </summary>
        public List<CInventarioAlteracao> GetA(int id) {
            InventarioService serv = new InventarioService();
            List<I_InventarioAlteracao> lstAlteracoes = serv.CarregaInventarioAlteracao(id).GetList();
            List<I_CodAlteracao> lstcod = serv.CarregaCodigoAlteracao().GetList();
            Dictionary<int, string> diccod = new Dictionary<int, string>();

            // Dictionary.Add throws on a repeated Pk_CodAlteracao, so this only succeeds when the
            // code table has unique keys.
            foreach (var cod in lstcod) {
                diccod.Add(cod.Pk_CodAlteracao, cod.Codigo);
            }
            var result = new List<CInventarioAlteracao>();
            foreach (var iAlteracao in lstAlteracoes) {
                CInventarioAlteracao alteracao = new CInventarioAlteracao(iAlteracao);
                // An alteration whose Fk_CodAlteracao has no match, e.g. 7 when only codes 1 to 3
                // exist, gets an empty code string instead of failing.
                if (diccod.ContainsKey(alteracao.Fk_CodAlteracao)) {
                    alteracao.CodigoAlteracao = diccod[alteracao.Fk_CodAlteracao];
                } else {
                    alteracao.CodigoAlteracao = "";
                }
                result.Add(alteracao);
            }
            return result;
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure returns an error message without
        /// saving; only exceptions raised inside the try become a BadRequest DradetixAppException.
        /// </summary>
        public Response Novo(CInventarioAlteracao inv) {
            if (inv == null) {
                return Utils.EnviarMensagemErro("Valor Nulo");
            }

            var login = new CLogin();
            if (!login.TemAcessoMenu(Context, "Menu Valorização", "PCriar")) {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }

            // RespostaErro returns an empty string when the model has no errors; any other text is
            // sent back unchanged.
            if (inv.RespostaErro() != "") {
                return Utils.EnviarMensagemErro(inv.RespostaErro());
            }

            try {
                InventarioService servdal = new InventarioService();
                // buscar anoatual
                DTOAno anoAtual = servdal.CarregaAnoSelecionado();
                if (anoAtual == null) {
                    return Utils.EnviarMensagemErro("Não há informação relativa ao Ano Civil");
                }

                // Only alterations dated in the selected civil year are accepted on creation;
                // Actualizar does not apply this check.
                if (anoAtual.Ano != inv.Data.Year) {
                    return Utils.EnviarMensagemErro("A Ano da Alteração deve ser igual ao Ano Civil Ativo");
                }
                // GRAVAR ALTERAÇÃO
                InvService serv = new InvService();
                //Alteração deve comparecer em numero positivo
                inv.ValorAlteracao = Utils.Arrendonda2casas( Math.Abs(inv.ValorAlteracao) );
                // buscar as amortizações deste inventário
                List<CAmortizacaoInventario> lstamort = serv.GetAmortizacoes( inv.Fk_Inventario, false );
                // The sign was dropped just above, so -150 and 150 store the same amount and the
                // direction comes from Fk_CodAlteracao; ultimaAmortAnterior is the last entry
                // dated before the alteration, in the order GetAmortizacoes returns them.
                CAmortizacaoInventario ultimaAmortAnterior = lstamort.FindAll(x => x.Data < Utils.ToDate( inv.Data )).LastOrDefault();

                // For a decrease, the previous net value must cover the amount: net 100 with a
                // decrease of 120 gives -20 and is rejected, while 100 and 100 gives 0 and passes.
                // Rounding to six places keeps float residue such as -1e-12 from rejecting an
                // exact match, and with no earlier entry the check is skipped.
                if (ultimaAmortAnterior != null && inv.Fk_CodAlteracao == 3  // 3 - diminuição
                    && Math.Round(ultimaAmortAnterior.ValorLiquido - inv.ValorAlteracao, 6) < 0) {
                    // erro , o valor ficará negativo
                    return Dradetix.Services.Utils.EnviarMensagemErro("O valor da alteração é inválido, pois o valor ficará negativo.");
                }

                // Its NumInventario, Data and DataAmortizTotal feed the messages and date checks
                // below.
                I_Inventario inventario = servdal.CarregaInventarioPorPk(inv.Fk_Inventario );
                // Kept as the start date handed to the recalculation once the alteration is saved.
                DateTime? data = inv.Data;

                // se existirem datas depois de amortizações infor então erro
                if (lstamort.Count > 0) {
                    // Two entries on the same date are not allowed for one inventory item.
                    if (lstamort.Exists(y => y.Data == inv.Data)) {
                        return Dradetix.Services.Utils.EnviarMensagemErro("O inventário nº (" + inventario.NumInventario + ") já tem uma amortização com a mesma data");
                    }
                    // Rejects the alteration when a later entry of type Alteração with zero
                    // amortization already exists, so alterations can only be added after the
                    // latest such entry.
                    if (lstamort.Exists(y => y.Data > inv.Data && y.TipoStr == "Alteração" && y.ValorAmortizacao==0)) {
                        return Dradetix.Services.Utils.EnviarMensagemErro("O inventário nº (" + inventario.NumInventario + ") já tem uma amortização com data inferior");
                    }
                }

                // The alteration date may equal the acquisition date but not precede it.
                if (inv.Data < inventario.Data) {
                    return Dradetix.Services.Utils.EnviarMensagemErro("A Data de Alteração deve ser Superior ou igual à Data de Aquisição");
                }


                // When a full-amortization date is set, the alteration must fall strictly before
                // it, so a date equal to it is rejected.
                if (inventario.DataAmortizTotalHasValue) {
                    if (inv.Data >= inventario.DataAmortizTotal) {
                        return Dradetix.Services.Utils.EnviarMensagemErro("A Data de Alteração deve ser inferior à Data de Amortização do valor total");
                    }
                }

                // calcular a taxa em % com base na vida util indicada
                if (inv.TaxaAmortisacao > 100) {
                    // limitar a 100% mesmo
                    inv.TaxaAmortisacao = 100;
                }
                // The stored rate always comes from VidaUtil, overriding the rate that was sent:
                // VidaUtil 4 gives 25, VidaUtil 3 gives 33.33…, and 0 gives 0, which also avoids a
                // division by zero.
                if (inv.VidaUtil == 0) {
                    inv.TaxaAmortisacao = 0;
                } else {
                    inv.TaxaAmortisacao = (100d / inv.VidaUtil);
                }

                // Novo passes 0 as the key where Actualizar passes Pk_InventarioAlteracao, and the
                // date goes through Utils.ToDate.
                servdal.GravaInventarioAlteracao(0, inv.Fk_Inventario, inv.Fk_CodAlteracao, Utils.ToDate(inv.Data),
                   inv.ValorAlteracao, inv.VidaUtil, inv.TaxaAmortisacao, Context.CurrentUser.UserName); // Pk_Novo

                var mes = DateTime.Today.Month;
                var ano = DateTime.Today.Year;
                // The recalculation runs after the save, so it sees the new alteration; it
                // receives today's year and month plus the alteration date.
                serv.GravaNovasAmortizacoes(ano, mes, inv.Fk_Inventario, Context.CurrentUser.UserName, "LOG_RECALCULO_AMORTIZACOES_ALTERACAO_PAT", data);

                return Utils.EnviarMensagemSucesso("Processado com Sucesso");
            } catch (Exception exc) {
                // The caught exception is kept as the inner exception of the BadRequest.
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", exc);
            }
        }

        /// <summary>
        /// Runs the same chain as Novo without the civil-year check, and its date-clash checks
        /// ignore entries on the edited row's stored date.
        /// </summary>
        public Response Actualizar(CInventarioAlteracao inv) {
            if (inv == null) {
                return Utils.EnviarMensagemErro("Valor Nulo");
            }

            var login = new CLogin();
            if (!login.TemAcessoMenu(Context, "Menu Valorização", "PEditar")) {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }

            if (inv.RespostaErro() != "") {
                return Utils.EnviarMensagemErro(inv.RespostaErro());
            }

            try {
                // GRAVAR ALTERAÇÃO
                var serv = new InvService();
                inv.ValorAlteracao = Utils.Arrendonda2casas(Math.Abs(inv.ValorAlteracao));
                // buscar as amortizações deste inventário
                var lstamort = serv.GetAmortizacoes(inv.Fk_Inventario, false);
                var ultimaAmortAnterior = lstamort.FindAll(x => x.Data < Utils.ToDate(inv.Data)).LastOrDefault();

                if (ultimaAmortAnterior != null && inv.Fk_CodAlteracao == 3  // 3 - diminuição
                    && Math.Round(ultimaAmortAnterior.ValorLiquido - inv.ValorAlteracao, 6) < 0) {
                    // erro , o valor ficará negativo
                    return Dradetix.Services.Utils.EnviarMensagemErro("O valor da alteração é inválido, pois o valor bruto ficará a negativo.");
                }

                var servdal = new InventarioService();
                I_Inventario inventario = servdal.CarregaInventarioPorPk(inv.Fk_Inventario);
                DateTime? data = inv.Data;

                // se existirem datas depois de amortizações infor então erro
                if (lstamort.Count > 0) {
                    // The existing list still holds the row being edited, with its own entry at its
                    // stored date: that entry is no clash.
                    var original = new InvDAL.DAL.I_InventarioAlteracao(inv.Pk_InventarioAlteracao);
                    // For example, moving an alteration to a new date passes even though its old
                    // entry is still in lstamort at the old date.
                    if (lstamort.Exists(y => y.Data == inv.Data && y.Data != original.Data)) {
                        return Dradetix.Services.Utils.EnviarMensagemErro("O inventário nº (" + inventario.NumInventario + ") já tem uma amortização com a mesma data");
                    }
                    if (lstamort.Exists(y => y.Data > inv.Data && y.Data != original.Data && y.TipoStr == "Alteração" && y.ValorAmortizacao == 0)) {
                        return Dradetix.Services.Utils.EnviarMensagemErro("O inventário nº (" + inventario.NumInventario + ") já tem uma amortização com data inferior");
                    }
                }

                if (inv.Data < inventario.Data) {
                    return Dradetix.Services.Utils.EnviarMensagemErro("A Data de Alteração deve ser Superior ou igual à Data de Aquisição");
                }

                if (inventario.DataAmortizTotalHasValue) {
                    if (inv.Data >= inventario.DataAmortizTotal) {
                        return Dradetix.Services.Utils.EnviarMensagemErro("A Data de Alteração deve ser inferior à Data de Amortização do valor total");
                    }
                }

                // calcular a taxa em % com base na vida util indicada
                if (inv.TaxaAmortisacao > 100) {
                    // limitar a 100% mesmo
                    inv.TaxaAmortisacao = 100;
                }
                if (inv.VidaUtil == 0) {
                    inv.TaxaAmortisacao = 0;
                } else {
                    inv.TaxaAmortisacao = (100d / inv.VidaUtil) ;
                }

                // Makes the same call as Novo, but with the row's own key instead of 0.
                servdal.GravaInventarioAlteracao(inv.Pk_InventarioAlteracao, inv.Fk_Inventario, inv.Fk_CodAlteracao, Utils.ToDate(inv.Data),
                    inv.ValorAlteracao, inv.VidaUtil, inv.TaxaAmortisacao, Context.CurrentUser.UserName); // Pk_Novo

                var mes = DateTime.Today.Month;
                var ano = DateTime.Today.Year;
                // The recalculation starts from the new date held in data.
                serv.GravaNovasAmortizacoes(ano, mes, inv.Fk_Inventario, Context.CurrentUser.UserName, "LOG_RECALCULO_AMORTIZACOES_ALTERACAO_PAT", data);

                return Utils.EnviarMensagemSucesso("Processado com Sucesso");
            } catch (Exception exc) {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", exc);
            }
        }

        /// <summary>
        /// Requires PApagar; unlike Novo and Actualizar, every exception here is caught and turned
        /// into a generic error message rather than a BadRequest exception.
        /// </summary>
        public Response Apagar(int id) {
            var login = new CLogin();
            if (!login.TemAcessoMenu(Context, "Menu Valorização", "PApagar")) {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }
            // idinv comes from the query string and is used only in the log text; when it is
            // absent, the log records the Parametro inválido text instead.
            string idInv = Context.Request.Query.idinv;
            if (idInv == null) {
                idInv = "Parametro inválido";
            }
            try {
                var serv = new InvDAL.DAL.InventarioService();
                // PodeApagarLinhaAlteracao decides whether the row is blocked for its civil year;
                // a blocked row is left untouched.
                if (!serv.PodeApagarLinhaAlteracao(id)) {
                    return Utils.EnviarMensagemErro("Não pode remover esta Linha de alteração porque está Bloqueada no Ano Civil");
                }

                // Built from id before ApagarInventarioAlteracao runs, so its Data and
                // Fk_Inventario describe the row as it was before removal.
                var inv = new InvDAL.DAL.I_InventarioAlteracao(id);
                serv.ApagarInventarioAlteracao(id);

                // The recalculation is skipped when the row is flagged IsNew or its Data equals
                // the fixed value tested here.
                if (!inv.IsNew && inv.Data != new DateTime(1900, 1, 1)) {
                    //ok verificar se existem alterações de valorização e gerar reclauclo de valores amortizados
                    DateTime? data = Utils.ToDate(inv.Data);

                    var servInv = new InvService();
                    var mes = DateTime.Today.Month;
                    var ano = DateTime.Today.Year;
                    servInv.GravaNovasAmortizacoes(ano, mes, inv.Fk_Inventario, Context.CurrentUser.UserName, "LOG_RECALCULO_AMORTIZACOES_ALTERACAO_PAT", data);
                }

                var log = new InvDAL.DAL.ServicoLog();
                // Logged only after a successful delete; the detail text is built by
                // concatenation, so an idinv of 42 gives [{IdInventario:42}].
                log.RegistarLog("INVENTARIO LINHA ALTERACAO", id, "[{IdInventario:" + idInv + "}]", "", Context.CurrentUser.UserName);

                return Utils.EnviarMensagemSucesso("Processado com Sucesso");
            }
            catch {
                return Utils.EnviarMensagemErro("Erro ao Processar Pedido");
            }
        }
    }
}
