/*
 * Exposes HTTP routes for cost-centre (analytic) accounts, for single inventory items, for
 * building locations and for the whole school year, and forwards each request to
 * ContabilidadeService or PlanoAnaliticoService. Read routes combine the year's reference data
 * from GetDadosCentroCustos with the accounts already assigned, or with the accounts the
 * accounting endpoint no longer accepts. Both save routes hold the same static lock while they
 * check the account count, each code against the accounting endpoint, patrimonial classes for
 * years up to 2016 and a 100% percentage total, in that order, before writing. On validation
 * failures with many items, the offending values are written to a text file under the app folder,
 * and an HTML link to that file is returned in the error message.
 */
using Microsoft.CSharp.RuntimeBinder;
using Nancy;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nancy.ModelBinding;
using Dradetix.Models;
using Dradetix.Helpers;
using Dradetix.Services;
using Nancy.Elmah;
using ContabilidadeDAL.DALDTOs;
using InvDAL.DAL;
using Dradetix.Services.SNC;
using ContabilidadeDAL.DAL;

namespace Dradetix.Controllers
{
    public class CentroCustos : SecureNancyModule
    {
        /// <summary>
        /// Because this field is static, every instance of this module locks the same object. Both
        /// save methods therefore run one at a time within the process, even against each other.
        /// </summary>
        static private object sem = new object();  // used for locking --- better than task static in the method, better than the stack... since not prone for apps pool recycles
        /// <summary>
        /// Registers the routes. In the first three routes the URL gives anoletivo before
        /// anoeconomico, while the methods take the economic year first, so the values are passed
        /// by name into the right parameters.
        /// </summary>
        public CentroCustos()
        {
            Get["api/centrocustos/{id}/{anoletivo}/{anoeconomico}"] = x =>
            {
                int IdInv = x.id;
                int AnoLetivo = x.anoletivo;
                int AnoEconomico = x.anoeconomico;

                // Returns the year's account reference data, with ListaSelecionados set to the
                // accounts already assigned to inventory item IdInv.
                var resultados = GetContas(IdInv, AnoEconomico, AnoLetivo);

                return this.Response.AsJson(resultados);
            };
            Get["api/centrocustos/local/{anoletivo}/{anoeconomico}"] = x =>
            {                
                int AnoLetivo = x.anoletivo;
                int AnoEconomico = x.anoeconomico;

                // Building, floor and room are not in the route; DevContasAnalitica reads them
                // from the query string.
                var resultados = DevContasAnalitica(AnoEconomico,   AnoLetivo);

                return this.Response.AsJson(resultados);
            };
            Get["api/centrocustos/geral/{anoletivo}/{anoeconomico}"] = x =>
            {
                int AnoLetivo = x.anoletivo;
                int AnoEconomico = x.anoeconomico;

                var resultados = DevContasAnaliticaInvalidas(AnoEconomico, AnoLetivo);

                return this.Response.AsJson(resultados);
            };

            Post["api/centrocustos"] = x =>
            {
                // The bound body carries the account list plus Ano, AnoLetivo and the building,
                // floor and room ids that GravaContasAnalitica saves against.
                CAnaliticaLocal dados = this.Bind();

                return GravaContasAnalitica(dados);
            };

            Post["api/centrocustos/inv"] = x =>
            {
                CAnaliticaInventario dados = this.Bind();

                return GravaContasAnaliticaInventario(dados);
            };

            Get["api/centrocustos/verificaEndpoint"] = x =>
            {
                return VerificaEndPointContab();
            };
            Post["api/centrocustos/corrigeContas/geral"] = x =>
            {
                // Only users whose TipoUtilizador is "Inovar" get past the first check in
                // CorrigeContasAnaliticaGeral.
                Services.ContabilidadeService.ContasSubstituir dados = this.Bind();

                return CorrigeContasAnaliticaGeral(dados);
            };
            Post["api/centrocustos/gravarConta"] = x =>
            {
                // GravaConta checks all its input itself; binding alone does not reject empty or
                // non-numeric values.
                Models.ContaCustos dados = this.Bind();
                return GravaConta(dados);
            };
        }

