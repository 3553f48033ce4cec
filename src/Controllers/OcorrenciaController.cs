/*
 * Serves the occurrence, maintenance-plan, plan-intervention and forwarding endpoints of a Nancy
 * HTTP API. Each route binds the request body or reads route segments, then hands the values to
 * OcorrenciasService, ResponsaveisService or the data-access entities. Readers mostly pass
 * straight through, but the list readers narrow results to the caller's own responsible record
 * unless the caller holds the Supervisor or Responsável profile. Writers follow a fixed order:
 * null check, login check, profile check, menu permission, field validation, then the service call
 * inside a try that rethrows failures as DradetixAppException with BadRequest. Most writers run
 * under the static lock sem, so they execute one at a time across every module instance in the
 * process.
 */
using Nancy;
using Nancy.ModelBinding;
using SubSonic;
using System;
using System.Collections.Generic;
using System.Linq;
using Dradetix.Services;
using Dradetix.Models;
using static Dradetix.Models.PlanoManutencao;
using InvDAL;
using InvDAL.DAL;


namespace Dradetix.Controllers
{
    /// <summary>
    /// Nancy module with route registrations and their handlers. Handlers that need the caller's
    /// identity resolve it themselves through CLogin.Valido. Pass-through readers such as
    /// GetOcorrenciasInv and GetDetalhesOcorrencia call the service without that check.
    /// </summary>
    public class OcorrenciaController : SecureNancyModule
    {
        /// <summary>
        /// Variavel de controlo messages para evitar duplicação
        /// </summary>
        static object sem = new object();
        /// <summary>
        /// Registers every route with Nancy's indexer syntax. Read routes serialize the handler's
        /// result as JSON with 200 OK. Write and delete routes return the Response built by the
        /// handler, so the status (200 on success, 400 on rejection) is decided there and not here.
        /// </summary>
        public OcorrenciaController()
        {
            Post["api/ocorrencia/lista"] = x =>
            {
                // The bound filter is not used as sent: GetOcorrencias may overwrite its
                // FkResponsavel before the service sees it.
                Ocorrencias.FiltroPesquisa Info = this.Bind();
                return this.Response.AsJson(this.GetOcorrencias(Info), HttpStatusCode.OK);
            };
            Get["api/ocorrencia/inv/{id}"] = x =>
            {
                // Route segments come from Nancy's dynamic parameter dictionary and are cast to
                // int before use; every {id} route in this constructor does the same.
                int IdInventario = (int)x.id;
                return this.Response.AsJson(this.GetOcorrenciasInv(IdInventario), HttpStatusCode.OK);
            };
            Get["api/ocorrencia/detalhes/{id}"] = x =>
            {
                int FkOcorrencia = (int)x.id;
                return this.Response.AsJson(this.GetDetalhesOcorrencia(FkOcorrencia), HttpStatusCode.OK);
            };
            Get["api/ocorrencia/estados"] = x =>
            {
                return this.Response.AsJson(this.GetEstadosOcorrencia(), HttpStatusCode.OK);
            };
            Post["api/ocorrencia/gravar"] = x =>
            {
                // The same route handles create and update. GravarOcorrencia treats PkOcorrencia 0
                // as a new record and any other value as an edit.
                Ocorrencias Info = this.Bind();
                return this.GravarOcorrencia(Info);
            };
            Post["api/ocorrencia/gravar/detalhe"] = x =>
            {
                Ocorrencias.Detalhes Info = this.Bind();
                // Detail records use the same route for create and update, keyed on PkDetalhe
                // being 0 or not.
                return this.GravarDetalheOcorrencia(Info);
            };
            Get["api/planoManutencao/inv/{id}"] = x =>
            {
                int IdInventario = (int)x.id;
                // This and the next route share the method name GetPlanosManutencao. The int
                // argument selects the overload for a single asset, and the bound FiltroPesquisa
                // selects the filtered-list overload.
                return this.Response.AsJson(this.GetPlanosManutencao(IdInventario), HttpStatusCode.OK);
            };
            Post["api/planoManutencao/lista/"] = x =>
            {
                PlanoManutencao.FiltroPesquisa Info = this.Bind();
                return this.Response.AsJson(this.GetPlanosManutencao(Info), HttpStatusCode.OK);
            };
            Get["api/planoManutencao/intervencoes/{id}"] = x =>
            {
                int IdPlanoManutencao = (int)x.id;
                return this.Response.AsJson(this.GetIntervencoesPlanosManutencao(IdPlanoManutencao), HttpStatusCode.OK);
            };
            Get["api/planoManutencao/intervencoes/inv/{id}/{idinv}"] = x =>
            {
                int IdPlanoManutencao = (int)x.id;
                int IdInventario = (int)x.idinv;
                // Two route segments select the two-argument overload, which also narrows the
                // interventions to one inventory item.
                return this.Response.AsJson(this.GetIntervencoesPlanosManutencao(IdPlanoManutencao, IdInventario), HttpStatusCode.OK);
            };
            Post["api/planoManutencao/gravar"] = x =>
            {
                PlanoManutencao Info = this.Bind();
                // A single PlanoManutencao body is saved against one asset. The next route binds
                // ListaBens instead, which selects the overload that saves one plan for a list of
                // assets.
                return this.GravarPlanoManutencao(Info);
            };
            Post["api/planoManutencao/gravar/lista"] = x =>
            {
                PlanoManutencao.ListaBens Info = this.Bind();
                return this.GravarPlanoManutencao(Info);
            };
            Post["api/planoManutencao/gravar/intervencoes"] = x =>
            {
                PlanoIntervencoes Info = this.Bind();
                // Interventions carry their own list of associated assets.
                // GravarIntervencoesPlanoManutencao prunes that list before saving.
                return this.GravarIntervencoesPlanoManutencao(Info);
            };
            Delete["api/planoManutencao/remove/{id}"] = x =>
            {
                int id = (int)x.id;
                // Delete routes return the handler's Response directly, so a refusal comes back as
                // 400 with a message rather than as an exception.
                return this.RemovePlanoManutencao(id);
            };
            Get["api/Encaminhamentos/lista"] = x =>
            {
                return this.Response.AsJson(this.GetResponsaveisEncaminhamentos(), HttpStatusCode.OK);
            };
            Post["api/Encaminhamentos/gravar"] = x =>
            {
                Encaminhamento Info = this.Bind();
                // Forwardings are saved only after both dates parse, the sender and destination
                // differ, and no overlapping forwarding exists; GravarEncaminhamento checks these.
                return this.GravarEncaminhamento(Info);
            };
            Get["api/Encaminhamentos/lista/responsaveis"] = x =>
            {
                return this.Response.AsJson(this.GetResponsaveisComoUtilizador(), HttpStatusCode.OK);
            };
            Get["api/planoManutencao/bensAssociados/{id}"] = x =>
            {
                int IdPlano = (int)x.id;
                return this.Response.AsJson(this.GetBensAssociadoPlanoManutencao(IdPlano), HttpStatusCode.OK);
            };
            Delete["api/Encaminhamentos/remove/{id}"] = x =>
            {
                int id = (int)x.id;
                return this.RemoveEncaminhamento(id);
            };
            Get["api/planoManutencao/intervencao/bensAssociados/{idplano}/{idplanoIntervencao}/{mostrartodos}"] = x =>
            {
                int IdPlano = (int)x.idplano;
                int IdPlanoIntervencao = (int)x.idplanoIntervencao;
                // Only the value 1 maps to true. For example, a final segment of 1 shows all
                // assets, while 0, 2 or any other number maps to false.
                bool Mostrar = (int)x.mostrartodos == 1 ? true : false;
                return this.Response.AsJson(this.GetBensAssociadosPlanoIntervencao(IdPlano, IdPlanoIntervencao, Mostrar), HttpStatusCode.OK);
            };
            Post["api/ocorrencia/estados/encerrar"] = x =>
            {
                Ocorrencias.Detalhes Info = this.Bind();
                // Closing is posted as a detail record. The bound Detalhes supplies FkOcorrencia,
                // which identifies the occurrence to close, and the text of the closing note.
                return this.EncerraOcorrencia(Info);
            };
            Get["api/ocorrencia/oc/{id}"] = x =>
            {
                int IdOcorrencia = (int)x.id;
                return this.Response.AsJson(this.GetOcorrencia (IdOcorrencia), HttpStatusCode.OK);
            };
            Delete["api/planoManutencaoIntervencao/remove/{id}"] = x =>
            {
                int id = (int)x.id;
                return this.RemovePlanoManutencaoIntervencao(id);
            };
            Delete["api/ocorrencia/remove/{id}"] = x =>
            {
                int id = (int)x.id;
                return this.RemoveOcorrencia(id);
            };
            Delete["api/ocorrencia/detalhes/remove/{id}"] = x =>
            {
                int id = (int)x.id;
                return this.RemoveDetalheOcorrencia(id);
            };
        }

