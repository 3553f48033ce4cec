/*
 * Serves economic classifications. The GET returns the loaded classification list, filtered when
 * the application uses the accounting program. The POST saves a classification, but only when that
 * program is not in use. Saving validates the three code parts and the description, then joins the
 * parts into a dotted code. It looks up any existing key for that code and writes the record twice
 * through ClassificacaoEconomicaService: once by its fields and once as a one-item DTO list for
 * the current year.
 */
using Dradetix.Helpers;
using Dradetix.Services;
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALDTOs;
using InvDAL;
using InvDAL.DAL;
using Nancy;
using Nancy.ModelBinding;
using System;
using System.Collections.Generic;

namespace Dradetix.Controllers
{
    public class ClEconomica : SecureNancyModule
    {
        public ClEconomica()
        {
            Get["api/cleconomica"] = x =>
            {
                return Response.AsJson(GetCl(), HttpStatusCode.OK);
            };

            Post["api/cleconomica/gravar"] = x =>
            {
                Classificacao dados = this.Bind();
                return GravaClassificacao(dados);
            };

        }

        /// <summary>
        /// With accounting in use, only entries with Val1 "07", or with Val1 "02" and Val2 "01",
        /// are kept; otherwise every loaded entry is returned in load order. The two tests need
        /// different Val1 values, so no entry is added twice.
        /// </summary>
        public List<Classificacao> GetCl()
        {
            ClassificacoesService dalClassificacoes = new ClassificacoesService();
            List<Classificacao> listaE = dalClassificacoes.LoadClassificacoes();
            List<Classificacao> listaR = new List<Classificacao>();
            bool usaContabilidade = ApplicationHelper.UsaProgramaContabilidade();

            for (int i = 0; i < listaE.Count; i++)
            {
                if (usaContabilidade == true)
                {
                    if (listaE[i].Val1 == "07")
                    {
                        listaR.Add(listaE[i]);
                    }
                    if (listaE[i].Val1 == "02" && listaE[i].Val2 == "01")
                    {
                        listaR.Add(listaE[i]);
                    }
                }
                else
                {
                    listaR.Add(listaE[i]);
                }
            }

            return listaR;
        }

        /// <summary>
        /// Checks run in a fixed order: accounting mode, then the three code parts, then the
        /// description. The first failure returns an error message and nothing is saved.
        /// </summary>
        public Nancy.Response GravaClassificacao(Classificacao dados)
        {
            UserIdentity uti = Context.CurrentUser as UserIdentity;

            if (ApplicationHelper.UsaProgramaContabilidade() == true)
            {
                return Utils.EnviarMensagemErro("Não tem permisões para executar esta operação");
            }

            if (string.IsNullOrEmpty(dados.Val1) || string.IsNullOrEmpty(dados.Val2) || string.IsNullOrEmpty(dados.Val3))
            {
                return Utils.EnviarMensagemErro("A classificação não é válida");
            }

            if (string.IsNullOrEmpty(dados.Descricao))
            {
                return Utils.EnviarMensagemErro("A descrição não pode ser vazia");
            }

            try
            {
                // For example, Val1 "02", Val2 "01" and Val3 "03" give "02.01.03", which is also
                // written back to dados.Value.
                string valor = dados.Val1 + "." + dados.Val2 + "." + dados.Val3;
                dados.Value = valor;

                ClassificacaoEconomicaService dalEconomica = new ClassificacaoEconomicaService();
                // The key found for the code goes into SaveclassifEconomica, and its return value
                // replaces it, so the DTO below carries the key that was actually saved.
                int pk = dalEconomica.GetPKClassificacaoEconomica(valor);
                pk = dalEconomica.SaveclassifEconomica(pk, dados.Val1, dados.Val2, dados.Val3, "", "", dados.Descricao, uti.UserName, false);

                List<DTOClassificacaoEconomica> lista = new List<DTOClassificacaoEconomica>();
                lista.Add(new DTOClassificacaoEconomica(pk, dados.Val1, dados.Val2, dados.Val3,
                    valor, "", "", dados.Descricao, "", true, false));
                // The DTO list is saved for DateTime.Today.Year, so the record is tied to the year
                // in which the request runs.
                dalEconomica.SaveClassificacaoEconomica(lista, 1, DateTime.Today.Year, false, "", uti.UserName, uti.UserName);

                return Utils.EnviarMensagemSucesso("Processado com Sucesso");
            }
            catch (Exception exc)
            {
                // Any exception from the lookup or either save is wrapped with BadRequest and the
                // original kept as the inner exception.
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao gravar Registo", exc);
            }
        }

    }
}
