/*
 * Serves HTTP routes for listing, uploading and deleting stored files in two groups: inventory
 * documents, keyed by a part string and an id and handled through InventarioService, and
 * attachments of maintenance-plan interventions, handled through OcorrenciasService. Upload and
 * delete handlers first check a menu permission with CLogin.TemAcessoMenu and return an error when
 * it is refused. Uploads read form fields and request files, enforce a size limit and hand the
 * bytes to the Guardar helpers, which turn service exceptions into false or null. Deletes load the
 * record before removing it so its name can be written to the audit log.
 */
using Dradetix.Models;
using Dradetix.Services;
using InvDAL.DAL;
using Nancy;
using Nancy.ModelBinding;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using static Dradetix.Models.PlanoIntervencoes;

namespace Dradetix.Controllers
{
    public class Documentos : SecureNancyModule
    {
        /// <summary>
        /// Novo compares each file's lowercased extension against this list; the intervention
        /// attachment upload does not consult it.
        /// </summary>
        static string[] uploadExtensions = { ".pdf", ".rtf", ".txt", ".doc", ".csv", ".xlsx", ".docx", ".xls" };
        public Documentos()
        {
            Get["api/documentos"] = x =>
            {
                return Response.AsJson(GetDoc(), HttpStatusCode.OK);
            };
            Post["api/documentos"] = x => Novo();
            // The route segment is bound dynamically and converted to int when passed to Apagar.
            Delete["api/documentos/{id}"] = x => Apagar(x.id);

            Get["api/documentos/intervencoes/plano/{id}"] = x =>
            {
                int IdIntervencao = x.id;
                return Response.AsJson(GetListaDocIntervencoes(IdIntervencao), HttpStatusCode.OK);
            };

            Delete["api/documentos/intervencoes/anexo/{id}"] = x => ApagarDocIntervencao(x.id);
            Post["api/documentos/intervencoes/anexo/upload"] = x => Response.AsJson(NovoAnexoIntervencao(),HttpStatusCode.OK);
        }

        /// <summary>
        /// Both query values Parte and Id are required; when either is absent the method returns
        /// null instead of an empty list.
        /// </summary>
        public List<CDocumentos> GetDoc()
        {
            string Parte = Context.Request.Query.Parte;
            string Id = Context.Request.Query.Id;
            if (Parte == null)
                return null;
            if (Id == null)
                return null;
            // A non-numeric Id does not fail: IdP stays 0, so Id "abc" queries DaDocumentos(0,
            // Parte).
            int IdP = 0;
            if (Dradetix.Services.Utils.IsDigit(Id))
                IdP = Convert.ToInt32(Id);

            List<I_Documento> Lista = new InventarioService().DaDocumentos(IdP, Parte).GetList();
            List<CDocumentos> HListagemDocs = new List<CDocumentos>();
            // Each I_Documento from the service is wrapped in a CDocumentos, keeping the service's
            // order.
            foreach (I_Documento doc in Lista)
            {
                HListagemDocs.Add(new CDocumentos(doc));
            }
            return HListagemDocs;
        }

        public List<DocumentoAnexo> GetListaDocIntervencoes(int FkPlanoIntervencao)
        {
            OcorrenciasService OServ = new OcorrenciasService();
            return  OServ.GetListaAnexosIntervencao(FkPlanoIntervencao);
        }