        /// <summary>
        /// Returns the occurrences visible to the logged-in user. A caller with neither the
        /// Supervisor nor the Responsável profile has the filter pinned to their own responsible
        /// record. All other callers keep the filter they sent.
        /// </summary>
        public List<Ocorrencias> GetOcorrencias(Ocorrencias.FiltroPesquisa Filtro)
        {
            OcorrenciasService s = new OcorrenciasService();
            CLogin p = new CLogin();
            CLogin l = p.Valido(this.Context);
            // An unresolved login yields an empty list rather than an error, so the JSON route
            // still answers 200 with [].
            if (l == null)
                return new List<Ocorrencias>();
            // The user key is copied into p before GetPerfisAcessos runs, matching the order used
            // by every handler here.
            p.PK_Utilizador = l.PK_Utilizador;

            // Profile names are compared after ToUpper on both sides, so a stored "supervisor" or
            // "SUPERVISOR" matches "Supervisor".
            if (!p.GetPerfisAcessos(l).Exists(x => x.NomePerfil.ToUpper() == "Supervisor".ToUpper() || x.NomePerfil.ToUpper() == "Responsável".ToUpper()))
            {
                // The responsible row is loaded by its Fk_Utilizador column. Its key replaces
                // whatever FkResponsavel the client placed in the filter.
                I_Responsavel oRes = new I_Responsavel(I_Responsavel.Columns.Fk_Utilizador, l.PK_Utilizador);
                Filtro.FkResponsavel = oRes.Pk_Responsavel;
                return s.GetOcorrencias(Filtro, l.PK_Utilizador);
            }
            else
            {
                // Both branches make the same service call; they differ only in whether the filter
                // was rewritten above.
                return s.GetOcorrencias(Filtro, l.PK_Utilizador);
            }

        }

        /// <summary>
        /// Pass-through with no login or profile check; it returns the service's detail rows for
        /// the given inventory key.
        /// </summary>
        public List<OcorrenciaDetalhes> GetOcorrenciasInv(int IdInventario)
        {
            OcorrenciasService s = new OcorrenciasService();
            return s.GetOcorrenciasInv(IdInventario);
        }


        /// <summary>
        /// Pass-through returning the detail records of one occurrence, with no login check.
        /// </summary>
        public List<Ocorrencias.Detalhes> GetDetalhesOcorrencia(int FkOcorrencia)
        {
            OcorrenciasService s = new OcorrenciasService();
            return s.GetDetalhesOcorrencias(FkOcorrencia);
        }

        /// <summary>
        /// Returns the list of occurrence states; callers use these values as the IdEstado required
        /// by GravarOcorrencia.
        /// </summary>
        public List<EstadosOcorrencia> GetEstadosOcorrencia()
        {
            OcorrenciasService s = new OcorrenciasService();
            return s.GetEstados();
        }

        /// <summary>
        /// Single-asset overload: no login check, the result depends only on the inventory key.
        /// </summary>
        public List<PlanoManutencao> GetPlanosManutencao(int IdInv)
        {
            OcorrenciasService s = new OcorrenciasService();
            return s.GetPlanosManutencao(IdInv);
        }

        /// <summary>
        /// Lists a plan's interventions with no login check. The two-argument overload below also
        /// passes an inventory key to the service.
        /// </summary>
        public List<PlanoIntervencoes> GetIntervencoesPlanosManutencao(int IdPlanoManutencao)
        {
            OcorrenciasService s = new OcorrenciasService();
            return s.GetIntervencoesPlanosManutencao(IdPlanoManutencao);
        }

        public List<PlanoIntervencoes> GetIntervencoesPlanosManutencao(int IdPlanoManutencao, int IdInventario)
        {
            OcorrenciasService s = new OcorrenciasService();
            return s.GetIntervencoesPlanosManutencao(IdPlanoManutencao, IdInventario);
        }

