/*
 * Serves the profile endpoints of the "DRADETIX" application: a list of every profile, a list
 * built from the calling user's own profile accesses, and a rename. The full list and the rename
 * both read the id-to-name dictionary from AcessoMenus.ConstroiDCPerfis. A rename first checks for
 * null input, the "Menu Utilizadores"/"PEditar" permission and the new name. It then writes the
 * new name to the profile record, to the profile accesses and to the serialized
 * "ConfigMenuDRADETIX" menu configuration, in that order. Validation failures come back as error
 * messages, and exceptions in the write steps are rethrown as DradetixAppException with
 * BadRequest.
 */
using System;
using System.Collections.Generic;
using Nancy;
using Dradetix.Models;
using Dradetix.Services;
using Nancy.ModelBinding;

namespace Dradetix.Controllers
{
    public class PerfilController : SecureNancyModule
    {
        public PerfilController()
        {
            Get["api/perfil"] = x =>
            {
                return Response.AsJson(GetL(), HttpStatusCode.OK);
            };

            Get["api/perfil/{id}"] = x =>
            {
                // x.id is a dynamic route value and is cast to int before the call.
                return Response.AsJson(GetLID((int)x.id), HttpStatusCode.OK);
            };

            Put["api/perfil"] = x =>
            {
                // The PUT route has no id segment, so the profile to rename is identified by the
                // IdPerfil bound from the request.
                CTipoPerfil perfil = this.Bind();
                return Actualizar(perfil);
            };

        }

        /// <summary>
        /// The list is built from the accesses of the user that CLogin.Valido finds for the request
        /// context; it returns null when Valido finds no user.
        /// </summary>
        public List<CTipoPerfil> GetLID(int id)
        {
            CLogin login = new CLogin();
            CLogin apikey = login.Valido(Context);

            if (apikey == null)
            {
                return null;
            }

            // The user key is copied onto the new CLogin before GetPerfisAcessos reads that user's
            // accesses, and the result goes through GetListaPerisOrdem.
            login.PK_Utilizador = apikey.PK_Utilizador;
            return CLogin.GetListaPerisOrdem(login.GetPerfisAcessos(apikey));
        }
        
        /// <summary>
        /// Builds the full profile list for the "DRADETIX" application, one entry per dictionary key,
        /// in the dictionary's own order.
        /// </summary>
        public List<CTipoPerfil> GetL()
        {
            InvDAL.AcessoMenusAlunos.AcessoMenus acessosPerfil = new InvDAL.AcessoMenusAlunos.AcessoMenus();
            Dictionary<int, string> dc = acessosPerfil.ConstroiDCPerfis("DRADETIX");
            List<CTipoPerfil> Lperfis = new List<CTipoPerfil>();
            foreach (KeyValuePair<int, string> p in dc)
            {
                // Each key becomes the profile id and each value its name, so an entry {3,
                // "Gestor"} yields CTipoPerfil(3, "Gestor").
                Lperfis.Add(new CTipoPerfil(p.Key, p.Value));
            }
            return Lperfis;
        }

        public Response Actualizar(CTipoPerfil perfil)
        {
            if (perfil == null)
            {
                return Utils.EnviarMensagemErro("Parametro Nulo");
            }

            CLogin login = new CLogin();
            if (!login.TemAcessoMenu(Context, "Menu Utilizadores", "PEditar"))
            {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }

            if (!perfil.NomeValido())
            {
                return Utils.EnviarMensagemErro("Indique um Nome Válido para o Perfil");
            }

            // The stored name is reloaded so that, for a known id, NomeAntigo comes from storage
            // and not from the request body.
            Dictionary<int, string> perfisGuardados = new InvDAL.AcessoMenusAlunos.AcessoMenus().ConstroiDCPerfis("DRADETIX");
            string nomeGuardado;
            if (perfisGuardados.TryGetValue(perfil.IdPerfil, out nomeGuardado))
            {
                perfil.NomeAntigo = nomeGuardado;
            }

            // The comparison ignores case under the current culture, so a stored name of
            // "SUPERVISOR" is also blocked.
            if (perfil.NomeAntigo.Equals("Supervisor", StringComparison.CurrentCultureIgnoreCase)) 
            {
                return Utils.EnviarMensagemErro("Não pode Alterar este Perfil");
            }

            try
            {
                InvDAL.AcessoMenusAlunos.AcessoMenus acessosPerfil = new InvDAL.AcessoMenusAlunos.AcessoMenus();

                // ExistePerfil receives both the new name and the id, and the rename stops when it
                // reports the name as taken.
                if (acessosPerfil.ExistePerfil("DRADETIX", perfil.NomePerfil, perfil.IdPerfil))
                {
                    return Utils.EnviarMensagemErro("Já Existe este Perfil");
                }

                if (!acessosPerfil.ActualizarPerfil("DRADETIX", perfil.IdPerfil, perfil.NomePerfil))
                {
                    return Utils.EnviarMensagemErro("Erro ao Actualizar Perfil");
                }

                // The profile accesses are updated only after ActualizarPerfil reports success.
                perfil.ActualizarNomePerfilAcessos();

                // The menu configuration stores entries by profile name. Every entry that matches
                // the old name, ignoring case, is renamed, and the whole list is serialized back.
                // For example, renaming "Gestor" to "Gestão" rewrites every "gestor" entry.
                var clCA = InvDAL.ModelPersistence.DeSerializeModel<List<CConfiguracaoAcesso>>("ConfigMenuDRADETIX");
                for (int i = 0; i < clCA.Count; i++)
                {
                    if (clCA[i].NomePerfil.Equals(perfil.NomeAntigo, StringComparison.CurrentCultureIgnoreCase))
                    {
                        clCA[i].NomePerfil = perfil.NomePerfil;
                    }
                }
                InvDAL.ModelPersistence.SerializeModel<List<CConfiguracaoAcesso>>(clCA, "ConfigMenuDRADETIX");

                return Utils.EnviarMensagemSucesso("Processado");
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", ex);
            }
        }
    }
}
