/*
 * Serves the HTTP API for yearly checks of inventory items per location (entity, building, floor,
 * room). It lists a room's items with their checked state, saves the checked list, locks or
 * unlocks a check log, resolves a scanned code and records mismatches as errors, and lists or
 * deletes those errors. Each handler creates its own InventarioService. The state the handlers
 * share is the per-room I_ConferenciasLog record, whose Verificacoes text holds a JSON list of
 * CVerificadosConf. Saving, locking, unlocking and error removal first require a valid login with
 * a Supervisor profile; a locked log blocks saving and freezes the listing to its stored list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InvDAL.Dto;
using Nancy;
using Nancy.Authentication.Stateless;
using Nancy.ModelBinding;
using Newtonsoft.Json;
using Dradetix.Models;
using InvDAL.DAL;
using System.Security.Cryptography;
using Nancy.Json;
using Dradetix.Services;

namespace Dradetix.Controllers
{
    public class Conferencias : SecureNancyModule
    {
        /// <summary>
        /// Maps each route to one handler method; route segments reach the handlers through the
        /// dynamic x.id value, and query values are read inside the handlers.
        /// </summary>
        public Conferencias()
        {
            Get["api/conferencias"] = x =>
            {
                return Response.AsJson(GetL());
            };

            Post["api/conferencias"] = x =>
            {
                // Guardar rejects both a null list and an empty one with 400, so a missing or
                // empty body never reaches the save.
                List<CLinhaConferencia> Lst = this.Bind<List<CLinhaConferencia>>();
                return Guardar(Lst);
            };

            Put["api/conferencias/trancar/{id}"] = x =>
            {
                int Id = x.id;
                return Trancar(Id);
            };

            Put["api/conferencias/desbloquear/{id}"] = x =>
            {
                int Id = x.id;
                return Desbloquear(Id);
            };

            Get["api/conferencias/erros"] = x =>
            {
                return Response.AsJson(GetErros());
            };

            Get["api/conferencias/EAN13/{id}"] = x =>
            {
                string Cod = x.id;
                return Response.AsJson(GetInvEAN13(Cod));
            };

            Delete["api/conferencias/erros/{id}"] = x =>
            {
                int Id = x.id;
                return RemoverErro(Id);
            };
        }

        /// <summary>
        /// Saves the checked state of one room. Every posted line becomes a CVerificadosConf, and
        /// the whole list is stored as JSON in the log of the location and year named by the first
        /// line, so callers must send lines of a single room. Returns 200 on success or when the
        /// log is locked, 400 on bad input or a missing Supervisor profile, and a plain-text body
        /// for an invalid login.
        /// </summary>
        public Response Guardar(List<CLinhaConferencia> Lst)
        {
            if (Lst == null)
            {
                return Utils.EnviarMensagemErro("Lista inválida", null, HttpStatusCode.BadRequest);
            }
            CLogin _clLogin = new CLogin();
            // Valido yields null when the request carries no valid login; the profile lookup below
            // is made with this resolved login, so it must come first.
            CLogin LoginValido = _clLogin.Valido(Context);
            if (LoginValido == null)
            {
                return "Utilizador inválido";
            }
            else
            {
                _clLogin.PK_Utilizador = LoginValido.PK_Utilizador;
            }
            //se não existir este perfil para o utilizador
            if (!_clLogin.GetPerfisAcessos(LoginValido).Exists(y => y.NomePerfil.ToUpper() == "SUPERVISOR"))
            {
                // The profile name is compared after ToUpper, so "Supervisor" and "SUPERVISOR"
                // both pass; a user with any other set of profiles gets 400.
                return Utils.EnviarMensagemErro("Acesso apenas a utilizadores com perfil Supervisor", null, HttpStatusCode.BadRequest);
            }

            List<CVerificadosConf> Verificacoes = new List<CVerificadosConf>();
            // Only the first line supplies the year and location keys; the other lines contribute
            // only their checked state.
            CLinhaConferencia PrimeiraLinha = Lst.FirstOrDefault();
            if (PrimeiraLinha == null)
            {
                return Utils.EnviarMensagemErro("Lista sem dados", null, HttpStatusCode.BadRequest);
            }
            try
            {
                InventarioService Ins = new InventarioService();
                foreach (CLinhaConferencia item in Lst)
                {
                    Verificacoes.Add(item.ToVerficados());
                }
                // Example: two posted lines give a JSON array of two CVerificadosConf objects,
                // passed to the save as a single text value.
                string ListaVerificados = JsonConvert.SerializeObject(Verificacoes);
                // A room without a log for the year gets a new one (key 0) when saved.
                I_ConferenciasLog cLog = Ins.CarregaConferenciaLog(PrimeiraLinha.AnoCivil, PrimeiraLinha.FK_Entidade, PrimeiraLinha.FK_Edificio, PrimeiraLinha.FK_Piso, PrimeiraLinha.FK_Sala) ?? new I_ConferenciasLog();
                // A locked log answers 200 with an explanatory message instead of an error status,
                // and nothing is written.
                if (cLog.Trancado)
                {
                    return Utils.EnviarMensagemSucesso("Não pode guardar porque está bloqueado no Ano civil " + cLog.AnoCivil, HttpStatusCode.OK);
                }
                I_Edificio ei = Ins.DevolveEdificio(PrimeiraLinha.FK_Edificio);
                I_Entidade en = Ins.CarregaEntidadePorPk(PrimeiraLinha.FK_Entidade);
                string NomeEdificio = ei.Descricao;
                string NomePiso = Ins.DevolveNomePiso(PrimeiraLinha.FK_Piso);
                string NomeSala = Ins.DevolveNomeSala(PrimeiraLinha.FK_Sala);
                // The display path is built from the entity, building, floor and room names and
                // stored in the log's Local field, which GetL copies into every listed line.
                PrimeiraLinha.SetCaminhoLocalCompleto(NomeEdificio, NomePiso, NomeSala, en.NomeEntidade);
                cLog.Local = PrimeiraLinha.CaminhoLocalCompleto;
                // The authenticated user's name is recorded with the save.
                Ins.SaveConferenciaLog(cLog.PK_ConferenciasLog, PrimeiraLinha.AnoCivil, PrimeiraLinha.FK_Entidade, PrimeiraLinha.FK_Edificio, PrimeiraLinha.FK_Piso, PrimeiraLinha.FK_Sala, cLog.Local, ListaVerificados, Context.CurrentUser.UserName);
                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {

                // Any failure in the lookups or the save, including a building or entity that
                // cannot be found, is rethrown as a 400 DradetixAppException with the original as
                // inner exception.
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", ex);
            }
        }

        /// <summary>
        /// Locks the log with key Id, so Guardar refuses later saves and GetL lists only the stored
        /// list; an Id of 0 is rejected before any login check.
        /// </summary>
        public Response Trancar(int Id)
        {
            if (Id == 0)
            {
                return Utils.EnviarMensagemErro("Registo inválido", null, HttpStatusCode.BadRequest);
            }
            CLogin _clLogin = new CLogin();
            CLogin LoginValido = _clLogin.Valido(Context);
            if (LoginValido == null)
            {
                return "Utilizador inválido";
            }
            else
            {
                _clLogin.PK_Utilizador = LoginValido.PK_Utilizador;
            }
            //se não existir este perfil para o utilizador
            if (!_clLogin.GetPerfisAcessos(LoginValido).Exists(y => y.NomePerfil.ToUpper() == "SUPERVISOR"))
            {
                return Utils.EnviarMensagemErro("Acesso apenas a utilizadores com perfil Supervisor", null, HttpStatusCode.BadRequest);
            }

            try
            {
                InventarioService Ins = new InventarioService();
                // The true flag marks the log locked; Desbloquear sends false through this same
                // call.
                Ins.TrancarConferenciaLog(Id, true, Context.CurrentUser.UserName);
                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {

                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", ex);
            }
        }

        /// <summary>
        /// Unlocks the log with key Id, the mirror of Trancar, so saving and the live listing
        /// resume.
        /// </summary>
        public Response Desbloquear(int Id)
        {
            if (Id == 0)
            {
                return Utils.EnviarMensagemErro("Registo inválido", null, HttpStatusCode.BadRequest);
            }
            CLogin _clLogin = new CLogin();
            CLogin LoginValido = _clLogin.Valido(Context);
            if (LoginValido == null)
            {
                return "Utilizador inválido";
            }
            else
            {
                _clLogin.PK_Utilizador = LoginValido.PK_Utilizador;
            }
            //se não existir este perfil para o utilizador
            if (!_clLogin.GetPerfisAcessos(LoginValido).Exists(y => y.NomePerfil.ToUpper() == "SUPERVISOR"))
            {
                return Utils.EnviarMensagemErro("Acesso apenas a utilizadores com perfil Supervisor", null, HttpStatusCode.BadRequest);
            }

            try
            {
                InventarioService Ins = new InventarioService();
                Ins.TrancarConferenciaLog(Id, false, Context.CurrentUser.UserName);
                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {

                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", ex);
            }
        }

        /// <summary>
        /// Resolves a scanned code to its inventory item and checks it against the room given by
        /// the ed, pi, sa and ent query values. The returned line always describes where the item
        /// is registered. When a log exists for the queried room, an unknown number or a location
        /// mismatch is saved as an error and flagged on the line; otherwise Conferido reports
        /// whether the item is already in the stored checked list.
        /// </summary>
        public CLinhaConferencia GetInvEAN13(string Cod)
        {
            string cEdificio = Context.Request.Query["ed"];
            string cPiso = Context.Request.Query["pi"];
            string cSala = Context.Request.Query["sa"];
            string cEntidade = Context.Request.Query["ent"];

            int Entidade = 0;
            int Edificio = 0;
            int Piso = 0;
            int Sala = 0;

            // Missing or non-numeric query values stay 0, and that 0 is used as is in the log
            // lookup and the location comparison.
            if (Utils.IsDigit(cEdificio))
            {
                Edificio = Convert.ToInt32(cEdificio);
            }
            if (Utils.IsDigit(cPiso))
            {
                Piso = Convert.ToInt32(cPiso);
            }
            if (Utils.IsDigit(cSala))
            {
                Sala = Convert.ToInt32(cSala);
            }
            if (Utils.IsDigit(cEntidade))
            {
                Entidade = Convert.ToInt32(cEntidade);
            }

            InventarioService Ins = new InventarioService();

            // Keeps the nine characters starting at index 3 as the inventory number, e.g.
            // "1234567890123" gives "456789012" and then the int 456789012; a code shorter than 12
            // characters makes Substring throw, and non-digits make Convert.ToInt32 throw.
            Cod = Cod.Substring(3, 9);//retirar os prefixos
            int Ano = Ins.CarregaAnoSelecionado().Ano;
            int NumInv = Convert.ToInt32(Cod);

            // A record whose NumInventario is 0 is treated as an unknown item by the check further
            // down.
            I_Inventario oInventario = Ins.CarregaInventarioPorNumInv(NumInv);
            CLinhaConferencia Linha = new CLinhaConferencia();

            // The entity is taken from the item's own building, not from the ent query value, so
            // the path shows where the item is registered.
            I_Edificio Ed = Ins.DevolveEdificio(oInventario.FK_Edificio);
            I_Entidade En = Ins.CarregaEntidadePorPk(Ed.Fk_Entidade);
            Linha.FK_Entidade = En.PK_Entidade;
            Linha.FK_Edificio = Ed.PK_Edificio;
            Linha.FK_Piso = oInventario.FK_Piso;
            Linha.FK_Sala = oInventario.FK_Sala;
            string NomeEdificio = Ed.Descricao;
            string NomePiso = Ins.DevolveNomePiso(Linha.FK_Piso);
            string NomeSala = Ins.DevolveNomeSala(Linha.FK_Sala);
            Linha.AnoCivil = Ano;
            Linha.NumInventario = oInventario.NumInventario;
            Linha.NomeBem = oInventario.Nome;
            Linha.SetCaminhoLocalCompleto(NomeEdificio, NomePiso, NomeSala, En.NomeEntidade);
            // The log lookup uses the queried location, the room being checked; without a log
            // there is nowhere to attach an error, so the line is returned unflagged.
            I_ConferenciasLog cLog = Ins.CarregaConferenciaLog(Ano, Entidade, Edificio, Piso, Sala);
            if (cLog == null)
            {
                return Linha;
            }
            Linha.FkLog = cLog.PK_ConferenciasLog;
            if (oInventario.NumInventario == 0)
            {
                Linha.FkLog = cLog.PK_ConferenciasLog;
                string Erro = "O Nº Inv:" + NumInv + " não existe";
                Linha.Conferido = false;
                Linha.ExisteErro = true;
                Ins.SaveErrosConferenciaLog(0, Ano, Entidade, Edificio, Piso, Sala, oInventario.Nome, cLog.PK_ConferenciasLog, Erro, oInventario.NumInventario, oInventario.Pk_Inventario, Context.CurrentUser.UserName);
                return Linha;
            }
            // Example: an item registered in building 5, floor 2, room 7 scanned with
            // ed=5&pi=2&sa=8 differs in room, so the error text names the item's registered path
            // and Conferido is false; the entity is not compared.
            if (Linha.FK_Edificio != Edificio || Linha.FK_Piso != Piso || Linha.FK_Sala != Sala)
            {
                string ErroEds = "O NºInv " + oInventario.NumInventario + " existe, mas está situado em " + Linha.CaminhoLocalCompleto;
                Linha.Conferido = false;
                Linha.ExisteErro = true;
                Ins.SaveErrosConferenciaLog(0, Ano, Entidade, Edificio, Piso, Sala, oInventario.Nome, cLog.PK_ConferenciasLog, ErroEds, oInventario.NumInventario, oInventario.Pk_Inventario, Context.CurrentUser.UserName);
                return Linha;
            }

            // An empty Verificacoes text deserializes to null, and the line is then returned with
            // Conferido left unset.
            List<CVerificadosConf> Verificados = JsonConvert.DeserializeObject<List<CVerificadosConf>>(cLog.Verificacoes);
            if (Verificados == null)
            {
                return Linha;
            }
            // Conferido becomes true only when the item's number is already in the stored list.
            CVerificadosConf BemConf = Verificados.Find(x => x.NumInv == Linha.NumInventario);
            if (BemConf != null)
            {
                BemConf.Conf = true;
                Linha.Conferido = true;
            }
            return Linha;
        }

        /// <summary>
        /// Lists the items of the room named by the ed, pi, sa and pos query values, together with
        /// their checked state, the log key, the year and the lock flag. A selected year of 0 or a
        /// missing building yields an empty CInfoConferencia. Opening a room that has no log for
        /// the year creates one, so this listing can also write.
        /// </summary>
        public CInfoConferencia GetL()
        {
            string cEdificio = Context.Request.Query["ed"];
            string cPiso = Context.Request.Query["pi"];
            string cSala = Context.Request.Query["sa"];
            string cPos = Context.Request.Query["pos"];
            string cEntidade = Context.Request.Query["n"];

            int Edificio = 0;
            int Piso = 0;
            int Sala = 0;
            // Posicao stays -1 and Pos defaults to 0; both are passed to
            // ListarInventarioLocalizacaoFixa as they are.
            int Posicao = -1;
            int Pos = 0;

            if (Utils.IsDigit(cPos))
            {
                Pos = Convert.ToInt32(cPos);
            }
            if (Utils.IsDigit(cEdificio))
            {
                Edificio = Convert.ToInt32(cEdificio);
            }
            if (Utils.IsDigit(cPiso))
            {
                Piso = Convert.ToInt32(cPiso);
            }
            if (Utils.IsDigit(cSala))
            {
                Sala = Convert.ToInt32(cSala);
            }

            InventarioService Ins = new InventarioService();

            int Ano = Ins.CarregaAnoSelecionado().Ano;
            I_Edificio Ed = Ins.DevolveEdificio(Edificio);
            if (Ano == 0 || Edificio == 0)
            {
                return new CInfoConferencia();
            }
            // Items with TemAbate true are left out of the live listing.
            List<DTOInventario> Bens = Ins.ListarInventarioLocalizacaoFixa(Edificio, Piso, Sala, Posicao, Pos).FindAll(x => x.TemAbate == false);

            I_ConferenciasLog cLog = Ins.CarregaConferenciaLog(Ano, Ed.Fk_Entidade, Edificio, Piso, Sala);
            List<CVerificadosConf> Verificados = new List<CVerificadosConf>();
            if (cLog == null)
            {
                // A new log starts with an empty location and empty verification text; its key is
                // what every returned line carries as FkLog.
                cLog = Ins.SaveConferenciaLog(0, Ano, Ed.Fk_Entidade, Edificio, Piso, Sala, "", "", Context.CurrentUser.UserName);
            }
            List<CLinhaConferencia> Lista = new List<CLinhaConferencia>();
            if (cLog != null)
            {
                // Empty text deserializes to null, which the next check turns into an empty list,
                // so the lookups below never meet null.
                Verificados = JsonConvert.DeserializeObject<List<CVerificadosConf>>(cLog.Verificacoes);
            }
            if (Verificados == null)
            {
                Verificados = new List<CVerificadosConf>();
            }
            // When unlocked, the lines follow the room's current items and take the checked flag
            // from the stored list when the number is found there. When locked, the lines come
            // only from the stored list, so items added to or removed from the room later do not
            // change a locked check.
            if (!cLog.Trancado)
            {
                foreach (DTOInventario Inv in Bens)
                {
                    CVerificadosConf BemConf = Verificados.Find(x => x.NumInv == Inv.NumInventario);
                    CLinhaConferencia Linha = new CLinhaConferencia();
                    Linha.AnoCivil = cLog.AnoCivil;
                    Linha.FK_Entidade = cLog.FK_Entidade;
                    Linha.FK_Edificio = cLog.FK_Edificio;
                    Linha.FK_Piso = cLog.FK_Piso;
                    Linha.FK_Sala = cLog.FK_Sala;
                    Linha.NumInventario = Inv.NumInventario;
                    Linha.Conferido = false;
                    Linha.CaminhoLocalCompleto = cLog.Local;
                    Linha.FkLog = cLog.PK_ConferenciasLog;
                    Linha.NomeBem = Inv.Nome;
                    if (BemConf != null)
                    {
                        Linha.Conferido = BemConf.Conf;
                        Linha.NumInventario = BemConf.NumInv;
                    }
                    else
                    {
                        // An item not yet in the stored list is added to Verificados with Conf
                        // false and the item name as Desc.
                        BemConf = new CVerificadosConf();
                        BemConf.NumInv = Inv.NumInventario;
                        BemConf.Conf = false;
                        BemConf.Desc = Inv.Nome;
                        Verificados.Add(BemConf);
                    }

                    Lista.Add(Linha);
                }
            }
            else
            {
                foreach (CVerificadosConf item in Verificados)
                {
                    CLinhaConferencia Linha = new CLinhaConferencia();
                    Linha.AnoCivil = cLog.AnoCivil;
                    Linha.FK_Entidade = cLog.FK_Entidade;
                    Linha.FK_Edificio = cLog.FK_Edificio;
                    Linha.FK_Piso = cLog.FK_Piso;
                    Linha.FK_Sala = cLog.FK_Sala;
                    Linha.NumInventario = item.NumInv;
                    Linha.Conferido = item.Conf;
                    Linha.CaminhoLocalCompleto = cLog.Local;
                    Linha.FkLog = cLog.PK_ConferenciasLog;
                    Linha.NomeBem = item.Desc;
                    Lista.Add(Linha);
                }
            }


            // EstaTrancado tells the client whether saving is allowed, and IdConf is the key that
            // Trancar and Desbloquear expect.
            return new CInfoConferencia() { EstaTrancado = cLog.Trancado, LinhasConf = Lista, IdConf = cLog.PK_ConferenciasLog, AnoCivil = cLog.AnoCivil };
        }


        /// <summary>
        /// Returns the recorded errors of the selected year and never null, so the JSON is an empty
        /// array when there are none.
        /// </summary>
        public List<DTOErrosConferencia> GetErros()
        {
            InventarioService Ins = new InventarioService();
            int Ano = Ins.CarregaAnoSelecionado().Ano;
            List<DTOErrosConferencia> ListaErros = Ins.CarregaErrosConferenciaLog(Ano);
            if (ListaErros == null)
            {
                ListaErros = new List<DTOErrosConferencia> { };
            }
            return ListaErros;
        }

        /// <summary>
        /// Deletes the error with key Id for a Supervisor. Unlike Trancar, there is no early check
        /// for 0, so the id goes straight to ApagarErrosConferencia.
        /// </summary>
        public Response RemoverErro(int Id)
        {
            CLogin _clLogin = new CLogin();
            CLogin LoginValido = _clLogin.Valido(Context);
            if (LoginValido == null)
            {
                return "Utilizador inválido";
            }
            else
            {
                _clLogin.PK_Utilizador = LoginValido.PK_Utilizador;
            }
            //se não existir este perfil para o utilizador
            if (!_clLogin.GetPerfisAcessos(LoginValido).Exists(y => y.NomePerfil.ToUpper() == "SUPERVISOR"))
            {
                return Utils.EnviarMensagemErro("Acesso apenas a utilizadores com perfil Supervisor", null, HttpStatusCode.BadRequest);
            }

            try
            {
                InventarioService Ins = new InventarioService();
                if (!Ins.ApagarErrosConferencia(Id))
                {
                    // A false result still answers 200, with a failure text in the message, so
                    // clients must read the message rather than rely on the status.
                    return Utils.EnviarMensagemSucesso("Erro ao processar Registo", HttpStatusCode.OK);
                }
                return Utils.EnviarMensagemSucesso("Processado com Sucesso", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {

                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", ex);
            }
        }
    }
}
