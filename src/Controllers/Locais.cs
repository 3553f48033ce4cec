/*
 * Serves the list of locations and moves a set of inventory items to a destination building, floor
 * and room. MudarBensLocal checks the caller's login and Supervisor profile, then the request
 * fields, before handing the move to LocaisService. Every call to it runs one at a time under a
 * shared static lock.
 */
namespace Dradetix.Controllers {
using Dradetix.Models;
using Dradetix.Services;
using Nancy;
using Nancy.ModelBinding;
using System;
using System.Collections.Generic;

public class Locais : SecureNancyModule {

        public Locais() {
            Get["api/locais/listagem"] = x => {
                return Response.AsJson(GetListagemLocais());
            };

            Post["api/locais/mudarDeLocal"] = x => {
                var dados = this.Bind<AlteracaoBensLocal>();
                return MudarBensLocal(dados);
            };


        }



        public List<CLocais> GetListagemLocais() {
            LocaisService serv = new LocaisService();
            return serv.GetListagemLocais();
        }


        /// <summary>
        /// Static, so the lock in MudarBensLocal serializes moves across all requests and module
        /// instances in the process.
        /// </summary>
        private static object sem = new object();

        public Response MudarBensLocal(AlteracaoBensLocal Dados) {
            lock (sem) {
                CLogin l = new CLogin();
                // Valido returns null for an unrecognized user, and that case returns a plain
                // string response rather than the error-message format used elsewhere.
                CLogin u = l.Valido(Context);
                if (u == null) {
                    return "Utilizador inválido";
                }
                l.PK_Utilizador = u.PK_Utilizador;
                // os utilizadores necessitam de ser supervisores para correr esta caracteristica
                List<CTipoPerfil> lstper = l.GetPerfisAcessos(u);
                // The profile match ignores case, so supervisor and Supervisor both pass.
                bool sePodePassar = lstper.Exists(y => y.NomePerfil.ToUpper() == "SUPERVISOR");
                if (sePodePassar == false) {
                    return Utils.EnviarMensagemErro("Só utilizadores com perfil Supervisor é que podem mudal bens de local");
                }

                // Building, floor and room must each be non-zero; the first missing one is
                // reported.
                if (Dados.LstIdsInv.Count == 0) {
                    return Utils.EnviarMensagemErro("Não indicou que bens pretende mover de local");
                }

                if (Dados.IdEdificio == 0) {
                    return Utils.EnviarMensagemErro("Indique o edificio de destino");
                }
                if (Dados.IdPiso == 0) {
                    return Utils.EnviarMensagemErro("Indique o piso de destino");
                }
                if (Dados.IdSala == 0) {
                    return Utils.EnviarMensagemErro("Indique a sala de destino");
                }

                try {
                    LocaisService serv = new LocaisService();
                    serv.MoverBensDeLocal(Dados, Context.CurrentUser.UserName);

                    return Utils.EnviarMensagemSucesso("Processado com Sucesso");
                } catch (Exception ex) {
                    // Unexpected failures become a BadRequest with an empty message and the
                    // original exception inside; the lock is released as the exception leaves the
                    // block.
                    throw new DradetixAppException(HttpStatusCode.BadRequest, "", ex);
                }
            }
        }



    }
}