        /// <summary>
        /// Reports whether an accounting endpoint is configured. A null, empty or whitespace-only
        /// value gives the error message, and anything else gives a success message with empty
        /// text. The endpoint is not contacted here.
        /// </summary>
        public Response VerificaEndPointContab()
        {
            ContabilidadeService Bll = new ContabilidadeService();
            if (string.IsNullOrWhiteSpace(Bll.GetEndPointContabilidade()))
            {
                return Utils.EnviarMensagemErro(@"O EndPoint da contabilidade não está correctamente configurado. Verifique a definição em menu Diversos->Configurações");
            }
            return Utils.EnviarMensagemSucesso(@"");
        }

        /// <summary>
        /// The second call only fills ListaSelecionados; the rest of the returned object comes from
        /// GetDadosCentroCustos.
        /// </summary>
        public CDadosCentroCustos GetContas(int IdInv, int AnoEconomico, int AnoLetivo)
        {
            ContabilidadeService Bll = new ContabilidadeService();

            var dados = Bll.GetDadosCentroCustos(AnoEconomico, AnoLetivo);
            var aSel = Bll.DevContasCentroCustos(IdInv, AnoLetivo);
            dados.ListaSelecionados = aSel;
            return dados;
        }

        /// <summary>
        /// Saves the cost-centre split for a location (building, floor, room). Each failed check
        /// returns an error message without saving, and any exception is rethrown as a
        /// DradetixAppException with BadRequest status.
        /// </summary>
        public Response GravaContasAnalitica(CAnaliticaLocal Dados)
        {
            ///lock é mais alto do que os metodos estáticos começava a dar erros quando utilizava 6 utilizadores ( localmente 2 guias com sessões diferentes) 
            lock (sem) ///Isto basicamente faz com que só possa existir uma requisição ao mesmo tempo 
            {
                try
                {
                    List<CDadosAnalitica> lstContas = Dados.Lst;
                    // The 10-account limit is checked before the accounting endpoint is called, so
                    // a list that is too long is rejected without any remote lookup.
                    if (lstContas.Count > 10)
                    {
                        return Utils.EnviarMensagemErro(@"O máximo de contas permitido é de 10");
                    }

                    ContabilidadeService Bll = new ContabilidadeService();
                    Dictionary<string, DTODadosAnalitica> DcContasValidas = Bll.GetContasAnaliticaContabilidade(Dados.Ano, Dados.AnoLetivo);
                    // A null dictionary means the valid accounts could not be fetched. Every save
                    // is refused then, rather than treating all accounts as invalid.
                    if (DcContasValidas == null)
                    {
                        return Utils.EnviarMensagemErro(@"Não é possivel gravar pois o programa não consegui validar contas. Verifique o EndPoint da contabilidade em menu Diversos->Configurações");
                    }
                    // Collects the CodNivel5 of every submitted line that is missing from the
                    // valid set. A code repeated in the list appears once per repeat.
                    List<string> LstContasInvalidas = lstContas.FindAll(x => !DcContasValidas.ContainsKey(x.CodNivel5)).Select(y => y.CodNivel5).ToList();
                    if (LstContasInvalidas.Count > 0)
                    {
                        EscreveFicheiro("ListaContasInvalidas.txt", LstContasInvalidas);
                        return Utils.EnviarMensagemErro(@"<a href='ListaContasInvalidas.txt' target='_blank'>Não é possivel gravar, pois existem contas inválidas. Clique aqui para abrir Ficheiro com Erros</a>");
                    }
                    //Validar bens com contas patrimoniais erradas
                    if (Dados.AnoLetivo <= 2016)
                    {
                        // The second argument 0 selects the location check, where the inventory
                        // variant passes IdInventario. Any result blocks the save and is written
                        // out one value per line.
                        Dictionary<int, string> BensInvalidos = Bll.GetBensComClassPatrimonialInvalidas(DateTime.Today, 0); //0 significa local
                        if (BensInvalidos.Count > 0)
                        {
                            string ValoresString = string.Join("\r\n", BensInvalidos.Values);
                            System.IO.File.WriteAllText(Response.RootPath + @"/app/" + "PatrimonialInv.txt", ValoresString);
                            return Utils.EnviarMensagemErro(@"<a href='" + "PatrimonialInv.txt" + "' target='_blank'>Existem bens com cl. patrimoniais inválidas. Clique aqui para abrir Ficheiro com Erros</a>");
                        }
                    }

                    // Rounding to 3 decimals absorbs double error. For example, 33.333 + 33.333 +
                    // 33.334 may sum to 99.99999999999999, which rounds to 100 and passes, while
                    // 33.33 × 3 = 99.99 fails.
                    double SomaPercentFinal = Math.Round(lstContas.Sum(x => x.Percent), 3); //3 casas decimais e atenção que é double por isso é preciso arredondar
                    // An empty list has sum 0 but skips this check, so it reaches the save call.
                    if (SomaPercentFinal != 100 && lstContas.Count > 0)
                    {
                        return Utils.EnviarMensagemErro(@"A soma da percentagem deve ser igual a 100");
                    }
                    ContabilidadeService ServContabilidade = new ContabilidadeService();
                    string StrErro = "";
                    // The service reports failure through its bool result and puts the message in
                    // StrErro by ref. That text is returned to the client unchanged.
                    if (!ServContabilidade.GravaCentrosCustosBensLocal(lstContas, Dados.AnoLetivo, Dados.IdEdificio, Dados.IdPiso, Dados.IdSala, Context.CurrentUser.UserName, ref StrErro))
                    {
                        return Utils.EnviarMensagemErro(StrErro);
                    }
                    return Utils.EnviarMensagemSucesso(@"Processado com Sucesso");
                }
                catch (Exception ex)
                {
                    throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", ex);
                }
            }
        }

