/*
 * Reports the running assembly's version with fixed company and title strings on GET api/testes,
 * and it derives from NancyModule rather than SecureNancyModule.
 */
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

            // The version is read from the executing assembly's name, so it reflects whichever
            // assembly contains this module.
            Assembly assembly = Assembly.GetExecutingAssembly();

            return new CVersao()
            {

                Versao = assembly.GetName().Version.ToString(),
                Company = "Softexemplo",
                Titulo = "Softexemplo Inventário"

            };

            
        }

    }
}