        /// <summary>
        /// Same restriction rule as GetOcorrencias, applied to the maintenance-plan filter.
        /// F.FkResponsavel is overwritten for callers without the Supervisor or Responsável
        /// profile.
        /// </summary>
        public List<PlanoManutencao> GetPlanosManutencao(FiltroPesquisa F)
        {
            OcorrenciasService s = new OcorrenciasService();
            CLogin p = new CLogin();
            CLogin l = p.Valido(this.Context);
            if (l == null)
                return new List<PlanoManutencao>();

            p.PK_Utilizador = l.PK_Utilizador;
            if (!p.GetPerfisAcessos(l).Exists(x => x.NomePerfil.ToUpper() == "Supervisor".ToUpper() || x.NomePerfil.ToUpper() == "Responsável".ToUpper()))
            {
                I_Responsavel oRes = new I_Responsavel(I_Responsavel.Columns.Fk_Utilizador, l.PK_Utilizador);
                F.FkResponsavel = oRes.Pk_Responsavel;

                return s.GetPlanosManutencao(F);
            }
            else
            {
                return s.GetPlanosManutencao(F);
            }

        }

        /// <summary>
        /// Delegates to ResponsaveisService rather than OcorrenciasService. Serves the
        /// responsible-people list route under Encaminhamentos.
        /// </summary>
        public List<CResponsavel> GetResponsaveisComoUtilizador()
        {
            ResponsaveisService s = new ResponsaveisService ();
            return s.GetResponsaveisComoUtilizador();
        }

        /// <summary>
        /// Creates or updates an occurrence under the sem lock. Creation needs the create
        /// permission on "Menu gestão" and an update needs the edit permission. Descricao and
        /// IdEstado are validated, an inventory number is resolved to its key, and the service
        /// saves the record together with the user's name.
        /// </summary>
        public Response GravarOcorrencia(Ocorrencias Info)
        {
            // sem is static, so this block excludes every other locked writer in the process, not
            // only other calls to this method.
            lock (sem)
            {
                if (Info == null)
                {
                    // A null body is rejected before any login or database lookup.
                    return Utils.EnviarMensagemErro("Valor Nulo", null, HttpStatusCode.BadRequest);
                }
                CLogin p = new CLogin();


                CLogin l = p.Valido(this.Context);

                if (l == null)
                    return "Utilizador inválido";
                p.PK_Utilizador = l.PK_Utilizador;

                // The profile list is loaded once and reused by both Exists checks below.
                List<CTipoPerfil> ListaPerAcessos = p.GetPerfisAcessos(l);
                List<string> PerfisPemitidos = new List<string>()
                { "Supervisor".ToUpper(),
                    "Gestor".ToUpper(),
                    "Responsável".ToUpper()
                };

                // Supervisor is also in PerfisPemitidos, so the request passes when any profile,
                // upper-cased, equals SUPERVISOR, GESTOR or RESPONSÁVEL. For example, a user whose
                // only profile is "gestor" passes, while one with only an unlisted profile is
                // rejected.
                if (!ListaPerAcessos.Exists(x => x.NomePerfil.ToUpper() == "Supervisor".ToUpper()) &&
                    !ListaPerAcessos.Exists(y => PerfisPemitidos.Contains(y.NomePerfil.ToUpper()))
                    )
                {
                    return Utils.EnviarMensagemErro("Não tem permissões", null, HttpStatusCode.BadRequest);
                }

                // Key 0 marks a new occurrence and requires the create permission. Any other key
                // is an edit and requires the edit permission on the same menu.
                if (Info.PkOcorrencia == 0)
                {
                    if (!p.TemAcessoMenu(base.Context, "Menu gestão", CLogin.PERMISSOES.PCriar.ToString()))
                    {
                        return Utils.EnviarMensagemErro("Não tem permissões para este menu", null, HttpStatusCode.BadRequest);
                    }
                }
                else
                if (!p.TemAcessoMenu(base.Context, "Menu gestão", CLogin.PERMISSOES.PEditar.ToString()))
                {
                    return Utils.EnviarMensagemErro("Não tem permissões para este menu", null, HttpStatusCode.BadRequest);
                }

                //Validação forte dos dados de entrada antes da inserção/atualização na DB!!!
                if (String.IsNullOrEmpty(Info.Descricao))
                {
                    // IsNullOrEmpty rejects both a missing and an empty Descricao; a string of
                    // spaces still passes.
                    return Utils.EnviarMensagemErro("Descrição inválida", null, HttpStatusCode.BadRequest);
                }
                // State 0 is rejected, so the client must send one of the state keys from
                // GetEstadosOcorrencia.
                if (Info.IdEstado == 0)
                {
                    return Utils.EnviarMensagemErro("Estado inválido", null, HttpStatusCode.BadRequest);

                }

                try
                {
                    // New records, and edits whose Data arrived as DateTime.MinValue, get the
                    // server's current time. Edits that carry a date keep it. For example, a new
                    // occurrence saved at 14:05:09 gets Hora "14:05:09" in 24-hour form.
                    if (Info.PkOcorrencia == 0 || Info.Data == DateTime.MinValue)
                    {
                        Info.Data = DateTime.Now;
                        Info.Hora = Info.Data.ToString("HH:mm:ss");

                    }
                    string NomeResponsavel;

                    // Only a positive inventory number triggers the lookup; 0 or a negative number
                    // leaves IdInv as the client sent it.
                    if (Info.NumInv > 0)
                    {
                        I_Inventario oInv = new I_Inventario(I_Inventario.Columns.NumInventario, Info.NumInv);
                        // IsNew on a freshly loaded entity means no row matched NumInventario, so
                        // the occurrence is refused instead of being linked to nothing.
                        if (oInv.IsNew)
                        {
                            return Utils.EnviarMensagemErro("O nº de inventário não existe", null, HttpStatusCode.BadRequest);
                        }
                        // The client's IdInv is replaced by the key of the row found, so NumInv
                        // takes precedence whenever it is positive.
                        Info.IdInv = oInv.Pk_Inventario;

                    }
                    OcorrenciasService a = new OcorrenciasService();


                    // The display name of the logged-in user is sent as NomeResponsavel. The
                    // service also receives the login name and the user key.
                    NomeResponsavel = InovarMembership.GetNome(l.PK_Utilizador);
                    a.SaveOcorrencia(Info, base.Context.CurrentUser.UserName, p.PK_Utilizador,  NomeResponsavel);
                    return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
                }
                catch (Exception ex)
                {
                    // Any failure inside the try, from the lookup or the save, is rethrown with
                    // status BadRequest and an empty message, keeping the original exception as
                    // the inner one.
                    throw new DradetixAppException(HttpStatusCode.BadRequest, "", ex);
                }
            }
        }

