/*
 * Returns one image by numeric id as JSON, wrapping the ImagensService object in a CImagem.
 */
using System.Web;
using Dradetix.Models;
using Dradetix.Services;
using Nancy;
using Nancy.ModelBinding;

namespace Dradetix.Controllers
{
    public class ImagensController : SecureNancyModule
    {
        public ImagensController() : base()
        {
            Get["api/imagens/{id}"] = x =>
            {
                // Casts the dynamic route value to int before the lookup.
                return Response.AsJson(GetImg((int)x.id), HttpStatusCode.OK);
            };
        }


        public CImagem GetImg(int id)
        {
            InvDAL.DAL.ImagensService serv = new  InvDAL.DAL.ImagensService();

            return new CImagem(serv.GetObjImagem(id));
        }

    }



}