        /// <summary>
        /// Same checks, in the same order, as GravaContasAnalitica, but the split is stored for one
        /// inventory item. The patrimonial check is limited to that item's IdInventario.
        /// </summary>
        public Response GravaContasAnaliticaInventario(CAnaliticaInventario Dados)
        {
            ///lock é mais alto do que os metodos estáticos começava a dar erros quando utilizava 6 utilizadores ( localmente 2 guias com sessões diferentes) 
            lock (sem) ///Isto basicamente faz com que só possa existir uma requisição ao mesmo tempo 
            {
                try
                {
                    List<CDadosAnalitica> lstContas = Dados.Lst;
                    if (lstContas.Count > 10)
                    {
                        return Utils.EnviarMensagemErro(@"O máximo de contas permitido é de 10");
                    }

                    ContabilidadeService Bll = new ContabilidadeService();
                    Dictionary<string, DTODadosAnalitica> DcContasValidas = Bll.GetContasAnaliticaContabilidade(Dados.Ano, Dados.AnoLetivo);
                    if (DcContasValidas == null)
                    {
                        return Utils.EnviarMensagemErro(@"Não é possivel gravar pois o programa não conseguiu validar contas. Verifique o EndPoint da contabilidade em menu Diversos->Configurações");
                    }
                    List<string> LstContasInvalidas = lstContas.FindAll(x => !DcContasValidas.ContainsKey(x.CodNivel5)).Select(y => y.CodNivel5).ToList();
                    if (LstContasInvalidas.Count > 0)
                    {
                        EscreveFicheiro("ListaContasInvalidas.txt", LstContasInvalidas);
                        return Utils.EnviarMensagemErro(@"<a href='ListaContasInvalidas.txt' target='_blank'>Não é possivel gravar, pois existem contas inválidas. Clique aqui para abrir Ficheiro com Erros</a>");
                    }
                    //Validar bens com contas patrimoniais erradas
                    if (Dados.AnoLetivo <= 2016)
                    {
                        // Unlike the location path, only goods of this inventory item are checked
                        // for invalid patrimonial classes.
                        Dictionary<int, string> BensInvalidos = Bll.GetBensComClassPatrimonialInvalidas(DateTime.Today, Dados.IdInventario);
                        if (BensInvalidos.Count > 0)
                        {
                            string ValoresString = string.Join("\r\n", BensInvalidos.Values);
                            System.IO.File.WriteAllText(Response.RootPath + @"/app/" + "PatrimonialInv.txt", ValoresString);
                            return Utils.EnviarMensagemErro(@"<a href='" + "PatrimonialInv.txt" + "' target='_blank'>Existem bens com cl. patrimoniais inválidas. Clique aqui para abrir Ficheiro com Erros</a>");
                        }
                    }

                    double SomaPercentFinal = Math.Round(lstContas.Sum(x => x.Percent), 3); //3 casas decimais e atenção que é double por isso é preciso arredondar
                    if (SomaPercentFinal != 100 && lstContas.Count > 0)
                    {
                        return Utils.EnviarMensagemErro(@"A soma da percentagem deve ser igual a 100");
                    }
                    ContabilidadeService ServContabilidade = new ContabilidadeService();
                    // GravaListaCentroCustos returns nothing that is checked here, so success is
                    // reported whenever it does not throw.
                    ServContabilidade.GravaListaCentroCustos(Dados.IdInventario, Dados.Lst, Dados.AnoLetivo, Context.CurrentUser.UserName);
                    return Utils.EnviarMensagemSucesso(@"Processado com Sucesso");
                }
                catch (Exception ex)
                {
                    throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", ex);
                }
            }
        }