        /// <summary>
        /// Creates or updates an occurrence detail under the sem lock, using the same profile and
        /// "Menu gestão" permission rules as GravarOcorrencia keyed on PkDetalhe. No content fields
        /// are validated here. Date, time and issuer are always set on the server before saving.
        /// </summary>
        public Response GravarDetalheOcorrencia(Ocorrencias.Detalhes Info)
        {
            lock (sem)
            {
                if (Info == null)
                {
                    return Utils.EnviarMensagemErro("Valor Nulo", null, HttpStatusCode.BadRequest);
                }
                CLogin p = new CLogin();


                CLogin l = p.Valido(this.Context);

                if (l == null)
                    return "Utilizador inválido";
                p.PK_Utilizador = l.PK_Utilizador;

                List<CTipoPerfil> ListaPerAcessos = p.GetPerfisAcessos(l);
                List<string> PerfisPemitidos = new List<string>()
                { "Supervisor".ToUpper(),
                    "Gestor".ToUpper(),
                    "Responsável".ToUpper()
                };

                if (!ListaPerAcessos.Exists(x => x.NomePerfil.ToUpper() == "Supervisor".ToUpper()) &&
                    !ListaPerAcessos.Exists(y => PerfisPemitidos.Contains(y.NomePerfil.ToUpper()))
                    )
                {
                    return Utils.EnviarMensagemErro("Não tem permissões", null, HttpStatusCode.BadRequest);
                }

                if (Info.PkDetalhe == 0)
                {
                    if (!p.TemAcessoMenu(base.Context, "Menu gestão", CLogin.PERMISSOES.PCriar.ToString()))
                    {
                        return Utils.EnviarMensagemErro("Não tem permissões para este menu", null, HttpStatusCode.BadRequest);
                    }
                }
                else
                if (!p.TemAcessoMenu(base.Context, "Menu gestão", CLogin.PERMISSOES.PEditar.ToString()))
                {
                    return Utils.EnviarMensagemErro("Não tem permissões para este menu", null, HttpStatusCode.BadRequest);
                }

                try
                {

                    string NomeEmissor = InovarMembership.GetNome(l.PK_Utilizador);
                    // The client's Data, DataHora and Emissor are always overwritten, on edits as
                    // well as on creation, so a saved detail shows the last saver and the time of
                    // that save.
                    Info.Data = DateTime.Now;
                    Info.DataHora = Info.Data.ToString("HH:mm:ss");
                    Info.Emissor = NomeEmissor;

                    OcorrenciasService a = new OcorrenciasService();
                    a.SaveDetalheOcorrencia(Info, base.Context.CurrentUser.UserName);
                    return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
                }
                catch (Exception ex)
                {
                    throw new DradetixAppException(HttpStatusCode.BadRequest, "", ex);
                }
            }
        }

        /// <summary>
        /// Saves one maintenance plan for a single asset under the sem lock. It uses the "Menu
        /// manutenção" create or edit permission keyed on PkPlano. It requires Descricao and
        /// Titulo, checks the start date string, and takes the plan's responsible from the asset
        /// record.
        /// </summary>
        public Response GravarPlanoManutencao(PlanoManutencao Info)
        {
            lock (sem)
            {
                if (Info == null)
                {
                    return Utils.EnviarMensagemErro("Valor Nulo", null, HttpStatusCode.BadRequest);
                }
                CLogin p = new CLogin();


                CLogin l = p.Valido(this.Context);

                if (l == null)
                    return "Utilizador inválido";
                p.PK_Utilizador = l.PK_Utilizador;

                List<CTipoPerfil> ListaPerAcessos = p.GetPerfisAcessos(l);
                List<string> PerfisPemitidos = new List<string>()
                { "Supervisor".ToUpper(),
                    "Gestor".ToUpper(),
                    "Responsável".ToUpper()
                };

                if (!ListaPerAcessos.Exists(x => x.NomePerfil.ToUpper() == "Supervisor".ToUpper()) &&
                    !ListaPerAcessos.Exists(y => PerfisPemitidos.Contains(y.NomePerfil.ToUpper()))
                    )
                {
                    return Utils.EnviarMensagemErro("Não tem permissões", null, HttpStatusCode.BadRequest);
                }

                if (Info.PkPlano == 0)
                {
                    if (!p.TemAcessoMenu(base.Context, "Menu manutenção", CLogin.PERMISSOES.PCriar.ToString()))
                    {
                        return Utils.EnviarMensagemErro("Não tem permissões para este menu", null, HttpStatusCode.BadRequest);
                    }
                }
                else
                if (!p.TemAcessoMenu(base.Context, "Menu manutenção", CLogin.PERMISSOES.PEditar.ToString()))
                {
                    return Utils.EnviarMensagemErro("Não tem permissões para este menu", null, HttpStatusCode.BadRequest);
                }

                //Validação forte dos dados de entrada antes da inserção/atualização na DB!!!
                if (String.IsNullOrEmpty(Info.Descricao))
                {
                    return Utils.EnviarMensagemErro("Descrição inválida", null, HttpStatusCode.BadRequest);
                }
                if (String.IsNullOrEmpty(Info.Titulo))
                {
                    return Utils.EnviarMensagemErro("Titulo inválido", null, HttpStatusCode.BadRequest);
                }

                // DataInicioStr must pass Utils.CheckDataFormatYYYY_MM_dd before it is parsed. A
                // null or badly formatted string stops here with 400.
                if (!Utils.CheckDataFormatYYYY_MM_dd(Info.DataInicioStr))
                {
                    return Utils.EnviarMensagemErro("Data de inicio inválida", null, HttpStatusCode.BadRequest);
                }
                // Parsing runs only after the check, so getDataFromYYYY_MM_dd receives only
                // strings the check accepted.
                Info.DataInicio = Utils.getDataFromYYYY_MM_dd(Info.DataInicioStr);

                

                try
                {
                    // The asset is loaded by primary key. Its Fk_Responsavel replaces any
                    // FkResponsavel sent by the client.
                    I_Inventario oInv = new I_Inventario(Info.FkInventario);
                    Info.FkResponsavel = oInv.Fk_Responsavel;
                    OcorrenciasService a = new OcorrenciasService();
                    // The single FkInventario is wrapped in a one-element list and passed together
                    // with the plan to the service.
                    a.SavePlanoManutencao(Info, new List<int>() { Info.FkInventario }, base.Context.CurrentUser.UserName);
                    return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
                }
                catch (Exception ex)
                {
                    throw new DradetixAppException(HttpStatusCode.BadRequest, "", ex);
                }
            }
        }

