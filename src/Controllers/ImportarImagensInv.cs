/*
 * Accepts a multipart upload of inventory images and returns one status line per file as a JSON
 * list of strings. Each file is checked for size and extension, then resized. It is then linked to
 * the inventory item whose number is the file name before the first dot. The number-to-item
 * dictionary is loaded once per request and shared by every GuardarImagem call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Nancy.ModelBinding;
using Dradetix.Models;
using Dradetix.Services;
using Nancy;
using System.Drawing;
using System.Drawing.Imaging;

namespace Dradetix.Controllers
{
    public class ImportarImagensInv : SecureNancyModule
    {
        /// <summary>
        /// Compared against the lower-cased extension, so "PHOTO.JPG" passes as ".jpg".
        /// </summary>
        static string[] uploadExtensions = { ".bmp", ".jpg", ".png", ".gif" };//formatos


        public ImportarImagensInv()
            : base()
        {
            Post["api/importarImagensInv"] = x =>
            {
                return Response.AsJson(Guardar(), HttpStatusCode.OK);
            };
        }

        public List<string> Guardar()
        {
            List<string> listaresp = new List<string>();
            CLogin log = new CLogin();
            // A permission failure or an empty upload each return a single message instead of
            // per-file results.
            if (!log.TemAcessoMenu(Context, "Menu Cadastro", "PCriar"))
            {
                listaresp.Add("Não tem permissões");
                return listaresp;
            }

            Nancy.Request req = this.Request;
            if (req.Files.Count() == 0)
            {
                listaresp.Add("Não há imagens a processar");
                return listaresp;
            }

            var DcNumeros = (new InvDAL.DAL.InventarioService()).DevDicPkNumeroInventario();

            foreach (var postedFile in req.Files)
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(postedFile.Name);

                // Size is counted in whole kilobytes by integer division, so only 2049 KB or more
                // exceeds the 2048 KB limit. For example, 2,098,175 bytes gives 2048 and is
                // accepted, while 2,098,176 gives 2049 and is rejected.
                long length = postedFile.Value.Length / 1024;
                long maxContentLength = 1024 * 2; // Size = 2 MB
                if (length > maxContentLength)
                {
                    listaresp.Add(postedFile.Name + " - O limite máximo para a imagem é de 2Mb");
                }
                else if (!uploadExtensions.Contains(fi.Extension.ToLower()))
                {
                    listaresp.Add(postedFile.Name + " - Formato não Permitido");
                }
                else
                {
                    var img = System.Drawing.Image.FromStream(postedFile.Value);
                    // The decoded image supplies only the width: the target is 200, or the
                    // original width when smaller, so a 150-pixel image is passed 150.
                    var bytes = InovarMais.Core.Extensions.Images.ResizeAs(postedFile.Value, Math.Min(200, img.Width));

                    string msg = "";
                    // GuardarImagem may fill msg on either outcome; an empty msg falls back to a
                    // default text for success or for failure.
                    if (GuardarImagem(bytes, postedFile.Name, DcNumeros, ref msg))
                    {
                        if (msg == "")
                        {
                            msg = "Processado";
                        }
                        listaresp.Add(fi.Name + " - " + msg);
                    }
                    else
                    {
                        if (msg == "")
                        {
                            msg = "Erro ao processar imagem";
                        }
                        listaresp.Add(fi.Name + " - " + msg);
                    }

                }
            }
            return listaresp;
        }

        /// <summary>
        /// A name like "1234.jpg" gives Numero 1234; only the text before the first dot counts, so
        /// "12.34.jpg" maps to 12. On a match the bytes are saved through the service and Msg names
        /// the matched number.
        /// </summary>
        public bool GuardarImagem(byte[] b, string NomeImagem, Dictionary<int, Tuple<int, int>> DcNumeros, ref string Msg)
        {
            string[] nome = NomeImagem.Split('.');
            if (nome.Length < 1)
            {
                return false;
            }
            else if (!Utils.IsDigit(nome[0]))
            {
                Msg = "O nome do ficheiro não corresponde a nenhum numero de inventário";
                return false;
            }
            int Numero = Convert.ToInt32(nome[0]);
            Tuple<int, int> tp = new Tuple<int, int>(0, 0);
            // When the key is absent, TryGetValue sets tp to null and replaces the initial tuple,
            // which is why tp is checked for null. Item1 is the inventory key and Item2 the image
            // type.
            DcNumeros.TryGetValue(Numero, out tp);

            int Pk_Inventario = 0;
            int Fk_TipoImagem = 0;
            if (tp != null)
            {
                Pk_Inventario = tp.Item1;
                Fk_TipoImagem = tp.Item2;
            }
            // A number missing from the dictionary and an entry whose inventory key is 0 both get
            // the same no-match message.
            if (Pk_Inventario == 0)
            {
                Msg = "O nome do ficheiro não corresponde a nenhum numero de inventário";
                return false;
            }

            InvDAL.DAL.InventarioService serv = new InvDAL.DAL.InventarioService();
            serv.GuardaImagemInventario(Fk_TipoImagem, Pk_Inventario, b, Context.CurrentUser.UserName);
            Msg = "Associado ao Bem Nº" + Numero;
            return true;
        }






    }




}
