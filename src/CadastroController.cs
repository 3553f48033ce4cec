/*
 * Serves the asset register's HTTP API: listing, reading, creating, updating and deleting
 * inventory items, assigning managers, and running depreciation (amortização) recalculations and
 * spreadsheet imports. The constructor only maps routes to methods. Each method checks rights
 * through CLogin (menu rights and profiles) and, for item edits, OcorrenciasService, then
 * delegates to InventarioService or InvService. Methods that set the static
 * InvService.EstaAGravarAmortizacoes flag for a run refuse to start while it is already set. Each
 * Excel import takes two calls: one parses and validates the sheet and returns rows, and a second
 * receives those rows back and writes them.
 */
using InovarMais.Core.Extensions.Data;
using Dradetix.Helpers;
using Dradetix.Models;
using Dradetix.Services;
using Dradetix.Services.SNC;
using InvDAL.DAL;
using InvDAL.Dto;
using Nancy;
using Nancy.ModelBinding;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Dradetix
{
    /// <summary>
    /// Nancy module whose constructor registers every route. The handler methods read Context,
    /// Request and Context.CurrentUser, so they only make sense while a request is being handled.
    /// Many of them cast CurrentUser to UserIdentity to read TipoUtilizador, and they pass its
    /// UserName as the author recorded by the services and audit logs.
    /// </summary>
    public class CadastroController : SecureNancyModule
    {
        /// <summary>
        /// Static, so one lock object is shared by every instance of this module in the process.
        /// Novo holds it from reading the last inventory number until the new item and any copies
        /// are saved. Two creations handled by this process therefore cannot both read the same
        /// last number.
        /// </summary>
        static object sem = new object();
        public CadastroController()
        {
            // The list endpoint takes all its filters from the query string, not the route.
            // GetCadastro parses them and applies defaults when they are missing.
            Get["api/cadastro"] = x =>
            {
                return Response.AsJson(GetCadastro());
            };


            // The route capture is converted to int and used as the inventory key. GetCadastroId
            // returns null when the caller is not a valid user, and that null is what gets
            // serialized.
            Get["api/cadastro/{id}"] = x =>
            {
                int id = (int)x.id;
                return Response.AsJson(GetCadastroId(id));
            };


            // The route id is not read. The item to update is identified by Pk_Inventario inside
            // the bound body, so the body decides which record changes.
            Put["api/cadastro/{id}"] = x =>
            {
                var inv = this.Bind<CInventario>();              
                return Actualizar(inv);
            };

            // Creates an item from the body. Novo also reads the query key n as the number of
            // extra copies to create from the saved item.
            Post["api/cadastro"] = x =>
            {

                var inv = this.Bind<CInventario>();
                return Novo(inv);
            };

            // The route id is the inventory key to delete. Permission and blocking checks happen
            // in Apagar before anything is removed.
            Delete["api/cadastro/{id}"] = x =>
            {
                int id = (int)x.id;
                return Apagar(id);
            };

            // Range deletion takes an IntervaloNumeros body. In ApagarPorIntervalo only callers
            // holding the SUPERVISOR profile get past the profile check.
            Post["api/cadastro/removerInt"] = x =>
            {                             
                var IntervaloNumeros = this.Bind<IntervaloNumeros>();
                return ApagarPorIntervalo(IntervaloNumeros);
            };

            // Starts a recalculation of the amortizations of all items. It needs no body and is
            // guarded by the shared batch flag.
            Post["api/cadastro/recalcular/gravarAmortizacoes/inovar"] = x =>
            {
                return RecalcularGravarAmortizacoes();
            };

            // Runs the month-level job for the year and month in the AnoMes body.
            // GravarAmortizacoes rejects years outside 1900–2200 and months outside 1–12.
            Post["api/cadastro/recalcular/amortizacoes/mensal"] = x =>
            {
                var dados = this.Bind<AnoMes>();
                return GravarAmortizacoes(dados.Ano, dados.Mes);
            };

            // CInfo carries the item key in Id and an optional new useful life in Valor. Valor is
            // only applied when it lies in 0..100, but the recalculation runs either way.
            Post["api/cadastro/recalcular/gravarAmortizacoes/individual"] = x =>
            {
                CInfo Info = this.Bind<CInfo>();
                return RecalcularGravarAmortizacoesIndividual(Info);
            };

            // Runs the bulk completion step behind AmortizacoesGravadasAtualizacao and reports its
            // boolean outcome as success or error.
            Get["api/cadastro/verifica/amortizacoesGravadas"] = x =>
            {
                return AmortizacoesGravadas();
            };

            // Recomputes useful life for the register through InvService.GravaVidaUtil. Unlike the
            // amortization runs, it does not touch the batch flag.
            Post["api/cadastro/recalcular/gravarVidaUtil/inovar"] = x =>
            {
                return RecalcularVidaUtil();
            };
            
            
            // Second step of the useful-life import. The body is expected to be the row list
            // returned by the spreadsheet load endpoint, sent back after review.
            Post["api/cadastro/recalcular/gravarAmortizacoes/VidaUtil/inovar"] = x =>
            {
                var dados = this.Bind<List<InventarioVidaUtil>>();
                return RecalcularGravarAmortizacoesVidaUtilPorExcel(dados);
            };

            // Assigns one manager to the items found at a building, floor and room, all of which
            // come from the ResponsavelLocal body.
            Post["api/cadastro/aplicar/responsavel/local"] = x =>
            {
                var dados = this.Bind<ResponsavelLocal>();
                return AplicaResponsavelAosBensNoLocal(dados);
            };

            // First step of the useful-life import. It parses the uploaded workbook and returns
            // validated rows without writing anything.
            Post["api/cadastro/carregar/BensVidaUtil/excel"] = x =>
            {
                return GetDadosGravarAmortizacoesVidaUtilPorExcel();
            };

            // Assigns one manager to an explicit list of item keys (LstIdsInv in the body).
            Post["api/cadastro/aplicar/responsavel/listabens"] = x =>
            {
                var dados = this.Bind<ResponsavelLocal>();
                return AplicaResponsavelAosBens(dados);
            };

            // The id here is the key of a single amortization line, not of an inventory item.
            Delete["api/cadastro/apagaAmortizacao/{id}"] = x =>
            {
                int id = (int)x.id;
                return ApagarAmortizacao(id);
            };


            // Saves one amortization line from the body. This route passes false as the
            // manual-change flag, so the saved line is not marked as a manual edit.
            Post["api/cadastro/gravarAmortizacao/individual"] = x =>
            {
                var Amortizacao = this.Bind<CAmortizacaoInventario>();
                return GravaAmortizacaoIndividual(Amortizacao, false);
            };


            // Returns the write-off and amortization inconsistencies that ContabilidadeSNC finds
            // for the currently selected year.
            Get["api/cadastro/verifica/ErrosAbatesAmortizacoes"] = x =>
            {
                return GetValidacaoErrosAbatesAmortizacoes();
            };

            // The body is the error list from the validation endpoint. The amortization lines of
            // all items are flattened into one list, and only those flagged Gravar are saved, with
            // AlteracaoManual forced to false.
            Post["api/cadastro/gravarAmortizacao/Lista"] = x =>
            {
                var dados = this.Bind<List<InventarioErrosAmortizacao>>();
                var dadosAmortizacoes = dados.SelectMany(y => y.LstAm).ToList().FindAll(y => y.Gravar);
                return GravaAmortizacaoLista(dadosAmortizacoes, false);
            };

            // First step of the write-off import. It parses and checks the workbook and returns
            // InvAbate rows without writing anything.
            Post["api/cadastro/carregar/BensAbater/excel"] = x =>
            {
                return GetDadosGravarAbatesPorExcel();
            };
            // Second step of the write-off import. It receives the reviewed rows, re-checks each
            // one against the store and saves the valid ones.
            Post["api/cadastro/recalcular/abates/lista"] = x =>
            {
                var dados = this.Bind<List<InvAbate>>();
                return RecalcularGravarAbatesPorExcel(dados);
            };
        }


        /// <summary>
        /// lista
        /// </summary>       
        /// <returns></returns>
        public List<DTOInventario> GetCadastro()
        {
            // Every filter is an optional query parameter. A missing or malformed value falls back
            // to the default declared below instead of failing the request.
            string n = Context.Request.Query["n"];
            string pos = Context.Request.Query["pos"];
            string search = Context.Request.Query["search"];
            string ab = Context.Request.Query["ab"];
            string pdata = Context.Request.Query["pdata"];
            string di = Context.Request.Query["di"];
            string df = Context.Request.Query["df"];
            string pnumero = Context.Request.Query["pnumero"];
            string ni = Context.Request.Query["ni"];
            string nf = Context.Request.Query["nf"];
            string gestor = Context.Request.Query["gestor"];
            // These are the values passed to ListarInventarioAvancado when the matching parameter
            // is absent: -1 for AQUISICAO and both number bounds, 0 for ABATE. How the query
            // treats them is decided in that method.
            int AQUISICAO = -1;
            int ABATE = 0;
            bool CLASSIFICACAO_EXECTO = false;
            bool PESQUISAR_POR_DATA = false;
            // Both dates default to now, but they only take effect when PESQUISAR_POR_DATA is
            // still true after the check further down.
            DateTime DATA_INICIAL = DateTime.Now;
            DateTime DATA_TERMINO = DateTime.Now;
            bool NUMERO_EXECTO = false;
            int NUM_INV_INICIAL = -1;
            int NUM_INV_TERMINO = -1;
            if (Utils.IsDigit(n)) { AQUISICAO = Convert.ToInt32(n); }
            if (Utils.IsDigit(pos)) { ABATE = Convert.ToInt32(pos); }
            if (search == null) { search = ""; }
            if (Utils.IsBoolean(ab)) { CLASSIFICACAO_EXECTO = Convert.ToBoolean(ab); }
            if (Utils.IsBoolean(pdata)) { PESQUISAR_POR_DATA = Convert.ToBoolean(pdata); }
            // Every double quote is removed before the date check, so a value sent as "2000-01-31"
            // with quotes is read as 2000-01-31.
            if (di != null)
                di = di.Replace("\"", "");
            if (df != null)
                df = df.Replace("\"", "");
            // The date filter stays on only when pdata parses as true and both dates pass the
            // yyyy-MM-dd check. If either date is missing or malformed, the flag is forced off and
            // the range is ignored instead of rejected. Only the first ten characters are
            // converted, which drops anything after the date.
            if ((Utils.IsDate(di, "yyyy-MM-dd") && Utils.IsDate(df, "yyyy-MM-dd")) && PESQUISAR_POR_DATA)
            {
                DATA_INICIAL = Convert.ToDateTime(di.Substring(0, 10));
                DATA_TERMINO = Convert.ToDateTime(df.Substring(0, 10));
            }
            else { PESQUISAR_POR_DATA = false; }
            // Exact-number mode is set to true on every call. Unlike CLASSIFICACAO_EXECTO, it is
            // not read from the query string.
            NUMERO_EXECTO = true;
            if (Utils.IsDigit(ni)) { NUM_INV_INICIAL = Convert.ToInt32(ni); }
            if (Utils.IsDigit(nf)) { NUM_INV_TERMINO = Convert.ToInt32(nf); }

            var srv = new InventarioService();

            // ******************
            // Validar se tem um perfil que lhe permite ver os dados
            var objLogin = new CLogin();
            // An invalid login gets an empty list with a normal response, not an error status.
            var user = objLogin.Valido(Context);
            if (user == null) return new List<DTOInventario>();
            objLogin.PK_Utilizador = user.PK_Utilizador;
            // The profile names collected here are passed on to decide which returned items the
            // caller may modify.
            var LstPerfisAcesso = objLogin.GetPerfisAcessos(user);
            // ****************** 
            // Filtrar por responsável 
            List<int> filtroResponsavel = null;
            // gestor is matched as a name prefix (LIKE gestor%) against I_Responsavel and turned
            // into a list of manager keys. If no manager matches, filtroResponsavel stays null,
            // which is the same value passed when gestor is absent.
            if (!String.IsNullOrEmpty(gestor))
            {
                var LstResponsaveis = InvDAL.DAL.DB.Select(I_Responsavel.Columns.Pk_Responsavel)
                    .From(I_Responsavel.Schema)
                    .Where(I_Responsavel.Columns.Nome).Like(gestor + "%")
                    .ExecuteDataSet().Tables[0];

                if (LstResponsaveis.Rows.Count > 0)
                {
                    filtroResponsavel = LstResponsaveis.ColumnAsList<int>(I_Responsavel.Columns.Pk_Responsavel);
                }
            }
            // The second-to-last argument is a fixed null. The last one is the optional
            // manager-key list built above.
            var LstInventario = srv.ListarInventarioAvancado(search, AQUISICAO, ABATE, CLASSIFICACAO_EXECTO, PESQUISAR_POR_DATA, DATA_INICIAL, DATA_TERMINO, NUMERO_EXECTO, NUM_INV_INICIAL, NUM_INV_TERMINO,null, filtroResponsavel);

            // ******************
            // Validar se pode modificar os dados
            var objOcorrencias = new OcorrenciasService();
            // Only the key and the manager are copied into CInventario objects, because those two
            // fields are all this method gives to GetInventarioQuePodeMexer.
            var ListInv = new List<CInventario>();
            foreach (var inv in LstInventario)
            {
                ListInv.Add(new CInventario
                {
                    Pk_Inventario = inv.Pk_Inventario,
                    Fk_Responsavel = inv.Fk_Responsavel
                });
            }
            // GetInventarioQuePodeMexer returns the keys the user may modify, given the user key
            // and profile names. Items missing from that result are still returned, with PodeMexer
            // set to false. The list is never narrowed; only the flag changes.
            var LstIdInvPosso = objOcorrencias.GetInventarioQuePodeMexer(ListInv, user.PK_Utilizador, LstPerfisAcesso.Select(x => x.NomePerfil).ToList());
            foreach (DTOInventario inv in LstInventario)
            {
                if (!LstIdInvPosso.Contains(inv.Pk_Inventario))
                {
                    inv.PodeMexer = false;
                }
            }
            // ******************

            return LstInventario;
        }

        /// <summary>
        /// consulta
        /// </summary>       
        /// <returns></returns>
        public CInventario GetCadastroId(int id)
        {
            // Without a valid user the method returns null before loading anything.
            var objLogin = new CLogin();
            var user = objLogin.Valido(Context);
            if (user == null)
                return null;
            objLogin.PK_Utilizador = user.PK_Utilizador;
            var LstPerfisAcesso = objLogin.GetPerfisAcessos(user);

            var srv = new InvService();
            // Loads the full item, passing today's date as the reference date argument of
            // CarregaInventario.
            var inv = srv.CarregaInventario(id, true, DateTime.Today, false);

            // ******************
            // Validar se pode modificar os dados
            var objOcorrencias = new OcorrenciasService();
            // Applies the same edit-rights check as the list endpoint, on a one-element list. The
            // loaded item is returned either way, with PodeMexer cleared when the user may not
            // modify it.
            var LstIdInvPosso = objOcorrencias.GetInventarioQuePodeMexer(new List<CInventario> { inv }, user.PK_Utilizador, LstPerfisAcesso.Select(x => x.NomePerfil).ToList());
            if (!LstIdInvPosso.Contains(inv.Pk_Inventario))
            {
                inv.PodeMexer = false;
            }
            // ******************

            return inv;
        }

        public Response Novo(CInventario inv)
        {
            // Read once at the start. This setting decides whether an empty ContaSNC is filled
            // from the classification and whether the inventory-number availability check runs.
            var EstaAUsarProgContabilidade = ApplicationHelper.UsaProgramaContabilidade();
            if (inv == null)
            {
                return Utils.EnviarMensagemErro("Inventário Nulo", null, HttpStatusCode.BadRequest);
            }
            // Verificar permissões
            var objLogin = new CLogin();
            // Creating an item needs the PCriar right on the cadastro menu. No profile or per-item
            // check follows, because the item does not exist yet.
            var Autorizado = objLogin.TemAcessoMenu(Context, "Menu Cadastro", "PCriar");
            if (!Autorizado)
            {
                return Utils.EnviarMensagemErro("Não tem permissões", null, HttpStatusCode.BadRequest);
            }
            // The checks run in this order: classification present, then the object's own
            // RespostaErro. The first failure is the one the client sees.
            if (inv.Fk_ClassificacaoInventario == 0)
            
                return Utils.EnviarMensagemErro("Indique a Classificação do Inventário", null, HttpStatusCode.BadRequest);
            // RespostaErro is called twice, once to test and once for the message. An empty string
            // means the object passed its own rules.
            if (inv.RespostaErro() != "")
            
                return  Utils.EnviarMensagemErro(inv.RespostaErro(), null, HttpStatusCode.BadRequest);

            // CheckDatas runs before the date rules below, so they see any changes it makes to
            // inv.
            inv.CheckDatas();

            var contabilidadeSNC = new ContabilidadeSNC();
            // When a total-depreciation date is given, it must not fall before the acquisition
            // date. If a write-off code is set, it must also fall strictly before the write-off
            // date. So with acquisition on day D and write-off on day W, any date from D up to the
            // day before W passes.
            if (inv.DataAmortizTotal != null)
            {
                if (inv.Abate.Fk_CodAbate > 0)
                {
                    if (inv.DataAmortizTotal >= inv.Abate.Data)
                        return Utils.EnviarMensagemErro("Não é possivel aplicar a data de amortização total porque a data tem que ser inferior à data do Abate", null, HttpStatusCode.BadRequest);
                }
                if (inv.DataAmortizTotal < inv.Data)
                    return Utils.EnviarMensagemErro("A Data de amortização total tem que ser superior ou igual à data de aquisição", null, HttpStatusCode.BadRequest);
            }

            
            // The account is derived from the classification only when accounting integration is
            // on and the client left ContaSNC empty. An account sent by the client is kept as is.
            if (EstaAUsarProgContabilidade && string.IsNullOrEmpty(inv.ContaSNC))
            {
                inv.ContaSNC = contabilidadeSNC.GetContaSNCPorClassificacaoDRADETIX(inv.Classificacao);
            }


            // Everything from reading the last number to saving the item and its copies runs under
            // the shared lock. This stops two concurrent creations in this process from computing
            // the same next number.
            lock (sem)
            {
                try
                {
                    InventarioService srv = new InventarioService();
                    // The new number is the last stored number plus 1. Any NumInventario sent by
                    // the client is not used on create.
                    int NumInvLast = srv.CarregaUltimoNumInventario() + 1;
                    string Erro = "";

                    // With integration on, the computed number must not already be in use by the
                    // accounting side. When the check returns false without filling Erro, a
                    // default message is used.
                    if (EstaAUsarProgContabilidade && !srv.PodeAlterarUsarNumInventario(inv.Pk_Inventario, NumInvLast, ref Erro))
                    {
                        if (Erro == "")
                            Erro = "Não pode gravar o bem com este nº de inventário porque já está referenciado na contabilidade";
                        return Utils.EnviarMensagemErro(Erro, null, HttpStatusCode.BadRequest);
                    }

                    // An unset acquisition type (0) is replaced with 1 on create, whereas
                    // Actualizar rejects 0.
                    if (inv.Aquisicao.Fk_CodAquisicao == 0)
                    {
                        inv.Aquisicao.Fk_CodAquisicao = 1;
                    }
                    // The key argument is 0 here, where Actualizar passes the existing key. The
                    // value is rounded to two decimals before saving. GravaInventario fills Erro
                    // when it returns null.
                    I_Inventario invGravado = srv.GravaInventario(0, NumInvLast,
                        inv.Classificacao,
                        inv.Fk_ClassificacaoInventario,
                        inv.Fk_Local,
                        inv.Data,
                        inv.NumRequisicaoOficial,
                        inv.Fk_Actividade,
        inv.Ceconomica,
        inv.Cpatrimonial,
        inv.Cfuncional,
    inv.RefMarca,
   inv.Modelo,
   inv.Cor,
 inv.Comprimento,
 inv.Largura,
    inv.Altura,
                        inv.Observacao,
        inv.Fk_Fornecedor, inv.FK_Imagem, inv.FK_Sala, inv.FK_Edificio, inv.FK_Piso,
            inv.Nome,
            inv.NumFactura,
            inv.Fk_Responsavel,
             inv.NumInvInicial, ref Erro, Context.CurrentUser.UserName,
             inv.OutrosElementos, inv.NotasAdicionais, Utils.Arrendonda2casas(inv.Aquisicao.Valor), inv.Abate.Fk_MotivoAbate,
             inv.ContaSNC,
             inv.Aquisicao.Fk_CodAquisicao, inv.RDF, inv.Aquisicao.Fk_TipoDespesaAquisicao, inv.DataAmortizTotal,inv.NSerie);

                    // A null result means the save did not happen. The message GravaInventario put
                    // in Erro goes back to the client.
                    if (invGravado == null)
                    {
                        return Utils.EnviarMensagemErro(Erro, null, HttpStatusCode.BadRequest);
                    }
                    // se a conta da snc foi preenchida aplica a logica de gravar vida util

                    var srvInv = new InvService();
                    // carrega as amortizacoes existentes para obter a vida util que foi aplicada na Snc 
                    inv.LstAmortizacao = srvInv.GetAmortizacoes(invGravado.Pk_Inventario, true);

                    // The amortizations are read back from the store right after the save. If any
                    // exist, the first line's VidaUtil, when in 0..100, becomes the item's useful
                    // life and the lines are written. For example, a first line of 8 saves 8. A
                    // value of 120 skips both saves and leaves VidaUtil at 0 for the copies.
                    var VidaUtil = 0;
                    // caso existam amortizacoes grava as amortizacoes
                    if (inv.LstAmortizacao.Count > 0)
                    {
                        var ProximaAmortizacao = inv.LstAmortizacao.First();
                        if (ProximaAmortizacao.VidaUtil >= 0 && ProximaAmortizacao.VidaUtil <= 100)
                        {
                            VidaUtil = ProximaAmortizacao.VidaUtil;
                            srvInv.SaveVidaUtilInventario(invGravado.Pk_Inventario, ProximaAmortizacao.VidaUtil, Context.CurrentUser.UserName);
                            srvInv.GravarAmortizacoes(Context.CurrentUser.UserName, inv.LstAmortizacao, null);
                        }
                    }

                    // Duplica
                    string qtDuplicarStr = Context.Request.Query["n"];
                    // Copies are requested with the same query key n that GetCadastro reads as a
                    // filter. A missing, non-numeric or zero value means no copies. The copies
                    // reuse the saved building, floor and room, the VidaUtil found above and the
                    // amortization list.
                    if (qtDuplicarStr != null && invGravado.Pk_Inventario > 0)
                    {
                        int qtDuplicar = 0;
                        if (Utils.IsDigit(qtDuplicarStr))
                        {
                            qtDuplicar = Convert.ToInt32(qtDuplicarStr);
                        }
                        if (qtDuplicar > 0)
                        {
                            try
                            {
                                srvInv.DuplicaInventario(invGravado.Pk_Inventario, qtDuplicar, invGravado.FK_Edificio, invGravado.FK_Piso, invGravado.FK_Sala, VidaUtil, inv.LstAmortizacao, Context.CurrentUser.UserName);
                                // Returns here after the copies are made, with the same success
                                // message as the path without copies.
                                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
                            }
                            catch (Exception ex)
                            {
                                // A failure while copying is wrapped here and then wrapped again
                                // by the outer catch, because that catch also sees this exception.
                                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", ex);
                            }
                        }

                    }
                    // fim Duplica
                    return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);

                }
                catch (Exception ex)
                {
                    // Any exception inside the lock, including those from the number check and the
                    // save, is rethrown as a DradetixAppException with BadRequest. The lock is
                    // released as the exception leaves the block.
                    throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", ex);
                }
            }
        }

        public Response Actualizar(CInventario inv)
        {
            // Read once. It decides whether an empty ContaSNC is rejected further down.
            var EstaAUsarProgContabilidade = ApplicationHelper.UsaProgramaContabilidade();
            if (inv == null)
            {
                return Utils.EnviarMensagemErro("Inventário Nulo", null, HttpStatusCode.BadRequest);
            }
            // Verificar permissões
            var objLogin = new CLogin();
            // Updating needs, in order: the PEditar menu right, a valid user, and per-item edit
            // rights derived from the user's profiles. Each failure returns BadRequest.
            var Autorizado = objLogin.TemAcessoMenu(Context, "Menu Cadastro", "PEditar");
            if (!Autorizado)
            {
                return Utils.EnviarMensagemErro("Não tem permissões", null, HttpStatusCode.BadRequest);
            }
            // ******************
            // Validar se tem um perfil que lhe permite ver os dados
            var user = objLogin.Valido(Context);
            if (user == null)
            {
                return Utils.EnviarMensagemErro("Não tem permissões", null, HttpStatusCode.BadRequest);
            }

            objLogin.PK_Utilizador = user.PK_Utilizador;
            var LstPerfisAcesso = objLogin.GetPerfisAcessos(user);

            // ******************
            // Validar se pode modificar os dados
            var objOcorrencias = new OcorrenciasService();
            // The item sent by the client is wrapped in a one-element list for the same rights
            // check used by the list and read endpoints.
            var LstIdInvPosso = objOcorrencias.GetInventarioQuePodeMexer(new List<CInventario> { inv }, user.PK_Utilizador, LstPerfisAcesso.Select(x => x.NomePerfil).ToList());
            if (!LstIdInvPosso.Contains(inv.Pk_Inventario))
            {
                return Utils.EnviarMensagemErro("Não tem permissões para modificar os dados deste 'Bem'", null, HttpStatusCode.BadRequest);
            }
            // ******************

            if (inv.Fk_ClassificacaoInventario == 0)
            
                return Utils.EnviarMensagemErro("Indique a Classificação do Inventário", null, HttpStatusCode.BadRequest);
            

            // The checks below read Aquisicao and Abate, so a null value for either is rejected
            // first with a generic data error.
            if (inv.Aquisicao == null)
            
                return Utils.EnviarMensagemErro("Erro! Falha de Dados", null, HttpStatusCode.BadRequest);

            if (inv.Abate == null)
            
                return Utils.EnviarMensagemErro("Erro! Falha de Dados", null, HttpStatusCode.BadRequest);

            // The acquisition period must not run backwards. Equal start and end dates are
            // accepted.
            if (inv.Aquisicao.DataInicio > inv.Aquisicao.DataTermo)
            
                return Utils.EnviarMensagemErro("A Data Inicial de Aquisição deve ser Inferior ou Igual à Data de Termo", null, HttpStatusCode.BadRequest);

            // A write-off (Fk_CodAbate above 0) may not come before the acquisition date. The same
            // day is accepted.
            if (inv.Abate.Fk_CodAbate > 0 && inv.Abate.Data < inv.Data)
            
                return Utils.EnviarMensagemErro("A Data de Abate Não é Válida", null, HttpStatusCode.BadRequest);

            // Unlike Novo, an update does not fill an empty ContaSNC. It rejects it, but only when
            // integration is on and ContabilidadeService reports that accounting exists.
            if (EstaAUsarProgContabilidade && string.IsNullOrEmpty(inv.ContaSNC) && new ContabilidadeService().TemContabilidade())
            {
                return Utils.EnviarMensagemErro("A Conta SNC não está preenchida", null, HttpStatusCode.BadRequest);
            }

            if (inv.RespostaErro() != "")
            
                return Utils.EnviarMensagemErro(inv.RespostaErro(), null, HttpStatusCode.BadRequest); 


            // CheckDatas runs before the total-depreciation date rules so that they compare the
            // adjusted values. These rules are the same as in Novo.
            inv.CheckDatas();

            if (inv.DataAmortizTotal != null)
            {
                if (inv.Abate.Fk_CodAbate > 0)
                {
                    if (inv.DataAmortizTotal >= inv.Abate.Data)
                        return Utils.EnviarMensagemErro("Não é possivel aplicar a data de amortização total porque a data tem que ser inferior à data do Abate", null, HttpStatusCode.BadRequest);
                }
                if (inv.DataAmortizTotal < inv.Data)
                    return Utils.EnviarMensagemErro("A Data de amortização total tem que ser superior ou igual à data de aquisição",null, HttpStatusCode.BadRequest);
            }
                 
            // The acquisition date must come before the dates of the change lines, as decided by
            // ErroDataAquisicaoLinhasAlteracao.
            if (inv.ErroDataAquisicaoLinhasAlteracao())            
                return Utils.EnviarMensagemErro("A Data de Aquisição Deve ser Inferior às Linhas de Alteração", null, HttpStatusCode.BadRequest);            

            // On update, Cfuncional must contain something other than whitespace. Novo has no such
            // rule.
            if (String.IsNullOrWhiteSpace(inv.Cfuncional))            
                return Utils.EnviarMensagemErro("A Classificação funcional é inválida.", null, HttpStatusCode.BadRequest);            

            // On update, a missing acquisition type is rejected, where Novo would default it to 1.
            if (inv.Aquisicao.Fk_CodAquisicao == 0)            
                return Utils.EnviarMensagemErro("Indique o tipo de aquisição", null, HttpStatusCode.BadRequest);            

            try
            {
                InventarioService srv = new InventarioService();
                string Erro = "";

                // On update, the client's NumInventario is checked against accounting use whatever
                // the integration setting is, unlike Novo.
                if (!srv.PodeAlterarUsarNumInventario(inv.Pk_Inventario, inv.NumInventario, ref Erro))
                {
                    if (Erro == "")
                        Erro = "Não pode gravar o bem com este nº de inventário porque já está referenciado na contabilidade";
                    return Utils.EnviarMensagemErro(Erro, null, HttpStatusCode.BadRequest);
                }               
                // iInv is built from the key before GravaInventario runs. It is later compared
                // with inv for the ContaSNC change and passed to the amortization checks.
                I_Inventario iInv = new I_Inventario(inv.Pk_Inventario);
                InvService srvInv = new InvService();
                // When the client did not ask for a recalculation, GetMensagemSeAlteraAmortizacoes
                // reports whether the edits would affect amortizations. A non-empty report stops
                // the update before anything is saved, and its text gets the suffix
                // :MsgCode=TIPO_ERRO_AMORTIZACAO.
                if (!inv.RecalcAmort)
                {
                    string ErroAmortizacao = srvInv.GetMensagemSeAlteraAmortizacoes(inv, iInv);
                    if (ErroAmortizacao != "")
                    {
                        return Utils.EnviarMensagemErro(ErroAmortizacao + ":MsgCode=TIPO_ERRO_AMORTIZACAO", null, HttpStatusCode.BadRequest);
                    }
                }

                // The main record is saved first. If it fails, neither the acquisition row nor the
                // write-off row below is written.
                if (srv.GravaInventario(inv.Pk_Inventario, inv.NumInventario,
                    inv.Classificacao,
                    inv.Fk_ClassificacaoInventario,
                    inv.Fk_Local,
                    inv.Data,
                    inv.NumRequisicaoOficial,
                    inv.Fk_Actividade,
                    inv.Ceconomica,
                    inv.Cpatrimonial,
                    inv.Cfuncional,
                    inv.RefMarca,
                    inv.Modelo,
                    inv.Cor,
                    inv.Comprimento,
                    inv.Largura,
                    inv.Altura,
                    inv.Observacao,
                    inv.Fk_Fornecedor, inv.FK_Imagem, inv.FK_Sala, inv.FK_Edificio, inv.FK_Piso,
            inv.Nome,
            inv.NumFactura,
            inv.Fk_Responsavel,
             inv.NumInvInicial, ref Erro, Context.CurrentUser.UserName,
             inv.OutrosElementos, inv.NotasAdicionais, Utils.Arrendonda2casas(inv.Aquisicao.Valor), inv.Abate.Fk_MotivoAbate,
             inv.ContaSNC,inv.Aquisicao.Fk_CodAquisicao, inv.RDF, inv.Aquisicao.Fk_TipoDespesaAquisicao, inv.DataAmortizTotal,inv.NSerie) == null)
                    return Utils.EnviarMensagemErro(Erro, null, HttpStatusCode.BadRequest);

                // A zero Fk_Inventario on the acquisition is replaced with this item's key before
                // the acquisition row is saved.
                if (inv.Aquisicao.Fk_Inventario == 0)
                    inv.Aquisicao.Fk_Inventario = inv.Pk_Inventario;
                srv.GravaInventarioAquisicao(inv.Aquisicao.Pk_InventarioAquisicao, inv.Aquisicao.Fk_Inventario,
                    inv.Aquisicao.Fk_CodAquisicao,
                   inv.Aquisicao.Fk_TipoDespesaAquisicao,
                   inv.Aquisicao.Valor, inv.Aquisicao.ValorContrato,
                   inv.Aquisicao.NumeroRendas,
                   inv.Aquisicao.DataInicio,
                   inv.Aquisicao.DataTermo,
                   inv.Aquisicao.ValorRenda,
                   inv.Aquisicao.ValorResidual,
                   inv.Aquisicao.OpcaoCompra);

                // The write-off row is saved with inv.Pk_Inventario as its item argument, so the
                // assignment here only keeps inv.Abate consistent with what is written.
                if (inv.Abate.Fk_Inventario == 0)
                    inv.Abate.Fk_Inventario = inv.Pk_Inventario;
                srv.GravaInventarioAbate(inv.Abate.Pk_InventarioAbate, inv.Pk_Inventario, inv.Abate.Fk_CodAbate,
                    inv.Abate.Data, inv.Abate.Receita, inv.Abate.ClassificacaoReceita, inv.Abate.Fk_MotivoAbate,"");


                // JaRecalcAmort records that a useful life was already saved from the SNC plan.
                // When set, the RecalcAmort branch does not overwrite it with the first
                // amortization line's value.
                bool JaRecalcAmort = false;
                // Runs only when ContaSNC differs from iInv's and the acquisition year is 2018 or
                // later. The useful life comes from the plan of the acquisition year. An account
                // missing from that plan gives VidaUtil 0, which is in range and is saved. For
                // example, VidaUtilControlo 5 for the new account saves 5.
                if (iInv.ContaSNC != inv.ContaSNC && inv.Data.Year >= 2018)
                {
                    // caso a conta da snc tenha sido alterada atualiza a vida util e faz primeiro o recalculo de todas as amortizacoes
                    var contabilidadeSNC = new ContabilidadeSNC();
                    var ContasSNC = contabilidadeSNC.CarregaPlanoSNC(inv.Data.Year);
                    var ContaAtual = ContasSNC.Find(x => x.ContaSNC == inv.ContaSNC);
                    var VidaUtil = 0;
                    if (ContaAtual != null)
                    {
                        VidaUtil = ContaAtual.VidaUtilControlo;
                    }
                    if (VidaUtil >= 0 && VidaUtil <= 100)
                    {
                        srvInv.SaveVidaUtilInventario(inv.Pk_Inventario, VidaUtil, Context.CurrentUser.UserName);
                        JaRecalcAmort = true;
                    }
                }

                // With RecalcAmort, all amortizations of this item are regenerated from today's
                // year and month under the individual-recalculation log key. The first line's
                // VidaUtil is saved beforehand only when the plan step above did not already save
                // one.
                if (inv.RecalcAmort)
                {                   
                    // caso exista amortizacoes e o recalculo ainda não tenha sido feito atualiza a vida util                  
                    if (inv.LstAmortizacao.Count > 0 && !JaRecalcAmort)
                    {
                        var ProximaAmortizacao = inv.LstAmortizacao.First();
                        if (ProximaAmortizacao.VidaUtil >= 0 && ProximaAmortizacao.VidaUtil <= 100)
                        {
                            srvInv.SaveVidaUtilInventario(inv.Pk_Inventario, ProximaAmortizacao.VidaUtil, Context.CurrentUser.UserName);                            
                        }
                    }                    
                    srvInv.GravaNovasAmortizacoes(DateTime.Today.Year, DateTime.Today.Month, inv.Pk_Inventario, Context.CurrentUser.UserName, "LOG_RECALCULO_AMORTIZACOES_INDIVIDUAL", new DateTime(1900, 1, 1));                  
                }
                else
                {
                    // Caso contrario so verifica se tem que grar amortizaçoes
                    srvInv.VerificaRecalculoAmortizacaoPeloValorTotal(iInv, inv.DataAmortizTotal, Context.CurrentUser.UserName);
                    // Without RecalcAmort, VerificaRecalculoAmortizacaoPeloValorTotal first
                    // receives iInv and the total-depreciation date. Then only the lines the
                    // client flagged Gravar are saved and logged.
                    GravaAmortizacoesAlteradas(inv.LstAmortizacao);                   
                }
                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);

            }
            catch (Exception ex)
            {
                // Any failure after validation is rethrown as a DradetixAppException with
                // BadRequest. Rows already saved earlier in the method stay saved.
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", ex);
            }
        }

        public Response Apagar(int id)
        {
            // Verificar permissões
            var objLogin = new CLogin();
            // Deletion needs the PApagar right on the cadastro menu, and then the user and
            // per-item checks below.
            var Autorizado = objLogin.TemAcessoMenu(Context, "Menu Cadastro", "PApagar");
            if (!Autorizado)
            {
                return Utils.EnviarMensagemErro("Não tem permissões", null, HttpStatusCode.BadRequest);
            }
            #region ### CONSULTAR DADOS ###                                                   
            string ninv = Context.Request.Query["ninv"];
            #endregion
            try
            {
                // Carregar dados do inventário para LOG
                var invService = new InventarioService();
                // The item and its acquisition row are loaded before the delete, because the audit
                // text written afterwards uses their number, name, classification, date, value and
                // account.
                var invInventario = invService.CarregaInventarioPorPk(id);
                var invAquisicao = invService.CarregaInventarioAquisicao(id);

                // ******************
                // Validar se tem um perfil que lhe permite ver os dados
                var user = objLogin.Valido(Context);
                if (user == null)
                {
                    return Utils.EnviarMensagemErro("Não tem permissões", null, HttpStatusCode.BadRequest);
                }

                objLogin.PK_Utilizador = user.PK_Utilizador;
                var LstPerfisAcesso = objLogin.GetPerfisAcessos(user);


                // ******************
                // Validar se pode modificar os dados
                var objOcorrencias = new OcorrenciasService();
                // Here the rights check uses the stored record wrapped in a CInventario, and its
                // result is matched against the route id.
                var EditInv = new CInventario(invInventario);
                var LstIdInvPosso = objOcorrencias.GetInventarioQuePodeMexer(new List<CInventario> { EditInv }, user.PK_Utilizador, LstPerfisAcesso.Select(x => x.NomePerfil).ToList());
                if (!LstIdInvPosso.Contains(id))
                {
                    return Utils.EnviarMensagemErro("Não tem permissões para modificar os dados deste 'Bem'", null, HttpStatusCode.BadRequest);
                }



                int numInventario = invInventario.NumInventario;
                string nome = invInventario.Nome;
                string classificacao = invInventario.Designacao;

                // Verificar se pode apagar o registo
                var srv = new InvService();
                // GetValidacaoApagarRegistos returns the reasons the item cannot be removed. Only
                // the first one is sent to the client, and nothing is deleted when any exist.
                var LstErros = srv.GetValidacaoApagarRegistos(id);
                if (LstErros.Count > 0)
                {
                    return Utils.EnviarMensagemErro(LstErros[0], null, HttpStatusCode.BadRequest);
                }


                invService.ApagarInventario(id);

                var objLog = new ServicoLog();
                // The date is logged as dd-MM-yyyy, and commas in the value become dots. A value
                // that the current culture formats as 1234,5 is therefore logged as 1234.5.
                string DadosLog = "NumInventario:" + numInventario + ", Nome:" + nome + ", Classificacao:" + classificacao + ", Data: " +
                              invInventario.Data.ToString("dd-MM-yyyy") + ", Valor: " + invAquisicao.Valor.ToString().Replace(",", ".")
                              + ", ContaSNC: " + invInventario.ContaSNC;
                // The log is written only after ApagarInventario returns. If the delete throws, no
                // log entry is written.
                objLog.RegistarLog("INVENTARIO REMOVIDO", id, DadosLog, "", Context.CurrentUser.UserName);

                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Apagar Registo", ex);
            }
        }

        /// <summary>        
        /// Apagar Por intervalo de numeros de inventario
        /// </summary>        
        public Response ApagarPorIntervalo(IntervaloNumeros Info)
        {
            // Verificar permissões
            var objLogin = new CLogin();
            // Same PApagar menu right as single deletion. Range deletion then also requires a
            // profile check.
            var Autorizado = objLogin.TemAcessoMenu(Context, "Menu Cadastro", "PApagar");
            if (!Autorizado)
            {
                return Utils.EnviarMensagemErro("Não tem permissões", null, HttpStatusCode.BadRequest);
            }
            // permissões do utilizador
            var srv = new InvService();
            var user = objLogin.Valido(Context);

            if (user == null)
            {
                return Utils.EnviarMensagemErro("Não tem permissões", null, HttpStatusCode.BadRequest);
            }

            objLogin.PK_Utilizador = user.PK_Utilizador;
            var LstPerfisAcesso = objLogin.GetPerfisAcessos(user);
            // PerfisPemitidos holds only SUPERVISOR, so both halves of the test below check the
            // same profile name without regard to case. To allow another profile, add its
            // upper-case name to this list.
            var PerfisPemitidos = new List<string>
            {
                "Supervisor".ToUpper()
            };
            var TemPermissoes = LstPerfisAcesso.Exists(x => x.NomePerfil.ToUpper() == "Supervisor".ToUpper() ) 
                || LstPerfisAcesso.Exists(y => PerfisPemitidos.Contains(y.NomePerfil.ToUpper()) );
            if (!TemPermissoes)
            {
                return Utils.EnviarMensagemErro("Não tem permissões", null, HttpStatusCode.BadRequest);
            }
            // Verificar se pode apagar o registo
            var LstErros = srv.GetValidacaoApagarRegistos(Info);
            // The range is checked as a whole before anything is removed. The first blocking
            // reason is returned and nothing is deleted.
            if (LstErros.Count>0)
            {
                return Utils.EnviarMensagemErro(LstErros[0], null, HttpStatusCode.BadRequest);
            }
            try
            {
                // ApagarIntervaloNumeros removes the items in the range and receives the user name
                // for its own records. No log entry is written in this method.
                srv.ApagarIntervaloNumeros(Info, Context.CurrentUser.UserName);            
                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Apagar Registo", ex);
            }
        }
        public Response RecalcularGravarAmortizacoes()
        {
            // The flag is static, so it is shared by all requests in the process. Any run that set
            // it makes this call return an error instead of starting a second run.
            if (InvService.EstaAGravarAmortizacoes)
            {
                return Utils.EnviarMensagemErro("Neste momento está a correr uma tarefa para recalcular as amortizações. Por favor aguarde.", null, HttpStatusCode.BadRequest);
            }
            // Only a user whose TipoUtilizador equals the literal compared here, and who also
            // holds the SUPERVISOR profile, may run the full recalculation.
            UserIdentity user = (UserIdentity)Context.CurrentUser;
            if (user.TipoUtilizador != "Inovar")
            {
                return Utils.EnviarMensagemErro("Não tem permisões para executar esta operação", null, HttpStatusCode.BadRequest);
            }
            var objLogin = new CLogin();
            var UtilizadorAtual = objLogin.Valido(Context);

            if (UtilizadorAtual == null)
            {
                // Returns a plain string, which Nancy turns into a response with status 200, not
                // the BadRequest used by the other checks.
                return "Utilizador inválido";
            }

            objLogin.PK_Utilizador = UtilizadorAtual.PK_Utilizador;
            var LstPerfisAcesso = objLogin.GetPerfisAcessos(UtilizadorAtual);
            var TemPermissoes = LstPerfisAcesso.Exists(y => y.NomePerfil.ToUpper() == "SUPERVISOR");
            if (!TemPermissoes)
            {
                return Utils.EnviarMensagemErro("Só utilizadores com perfil Supervisor é que podem executar esta tarefa", null, HttpStatusCode.BadRequest);
            }

            // The flag is set only after every check has passed, so an early return never leaves
            // it set. It is cleared after success and in the catch before the exception is
            // rethrown.
            InvService.EstaAGravarAmortizacoes = true;
            try
            {
                InvService srv = new InvService();
                // Recalculates every item. The second argument is the log key under which the run
                // is recorded.
                srv.RecalcularGravarAmortizacoes(user.UserName, "PROCESSO_RECALC_TODAS_AMORTIZACOES");
                InvService.EstaAGravarAmortizacoes = false;

                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                InvService.EstaAGravarAmortizacoes = false;
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao processar pedido", ex);
            }
        }

        public Response GravarAmortizacoes(int Ano, int Mes)
        {
            if (InvService.EstaAGravarAmortizacoes)
            {
                return Utils.EnviarMensagemErro("Neste momento está a correr uma tarefa para recalcular as amortizações mensais. Por favor aguarde.", null, HttpStatusCode.BadRequest);
            }
            // Year and month are validated before any login work. For example, 1899 or month 13 is
            // rejected here.
            if (Ano < 1900 || Ano > 2200)
            {
                return Utils.EnviarMensagemErro("O ano está fora do alcançe", null, HttpStatusCode.BadRequest);
            }
            if (Mes < 1 || Mes > 12)
            {
                return Utils.EnviarMensagemErro("O mês não é válido", null, HttpStatusCode.BadRequest);
            }
            // The identity is read before the login check because its UserName is the author
            // passed to GravaNovasAmortizacoes.
            UserIdentity user = (UserIdentity)Context.CurrentUser;
            var objLogin = new CLogin();
            var UtilizadorAtual = objLogin.Valido(Context);

            if (UtilizadorAtual == null)
            {
                return "Utilizador inválido";
            }

            objLogin.PK_Utilizador = UtilizadorAtual.PK_Utilizador;
            var LstPerfisAcesso = objLogin.GetPerfisAcessos(UtilizadorAtual);
            var TemPermissoes = LstPerfisAcesso.Exists(y => y.NomePerfil.ToUpper() == "SUPERVISOR");
            if (!TemPermissoes)
            {
                return Utils.EnviarMensagemErro("Só utilizadores com perfil Supervisor é que podem executar esta tarefa", null, HttpStatusCode.BadRequest);
            }

            InvService.EstaAGravarAmortizacoes = true;
            try
            {
                InvService srv = new InvService();
                // The log key ends in the year and month joined by a slash, without padding. Mes 4
                // is written as 4, not 04.
                srv.GravaNovasAmortizacoes(Ano, Mes, user.UserName, "PROCESSO_RECALC_TODAS_AMORTIZACOES_ANO_MES_" + Ano + "/" + Mes);
                InvService.EstaAGravarAmortizacoes = false;

                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                InvService.EstaAGravarAmortizacoes = false;
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao processar pedido", ex);
            }
        }

      
        public Response RecalcularGravarAmortizacoesIndividual(CInfo Info)
        {
            // Unlike the full recalculation, this method has no user-type check. Only a valid user
            // with the SUPERVISOR profile is required.
            if (InvService.EstaAGravarAmortizacoes)
            {
                return Utils.EnviarMensagemErro("Neste momento está a correr uma tarefa para recalcular as amortizações. Por favor aguarde.", null, HttpStatusCode.BadRequest);
            }
            UserIdentity user = (UserIdentity)Context.CurrentUser;
            var objLogin = new CLogin();
            var UtilizadorAtual = objLogin.Valido(Context);

            if (UtilizadorAtual == null)
            {
                return "Utilizador inválido";
            }

            objLogin.PK_Utilizador = UtilizadorAtual.PK_Utilizador;
            var LstPerfisAcesso = objLogin.GetPerfisAcessos(UtilizadorAtual);
            var TemPermissoes = LstPerfisAcesso.Exists(y => y.NomePerfil.ToUpper() == "SUPERVISOR");
            if (!TemPermissoes)
            {
                return Utils.EnviarMensagemErro("Só utilizadores com perfil Supervisor é que podem executar esta tarefa", null, HttpStatusCode.BadRequest);
            }

            InvService.EstaAGravarAmortizacoes = true;
            try
            {
                InvService srv = new InvService();
                // A Valor outside 0..100 only skips saving the useful life. The regeneration below
                // still runs. For example, Valor -1 recalculates with the stored useful life
                // unchanged.
                if (Info.Valor >= 0 && Info.Valor <= 100)
                {
                   
                    srv.SaveVidaUtilInventario(Info.Id, Info.Valor, Context.CurrentUser.UserName);
                }

                // Regenerates this item's amortizations from today's year and month under the
                // individual-recalculation log key. It takes the same arguments that Actualizar
                // uses for RecalcAmort.
                srv.GravaNovasAmortizacoes(DateTime.Today.Year, DateTime.Today.Month,Info.Id,user.UserName, "LOG_RECALCULO_AMORTIZACOES_INDIVIDUAL", new DateTime(1900, 1, 1));

                InvService.EstaAGravarAmortizacoes = false;

                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                InvService.EstaAGravarAmortizacoes = false;
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao processar pedido", ex);
            }
        }

        /// <summary>
        /// O método grava os dados recebidos (isto a antiga lógica)
        /// e faz com que a coluna GravarAmortizacaoAutomatica=1 nos registos que eram efetivamente diferentes
        /// </summary>
        /// <param name="LstAmortizacao"></param>
        private void GravaAmortizacoesAlteradas(List<CAmortizacaoInventario> LstAmortizacao)
        {
            // Only the lines with Gravar set are saved. The list is passed by ref, and the logged
            // id list is built from it after the call, so keys 12 and 15 are logged as [12,15].
            // When no line is flagged, nothing is saved or logged.
            var LstAm = LstAmortizacao.FindAll(x => x.Gravar);
            if (LstAm.Count > 0)
            {              
                InvService srv = new InvService();
                srv.SaveAmortizacao(ref LstAm, Context.CurrentUser.UserName);
                var objLog = new ServicoLog();
                string Strkey = "LstIds";
                string STRValor = "[" + string.Join(",", LstAm.Select(x => x.Pk_Amortizacao).ToList()) + "]";
                objLog.RegistarLog(0, "LOG_ALTEROU_LINHA_AMORTIZACAO", 0, Strkey, STRValor, Context.CurrentUser.UserName);
            }
        }

        private Response AmortizacoesGravadas()
        {
            // Checks the batch flag but does not set it, so this run does not block the
            // recalculation jobs while it works.
            if (InvService.EstaAGravarAmortizacoes)
            {
                return Utils.EnviarMensagemErro("Neste momento está a correr uma tarefa para recalcular as amortizações. Por favor aguarde.", null, HttpStatusCode.BadRequest);
            }

            UserIdentity user = (UserIdentity)Context.CurrentUser;
            if (user.TipoUtilizador != "Inovar")
            {
                return Utils.EnviarMensagemErro("Não tem permisões para executar esta operação", null, HttpStatusCode.BadRequest);
            }
            var objLogin = new CLogin();
            var UtilizadorAtual = objLogin.Valido(Context);

            if (UtilizadorAtual == null)
            {
                return "Utilizador inválido";
            }

            objLogin.PK_Utilizador = UtilizadorAtual.PK_Utilizador;
            var LstPerfisAcesso = objLogin.GetPerfisAcessos(UtilizadorAtual);
            var TemPermissoes = LstPerfisAcesso.Exists(y => y.NomePerfil.ToUpper() == "SUPERVISOR");
            if (!TemPermissoes)
            {
                return Utils.EnviarMensagemErro("Só utilizadores com perfil Supervisor é que podem executar esta tarefa", null, HttpStatusCode.BadRequest);
            }
            try
            {
                InvService srv = new InvService();
              

                // AmortizacoesGravadasAtualizacao reports success as a boolean. False becomes a
                // BadRequest message, and an exception is rethrown wrapped.
                if (srv.AmortizacoesGravadasAtualizacao())
                {
                    return Utils.EnviarMensagemSucesso("As amortizações gravadas em massa foram concluidas com sucesso", HttpStatusCode.OK);
                }
                else
                {
                    return Utils.EnviarMensagemErro("As amortizações gravadas em massa não foram concluidas com sucesso", null, HttpStatusCode.BadRequest);
                }
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao processar pedido", ex);
            }

        }

      
        public Response RecalcularVidaUtil()
        {
            // Requires the user-type literal and the SUPERVISOR profile. It does not check the
            // batch flag, so it can run while a recalculation is in progress.
            UserIdentity user = (UserIdentity)Context.CurrentUser;
            if (user.TipoUtilizador != "Inovar")
            {
                return Utils.EnviarMensagemErro("Não tem permisões para executar esta operação", null, HttpStatusCode.BadRequest);
            }
            var objLogin = new CLogin();
            var UtilizadorAtual = objLogin.Valido(Context);

            if (UtilizadorAtual == null)
            {
                return "Utilizador inválido";
            }

            objLogin.PK_Utilizador = UtilizadorAtual.PK_Utilizador;
            var LstPerfisAcesso = objLogin.GetPerfisAcessos(UtilizadorAtual);
            var TemPermissoes = LstPerfisAcesso.Exists(y => y.NomePerfil.ToUpper() == "SUPERVISOR");
            if (!TemPermissoes)
            {
                return Utils.EnviarMensagemErro("Só utilizadores com perfil Supervisor é que podem executar esta tarefa", null, HttpStatusCode.BadRequest);
            }
            try
            {
                InvService srv = new InvService();
                // Recomputes useful life for the register, recording the caller's user name.
                srv.GravaVidaUtil(user.UserName);
                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao processar pedido", ex);
            }
        }

        public Response AplicaResponsavelAosBensNoLocal(ResponsavelLocal Dados)
        {
            // Verificar permissões
            var objLogin = new CLogin();
            // Assigning a manager to a location is gated by the PApagar right on the cadastro
            // menu. No profile or per-item check follows.
            var Autorizado = objLogin.TemAcessoMenu(Context, "Menu Cadastro", "PApagar");
            if (!Autorizado)
            {
                return Utils.EnviarMensagemErro("Não tem permissões", null, HttpStatusCode.BadRequest);
            }             
            try
            {             
                var srv = new InvService();
                // The location is given as building, floor and room keys from the body. The fifth
                // argument is a fixed false.
                srv.AplicaResponsavelAosBensNoLocal(Dados.IdResponsavel,Dados.IdEdificio, Dados.IdPiso, Dados.IdSala, false, Context.CurrentUser.UserName);
               
                var objLog = new ServicoLog();
                // The log text records the four keys as given. It is written only after the
                // assignment returns without throwing.
                string DadosLog = "IdResp:" + Dados.IdResponsavel + ", IdEd:" + Dados.IdEdificio + ", IdPiso:" + Dados.IdPiso + ", IdSala:" + Dados.IdSala;
                objLog.RegistarLog("APLICOU RESP. AO LOCAL", 0, "", DadosLog, Context.CurrentUser.UserName);

                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Apagar Registo", ex);
            }
        }

        public Response AplicaResponsavelAosBens(ResponsavelLocal Dados)
        {
            // Verificar permissões
            var objLogin = new CLogin();
            var Autorizado = objLogin.TemAcessoMenu(Context, "Menu Cadastro", "PApagar");
            if (!Autorizado)
            {
                return Utils.EnviarMensagemErro("Não tem permissões", null, HttpStatusCode.BadRequest);
            }
            // Validar se tem um perfil que lhe permite ver os dados
            var user = objLogin.Valido(Context);
            if (user == null)
            {
                return Utils.EnviarMensagemErro("Não tem permissões", null, HttpStatusCode.BadRequest);
            }
            // Validar se tem permissões para modificar o gestor
            objLogin.PK_Utilizador = user.PK_Utilizador;
            var LstPerfisAcesso = objLogin.GetPerfisAcessos(user);
            // Either the SUPERVISOR or the RESPONSÁVEL profile is accepted. Both sides are
            // upper-cased, so case in the stored profile name does not matter.
            if (!LstPerfisAcesso.Exists(y => y.NomePerfil.ToUpper() == "Supervisor".ToUpper() || y.NomePerfil.ToUpper() == "Responsável".ToUpper()))
            {
                return Utils.EnviarMensagemErro("Não tem permissões para aplicar gestor", null, HttpStatusCode.BadRequest);
            }
            // An empty selection is rejected before the service is called.
            if (Dados.LstIdsInv.Count == 0)
            {
                return Utils.EnviarMensagemErro("Não existem bens selecionados para aplicar o gestor", null, HttpStatusCode.BadRequest);
            }
            try
            {
                var srv = new InvService();
                srv.AplicaResponsavelAosBens(Dados.IdResponsavel, Dados.LstIdsInv, Context.CurrentUser.UserName);

                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Apagar Registo", ex);
            }
        }


        public Response RecalcularGravarAmortizacoesVidaUtilPorExcel(List<InventarioVidaUtil> LstDados)
        {
            // The first value of the request header "pass" must pass Utils.PassDiariaValida before
            // any other check. A missing header gives null to that check.
            if (!Utils.PassDiariaValida(Context.Request.Headers["pass"].FirstOrDefault()))
            {
                return Utils.EnviarMensagemErro("Não tem permisões para executar esta operação. Acesso inválido", null, HttpStatusCode.BadRequest);
            }
            if (InvService.EstaAGravarAmortizacoes)
            {
                return Utils.EnviarMensagemErro("Neste momento está a correr uma tarefa para recalcular as amortizações. Por favor aguarde.", null, HttpStatusCode.BadRequest);
            }
            UserIdentity user = (UserIdentity)Context.CurrentUser;
            if (user.TipoUtilizador != "Inovar")
            {
                return Utils.EnviarMensagemErro("Não tem permisões para executar esta operação", null, HttpStatusCode.BadRequest);
            }
            var objLogin = new CLogin();
            var UtilizadorAtual = objLogin.Valido(Context);

            if (UtilizadorAtual == null)
            {
                return "Utilizador inválido";
            }

            objLogin.PK_Utilizador = UtilizadorAtual.PK_Utilizador;
            var LstPerfisAcesso = objLogin.GetPerfisAcessos(UtilizadorAtual);
            var TemPermissoes = LstPerfisAcesso.Exists(y => y.NomePerfil.ToUpper() == "SUPERVISOR");
            if (!TemPermissoes)
            {
                return Utils.EnviarMensagemErro("Só utilizadores com perfil Supervisor é que podem executar esta tarefa", null, HttpStatusCode.BadRequest);
            }
            // Maps inventory number to key. When a number repeats, the first row read wins. A
            // field that cannot be read falls back to 0 through Try's default, so such rows are
            // mapped under number 0.
            Dictionary<int, int> DicIdInventarioNumeroInv = new Dictionary<int, int>();
            var LstInventarios = InvDAL.DAL.DB.Select(I_Inventario.Columns.Pk_Inventario, I_Inventario.Columns.NumInventario)
                .From(I_Inventario.Schema)
                .ExecuteDataSet().Tables[0];
            foreach (DataRow item in LstInventarios.Rows)
            {
                int NumInv = item.Try( I_Inventario.Columns.NumInventario, 0);
                int IdInv = item.Try( I_Inventario.Columns.Pk_Inventario, 0);
                if (!DicIdInventarioNumeroInv.ContainsKey(NumInv))
                {
                    DicIdInventarioNumeroInv.Add(NumInv, IdInv);
                }
            }

            // Validar os dados recebidos
            var ErroUpload = "";
            // Validation stops at the first bad row and returns only its message. Nothing is
            // written unless every row's number exists and every VidaUtil is in 0..100.
            foreach (var item in LstDados)
            {
                if (!DicIdInventarioNumeroInv.ContainsKey(item.NumInventario))
                {
                    ErroUpload = "O Bem nº" + item.NumInventario + " não existe.";
                    break;
                }
                else if (item.VidaUtil < 0 || item.VidaUtil > 100)
                {
                    ErroUpload = "A vida útil do Bem nº " + item.NumInventario + " é inválido.";
                    break;
                }
            }            
            if (ErroUpload != "")
            {
                return Utils.EnviarMensagemErro(ErroUpload, null, HttpStatusCode.BadRequest);
            }

            // The flag is set only after validation passes, and it is cleared on success and in
            // the catch.
            InvService.EstaAGravarAmortizacoes = true;
            try
            {             
                InvService srv = new InvService();
                // RecalcularGravarAmortizacoesVidaUtil applies the rows under the
                // spreadsheet-import log key.
                srv.RecalcularGravarAmortizacoesVidaUtil(LstDados, user.UserName,"LOG_RECALCULO_AMORTIZACOES_POR_EXCEL");
                InvService.EstaAGravarAmortizacoes = false;

                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                InvService.EstaAGravarAmortizacoes = false;
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao processar pedido", ex);
            }
        }

        /// <summary>
        /// Returns APIResponse instead of Response, so every failure is reported through
        /// Success=false and Message, with an empty Dados list, instead of an error status.
        /// </summary>
        public APIResponse<List<InventarioVidaUtil>> GetDadosGravarAmortizacoesVidaUtilPorExcel()
        {
            APIResponse<List<InventarioVidaUtil>> Resultado = new APIResponse<List<InventarioVidaUtil>>();
            List<InventarioVidaUtil> Dados = new List<InventarioVidaUtil>();
            UserIdentity user = (UserIdentity)Context.CurrentUser;
            if (user.TipoUtilizador != "Inovar")
            {
                Resultado.Dados = Dados;
                Resultado.Success = false;
                Resultado.Message = "Não tem permisões para executar esta operação";
                return Resultado;
            }
            var objLogin = new CLogin();
            var UtilizadorAtual = objLogin.Valido(Context);

            if (UtilizadorAtual == null)
            {
                Resultado.Dados = Dados;
                Resultado.Success = false;
                Resultado.Message = "Utilizador inválido";
                return Resultado;
            }

            objLogin.PK_Utilizador = UtilizadorAtual.PK_Utilizador;
            var LstPerfisAcesso = objLogin.GetPerfisAcessos(UtilizadorAtual);
            var TemPermissoes = LstPerfisAcesso.Exists(y => y.NomePerfil.ToUpper() == "SUPERVISOR");
            if (!TemPermissoes)
            {
                Resultado.Dados = Dados;
                Resultado.Success = false;
                Resultado.Message = "Só utilizadores com perfil Supervisor é que podem executar esta tarefa";
                return Resultado;
            }

            // Carregar Excel para importar
            var files = Request.Files;

            // No uploaded file means there is nothing to parse. Extra files are rejected
            // separately below.
            if (files.Count() == 0)
            {
                Resultado.Dados = Dados;
                Resultado.Success = false;
                Resultado.Message = "Não há documento a processar";
                return Resultado;
            }
            string[] fileExtensionsAllowed =
            {
                ".xls",
                ".xlsx"
            };
            // Exactly one file is processed per call. Two or more files are rejected before any of
            // them is read.
            if (files.Count() != 1)
            {
                Resultado.Dados = Dados;
                Resultado.Success = false;
                Resultado.Message = "Só é perimitido tratar de um ficheiro de cada vez.";
                return Resultado;
            }


            var file = files.First();
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(file.Name);
            // The extension is taken from the uploaded file name and lower-cased, so Bens.XLSX
            // passes and Bens.csv is rejected.
            if (!fileExtensionsAllowed.Contains(fileInfo.Extension.ToLower()))
            {
                Resultado.Dados = Dados;
                Resultado.Success = false;
                Resultado.Message = "Erro: Formato não Permitido";
                return Resultado;
            }
            byte[] bArray;
            var stream = file.Value;
            // The whole upload is read into memory, with its length cast to int, so that the
            // workbook can be opened from a fresh MemoryStream.
            using (System.IO.BinaryReader br = new System.IO.BinaryReader(stream))
            {
                bArray = br.ReadBytes((int)stream.Length);
            }

            ISheet sheet = null;
            // WorkbookFactory opens the bytes as a workbook, and only the first sheet is kept.
            using (System.IO.MemoryStream mem = new System.IO.MemoryStream(bArray))
            {
                // Create a workbook instance from excel file  
                IWorkbook workbook = WorkbookFactory.Create(mem);
                sheet = workbook.GetSheetAt(0);
            }
            // Carregar todos Inventarios e pasar para memoria
            Dictionary<int, int> DicIdInventarioNumeroInv = new Dictionary<int, int>();
            // The same number-to-key map as in the save step is rebuilt here, so the rows sent
            // back already carry the item keys.
            var LstInventarios = InvDAL.DAL.DB.Select(I_Inventario.Columns.Pk_Inventario, I_Inventario.Columns.NumInventario)
                .From(I_Inventario.Schema)
                .ExecuteDataSet().Tables[0];
            foreach (DataRow item in LstInventarios.Rows)
            {
                int NumInv = item.Try( I_Inventario.Columns.NumInventario, 0);
                int IdInv = item.Try( I_Inventario.Columns.Pk_Inventario, 0);
                if (!DicIdInventarioNumeroInv.ContainsKey(NumInv))
                {
                    DicIdInventarioNumeroInv.Add(NumInv, IdInv);
                }
            }

            // Processar documento
            var Erro = "";
            // Rows are read from index 0, so a header row fails the numeric check and aborts the
            // import unless it is also the last row. Column A holds the inventory number and
            // column B the useful life, both read as their displayed text.
            for (int row = 0; row <= sheet.LastRowNum; row++)
            {
                if (sheet.GetRow(row) != null) //null is when the row only contains empty cells 
                {
                    DataFormatter dataFormatter = new DataFormatter();
                    ICell NumInv = sheet.GetRow(row).GetCell(0);
                    ICell VidaUtil = sheet.GetRow(row).GetCell(1);

                    var NumInvStr = dataFormatter.FormatCellValue(NumInv);
                    var VidaUtilStr = dataFormatter.FormatCellValue(VidaUtil);

                    // Non-numeric text is tolerated only on the last row, where the row is
                    // skipped. Anywhere else it aborts the whole import.
                    if (!Utils.IsNumber(NumInvStr))
                    {                  
                        if (row == sheet.LastRowNum)
                            continue;    
                        Erro = "A estrutura do ficheiro não é válida. Foram encontrados bens com nº de inventário inválido.";
                        break;
                    }                                 
                    if (!Utils.IsNumber(VidaUtilStr))
                    {                       
                        if (row == sheet.LastRowNum)
                            continue;
                          Erro = "A estrutura do ficheiro não é válida. Foram encontrados bens com vida útil inválido.";
                        break;
                    }

                    int NumberInv = Convert.ToInt32(NumInvStr);
                    int VidaUtilInv = Convert.ToInt32(VidaUtilStr);

                    // A useful life outside 0..100 aborts the import, matching the range the save
                    // step checks again.
                    if (VidaUtilInv < 0 || VidaUtilInv > 100)
                    {
                        Erro = "A estrutura do ficheiro não é válida. Foram encontrados bens com vida útil inválido.";
                        break;
                    }

                    // An unknown number aborts the import. A known number is turned into its key
                    // through the map.
                    if (!DicIdInventarioNumeroInv.ContainsKey(NumberInv))
                    {
                        Erro = "A estrutura do ficheiro não é válida. O Bem nº" + NumberInv + " não existe.";
                        break;
                    }

                    var IdInv = DicIdInventarioNumeroInv[NumberInv];
                    // Each row carries the item key, the useful life and the inventory number. The
                    // save step checks the number against the map again.
                    Dados.Add(new InventarioVidaUtil(IdInv, VidaUtilInv,NumberInv));
                }
            }            
            
          
            // validar os dados recebidos
            if (Erro != "")
            {
                // On any error, Dados is replaced by an empty list, so rows parsed before the bad
                // one are not returned.
                Resultado.Dados = new List<InventarioVidaUtil>();
                Resultado.Success = false;
                Resultado.Message = Erro;
                return Resultado;
            }
            Resultado.Dados = Dados;
            Resultado.Success = true;
            Resultado.Message = "";
            return Resultado;
        }


        public Response ApagarAmortizacao(int id)
        {
            // Deleting a line needs only the user-type literal. There is no menu-right or profile
            // check.
            UserIdentity user = (UserIdentity)Context.CurrentUser;
            if (user.TipoUtilizador != "Inovar")
            {
                return Utils.EnviarMensagemErro("Não tem permisões para executar esta operação", null, HttpStatusCode.BadRequest);
            }
            try
            {
                var objInventarioService = new InvService();
                var invAmortizacao = objInventarioService.GetAmortizacao(id);

                // When the id matches no stored line, the loaded object is new and the call
                // reports success without deleting or logging, so repeated deletes succeed.
                if (invAmortizacao.IsNew)
                {                    
                    return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
                }

                // The owning item is loaded before the delete so that its number and name can go
                // into the log text.
                var invInventario = new InventarioService().CarregaInventarioPorPk(invAmortizacao.FkInventario);
                objInventarioService.DeleteAmorticacao(id);
                var objLog = new ServicoLog();
                string DadosLog = "NumInventario:" + invInventario.NumInventario + ", Nome:" + invInventario.Nome + ", valor am.:" + invAmortizacao.ValorAmortizacao + ", Data am.: " + invAmortizacao.Data.ToString("dd-MM-yyyy");
                objLog.RegistarLog("AMORT. REMOVIDO", id, DadosLog, "", Context.CurrentUser.UserName);


                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Apagar Registo", ex);
            }
        }


        public Response GravaAmortizacaoIndividual(CAmortizacaoInventario am, bool marcarComoAlteracaoManual)
        {
            UserIdentity user = (UserIdentity)Context.CurrentUser;
            if (user.TipoUtilizador != "Inovar")
            {
                return Utils.EnviarMensagemErro("Não tem permisões para executar esta operação", null, HttpStatusCode.BadRequest);
            }
            try
            {
                var objInventarioService = new InvService();
                // The manual-change flag comes from the caller, and the route passes false.
                am.AlteracaoManual = marcarComoAlteracaoManual;
                // SaveAmortizacao returns the line's key. It is written back so that the log
                // records it even for a line that was just created.
                am.Pk_Amortizacao = objInventarioService.SaveAmortizacao(am, Context.CurrentUser.UserName);
                var objLog = new ServicoLog();
                string Strkey = "LstIds";
                string STRValor = "[" + am.Pk_Amortizacao + "]";
                objLog.RegistarLog(0, "LOG_ALTEROU_LINHA_AMORTIZACAO", 0, Strkey, STRValor, Context.CurrentUser.UserName);

                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao gravar Registo", ex);
            }
        }


        public Response GravaAmortizacaoLista(List<CAmortizacaoInventario> lstAm, bool marcarComoAlteracaoManual)
        {
            UserIdentity user = (UserIdentity)Context.CurrentUser;
            if (user.TipoUtilizador != "Inovar")
            {
                return Utils.EnviarMensagemErro("Não tem permisões para executar esta operação", null, HttpStatusCode.BadRequest);
            }
            try
            {
                var objInventarioService = new InvService();
                var objLog = new ServicoLog();
                string Strkey = "LstIds";                
                List<long> LstIds = new List<long>();

                // Each line is saved separately. If one throws, the lines saved before it stay
                // saved and no log is written, because logging happens after the loop.
                foreach (var am in lstAm)
                {
                    am.AlteracaoManual = marcarComoAlteracaoManual;
                    
                    am.Pk_Amortizacao = objInventarioService.SaveAmortizacao(am, Context.CurrentUser.UserName);
                    LstIds.Add(am.Pk_Amortizacao);
                }                
                // An empty list ends in success with no log entry.
                if (LstIds.Count > 0)
                {
                    string STRValor = "[" + string.Join(",", LstIds) + "]";
                    objLog.RegistarLog(0, "LOG_ALTEROU_LINHA_AMORTIZACAO", 0, Strkey, STRValor, Context.CurrentUser.UserName);
                }

                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao gravar Registo", ex);
            }
        }

        public APIResponse<List<InventarioErrosAmortizacao>> GetValidacaoErrosAbatesAmortizacoes()
        {
            APIResponse<List<InventarioErrosAmortizacao>> Resultado = new APIResponse<List<InventarioErrosAmortizacao>>();
            var ListaVazia = new List<InventarioErrosAmortizacao>();
            // Requires only the user-type literal and a valid user. There is no profile check.
            UserIdentity user = (UserIdentity)Context.CurrentUser;
            if (user.TipoUtilizador != "Inovar")
            {
                Resultado.Dados = ListaVazia;
                Resultado.Success = false;
                Resultado.Message = "Não tem permisões para executar esta operação";
                return Resultado;
            }

            var objLogin = new CLogin();
            var UtilizadorAtual = objLogin.Valido(Context);
            if (UtilizadorAtual == null)
            {
                Resultado.Dados = ListaVazia;
                Resultado.Success = false;
                Resultado.Message = "Utilizador inválido";
                return Resultado;
            }

            var contabilidadeSNC = new ContabilidadeSNC();
            try
            {
                // The year checked is the one selected in InventarioService, not the current
                // calendar year.
                int Ano = new InvDAL.DAL.InventarioService().CarregaAnoSelecionado().Ano;
                Resultado.Dados = contabilidadeSNC.GetValidacaoErrosAbatesAmortizacoes(Ano);
                Resultado.Success = true;
                Resultado.Message = "";
            }
            catch (Exception ex)
            {
                Resultado.Dados = ListaVazia;
                Resultado.Success = false;
                Resultado.Message = ex.Message;
                return Resultado;
            }
            return Resultado;
        }

        public APIResponse<List<InvAbate>> GetDadosGravarAbatesPorExcel()
        {
            APIResponse<List<InvAbate>> Resultado = new APIResponse<List<InvAbate>>();
            List<InvAbate> Dados = new List<InvAbate>();
            UserIdentity user = (UserIdentity)Context.CurrentUser;
            if (user.TipoUtilizador != "Inovar")
            {
                Resultado.Dados = Dados;
                Resultado.Success = false;
                Resultado.Message = "Não tem permisões para executar esta operação";
                return Resultado;
            }
            var objLogin = new CLogin();
            var UtilizadorAtual = objLogin.Valido(Context);

            if (UtilizadorAtual == null)
            {
                Resultado.Dados = Dados;
                Resultado.Success = false;
                Resultado.Message = "Utilizador inválido";
                return Resultado;
            }

            objLogin.PK_Utilizador = UtilizadorAtual.PK_Utilizador;
            var LstPerfisAcesso = objLogin.GetPerfisAcessos(UtilizadorAtual);
            var TemPermissoes = LstPerfisAcesso.Exists(y => y.NomePerfil.ToUpper() == "SUPERVISOR");
            if (!TemPermissoes)
            {
                Resultado.Dados = Dados;
                Resultado.Success = false;
                Resultado.Message = "Só utilizadores com perfil Supervisor é que podem executar esta tarefa";
                return Resultado;
            }

            // Carregar Excel para importar
            var files = Request.Files;

            if (files.Count() == 0)
            {
                Resultado.Dados = Dados;
                Resultado.Success = false;
                Resultado.Message = "Não há documento a processar";
                return Resultado;
            }
            string[] fileExtensionsAllowed =
            {
                ".xls",
                ".xlsx"
            };
            // As in the useful-life import, exactly one .xls or .xlsx file is accepted per call.
            if (files.Count() != 1)
            {
                Resultado.Dados = Dados;
                Resultado.Success = false;
                Resultado.Message = "Só é perimitido tratar de um ficheiro de cada vez.";
                return Resultado;
            }


            var file = files.First();
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(file.Name);
            if (!fileExtensionsAllowed.Contains(fileInfo.Extension.ToLower()))
            {
                Resultado.Dados = Dados;
                Resultado.Success = false;
                Resultado.Message = "Erro: Formato não Permitido";
                return Resultado;
            }
            byte[] bArray;
            var stream = file.Value;
            using (System.IO.BinaryReader br = new System.IO.BinaryReader(stream))
            {
                bArray = br.ReadBytes((int)stream.Length);
            }

            ISheet sheet = null;
            using (System.IO.MemoryStream mem = new System.IO.MemoryStream(bArray))
            {
                // Create a workbook instance from excel file  
                IWorkbook workbook = WorkbookFactory.Create(mem);
                sheet = workbook.GetSheetAt(0);
            }
            
            
            InvService srv = new InvService();
            Dictionary<int, CInventario> DicInvPorNumero = new Dictionary<int, CInventario>();
           // Loads the items with their write-off data into a map keyed by inventory number. When
           // a number repeats, the last item read wins, unlike the useful-life import where the
           // first wins.
           foreach (var item in srv.CarregaInventario(false, DateTime.Today, false, false, false,new List<int>(),true))
            {
               
                DicInvPorNumero[item.NumInventario] = item;
            }
            // The accepted write-off codes are the exact strings listed. The cell's displayed text
            // is compared, so a cell showing 1 is rejected where one showing 01 is accepted.
            HashSet<string> CodigosAbates = new HashSet<string>();

            CodigosAbates.Add("01");
            CodigosAbates.Add("02");
            CodigosAbates.Add("03");
            CodigosAbates.Add("04");
            CodigosAbates.Add("05");
            CodigosAbates.Add("06");
            CodigosAbates.Add("07");
            CodigosAbates.Add("08");

            // Processar documento
            var Erro = "";
            // Column A holds the inventory number, column B the write-off date as yyyy-MM-dd text,
            // and column C the code. The first failing row aborts the import, and a malformed
            // number or date is tolerated only on the last row.
            for (int row = 0; row <= sheet.LastRowNum; row++)
            {
                if (sheet.GetRow(row) != null) 
                {
                    DataFormatter dataFormatter = new DataFormatter();
                    ICell CelNumInventario = sheet.GetRow(row).GetCell(0);
                    ICell CelDataAbate = sheet.GetRow(row).GetCell(1);
                    ICell CelCodAbate = sheet.GetRow(row).GetCell(2);
                    
                    var NumInv = dataFormatter.FormatCellValue(CelNumInventario);
                    var DataAbate = dataFormatter.FormatCellValue(CelDataAbate);
                    var CodAbate = dataFormatter.FormatCellValue(CelCodAbate);

                    if (!Utils.IsNumber(NumInv))
                    {
                        if (row == sheet.LastRowNum)
                            continue;
                        Erro = "A estrutura do ficheiro não é válida. Foram encontrados bens com nº de inventário inválido.";
                        break;
                    }

                    // The date must pass the yyyy-MM-dd check before it is converted. A cell shown
                    // in another format aborts the import.
                    if (!Utils.CheckDataFormatYYYY_MM_dd(DataAbate))
                    {
                        if (row == sheet.LastRowNum)
                            continue;
                        Erro = "A estrutura do ficheiro não é válida. Foram encontrados bens com data de abate inválida.";
                        break;
                    }

                    int NumInvInt = Convert.ToInt32(NumInv);
                    DateTime DateAbate = DataAbate.getDataFromYYYY_MM_dd();

                    if (!DicInvPorNumero.ContainsKey(NumInvInt))
                    {
                        Erro = "A estrutura do ficheiro não é válida. O Bem nº" + NumInvInt + " não existe.";
                        break;
                    }
                    if (!CodigosAbates.Contains(CodAbate))
                    {
                        Erro = "O Bem nº" + NumInvInt + " tem código de abate inválido.";
                        break;
                    }
                    var iInv = DicInvPorNumero[NumInvInt];
                    // An item that already has a write-off code is rejected, so the import never
                    // replaces an existing write-off.
                    if (iInv.Abate != null && iInv.Abate.Fk_CodAbate > 0)
                    {
                        Erro = "O Bem nº" + NumInvInt + " já tem abate.";
                        break;
                    }
                    // A write-off on the acquisition day itself is accepted. Only a date earlier
                    // than the acquisition date is rejected.
                    if (DateAbate < iInv.Data.Date)
                    {
                        Erro = "O Bem nº" + NumInvInt + " tem data superior à data de abate pretendida";
                        break;
                    }

                    // The row keeps the date as the original text. The save step parses it again
                    // and skips the row if the text does not parse.
                    Dados.Add(new InvAbate(iInv.Pk_Inventario, NumInvInt, DataAbate, CodAbate));
                }
            }


            // validar os dados recebidos
            if (Erro != "")
            {
                Resultado.Dados = new List<InvAbate>();
                Resultado.Success = false;
                Resultado.Message = Erro;
                return Resultado;
            }
            Resultado.Dados = Dados;
            Resultado.Success = true;
            Resultado.Message = "";
            return Resultado;
        }

        public Response RecalcularGravarAbatesPorExcel(List<InvAbate> lstDados)
        {

            if (InvService.EstaAGravarAmortizacoes)
            {
                return Utils.EnviarMensagemErro("Neste momento está a correr uma tarefa para recalcular as amortizações. Por favor aguarde.", null, HttpStatusCode.BadRequest);
            }
            UserIdentity user = (UserIdentity)Context.CurrentUser;
            if (user.TipoUtilizador != "Inovar")
            {
                return Utils.EnviarMensagemErro("Não tem permisões para executar esta operação", null, HttpStatusCode.BadRequest);
            }
            var objLogin = new CLogin();
            var UtilizadorAtual = objLogin.Valido(Context);

            if (UtilizadorAtual == null)
            {
                return "Utilizador inválido";
            }

            objLogin.PK_Utilizador = UtilizadorAtual.PK_Utilizador;
            var LstPerfisAcesso = objLogin.GetPerfisAcessos(UtilizadorAtual);
            var TemPermissoes = LstPerfisAcesso.Exists(y => y.NomePerfil.ToUpper() == "SUPERVISOR");
            if (!TemPermissoes)
            {
                return Utils.EnviarMensagemErro("Só utilizadores com perfil Supervisor é que podem executar esta tarefa", null, HttpStatusCode.BadRequest);
            }
            var invSrv = new InventarioService();
            var srvInv = new InvService();
            // Builds a map from code text to key. If a code repeats, the last one loaded wins, and
            // codes missing from the map cause their rows to be skipped.
            var LstCodAbates = invSrv.CarregaCodigoAbate();
            // ****
            Dictionary<string, int> dicCodAbates = new Dictionary<string, int>();
            foreach (var item in LstCodAbates)
            {
                dicCodAbates[item.Codigo] = item.Pk_CodAbate;
            }
            // ****
            InvService.EstaAGravarAmortizacoes = true;
            try
            {                              
                // Each row is checked again against the current store. The row is skipped without
                // error when the date does not parse, the item has gained a write-off, the date
                // comes before acquisition, or the code is unknown. Skipped rows do not change the
                // success response.
                foreach (var item in lstDados)
                {
                    if (Utils.CheckDataFormatYYYY_MM_dd(item.DataAbateStr))
                    {
                        DateTime DataAbateDate = item.DataAbateStr.getDataFromYYYY_MM_dd();

                        var iInv = srvInv.CarregaInventario(item.IdInventario,false, DateTime.Today, true);
                        if (iInv.Abate != null && iInv.Abate.Fk_CodAbate <=0 && iInv.Data <= DataAbateDate && dicCodAbates.ContainsKey(item.CodAbate))
                        {
                            // Only the code, owner and date are changed. Receipt, receipt
                            // classification and reason keep their stored values when the row is
                            // saved.
                            iInv.Abate.Fk_CodAbate = dicCodAbates[item.CodAbate];
                            iInv.Abate.Fk_Inventario = iInv.Pk_Inventario;
                            iInv.Abate.Data = DataAbateDate;

                            invSrv.GravaInventarioAbate(iInv.Abate.Pk_InventarioAbate, iInv.Pk_Inventario, iInv.Abate.Fk_CodAbate,
                               iInv.Abate.Data, iInv.Abate.Receita, iInv.Abate.ClassificacaoReceita, iInv.Abate.Fk_MotivoAbate, "");
                            // Each item's amortizations are regenerated right after its write-off
                            // is saved, under the spreadsheet write-off log key. An exception
                            // midway leaves earlier items written off and recalculated.
                            srvInv.GravaNovasAmortizacoes(DateTime.Today.Year, DateTime.Today.Month, iInv.Pk_Inventario, Context.CurrentUser.UserName, "LOG_RECALCULO_ABATES_POR_EXCEL", new DateTime(1900, 1, 1));
                        }
                    }      
                }
                // The flag is cleared after the loop and also in the catch, so a failed run does
                // not block later runs.
                InvService.EstaAGravarAmortizacoes = false;
                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                InvService.EstaAGravarAmortizacoes = false;
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao processar pedido", ex);
            }
        }

    }
}