        /// <summary>
        /// Saves one plan for several selected assets under the sem lock. Only the create
        /// permission is checked, whatever key the body carries. It validates Descricao, Titulo,
        /// the asset list and the start date before calling the list overload of
        /// SavePlanoManutencao.
        /// </summary>
        public Response GravarPlanoManutencao(PlanoManutencao.ListaBens Info)
        {
            lock (sem)
            {
                if (Info == null)
                {
                    return Utils.EnviarMensagemErro("Valor Nulo", null, HttpStatusCode.BadRequest);
                }
                CLogin p = new CLogin();


                CLogin l = p.Valido(this.Context);

                if (l == null)
                    return "Utilizador inválido";
                p.PK_Utilizador = l.PK_Utilizador;

                List<CTipoPerfil> ListaPerAcessos = p.GetPerfisAcessos(l);
                List<string> PerfisPemitidos = new List<string>()
                { "Supervisor".ToUpper(),
                    "Gestor".ToUpper(),
                    "Responsável".ToUpper()
                };

                if (!ListaPerAcessos.Exists(x => x.NomePerfil.ToUpper() == "Supervisor".ToUpper()) &&
                    !ListaPerAcessos.Exists(y => PerfisPemitidos.Contains(y.NomePerfil.ToUpper()))
                    )
                {
                    return Utils.EnviarMensagemErro("Não tem permissões", null, HttpStatusCode.BadRequest);
                }

               
                    // No branch on a primary key here; the create permission on "Menu manutenção"
                    // is required on every call to this overload.
                    if (!p.TemAcessoMenu(base.Context, "Menu manutenção", CLogin.PERMISSOES.PCriar.ToString()))
                    {
                        return Utils.EnviarMensagemErro("Não tem permissões para este menu", null, HttpStatusCode.BadRequest);
                    }
                

                //Validação forte dos dados de entrada antes da inserção/atualização na DB!!!
                if (String.IsNullOrEmpty(Info.Descricao))
                {
                    return Utils.EnviarMensagemErro("Descrição inválida", null, HttpStatusCode.BadRequest);
                }
                if (String.IsNullOrEmpty(Info.Titulo))
                {
                    return Utils.EnviarMensagemErro("Titulo inválido", null, HttpStatusCode.BadRequest);
                }

                // A null list and an empty list are both refused, so at least one asset key must
                // be sent.
                if (Info.LstIdInventario == null || Info.LstIdInventario.Count == 0)
                {
                    return Utils.EnviarMensagemErro("Não foram selecionados 'Bens' para gravar planos de manutenção", null, HttpStatusCode.BadRequest);
                }
                if (!Utils.CheckDataFormatYYYY_MM_dd(Info.DataInicioStr))
                {
                    return Utils.EnviarMensagemErro("Data de inicio inválida", null, HttpStatusCode.BadRequest);
                }
                // The date is parsed only after the list and format checks have passed.
                Info.DataInicio = Utils.getDataFromYYYY_MM_dd(Info.DataInicioStr);
                


                try
                {
                    OcorrenciasService a = new OcorrenciasService();
                    // Unlike the single-asset overload, no inventory is loaded here. The whole
                    // ListaBens object goes to the service with the login name.
                    a.SavePlanoManutencao(Info,  base.Context.CurrentUser.UserName);
                    return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
                }
                catch (Exception ex)
                {
                    throw new DradetixAppException(HttpStatusCode.BadRequest, "", ex);
                }
            }
        }

        /// <summary>
        /// Saves an intervention of a maintenance plan under the sem lock, using the "Menu
        /// manutenção" create or edit permission keyed on Pk_PlanoIntervencao. It validates the
        /// description and date. It drops assets not marked as associated, and for a new
        /// intervention it requires at least one to remain.
        /// </summary>
        public Response GravarIntervencoesPlanoManutencao (PlanoIntervencoes Info)
        {
            lock (sem)
            {
                if (Info == null)
                {
                    return Utils.EnviarMensagemErro("Valor Nulo", null, HttpStatusCode.BadRequest);
                }
                CLogin p = new CLogin();


                CLogin l = p.Valido(this.Context);

                if (l == null)
                    return "Utilizador inválido";
                p.PK_Utilizador = l.PK_Utilizador;

                List<CTipoPerfil> ListaPerAcessos = p.GetPerfisAcessos(l);
                List<string> PerfisPemitidos = new List<string>()
                { "Supervisor".ToUpper(),
                    "Gestor".ToUpper(),
                    "Responsável".ToUpper(),
                };

                if (!ListaPerAcessos.Exists(x => x.NomePerfil.ToUpper() == "Supervisor".ToUpper()) &&
                    !ListaPerAcessos.Exists(y => PerfisPemitidos.Contains(y.NomePerfil.ToUpper()))
                    )
                {
                    return Utils.EnviarMensagemErro("Não tem permissões", null, HttpStatusCode.BadRequest);
                }

                if (Info.Pk_PlanoIntervencao == 0)
                {
                    if (!p.TemAcessoMenu(base.Context, "Menu manutenção", CLogin.PERMISSOES.PCriar.ToString()))
                    {
                        return Utils.EnviarMensagemErro("Não tem permissões para este menu", null, HttpStatusCode.BadRequest);
                    }
                }
                else
                if (!p.TemAcessoMenu(base.Context, "Menu manutenção", CLogin.PERMISSOES.PEditar.ToString()))
                {
                    return Utils.EnviarMensagemErro("Não tem permissões para este menu", null, HttpStatusCode.BadRequest);
                }

                //Validação forte dos dados de entrada antes da inserção/atualização na DB!!!
                if (String.IsNullOrEmpty(Info.Descricao))
                {
                    return Utils.EnviarMensagemErro("Descrição inválida", null, HttpStatusCode.BadRequest);
                }
                // DataStr is checked, then parsed into Data. A bad or missing string stops with
                // "Data inválida" before the asset list is examined.
                if (!Utils.CheckDataFormatYYYY_MM_dd(Info.DataStr))
                {
                    return Utils.EnviarMensagemErro("Data inválida", null, HttpStatusCode.BadRequest);
                }
                Info.Data = Utils.getDataFromYYYY_MM_dd(Info.DataStr);
                // A missing list is rejected for both new and existing interventions.
                if (Info.lstInvIntervencao == null)
                {
                    return Utils.EnviarMensagemErro("Indique o(s) ben(s) que pretende associar a esta intervenção", null, HttpStatusCode.BadRequest);
                }
                else
                {
                    // Entries with Associado false are removed in place. For example, three
                    // entries flagged true, false, true leave two, and only these reach the
                    // service.
                    Info.lstInvIntervencao.RemoveAll(x => x.Associado == false);
                    // An empty list after pruning is refused only for a new intervention (key 0).
                    // An existing intervention may be saved with no associated assets left.
                    if (Info.Pk_PlanoIntervencao == 0 && Info.lstInvIntervencao.Count == 0)
                    {
                        return Utils.EnviarMensagemErro("Indique o(s) ben(s) que pretende associar a esta intervenção", null, HttpStatusCode.BadRequest);
                    }
                }

                try
                {
                    OcorrenciasService a = new OcorrenciasService();
                    // The pruned Info, including the parsed Data, is what the service receives.
                    a.SaveIntervencoesPlanoManutencao(Info, base.Context.CurrentUser.UserName);
                    return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
                }
                catch (Exception ex)
                {
                    throw new DradetixAppException(HttpStatusCode.BadRequest, "", ex);
                }
            }
        }