        /// <summary>
        /// Missing or non-numeric edificio, piso or sala query values stay 0 and are passed on as
        /// 0. For example, ?edificio=3&amp;sala=x gives (3, 0, 0).
        /// </summary>
        public CDadosCentroCustos DevContasAnalitica(int AnoEconomico, int AnoLetivo)
        {
            string StrIdEdificio = Request.Query.edificio;
            string StrIdPiso = Request.Query.piso;
            string StrIdSala = Request.Query.sala;
            int IdEdificio = 0;
            int IdPiso = 0;
            int IdSala = 0;
            if (Utils.IsNumber(StrIdEdificio))
            {
                IdEdificio = Convert.ToInt32(StrIdEdificio);
            }
            if (Utils.IsNumber(StrIdPiso))
            {
                IdPiso = Convert.ToInt32(StrIdPiso);
            }
            if (Utils.IsNumber(StrIdSala))
            {
                IdSala = Convert.ToInt32(StrIdSala);
            }
            ContabilidadeService Bll = new ContabilidadeService();
            // Reference data comes from the route's economic and school years; the selected
            // accounts are filtered by location and school year only.
            var dados = Bll.GetDadosCentroCustos(AnoEconomico, AnoLetivo);

            var aSel = Bll.DevContasDistintasCentroCustosLocal(IdEdificio, IdPiso, IdSala, AnoLetivo);
            dados.ListaSelecionados = aSel;
            return dados;
        }

        /// <summary>
        /// Lists the account codes in use in a school year that the accounting endpoint does not
        /// accept. It returns an empty CDadosCentroCustos when the valid set cannot be fetched.
        /// </summary>
        public CDadosCentroCustos DevContasAnaliticaInvalidas(int AnoEconomico, int AnoLetivo)
        {
            ContabilidadeService Bll = new ContabilidadeService();

            ContabilidadeService Service = new ContabilidadeService();
            CDadosCentroCustos dados = new CDadosCentroCustos();

            Dictionary<string, DTODadosAnalitica> DcContasValidas = Service.GetContasAnaliticaContabilidade(AnoEconomico, AnoLetivo);
            if (DcContasValidas == null)
            {
                return new CDadosCentroCustos();
            }
            var aSel = Bll.DevContasDistintasCentroCustos(AnoLetivo);
            // Amortisation postings are gathered for the school year and for the following one,
            // each tied to the same school year. This catches codes used only in entries of either
            // calendar year.
            List<CDadosAnalitica> LstLancAmortBensAnoLetivo = Bll.DevContasDistintasLancamentosAmortizacoes(AnoLetivo, AnoLetivo);
            List<CDadosAnalitica> LstLancAmortBensAnoLetivoSeguinte = Bll.DevContasDistintasLancamentosAmortizacoes(AnoLetivo + 1, AnoLetivo);
            aSel.AddRange(LstLancAmortBensAnoLetivo);
            aSel.AddRange(LstLancAmortBensAnoLetivoSeguinte);
            //junçao de todas contas de amortizacoes e tambem dos bens
            aSel = aSel.GroupBy(x => x.CodNivel5).Select(x => x.First()).ToList();
            // Only codes absent from the accounting endpoint's set remain. For example, codes {A,
            // B, C} with valid {A, C} leave just B.
            aSel = aSel.FindAll(x => !DcContasValidas.ContainsKey(x.CodNivel5));
            dados.ListaSelecionados = aSel;
            return dados;
        }

