/*
 * Exposes a user-administration API over Nancy routes: GET lists users with their profile names,
 * POST creates a user, PUT updates one and DELETE removes one. Each handler works out the caller
 * from the request Context through CLogin. It then gates the work on menu permissions, or on
 * whether the caller is the target user, a supervisor, the admin account or a UtilizadorInovar.
 * Accounts live in InovarMembership, with display names and profile links stored separately, so
 * create and delete touch several stores. UtilService.CanEditCredentials blocks create and delete
 * outright, and makes update skip the password, email and name changes.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Nancy;
using InvDAL.DAL;
using System.Web.Security;
using Dradetix.Models;
using Dradetix.Services;
using InvDAL;
using InvDAL.AcessoMenusAlunos;
using InovarMais.Core.Ext;
using Nancy.ModelBinding;

namespace Dradetix.Controllers
{
    public class UtilizadorController : SecureNancyModule
    {
        public UtilizadorController()
        {
            Get["api/utilizador"] = x =>
            {
                return Response.AsJson(GetUt(), HttpStatusCode.OK);
            };
            Post["api/utilizador"] = x =>
                                         {
                                             // Bind fills a CUtilizador from the request body;
                                             // validation happens later in Novo.
                                             var ut = this.Bind<CUtilizador>();
                                             return Novo(ut);
                                         };
             Put["api/utilizador/{id}"] = x =>
                                         {
                                             // The {id} route segment is not read here; Actualizar
                                             // uses the PK_Utilizador carried in the bound body.
                                             var ut = this.Bind<CUtilizador>();
                                             return Actualizar(ut);
                                         }; 
             Delete["api/utilizador/{id}"] = x =>
                                         {
                                             // x.id is a dynamic route value and is converted to
                                             // the int parameter of Apagar.
                                             return Apagar(x.id);
                                         }; 
           
            
        }


        /// <summary>
        /// An unauthenticated caller gets an empty list. The admin account, a UtilizadorInovar or a
        /// supervisor sees every user, and anyone else sees only their own record.
        /// </summary>
        public List<CUtilizador> GetUt()
        {
            var todosUt = InovarMembership.GetAllUsers();
            var todosNomes = InovarMembership.GetAllUserNames();
            var perfis = new AcessoMenus().ConstroiDCPerfis("DRADETIX");
            List<CUtilizador> listaRetorno = new List<CUtilizador>();
            var utilPerfis = InovarMembership.GetPerfisUtilizadoresAplicacao("DRADETIX");
            CLogin lg = new CLogin();
            var util = lg.Valido(Context);
            if (util == null)
                return new List<CUtilizador>();



            lg.PK_Utilizador = util.PK_Utilizador;
           

            // ToUpper makes the "SUPERVISOR" match case-insensitive.
            bool logadoIsSupervisor = lg.GetPerfisAcessos(util).Exists(x => x.NomePerfil.ToUpper() == "SUPERVISOR");


            string username = util.Username;

            // The membership store's user name wins over the login's Username when the user is
            // found; together with PK_ADMIN it identifies the admin account below.
            MembershipUser utilLogado = InovarMembership.GetUser(lg.PK_Utilizador);
            if (utilLogado != null)
                username = utilLogado.UserName;



            foreach (MembershipUser u in todosUt)
            {
                CUtilizador c = new CUtilizador(todosNomes, u);

                // The admin branch needs both the PK_ADMIN key and the name "admin", while any one
                // of the other three conditions admits the record.
                if ((util.PK_Utilizador == InovarMembership.PK_ADMIN && username == "admin")
                    || (util.UtilizadorInovar || logadoIsSupervisor || c.PK_Utilizador == util.PK_Utilizador)) //Caso seja o proprio ou um supervisor
                {
                    // Each utilPerfis entry is keyed by the link's PK, and its value holds the
                    // user PK at [0] and the application profile id at [1]. Matching entries
                    // become Perfis items, and their names are appended with a trailing comma.
                    foreach (var v in utilPerfis)
                        if (v.Value[0] == c.PK_Utilizador)
                        {
                            CPerfisUtilizador cp = new CPerfisUtilizador();
                            cp.FK_Utilizador = (int) u.ProviderUserKey;
                            cp.PK_UtilizadorNoPerfil = v.Key;
                            cp.FK_PerfilDaAplicacao = v.Value[1];
                            cp.Pertence = true;
                            c.Perfis.Add(cp);

                            int IDperfilDaAplicacao = v.Value[1];
                            // A profile id missing from the perfis dictionary still yields a
                            // Perfis link but adds no name.
                            if (perfis.ContainsKey(IDperfilDaAplicacao))
                            {
                                c.NomesPerfisAssociados += perfis[IDperfilDaAplicacao] + ",";
                            }
                        }

                    if (c.NomesPerfisAssociados.Length > 0)
                    {
                        // For example, "Leitura,Gestor," has its last comma at 13, giving
                        // "Leitura,Gestor". A comma at index 0 is left in place.
                        int ultimaVirgula = c.NomesPerfisAssociados.LastIndexOf(',');
                        if (ultimaVirgula > 0)
                            c.NomesPerfisAssociados = c.NomesPerfisAssociados.Substring(0, ultimaVirgula);
                    }
                    listaRetorno.Add(c);
                }
            }

            return listaRetorno;
        }

        /// <summary>
        /// Checks run in order: credentials editable, non-null body, PCriar permission on "Menu
        /// Utilizadores", model validation, then login uniqueness and password not equal to login.
        /// Only then is the account created.
        /// </summary>
        public Response Novo(CUtilizador ut)
        {
            var us = new UtilService();

            if (!us.CanEditCredentials())
                return Utils.EnviarMensagemErro("Não pode criar novo Utilizador porque usa o LDAP", null, HttpStatusCode.BadRequest); 


            if (ut == null)
                return Utils.EnviarMensagemErro("Valor Nulo", null, HttpStatusCode.BadRequest);


            CLogin login = new CLogin();
            if (!login.TemAcessoMenu(Context, "Menu Utilizadores", "PCriar"))
                return Utils.EnviarMensagemErro("Não tem permissões", null, HttpStatusCode.BadRequest);

            // An empty string from RespostaErro means the model is valid; otherwise that text
            // becomes the 400 message.
            if (ut.RespostaErro() != "")
                return Utils.EnviarMensagemErro(ut.RespostaErro(), null, HttpStatusCode.BadRequest);


            try
            {
                MembershipUser u = InovarMembership.GetUser(ut.Login);
                if (u != null)
                    return Utils.EnviarMensagemErro("Já existe um Login com o mesmo Nome", null, HttpStatusCode.BadRequest); 
            
                if (ut.Login == ut.Password)
                        return Utils.EnviarMensagemErro("A password não pode ser igual ao login.", null, HttpStatusCode.BadRequest);           
            
                // Only the email passes through SQLEscapeString; login and password go to
                // CreateUser unchanged, and ProviderUserKey is cast to int.
                int pk =
                    (int)
                    InovarMembership.CreateUser(ut.Login, ut.Password, Utils.SQLEscapeString(ut.Email))
                                    .ProviderUserKey;
                // The new key must be on ut before ActualizaPerfis and InserirNome, since both
                // save data tied to this user.
                ut.PK_Utilizador = pk;
                ut.ActualizaPerfis();
                InovarMembership.InserirNome(pk, ut.Nome);
                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
            }
            catch (Exception e)
            {
                // Any failure during lookup or creation becomes a DradetixAppException with status
                // 400, keeping the inner exception.
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", e);
            }
        }

        /// <summary>
        /// Non-admin callers may update only their own record. Profile changes are saved only for
        /// admin-level callers, and credential changes only when CanEditCredentials allows.
        /// </summary>
        public Response Actualizar(CUtilizador ut)
        {
            var us = new UtilService();
            var canEditCredentials = us.CanEditCredentials();
            
            if (ut == null)
                return Utils.EnviarMensagemErro("Valor Nulo", null, HttpStatusCode.BadRequest);


            CLogin login = new CLogin();
            CLogin ul = login.Valido(Context);

            login.PK_Utilizador = ut.PK_Utilizador;
            bool logadoIsSupervisor = login.GetPerfisAcessos(ul).Exists(x => x.NomePerfil.ToUpper() == "SUPERVISOR");
            // Unlike GetUt, any single condition here counts as admin-level: the PK_ADMIN key, the
            // name "admin", UtilizadorInovar or the supervisor profile.
            bool logadoIsAdmin = ul.PK_Utilizador == InovarMembership.PK_ADMIN || ul.Username == "admin" || ul.UtilizadorInovar || logadoIsSupervisor
                ;
            if (!logadoIsAdmin && ut.PK_Utilizador != ul.PK_Utilizador)
                return Utils.EnviarMensagemErro("Não tem permissões", null, HttpStatusCode.BadRequest); 



           
             MembershipUser usr = InovarMembership.GetUser(ut.PK_Utilizador);
             // An existing user with both password fields empty is a profile-only update: nothing
             // else is saved and success is returned.
             if (usr != null && string.IsNullOrEmpty(ut.Password) && string.IsNullOrEmpty(ut.CPassword))
            {
                if (logadoIsAdmin)
                    ut.ActualizaPerfis();
                return Utils.EnviarMensagemSucesso("Processado com Sucesso.", HttpStatusCode.OK);
            }

             if (ut.RespostaErroActualizar() != "")
             {
                 // A "401" result on the caller's own record still saves credentials and profiles.
                 // It then answers 401 saying the user is now without profiles.
                 if (ut.RespostaErroActualizar() == "401" && ul.PK_Utilizador == ut.PK_Utilizador)
                 {
                     if (canEditCredentials)
                     {
                         Utils.ChangePassword(usr.UserName, ut.Password);
                         usr.Email = ut.Email;
                         InovarMembership.UpdateUser(usr);
                         InovarMembership.UpdateNome(ut.PK_Utilizador, ut.Nome);
                     }
                     if (logadoIsAdmin)
                         ut.ActualizaPerfis();
                     return Utils.EnviarMensagemErro(ut.Login + " agora é um utilizador sem perfis.", null, HttpStatusCode.Unauthorized);
                 }
                 // Any other message is a 400. A "401" for another user's record falls through to
                 // the normal save below.
                 if (ut.RespostaErroActualizar() != "401")
                     return Utils.EnviarMensagemErro(ut.RespostaErroActualizar(), null, HttpStatusCode.BadRequest);
             }

            try
             {
                 // When usr is null, this block fails and the exception is wrapped as a 400 below.
                 if (canEditCredentials)
                 {
                     Utils.ChangePassword(usr.UserName, ut.Password);
                     usr.Email = ut.Email;
                     InovarMembership.UpdateUser(usr);
                     InovarMembership.UpdateNome(ut.PK_Utilizador, ut.Nome);
                 }
                 
                 if (logadoIsAdmin)
                     ut.ActualizaPerfis();
                 return Utils.EnviarMensagemSucesso("Processado com Sucesso.", HttpStatusCode.OK);
             }
             catch (Exception e)
             {
                 throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", e);
             }
        }

        /// <summary>
        /// Checks run in order: credentials editable, PApagar permission, target is not the caller,
        /// then PodeApagarUser. Only then is the user deleted and the removal logged.
        /// </summary>
        public Response Apagar(int id)
        {
            var us = new UtilService();
            if (!us.CanEditCredentials())
                return Utils.EnviarMensagemErro("Não pode remover o Utilizador porque usa o LDAP", null, HttpStatusCode.BadRequest);
            
            CLogin login = new CLogin();
            if (!login.TemAcessoMenu(Context, "Menu Utilizadores", "PApagar"))
                return Utils.EnviarMensagemErro("Não tem permissões", null, HttpStatusCode.BadRequest); 

            if (login.Valido(Context).PK_Utilizador == id)
                return Utils.EnviarMensagemErro("Não Pode Remover o seu Próprio Utilizador", null, HttpStatusCode.BadRequest);

            try
            {
                string erroApagar = "";
                bool sendMensagem = false;
                // PodeApagarUser may fill erroApagar with a specific reason, which is preferred
                // over the generic message.
                if (!InovarMembership.PodeApagarUser(id, ref erroApagar, out sendMensagem))
                {
                    if (erroApagar != "")
                        return Utils.EnviarMensagemErro(erroApagar, null, HttpStatusCode.BadRequest);
                    return Utils.EnviarMensagemErro("Não pode Apagar este Utilizador", null, HttpStatusCode.BadRequest);
                }
           
           
                // The user is fetched before deletion so that its name is still available for the
                // log entry.
                MembershipUser usr = InovarMembership.GetUser(id);
                InovarMembership.DeleteUser(id);
                InovarMembership.ApagarNome(id);

                // The log records the removed id, its user name and the acting user's name.
                new ServicoLog().RegistarLog("UTILIZADOR REMOVIDO", id, "[{Nome utilizador:" + usr.UserName + "}]","",Context.CurrentUser.UserName,"BE");



                return Utils.EnviarMensagemSucesso("Processado com Sucesso.", HttpStatusCode.OK);
            }
            catch (Exception e)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", e);
            }
        }
    }
}