        /// <summary>
        /// Creates or updates a forwarding between two responsibles under the sem lock, using the
        /// "Menu gestão" create or edit permission keyed on PkEncaminhamento. Both dates must pass
        /// the format check. The sender must be set and differ from the destination, and the
        /// service must report no existing forwarding for that pair and period before saving.
        /// </summary>
        public Response GravarEncaminhamento(Encaminhamento Info)
        {
            lock (sem)
            {
                if (Info == null)
                {
                    return Utils.EnviarMensagemErro("Valor Nulo", null, HttpStatusCode.BadRequest);
                }
                CLogin p = new CLogin();


                CLogin l = p.Valido(this.Context);

                if (l == null)
                    return "Utilizador inválido";
                p.PK_Utilizador = l.PK_Utilizador;

                List<CTipoPerfil> ListaPerAcessos = p.GetPerfisAcessos(l);
                List<string> PerfisPemitidos = new List<string>()
                { "Supervisor".ToUpper(),
                    "Gestor".ToUpper(),
                    "Responsável".ToUpper()
                };

                if (!ListaPerAcessos.Exists(x => x.NomePerfil.ToUpper() == "Supervisor".ToUpper()) &&
                    !ListaPerAcessos.Exists(y => PerfisPemitidos.Contains(y.NomePerfil.ToUpper()))
                    )
                {
                    return Utils.EnviarMensagemErro("Não tem permissões", null, HttpStatusCode.BadRequest);
                }

                if (Info.PkEncaminhamento == 0)
                {
                    if (!p.TemAcessoMenu(base.Context, "Menu gestão", CLogin.PERMISSOES.PCriar.ToString()))
                    {
                        return Utils.EnviarMensagemErro("Não tem permissões para este menu", null, HttpStatusCode.BadRequest);
                    }
                }
                else
                if (!p.TemAcessoMenu(base.Context, "Menu gestão", CLogin.PERMISSOES.PEditar.ToString()))
                {
                    return Utils.EnviarMensagemErro("Não tem permissões para este menu", null, HttpStatusCode.BadRequest);
                }

               
                // Start and end dates are each checked before parsing. The first bad one decides
                // which error message the client sees.
                if (!Utils.CheckDataFormatYYYY_MM_dd(Info.DataInicioStr))
                {
                    return Utils.EnviarMensagemErro("Data de inicio inválida", null, HttpStatusCode.BadRequest);
                }
                Info.DataInicio = Utils.getDataFromYYYY_MM_dd(Info.DataInicioStr);

                if (!Utils.CheckDataFormatYYYY_MM_dd(Info.DataFimStr))
                {
                    return Utils.EnviarMensagemErro("Data final inválida", null, HttpStatusCode.BadRequest);
                }
                Info.DataFim = Utils.getDataFromYYYY_MM_dd(Info.DataFimStr);

                // Sender 0 is rejected, so the client must supply an existing responsible key as
                // the sender.
                if (Info.FkResponsavel == 0)
                {
                    return Utils.EnviarMensagemErro("O gestor que está a utilizar como emissor de encaminhamento não é válido", null, HttpStatusCode.BadRequest);
                }
                // For example, FkResponsavel 7 with FkResponsavelDestino 7 is refused. The check
                // runs after the zero check, so a 0/0 pair gets the sender message instead.
                if (Info.FkResponsavel == Info.FkResponsavelDestino)
                {
                    return Utils.EnviarMensagemErro("Não é possivel o gestor encaminhar para si próprio", null, HttpStatusCode.BadRequest);
                }

                try
                {
                    OcorrenciasService a = new OcorrenciasService();
                    // The existence check receives the forwarding's own key along with the sender,
                    // destination and period. It runs inside the try, so a database error here is
                    // wrapped like a save error.
                    if (a.ExisteEncaminhamento(Info.PkEncaminhamento, Info.FkResponsavel, Info.FkResponsavelDestino, Info.DataInicio ,Info.DataFim))
                    {
                        return Utils.EnviarMensagemErro("Já existe um encaminhamento para o mesmo gestor no mesmo periodo", null, HttpStatusCode.BadRequest);
                    }
                    a.SaveEncaminhamento(Info, base.Context.CurrentUser.UserName);
                    return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
                }
                catch (Exception ex)
                {
                    throw new DradetixAppException(HttpStatusCode.BadRequest, "", ex);
                }
            }
        }

        /// <summary>
        /// Lists forwardings. Callers with the Supervisor or Responsável profile see all of them.
        /// Other callers see only those of their own responsible record, and an empty list when no
        /// such record is linked to their user.
        /// </summary>
        public List<Encaminhamento> GetResponsaveisEncaminhamentos()
        {
            CLogin p = new CLogin();

            CLogin l = p.Valido(this.Context);
            if (l == null)
                return new List<Encaminhamento>();

            p.PK_Utilizador = l.PK_Utilizador;
            List<CTipoPerfil> Per = p.GetPerfisAcessos(l);
            
            OcorrenciasService s = new OcorrenciasService();

            if (!Per.Exists(x => x.NomePerfil.ToUpper() == "Supervisor".ToUpper() || x.NomePerfil.ToUpper() == "Responsável".ToUpper()))
            {
                I_Responsavel oRes = new I_Responsavel(I_Responsavel.Columns.Fk_Utilizador, l.PK_Utilizador);
                // Both a missing row (IsNew) and a zero key are treated as no responsible, giving
                // an empty list instead of querying with an unusable key.
                if (!oRes.IsNew && oRes.Pk_Responsavel != 0)
                {
                    return s.GetEncaminhamentosResponsavel(oRes.Pk_Responsavel);
                }
                else
                    return new List<Encaminhamento>();
            }
            else
            {
                return s.GetEncaminhamentos();
            }
            
        }

        /// <summary>
        /// Pass-through with no login check; it returns the assets linked to the given plan.
        /// </summary>
        public List<BensAssociados> GetBensAssociadoPlanoManutencao(int PkPlano)
        {
            OcorrenciasService s = new OcorrenciasService();
            return s.GetBensAssociadoPlanoManutencao(PkPlano);
        }

