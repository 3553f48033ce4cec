/*
 * Handles login and logout for a Nancy module. GET api/login tries three ways in turn: a
 * single-session token in the query string, then an Inovar code from the query or the
 * Authorization header, then Basic credentials checked first by Inovar login and then by
 * membership. Each successful way records an entry for the user, creates an auth token and returns
 * a CLogin with profiles and last-access text. A failed check returns a CLogin with Autenticado
 * false and a message, or null so the next way is tried. Logout deletes the token named in the Atk
 * header.
 */
using System;
using Nancy;
using Dradetix.Models;
using System.Collections.Generic;
using System.Linq;
using Dradetix.Services;
using System.Web.Security;
using System.Text;
using InvDAL;
using InovarMais.Core.Auth;
using InvDAL.DAL;

namespace Dradetix.Controllers
{
    public class LoginController : NancyModule
    {
        public LoginController()
        {                       
            // The order matters, because each earlier step returns null to pass control on. Only
            // the final Exists step throws, with Forbidden, when the Authorization header is
            // missing.
            Get["api/login"] = x =>
            {
                // TryLoginByIdUtilizador is passed as the callback, so a valid single-session
                // token can log the user in without a password.
                CLogin login = CheckIfSingleSessionAndTryLogin(Context, Context.Request.UserHostAddress, TryLoginByIdUtilizador);
                if (login != null)
                    return Response.AsJson<CLogin>(login, HttpStatusCode.OK);

                login = ValidateWithCodeInovar(Context);
                if (login != null)
                    return Response.AsJson<CLogin>(login, HttpStatusCode.OK);
                // A failed credential check still goes back with HTTP 200; failure is carried in
                // Autenticado and Msg in the body.
                return Response.AsJson(Exists(), HttpStatusCode.OK);
            };            
            Get["api/login/ldap"] = x =>
            {
                return Response.AsJson<bool>(IsLAP(), HttpStatusCode.OK);
            };          
            Get["api/logout"] = x =>
            {                
                return Response.AsJson(Logout(), HttpStatusCode.OK);
            };

        }

        /// <summary>
        /// userPassword is not read here. PK_Utilizador is fixed at 0, so the entry record and the
        /// token tell Inovar users apart by LoginInovar.
        /// </summary>
        private CLogin AutenticaUtilizadorInovar(string userName, string userPassword, string LoginInovar)
        {
            CLogin login = new CLogin();
            login.Autenticado = false;
            login.UtilizadorInovar = true;
            login.TipoUt = "Inovar";

            //verifica Perfis Válidos
            login.Perfis = login.GetPerfisAcessosUTInovar();
            // A null or empty profile list ends the login with Autenticado still false and no
            // entry or token created.
            if (login.Perfis == null)
            {
                login.Msg = "Utilizador Sem Perfis de Acesso";
                return login;
            }
            else if (login.Perfis.Count() == 0)
            {
                login.Msg = "Utilizador Sem Perfis de Acesso";
                return login;
            }
            //fim verifica Perfis válidos
            login.Username = userName;
            login.PK_Utilizador = 0;

            login.Autenticado = true;
            String userIP = Context.Request.UserHostAddress;
            // The entry record is written before the token, because its key becomes part of the
            // token and is used to look up the previous access.
            int pk_UtilizadorInovarsessao = Utils.GravaRegistoEntradaUtilizador(login.PK_Utilizador, LoginInovar, userIP);

            // The true flag and the "Inovar" TipoUt mark the token as an Inovar session.
            login.Atk = Utils.CriaAuthToken(login.Username, login.TipoUt, login.PK_Utilizador, true, LoginInovar, pk_UtilizadorInovarsessao);
            String strUltimoAcesso = Utils.GetUltimoAcessoUtilizador(login.PK_Utilizador, pk_UtilizadorInovarsessao);
            String strTextUltimoAcesso = "";
            // The prefix is added only when a previous access exists; otherwise UltimaEntradaStr
            // stays an empty string.
            if (!String.IsNullOrEmpty(strUltimoAcesso))
                strTextUltimoAcesso = " Último acesso " + strUltimoAcesso;
            login.UltimaEntradaStr = strTextUltimoAcesso;
            login.UsernameAlt = LoginInovar;
            return login;
        }

