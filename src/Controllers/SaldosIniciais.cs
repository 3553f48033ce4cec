/*
 * Returns initial amortisation balances for a year through GET api/saldosiniciais/{ano},
 * converting the route segment to int and serialising the list as JSON.
 */
using System.Collections.Generic;
using Nancy;
using Nancy.Extensions;
using Nancy.Security;
using RestSharp;
using Newtonsoft.Json;
using Nancy.ModelBinding;
using Dradetix.Services.SNC;
using Dradetix.Services;
using Dradetix.Models;
using Dradetix.Helpers;

namespace Dradetix.Controllers
{
    public class SaldosIniciais : SecureNancyModule
    {
        public SaldosIniciais()
        {
            Get["api/saldosiniciais/{ano}"] = x =>
            {
                int Ano = x.ano;
                return Response.AsJson(GetSaldosIniciais(Ano));
            };
        }

        public List<CSaldosIniciais> GetSaldosIniciais(int Ano)
        {
            // For 2017 and later the result is an empty list. For earlier years, for example 2016,
            // the service's values are returned, and the year itself is not passed to the service.
            if (Ano >= 2017)
            { 
                return new List<CSaldosIniciais>();
            }
            else
            {
                ContabilidadeService ctc = new ContabilidadeService();
                return ctc.DevValoresAmortizacoesSaldosIniciais();
            }
           
        }      
    }
}
