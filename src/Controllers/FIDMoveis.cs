/*
 * Serves a PDF identification sheet for movable inventory assets through one authenticated GET
 * endpoint. The route handler calls GetDoc. GetDoc checks the token from the query string and
 * turns the numeric query values into ids, using zero when a value is absent or not digits. It
 * then picks a builder: Processa makes the sheet for a single asset id, and ProcessaPorLocalidade
 * makes one sheet per asset found for an entity, building, floor, room and year. Both builders
 * fill Dados objects from inventory, acquisition, write-off, amortization, cost-centre and
 * control-date data and render them with FichaIdMoveis. A null result becomes a 400 response;
 * otherwise the PDF bytes are sent as an attachment.
 */
using Dradetix.Models;
using Dradetix.Services;
using InvDAL.DAL;
using InvDAL.Dto;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using Relatorios.Inventario;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static Dradetix.Services.Utils;
using static InovarMais.Core.Extensions.Collections.Dictionaries;
using static InovarMais.Reporting.Extensions;
using static Relatorios.Inventario.FichaIdMoveis;

namespace Dradetix.Controllers
{
    public class FIDMoveis : Nancy.NancyModule
    {
        /// <summary>
        /// Registers the module's only route, so GET api/fidmoveis always answers with whatever
        /// GetDoc returns: either a PDF or an error message.
        /// </summary>
        public FIDMoveis()
        {
            Get["api/fidmoveis"] = x =>
            {
                return GetDoc();
            };
        }

        public Response GetDoc()
        {
            // Query keys are n for the asset id, tk for the token, ano for the year, nent for the
            // entity, and edificio, sala and piso for the building, room and floor ids; any of
            // them may be missing.
            string _idInventario = Context.Request.Query.n;
            string _token = Context.Request.Query.tk;
            string _ano = Context.Request.Query.ano;
            string _idEntidade = Context.Request.Query.nent;
            string _idEdificio = Context.Request.Query.edificio;
            string _idSala = Context.Request.Query.sala;
            string _idPiso = Context.Request.Query.piso;

            // The token is checked before any id is parsed or looked up. A token that
            // VerificaAuthToken maps to null gets a 401 and no further work is done.
            if (Utils.VerificaAuthToken(_token) == null) return Utils.EnviarMensagemErro("Requer autenticação", null, HttpStatusCode.Unauthorized);
            // Each id starts at zero and is converted only when IsDigit accepts the text, so a
            // missing or non-numeric value such as piso=abc leaves that id at 0 instead of
            // reaching Convert.ToInt32.
            var _Pk_Inventario = 0;
            if (IsDigit(_idInventario))
                _Pk_Inventario = Convert.ToInt32(_idInventario);

            var _Pk_Entidade = 0;
            if (IsDigit(_idEntidade))
                _Pk_Entidade = Convert.ToInt32(_idEntidade);

            var _Pk_Edificio = 0;
            if (IsDigit(_idEdificio))
                _Pk_Edificio = Convert.ToInt32(_idEdificio);

            var _Pk_Sala = 0;
            if (IsDigit(_idSala))
                _Pk_Sala = Convert.ToInt32(_idSala);

            var _Pk_Piso = 0;
            if (IsDigit(_idPiso))
                _Pk_Piso = Convert.ToInt32(_idPiso);

            var _anoNum = 0;
            if (IsDigit(_ano))
                _anoNum = Convert.ToInt32(_ano);

            // A sheet per asset of a location needs the year: with no asset id, a missing or
            // non-numeric year (zero here) is rejected.
            if (_anoNum == 0 && _Pk_Inventario <= 0)
            {
                return Utils.EnviarMensagemErro("Erro. Ano Inválido", null, HttpStatusCode.BadRequest);
            }

            byte[] ficheiro = null;
            // A positive asset id wins, and the location ids and year are then ignored. Otherwise
            // the location ids are passed on as they are, zeros included, together with the year.
            if (_Pk_Inventario > 0)
            {
                ficheiro = Processa(_Pk_Inventario);
            }
            else
            {
                ficheiro = ProcessaPorLocalidade(_Pk_Entidade, _Pk_Edificio, _Pk_Piso, _Pk_Sala, _anoNum);
            }

            // ProcessaPorLocalidade returns null when no asset matched, so the caller gets a 400
            // instead of an empty PDF.
            if (ficheiro == null) return Utils.EnviarMensagemErro("Nao ha registos para imprimir", null, HttpStatusCode.BadRequest);

            // The byte array is written straight into the response stream. Disposing the
            // BinaryWriter at the end of the delegate also closes that stream once the bytes are
            // written.
            var response = new Response();
            String nomeficheiro = "FID_Moveis.pdf";
            response.ContentType = "application/pdf";
            response.Headers.Add("Content-Disposition", string.Format("{0};FileName=\"{1}\"", "attachment", nomeficheiro));
            response.Contents = stream =>
            {
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write(ficheiro);
                }
            };
            response.AsAttachment(nomeficheiro, response.ContentType);