        /// <summary>
        /// Replaces an invalid analytic account with a valid one across a school year. It checks
        /// the caller's type, the input and that the new account exists before any update.
        /// </summary>
        public Response CorrigeContasAnaliticaGeral(ContabilidadeService.ContasSubstituir InfoContaInvalida)
        {
            try
            {

                // The cast assumes the current user is a UserIdentity; the type check below
                // depends on its TipoUtilizador.
                UserIdentity ut = (UserIdentity)Context.CurrentUser;
                if (ut.TipoUtilizador != "Inovar")
                {
                    return Utils.EnviarMensagemErro(@"Não tem permissões para efetuar esta operação");
                }
                ContabilidadeService Bll = new ContabilidadeService();

                if (InfoContaInvalida == null)
                {
                    return Utils.EnviarMensagemErro(@"Não existem dados para substituir");
                }

                int AnoLetivo = InfoContaInvalida.AnoLetivo;

                if (string.IsNullOrWhiteSpace(InfoContaInvalida.ContaSubstituir))
                {
                    return Utils.EnviarMensagemErro(@"A conta a substituir não pode ser vazia");
                }
                if (string.IsNullOrWhiteSpace(InfoContaInvalida.Dados.CodNivel5))
                {
                    return Utils.EnviarMensagemErro(@"A conta para substituir não pode ser vazia");
                }
                ContabilidadeService Service = new ContabilidadeService();

                // The economic year is taken as AnoLetivo + 1. The replacement code must appear in
                // that year's LstAnalitica, so for 2023 the code is looked up in the 2024 data.
                CDadosCentroCustos dados = Service.GetDadosCentroCustos(AnoLetivo + 1, AnoLetivo);
                CDadosAnalitica NovaConta = dados.LstAnalitica.FirstOrDefault(x => x.CodNivel5 == InfoContaInvalida.Dados.CodNivel5);
                if (NovaConta == null)
                {
                    return Utils.EnviarMensagemErro(@"A conta não é válida");
                }

                //Antes de fazer o update ir buscar as contas que existirem do mesmo df AnoLetivo nos anos relativos porque iram ser repetidas
                List<int> LstRepetidos = new List<int>();
                // Fills LstRepetidos by ref with items that would end up with duplicate cost
                // centres after the swap. The returned strings describe them for the error file.
                List<string> LstCentrosCustosRepetidos = Bll.ValidaRepeticoesCentroDeCustos(AnoLetivo, InfoContaInvalida, ref LstRepetidos);
                string StrErro = "";
                if (LstCentrosCustosRepetidos.Count > 0)
                {
                    EscreveFicheiro("CCRepetidos.txt", LstCentrosCustosRepetidos);
                    StrErro = @"<a href='CCRepetidos.txt' target='_blank'>Algumas bens não tiveram alteração de contas pois ficariam com centros de custos repetidos em " + AnoLetivo + "/" + (AnoLetivo + 1) + ". Clique aqui para abrir Ficheiro com Erros</a>";
                }
                // The correction runs even when repetitions were found. The repeated items are
                // passed in, and the message below reports those items as left unchanged.
                Bll.CorrigeContasAnalitica(InfoContaInvalida, NovaConta, AnoLetivo, dados.LstAnalitica, LstRepetidos, true, ut.UserName);

                // An error response here does not mean nothing was saved: the correction above has
                // already run for the other items.
                if (StrErro != "")
                {
                    return Utils.EnviarMensagemErro(StrErro);
                }
                return Utils.EnviarMensagemSucesso(@"Processado com Sucesso");
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao Processar Registo", ex);
            }
        }