        /// <summary>
        /// Inovar validation runs first, and membership ValidateUser runs only if it fails. A valid
        /// password then still needs a membership user with profiles, which VerificarUsername
        /// checks.
        /// </summary>
        private CLogin verificarPass(string userName, string userPassword)
        {
            CLogin l = new CLogin();
            l.Autenticado = false;

            //Verfica se utiliza Login Inovar
            InvDAL.InovarLoginManager.ValidationStatus validateInovar = InvDAL.InovarLoginManager.Validate(userName, userPassword, InovarMais.Core.Shared.AppItem.DRADETIX);
            if (validateInovar.Valid)
                return AutenticaUtilizadorInovar(userName, userPassword, validateInovar.UserName);
            else
            {
                if (!InvDAL.InovarMembership.ValidateUser(userName, userPassword))
                {
                    l.Msg = "Username ou Password Incorrecto";
                    return l;
                }
                else
                {
                    l = VerificarUsername(userName);
                }
                               
            }

            return l;
        }

        /// <summary>
        /// Needs no password, so every caller must have checked identity already. The caller is
        /// either verificarPass or a single-session login.
        /// </summary>
        private CLogin VerificarUsername(string userName)
        {
            CLogin l = new CLogin();
            l.Autenticado = false;
            MembershipUser u = InvDAL.InovarMembership.GetUser(userName);
            if (u == null)
            {
                l.Msg = "Utilizador inválido";
                return l;
            }
            else
            {
                l.Username = u.UserName;

                // ProviderUserKey is cast straight to int to serve as the user's key.
                l.PK_Utilizador = (int)u.ProviderUserKey;

                List<CTipoPerfil> perfils = l.GetPerfisAcessos(l);
                if (perfils == null)
                {
                    l.Msg = "Utilizador Sem Perfis de Acesso";
                    return l;
                }
                else if (perfils.Count() == 0)
                {
                    l.Msg = "Utilizador Sem Perfis de Acesso";
                    return l;
                }
                // Profiles are ordered with GetListaPerisOrdem only on this path, not for Inovar
                // users.
                perfils = CLogin.GetListaPerisOrdem(perfils);
                l.Perfis = perfils;

                l.Autenticado = true;
                String userIP = Context.Request.UserHostAddress;
                // An empty Inovar login marks this as a membership session.
                int pk_UtilizadorInovarsessao = Utils.GravaRegistoEntradaUtilizador(l.PK_Utilizador, "", userIP);
                
                String strUltimoAcesso = Utils.GetUltimoAcessoUtilizador(l.PK_Utilizador, pk_UtilizadorInovarsessao);
                String strTextUltimoAcesso = "";
                if (!String.IsNullOrEmpty(strUltimoAcesso))
                    strTextUltimoAcesso = " Último acesso " + strUltimoAcesso;
                l.UltimaEntradaStr = strTextUltimoAcesso;
                l.UsernameAlt = l.Username;
                // The token is created last, with the false flag and empty TipoUt and Inovar
                // login, after the entry record exists.
                l.Atk = Utils.CriaAuthToken(l.Username, "", l.PK_Utilizador, false, "", pk_UtilizadorInovarsessao);
                return l;
            }
        }

        /// <summary>
        /// Função Para Autenticação do Utilizador
        /// </summary>
        public CLogin Autenticacao(string credentials)
        {
            // Token cleanup runs at the start of every attempt, whether or not the login later
            // succeeds.
            Utils.RemoveAuthTokenAntigas();


            // A '+' in Base64 can arrive as a space, so spaces are turned back before decoding.
            // Invalid Base64 throws FormatException, which this method does not catch.
            credentials = credentials.Replace(" ", "+");
            credentials = Encoding.UTF8.GetString(Convert.FromBase64String(credentials));
            // Split on the first ':' only, so the password may itself contain colons. For example,
            // "ana:a:b" gives the password "a:b".
            var credSplit = credentials.Split(new char[] { ':' }, 2);

            // Text with no colon returns a CLogin with key 0, no name and Autenticado false.
            if (credSplit.Length < 2)
            {                
                return new CLogin(0, "", false, "Username ou Utilizador Inválido");
            }

            return verificarPass(credSplit[0], credSplit[1]);
        }

        public CLogin Exists()
        {

            var authorization = Context.Request.Headers.Authorization;
            
            if(authorization == null)
            {
                throw new DradetixAppException(HttpStatusCode.Forbidden, "Dados de autenticação em falta");
            }

            // Only the literal "Basic " text is removed; whatever is left is treated as Base64.
            return Autenticacao(authorization.Replace("Basic ", ""));
        }

        public bool IsLAP()
        {
            return InvDAL.InovarMembership.IsLDAP();
        }