            return response;
        }

        /// <summary>
        /// Builds the sheet for one asset by loading each related record with its own service call.
        /// It then takes the amortization rows, either saved or computed, and fills a single Dados
        /// that is rendered to PDF bytes.
        /// </summary>
        private byte[] Processa(int Pk_Inventario)
        {
            var dados = new Dados();
            var invS = new InventarioService();
            var config = invS.CarregaConfiguracoes();
            var inv = invS.CarregaInventarioPorPk(Pk_Inventario);
            var cl = invS.CarregaClassificacaoInventario(inv.Fk_ClassificacaoInventario);
            var at = invS.CarregaActividade(inv.Fk_Actividade);
            var invserv = new InvService();
            var ed = invS.DevolveEdificio(inv.FK_Edificio);
            var edificio = ed.Descricao;
            var piso = invS.DevolveNomePiso(inv.FK_Piso);
            var sala = invS.DevolveNomeSala(inv.FK_Sala);
            // The location text joins building, floor and room with " - ", for example "Bloco A -
            // Piso 1 - Sala 3".
            var locinv = edificio + " - " + piso + " - " + sala;
            var ia = invS.CarregaInventarioAquisicao(inv.Pk_Inventario);
            var tipoaq = invS.DevolveNomeAquisicao(ia.Fk_CodAquisicao);
            var fornecedor = invS.DevolveNomeFornecedor(inv.Fk_Fornecedor);
            // The amortization summary for the asset's id and date supplies the useful life and
            // the rate that are printed and used for the annual amount below.
            var dtoinv = invserv.DevAmortizacaoInventario(inv.Pk_Inventario, inv.Data);
            var responsavel = invS.DevolveNomeResponsavel(inv.Fk_Responsavel);
            var iabate = invS.CarregaInventarioAbate(inv.Pk_Inventario);
            var abate = invS.DevolveNomeAbate(iabate.Fk_CodAbate);


            var serv = new MapasService();
            // Amortization inputs are loaded as of today. The asset's annual values, alterations,
            // first write-off and acquisition are then picked out of these shared sets by its id;
            // a dictionary miss gives null.
            var dadosAmort = serv.CarregaDadosParaAmortizacao(DateTime.Today);
            var amortanual = dadosAmort.DicAmortizacoes.Try(inv.Pk_Inventario, null);
            var lalte = dadosAmort.LstAlteracoes.FindAll(x => x.Fk_Inventario == inv.Pk_Inventario);
            var lab = dadosAmort.LstAbates.FirstOrDefault(x => x.Fk_Inventario == inv.Pk_Inventario);
            var ai = dadosAmort.DicAquisicao.Try(inv.Pk_Inventario, null);


            var item = new CInventario(inv);
            // Saved amortization rows take precedence, and only an asset with none saved has its
            // rows computed up to today. The alteration loop further down reads
            // item.LstAmortizacao, so this step must run before that loop.
            var dicgravada = invserv.GetDicIdInvAmortizacaoGravada(new List<int>() { item.Pk_Inventario });
            if (dicgravada.ContainsKey(item.Pk_Inventario))
            {
                item.LstAmortizacao = dicgravada[item.Pk_Inventario];
            }
            else
            {
                item.ProcessaAmortizacaoAnualComMensal(amortanual, dadosAmort.DicCodAl, dadosAmort.DicCodAbates, dadosAmort.DicCodAq, lalte, lab, ai, System.DateTime.Today);
            }

            var conServ = new ContabilidadeService();
            // Cost centres come from the last school year recorded for this asset. Their CodNivel5
            // codes are deduplicated before they are joined further down.
            int ano = conServ.GetUltimoAnoLetivoGravadoCentroCustos(Pk_Inventario);
            var centrosCustos = conServ.DevContasCentroCustos(inv.Pk_Inventario, ano).Select(x => x.CodNivel5).Distinct().ToList();

            byte[] img = null;

            // The photo is loaded only when the asset has an image key above zero; otherwise the
            // sheet's photo field is left unset.
            if (inv.FK_Imagem > 0)
            {
                var imgS = new ImagensService();
                var imginv = imgS.GetObjImagem(inv.FK_Imagem);
                img = imginv.Imagem;
            }


            var valorAquisicao = "";
            var valorProducao = "";
            var valorJustoValor = "";
            var valorDespesasCompra = "";
            // The acquisition value goes into exactly one of four columns, chosen by expense type:
            // 0 or 1 fills acquisition, 2 production, 3 fair value and 4 purchase expenses
            // included. Any other type, such as 5, leaves all four columns empty.
            if (ia.Fk_TipoDespesaAquisicao == 1 || ia.Fk_TipoDespesaAquisicao == 0)
            {
                valorAquisicao = ia.Valor + "";
            }
            if (ia.Fk_TipoDespesaAquisicao == 2)
            {
                valorProducao = ia.Valor + "";
            }
            if (ia.Fk_TipoDespesaAquisicao == 3)
            {
                valorJustoValor = ia.Valor + "";
            }
            if (ia.Fk_TipoDespesaAquisicao == 4)
            {
                valorDespesasCompra = ia.Valor + "";
            }
            var opcaoCompra = "Não";
            if (ia.OpcaoCompra == true)
            {
                opcaoCompra = "Sim";
            }

            // The printed annual amortization is the acquisition value multiplied by the rate read
            // as a percentage. It is not taken from the amortization rows.
            var amortval = ia.Valor * (dtoinv.Taxa / 100);
            // The owner entity defaults to the school name from configuration. It is replaced by
            // the building's entity name only when the building's entity key is above zero.
            var entidade = config.NomeEscola;
            var ident = ed.Fk_Entidade;
            if (ident > 0)
            {
                var entidadeS = invS.CarregaEntidadePorPk(ident);
                entidade = entidadeS.NomeEntidade;
            }

            // 1 January 1900 marks an unset date. Every date that equals it is printed as an empty
            // string instead of 01-01-1900; all other dates use the dd-MM-yyyy format.
            DateTime dataVazia = new DateTime(1900, 01, 01);
            dados.Ministerio = "Educação e Ciência";
            dados.IDENTIFICACAOENTIDADE_Proprietaria = entidade;
            dados.Organismo = config.NomeEscola;
            dados.IDENTIFICACAOBEM_DesignacaoReferenciaBem = inv.Nome;
            dados.IDENTIFICACAOBEM_ClassificacaoBem = cl.Designacao;
            dados.IDENTIFICACAOBEM_ClassificacaoBem_ClasseTipoSBEMAtividNumInventario = cl.Classe + " - " + cl.Tipo + " - " + cl.Bem + " - " + at.Actividade + " - " + inv.NumInventario;
            dados.IDENTIFICACAOBEM_Localizacao_edificioPisoSalaServico = locinv;
            dados.IDENTIFICACAOBEM_TipoAquisicao = tipoaq;
            dados.SecretariaEstado = "Geral do MEC";
            dados.IDENTIFICACAOBEM_DataAquisicao = inv.Data.ToString("dd-MM-yyyy");
            if (inv.Data == dataVazia)
                dados.IDENTIFICACAOBEM_DataAquisicao = "";
            dados.IDENTIFICACAOBEM_EntidadeFornecedora = fornecedor;
            dados.IDENTIFICACAOBEM_NumFatura = inv.NumFactura;
            dados.IDENTIFICACAOBEM_RequisicaoOficial = inv.NumRequisicaoOficial;
            dados.IDENTIFICACAOBEM_DataEntradaFuncionamento = inv.Data.ToString("dd-MM-yyyy");
            if (inv.Data == dataVazia)
                dados.IDENTIFICACAOBEM_DataEntradaFuncionamento = "";
            dados.IDENTIFICACAOBEM_VidaUtilEstimada = dtoinv.Vida + "";
            dados.IDENTIFICACAOBEM_TaxaAmortizacao = dtoinv.Taxa + "";
            dados.DESCRICAO_Referencia1Marca = inv.RefMarca;
            dados.DESCRICAO_Referencia2Modelo = inv.Modelo;
            dados.DESCRICAO_Referencia3Cor = inv.Cor;
            dados.DESCRICAO_Comprimento = inv.Comprimento + "";
            dados.DESCRICAO_Largura = inv.Largura + "";
            dados.DESCRICAO_Altura = inv.Altura + "";
            dados.VALORIZACAOREGISTO_Aquisicao = valorAquisicao;
            dados.VALORIZACAOREGISTO_Producao = valorProducao;
            dados.VALORIZACAOREGISTO_JustoValor = valorJustoValor;
            dados.VALORIZACAOREGISTO_DespesasCompraIncluidas = valorDespesasCompra;
            dados.VALORIZACAOREGISTO_ValorTotal = ia.ValorContrato + "";
            dados.VALORIZACAOREGISTO_NumRendas = ia.NumeroRendas + "";
            dados.VALORIZACAOREGISTO_ValorRendas = ia.ValorRenda + "";
            dados.Capitulo = config.CO3;
            dados.Divisao = config.CO4;
            dados.SDivisao = config.CO5;
            dados.IDENTIFICACAOBEM_RequisicaoOficial_Livro = inv.NumRequisicaoOficial;
            dados.OUTROSELEMENTOS_contratosAssistencia = inv.OutrosElementos;
            dados.NOTASADICIONAIS = inv.NotasAdicionais;
            dados.VALORIZACAOREGISTO_Inicio = ia.DataInicio.ToString("dd-MM-yyyy");
            if (ia.DataInicio == dataVazia)
                dados.VALORIZACAOREGISTO_Inicio = "";
            dados.VALORIZACAOREGISTO_Termo = ia.DataTermo.ToString("dd-MM-yyyy");
            if (ia.DataTermo == dataVazia)
                dados.VALORIZACAOREGISTO_Termo = "";
            dados.VALORIZACAOREGISTO_ValorResidual = ia.ValorResidual + "";
            dados.VALORIZACAOREGISTO_OpcaoCompra = opcaoCompra;
            dados.VALORIZACAOREGISTO_EconomicaOrcamental = inv.ClassificacaoEconomica;
            dados.VALORIZACAOREGISTO_Patrimonial = inv.ClassificacaoPatrimonial;
            dados.VALORIZACAOREGISTO_Funcional = inv.ClassificacaoFuncional;
            dados.VALORIZACAOREGISTO_AmortizacaoAnual = amortval + "";
            // Write-off fields are filled only when the write-off record has a code above zero;
            // for any other asset they stay unset.
            if (iabate.Fk_CodAbate > 0)
            {
                dados.ABATE_tipoAbate = abate;
                dados.ABATE_receitaCobrada = iabate.Receita + "";
                dados.ABATE_classificacaoReceita = iabate.ClassificacaoReceita;
                dados.ABATE_classificacaoReceita_dataLancamento = iabate.Data.ToString("dd-MM-yyyy");
                if (iabate.Data == dataVazia)
                    dados.ABATE_classificacaoReceita_dataLancamento = "";
            }
            dados.OBSERVACOESESPECIAIS = inv.Observacao;
            if (img != null)
            {
                dados.OBSERVACOESESPECIAIS_fotografia = img;
            }

            // An alteration is printed only if the amortization rows hold an "Alteração" row with
            // the same date, and that row supplies the net value. The loop builds two parallel
            // columns with one CRLF-ended line per alteration: the date, and the alteration name,
            // value, useful life and net value joined by hyphens, with both amounts given two
            // decimals.
            string altdatas = "";
            string alttipos = "";
            string ultalt = "";
            foreach (var Alt in lalte)
            {
                var aamortinv = item.LstAmortizacao.Find(x => x.Tipo == "Alteração" && x.Data == Alt.Data);
                if (aamortinv != null)
                {
                    altdatas += Alt.Data.ToString("dd-MM-yyyy") + "\r\n";
                    alttipos += dadosAmort.DicCodAl.Try(Alt.Fk_CodAlteracao, "") + "-" + Alt.ValorAlteracao.ToString("0.00") + "-" + Alt.VidaUtil + "-" + aamortinv.ValorLiquido.ToString("0.00") + "\r\n";
                    // Alterations with code 2 also fill the conservation and repairs field. Each
                    // one overwrites ultalt, so only the last match in list order is printed.
                    if (Alt.Fk_CodAlteracao == 2)
                    {
                        ultalt = Alt.Data.ToString("dd-MM-yyyy") + " - " + Alt.ValorAlteracao.ToString("0.00");
                    }
                }
            }

            dados.VALORIZACAOREGISTO_AlteracoesPatrimoniais = altdatas;
            dados.VALORIZACAOREGISTO_AlteracoesPatrimoniais_TipoValorVidaUtilMesAnoValorAtual = alttipos;
            dados.OUTROSELEMENTOS_ConservacaoReparacoesRelevantes = ultalt;
            dados.AFETACAO_funcionario = responsavel;

            // More than nine distinct codes are cut to the first two followed by "...". For
            // example, ten codes A to J print "A,B...", while nine or fewer are all joined with
            // commas.
            if (centrosCustos.Count > 9)
            {
                dados.AFETACAO_centroCustos = string.Join(",", centrosCustos[0], centrosCustos[1]) + "...";
            }
            else
            {
                dados.AFETACAO_centroCustos = string.Join(",", centrosCustos);
            }

            var ultimacontrolo = "";
            // DateTime.MinValue from GetUltimaDataControlo means there is no control date, and the
            // field is printed empty.
            var dataUltimoControlo = invserv.GetUltimaDataControlo(inv.NumInventario);
            if (dataUltimoControlo != DateTime.MinValue)
            {
                ultimacontrolo = dataUltimoControlo.ToString("dd-MM-yyyy");
            }
            dados.CONTROLOPATRIMONIAL_DataUltimoControlo = ultimacontrolo;

            // The single-asset report is built from this one Dados, and its PDF bytes go back to
            // GetDoc.
            var rep = new FichaIdMoveis(dados);
            return rep.ToPDF();


        }