        /// <summary>
        /// Writes one value per line, CRLF-separated, to RootPath/app/Filename and overwrites any
        /// existing file. That folder is where the relative links in the error messages point.
        /// </summary>
        private void EscreveFicheiro(string Filename, List<string> values)
        {
            //Verificar se foi enviado algum path como qq parte do filename e dar erro
            if (Filename == null || Filename.Contains("../") || Filename.Contains(@"..\"))
            {
                throw new ArgumentException("Invalid file path");
            }

            string ValoresString = string.Join("\r\n", values);
            System.IO.File.WriteAllText(Response.RootPath + @"/app/" + Filename, ValoresString);
        }

        /// <summary>
        /// Creates or edits one cost account in the analytic plan for a school year. It is refused
        /// when ApplicationHelper.UsaProgramaContabilidade() returns true. Input checks run outside
        /// the try, so they return messages instead of raising exceptions.
        /// </summary>
        public Response GravaConta(ContaCustos dadosConta)
        {
            UserIdentity ut = (UserIdentity)Context.CurrentUser;
            if (ApplicationHelper.UsaProgramaContabilidade())
            {
                return Utils.EnviarMensagemErro(@"Não tem permisões para executar esta operação");
            }
            // Camada is the plan level, and only 1 to 5 are accepted because each maps to one of
            // the five level description fields below.
            if (dadosConta.Camada < 1 || dadosConta.Camada > 5)
            {
                return Utils.EnviarMensagemErro(@"O nivel selecionado não é válido");
            }
            if (String.IsNullOrEmpty(dadosConta.Conta))
            {
                return Utils.EnviarMensagemErro(@"A conta não pode ser vazia");
            }
            if (!Utils.IsNumber(dadosConta.Conta))
            {
                return Utils.EnviarMensagemErro(@"A conta não é válida");
            }
            if (String.IsNullOrEmpty(dadosConta.Descricao))
            {
                return Utils.EnviarMensagemErro(@"A descrição não pode ser vazia");
            }


            try
            {
                PlanoAnaliticoService Bll = new PlanoAnaliticoService();
                ContabilidadeSNC ServContabilidade = new ContabilidadeSNC();
                //Achar o pk da linha pela descricao e anoletivo e a conta(agora pode ser editados)
                int pkConta = ServContabilidade.GetPkContaCustos(dadosConta.AnoLetivo, dadosConta.Conta);
                // A lookup hit with a different key means another row already uses this code in
                // the year. For example, editing Pk_Conta 7 whose code maps to 7 passes, while a
                // new account (Pk_Conta 0) whose code maps to 12 is refused.
                if (pkConta > 0 && pkConta != dadosConta.Pk_Conta)
                {
                    return Utils.EnviarMensagemErro(@"A conta já existe no ano ano letivo");
                }
                // Every account saved here is typed as a cost, with teaching type Nenhum, empty
                // relation lists and zero numeric values.
                DTOPlanoAnalitico.TipoConta Tipo = new DTOPlanoAnalitico.TipoConta(ContabilidadeAnaliticaService.TipoCusto.Custos, ContabilidadeAnaliticaService.TipoEnsino.Nenhum, new List<DTORelacaoTurmasDisciplinas>(), 0, 0, 0, new List<DTOAseContaSetor.DadosEscolaAlunos>());
                string StrNivel1 = "";
                string StrNivel2 = "";
                string StrNivel3 = "";
                string StrNivel4 = "";
                string StrNivel5 = "";
                // The description is stored only in the level field matching Camada, and the other
                // four stay empty. For example, Camada 3 fills StrNivel3 only.
                if (dadosConta.Camada == 1)
                {
                    StrNivel1 = dadosConta.Descricao;
                }
                else if (dadosConta.Camada == 2)
                {
                    StrNivel2 = dadosConta.Descricao;
                }
                else if (dadosConta.Camada == 3)
                {
                    StrNivel3 = dadosConta.Descricao;
                }
                else if (dadosConta.Camada == 4)
                {
                    StrNivel4 = dadosConta.Descricao;
                }
                else if (dadosConta.Camada == 5)
                {
                    StrNivel5 = dadosConta.Descricao;
                }
                DTOPlanoAnalitico dadosPlano = new DTOPlanoAnalitico(dadosConta.Pk_Conta, dadosConta.Conta, StrNivel1, StrNivel2, StrNivel3, StrNivel4, StrNivel5, Tipo, dadosConta.Ativa, dadosConta.Camada, true, false, dadosConta.ContaRefletida);
                // dadosPlano is passed by ref, so the service may update it. The updated object is
                // not read back here.
                Bll.GravaContaPlanoAnalitico(1, dadosConta.AnoLetivo, ref dadosPlano, ut.UserName);
                return Utils.EnviarMensagemSucesso(@"Processado com Sucesso");
            }
            catch (Exception ex)
            {
                throw new DradetixAppException(HttpStatusCode.BadRequest, "Erro ao gravar Registo", ex);
            }

        }

    }
}
