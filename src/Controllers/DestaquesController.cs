/*
 * Serves Destaques records over a Nancy HTTP API. The three GET routes read through
 * DestaquesService and return JSON. POST, PUT and DELETE go through Guardar or Apagar, which check
 * in the same order: reject empty input, resolve the caller from the request context via CLogin,
 * then require a profile whose upper-cased name is SUPERVISOR before calling the service. Each
 * method creates its own DestaquesService, so requests share no state.
 */
using Dradetix.Models;
using Dradetix.Services;
using Nancy;
using Nancy.ModelBinding;
using System;
using System.Collections.Generic;

namespace Dradetix.Controllers
{
    public class DestaquesController : NancyModule
    {
        public DestaquesController()
        {
            Get["api/destaques"] = p =>
            {
                return Response.AsJson(GetDestaques());

            };
            Get["api/destaques/{id}"] = p =>
            {
                // The {id} segment has no route constraint and is cast to int here.
                int id = (int)p.id;
                return Response.AsJson(GetDestaque(id));

            };
            Get["api/destaques/mostrar/ativos"] = p =>
            {
                return Response.AsJson(GetDestaquesMostrar());

            };
            Post["api/destaques"] = x =>
            {
                var Info = this.Bind<CDestaques>();
                return Guardar(Info);
            };
            // The {id} segment is never read; Guardar gets only the bound body, so the body alone
            // decides which record is saved.
            Put["api/destaques/{id}"] = x =>
            {
                var Info = this.Bind<CDestaques>();
                return Guardar(Info);

            };
            
            Delete["api/destaques/{id}"] = x =>
            {
                int Id = (int)x.id;
                return Apagar(Id);

            };
        }

        public List<CDestaques> GetDestaques()
        {
            DestaquesService si = new DestaquesService();

            return si.GetDestaques();

        }
        public CDestaques GetDestaque(int Id)
        {
            DestaquesService si = new DestaquesService();

            return si.GetDestaque(Id);

        }
        public List<CDestaques> GetDestaquesMostrar()
        {
            DestaquesService si = new DestaquesService();

            return si.GetDestaquesAMostrar();

        }

        public Response Guardar(CDestaques Info)
        {
            // This check runs before authentication, so a null body returns 400 even to a caller
            // who is not logged in.
            if (Info == null)
                return Utils.EnviarMensagemErro("Dados Inválidos", null, HttpStatusCode.BadRequest);
            var permissao = new CLogin();
            var utilizador = permissao.Valido(Context);
            if (utilizador == null)
                return Utils.EnviarMensagemErro("Utilizador inválido", null, HttpStatusCode.Unauthorized);

            permissao.PK_Utilizador = utilizador.PK_Utilizador;
            var perfis = permissao.GetPerfisAcessos(utilizador);
            // Upper-casing makes the match case-insensitive, so both "Supervisor" and "supervisor"
            // pass. A failed check returns 400, not 401.
            if (!(perfis.Exists(y => y.NomePerfil.ToUpper() == "SUPERVISOR")))
                return Utils.EnviarMensagemErro("Acesso apenas a utilizadores com perfil Supervisor", null, HttpStatusCode.BadRequest);

            try
            {
                DestaquesService bp = new DestaquesService();
                bp.SaveDestaque(Info);
                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);

            }
            catch (Exception ex)
            {
                // A service failure is rethrown as a DradetixAppException with BadRequest status
                // and the original error as its inner exception, instead of being returned as a
                // Response.
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", ex);

            }
        }

        public Response Apagar(int Id)
        {
            // Only 0 is rejected here; negative ids go on to the permission check and the service.
            if (Id == 0)
                return Utils.EnviarMensagemErro("Dados Inválidos", null, HttpStatusCode.BadRequest);
            var permissao = new CLogin();
            var utilizador = permissao.Valido(Context);
            if (utilizador == null)
                return Utils.EnviarMensagemErro("Utilizador inválido", null, HttpStatusCode.Unauthorized);

            permissao.PK_Utilizador = utilizador.PK_Utilizador;
            var perfis = permissao.GetPerfisAcessos(utilizador);
            // This is the same supervisor-only gate as in Guardar.
            if (!(perfis.Exists(y => y.NomePerfil.ToUpper() == "SUPERVISOR")))
                return Utils.EnviarMensagemErro("Acesso apenas a utilizadores com perfil Supervisor", null, HttpStatusCode.BadRequest);

            try
            {
                DestaquesService bp = new DestaquesService();
                bp.ApagarDestaque(Id);
                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);

            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", ex);

            }
        }
    }
}
