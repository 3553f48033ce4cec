/*
 * Accepts image uploads for an inventory record on POST api/upload after checking the create
 * permission on the cadastro menu. It reads the Inv and Imagem form fields, then checks each
 * file's size and extension, resizes it and stores it through InventarioService. Every file adds
 * one line to a report, and the report is joined with newlines and returned with status 201 even
 * when some files failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.IO;
using Dradetix.Helpers;
using Dradetix.Models;
using Dradetix.Services;
using InovarMais.Core.Extensions;
using InvDAL.DAL;
using Nancy;

namespace Dradetix.Controllers
{
    public class Upload : SecureNancyModule
    {
        private static string[] uploadExtensions = { ".bmp", ".jpg", ".png", ".gif" };

        public Upload()
        {
            Post["api/upload"] = x =>
            {
                return Novo();
            };
        }

        public Response Novo()
        {

            CLogin login = new CLogin();
            if (!login.TemAcessoMenu(this.Context, "Menu Cadastro", "PCriar"))
            {
                return Utils.EnviarMensagemErro("Não tem permissões");
            }

            var req = Request;
            string strInv = req.Form.Inv;
            string strImagem = req.Form.Imagem;

            // Convert.ToInt32 gives 0 for a missing (null) field and throws on non-numeric text.
            int Inv = Convert.ToInt32(strInv);
            int Imagem = Convert.ToInt32(strImagem);

            if (req.Files.Count() == 0)
            {
                return Utils.EnviarMensagemErro("Não há documento a processar");
            }
            
            List<string> opera = new List<string>();

            foreach (var file in req.Files)
            {
                FileInfo fi = new FileInfo(file.Name);
                // Integer division truncates the size. For example, 2,098,175 bytes gives 2048 KB
                // and passes, while 2,098,176 bytes gives 2049 KB and is rejected.
                long size = file.Value.Length / 1024;
                long maxKilobyteSize = 2048;
                if (size > maxKilobyteSize)
                {
                    opera.Add("Erro: O limite máximo para a imagem é de 2Mb");
                    continue;
                }
                // The extension is lower-cased first, so ".JPG" matches ".jpg", and a rejected
                // file only adds an error line while the loop continues.
                if (!uploadExtensions.Contains(fi.Extension.ToLower()))
                {
                    opera.Add("Erro: Formato não Permitido");
                    continue;
                }

                byte[] dest;
                // The target width is capped at 200, so a 640-pixel-wide image is resized to 200
                // while a 150-pixel one is passed 150.
                using (Image img = Image.FromStream(file.Value))
                    dest = file.Value.ResizeAs(Math.Min(200, img.Width));
                // The Imagem value goes in as the first argument (pk) and Inv as the second (id).
                if (GuardarImagem(Imagem, Inv, dest))
                {
                    opera.Add(fi.Name + " - Processado");
                } else
                {
                    opera.Add("Erro ao processar imagem");
                }

            }

            return Utils.EnviarMensagemSucesso(String.Join(Environment.NewLine, opera), HttpStatusCode.Created);

        }

        
        /// <summary>
        /// Any exception from storing is swallowed and reported as false, so one failed file does
        /// not stop the remaining files from being processed.
        /// </summary>
        public bool GuardarImagem(int pk, int id, byte[] b)
        {
            try
            {
                new InventarioService().GuardaImagemInventario(pk, id, b, Context.CurrentUser.UserName);
                return true;
            } catch
            {
                return false;
            }
            


        }

    }
}
