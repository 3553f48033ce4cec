using System;
using System.Reflection;
using Dradetix.Models;
using Nancy;

namespace Dradetix.Controllers
{
    public class Testes : NancyModule
    {
        public Testes()
        {
            
            Get["api/testes"] = x =>
            {
                return Response.AsJson(GetVersao());

            };
        }


        public CVersao GetVersao()
        { 

            Assembly caller = Assembly.GetExecutingAssembly();

            return new CVersao()
            {

                Versao = caller.GetName().Version.ToString(),
                Company = "Softexemplo",
                Titulo = "Softexemplo Inventário"

            };

            
        }

    }
}