        /// <summary>
        /// Accepts several files in one request and records one status line per file, so a bad file
        /// is reported without stopping the others.
        /// </summary>
        public Response Novo()
        {
            Models.CLogin login = new Models.CLogin();
            if (!login.TemAcessoMenu(Context, "Menu Cadastro - Geral", "PCriar"))
            {
                return Dradetix.Services.Utils.EnviarMensagemErro("Não tem permissões", null, HttpStatusCode.BadRequest);
            }
            Nancy.Request request = this.Request;

            string parte = Context.Request.Form.tipo;
            string id = Context.Request.Form.id;

            if (parte == null || id == null)
            {
                return Dradetix.Services.Utils.EnviarMensagemErro("Documento não processado por falta de dados", null, HttpStatusCode.BadRequest);
            }

            if (!Dradetix.Services.Utils.IsDigit(id))
            {
                return Dradetix.Services.Utils.EnviarMensagemErro("Documento não processado por dados incorrectos", null, HttpStatusCode.BadRequest);
            }

            // Safe to convert because IsDigit has already been checked on the same string.
            int iid = Convert.ToInt32(id);
            if (request.Files.Count() == 0)
            {
                return Dradetix.Services.Utils.EnviarMensagemErro("Não há documento a processar", null, HttpStatusCode.BadRequest);
            }

            List<string> estado = new List<string>();
            foreach (var ficheiro in request.Files)
            {
                // FileInfo is used only to split the uploaded name into Name and Extension.
                FileInfo f = new FileInfo(ficheiro.Name);
                long tamanho = ficheiro.Value.Length;
                // Integer division rounds down, so the limit is looser than exactly 4 MB:
                // 4,195,327 bytes gives 4096 and passes, while 4,195,328 bytes gives 4097 and is
                // rejected.
                long lkb = tamanho / 1024;
                int kb = 4096;
                if (lkb > kb)
                {
                    estado.Add("Erro: O limite máximo para o documento é de 4Mb");
                    continue;
                }else if (uploadExtensions.Contains(f.Extension.ToLower()) == false)
                {
                    estado.Add("Erro: Formato não Permitido");
                    continue;
                }
                else
                {
                    BinaryReader breader = new BinaryReader(ficheiro.Value);
                    // The size check above keeps the length small enough for the int cast.
                    var B = breader.ReadBytes((int)tamanho);
                    // The untrimmed upload name is stored, while the status line below uses
                    // FileInfo's Name.
                    if (GuardarDocumento(iid, B, ficheiro.Name, parte))
                    {
                        estado.Add(f.Name + " - Processado");
                        continue;
                    }
                    estado.Add("Erro ao processar documento");
                }
            }
            // The response is always 201 Created once any file was present, even if every line is
            // an error; callers must read the message text.
            return Dradetix.Services.Utils.EnviarMensagemSucesso(string.Join(Environment.NewLine, estado), HttpStatusCode.Created);
        }

        public APIResponse<DocumentoAnexo> NovoAnexoIntervencao()
        {
            Models.CLogin login = new Models.CLogin();
            APIResponse<DocumentoAnexo> retorno = new APIResponse<DocumentoAnexo>();
            // Uses the maintenance menu permission, not the general registry menu checked by Novo.
            if (!login.TemAcessoMenu(Context, "Menu manutenção", "PCriar"))
            {
                {    
                    retorno.Message = "Não tem permissões";
                    retorno.Success = false;
                    return retorno;
                }
            }
            Nancy.Request request = this.Request;

            string idintervencao = Context.Request.Form.FkPlanoIntervencao;

            if (!Dradetix.Services.Utils.IsDigit(idintervencao))
            {
                retorno.Message = "Documento não processado por dados incorrectos";
                retorno.Success = false;
                return retorno;
            }

            int iidintervencao = Convert.ToInt32(idintervencao);

            // An id of 0 means the intervention is taken from the Intervencao form field (JSON): it
            // is saved first when its own key is also 0, and the attachment goes to its key.
            if (iidintervencao == 0)
            {
                PlanoIntervencoes Intervencao = JsonConvert.DeserializeObject<PlanoIntervencoes>(Context.Request.Form.Intervencao);
                // An intervention that already has a key is not saved again.
                if(Intervencao.Pk_PlanoIntervencao == 0)
                {
                    // The plan key is forced to zero or below before saving: 12 becomes -12 and
                    // -12 stays -12.
                    Intervencao.FkPlano = -1 * Math.Abs(Intervencao.FkPlano);
                    OcorrenciasService OServ = new OcorrenciasService();
                    // The new key returned by the service replaces the 0 so the attachment below
                    // is linked to the saved intervention.
                    Intervencao.Pk_PlanoIntervencao = OServ.SaveIntervencoesPlanoManutencao(Intervencao, "Upload");
                }
                iidintervencao = Intervencao.Pk_PlanoIntervencao;
            }

            if (request.Files.Count() == 0)
            {
                retorno.Message = "Não há documento a processar";
                retorno.Success = false;
                return retorno;
            }

            // Only the first file is stored; any further files in the request are ignored.
            var file = request.Files.First();

            FileInfo f = new FileInfo(file.Name);
            long tamanho = file.Value.Length;
            long lkb = tamanho / 1024;
            int kb = 4096;
            if (lkb > kb)
            {
                retorno.Message = "Erro: O limite máximo para o documento é de 4Mb";
                retorno.Success = false;
                return retorno;
            }

            // The name's bytes in Encoding.Default are decoded as UTF-8, which restores characters
            // when UTF-8 bytes were read under a single-byte default code page; where Default is
            // UTF-8 the name comes back unchanged.
            byte[] itemBytes = Encoding.Default.GetBytes(file.Name);
            string nomefichitf8 = Encoding.UTF8.GetString(itemBytes);

            BinaryReader breader = new BinaryReader(file.Value);
            var B = breader.ReadBytes((int)tamanho);

            // A null result means the service call threw inside GuardarDocumentoAnexoIntervencao.
            DocumentoAnexo Anexo = GuardarDocumentoAnexoIntervencao(iidintervencao, B, nomefichitf8);

            if (Anexo == null)
            {
                retorno.Message = "Erro ao processar documento";
                retorno.Success = false;
                return retorno;
            }

            retorno.Message = nomefichitf8 + " - Processado";
            retorno.Success = true;
            // The saved attachment, including its new key, is returned so the client need not
            // reload the list.
            retorno.Dados = Anexo;
            return retorno;
        }

