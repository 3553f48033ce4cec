/*
 * Serves the SNC chart of accounts (a list of PlanoSNC) for one fiscal year and saves new accounts
 * into it. The three GET routes differ only in how they pick the year: today's date, an inventory
 * record's date, or a year in the URL. Each route loads the chart through
 * ContabilidadeSNC.CarregaPlanoSNC. When ApplicationHelper.UsaProgramaContabilidade() is true,
 * each route then drops accounts whose ContaSNC starts with 438, 439, 448 or 449. The POST route
 * binds a PlanoSNC from the request and passes it to GravaConta, which validates it and creates
 * the account.
 */
using System;
using System.Collections.Generic;
using Dradetix.Helpers;
using Dradetix.Services;
using Dradetix.Services.SNC;
using ContabilidadeDAL.DALDTOs;
using InvDAL.DAL;
using Nancy;
using Nancy.ModelBinding;
using PlanoSNC = Dradetix.Services.SNC.ContabilidadeSNC.PlanoSNC;

namespace Dradetix.Controllers
{
    public class SNCController : SecureNancyModule
    {
        private static object sem = new object();

        public SNCController()
        {
            // Passing 0 to GetPlanosSNC makes it use the current year, and a closed fiscal year
            // surfaces as an exception whose message the catch returns as an error response.
            Get["api/SNC/contabilidade/plano"] = x =>
            {
                try
                {
                    UserIdentity userIdentity = (UserIdentity)this.Context.CurrentUser;
                    var ret = GetPlanosSNC(0);
                    if (ApplicationHelper.UsaProgramaContabilidade())
                    {
                        // The list is filtered in place after loading, so a ContaSNC of 43812 is
                        // removed while 4371 is kept.
                        ret.RemoveAll(y => y.ContaSNC.StartsWith("438") || y.ContaSNC.StartsWith("439") || y.ContaSNC.StartsWith("448") || y.ContaSNC.StartsWith("449"));
                    }
                    return Response.AsJson(ret);
                }
                catch(Exception ex)
                {
                    return Utils.EnviarMensagemErro(ex.Message);
                }
            };

            Get["api/SNC/contabilidade/plano/{idInv}"] = x =>
            {
                try
                {
                    UserIdentity userIdentity = (UserIdentity)this.Context.CurrentUser;
                    // The route segment arrives as a Nancy dynamic value and is converted to int
                    // here, and a non-numeric segment fails the conversion and goes to the catch
                    // below.
                    int idInv = x.idInv;
                    var ret = GetPlanosSNC(idInv);

                    if (ApplicationHelper.UsaProgramaContabilidade())
                    {
                        ret.RemoveAll(y => y.ContaSNC.StartsWith("438") || y.ContaSNC.StartsWith("439") || y.ContaSNC.StartsWith("448") || y.ContaSNC.StartsWith("449"));
                    }

                    return Response.AsJson(ret);

                }
                catch (Exception ex)
                {
                    return Utils.EnviarMensagemErro(ex.Message);
                }
            };

            Get["api/SNC/contabilidade/plano/ano/{ano}"] = x =>
            {
                UserIdentity userIdentity = (UserIdentity)this.Context.CurrentUser;
                int ano = x.ano;
                ContabilidadeService ctc = new ContabilidadeService();
                // Here the open-year check runs only when the accounting program flag is set, and
                // it returns an error response directly, because GetPlanosSNC_Ano performs no
                // check of its own.
                if (ApplicationHelper.UsaProgramaContabilidade() && !ctc.AnoEconomicoAberto(ano))
                {
                    //aqui mesmo temos que indicar que dá erro pois o pano económico não está aberto
                    return Services.Utils.EnviarMensagemErro("O ano económico " + ano + " ainda não está aberto na contabilidade, logo não existem contas neste momento para apresentar");
                }
                var ret = GetPlanosSNC_Ano(ano);

                if (ApplicationHelper.UsaProgramaContabilidade())
                {
                    ret.RemoveAll(y => y.ContaSNC.StartsWith("438") || y.ContaSNC.StartsWith("439") || y.ContaSNC.StartsWith("448") || y.ContaSNC.StartsWith("449"));
                }

                return Response.AsJson(ret);
            };

            Post["api/SNC/contabilidade/plano/gravarConta"] = x =>
            {
                // Nancy's model binding fills the PlanoSNC from the request's form or body fields
                // by property name.
                PlanoSNC dadosConta = this.Bind<PlanoSNC>();
                return GravaConta(dadosConta);
            };
        }

