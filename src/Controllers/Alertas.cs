/*
 * Serves alert notifications for the calling user and lets clients dismiss one or restore
 * dismissed ones, with the work delegated to NotificacoesService. The GET route resolves the
 * validated login and its profile names before querying. Both POST routes return a success message
 * or rethrow any failure as a BadRequest DradetixAppException that keeps the original exception
 * inside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dradetix.Models;
using Dradetix.Services;
using InvDAL.DAL;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;

namespace Dradetix.Controllers
{
    public class Alertas : SecureNancyModule
    {
        public Alertas()
        {
            Get["api/alertas"] = x =>
            {
                return Response.AsJson(GetNotificacoes());
            };

            Post["api/alertas/ignora"] = x =>
            {
                // Bind fills a CNotificacoes from the request data, and that object is handed
                // unchanged to the service.
                CNotificacoes notificacao = this.Bind();
                return GravaIgnoraNotificacao(notificacao);
            };

            Post["api/alertas/reativar"] = x =>
            {
                return ReativarNotificacoesIgnoradas();
            };
        }

        public List<CNotificacoes> GetNotificacoes()
        {
            // The identity is cast before the login check, and only its TipoUtilizador is used
            // later in this method.
            var utilizador = (UserIdentity)this.Context.CurrentUser;
            CLogin ln = new CLogin();
            var loginValido = ln.Valido(this.Context);
            // With no valid login the caller gets an empty list rather than an error.
            if (loginValido == null)
            {
                return new List<CNotificacoes>();
            }
            ln.PK_Utilizador = loginValido.PK_Utilizador;

            // Profile names are upper-cased before the service sees them, for example "Admin"
            // becomes "ADMIN".
            List<string> listaPerfilresultado = ln.GetPerfisAcessos(loginValido).Select(x => x.NomePerfil.ToUpper()).ToList();

            var s = new NotificacoesService();
            // The user type comes from the identity, while the user key comes from the validated
            // login rather than the identity.
            return s.GetNotificacoes(utilizador.TipoUtilizador, listaPerfilresultado, ln.PK_Utilizador);
        }

        public Response GravaIgnoraNotificacao(CNotificacoes N)
        {
            try
            {
                var s = new NotificacoesService();
                s.GravaIgnoraNotificacao(N);
                return Utils.EnviarMensagemSucesso("Processado com Sucesso");
            }
            catch (Exception e)
            {
                // The original exception is kept as the inner exception, so its details are not
                // lost behind the generic message.
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", e);
            }
        }

        public Response ReativarNotificacoesIgnoradas()
        {
            try
            {
                // Restores every dismissed notification, of all users; the identity's user name
                // is recorded as who did it.
                var utilizador = (UserIdentity)this.Context.CurrentUser;
                var s = new NotificacoesService();
                s.ReativarNotificacoesIgnoradas(utilizador.UserName);
                return Utils.EnviarMensagemSucesso("Processado com Sucesso");
            }
            catch (Exception e)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", e);
            }
        }
    }
}