        public bool Logout()
        {
            // The token comes from the Atk header. Logout returns false when the token does not
            // verify, and removes nothing in that case.
            var atk = Context.Request.Headers["Atk"].FirstOrDefault();
            var authToken = Utils.VerificaAuthToken(atk);
            if (authToken == null)
            {
                return false;                
            }

            Utils.RemoveAuthToken(atk);
            return true;
        }



        /// <summary>
        /// Returns null when there is no callback, when no user id is found, or when the id is 0.
        /// In each case the caller moves on to the next login way.
        /// </summary>
        public CLogin CheckIfSingleSessionAndTryLogin(NancyContext context, string ip, Func<int, CLogin> loginByIdUserAction)
        {
            if (loginByIdUserAction == null)
                return null;

            var idUserNullable = GetIdUserFromContextIfSingleSession(context, ip);
            if (!idUserNullable.HasValue || idUserNullable.Value == 0)
                return null;

            return loginByIdUserAction(idUserNullable.Value);
        }

        /// <summary>
        /// The service matches the I9SSTK value against the caller's IP. Any exception is swallowed
        /// and gives null, the same as having no token.
        /// </summary>
        public int? GetIdUserFromContextIfSingleSession(NancyContext context, string ip)
        {
            try
            {
                dynamic querystring = context.Request.Query;
                var OTP = querystring["I9SSTK"];
                if (!String.IsNullOrWhiteSpace(OTP))
                {
                    return new i9.SingleSession.Service().TryGetUserId(OTP, ip);
                }
            }
            catch
            {
            }

            return null;
        }

        public CLogin TryLoginByIdUtilizador(int idUser)
        {
            var user = InvDAL.InovarMembership.GetUser(idUser);
            if (user == null)
                return null;
            // A user who must be asked for a password gets null here, which sends the request on
            // to the Inovar code and Basic steps.
            if (i9.SingleSession.Service.ShouldAskForPassword(user.UserName))
                return null;            
            return VerificarUsername(user.UserName);
        }
        
        public CLogin ValidateWithCodeInovar(NancyContext context)
        {
            string token = null;
            string userColomOut = "";
            try
            {
                dynamic querystring = context.Request.Query;
                // The query value "inovar" comes first. The Authorization header is read only when
                // that value is blank.
                token = querystring["inovar"];
                if (string.IsNullOrWhiteSpace(token))
                {
                    var authorization = Context.Request.Headers.Authorization;
                    if (authorization != null)
                    {
                        authorization = authorization.Replace("Basic ", "").Replace(" ", "+");
                        // This split is on every colon, and only the first two parts are joined
                        // again. For example, "ana:a:b" becomes "ana:a".
                        var credSplit = Encoding.UTF8.GetString(Convert.FromBase64String(authorization)).Split(':');
                        if (credSplit.Length >= 2)
                        {
                            userColomOut = credSplit[0] + ":" + credSplit[1];
                        }
                    }
                }
                else
                {
                    userColomOut = InovarMais.Core.Auth.Helpers.ConvertBase64StringToString(InovarMais.Core.Auth.Helpers.UrlDecodeBase64(token.Replace(" ", "+")));
                }

                if (string.IsNullOrWhiteSpace(userColomOut))
                    return null;

                // Only text longer than 32 characters that holds a colon is validated. For
                // example, "ana:pw" has six characters and returns null.
                if (userColomOut.Length > 32 && userColomOut.Contains(":"))
                {
                    //Verifica se Pertence a escola ativa
                    InventarioService invServ = new InventarioService();
                    I_Configuracao config = invServ.CarregaConfiguracoes();
                    // A missing configuration gives an empty school name, which is still passed on
                    // to validation.
                    string EscolaAtiva = config == null ? "" : config.NomeEscola;

                    InovarMais.Core.Ext.InovarLoginManager.ValidationStatus validateInovar = InovarMais.Core.Ext.InovarLoginManager.Validate(userColomOut, InovarMais.Core.Shared.AppItem.DRADETIX, context.Request.Url.SiteBase, EscolaAtiva);
                    // Both Valid and UserInovar must hold. The validated UserName is used as both
                    // the user name and the Inovar login.
                    if (validateInovar.Valid && validateInovar.UserInovar)
                        return AutenticaUtilizadorInovar(validateInovar.UserName, "", validateInovar.UserName);
                }
                
                return null;
            }
            catch
            {
                // Any failure, such as bad Base64, gives null, so the route goes on to the Basic
                // authentication in Exists.
                return null;
            }
        }

    }
}