        /// <summary>
        /// Builds one Dados for each asset returned by the location and year filter and renders
        /// them all into one PDF. Unlike Processa, it loads every lookup into a dictionary before
        /// the loop, so the per-asset work is only dictionary reads keyed by the asset's foreign
        /// keys. Missing keys fall back to empty strings, new empty objects or zero-filled
        /// amortization. Returns null when the filter yields no asset.
        /// </summary>
        private byte[] ProcessaPorLocalidade(int IdEntidade, int IdEdificio, int IdPiso, int IdSala, int Ano)
        {
            var list = new List<Dados>();
            var invS = new InventarioService();
            var config = invS.CarregaConfiguracoes();
            // Null configuration codes CO1 to CO5 are replaced by empty strings. CO3 to CO5 are
            // then copied into the chapter, division and subdivision fields of every sheet.
            if (config.CO1 == null)
            {
                config.CO1 = "";
            }
            if (config.CO2 == null)
            {
                config.CO2 = "";
            }
            if (config.CO3 == null)
            {
                config.CO3 = "";
            }
            if (config.CO4 == null)
            {
                config.CO4 = "";
            }
            if (config.CO5 == null)
            {
                config.CO5 = "";
            }



            var serv = new MapasService();
            var invserv = new InvService();
            // The asset list is requested with the ids and year exactly as GetDoc passed them, so
            // zero ids reach DevInventarioLocalizacao unchanged.
            var lstinv = serv.DevInventarioLocalizacao(IdEntidade, IdEdificio, IdPiso, IdSala, Ano);


            var dcClassificacoes = serv.CarregaClassificacaoInventario();
            var dcAmortizacoes = invserv.DevDcAmortizacoes();

            var dcNomesAquisicao = serv.DevDcNomesAquisicao();
            var dcNomesFornecedores = serv.DevDcNomesFornecedores();
            var dcNomesAtividades = serv.DevDcNomesAtividades();
            var dcInventarioAbate = serv.DevDcInventarioAbate();
            var dcNomesAbate = serv.DevDcNomesAbate();
            var dcEdificios = serv.DevDcNomesEdificios();
            var dcNomesPisos = serv.DevDcNomesPisos();
            var dcNomesSalas = serv.DevDcNomesSalas();
            var dcNomesEntidades = serv.DevDcNomesEntidades();
            var dcNomesResponsaveis = invS.DevDcIdResponsavelNome();
            // Amortization inputs as of today, cost-centre accounts and control dates are each
            // loaded once for all assets, not once per asset.
            var dadosAmort = serv.CarregaDadosParaAmortizacao(DateTime.Today);

            var conServ = new ContabilidadeService();
            var dcContasCentroCustos = conServ.DevDcContasCentroCustos();


            var dcDatasControlo = invserv.GetDcNumInvDatasControlo();


            DateTime dataVazia = new DateTime(1900, 01, 01);

            Dictionary<int, List<CAmortizacaoInventario>> dicgravada = new Dictionary<int, List<CAmortizacaoInventario>>();
            // Asset ids are handed to GetSplittedList with a size of 2000, and each resulting list
            // is queried separately for saved amortization. The results are merged into one
            // dictionary; a key that comes back more than once keeps the first list found.
            foreach (var list2000 in Utils.GetSplittedList<int>(lstinv.Select(x => x.Pk_Inventario), 2000))
            {
                var dicsplitado = invserv.GetDicIdInvAmortizacaoGravada(list2000);
                foreach (var key in dicsplitado.Keys)
                {
                    if (!dicgravada.ContainsKey(key))
                    {
                        dicgravada.Add(key, dicsplitado[key]);
                    }
                }
            }

            // Each pass builds an independent Dados for lstinv[i] and appends it, so the sheets
            // keep the order of the asset list.
            for (var i = 0; i < lstinv.Count; i++)
            {
                var dados = new Dados();
                var inv = lstinv[i];

                var act = dcNomesAtividades.Try(inv.Fk_Actividade, "");
                // A building missing from the dictionary becomes a new CEdificio, so the location
                // text and the entity check go on with its default values instead of failing.
                var ed = dcEdificios.Try(inv.FK_Edificio, new CEdificio());
                var edificio = ed.Descricao;
                var piso = dcNomesPisos.Try(inv.FK_Piso, "");
                var sala = dcNomesSalas.Try(inv.FK_Sala, "");
                var locinv = edificio + " - " + piso + " - " + sala;
                var entidade = config.NomeEscola;
                var ident = ed.FK_Entidade;
                // As in Processa, the owner is the school name unless the building's entity key is
                // above zero. An entity key that is not in the dictionary then gives an empty
                // name.
                if (ident > 0)
                {
                    entidade = dcNomesEntidades.Try(ident, "");
                }
                var ai = dadosAmort.DicAquisicao.Try(inv.Pk_Inventario, new CInventarioAquisicao());
                var tipoaq = dcNomesAquisicao.Try(ai.Fk_CodAquisicao, "");
                // The supplier falls back to null instead of the empty string used by the other
                // name lookups.
                var fornecedor = dcNomesFornecedores.Try(inv.Fk_Fornecedor, null);
                var iabate = dcInventarioAbate.Try(inv.Pk_Inventario, new CInventarioAbate());
                var abate = dcNomesAbate.Try(iabate.Fk_CodAbate, "");


                var amortanual = dadosAmort.DicAmortizacoes.Try(inv.Pk_Inventario, null);
                var lalte = dadosAmort.LstAlteracoes.FindAll(x => x.Fk_Inventario == inv.Pk_Inventario);
                var lab = dadosAmort.LstAbates.FirstOrDefault(x => x.Fk_Inventario == inv.Pk_Inventario);
                // ai and aiquis are read from the same dictionary with the same key and the same
                // fallback: aiquis feeds the amortization computation, and ai feeds the printed
                // values.
                var aiquis = dadosAmort.DicAquisicao.Try(inv.Pk_Inventario, new CInventarioAquisicao());
                // Saved rows take precedence here too. Computed rows are stored on the list item
                // itself, and the alteration loop below reads them back from there.
                if (dicgravada.ContainsKey(inv.Pk_Inventario))
                {
                    inv.LstAmortizacao = dicgravada[inv.Pk_Inventario];
                }
                else
                {
                    inv.ProcessaAmortizacaoAnualComMensal(amortanual, dadosAmort.DicCodAl, dadosAmort.DicCodAbates, dadosAmort.DicCodAq, lalte, lab, aiquis, System.DateTime.Today);
                }



                byte[] img = null;

                var valorAquisicao = "";
                var valorProducao = "";
                var valorJustoValor = "";
                var valorDespesasCompra = "";
                if (ai.Fk_TipoDespesaAquisicao == 1 || ai.Fk_TipoDespesaAquisicao == 0)
                {
                    valorAquisicao = ai.Valor + "";
                }
                if (ai.Fk_TipoDespesaAquisicao == 2)
                {
                    valorProducao = ai.Valor + "";
                }
                if (ai.Fk_TipoDespesaAquisicao == 3)
                {
                    valorJustoValor = ai.Valor + "";
                }
                if (ai.Fk_TipoDespesaAquisicao == 4)
                {
                    valorDespesasCompra = ai.Valor + "";
                }
                var opcaoCompra = "Não";
                if (ai.OpcaoCompra == true)
                {
                    opcaoCompra = "Sim";
                }

                // An asset with no amortization summary gets a zero-filled DTOAmortizacao, so
                // useful life and rate print as 0 and the annual amortization computed next also
                // comes out as 0.
                var dtoinv = dcAmortizacoes.Try(inv.Pk_Inventario, new DTOAmortizacao(0, 0, 0, new DateTime(1900, 01, 01), "", 0, 0, 0d, 0, 0));
                var amortval = ai.Valor * (dtoinv.Taxa / 100);
                // An unknown classification key gives a new CClassificacao, so the classification
                // text is built from its default field values.
                var cl = dcClassificacoes.Try(inv.Fk_ClassificacaoInventario, new CClassificacao());

                dados.Ministerio = "Educação e Ciência";
                dados.IDENTIFICACAOENTIDADE_Proprietaria = entidade;
                dados.Organismo = config.NomeEscola;
                dados.IDENTIFICACAOBEM_DesignacaoReferenciaBem = inv.Nome;
                dados.IDENTIFICACAOBEM_ClassificacaoBem = cl.Designacao;
                dados.IDENTIFICACAOBEM_ClassificacaoBem_ClasseTipoSBEMAtividNumInventario = cl.Classe + " - " + cl.Tipo + " - " + cl.Bem + " - " + act + " - " + inv.NumInventario;
                dados.IDENTIFICACAOBEM_Localizacao_edificioPisoSalaServico = locinv;
                dados.IDENTIFICACAOBEM_TipoAquisicao = tipoaq;
                dados.SecretariaEstado = "Geral do MEC";
                dados.Capitulo = config.CO3;
                dados.Divisao = config.CO4;
                dados.SDivisao = config.CO5;
                dados.IDENTIFICACAOBEM_DataAquisicao = inv.Data.ToString("dd-MM-yyyy");
                if (inv.Data == dataVazia)
                    dados.IDENTIFICACAOBEM_DataAquisicao = "";
                dados.IDENTIFICACAOBEM_EntidadeFornecedora = fornecedor;
                dados.IDENTIFICACAOBEM_NumFatura = inv.NumFactura;
                dados.IDENTIFICACAOBEM_RequisicaoOficial_Livro = inv.NumRequisicaoOficial;
                dados.IDENTIFICACAOBEM_DataEntradaFuncionamento = inv.Data.ToString("dd-MM-yyyy");
                if (inv.Data == dataVazia)
                    dados.IDENTIFICACAOBEM_DataEntradaFuncionamento = "";
                dados.IDENTIFICACAOBEM_VidaUtilEstimada = dtoinv.Vida + "";
                dados.IDENTIFICACAOBEM_TaxaAmortizacao = dtoinv.Taxa + "";
                dados.DESCRICAO_Referencia1Marca = inv.RefMarca;
                dados.DESCRICAO_Referencia2Modelo = inv.Modelo;
                dados.DESCRICAO_Referencia3Cor = inv.Cor;
                dados.DESCRICAO_Comprimento = inv.Comprimento + "";
                dados.DESCRICAO_Largura = inv.Largura + "";
                dados.DESCRICAO_Altura = inv.Altura + "";
                dados.VALORIZACAOREGISTO_Aquisicao = valorAquisicao;
                dados.VALORIZACAOREGISTO_Producao = valorProducao;
                dados.VALORIZACAOREGISTO_JustoValor = valorJustoValor;
                dados.VALORIZACAOREGISTO_DespesasCompraIncluidas = valorDespesasCompra;
                dados.VALORIZACAOREGISTO_ValorTotal = ai.ValorContrato + "";
                dados.VALORIZACAOREGISTO_NumRendas = ai.NumeroRendas + "";
                dados.VALORIZACAOREGISTO_ValorRendas = ai.ValorRenda + "";
                dados.VALORIZACAOREGISTO_Inicio = ai.DataInicio.ToString("dd-MM-yyyy");
                if (ai.DataInicio == dataVazia)
                    dados.VALORIZACAOREGISTO_Inicio = "";
                dados.VALORIZACAOREGISTO_Termo = ai.DataTermo.ToString("dd-MM-yyyy");
                if (ai.DataTermo == dataVazia)
                    dados.VALORIZACAOREGISTO_Termo = "";
                dados.VALORIZACAOREGISTO_ValorResidual = ai.ValorResidual + "";
                dados.VALORIZACAOREGISTO_OpcaoCompra = opcaoCompra;
                dados.VALORIZACAOREGISTO_EconomicaOrcamental = inv.Ceconomica;
                dados.VALORIZACAOREGISTO_Patrimonial = inv.Cpatrimonial;
                dados.VALORIZACAOREGISTO_Funcional = inv.Cfuncional;
                dados.VALORIZACAOREGISTO_AmortizacaoAnual = amortval + "";
                dados.OUTROSELEMENTOS_contratosAssistencia = inv.OutrosElementos;
                dados.NOTASADICIONAIS = inv.NotasAdicionais;
                if (iabate.Fk_CodAbate > 0)
                {
                    dados.ABATE_tipoAbate = abate;
                    dados.ABATE_receitaCobrada = iabate.Receita + "";
                    dados.ABATE_classificacaoReceita = iabate.ClassificacaoReceita;
                    dados.ABATE_classificacaoReceita_dataLancamento = iabate.Data.ToString("dd-MM-yyyy");
                    if (iabate.Data == dataVazia)
                        dados.ABATE_classificacaoReceita_dataLancamento = "";
                }
                dados.OBSERVACOESESPECIAIS = inv.Observacao;
                if (img != null)
                {
                    dados.OBSERVACOESESPECIAIS_fotografia = img;
                }
                string altdatas = "";
                string alttipos = "";
                string ultalt = "";
                foreach (var Alt in lalte)
                {
                    var aamortinv = inv.LstAmortizacao.Find(x => x.Tipo == "Alteração" && x.Data == Alt.Data);
                    if (aamortinv != null)
                    {
                        altdatas += Alt.Data.ToString("dd-MM-yyyy") + "\r\n";
                        alttipos += dadosAmort.DicCodAl.Try(Alt.Fk_CodAlteracao, "") + "-" + Alt.ValorAlteracao.ToString("0.00") + "-" + Alt.VidaUtil + "-" + aamortinv.ValorLiquido.ToString("0.00") + "\r\n";
                        if (Alt.Fk_CodAlteracao == 2)
                        {
                            ultalt = Alt.Data.ToString("dd-MM-yyyy") + " - " + Alt.ValorAlteracao.ToString("0.00");
                        }
                    }
                }

                dados.VALORIZACAOREGISTO_AlteracoesPatrimoniais = altdatas;
                dados.VALORIZACAOREGISTO_AlteracoesPatrimoniais_TipoValorVidaUtilMesAnoValorAtual = alttipos;
                dados.OUTROSELEMENTOS_ConservacaoReparacoesRelevantes = ultalt;
                dados.AFETACAO_funcionario = dcNomesResponsaveis.Try(inv.Fk_Responsavel, "");
                // Cost centres are printed only for assets that have accounts, and only the
                // highest AnoLetivo among those accounts counts. For example, accounts from two
                // school years give only the later year's codes, which are then deduplicated and
                // cut as in Processa.
                if (dcContasCentroCustos.ContainsKey(inv.Pk_Inventario))
                {
                    var lstcontas = dcContasCentroCustos[inv.Pk_Inventario];
                    int AnoLetivo = lstcontas.Max(x => x.AnoLetivo);
                    var centrosCustos = lstcontas.FindAll(y => y.AnoLetivo == AnoLetivo).Select(x => x.CodNivel5).Distinct().ToList();

                    if (centrosCustos.Count > 9)
                    {
                        dados.AFETACAO_centroCustos = string.Join(",", centrosCustos[0], centrosCustos[1]) + "...";
                    }
                    else
                    {
                        dados.AFETACAO_centroCustos = string.Join(",", centrosCustos);
                    }
                }
                // The control-date dictionary is keyed by inventory number, not by asset id. The
                // first date in the asset's list is printed; a missing key or an empty list leaves
                // the field unset.
                if (dcDatasControlo.ContainsKey(inv.NumInventario))
                {
                    var datasControlo = dcDatasControlo[inv.NumInventario];
                    if (datasControlo.Count > 0)
                    {
                        dados.CONTROLOPATRIMONIAL_DataUltimoControlo = datasControlo[0].ToString("dd-MM-yyyy");
                    }
                }
                list.Add(dados);
            }

            // When no asset matched, null is returned, and GetDoc turns it into a 400 response.
            if (list.Count > 0)
            {
                // The whole list goes into a single FichaIdMoveis, so the one PDF is built from
                // every sheet in lstinv order.
                var rep = new FichaIdMoveis(list);
                return rep.ToPDF();
            }

            return null;
        }


    }
}