        /// <summary>
        /// Resolves the year and then requires it to be open. For example, IdInv 0 gives the
        /// current year, an inventory dated 2016 gives 2016, which falls below 2018 and is replaced
        /// by the current year, and an id with no record (IsNew) keeps the current year. A year
        /// that is not open throws, which the route handlers turn into error messages.
        /// </summary>
        public List<PlanoSNC> GetPlanosSNC(int IdInv)
        {
            int Ano = DateTime.Today.Year;
            if (IdInv != 0)
            {
                I_Inventario inv = new I_Inventario(IdInv);
                if (!inv.IsNew)
                {
                    Ano = inv.Data.Year;
                }
            }
            if (Ano < 2018)
            {
                Ano = DateTime.Today.Year;
            }
            ContabilidadeService ctc = new ContabilidadeService();
            if (!ctc.AnoEconomicoAberto(Ano))
            {
                //aqui mesmo temos que indicar que dá erro pois o pano económico não está aberto
                throw new Exception("O ano económico " + Ano + " ainda não está aberto na contabilidade, logo não existem contas neste momento para apresentar");
            }
            ContabilidadeSNC ctcSNC = new ContabilidadeSNC(); // já estamos a trabalhar com SNC
            return ctcSNC.CarregaPlanoSNC(Ano);
        }

        /// <summary>
        /// Loads the chart for exactly the given year with no open-year check, so callers that need
        /// one must do it first, as the year route does.
        /// </summary>
        public List<PlanoSNC> GetPlanosSNC_Ano(int Ano)
        {
            ContabilidadeSNC ctcSNC = new ContabilidadeSNC(); // já estamos a trabalhar com SNC
            return ctcSNC.CarregaPlanoSNC(Ano);
        }
        
        /// <summary>
        /// Checks run in order and the first failure is returned as an error response. The order
        /// is: the accounting program flag, an empty account, a non-numeric account, and then an
        /// empty description. Only after these does the database check for a duplicate account in
        /// the same AnoEconomico run, with Pk_Conta also passed to it.
        /// </summary>
        public Response GravaConta(PlanoSNC dadosConta)
        {
            UserIdentity userIdentity = (UserIdentity)this.Context.CurrentUser;
            if (ApplicationHelper.UsaProgramaContabilidade())
            {
                return Utils.EnviarMensagemErro("Não tem permisões para executar esta operação");
            }
            if (string.IsNullOrEmpty(dadosConta.ContaSNC))
            {
                return Utils.EnviarMensagemErro("A conta não pode ser vazia");
            }
            if (!Utils.IsNumber(dadosConta.ContaSNC))
            {
                return Utils.EnviarMensagemErro("A conta não é válida");
            }
            if (string.IsNullOrEmpty(dadosConta.Descricao))
            {
                return Utils.EnviarMensagemErro("A descrição não pode ser vazia");
            }
            try
            {
                ContabilidadeSNC ctcSNC = new ContabilidadeSNC(); // já estamos a trabalhar com SNC
                if (ctcSNC.ExisteContaPlano(dadosConta.AnoEconomico, dadosConta.ContaSNC, dadosConta.Pk_Conta))
                {
                    return Utils.EnviarMensagemErro("A conta já existe no ano económico");
                }
                // DTOContas takes positional arguments, so only the key, account, description,
                // active flag and VidaUtilControlo (cast to double) come from the request. Every
                // other argument is fixed to an empty string or false.
                DTOContas cta = new DTOContas(dadosConta.Pk_Conta, dadosConta.ContaSNC, dadosConta.Descricao, dadosConta.Ativa, false, "", "", "", "", (double)dadosConta.VidaUtilControlo, "", "", "", false, "", false);
                ctcSNC.CriaContaNoPlano(dadosConta.AnoEconomico, cta, userIdentity.UserName);
                return Utils.EnviarMensagemSucesso("Processado com Sucesso");
            }
            catch (Exception ex)
            {
                // Any failure during the duplicate check or creation becomes a
                // DradetixAppException carrying BadRequest, with the original exception kept as
                // the inner exception.
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao gravar Registo", ex);
            }
        }

    }
}
