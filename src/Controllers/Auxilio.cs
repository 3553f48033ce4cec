/*
 * Nancy module that exposes maintenance endpoints for inventory and accounting data. The
 * constructor maps each route to a method. Most methods first check the caller's user type, its
 * "Menu Cadastro" menu permission, or both. They then call AuxiliosService, InventarioService,
 * ContabilidadeService, ContabilidadeSNC or ExportacaoDados, often write a ServicoLog entry, and
 * answer with a Utils success or error message. A failed check returns an error response or null
 * instead of throwing, while service exceptions are mostly rethrown as BadRequest
 * DradetixAppException.
 */
using Dradetix.Models;
using Dradetix.Services;
using Dradetix.Services.SNC;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Extensions.Reflection;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Responses.Negotiation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace Dradetix.Controllers
{
    /// <summary>
    /// Route handlers are lambdas registered in the constructor; each one runs per request and
    /// reads Context, Request and Response for that request.
    /// </summary>
    public class Auxilio : SecureNancyModule
    {    

        public Auxilio()
        {
            this.Post["api/auxilio"] = x =>
            {
                // Bind fills a CInventario from the request's body or form fields; the count it
                // produces is sent back as plain text, not JSON.
                var Inv = this.Bind<CInventario>();

                return Response.AsText(DevTotalIguais(Inv));
            };

            this.Put["api/auxilio/{id}"] = x =>
            {
                // The path id is matched by the route but not passed on; Actualizar identifies the
                // record from the bound body and reads the new date from the ndata query value.
                var Inv = this.Bind<CInventario>();

                return Actualizar(Inv);
            };

            this.Post["api/auxilioInvRepetidos"] = x =>
            {              

                // POST on this path runs the correction, while the GET below only reports the
                // faulty records.
                return CorrigeDadosDuplicadosInventario();
            };

            this.Get["api/auxilioInvRepetidos"] = x =>
            {
                // The list is serialized as JSON; for a user whose type is not "Inovar" the method
                // returns null and that null is what gets serialized.
                return Response.AsJson(DevDadosDuplicadosInventario());
            };

            this.Post["api/auxilio/corrigirlocais"] = x =>
            {
                return CorrigeLocais();
            };

            this.Post["api/auxilio/corrigeDuplicacaoAnos"] = x =>
            {
                return CorrigeDadosDuplicadosAnosCivis();
            };

            this.Post["api/auxilio/AssociaInventarioAmortizacao"] = x =>
            {
                return AssociaInventarioAmortizacao();
            };

            this.Post["api/auxilio/corrigeClfuncional"] = x =>
            {
                return CorrigeClFuncionalInvalidas();
            };

            this.Post["api/auxilio/trataDaNotificacao"] = x =>
            {
                var Notificacao = this.Bind<CNotificacoes>();

                return TrataDaNotificacao(Notificacao);
            };

            this.Post["api/auxilio/centroCustosDuplicados"] = x =>
            {               
                return Response.AsJson(CorrigirCentroCustosDuplicadosNosBens());
            };

            this.Post["api/auxilio/alteraContaPatrimonial/{vinicial}/{vfinal}"] = x =>
            {
                // Both route segments are taken as raw strings and passed through unchanged as the
                // initial and final patrimonial accounts.
                var ContaInicial = (string)x.vinicial;
                var ContaFinal = (string)x.vfinal;
                return AlteraContaPatrimonial(ContaInicial, ContaFinal);
            };

            this.Post["api/auxilio/equiv/contasSNC"] = x =>
            {
                return CriaEquivContasSNC();
            };


            this.Post["api/auxilio/exporta/SICEstrDados"] = x =>
            {
                // Expects a form field named "data" holding the AnoMes filter as JSON, which
                // Newtonsoft turns into the Ano and Mes values used for the export.
                var Dados = Request.Form["data"];
                var Filtro = JsonConvert.DeserializeObject<AnoMes>(Dados);
                return GetZipSIC_EstrDados(Filtro);
            };
        }
        #region Corrigir Locais
        /// <summary>
        /// Both checks run before any work: the user type must be "Inovar" and the menu permission
        /// "PCriar" on "Menu Cadastro" must be granted. Either failure returns the same "Não tem
        /// permissões" message.
        /// </summary>
        public Response CorrigeLocais()
        {
            var user = (UserIdentity)Context.CurrentUser;
            if (user.TipoUtilizador != "Inovar")
            {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }
            var login = new CLogin();
            if (!login.TemAcessoMenu(Context, "Menu Cadastro", "PCriar"))
            {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }
            try
            {
                var Aux = new AuxiliosService();
                Aux.RepararRelacaoEntreLocais(user.UserName);
                // The log entry is written only after the repair returns; if
                // RepararRelacaoEntreLocais throws, nothing is logged and the catch below
                // rethrows.
                new InvDAL.DAL.ServicoLog().RegistarLog("Corrigir Associação de localização de bens", 0, "", "", user.UserName);
                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                // Any failure from the service is wrapped as a BadRequest DradetixAppException with
                // the original as the inner exception.
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar auxilio", ex);
            }
        }
        #endregion

        #region Corrigir DuplicacaoInventario
        /// <summary>
        /// Returns the records with acquisition errors followed by the records with write-off
        /// errors, merged into one list.
        /// </summary>
        public List<CInfo> DevDadosDuplicadosInventario()
        {
            var user = (UserIdentity)Context.CurrentUser;

            if (user.TipoUtilizador != "Inovar")
            {
                return null;
            }

            var Aux = new AuxiliosService();
            var AquisicoesComErro = Aux.DevInventarioComErrosAquisicao();
            var ListaAbatesComErro = Aux.DevInventariosComErrosAbates();
            // AddRange appends to the list the service returned for acquisitions, so acquisition
            // entries come first and write-off entries follow.
            AquisicoesComErro.AddRange(ListaAbatesComErro);
            return AquisicoesComErro;

        }

        /// <summary>
        /// Unlike the other repair endpoints, this one writes no ServicoLog entry after it
        /// succeeds.
        /// </summary>
        public Response CorrigeDadosDuplicadosInventario()
        {
            var user = (UserIdentity)Context.CurrentUser;
            if (user.TipoUtilizador != "Inovar")
            {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }
            var login = new CLogin();
            if (!login.TemAcessoMenu(Context, "Menu Cadastro", "PCriar"))
            {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }
            try
            {
                var inventarioService = new InvDAL.DAL.InventarioService();
                // Repeated write-offs are corrected before repeated acquisitions; both use the
                // caller's user name.
                inventarioService.CorrigeAbatesRepetidos(user.UserName);
                inventarioService.CorrigeAquisicoesRepetidas(user.UserName);
                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar auxilio", ex);
            }
        }

        /// <summary>
        /// Runs three year repairs in a fixed order: delete duplicated years and collect them,
        /// remove surplus years, then fill in missing ones.
        /// </summary>
        public Response CorrigeDadosDuplicadosAnosCivis()
        {
            var user = (UserIdentity)Context.CurrentUser;
            if (user.TipoUtilizador != "Inovar")
            {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }
            var login = new CLogin();
            if (!login.TemAcessoMenu(Context, "Menu Cadastro", "PCriar"))
            {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }

            try
            {
                var Aux = new AuxiliosService();
                var anosDuplicados = Aux.ApagaDevolveAnosDuplicados();
                Aux.RetiraAnosEmExcesso();
                Aux.RetificaAnosEmFalta();
                // Only the first step's result is reported. With two duplicates A and B, the log
                // detail reads "Apagados anos Civis Duplicados. Lista(A,B)" and the reply reads
                // "Foram Removidos 2 Anos Duplicados".
                var listaAnos = string.Join(",", anosDuplicados);
                new InvDAL.DAL.ServicoLog().RegistarLog("Corrigir Anos Civis Duplicados", 0, "", "Apagados anos Civis Duplicados. Lista(" + listaAnos + ")", user.UserName);
                return Utils.EnviarMensagemSucesso("Foram Removidos " + anosDuplicados.Count + " Anos Duplicados", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar auxilio", ex);
            }
        }

        /// <summary>
        /// Copies the bound inventory's descriptive, classification, location and key fields into a
        /// DTO and returns, as a string, the number of inventories the service counts as identical
        /// to it. No user-type or menu check is made here.
        /// </summary>
        public string DevTotalIguais(CInventario Inv)
        {
            var inventarioService = new InvDAL.DAL.InventarioService();
            // Actualizar copies the same field set, so the count shown here and the update done
            // there are based on matching the same fields.
            var invDTO = new InvDAL.Dto.DTOInventario()
            {
                Data = Inv.Data,
                Classificacao = Inv.Classificacao,
                Altura = Inv.Altura,
                Nome = Inv.Nome,
                Ceconomica = Inv.Ceconomica,
                Cfuncional = Inv.Cfuncional,
                Cpatrimonial = Inv.Cpatrimonial,
                Comprimento = Inv.Comprimento,
                Cor = Inv.Cor,
                Fk_Actividade = Inv.Fk_Actividade,
                Fk_ClassificacaoInventario = Inv.Fk_ClassificacaoInventario,
                Fk_Fornecedor = Inv.Fk_Fornecedor,
                Largura = Inv.Largura,
                Modelo = Inv.Modelo,
                NumRequisicaoOficial = Inv.NumRequisicaoOficial,
                Observacao = Inv.Observacao,
                RefMarca = Inv.RefMarca,
                FK_Edificio = Inv.FK_Edificio,
                FK_Piso = Inv.FK_Piso,
                FK_Sala = Inv.FK_Sala,
                NumFactura = Inv.NumFactura,
                Fk_Responsavel = Inv.Fk_Responsavel,
                Pk_Inventario = Inv.Pk_Inventario
            };
            return inventarioService.DevTotalInventariosIguais(invDTO).ToString();
        }

        public Response Actualizar(CInventario Inv)
        {
            // The new date comes from the ndata query value. Surrounding quotes are stripped and
            // anything past 10 characters is cut, so a quoted ISO timestamp like
            // "yyyy-MM-ddTHH:mm:ss" becomes yyyy-MM-dd before the format check.
            var novaData = (string)Context.Request.Query.ndata;
            novaData = novaData.Replace("\"", "");
            if (novaData.Length > 10)
            {
                novaData = novaData.Substring(0, 10);
            }
            // Only the exact yyyy-MM-dd pattern is accepted. This check runs before the null and
            // permission checks, so a bad date is reported first.
            if (!novaData.IsDate("yyyy-MM-dd"))
            {
                return Utils.EnviarMensagemErro("Data Inválida");
            }
            if (Inv == null)
            {
                return Utils.EnviarMensagemErro("Inventário Nulo");
            }
            var login = new CLogin();
            if (!login.TemAcessoMenu(Context, "Menu Cadastro", "PEditar"))
            {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }
            // Aquisicao and Abate are not copied into the DTO, yet both must be present or the
            // request is rejected as missing data.
            if (Inv.Aquisicao == null)
            {
                return Utils.EnviarMensagemErro("Erro! Falha de Dados");
            }
            if (Inv.Abate == null)
            {
                return Utils.EnviarMensagemErro("Erro! Falha de Dados");
            }

            var invDTO = new InvDAL.Dto.DTOInventario()
            {
                Data = Inv.Data,
                Classificacao = Inv.Classificacao,
                Altura = Inv.Altura,
                Nome = Inv.Nome,
                Ceconomica = Inv.Ceconomica,
                Cfuncional = Inv.Cfuncional,
                Cpatrimonial = Inv.Cpatrimonial,
                Comprimento = Inv.Comprimento,
                Cor = Inv.Cor,
                Fk_Actividade = Inv.Fk_Actividade,
                Fk_ClassificacaoInventario = Inv.Fk_ClassificacaoInventario,
                Fk_Fornecedor = Inv.Fk_Fornecedor,
                Largura = Inv.Largura,
                Modelo = Inv.Modelo,
                NumRequisicaoOficial = Inv.NumRequisicaoOficial,
                Observacao = Inv.Observacao,
                RefMarca = Inv.RefMarca,
                FK_Edificio = Inv.FK_Edificio,
                FK_Piso = Inv.FK_Piso,
                FK_Sala = Inv.FK_Sala,
                NumFactura = Inv.NumFactura,
                Fk_Responsavel = Inv.Fk_Responsavel,
                Pk_Inventario = Inv.Pk_Inventario
            };

            try
            {


                var inventarioService = new InvDAL.DAL.InventarioService();
                var Erro = "";

                // The service reports failure by returning false and setting Erro through the ref
                // argument; that text becomes the error reply, while thrown exceptions go to the
                // catch below.
                if (!inventarioService.AtualizaDataInventariosIguais(invDTO, novaData, Context.CurrentUser.UserName, ref Erro))
                {
                    return Utils.EnviarMensagemErro(Erro);
                }


                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);

            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", ex);
            }

            #endregion

        }

        #region Associar o inventário a amortização
        /// <summary>
        /// Gated by user type "Inovar" and the "PCriar" permission; it links assets to their
        /// depreciation records and logs the action under the caller's name.
        /// </summary>
        public Response AssociaInventarioAmortizacao()
        {
            var user = (UserIdentity)Context.CurrentUser;
            if (user.TipoUtilizador != "Inovar")
            {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }
            var login = new CLogin();
            if (!login.TemAcessoMenu(Context, "Menu Cadastro", "PCriar"))
            {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }
            try
            {
                var Aux = new AuxiliosService();
                Aux.VerificaAssociaInventarioAmortizacao();
                new InvDAL.DAL.ServicoLog().RegistarLog("Relacionar bens com registo de amortização", 0, "", "", user.UserName);
                return Utils.EnviarMensagemSucesso("Processado com sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar auxilio", ex);
            }
        }
        #endregion

        #region Corrigir Cl.Funcionais inválidas
        /// <summary>
        /// Only the menu permission is checked here, not the user type, so any user with "PCriar"
        /// on "Menu Cadastro" can run this repair.
        /// </summary>
        public Response CorrigeClFuncionalInvalidas()
        {
            var user = (UserIdentity)Context.CurrentUser;
            var login = new CLogin();
            if (!login.TemAcessoMenu(Context, "Menu Cadastro", "PCriar"))
            {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }
            try
            {
                var Aux = new AuxiliosService();
                Aux.CorrigirClFuncionaisInvalidas();
                new InvDAL.DAL.ServicoLog().RegistarLog("Corrigir cl. funcional inválidas", 0, "", "", user.UserName);
                return Utils.EnviarMensagemSucesso("Processado com sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar auxilio", ex);
            }
        }

        /// <summary>
        /// Dispatches on the notification type to the matching repair. Every branch is gated only
        /// by the "PCriar" menu permission, and the request is not rejected by user type.
        /// </summary>
        public Response TrataDaNotificacao(CNotificacoes N)
        {
            var user = (UserIdentity)Context.CurrentUser;
            var login = new CLogin();
            if (!login.TemAcessoMenu(Context, "Menu Cadastro", "PCriar"))
            {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }
            try
            {
                var Aux = new AuxiliosService();

                switch (N.TipoNotificacao)
                {
                    // Performs the same repair and log entry as CorrigeClFuncionalInvalidas.
                    case CNotificacoes.TiposNotificacao.CL_FUNCIONAL_INVALIDA:
                        Aux.CorrigirClFuncionaisInvalidas();
                        new InvDAL.DAL.ServicoLog().RegistarLog("Corrigir cl. funcional inválidas", 0, "", "", user.UserName);
                        return Utils.EnviarMensagemSucesso("Processado com sucesso", HttpStatusCode.OK);

                    case CNotificacoes.TiposNotificacao.COMPROMISSO_REGISTAR:
                        // Criar o produto no compromisso
                        var serv = new ContabilidadeService();
                        var Erro = "";
                        // Uses the notification's table id, ASE charge and Dto to create the
                        // product; failure comes back as false with Erro set. This branch writes
                        // no log entry.
                        if (!serv.CriaProdutoPeloCompromisso(N.IdTabela, N.EncargoASE, N.Dto, Context.CurrentUser.UserName, ref Erro))
                        {
                            return Utils.EnviarMensagemErro(Erro);
                        }
                        return Utils.EnviarMensagemSucesso("Processado com sucesso", HttpStatusCode.OK);

                    case CNotificacoes.TiposNotificacao.BEM_SEM_TAXA_AMORT:
                        // preenche a relação entre os bens e as taxas de amortização em falta
                        Aux.VerificaAssociaInventarioAmortizacao();
                        new InvDAL.DAL.ServicoLog().RegistarLog("Relacionar bens com registo de amortização", 0, "", "", user.UserName);
                        return Utils.EnviarMensagemSucesso("Processado com sucesso", HttpStatusCode.OK);

                    case CNotificacoes.TiposNotificacao.SEM_CL_PATRIMONIAL:

                        // Runs only when the notification carries Dados. The inner catch turns a
                        // failure into an ordinary error reply rather than a BadRequest exception,
                        // and null Dados falls through to the invalid-type message below.
                        if (N.Dados != null)
                        {
                            try
                            {
                                Aux.AlteraContaPatrimonial(N.Dados, user.UserName);
                                return Utils.EnviarMensagemSucesso("Processado com sucesso", HttpStatusCode.OK);
                            }
                            catch (Exception ex)
                            {
                                return Utils.EnviarMensagemErro(ex.Message);
                            }
                        }
                        break;
                    default:
                        break;
                }

                // Reached by the default case and by a SEM_CL_PATRIMONIAL notification without
                // Dados.
                return Utils.EnviarMensagemErro("O tipo de operação não é válido");

            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar auxilio", ex);
            }
        }
        #endregion

        /// <summary>
        /// Looks up every school year used by cost centres, runs the duplicate cost-centre repair
        /// once per year, and concatenates the messages each run returns. It returns null for users
        /// whose type is not "Inovar" and an empty list when no cost centres exist. There is no
        /// try/catch, so service errors propagate as thrown.
        /// </summary>
        public List<string> CorrigirCentroCustosDuplicadosNosBens()
        {
            var user = (UserIdentity)Context.CurrentUser;

            if (user.TipoUtilizador != "Inovar")
            {
                return null;
            }

            var Aux = new AuxiliosService();

            // Obter a lista dos anos letivos associados aos centro de custos
            var dtAnos = InvDAL.DAL.DB
                .Select("DISTINCT " + InvDAL.DAL.I_CentroCustos.Columns.AnoLetivo)
                .From(InvDAL.DAL.I_CentroCustos.Schema)
                .ExecuteDataSet().Tables[0];
            if (dtAnos.Rows.Count == 0)
                return new List<string>();

            // The Distinct extension reduces the AnoLetivo column to the values looped over below;
            // each value is passed as is to the service.
            var anos = dtAnos.Distinct(InvDAL.DAL.I_CentroCustos.Columns.AnoLetivo).ToList();
            var mensagens = new List<string>();
            foreach (var ano in anos)
            {
                mensagens.AddRange(Aux.CorrigirCentroCustosDuplicadosNosBens(ano, user.UserName));
            }
            return mensagens;
        }

        /// <summary>
        /// Only the user type is checked, with no menu permission. The log stores the initial and
        /// final accounts in its two text fields, which makes the change traceable.
        /// </summary>
        public Response AlteraContaPatrimonial(string ContaInicial,string ContaFinal)
        {
            var user = (UserIdentity)Context.CurrentUser;
            if (user.TipoUtilizador != "Inovar")
            {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }
            try
            {
                var Aux = new AuxiliosService();
                Aux.AlteraContaPatrimonial(ContaInicial,ContaFinal, user.UserName);
                new InvDAL.DAL.ServicoLog().RegistarLog("Alteração Conta Patrimonial", 0, ContaInicial, ContaFinal, user.UserName);
                return Utils.EnviarMensagemSucesso("Processado com sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar auxilio", ex);
            }
        }

        /// <summary>
        /// Restricted to user type "Inovar"; it builds the account equivalences for SNC and logs
        /// the run under the caller's name.
        /// </summary>
        public Response CriaEquivContasSNC()
        {
            var user = (UserIdentity)Context.CurrentUser;
            if (user.TipoUtilizador != "Inovar")
            {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }
            try
            {
                var serv = new ContabilidadeSNC();
                serv.ProcessaEquivalenciaDRADETIX_SNC();
                new InvDAL.DAL.ServicoLog().RegistarLog("Aux. Contas SNC", 0, "", "", user.UserName);
                return Utils.EnviarMensagemSucesso("Processado com sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar auxilio", ex);
            }
        }

        /// <summary>
        /// For a user whose type is not "Inovar" this returns null instead of an error message.
        /// Otherwise the service builds the archive for the filter's year and month, and it is sent
        /// as a zip file named SIC_EstrDados.zip.
        /// </summary>
        public Response GetZipSIC_EstrDados(AnoMes Filtro)
        {
            var user = (UserIdentity)Context.CurrentUser;
            if (user.TipoUtilizador != "Inovar")
            {               
                return null;
            }

            var serv = new ExportacaoDados();

            return Utils.SendFile(serv.GetZipSIC_EstrDados(Filtro.Ano, Filtro.Mes), "SIC_EstrDados.zip", Utils.TipoFicheiro.Zip);
        }

    }
}