        /// <summary>
        /// Deletes a maintenance plan under the sem lock, after checking the delete permission on
        /// "Menu manutenção". A plan that already has interventions is refused. The removal is
        /// recorded through ServicoLog with the plan's title.
        /// </summary>
        public Response RemovePlanoManutencao (int PkPlano)
        {
            lock (sem)
            {
                CLogin p = new CLogin();


                CLogin l = p.Valido(this.Context);

                if (l == null)
                    return "Utilizador inválido";
                p.PK_Utilizador = l.PK_Utilizador;
                List<CTipoPerfil> ListaPer = p.GetPerfisAcessos(l);

                if (!p.TemAcessoMenu(base.Context, "Menu manutenção", CLogin.PERMISSOES.PApagar.ToString()))
                {
                    return Utils.EnviarMensagemErro("Não tem permissões para este menu", null, HttpStatusCode.BadRequest);
                }

                try
                {
                    OcorrenciasService o = new OcorrenciasService();
                    // This check runs before anything is deleted, so a plan with interventions is
                    // left untouched and the client gets 400.
                    if (o.ExisteIntervencoesPlano(PkPlano))
                    {
                        return Utils.EnviarMensagemErro("Não é possivel remover este plano, porque já tem intervenções associadas", null, HttpStatusCode.BadRequest);
                    }
                    // The plan is loaded before RemovePlanoDeManutencao so its Titulo is still in
                    // memory for the log entry written after the row is gone.
                    I_PlanoManutencao Pl = new I_PlanoManutencao(PkPlano);
                    o.RemovePlanoDeManutencao(PkPlano);


                    ServicoLog Log = new ServicoLog();
                    // Logs the action label, the removed key, the title and the login name; the
                    // fourth argument is empty here.
                    Log.RegistarLog("PLANO MANUT. REMOVIDO", PkPlano, "Titulo:" + Pl.Titulo, "", base.Context.CurrentUser.UserName);
                    return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
                }
                catch (Exception ex)
                {
                    throw new DradetixAppException(HttpStatusCode.BadRequest, "", ex);
                }
            }
        }

        /// <summary>
        /// Deletes a forwarding under the sem lock, after checking the delete permission on "Menu
        /// gestão". The record's dates and responsibles are logged through ServicoLog.
        /// </summary>
        public Response RemoveEncaminhamento(int PkEncaminhamento)
        {
            lock (sem)
            {
                CLogin p = new CLogin();


                CLogin l = p.Valido(this.Context);

                if (l == null)
                    return "Utilizador inválido";
                p.PK_Utilizador = l.PK_Utilizador;
                List<CTipoPerfil> ListaPer = p.GetPerfisAcessos(l);

                if (!p.TemAcessoMenu(base.Context, "Menu gestão", CLogin.PERMISSOES.PApagar.ToString()))
                {
                    return Utils.EnviarMensagemErro("Não tem permissões para este menu", null, HttpStatusCode.BadRequest);
                }

                try
                {
                    OcorrenciasService o = new OcorrenciasService();
                    // The forwarding is loaded before removal so its dates and responsible keys
                    // are still available for the log text afterwards.
                    I_OcorrEncaminhamento En = new I_OcorrEncaminhamento(PkEncaminhamento);
                    o.RemoveEncaminhamento(PkEncaminhamento);


                    ServicoLog Log = new ServicoLog();
                    // The third log argument holds the start date. The fourth joins end date,
                    // sender key and destination key into one string, for example ", Fim:
                    // <end>,FkGestor: 3, FkGestorDestino: 8".
                    Log.RegistarLog("ENCAMINHAMENTO REMOVIDO", PkEncaminhamento, "Inicio:" + En.DataInicio, ", Fim: " + En.DataFim + ",FkGestor: " + En.FK_Responsavel + ", FkGestorDestino: " + En.FK_ResponsavelDestino, base.Context.CurrentUser.UserName);
                    return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
                }
                catch (Exception ex)
                {
                    throw new DradetixAppException(HttpStatusCode.BadRequest, "", ex);
                }
            }
        }

        /// <summary>
        /// Pass-through with no login check. MostrarTodos comes from the route's mostrartodos
        /// segment, which is true only for the value 1.
        /// </summary>
        public List<Dradetix.Models.PlanoIntervencoes.BensAssociados> GetBensAssociadosPlanoIntervencao (int IdPlano, int IdPlanoManutIntervencoes, bool MostrarTodos)
        {
            OcorrenciasService s = new OcorrenciasService();
            return s.GetBensAssociadosPlanoIntervencao(IdPlano, IdPlanoManutIntervencoes, MostrarTodos);
        }

        /// <summary>
        /// Closes an occurrence and then stores the closing note as a detail, after checking the
        /// edit permission on "Menu gestão". Unlike the save methods above, it runs without taking
        /// the sem lock.
        /// </summary>
        public Response EncerraOcorrencia (Ocorrencias.Detalhes Dados)
        {
            CLogin p = new CLogin();
            CLogin l = p.Valido(this.Context);
            if (l == null)
                return "Utilizador inválido";
            p.PK_Utilizador = l.PK_Utilizador;
            List<CTipoPerfil> ListaPer = p.GetPerfisAcessos(l);

            if (!p.TemAcessoMenu(base.Context, "Menu gestão", CLogin.PERMISSOES.PEditar.ToString()))
            {
                return Utils.EnviarMensagemErro("Não tem permissões para este menu", null, HttpStatusCode.BadRequest);
            }

            try
            {
                var NomeEmissor = InovarMembership.GetNome(l.PK_Utilizador);
                OcorrenciasService o = new OcorrenciasService();
                // Date, time and issuer are set on the server before the close, just as in
                // GravarDetalheOcorrencia.
                Dados.Data = DateTime.Now;
                Dados.DataHora = Dados.Data.ToString("HH:mm:ss");
                Dados.Emissor = NomeEmissor;
                // The occurrence is closed first. A null result stops the method with 400, so the
                // closing note is saved only when the close succeeded.
                I_Ocorrencia Ocorr = o.EncerraOcorrencia(Dados.FkOcorrencia, this.Context.CurrentUser.UserName);

                if (Ocorr == null)
                {
                    return Utils.EnviarMensagemErro("Não foi possivel encerrar a ocorrência", null, HttpStatusCode.BadRequest);
                }
                // The same Dados object, now stamped with server time and issuer, becomes the
                // closing detail of the occurrence.
                o.SaveDetalheOcorrencia(Dados, base.Context.CurrentUser.UserName);

                ServicoLog Log = new ServicoLog();
                // The log uses the entity returned by the close, so it records that occurrence's
                // description, date and inventory key.
                Log.RegistarLog("OCORRÊNCIA ENCERRADA", Dados.FkOcorrencia, "Descrição:" + Ocorr.Descricao, ", Data: " + Ocorr.Data + ",FkInv: " + Ocorr.FK_Inventario, base.Context.CurrentUser.UserName);
                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "", ex);
            }
        }

