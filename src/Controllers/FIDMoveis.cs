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
        public FIDMoveis()
        {
            Get["api/fidmoveis"] = x =>
            {
                return GetDoc();
            };
        }

        public Response GetDoc()
        {
            string _idInventario = Context.Request.Query.n;
            string _token = Context.Request.Query.tk;
            string _ano = Context.Request.Query.ano;
            string _idEntidade = Context.Request.Query.nent;
            string _idEdificio = Context.Request.Query.edificio;
            string _idSala = Context.Request.Query.sala;
            string _idPiso = Context.Request.Query.piso;

            // The token is checked before any parameter is parsed. An invalid token gets 401 and
            // triggers no database work.
            if (Utils.VerificaAuthToken(_token) == null) return Utils.EnviarMensagemErro("Requer autenticação", null, HttpStatusCode.Unauthorized);
            var _Pk_Inventario = 0;
            // Non-numeric or missing values stay at 0 and are not rejected.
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

            var _ano2 = 0;
            if (IsDigit(_ano))
                _ano2 = Convert.ToInt32(_ano);

            // A sheet per asset of a location needs the year: with no asset id, a missing or
            // non-numeric year (zero here) is rejected.
            if (_ano2 == 0 && _Pk_Inventario <= 0)
            {
                return Utils.EnviarMensagemErro("Erro. Ano Inválido", null, HttpStatusCode.BadRequest);
            }

            byte[] ms = null;
            // A positive inventory id builds a single-asset sheet, and any location filters are
            // ignored. Otherwise the sheet covers every asset matched by entity, building, floor,
            // room and year, where zero comes from a missing or non-numeric value.
            if (_Pk_Inventario > 0)
            {
                ms = Processa(_Pk_Inventario);
            }
            else
            {
                ms = ProcessaPorLocalidade(_Pk_Entidade, _Pk_Edificio, _Pk_Piso, _Pk_Sala, _ano2);
            }

            // Null comes only from an empty location batch. The single-asset path always returns a
            // PDF.
            if (ms == null) return Utils.EnviarMensagemErro("Nao ha registos para imprimir", null, HttpStatusCode.BadRequest);

            var response = new Response();
            String nomeficheiro = "FID_Moveis.pdf";
            response.ContentType = "application/pdf";
            response.Headers.Add("Content-Disposition", string.Format("{0};FileName=\"{1}\"", "attachment", nomeficheiro));
            // The PDF is fully built in memory before the response is returned. The body just
            // writes those bytes, and the writer closes the response stream when it is disposed.
            response.Contents = stream =>
            {
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write(ms);
                }
            };
            // AsAttachment also sets the attachment headers, so the file downloads as
            // FID_Moveis.pdf.
            response.AsAttachment(nomeficheiro, response.ContentType);

            return response;
        }

        /// <summary>
        /// This builds one identification sheet from per-asset service calls. The inventory,
        /// acquisition and disposal records are dereferenced without null checks, so each must
        /// exist for the given id.
        /// </summary>
        private byte[] Processa(int Pk_Inventario)
        {
            var d = new Dados();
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
            var locinv = edificio + " - " + piso + " - " + sala;
            var ia = invS.CarregaInventarioAquisicao(inv.Pk_Inventario);
            var tipoaq = invS.DevolveNomeAquisicao(ia.Fk_CodAquisicao);
            var fornecedor = invS.DevolveNomeFornecedor(inv.Fk_Fornecedor);
            var dtoinv = invserv.DevAmortizacaoInventario(inv.Pk_Inventario, inv.Data);
            var resp = invS.DevolveNomeResponsavel(inv.Fk_Responsavel);
            var iabate = invS.CarregaInventarioAbate(inv.Pk_Inventario);
            var abate = invS.DevolveNomeAbate(iabate.Fk_CodAbate);


            var serv = new MapasService();
            var ents = serv.CarregaDadosParaAmortizacao(DateTime.Today);
            var amortanual = ents.DicAmortizacoes.Try(inv.Pk_Inventario, null);
            var lalte = ents.LstAlteracoes.FindAll(x => x.Fk_Inventario == inv.Pk_Inventario);
            var lab = ents.LstAbates.FirstOrDefault(x => x.Fk_Inventario == inv.Pk_Inventario);
            var ai = ents.DicAquisicao.Try(inv.Pk_Inventario, null);


            var item = new CInventario(inv);
            // Saved depreciation rows take precedence. The schedule is recalculated up to today
            // only when no saved rows exist for this asset.
            var dicgravada = invserv.GetDicIdInvAmortizacaoGravada(new List<int>() { item.Pk_Inventario });
            if (dicgravada.ContainsKey(item.Pk_Inventario))
            {
                item.LstAmortizacao = dicgravada[item.Pk_Inventario];
            }
            else
            {
                item.ProcessaAmortizacaoAnualComMensal(amortanual, ents.DicCodAl, ents.DicCodAbates, ents.DicCodAq, lalte, lab, ai, System.DateTime.Today);
            }

            var conServ = new ContabilidadeService();
            int ano = conServ.GetUltimoAnoLetivoGravadoCentroCustos(Pk_Inventario);
            // Each cost-centre code is listed once, even when it appears in several accounts.
            var t = conServ.DevContasCentroCustos(inv.Pk_Inventario, ano).Select(x => x.CodNivel5).Distinct().ToList();

            byte[] img = null;

            // A photo is loaded only when the asset has an image id above zero.
            if (inv.FK_Imagem > 0)
            {
                var imgS = new ImagensService();
                var imginv = imgS.GetObjImagem(inv.FK_Imagem);
                img = imginv.Imagem;
            }


            var lpvalor = "";
            var mbvalor = "";
            var mlvalor = "";
            var mrvalor = "";
            // The acquisition value goes into exactly one valuation column, chosen by the expense
            // type. Types 0 and 1 both count as acquisition. Any other type leaves all four
            // columns empty.
            if (ia.Fk_TipoDespesaAquisicao == 1 || ia.Fk_TipoDespesaAquisicao == 0)
            {
                lpvalor = ia.Valor + "";
            }
            if (ia.Fk_TipoDespesaAquisicao == 2)
            {
                mbvalor = ia.Valor + "";
            }
            if (ia.Fk_TipoDespesaAquisicao == 3)
            {
                mlvalor = ia.Valor + "";
            }
            if (ia.Fk_TipoDespesaAquisicao == 4)
            {
                mrvalor = ia.Valor + "";
            }
            var vexter = "Não";
            // OpcaoCompra is compared with true, so a null value, if the property allows one,
            // prints "Não" just like false.
            if (ia.OpcaoCompra == true)
            {
                vexter = "Sim";
            }

            // Annual depreciation is the acquisition value times the rate as a percentage. For
            // example, a value of 1000 at a rate of 12.5 gives 125.
            var amortval = ia.Valor * (dtoinv.Taxa / 100);
            var entidade = config.NomeEscola;
            var ident = ed.Fk_Entidade;
            // The owning entity defaults to the school name from the configuration. It is replaced
            // only when the building is linked to an entity id above zero.
            if (ident > 0)
            {
                var entidadeS = invS.CarregaEntidadePorPk(ident);
                entidade = entidadeS.NomeEntidade;
            }

            // The date 1900-01-01 marks an unset date. Every date field equal to it is printed as
            // an empty string, not as "01-01-1900".
            DateTime dt = new DateTime(1900, 01, 01);
            d.Ministerio = "Educação e Ciência";
            d.IDENTIFICACAOENTIDADE_Proprietaria = entidade;
            d.Organismo = config.NomeEscola;
            d.IDENTIFICACAOBEM_DesignacaoReferenciaBem = inv.Nome;
            d.IDENTIFICACAOBEM_ClassificacaoBem = cl.Designacao;
            d.IDENTIFICACAOBEM_ClassificacaoBem_ClasseTipoSBEMAtividNumInventario = cl.Classe + " - " + cl.Tipo + " - " + cl.Bem + " - " + at.Actividade + " - " + inv.NumInventario;
            d.IDENTIFICACAOBEM_Localizacao_edificioPisoSalaServico = locinv;
            d.IDENTIFICACAOBEM_TipoAquisicao = tipoaq;
            d.SecretariaEstado = "Geral do MEC";
            d.IDENTIFICACAOBEM_DataAquisicao = inv.Data.ToString("dd-MM-yyyy");
            if (inv.Data == dt)
                d.IDENTIFICACAOBEM_DataAquisicao = "";
            d.IDENTIFICACAOBEM_EntidadeFornecedora = fornecedor;
            d.IDENTIFICACAOBEM_NumFatura = inv.NumFactura;
            d.IDENTIFICACAOBEM_RequisicaoOficial = inv.NumRequisicaoOficial;
            d.IDENTIFICACAOBEM_DataEntradaFuncionamento = inv.Data.ToString("dd-MM-yyyy");
            if (inv.Data == dt)
                d.IDENTIFICACAOBEM_DataEntradaFuncionamento = "";
            d.IDENTIFICACAOBEM_VidaUtilEstimada = dtoinv.Vida + "";
            d.IDENTIFICACAOBEM_TaxaAmortizacao = dtoinv.Taxa + "";
            d.DESCRICAO_Referencia1Marca = inv.RefMarca;
            d.DESCRICAO_Referencia2Modelo = inv.Modelo;
            d.DESCRICAO_Referencia3Cor = inv.Cor;
            d.DESCRICAO_Comprimento = inv.Comprimento + "";
            d.DESCRICAO_Largura = inv.Largura + "";
            d.DESCRICAO_Altura = inv.Altura + "";
            d.VALORIZACAOREGISTO_Aquisicao = lpvalor;
            d.VALORIZACAOREGISTO_Producao = mbvalor;
            d.VALORIZACAOREGISTO_JustoValor = mlvalor;
            d.VALORIZACAOREGISTO_DespesasCompraIncluidas = mrvalor;
            d.VALORIZACAOREGISTO_ValorTotal = ia.ValorContrato + "";
            d.VALORIZACAOREGISTO_NumRendas = ia.NumeroRendas + "";
            d.VALORIZACAOREGISTO_ValorRendas = ia.ValorRenda + "";
            d.Capitulo = config.CO3;
            d.Divisao = config.CO4;
            d.SDivisao = config.CO5;
            d.IDENTIFICACAOBEM_RequisicaoOficial_Livro = inv.NumRequisicaoOficial;
            d.OUTROSELEMENTOS_contratosAssistencia = inv.OutrosElementos;
            d.NOTASADICIONAIS = inv.NotasAdicionais;
            d.VALORIZACAOREGISTO_Inicio = ia.DataInicio.ToString("dd-MM-yyyy");
            if (ia.DataInicio == dt)
                d.VALORIZACAOREGISTO_Inicio = "";
            d.VALORIZACAOREGISTO_Termo = ia.DataTermo.ToString("dd-MM-yyyy");
            if (ia.DataTermo == dt)
                d.VALORIZACAOREGISTO_Termo = "";
            d.VALORIZACAOREGISTO_ValorResidual = ia.ValorResidual + "";
            d.VALORIZACAOREGISTO_OpcaoCompra = vexter;
            d.VALORIZACAOREGISTO_EconomicaOrcamental = inv.ClassificacaoEconomica;
            d.VALORIZACAOREGISTO_Patrimonial = inv.ClassificacaoPatrimonial;
            d.VALORIZACAOREGISTO_Funcional = inv.ClassificacaoFuncional;
            d.VALORIZACAOREGISTO_AmortizacaoAnual = amortval + "";
            // Disposal fields are filled only when a disposal code above zero exists. Otherwise
            // they keep the defaults of Dados.
            if (iabate.Fk_CodAbate > 0)
            {
                d.ABATE_tipoAbate = abate;
                d.ABATE_receitaCobrada = iabate.Receita + "";
                d.ABATE_classificacaoReceita = iabate.ClassificacaoReceita;
                d.ABATE_classificacaoReceita_dataLancamento = iabate.Data.ToString("dd-MM-yyyy");
                if (iabate.Data == dt)
                    d.ABATE_classificacaoReceita_dataLancamento = "";
            }
            d.OBSERVACOESESPECIAIS = inv.Observacao;
            if (img != null)
            {
                d.OBSERVACOESESPECIAIS_fotografia = img;
            }

            string altdatas = "";
            string alttipos = "";
            string ultalt = "";
            foreach (var Alt in lalte)
            {
                // A change is listed only if the depreciation schedule holds an "Alteração" row
                // with exactly the same date. That row supplies the net value shown after the
                // change. Changes without a matching row are left off the sheet.
                var aamortinv = item.LstAmortizacao.Find(x => x.Tipo == "Alteração" && x.Data == Alt.Data);
                if (aamortinv != null)
                {
                    altdatas += Alt.Data.ToString("dd-MM-yyyy") + "\r\n";
                    alttipos += ents.DicCodAl.Try(Alt.Fk_CodAlteracao, "") + "-" + Alt.ValorAlteracao.ToString("0.00") + "-" + Alt.VidaUtil + "-" + aamortinv.ValorLiquido.ToString("0.00") + "\r\n";
                    // When several changes have code 2, each one overwrites the previous, so the
                    // last in list order is shown. For example, "15-03-2020 - 120.00".
                    if (Alt.Fk_CodAlteracao == 2)
                    {
                        ultalt = Alt.Data.ToString("dd-MM-yyyy") + " - " + Alt.ValorAlteracao.ToString("0.00");
                    }
                }
            }

            d.VALORIZACAOREGISTO_AlteracoesPatrimoniais = altdatas;
            d.VALORIZACAOREGISTO_AlteracoesPatrimoniais_TipoValorVidaUtilMesAnoValorAtual = alttipos;
            d.OUTROSELEMENTOS_ConservacaoReparacoesRelevantes = ultalt;
            d.AFETACAO_funcionario = resp;

            // With more than nine distinct cost-centre codes, only the first two are shown,
            // followed by "...". With nine or fewer, all codes are joined with commas, and an
            // empty list gives an empty string.
            if (t.Count > 9)
            {
                d.AFETACAO_centroCustos = string.Join(",", t[0], t[1]) + "...";
            }
            else
            {
                d.AFETACAO_centroCustos = string.Join(",", t);
            }

            var ultimacontrolo = "";
            var t1 = invserv.GetUltimaDataControlo(inv.NumInventario);
            // DateTime.MinValue means no check was found, so the field stays empty.
            if (t1 != DateTime.MinValue)
            {
                ultimacontrolo = t1.ToString("dd-MM-yyyy");
            }
            d.CONTROLOPATRIMONIAL_DataUltimoControlo = ultimacontrolo;

            var rep = new FichaIdMoveis(d);
            return rep.ToPDF();


        }


        /// <summary>
        /// This builds one sheet per asset at the location and renders them all into a single PDF.
        /// </summary>
        private byte[] ProcessaPorLocalidade(int IdEntidade, int IdEdificio, int IdPiso, int IdSala, int Ano)
        {
            var list = new List<Dados>();
            var invS = new InventarioService();
            var config = invS.CarregaConfiguracoes();
            // Null CO values become empty strings before use. CO3 to CO5 go into the chapter and
            // division fields of every sheet in the batch.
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
            // The batch path loads every lookup table once up front, and each asset then reads
            // them by key. Missing keys fall back to empty strings or new default objects, so one
            // incomplete asset does not stop the batch.
            var lstinv = serv.DevInventarioLocalizacao(IdEntidade, IdEdificio, IdPiso, IdSala, Ano);
            var lstimgs = new List<Stream>();


            var d1 = serv.CarregaClassificacaoInventario();
            var d2 = invserv.DevDcAmortizacoes();

            var d6 = serv.DevDcNomesAquisicao();
            var d7 = serv.DevDcNomesFornecedores();
            var d8 = serv.DevDcNomesAtividades();
            var d8a = serv.DevDcInventarioAbate();
            var d9 = serv.DevDcNomesAbate();
            var d11 = serv.DevDcNomesEdificios();
            var d12 = serv.DevDcNomesPisos();
            var d13 = serv.DevDcNomesSalas();
            var d14 = serv.DevDcNomesEntidades();
            var d21 = invS.DevDcIdResponsavelNome();
            var ents = serv.CarregaDadosParaAmortizacao(DateTime.Today);

            var conServ = new ContabilidadeService();
            var d22 = conServ.DevDcContasCentroCustos();


            var d20 = invserv.GetDcNumInvDatasControlo();


            DateTime dt = new DateTime(1900, 01, 01);

            Dictionary<int, List<CAmortizacaoInventario>> dicon = new Dictionary<int, List<CAmortizacaoInventario>>();
            // Ids are passed in chunks of 2000 to GetDicIdInvAmortizacaoGravada. When an id
            // appears in more than one chunk's result, the first list found is kept, because a
            // later duplicate key is skipped.
            foreach (var list2000 in Utils.GetSplittedList<int>(lstinv.Select(x => x.Pk_Inventario), 2000))
            {
                var dicsplitado = invserv.GetDicIdInvAmortizacaoGravada(list2000);
                foreach (var key in dicsplitado.Keys)
                {
                    if (!dicon.ContainsKey(key))
                    {
                        dicon.Add(key, dicsplitado[key]);
                    }
                }
            }

            for (var i = 0; i < lstinv.Count; i++)
            {
                var d = new Dados();
                var inv = lstinv[i];

                var act = d8.Try(inv.Fk_Actividade, "");
                var ed = d11.Try(inv.FK_Edificio, new CEdificio());
                var edificio = ed.Descricao;
                var piso = d12.Try(inv.FK_Piso, "");
                var sala = d13.Try(inv.FK_Sala, "");
                var locinv = edificio + " - " + piso + " - " + sala;
                var entidade = config.NomeEscola;
                var ident = ed.FK_Entidade;
                // An entity id that has no name in the lookup prints as an empty string, not as
                // the school name.
                if (ident > 0)
                {
                    entidade = d14.Try(ident, "");
                }
                // The acquisition record defaults to a new, empty object so that reading its
                // fields does not fail when an asset has no acquisition data.
                var ai = ents.DicAquisicao.Try(inv.Pk_Inventario, new CInventarioAquisicao());
                var tipoaq = d6.Try(ai.Fk_CodAquisicao, "");
                var fornecedor = d7.Try(inv.Fk_Fornecedor, null);
                var iabate = d8a.Try(inv.Pk_Inventario, new CInventarioAbate());
                var abate = d9.Try(iabate.Fk_CodAbate, "");


                var amortanual = ents.DicAmortizacoes.Try(inv.Pk_Inventario, null);
                var lalte = ents.LstAlteracoes.FindAll(x => x.Fk_Inventario == inv.Pk_Inventario);
                var lab = ents.LstAbates.FirstOrDefault(x => x.Fk_Inventario == inv.Pk_Inventario);
                var aiquis = ents.DicAquisicao.Try(inv.Pk_Inventario, new CInventarioAquisicao());
                // This uses the same rule as the single-asset sheet. Saved depreciation rows win,
                // and the schedule is otherwise rebuilt as of today from the preloaded change,
                // disposal and acquisition data.
                if (dicon.ContainsKey(inv.Pk_Inventario))
                {
                    inv.LstAmortizacao = dicon[inv.Pk_Inventario];
                }
                else
                {
                    inv.ProcessaAmortizacaoAnualComMensal(amortanual, ents.DicCodAl, ents.DicCodAbates, ents.DicCodAq, lalte, lab, aiquis, System.DateTime.Today);
                }



                // No photo is loaded in the batch path, so img stays null and no photograph is set
                // on these sheets.
                byte[] img = null;

                var lpvalor = "";
                var mbvalor = "";
                var mlvalor = "";
                var mrvalor = "";
                if (ai.Fk_TipoDespesaAquisicao == 1 || ai.Fk_TipoDespesaAquisicao == 0)
                {
                    lpvalor = ai.Valor + "";
                }
                if (ai.Fk_TipoDespesaAquisicao == 2)
                {
                    mbvalor = ai.Valor + "";
                }
                if (ai.Fk_TipoDespesaAquisicao == 3)
                {
                    mlvalor = ai.Valor + "";
                }
                if (ai.Fk_TipoDespesaAquisicao == 4)
                {
                    mrvalor = ai.Valor + "";
                }
                var vexter = "Não";
                if (ai.OpcaoCompra == true)
                {
                    vexter = "Sim";
                }

                // An asset with no depreciation entry gets a zeroed DTO. Its life and rate print
                // as 0, so the annual depreciation becomes 0.
                var dt1 = d2.Try(inv.Pk_Inventario, new DTOAmortizacao(0, 0, 0, new DateTime(1900, 01, 01), "", 0, 0, 0d, 0, 0));
                var amortval = ai.Valor * (dt1.Taxa / 100);
                var cl = d1.Try(inv.Fk_ClassificacaoInventario, new CClassificacao());

                d.Ministerio = "Educação e Ciência";
                d.IDENTIFICACAOENTIDADE_Proprietaria = entidade;
                d.Organismo = config.NomeEscola;
                d.IDENTIFICACAOBEM_DesignacaoReferenciaBem = inv.Nome;
                d.IDENTIFICACAOBEM_ClassificacaoBem = cl.Designacao;
                d.IDENTIFICACAOBEM_ClassificacaoBem_ClasseTipoSBEMAtividNumInventario = cl.Classe + " - " + cl.Tipo + " - " + cl.Bem + " - " + act + " - " + inv.NumInventario;
                d.IDENTIFICACAOBEM_Localizacao_edificioPisoSalaServico = locinv;
                d.IDENTIFICACAOBEM_TipoAquisicao = tipoaq;
                d.SecretariaEstado = "Geral do MEC";
                d.Capitulo = config.CO3;
                d.Divisao = config.CO4;
                d.SDivisao = config.CO5;
                d.IDENTIFICACAOBEM_DataAquisicao = inv.Data.ToString("dd-MM-yyyy");
                if (inv.Data == dt)
                    d.IDENTIFICACAOBEM_DataAquisicao = "";
                d.IDENTIFICACAOBEM_EntidadeFornecedora = fornecedor;
                d.IDENTIFICACAOBEM_NumFatura = inv.NumFactura;
                d.IDENTIFICACAOBEM_RequisicaoOficial_Livro = inv.NumRequisicaoOficial;
                d.IDENTIFICACAOBEM_DataEntradaFuncionamento = inv.Data.ToString("dd-MM-yyyy");
                if (inv.Data == dt)
                    d.IDENTIFICACAOBEM_DataEntradaFuncionamento = "";
                d.IDENTIFICACAOBEM_VidaUtilEstimada = dt1.Vida + "";
                d.IDENTIFICACAOBEM_TaxaAmortizacao = dt1.Taxa + "";
                d.DESCRICAO_Referencia1Marca = inv.RefMarca;
                d.DESCRICAO_Referencia2Modelo = inv.Modelo;
                d.DESCRICAO_Referencia3Cor = inv.Cor;
                d.DESCRICAO_Comprimento = inv.Comprimento + "";
                d.DESCRICAO_Largura = inv.Largura + "";
                d.DESCRICAO_Altura = inv.Altura + "";
                d.VALORIZACAOREGISTO_Aquisicao = lpvalor;
                d.VALORIZACAOREGISTO_Producao = mbvalor;
                d.VALORIZACAOREGISTO_JustoValor = mlvalor;
                d.VALORIZACAOREGISTO_DespesasCompraIncluidas = mrvalor;
                d.VALORIZACAOREGISTO_ValorTotal = ai.ValorContrato + "";
                d.VALORIZACAOREGISTO_NumRendas = ai.NumeroRendas + "";
                d.VALORIZACAOREGISTO_ValorRendas = ai.ValorRenda + "";
                d.VALORIZACAOREGISTO_Inicio = ai.DataInicio.ToString("dd-MM-yyyy");
                if (ai.DataInicio == dt)
                    d.VALORIZACAOREGISTO_Inicio = "";
                d.VALORIZACAOREGISTO_Termo = ai.DataTermo.ToString("dd-MM-yyyy");
                if (ai.DataTermo == dt)
                    d.VALORIZACAOREGISTO_Termo = "";
                d.VALORIZACAOREGISTO_ValorResidual = ai.ValorResidual + "";
                d.VALORIZACAOREGISTO_OpcaoCompra = vexter;
                d.VALORIZACAOREGISTO_EconomicaOrcamental = inv.Ceconomica;
                d.VALORIZACAOREGISTO_Patrimonial = inv.Cpatrimonial;
                d.VALORIZACAOREGISTO_Funcional = inv.Cfuncional;
                d.VALORIZACAOREGISTO_AmortizacaoAnual = amortval + "";
                d.OUTROSELEMENTOS_contratosAssistencia = inv.OutrosElementos;
                d.NOTASADICIONAIS = inv.NotasAdicionais;
                if (iabate.Fk_CodAbate > 0)
                {
                    d.ABATE_tipoAbate = abate;
                    d.ABATE_receitaCobrada = iabate.Receita + "";
                    d.ABATE_classificacaoReceita = iabate.ClassificacaoReceita;
                    d.ABATE_classificacaoReceita_dataLancamento = iabate.Data.ToString("dd-MM-yyyy");
                    if (iabate.Data == dt)
                        d.ABATE_classificacaoReceita_dataLancamento = "";
                }
                d.OBSERVACOESESPECIAIS = inv.Observacao;
                if (img != null)
                {
                    d.OBSERVACOESESPECIAIS_fotografia = img;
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
                        alttipos += ents.DicCodAl.Try(Alt.Fk_CodAlteracao, "") + "-" + Alt.ValorAlteracao.ToString("0.00") + "-" + Alt.VidaUtil + "-" + aamortinv.ValorLiquido.ToString("0.00") + "\r\n";
                        if (Alt.Fk_CodAlteracao == 2)
                        {
                            ultalt = Alt.Data.ToString("dd-MM-yyyy") + " - " + Alt.ValorAlteracao.ToString("0.00");
                        }
                    }
                }

                d.VALORIZACAOREGISTO_AlteracoesPatrimoniais = altdatas;
                d.VALORIZACAOREGISTO_AlteracoesPatrimoniais_TipoValorVidaUtilMesAnoValorAtual = alttipos;
                d.OUTROSELEMENTOS_ConservacaoReparacoesRelevantes = ultalt;
                d.AFETACAO_funcionario = d21.Try(inv.Fk_Responsavel, "");
                if (d22.ContainsKey(inv.Pk_Inventario))
                {
                    var lstcontas = d22[inv.Pk_Inventario];
                    // Only the accounts of the latest school year recorded for this asset are
                    // used. This mirrors the single-asset path, which asks the service for the
                    // last saved year.
                    int AnoLetivo = lstcontas.Max(x => x.AnoLetivo);
                    var t = lstcontas.FindAll(y => y.AnoLetivo == AnoLetivo).Select(x => x.CodNivel5).Distinct().ToList();

                    if (t.Count > 9)
                    {
                        d.AFETACAO_centroCustos = string.Join(",", t[0], t[1]) + "...";
                    }
                    else
                    {
                        d.AFETACAO_centroCustos = string.Join(",", t);
                    }
                }
                // Only the first date in the stored list for this inventory number is printed. An
                // empty list or a missing key leaves the last-check field unset.
                if (d20.ContainsKey(inv.NumInventario))
                {
                    var t = d20[inv.NumInventario];
                    if (t.Count > 0)
                    {
                        d.CONTROLOPATRIMONIAL_DataUltimoControlo = t[0].ToString("dd-MM-yyyy");
                    }
                }
                list.Add(d);
            }

            // An empty location selection returns null, which GetDoc turns into a 400 "no records"
            // reply.
            if (list.Count > 0)
            {
                var rep = new FichaIdMoveis(list);
                return rep.ToPDF();
            }

            return null;
        }


    }
}
