/*
 * Serves a Nancy HTTP API for the menu access settings of the "DRADETIX" profiles, plus a
 * Supervisor-only report of user accesses since a given date. The two stores are kept separate.
 * AcessoMenus holds the profiles as id and name. One serialized list under "ConfigMenuDRADETIX"
 * holds every access entry. Reads join the two by profile name, ignoring case, and writes update
 * both. Create, update and delete first check the caller's rights on "Menu Utilizadores" through
 * CLogin. Refusals and validation failures come back as messages from Services.Utils. Exceptions
 * thrown while saving are rethrown as DradetixAppException with BadRequest.
 */
using InvDAL.AcessoMenusAlunos;
using Newtonsoft.Json;
using Nancy;
using Nancy.ModelBinding;
using InvDAL.DAL;

using System;
using System.Collections.Generic;
using System.Linq;
using InvDAL;

using Dradetix.Models;
namespace Dradetix.Controllers
{

    public class MenuAcessosController : SecureNancyModule
    {
        /// <summary>
        /// Each route only reads or binds its input and passes it to a public method below. The GET
        /// routes serialize whatever comes back as JSON, including null from GetA or GetAID.
        /// </summary>
        public MenuAcessosController()
        {
            /////////////   MENU ACCESSOS     ///////////////////////
            Get["api/menuacessos"] = x =>
            {
                var result = GetA();
                return Response.AsJson(result);
            };

            Get["api/menuacessos/{id}"] = x =>
            {
                var result = GetAID((int)x.id);
                return Response.AsJson(result);
            };

            Put["api/menuacessos"] = x =>
            {
                // The PUT body is the complete list of profiles, because Actualizar rebuilds the
                // stored configuration from it alone.
                List<CTipoPerfil> perfis = this.Bind<List<CTipoPerfil>>();
                return Actualizar(perfis);
            };

            Post["api/menuacessos"] = x =>
            {
                // Novo builds default accesses for the new profile, so any Acessos sent in this
                // body are not stored.
                CTipoPerfil novoperfil = this.Bind<CTipoPerfil>();
                return Novo(novoperfil);
            };

            Delete["api/menuacessos/{id}"] = x =>
            {
                return Apagar((int)x.id);
            };


            /////////   UTILIZADOR    /////////
            Get["api/menuacessos/acesso/utilizadores"] = x =>
            {
                // This listing reads its date from the DataStr request header, not from the route.
                var result = GetListamAcessosPrograma();

                return Response.AsJson(result);
            };
            Post["api/menuacessos/acesso/utilizadores/excel"] = x =>
            {
                // Unlike the GET listing, the export takes its date as JSON in the form field
                // "data", which is read into CInfo.ValorStr.
                var dados = Request.Form["data"];
                var filtro = Newtonsoft.Json.JsonConvert.DeserializeObject<CInfo>(dados);

                return ExportaAcessosUtilizadorExcel(filtro);
            };

        }
        /// <summary>
        /// Builds one CTipoPerfil per DRADETIX profile and attaches every stored entry whose
        /// NomePerfil matches, ignoring case. It returns null, not an empty list, when no
        /// configuration is stored. GetAID repeats this join for one id, so a change here must be
        /// mirrored there.
        /// </summary>
        public List<CTipoPerfil> GetA()
        {
            Dictionary<int, string> perfis = new AcessoMenus().ConstroiDCPerfis("DRADETIX");
            List<configuracaodeAcesso> acessos = ModelPersistence.DeSerializeModel<List<configuracaodeAcesso>>("ConfigMenuDRADETIX");

            if (acessos == null)
            {
                return null;
            }
            List<CTipoPerfil> lst = new List<CTipoPerfil>();

            foreach (KeyValuePair<int, string> item in perfis)
            {
                CTipoPerfil cPerfil = new CTipoPerfil(item.Key, item.Value);
                foreach (configuracaodeAcesso acessol in acessos)
                {
                    if (acessol.NomePerfil.Equals(cPerfil.NomePerfil, StringComparison.CurrentCultureIgnoreCase))
                    {
                        CConfiguracaoAcesso configAcesso = new CConfiguracaoAcesso(acessol);
                        cPerfil.Acessos.Add(configAcesso);
                    }
                }
                // A profile with fewer than nine matched entries gets InicializarAcessos. For
                // example, a profile with 0 or 8 entries is initialised, while one with 9 or more
                // is returned as stored.
                if (cPerfil.Acessos.Count < 9)
                {
                    cPerfil.InicializarAcessos();
                }
                lst.Add(cPerfil);
            }
            return lst;
        }
        public CTipoPerfil GetAID(int id)
        {
            Dictionary<int, string> perfis = new AcessoMenus().ConstroiDCPerfis("DRADETIX");
            List<configuracaodeAcesso> acessos = ModelPersistence.DeSerializeModel<List<configuracaodeAcesso>>("ConfigMenuDRADETIX");
            if (acessos == null)
            {
                return null;
            }
            // An id that is not among the DRADETIX profiles gives null, the same as a missing
            // configuration, so the caller cannot tell the two apart.
            if (perfis.ContainsKey(id))
            {
                CTipoPerfil cPerfil = new CTipoPerfil(id, perfis[id]);
                foreach (configuracaodeAcesso acessol in acessos)
                {
                    if (acessol.NomePerfil.Equals(cPerfil.NomePerfil, StringComparison.CurrentCultureIgnoreCase))
                    {
                        CConfiguracaoAcesso configAcesso = new CConfiguracaoAcesso(acessol);
                        cPerfil.Acessos.Add(configAcesso);
                    }
                }
                if (cPerfil.Acessos.Count < 9)
                {
                    cPerfil.InicializarAcessos();
                }
                return cPerfil;
            }
            return null;


        }
        /// <summary>
        /// Steps run in a fixed order: null check, then the PCriar right, then name validity, then
        /// the duplicate check, then profile creation. Only after the profile exists are its
        /// default accesses appended to the stored configuration.
        /// </summary>
        public Response Novo(CTipoPerfil perfil)
        {

            //Se o perfil for nulo -> BadRequest
            if (perfil == null)
            {
                return Services.Utils.EnviarMensagemErro("Parametro Nulo");
            }


            //Se o Utilizador não tiver acesso ao Menu -> Bad Request
            CLogin usrToken = new CLogin();

            if (usrToken.TemAcessoMenu(this.Context, "Menu Utilizadores", "PCriar") != true)
            {
                return Services.Utils.EnviarMensagemErro("Não tem permissões");
            };




            try
            {
                AcessoMenus acesso = new AcessoMenus();

                if (!perfil.NomeValido())
                {
                    return Services.Utils.EnviarMensagemErro("Indique um Nome Válido para o Perfil");
                }

                // The id from the request is passed along with the name to the duplicate check.
                if (acesso.ExistePerfil("DRADETIX", perfil.NomePerfil, perfil.IdPerfil) == true)
                {
                    return Services.Utils.EnviarMensagemErro("Já Existe este Perfil");
                }


                if (acesso.NovoPerfil("DRADETIX", perfil.NomePerfil) == false)
                {
                    return Services.Utils.EnviarMensagemErro("Erro ao Criar Perfil");
                }

                //Cria os acessos Defualt 
                CTipoPerfil pf = new CTipoPerfil(0, perfil.NomePerfil);
                // These defaults are built on a profile with id 0. Reads link entries to profiles
                // by name, so this id is not what joins them.
                pf.InicializarAcessos();

                // The configuration is read back and appended to, not rebuilt, so the accesses of
                // other profiles are kept; with none stored yet it starts empty.
                List<CConfiguracaoAcesso> configuracao = ModelPersistence.DeSerializeModel<List<CConfiguracaoAcesso>>("ConfigMenuDRADETIX") ?? new List<CConfiguracaoAcesso>();

                // Entries already stored under this name are not removed first. The duplicate
                // check above is what keeps a name from getting two sets of entries.
                configuracao.AddRange(pf.Acessos);


                ModelPersistence.SerializeModel(configuracao, "ConfigMenuDRADETIX");


                return Services.Utils.EnviarMensagemSucesso("Processado");
            }
            catch (Exception e)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Não foi possivel guardar os dados", e);



            }
        }
        /// <summary>
        /// Replaces the whole stored configuration with the entries of the profiles sent. It does
        /// not touch the profile store in AcessoMenus.
        /// </summary>
        public Response Actualizar(List<CTipoPerfil> lst)
        {
            if (lst == null)
            {
                return Services.Utils.EnviarMensagemErro("Parametro Nulo");
            }

            //Se o Utilizador não tiver acesso ao Menu -> Bad Request
            CLogin usrToken = new CLogin();

            if (usrToken.TemAcessoMenu(this.Context, "Menu Utilizadores", "PEditar") != true)
            {
                return Services.Utils.EnviarMensagemErro("Não tem permissões");
            };

            // A list without Supervisor is refused, so a save can never drop the Supervisor
            // entries.
            if (lst.Any(s=> s.NomePerfil.Equals("Supervisor", StringComparison.OrdinalIgnoreCase)) == false)
            {
                return Services.Utils.EnviarMensagemErro("Erro! Supervisor não encontrado");
            }
            // Names are compared after lowering, so "Admin" and "admin" count as duplicates: a
            // list of 3 with those two gives 2 distinct names, and the request is refused.
            if (lst.Count != lst.Select(c => c.NomePerfil.ToLower()).Distinct().Count())
            {
                return Services.Utils.EnviarMensagemErro("Erro! Perfis Duplicados");
            }
            


            try
            {
                List<CConfiguracaoAcesso> configuracao = new List<CConfiguracaoAcesso>();
                foreach (CTipoPerfil perfil in lst)
                {
                    // Profiles sent without Acessos get initialised accesses before their entries
                    // are copied.
                    if (perfil.Acessos == null)
                    {
                        perfil.InicializarAcessos();
                    }
                    // This runs after the null check, so Supervisor's accesses are redone whether
                    // or not the client sent any.
                    if (perfil.NomePerfil.Equals("Supervisor", StringComparison.CurrentCultureIgnoreCase))
                    {

                        //Fazer rever os acessos do perfil supervisor para não BLOQUEAR
                        perfil.InicializarAcessos(true);
                    }

                    configuracao.AddRange(perfil.Acessos);



                }
                // The write overwrites the stored list, so only entries of profiles in this
                // request remain.
                ModelPersistence.SerializeModel(configuracao, "ConfigMenuDRADETIX");
                return Services.Utils.EnviarMensagemSucesso("Processado");
            }
            catch (Exception e)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Não foi possivel guardar os dados", e);

            }
        }

        /// <summary>
        /// Deletion runs in order: the PApagar right, the name lookup, refusing Supervisor and
        /// profiles with users, removal from AcessoMenus, then removal of the matching
        /// configuration entries. A log entry with the caller's user name is written last.
        /// </summary>
        public Response Apagar(int  id)
        {

            //Se o Utilizador não tiver acesso ao Menu -> Bad Request
            CLogin usrToken = new CLogin();

            if (usrToken.TemAcessoMenu(this.Context, "Menu Utilizadores", "PApagar") != true)
            {
                return Services.Utils.EnviarMensagemErro("Não tem permissões");
            };

            try
            {
                AcessoMenus acesso = new AcessoMenus();
                string nomePerfil = acesso.DevolveNomePerfil(id);


                if (nomePerfil.Equals("Supervisor", StringComparison.CurrentCultureIgnoreCase))
                {
                    return Services.Utils.EnviarMensagemErro("Não pode Remover este Perfil");
                }


                // The user check uses the name resolved from the id, not the id itself.
                if (acesso.TemUtilizadoresAssociados(nomePerfil) == true)
                {
                    return Services.Utils.EnviarMensagemErro("Não é possível apagar este perfil devido a ter utilizadores associados");
                }

                if (!acesso.RemoverPerfil("DRADETIX", id))
                {
                    return Services.Utils.EnviarMensagemErro("Não foi Possivel Remover");
                }

                List<CConfiguracaoAcesso> configuracao = ModelPersistence.DeSerializeModel<List<CConfiguracaoAcesso>>("ConfigMenuDRADETIX");

                // All entries with the profile's name are removed, matching by name and ignoring
                // case.
                for (int i = 0; i < configuracao.Count; i++)
                {
                    if (configuracao[i].NomePerfil.Equals(nomePerfil, StringComparison.CurrentCultureIgnoreCase))
                    {
                        configuracao.RemoveAt(i);
                        // RemoveAt shifts later items down one place, and stepping i back makes
                        // the next pass check the item that moved into slot i. For example, with
                        // matches at 2 and 3, removing 2 moves the second match to 2, which is
                        // checked again and removed.
                        i--;

                    }
                }
                ModelPersistence.SerializeModel(configuracao, "ConfigMenuDRADETIX");

                ServicoLog s = new ServicoLog();
                // The log records the removed profile's id and name, an empty field, and the
                // acting user's name.
                s.RegistarLog("PERFIL REMOVIDO", id, nomePerfil, "", this.Context.CurrentUser.UserName);

                return Services.Utils.EnviarMensagemSucesso("Removido");


            }
            catch (Exception e)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", e);
            }


        }

        /// <summary>
        /// Needs both PCriar and PEditar, a valid login token, and a Supervisor profile among the
        /// caller's profiles. Every refusal, and a bad date, returns an empty list rather than an
        /// error, so the client cannot tell a refusal from an empty result.
        /// </summary>
        public List<ControloAcessos> GetListamAcessosPrograma()
        {
            CLogin usrToken = new CLogin();
            if (usrToken.TemAcessoMenu(this.Context, "Menu Utilizadores", "PCriar") != true)
            {
                return new List<ControloAcessos>();
            };

            if (usrToken.TemAcessoMenu(this.Context, "Menu Utilizadores", "PEditar") != true)
            {
                return new List<ControloAcessos>();
            };

            CLogin token = usrToken.Valido(this.Context);
            if (token == null)
            {
                return new List<ControloAcessos>();
            }

            List<CTipoPerfil> lstPerfil = usrToken.GetPerfisAcessos(token);

            // The match upper-cases the name, so "supervisor" or "Supervisor" both qualify.
            bool verifica = lstPerfil.Exists(y => y.NomePerfil.ToUpper() == "SUPERVISOR");

            if (!verifica)
            {
                return new List<ControloAcessos>();
            }

            // Only the first DataStr header value is read, and it must pass
            // CheckDataFormatYYYY_MM_dd before it is parsed.
            string dataStr = this.Context.Request.Headers["DataStr"].FirstOrDefault();


            if (!Services.Utils.CheckDataFormatYYYY_MM_dd(dataStr))
            {
                return new List<ControloAcessos>();

            }

            DateTime desde = Services.Utils.getDataFromYYYY_MM_dd(dataStr);

            // This is true only when TipoUtilizador equals "Inovar" exactly, since == is
            // case-sensitive, and it is handed to the listing as is. The cast expects the current
            // user to be a UserIdentity.
            bool chamadorInovar = ((UserIdentity)Context.CurrentUser).TipoUtilizador == "Inovar";



            return Services.Utils.GetListagemAcessos(desde, chamadorInovar);
            
        }

        /// <summary>
        /// Applies the same checks as GetListamAcessosPrograma but answers each failure with an
        /// error message. The Excel listing is written to a path, and that file is sent back as
        /// "AcessosUtilizadores.xls".
        /// </summary>
        public Response ExportaAcessosUtilizadorExcel(CInfo Filtro)
        {



            CLogin usrToken = new CLogin();
            if (usrToken.TemAcessoMenu(this.Context, "Menu Utilizadores", "PCriar") != true)
            {
                return Services.Utils.EnviarMensagemErro("Não tem permissões");
            };

            if (usrToken.TemAcessoMenu(this.Context, "Menu Utilizadores", "PEditar") != true)
            {
                return Services.Utils.EnviarMensagemErro("Não tem permissões");
            };

            CLogin token = usrToken.Valido(this.Context);
            if (token == null)
            {
                return Services.Utils.EnviarMensagemErro("Não tem permissões");
            }

            List<CTipoPerfil> lstPerfil = usrToken.GetPerfisAcessos(token);

            bool verifica = lstPerfil.Exists(y => y.NomePerfil.ToUpper() == "SUPERVISOR");

            if (!verifica)
            {
                return Services.Utils.EnviarMensagemErro("Só utilizadores com perfil Supervisor é que podem executar esta tarefa");
            }


            // The date comes from the deserialized form data, not from the DataStr header used by
            // the GET listing.
            string dataStr = Filtro.ValorStr;


            if (!Services.Utils.CheckDataFormatYYYY_MM_dd(dataStr))
            {
                return Services.Utils.EnviarMensagemErro("A data não é válida");

            }

            var desde = Services.Utils.getDataFromYYYY_MM_dd(dataStr);
            bool chamadorInovar = ((UserIdentity)Context.CurrentUser).TipoUtilizador == "Inovar";


            // The returned path names the generated file that SendFile then streams back to the
            // client.
            string caminho = Services.Utils.GetListagemAcessosUtilizadoresExcel(desde, chamadorInovar);


            return Services.Utils.SendFile(caminho, "AcessosUtilizadores.xls", Services.Utils.TipoFicheiro.Excel);
        }
    }
}