        /// <summary>
        /// Pass-through with no login check; returns the single occurrence built by the service for
        /// the given key.
        /// </summary>
        public Ocorrencias GetOcorrencia (int IdOcorrencia)
        {
            OcorrenciasService o = new OcorrenciasService();
            return o.GetOcorrencia(IdOcorrencia); 
        }

        /// <summary>
        /// Deletes one plan intervention after checking the delete permission on "Menu manutenção",
        /// without taking the sem lock. A missing record and a refusal from the service each give
        /// 400. On success the removal is logged with the intervention's description.
        /// </summary>
        public Response RemovePlanoManutencaoIntervencao(int PkPlanoIntervencao)
        {
            CLogin p = new CLogin();


            CLogin l = p.Valido(this.Context);

            if (l == null)
                return "Utilizador inválido";
            p.PK_Utilizador = l.PK_Utilizador;
            List<CTipoPerfil> ListaPer = p.GetPerfisAcessos(l);

            if (!p.TemAcessoMenu(base.Context, "Menu manutenção", CLogin.PERMISSOES.PApagar.ToString()))
            {
                return Utils.EnviarMensagemErro("Não tem permissões para este menu", null, HttpStatusCode.BadRequest);
            }

            try
            {
                OcorrenciasService o = new OcorrenciasService();
                I_PlanoManutIntervencoes Pl = new I_PlanoManutIntervencoes(PkPlanoIntervencao);
                // IsNew means no row matched the key, so the method answers that the record does
                // not exist or was already removed.
                if (Pl.IsNew)
                {
                    return Utils.EnviarMensagemErro("Não foi possivel remover. O Registo não existe, ou já pode ter sido removido", null, HttpStatusCode.BadRequest);
                }
                // The decision to allow removal belongs to the service; a false result is reported
                // to the client with the closed-plan message.
                if (!o.PodeRemoverPlanoDeManutencaoIntervencao(PkPlanoIntervencao))
                {
                    return Utils.EnviarMensagemErro("Não pode remover esta intervenção porque o plano de manutenção está encerrado", null, HttpStatusCode.BadRequest);
                }
                o.RemovePlanoDeManutencaoIntervencao(PkPlanoIntervencao);


                ServicoLog Log = new ServicoLog();
                // The description comes from the entity loaded before deletion, since the row no
                // longer exists at this point.
                Log.RegistarLog("PLANO INTERVENC. REMOVIDO", PkPlanoIntervencao, "Descrição:" + Pl.Descricao, "", base.Context.CurrentUser.UserName);
                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "", ex);
            }
        }

        /// <summary>
        /// Deletes an occurrence after checking the delete permission on "Menu gestão", without
        /// taking the sem lock. It is refused while any detail record refers to it, and on success
        /// it is logged with its description.
        /// </summary>
        public Response RemoveOcorrencia(int PkOcorrencia)
        {
            CLogin p = new CLogin();


            CLogin l = p.Valido(this.Context);

            if (l == null)
                return "Utilizador inválido";
            p.PK_Utilizador = l.PK_Utilizador;
            List<CTipoPerfil> ListaPer = p.GetPerfisAcessos(l);

            if (!p.TemAcessoMenu(base.Context, "Menu gestão", CLogin.PERMISSOES.PApagar.ToString()))
            {
                return Utils.EnviarMensagemErro("Não tem permissões para este menu", null, HttpStatusCode.BadRequest);
            }

            try
            {
                OcorrenciasService o = new OcorrenciasService();
                // Details must be removed first, through the detail-removal route, before the
                // occurrence itself can be deleted.
                if (o.ExisteOcorrenciaDetalhes(PkOcorrencia))
                {
                    return Utils.EnviarMensagemErro("Não é possivel remover esta ocorrência, porque tem registos associados", null, HttpStatusCode.BadRequest);
                }
                // Loaded before RemoveOcorrencia so the description can still be logged after
                // deletion.
                I_Ocorrencia Oc = new I_Ocorrencia(PkOcorrencia);
                o.RemoveOcorrencia(PkOcorrencia);


                ServicoLog Log = new ServicoLog();
                Log.RegistarLog("OCORRÊNCIA REMOVIDA", PkOcorrencia, "Descrição:" + Oc.Descricao, "", base.Context.CurrentUser.UserName);
                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "", ex);
            }
        }

        /// <summary>
        /// Deletes one occurrence detail after checking the delete permission on "Menu gestão",
        /// without taking the sem lock. A missing record is refused with 400. On success the
        /// removal is logged with the detail's subject.
        /// </summary>
        public Response RemoveDetalheOcorrencia(int PkDetalheOcorrencia)
        {
            CLogin p = new CLogin();


            CLogin l = p.Valido(this.Context);

            if (l == null)
                return "Utilizador inválido";
            p.PK_Utilizador = l.PK_Utilizador;
            List<CTipoPerfil> ListaPer = p.GetPerfisAcessos(l);


            if (!p.TemAcessoMenu(base.Context, "Menu gestão", CLogin.PERMISSOES.PApagar.ToString()))
            {
                return Utils.EnviarMensagemErro("Não tem permissões para este menu", null, HttpStatusCode.BadRequest);
            }

            try
            {
                OcorrenciasService o = new OcorrenciasService();
                I_DetalhesOcorrencia Oc = new I_DetalhesOcorrencia(PkDetalheOcorrencia);
                // IsNew means nothing matched the key; the client is told the record does not
                // exist or may already have been removed.
                if (Oc.IsNew)
                {
                    return Utils.EnviarMensagemErro("Não foi possivel remover. O Registo não existe, ou já pode ter sido removido", null, HttpStatusCode.BadRequest);
                }
                o.RemoveDetalheOcorrencia(PkDetalheOcorrencia);


                ServicoLog Log = new ServicoLog();
                // Assunto is read from the entity loaded before the delete, so the log keeps the
                // subject of the removed detail.
                Log.RegistarLog("DETALHE OCORRÊNCIA REMOVIDO", PkDetalheOcorrencia, "Assunto:" + Oc.Assunto, "", base.Context.CurrentUser.UserName);
                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "", ex);
            }
        }
    }

}
