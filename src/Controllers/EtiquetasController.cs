/*
 * Serves the HTTP routes that produce a PDF of labels and manage the label logo. A GET route
 * builds a Config from the query string. A POST route builds it from a JSON form field and also
 * collects (first column, second column) text pairs from the first sheet of each uploaded
 * workbook. Both routes end in GetEt, which verifies the token, parses the string settings with
 * defaults, and validates them with GetErros. It then saves the settings through MapasService and
 * returns the PDF that ImprimirService renders. The logo upload and removal routes check menu
 * permissions first, then write the logo bytes on an I_ConfigEtiquetas record.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Dradetix.Models;
using Dradetix.Services;
using InvDAL.DAL;
using InovarMais.Core.Extensions;
using NPOI.SS.UserModel;
using Nancy;
using Nancy.Extensions;
using Newtonsoft.Json;

namespace Dradetix.Controllers
{
    public class EtiquetasController : NancyModule
    {
        public EtiquetasController()
        {
            // Every setting comes from the query string, and this route never uses spreadsheet
            // data.
            Get["api/etiquetas"] = x =>
            {
                return GetEt();
            };
            
            // Settings come from the JSON in the "data" form field. Rows from all uploaded files
            // are added to one list, in file order.
            Post["api/etiquetas"] = x =>
            {
                var request = Request;
                dynamic data = request.Form["data"];
                // Most settings arrive as strings and are parsed and defaulted later in GetEt.
                // Only the double and bool properties are typed at this point.
                Config conf = JsonConvert.DeserializeObject<Config>(data);

                List<Tuple<string, string>> data_etiquetas = new List<Tuple<string, string>>();

                foreach (var f in request.Files)
                {   
                    FileInfo info = new FileInfo(f.Name);
                    byte[] bytes;
                    var wbFile = f.Value;
                    // The upload is copied into a byte array and wrapped in a MemoryStream, so
                    // WorkbookFactory reads an in-memory stream. The (int) cast limits the read to
                    // what fits in an int.
                    using (var br = new BinaryReader(wbFile))
                    {
                        bytes = br.ReadBytes((int)wbFile.Length);
                    }

                    var stream = new MemoryStream(bytes);

                    ISheet sheet;
                    // Only the first sheet of each workbook is read.
                    sheet = WorkbookFactory.Create(stream).GetSheetAt(0);

                    // LastRowNum is the zero-based index of the last row, which is why the loop
                    // uses <=. Rows that are absent come back as null and are skipped, so blank
                    // gaps add no pair.
                    for (var i = 0; i <= sheet.LastRowNum; i++)//FOR row/Rows
                    {
                        if (sheet.GetRow(i) != null)
                        {
                            var formatter = new NPOI.SS.UserModel.DataFormatter();
                            ICell cellNSer = sheet.GetRow(i).GetCell(0);
                            ICell cellName = sheet.GetRow(i).GetCell(1);

                            // DataFormatter gives the cell text as formatted in the sheet. Column
                            // A becomes the first item and column B the second. No header row is
                            // skipped, so a header becomes data like any other row.
                            string uid = formatter.FormatCellValue(cellNSer);
                            string reference = formatter.FormatCellValue(cellName);
                            data_etiquetas.Add(Tuple.Create(uid, reference));
                        }
                    }
                }

                // Setting fromExcel to true makes GetEt render from these pairs instead of from
                // the location filters.
                return GetEt(conf,true,data_etiquetas);
            };

            Get["api/etiquetas/config"] = x =>
            {
                // Returns the stored label configuration as JSON.
                return Response.AsJson(GetConfiguracoesEtiquetas());
            };

            Post["api/etiquetas/upload/logotipo"] = x =>
            {
                return NovoLogotipo();
            };

            Delete["api/etiquetas/remover/logotipo/{id}"] = x =>
            {                
                // Nancy's dynamic parameter converts the {id} route segment to an int here.
                int id = x.id;
                return RemoverLogotipo(id);
            };

        }

        /// <summary>
        /// Holds the label settings before parsing. String fields that GetEt cannot parse fall back
        /// to its defaults.
        /// </summary>
        public class Config
        {
            public string al { get; set; }
            public string c { get; set; }
            public string ml { get; set; }
            public string mr { get; set; }
            public string mt { get; set; }
            public string mb { get; set; }
            public string inicial { get; set; }
            public string final { get; set; }
            public string tk { get; set; }
            public string legenda { get; set; }
            public string lp { get; set; }
            public string ev { get; set; }
            public string est { get; set; }
            public string rp { get; set; }
            public bool uep { get; set; }
            public string idEdificio { get; set; }
            public string idPiso { get; set; }
            public string idSala { get; set; }
            public string porLocal { get; set; }
            public double TamanhoTexto_pt { get; set; }
            public bool todos { get; set; }
            public double EspacamentoHorizontal { get; set; }
            public bool MostrarLocal { get; set; }
        }

        public Response GetEt()
        {
            // Nancy's dynamic query values convert implicitly to each property's type.
            Config conf = new Config();

            conf.al = Context.Request.Query.al;
            conf.c = Context.Request.Query.c;
            conf.ml = Context.Request.Query.ml;
            conf.mr = Context.Request.Query.mr;
            conf.mt = Context.Request.Query.mt;
            conf.mb = Context.Request.Query.mb;

            conf.tk = Context.Request.Query.tk;
            conf.inicial = Context.Request.Query.inicial;
            conf.final = Context.Request.Query.Final;

            conf.legenda = Context.Request.Query.legenda;
            conf.lp = Context.Request.Query.lp;
            conf.ev = Context.Request.Query.ev;
            conf.est = Context.Request.Query.est;
            conf.rp = Context.Request.Query.rp;
            conf.uep = Context.Request.Query.uep;
            conf.idEdificio = Context.Request.Query.idEdificio;
            conf.idPiso = Context.Request.Query.idPiso;
            conf.idSala = Context.Request.Query.idSala;
            conf.porLocal = Context.Request.Query.porLocal;

            conf.todos = Context.Request.Query.todos;

            string texto_pt = Context.Request.Query.tamanhoTexto_pt;

            if (!string.IsNullOrEmpty(texto_pt))
            {
                texto_pt = texto_pt.Replace(".",",");
            }


            conf.TamanhoTexto_pt = 5.67; // 2mm           

            // If the value is absent or not numeric, the 5.67 default set above stays.
            if (Utils.IsNumber(texto_pt))
            {
                conf.TamanhoTexto_pt = Convert.ToDouble(texto_pt);                
            }

            conf.EspacamentoHorizontal = Context.Request.Query.EspacamentoHorizontal;
            conf.MostrarLocal = Context.Request.Query.MostrarLocal;


            // A query-string request has no spreadsheet rows, so the data argument is null.
            return GetEt(conf, false, null);      

        }

        

        /// <summary>
        /// Both routes share this method. fromExcel picks the renderer: the pairs in data are used
        /// only when fromExcel is true, and idEdificio, idPiso, idSala and porLocal are used only
        /// when it is false.
        /// </summary>
        public Response GetEt(Config conf, bool fromExcel, IEnumerable<Tuple<string, string>> data)
        {
            string al = conf.al;
            string c = conf.c;
            string ml = conf.ml;
            string mr = conf.mr;
            string mt = conf.mt;
            string mb = conf.mb;

            string tk = conf.tk;

            string inicial = conf.inicial;
            string final = conf.final;

            string legenda = conf.legenda;
            string lp = conf.lp?.Replace(".", ",");
            string ev = conf.ev?.Replace(".", ",");
            string est = conf.est;
            string rp = conf.rp;
            bool uep = conf.uep;

            string idEdificio = conf.idEdificio;
            string idPiso = conf.idPiso;
            string idSala = conf.idSala;
            string porLocal = conf.porLocal;

            DadosToken resToken = Utils.VerificaAuthToken(tk);
            // If the token does not verify, null is returned and nothing is validated, saved or
            // rendered.
            if (resToken == null)
            {
                return null;
            }


            // The defaults are a height of 28, one column, zero margins and a 0..0 range. Each is
            // replaced only when its string passes Utils.IsDigit.
            double altura = 28;
            int nc = 1;
            double Margl = 0;
            double Margr = 0;
            double Margt = 0;
            double Margb = 0;
            bool legendaNoCodigo = false;
            int NumInicial = 0;
            int NumFinal = 0;

            int idEdificioI = 0;
            int idPisoI = 0;
            int idSalaI = 0;

            bool porcodigos = false;

            // The location ids are parsed only when porLocal is "1". Otherwise they stay 0 and
            // porcodigos stays false.
            if (porLocal == "1")
            {
                porcodigos = true;
                if (Utils.IsDigit(idEdificio))
                    idEdificioI = Convert.ToInt32(idEdificio);
                if (Utils.IsDigit(idPiso))
                    idPisoI = Convert.ToInt32(idPiso);
                if (Utils.IsDigit(idSala))
                    idSalaI = Convert.ToInt32(idSala);
            }


            if (Utils.IsDigit(al))
            {
                altura = Convert.ToDouble(al);
            }
            


            if (Utils.IsDigit(c))
            {
                nc = Convert.ToInt32(c);
            }



            if (Utils.IsDigit(ml))
            {
                Margl = Convert.ToDouble(ml);
            }

            if (Utils.IsDigit(mr))
            {
                Margr = Convert.ToDouble(mr);
            }

            if (Utils.IsDigit(mt))
            {
                Margt = Convert.ToDouble(mt);
            }

            if (Utils.IsDigit(mb))
            {
                Margb = Convert.ToDouble(mb);
            }
  
            if (Utils.IsDigit(inicial))
            {
                NumInicial = Convert.ToInt32(inicial);
            }

            if (Utils.IsDigit(final))
            {
                NumFinal = Convert.ToInt32(final);
            }

            if (legenda == "1")
            {
                legendaNoCodigo = true;
            }



            // The defaults are a 50 mm page width and a 3 mm vertical spacing. They are
            // used when lp or ev is not numeric.
            double larguraPagina = 50;
            double espacamentoVeretical = 3;
            bool todos = false;
            bool mostrarLocal = false;

            if (Utils.IsNumber(lp))
            {
                larguraPagina = Convert.ToDouble(lp);
            }
            if (Utils.IsNumber(ev))
            {
                espacamentoVeretical = Convert.ToDouble(ev);
            }

            // est and rp must equal the literal "true"; the comparison is case-sensitive. Any
            // other value leaves the flag false.
            if (est == "true")
            {
                todos = true;
            }
            if (rp == "true")
            {
                mostrarLocal = true;
            }

            // lp (larguraPagina) is passed as the page-width argument. This means it must
            // be between 40 and 270, and it must still leave 40 after both margins are taken off.
            string erro = GetErros(NumInicial, NumFinal, nc, larguraPagina, altura, Margl, Margr, Margt, Margb, conf.TamanhoTexto_pt);

            // Only the first failing rule is reported. On an error nothing is saved and no PDF is
            // built.
            if (erro != "")
            {
                return Utils.EnviarMensagemErro(erro);
            }

            // Record 1 is loaded so that the stored logo is carried into both the saved
            // configuration and the rendered PDF.
            I_ConfigEtiquetas ce = new I_ConfigEtiquetas(1); // para ir buscar logotipo
            MapasService imp = new MapasService();
            CConfigEtiquetas conf_etiquetas = new CConfigEtiquetas(1, altura, nc, Margl, Margr, Margt, Margb, legendaNoCodigo, larguraPagina, espacamentoVeretical, todos, mostrarLocal, conf.TamanhoTexto_pt, ce.Logotipo, conf.EspacamentoHorizontal, conf.MostrarLocal);

            // The settings are saved under the token's user before rendering. If rendering later
            // throws, the save has already happened.
            imp.SaveConfigEtiquetas(conf_etiquetas, resToken.Utilizador);

            ImprimirService icp = new ImprimirService();

            if (fromExcel)
            {
                return Utils.SendFile(icp.GetEtiquetasByEcxel(altura, nc, Margl, Margr, Margt, Margb, legendaNoCodigo, NumInicial, NumFinal, larguraPagina, espacamentoVeretical, todos, mostrarLocal, data, uep, conf.TamanhoTexto_pt, conf_etiquetas.Logotipo, conf.EspacamentoHorizontal), "Etiquetas.pdf", Utils.TipoFicheiro.PDF); 
            }
            else
            {
                return Utils.SendFile(icp.GetEtiquetas(altura, nc, Margl, Margr, Margt, Margb, legendaNoCodigo, NumInicial, NumFinal, larguraPagina, espacamentoVeretical, todos, mostrarLocal, uep, idEdificioI, idPisoI, idSalaI, porcodigos, conf.TamanhoTexto_pt, conf.todos, conf_etiquetas.Logotipo, conf.EspacamentoHorizontal, conf.MostrarLocal), "Etiquetas.pdf", Utils.TipoFicheiro.PDF); 
            }

        }

        /// <summary>
        /// Reads the stored label configuration through MapasService.
        /// </summary>
        public CConfigEtiquetas GetConfiguracoesEtiquetas()
        {                        
            MapasService imp = new MapasService();
            return imp.GetConfiguracaoEtiquetas();
        }


        /// <summary>
        /// Checks the rules in order and returns the message of the first one that fails, or ""
        /// when all pass. Units follow the messages: widths in mm and text size in pt.
        /// </summary>
        public string GetErros(int NumInicial, int NumFinal, int Nc, double LarguraPagina_mm, double Altura, double Margl, double Margr, double Margt, double Margb, double TamanhoTexto_pt)
        {
            if (NumInicial < 0 || NumFinal < 0)
            {
                return "O limite inicial ou final deve ser superior ou igual a zero";
            }

            if (Nc < 1 || Nc > 5)
            {
                return "O numero de colunas tem valor incorrecto";
            }

            if (Altura < 1 || Altura > 50)
            {
                return "O limite de altura tem valor incorrecto";
            }

            if (Margl < 0)
            {
                return "A margem esquerda tem valor incorrecto";
            }

            if (Margr < 0)
            {
                return "A margem direita tem valor incorrecto";
            }

            if (Margt < 0)
            {
                return "A margem superior tem valor incorrecto";
            }

            if (Margb < 0)
            {
                return "A margem inferior tem valor incorrecto";
            }

            if (LarguraPagina_mm < 40 || LarguraPagina_mm > 270)
            {
                return "Largura de pagina deve estar entre 40 e 270 mm ";
            }

            // Both margins come off the page width, and the result is rounded to two decimals. For
            // example, a width of 50 with margins 6 and 5 leaves 39 and fails. With margins 5 and
            // 5 it leaves 40 and passes.
            if (Utils.Arrendonda2casas(LarguraPagina_mm - (Margl + Margr)) < 40)
            {
                return "Os parametros originam uma largura incorrecta para o codigo de barras. A largura minima: 40 mm";
            }

            if (TamanhoTexto_pt <= 0)
            {
                return "O valor mínimo para o tamanho de texto é de 3pt";
            }

            if (TamanhoTexto_pt > 25)
            {
                return "O valor máximo para o tamanho de texto é de 25pt";
            }

            return "";
        }

        public Response NovoLogotipo()
        {
            // The permission check comes before any file is inspected. Without permission, a
            // BadRequest error is returned.
            CLogin login = new CLogin();
            //Verificar se tem permissões
            if (!login.TemAcessoMenu(Context, "Menu Cadastro", "PCriar"))
            {
                return Utils.EnviarMensagemErro("Não tem permissões", null, HttpStatusCode.BadRequest);
            }

            string[] formatosImagens = { ".bmp", ".jpg", ".png" };
            var request = this.Request;
            if (request.Files.Count() == 0)
            {
                return Utils.EnviarMensagemErro("Não há documento a processar", null, HttpStatusCode.BadRequest);
            }

            List<string> messages = new List<string>();
            // Each file adds its own message. The reply is Created even if every file was
            // rejected.
            foreach (HttpFile f in request.Files)
            {
                FileInfo info = new FileInfo(f.Name);
                // Integer division gives whole KiB, so the limit is 1024 KiB. A 1,049,599-byte
                // file gives 1024 and passes, while 1,049,600 bytes gives 1025 and is rejected.
                long size = f.Value.Length / 1024;

                long sizeMax = 1 * 1024; //1Mb

                if (size > sizeMax)
                {
                    messages.Add("Erro: O limite máximo para a imagem é de 1Mb");
                }
                else if (!formatosImagens.Contains(info.Extension.ToLower()))
                {
                    messages.Add("Erro: Formato não Permitido");
                }
                else
                {
                    // The image is decoded only now: its width caps the resize.
                    Image img = Image.FromStream(f.Value);
                    // The width is capped at 640. For example, a 1200-pixel-wide image is resized
                    // to 640, while a 300-pixel-wide one keeps 300.
                    byte[] imgResize = f.Value.ResizeAs(Math.Min(640, img.Width), 0);
                    // Every accepted file overwrites the logo on record 1, so with several uploads
                    // the last accepted file is the one kept.
                    if (GuardarLogotipo(imgResize))
                    {
                        messages.Add(info.Name + " - Processado");
                    }
                    else
                    {
                        messages.Add("Erro ao processar imagem");
                    }                                                           
                }
                
            }            
            return Utils.EnviarMensagemSucesso(string.Join(Environment.NewLine, messages), HttpStatusCode.Created);
        }

        /// <summary>
        /// Stores the bytes as the logo on record 1, saved under the current user's name. Any
        /// exception turns into false, so the caller sees only success or failure.
        /// </summary>
        public bool GuardarLogotipo(byte[] b)
        {
            try
            {
                I_ConfigEtiquetas etiquetas = new I_ConfigEtiquetas(1);
                etiquetas.Logotipo = b;               
                etiquetas.Save(Context.CurrentUser.UserName);
                return true;
            }
            catch
            {
                return false;

            }
        }

        /// <summary>
        /// Unlike the upload, this clears the logo on the record named by the route id. It needs
        /// the PApagar permission instead of PCriar.
        /// </summary>
        public Response RemoverLogotipo(int id)
        {

            CLogin login = new CLogin();
            //Verificar se tem permissões
            if (!login.TemAcessoMenu(Context, "Menu Cadastro", "PApagar"))
            {
                return Utils.EnviarMensagemErro("Não tem permissões", null, HttpStatusCode.BadRequest);
            }


            try
            {
                // Setting Logotipo to null and saving clears the logo. Any exception in this block
                // comes back as a generic error message.
                I_ConfigEtiquetas etiquetas = new I_ConfigEtiquetas(id);                
                etiquetas.Logotipo = null;
                etiquetas.Save(Context.CurrentUser.UserName);
                return Utils.EnviarMensagemSucesso("Removido com sucesso");
            }
            catch
            {
                return Utils.EnviarMensagemErro("Ocorreu um erro ao tentar apagar o logotipo"); 
            }
                
        }
    }
}