        /// <summary>
        /// Looks up the document before deleting it because its name and part are needed for the
        /// log after the row is gone.
        /// </summary>
        public Response Apagar(int id)
        {
            Models.CLogin login = new Models.CLogin();
            if (!login.TemAcessoMenu(Context, "Menu Cadastro - Geral", "PApagar"))
            {
                return Dradetix.Services.Utils.EnviarMensagemErro("Não tem permissões", null, HttpStatusCode.BadRequest);
            }
            try
            {
                InventarioService isrv = new InventarioService();
                var doc =  isrv.CarregaDocumentoPk(id);
                string nome = doc.NomeDocumento;
                string parte = doc.SubParteInventario;
                isrv.ApagaDocumento(id);
                ServicoLog logServ = new ServicoLog();
                // A null part is logged as an empty string.
                logServ.RegistarLog("DOCUMENTO REMOVIDO", id , $"Documento:{nome}, Parte:{parte??""}", "", Context.CurrentUser.UserName);
                return Dradetix.Services.Utils.EnviarMensagemSucesso("Removido", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao remover documento", ex);
            }
        }

        public Response ApagarDocIntervencao(int IdAnexo)
        {
            Models.CLogin login = new Models.CLogin();
            // Deleting an attachment requires the valuation menu permission, which differs from
            // the maintenance permission checked on upload.
            if (!login.TemAcessoMenu(Context, "Menu Valorização", "PApagar"))
            {
                return Dradetix.Services.Utils.EnviarMensagemErro("Não tem permissões", null, HttpStatusCode.BadRequest);
            }
            try
            {
                OcorrenciasService OServ = new OcorrenciasService();
                // Loaded before removal so the file name and plan key can still be logged.
                DocumentoAnexo DADosAnexo = OServ.GetDadosAnexosIntervencao(IdAnexo);
                OServ.RemoveAnexoIntervencao(IdAnexo);
                ServicoLog logServ = new ServicoLog();
                logServ.RegistarLog("DOCUMENTO INTERVENC. REMOVIDO", IdAnexo, $"Documento:{DADosAnexo.NomeFicheiro}, FkPlanoIntervencao:{DADosAnexo.FkPlanoIntervencao}", "", Context.CurrentUser.UserName);
                return Dradetix.Services.Utils.EnviarMensagemSucesso("Removido", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao remover documento", ex);
            }
        }

        /// <summary>
        /// Returns true only when GravaDocumento completes; any exception is swallowed and reported
        /// as false, so the cause is not passed to the caller.
        /// </summary>
        public bool GuardarDocumento(int Id, byte[] B, string Nome, string Parte)
        {
            try
            {
                // The current user's name is passed to the service together with the file.
                new InventarioService().GravaDocumento(Id, B, Nome, Parte, Context.CurrentUser.UserName);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the saved attachment or null when saving throws.
        /// </summary>
        public DocumentoAnexo GuardarDocumentoAnexoIntervencao(int IdPlanoIntervencao, byte[] B, string Nome)
        {
            try
            {
                OcorrenciasService OServ = new OcorrenciasService();
                DocumentoAnexo Novo = new DocumentoAnexo(0, B, Nome, IdPlanoIntervencao);
                int IdAnexo = OServ.SaveAnexoIntervencao(Novo, Context.CurrentUser.UserName);
                // The key from SaveAnexoIntervencao is copied onto the object so the caller
                // receives the stored attachment's id.
                Novo.PkAnexo = IdAnexo;
                return Novo;
            }
            catch
            {
                return null;
            }
        }
    }
}
