using Dradetix.Models;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using InvDAL.DAL;
using InvDAL.Dto;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Dradetix.Services
{
    /// <summary>
    /// The assets with their depreciation: the schedule CInventario works out (yearly before 2016,
    /// monthly from then on), the useful life it rests on (I_AmortizacaoInventario) and the lines
    /// saved from it (I_Amortizacao).
    /// </summary>
    public partial class InvService
    {
        /// <summary>Set while a bulk depreciation recalculation runs, so that no second one starts.</summary>
        public static bool EstaAGravarAmortizacoes { get; set; }

        /// <summary>Bounds of the dates of the depreciation lines.</summary>
        private static readonly DateTime Inicio = new DateTime(1, 1, 1), Fim = new DateTime(9999, 12, 31);

        /// <summary>
        /// The asset in full: acquisition, disposal, value changes (in date order), the names of
        /// its supplier, manager, entity and location, and with comAmortizacoes its depreciation
        /// lines (the saved ones, or when none are saved the schedule worked out to dataFinal).
        /// simples leaves out the names and the value changes. An unknown id gives an empty asset.
        /// </summary>
        public CInventario CarregaInventario(int id, bool comAmortizacoes, DateTime dataFinal, bool simples)
        {
            return Carrega(new I_Inventario(id), comAmortizacoes, dataFinal, !simples, !simples, !simples, simples);
        }

        /// <summary>
        /// The assets of ids (all when the list is empty), as CarregaInventario(int, …) gives them,
        /// each kind of name only when asked for: supplier and manager, location, entity.
        /// </summary>
        public List<CInventario> CarregaInventario(bool comAmortizacoes, DateTime dataFinal, bool comNomes, bool comLocal, bool comEntidade,
            List<int> ids, bool simples = false)
        {
            var lista = new List<CInventario>();
            foreach (int id in IdsInventario(ids))
                lista.Add(Carrega(new I_Inventario(id), comAmortizacoes, dataFinal, comNomes, comLocal, comEntidade, simples));
            return lista;
        }

        private CInventario Carrega(I_Inventario row, bool comAmortizacoes, DateTime dataFinal, bool comNomes, bool comLocal, bool comEntidade, bool simples)
        {
            var inv = new CInventario(row);
            inv.LstAlteracao = new List<CInventarioAlteracao>();
            if (row.IsNew)
                return inv;
            var srv = new InventarioService();
            var aq = srv.CarregaInventarioAquisicao(row.Pk_Inventario);
            inv.Aquisicao = aq.IsNew ? new CInventarioAquisicao { Fk_Inventario = row.Pk_Inventario } : new CInventarioAquisicao(aq);
            var ab = srv.CarregaInventarioAbate(row.Pk_Inventario);
            inv.Abate = ab.IsNew ? new CInventarioAbate { Fk_Inventario = row.Pk_Inventario } : new CInventarioAbate(ab);
            inv.TemAbate = inv.Abate.Fk_CodAbate > 0;
            if (!simples)
            {
                var codigos = srv.DevDcCodigoAlteracao();
                foreach (var a in srv.CarregaInventarioAlteracao(row.Pk_Inventario))
                    inv.LstAlteracao.Add(new CInventarioAlteracao(a) { CodigoAlteracao = codigos.ContainsKey(a.Fk_CodAlteracao) ? codigos[a.Fk_CodAlteracao] : "" });
            }
            if (comNomes)
            {
                inv.NomeFornecedor = new I_Fornecedor(row.Fk_Fornecedor).Nome ?? "";
                inv.NomeResponsavel = new I_Responsavel(row.Fk_Responsavel).Nome ?? "";
            }
            if (comLocal)
            {
                inv.NomeLocal = new I_Local(row.Fk_Local).NomeLocal ?? "";
                inv.NomeEdificio = new I_Edificio(row.FK_Edificio).Descricao ?? "";
                inv.NomePiso = new I_Piso(row.FK_Piso).Descricao ?? "";
                inv.NomeSala = new I_Sala(row.FK_Sala).Descricao ?? "";
                inv.Localizacao = DTOInventario.ControiNomeLocalizacao("", inv.NomeEdificio, inv.NomePiso, inv.NomeSala);
                inv.LocCompleta = row.FK_Edificio > 0 && row.FK_Piso > 0 && row.FK_Sala > 0;
            }
            if (comEntidade)
            {
                int entidade = row.Fk_Entidade > 0 ? row.Fk_Entidade : new I_Edificio(row.FK_Edificio).Fk_Entidade;
                inv.NomeEntidade = new I_Entidade(entidade).NomeEntidade ?? "";
            }
            if (comAmortizacoes)
            {
                inv.LstAmortizacao = GetAmortizacoes(row.Pk_Inventario, false);
                if (inv.LstAmortizacao.Count > 0)
                {
                    var dt = SQL.Q(BdItem.InventarioBd, "SELECT MAX(COALESCE(ModifiedOn, CreatedOn)) FROM I_Amortizacao WHERE FkInventario = @Pk",
                        SQL.Parameter("Pk", row.Pk_Inventario));
                    inv.DataGravAmortiz = dt.Rows[0][0] is DateTime ? ((DateTime)dt.Rows[0][0]).ToString("dd-MM-yyyy HH:mm") : "";
                }
                else
                    CalculaAmortizacoes(inv, dataFinal);
            }
            return inv;
        }

        /// <summary>
        /// The asset's depreciation lines in date order: with calcular the schedule worked out now
        /// up to today, otherwise the lines saved.
        /// </summary>
        public List<CAmortizacaoInventario> GetAmortizacoes(int pkInv, bool calcular)
        {
            if (calcular)
            {
                var inv = CarregaInventario(pkInv, false, DateTime.Today, false);
                CalculaAmortizacoes(inv, DateTime.Today);
                return inv.LstAmortizacao;
            }
            var dt = SQL.Q(BdItem.InventarioBd, "SELECT * FROM I_Amortizacao WHERE FkInventario = @Pk ORDER BY Data, Pk_Amortizacao",
                SQL.Parameter("Pk", pkInv));
            return dt.Rows.Cast<DataRow>().Select(LinhaGravada).ToList();
        }

        /// <summary>
        /// The asset's depreciation settings: those saved for it, else the useful life of its SNC
        /// account (from 2018) or of its classification, at 100 / life percent a year.
        /// </summary>
        public DTOAmortizacao DevAmortizacaoInventario(int idInv, DateTime dataAquisicao)
        {
            var aq = new InventarioService().CarregaInventarioAquisicao(idInv);
            var dto = new DTOAmortizacao { IdInventario = idInv, Data = dataAquisicao, Fk_CodigoAquisicao = aq.Fk_CodAquisicao, Tipo = "Aquisição", ValorBruto = aq.Valor };
            var cfg = new I_AmortizacaoInventario(I_AmortizacaoInventario.Columns.Fk_Inventario, idInv);
            if (!cfg.IsNew)
            {
                dto.Pk_amortizacao = cfg.Pk_AmortizacaoInventario;
                dto.Vida = cfg.VidaUtil;
                dto.Taxa = cfg.Taxa;
            }
            else
            {
                dto.Vida = VidaUtilPorOmissao(new I_Inventario(idInv));
                dto.Taxa = dto.Vida > 0 ? 100.0 / dto.Vida : 0;
            }
            return dto;
        }

        /// <summary>The useful life of the asset's SNC account for its year (from 2018), else of its classification; 0 when neither has one.</summary>
        private static int VidaUtilPorOmissao(I_Inventario inv)
        {
            if (inv.Data.Year >= 2018 && !string.IsNullOrEmpty(inv.ContaSNC))
            {
                var plano = new SNC.ContabilidadeSNC().CarregaPlanoSNC(inv.Data.Year).Find(x => x.ContaSNC == inv.ContaSNC);
                if (plano != null && plano.VidaUtilControlo > 0)
                    return plano.VidaUtilControlo;
            }
            var cl = new I_ClassificacaoInventario(inv.Fk_ClassificacaoInventario);
            return cl.IsNew ? 0 : (int)Math.Round(cl.VidaUtil);
        }

        /// <summary>Works out inv's schedule up to dataFinal into inv.LstAmortizacao.</summary>
        private void CalculaAmortizacoes(CInventario inv, DateTime dataFinal)
        {
            if (inv.Aquisicao.Fk_Inventario == 0)
                inv.Aquisicao.Fk_Inventario = inv.Pk_Inventario;
            var dto = DevAmortizacaoInventario(inv.Pk_Inventario, inv.Data);
            var srv = new InventarioService();
            inv.ProcessaAmortizacaoAnualComMensal(dto, srv.DevDcCodigoAlteracao(), srv.DevDcCodigoAbate(),
                srv.DevDcCodigoAquisicao(), inv.LstAlteracao, inv.Abate, inv.Aquisicao, dataFinal);
        }

        /// <summary>
        /// Saves the asset's useful life (with its rate, 100 / life); when it changes, the asset's
        /// depreciation is worked out again and saved.
        /// </summary>
        public void SaveVidaUtilInventario(int pkInv, int vidaUtil, string utilizador)
        {
            if (GuardaVidaUtil(pkInv, vidaUtil, utilizador))
                GravaNovasAmortizacoes(DateTime.Today.Year, DateTime.Today.Month, pkInv, utilizador, "LOG_ALTEROU_VIDA_UTIL", null);
        }

        private static bool GuardaVidaUtil(int pkInv, int vidaUtil, string utilizador)
        {
            var cfg = new I_AmortizacaoInventario(I_AmortizacaoInventario.Columns.Fk_Inventario, pkInv);
            if (!cfg.IsNew && cfg.VidaUtil == vidaUtil)
                return false;
            cfg.Fk_Inventario = pkInv;
            cfg.VidaUtil = vidaUtil;
            cfg.Taxa = vidaUtil > 0 ? 100.0 / vidaUtil : 0;
            cfg.Save(utilizador);
            return true;
        }

        /// <summary>
        /// Saves the lines as the depreciation of their assets: each asset's saved lines from
        /// desde on (all when null) give way to the given ones from that day.
        /// </summary>
        public void GravarAmortizacoes(string utilizador, List<CAmortizacaoInventario> linhas, DateTime? desde)
        {
            foreach (var grupo in linhas.GroupBy(x => x.Fk_Iventario))
                GravaLinhas(grupo.Key, grupo.ToList(), desde ?? Inicio, Fim, utilizador);
        }

        /// <summary>Replaces the asset's saved lines dated from desde to ate with the given lines of those days.</summary>
        private static void GravaLinhas(int pkInv, List<CAmortizacaoInventario> linhas, DateTime desde, DateTime ate, string utilizador)
        {
            SQL.X(BdItem.InventarioBd, "DELETE FROM I_Amortizacao WHERE FkInventario = @Pk AND Data >= @Desde AND Data <= @Ate",
                SQL.Parameter("Pk", pkInv), SQL.Parameter("Desde", desde), SQL.Parameter("Ate", ate));
            foreach (var l in linhas.Where(x => x.Data >= desde && x.Data <= ate))
            {
                l.Fk_Iventario = pkInv;
                l.Pk_Amortizacao = 0;
                l.Pk_Amortizacao = GuardaLinha(l, utilizador, false);
            }
        }

        /// <summary>Saves one line (a new one when Pk_Amortizacao is 0) and returns its key.</summary>
        private static long GuardaLinha(CAmortizacaoInventario l, string utilizador, bool automatica)
        {
            var a = l.Pk_Amortizacao > 0 ? new I_Amortizacao(l.Pk_Amortizacao) : new I_Amortizacao();
            a.FkInventario = l.Fk_Iventario;
            a.Fk_AmortizacaoInventario = l.Pk_AmortizacaoInventario;
            a.Data = l.Data;
            a.ValorAmortizacao = l.ValorAmortizacao;
            a.ValorLiquido = l.ValorLiquido;
            a.ValorBruto = l.ValorBruto;
            a.ValorVariacao = l.ValorVariacao;
            a.Taxa = l.Taxa;
            a.VidaUtil = l.VidaUtil;
            a.Tipo = l.Tipo;
            a.TipoInfo = l.TipoInfo;
            a.CodigoAlteracao = l.CodigoAlteracao;
            a.CodigoAquisicao = l.CodigoAquisicao;
            a.DescricaoCodigo = l.DescricaoCodigo;
            a.AlteracaoManual = l.AlteracaoManual;
            if (automatica)
                a.GravarAmortizacaoAutomatica = true;
            a.Save(utilizador);
            return a.Pk_Amortizacao;
        }

        private static CAmortizacaoInventario LinhaGravada(DataRow r)
        {
            var l = new CAmortizacaoInventario
            {
                Pk_Amortizacao = r.Try(I_Amortizacao.Columns.Pk_Amortizacao, 0L),
                Pk_AmortizacaoInventario = r.Try(I_Amortizacao.Columns.Fk_AmortizacaoInventario, 0),
                Fk_Iventario = r.Try(I_Amortizacao.Columns.FkInventario, 0),
                Data = r.Try(I_Amortizacao.Columns.Data, new DateTime(1900, 1, 1)),
                ValorAmortizacao = r.Try(I_Amortizacao.Columns.ValorAmortizacao, 0.0),
                ValorLiquido = r.Try(I_Amortizacao.Columns.ValorLiquido, 0.0),
                ValorBruto = r.Try(I_Amortizacao.Columns.ValorBruto, 0.0),
                ValorVariacao = r.Try(I_Amortizacao.Columns.ValorVariacao, 0.0),
                Taxa = r.Try(I_Amortizacao.Columns.Taxa, 0.0),
                VidaUtil = r.Try(I_Amortizacao.Columns.VidaUtil, 0),
                Tipo = r.Try(I_Amortizacao.Columns.Tipo, ""),
                TipoInfo = r.Try(I_Amortizacao.Columns.TipoInfo, ""),
                CodigoAlteracao = r.Try(I_Amortizacao.Columns.CodigoAlteracao, ""),
                CodigoAquisicao = r.Try(I_Amortizacao.Columns.CodigoAquisicao, ""),
                DescricaoCodigo = r.Try(I_Amortizacao.Columns.DescricaoCodigo, ""),
                AlteracaoManual = r.Try(I_Amortizacao.Columns.AlteracaoManual, false),
            };
            l.AnosRestantes = l.VidaUtil;
            l.VidaUtilStr = l.VidaUtil.ToString();
            l.TipoStr = l.Tipo;
            l.TaxaStr = l.Taxa.ToString("0.00");
            l.ValorBrutoStr = l.ValorBruto.ToString("0.00");
            return l;
        }

        /// <summary>
        /// Works out the asset's depreciation up to the end of that month and saves it from desde
        /// on (from the start when null), in place of the lines saved from that day; logs it under
        /// logKey.
        /// </summary>
        public void GravaNovasAmortizacoes(int ano, int mes, int pkInv, string utilizador, string logKey, DateTime? desde)
        {
            var dataFinal = new DateTime(ano, mes, DateTime.DaysInMonth(ano, mes));
            DateTime inicio = (desde ?? new DateTime(1900, 1, 1)).Date;
            Recalcula(pkInv, dataFinal, inicio, Fim, utilizador);
            new ServicoLog().RegistarLog(logKey, pkInv, "Desde: " + inicio.ToString("dd-MM-yyyy") + ", Até: " + dataFinal.ToString("dd-MM-yyyy"), "", utilizador);
        }

        /// <summary>Works out every asset's depreciation up to the end of that month and saves that month's lines.</summary>
        public void GravaNovasAmortizacoes(int ano, int mes, string utilizador, string logKey)
        {
            var dataFinal = new DateTime(ano, mes, DateTime.DaysInMonth(ano, mes));
            foreach (int pk in IdsInventario(null))
                Recalcula(pk, dataFinal, new DateTime(ano, mes, 1), dataFinal, utilizador);
            new ServicoLog().RegistarLog(logKey, 0, "Ano: " + ano + ", Mês: " + mes, "", utilizador);
        }

        /// <summary>Works out every asset's depreciation up to today and saves all of it.</summary>
        public void RecalcularGravarAmortizacoes(string utilizador, string logKey)
        {
            foreach (int pk in IdsInventario(null))
                Recalcula(pk, DateTime.Today, Inicio, Fim, utilizador);
            new ServicoLog().RegistarLog(logKey, 0, "Até: " + DateTime.Today.ToString("dd-MM-yyyy"), "", utilizador);
        }

        private void Recalcula(int pkInv, DateTime dataFinal, DateTime desde, DateTime ate, string utilizador)
        {
            var inv = CarregaInventario(pkInv, false, dataFinal, false);
            if (inv.Pk_Inventario == 0)
                return;
            CalculaAmortizacoes(inv, dataFinal);
            if (desde > Inicio && ate == Fim)
                desde = InicioDiferencas(GetAmortizacoes(pkInv, false), inv.LstAmortizacao, desde);
            GravaLinhas(pkInv, inv.LstAmortizacao, desde, ate, utilizador);
        }

        /// <summary>
        /// desde, or the earlier day from which the saved lines (other than those changed by hand)
        /// and the lines worked out part: a value change moved to a later day leaves saved lines
        /// before desde that no longer hold.
        /// </summary>
        private static DateTime InicioDiferencas(List<CAmortizacaoInventario> gravadas, List<CAmortizacaoInventario> calculadas, DateTime desde)
        {
            Func<CAmortizacaoInventario, string> chave = x => x.Data.Date.ToString("yyyyMMdd") + x.TipoInfo;
            var porChave = calculadas.GroupBy(chave).ToDictionary(g => g.Key, g => g.First());
            var gravadaDiferente = gravadas.FirstOrDefault(g => g.Data < desde && !g.AlteracaoManual && (!porChave.ContainsKey(chave(g))
                || porChave[chave(g)].ValorAmortizacao != g.ValorAmortizacao || porChave[chave(g)].ValorLiquido != g.ValorLiquido));
            var chavesGravadas = new HashSet<string>(gravadas.Select(chave));
            var calculadaEmFalta = calculadas.FirstOrDefault(c => c.Data < desde && !chavesGravadas.Contains(chave(c)));
            foreach (var d in new[] { gravadaDiferente, calculadaEmFalta }.Where(x => x != null))
                if (d.Data < desde)
                    desde = d.Data;
            return desde;
        }

        /// <summary>Each asset of the list gets its new useful life, and its depreciation worked out again and saved.</summary>
        public void RecalcularGravarAmortizacoesVidaUtil(List<InventarioVidaUtil> lista, string utilizador, string logKey)
        {
            foreach (var item in lista)
            {
                GuardaVidaUtil(item.IdInventario, item.VidaUtil, utilizador);
                GravaNovasAmortizacoes(DateTime.Today.Year, DateTime.Today.Month, item.IdInventario, utilizador, logKey, null);
            }
        }

        /// <summary>Every asset gets the useful life of its SNC account or classification.</summary>
        public void GravaVidaUtil(string utilizador)
        {
            foreach (int pk in IdsInventario(null))
                SaveVidaUtilInventario(pk, VidaUtilPorOmissao(new I_Inventario(pk)), utilizador);
        }

        /// <summary>True when every asset has its depreciation saved.</summary>
        public bool AmortizacoesGravadasAtualizacao()
        {
            var dt = SQL.Q(BdItem.InventarioBd,
                "SELECT COUNT(*) FROM I_Inventario i WHERE NOT EXISTS (SELECT 1 FROM I_Amortizacao a WHERE a.FkInventario = i.Pk_Inventario)");
            return Convert.ToInt32(dt.Rows[0][0]) == 0;
        }

        /// <summary>The saved depreciation line of that key (IsNew when there is none).</summary>
        public I_Amortizacao GetAmortizacao(int id)
        {
            return new I_Amortizacao(id);
        }

        public void DeleteAmorticacao(int id)
        {
            I_Amortizacao.Delete(id);
        }

        /// <summary>Saves the line as it is (a new one when its key is 0) and returns its key.</summary>
        public long SaveAmortizacao(CAmortizacaoInventario am, string utilizador)
        {
            return GuardaLinha(am, utilizador, false);
        }

        /// <summary>
        /// Saves the lines that differ from those saved (every new one), marking them
        /// GravarAmortizacaoAutomatica; each line gets back its key.
        /// </summary>
        public void SaveAmortizacao(ref List<CAmortizacaoInventario> linhas, string utilizador)
        {
            foreach (var l in linhas)
            {
                if (l.Pk_Amortizacao > 0)
                {
                    var g = new I_Amortizacao(l.Pk_Amortizacao);
                    if (!g.IsNew && g.Data == l.Data && g.ValorAmortizacao == l.ValorAmortizacao && g.ValorLiquido == l.ValorLiquido
                        && g.ValorBruto == l.ValorBruto && g.Taxa == l.Taxa && g.VidaUtil == l.VidaUtil)
                        continue;
                }
                l.Pk_Amortizacao = GuardaLinha(l, utilizador, true);
            }
        }

        /// <summary>
        /// Makes qt copies of the asset, each with the next inventory number, in the given building,
        /// floor and room, with its acquisition, the useful life vidaUtil and the depreciation lines
        /// given (worked out again when none are given, with the asset's own life). False when the
        /// asset is not there.
        /// </summary>
        public bool DuplicaInventario(int pk, int qt, int fkEdificio, int fkPiso, int fkSala, int vidaUtil, List<CAmortizacaoInventario> linhas, string utilizador)
        {
            var original = new I_Inventario(pk);
            if (original.IsNew || qt <= 0)
                return false;
            var srv = new InventarioService();
            var aq = srv.CarregaInventarioAquisicao(pk);
            var ab = srv.CarregaInventarioAbate(pk);
            bool comLinhas = linhas != null && linhas.Count > 0;
            int vida = comLinhas ? vidaUtil : DevAmortizacaoInventario(pk, original.Data).Vida;
            for (int i = 0; i < qt; i++)
            {
                string erro = "";
                var novo = srv.GravaInventario(0, srv.CarregaUltimoNumInventario() + 1, original.Designacao, original.Fk_ClassificacaoInventario, original.Fk_Local, original.Data,
                    original.NumRequisicaoOficial, original.Fk_Actividade, original.ClassificacaoEconomica, original.ClassificacaoPatrimonial, original.ClassificacaoFuncional, original.RefMarca,
                    original.Modelo, original.Cor, original.Comprimento, original.Largura, original.Altura, original.Observacao, original.Fk_Fornecedor, original.FK_Imagem, fkSala, fkEdificio, fkPiso,
                    original.Nome, original.NumFactura, original.Fk_Responsavel, original.OutroNumInventario, ref erro, utilizador, original.OutrosElementos, original.NotasAdicionais,
                    aq.Valor, ab.Fk_MotivoAbate, original.ContaSNC, aq.Fk_CodAquisicao, original.RDF, aq.Fk_TipoDespesaAquisicao,
                    original.DataAmortizTotalHasValue ? original.DataAmortizTotal : (DateTime?)null, original.NSerie);
                if (novo == null)
                    throw new DradetixAppException(Nancy.HttpStatusCode.BadRequest, erro);
                srv.GravaInventarioAquisicao(0, novo.Pk_Inventario, aq.Fk_CodAquisicao, aq.Fk_TipoDespesaAquisicao, aq.Valor, aq.ValorContrato,
                    aq.NumeroRendas, aq.DataInicio, aq.DataTermo, aq.ValorRenda, aq.ValorResidual, aq.OpcaoCompra);
                GuardaVidaUtil(novo.Pk_Inventario, vida, utilizador);
                if (comLinhas)
                    GravaLinhas(novo.Pk_Inventario, linhas, Inicio, Fim, utilizador);
                else
                    Recalcula(novo.Pk_Inventario, DateTime.Today, Inicio, Fim, utilizador);
                new ServicoLog().RegistarLog("INVENTARIO DUPLICADO", novo.Pk_Inventario, "NumInventario:" + novo.NumInventario + ", Original:" + original.NumInventario, "", utilizador);
            }
            return true;
        }

        /// <summary>
        /// "" when the asset's changes leave its depreciation as it is; otherwise the message saying
        /// which of them (acquisition date, acquisition value, disposal) make it be worked out again.
        /// iInv is the asset as saved.
        /// </summary>
        public string GetMensagemSeAlteraAmortizacoes(CInventario inv, I_Inventario iInv)
        {
            if (iInv.IsNew)
                return "";
            var srv = new InventarioService();
            var aq = srv.CarregaInventarioAquisicao(iInv.Pk_Inventario);
            var ab = srv.CarregaInventarioAbate(iInv.Pk_Inventario);
            var causas = new List<string>();
            if (inv.Data.Date != iInv.Data.Date)
                causas.Add("a data de aquisição");
            if (inv.Aquisicao.Valor.Arrendonda2casas() != aq.Valor.Arrendonda2casas())
                causas.Add("o valor de aquisição");
            if (inv.Abate.Fk_CodAbate != ab.Fk_CodAbate || (inv.Abate.Fk_CodAbate > 0 && inv.Abate.Data.Date != ab.Data.Date))
                causas.Add("o abate");
            if (causas.Count == 0)
                return "";
            return "Alterou " + string.Join(", ", causas) + " do bem: as amortizações têm de ser recalculadas";
        }

        /// <summary>
        /// When the full write-down date differs from the saved asset's (iInv, as it was before this
        /// save), the depreciation is worked out again and saved from the earlier of the two dates.
        /// </summary>
        public void VerificaRecalculoAmortizacaoPeloValorTotal(I_Inventario iInv, DateTime? dataAmortizTotal, string utilizador)
        {
            DateTime? antes = iInv.DataAmortizTotalHasValue ? iInv.DataAmortizTotal.Date : (DateTime?)null;
            DateTime? agora = dataAmortizTotal.HasValue ? dataAmortizTotal.Value.Date : (DateTime?)null;
            if (antes == agora)
                return;
            DateTime desde = antes.HasValue && agora.HasValue ? (antes < agora ? antes.Value : agora.Value) : (antes ?? agora).Value;
            GravaNovasAmortizacoes(DateTime.Today.Year, DateTime.Today.Month, iInv.Pk_Inventario, utilizador, "LOG_RECALCULO_AMORTIZACAO_VALOR_TOTAL", desde);
        }

        /// <summary>Why the asset cannot be deleted: it is not there, the accounting program holds it, or it has incidents.</summary>
        public List<string> GetValidacaoApagarRegistos(int pk)
        {
            var inv = new I_Inventario(pk);
            if (inv.IsNew)
                return new List<string> { "O Bem não existe" };
            return ErrosApagar(inv);
        }

        /// <summary>Why the assets of the range cannot be deleted (the range itself first).</summary>
        public List<string> GetValidacaoApagarRegistos(IntervaloNumeros intervalo)
        {
            if (intervalo == null || intervalo.NumInicial <= 0 || intervalo.NumFinal < intervalo.NumInicial)
                return new List<string> { "O intervalo de números não é válido" };
            var ids = IdsIntervalo(intervalo);
            if (ids.Count == 0)
                return new List<string> { "Não existem bens no intervalo indicado" };
            return ids.SelectMany(id => ErrosApagar(new I_Inventario(id))).ToList();
        }

        private static List<string> ErrosApagar(I_Inventario inv)
        {
            var erros = new List<string>();
            var dt = SQL.Q(BdItem.ContabilidadeBd, "SELECT COUNT(*) FROM D_POCEAmortizacoesValores WHERE FkInventario = @Pk", SQL.Parameter("Pk", inv.Pk_Inventario));
            if (Convert.ToInt32(dt.Rows[0][0]) > 0)
                erros.Add("Não pode apagar o bem nº " + inv.NumInventario + " porque já está referenciado na contabilidade");
            dt = SQL.Q(BdItem.InventarioBd, "SELECT COUNT(*) FROM I_Ocorrencia WHERE FK_Inventario = @Pk", SQL.Parameter("Pk", inv.Pk_Inventario));
            if (Convert.ToInt32(dt.Rows[0][0]) > 0)
                erros.Add("Não pode apagar o bem nº " + inv.NumInventario + " porque tem ocorrências");
            return erros;
        }

        /// <summary>Deletes every asset numbered within the range, logging each.</summary>
        public void ApagarIntervaloNumeros(IntervaloNumeros intervalo, string utilizador)
        {
            var srv = new InventarioService();
            var log = new ServicoLog();
            foreach (int id in IdsIntervalo(intervalo))
            {
                var inv = new I_Inventario(id);
                srv.ApagarInventario(id);
                log.RegistarLog("INVENTARIO REMOVIDO", id, "NumInventario:" + inv.NumInventario + ", Nome:" + inv.Nome + ", Intervalo: " + intervalo.NumInicial + "-" + intervalo.NumFinal, "", utilizador);
            }
        }

        private static List<int> IdsIntervalo(IntervaloNumeros intervalo)
        {
            var dt = SQL.Q(BdItem.InventarioBd, "SELECT Pk_Inventario FROM I_Inventario WHERE NumInventario >= @Ini AND NumInventario <= @Fim ORDER BY NumInventario",
                SQL.Parameter("Ini", intervalo.NumInicial), SQL.Parameter("Fim", intervalo.NumFinal));
            return dt.ColumnAsList<int>(I_Inventario.Columns.Pk_Inventario);
        }

        /// <summary>
        /// Gives the manager to the assets of the building (and floor, and room, when given: above
        /// 0); with apenasSemResponsavel only to those that have none.
        /// </summary>
        public void AplicaResponsavelAosBensNoLocal(int idResponsavel, int idEdificio, int idPiso, int idSala, bool apenasSemResponsavel, string utilizador)
        {
            string sql = "UPDATE I_Inventario SET Fk_Responsavel = @Resp, ModifiedOn = @Agora WHERE 1 = 1";
            if (idEdificio > 0) sql += " AND FK_Edificio = @Ed";
            if (idPiso > 0) sql += " AND FK_Piso = @Piso";
            if (idSala > 0) sql += " AND FK_Sala = @Sala";
            if (apenasSemResponsavel) sql += " AND COALESCE(Fk_Responsavel, 0) = 0";
            SQL.X(BdItem.InventarioBd, sql, SQL.Parameter("Resp", idResponsavel), SQL.Parameter("Agora", DateTime.Now),
                SQL.Parameter("Ed", idEdificio), SQL.Parameter("Piso", idPiso), SQL.Parameter("Sala", idSala));
        }

        /// <summary>Gives the manager to the assets of the list.</summary>
        public void AplicaResponsavelAosBens(int idResponsavel, List<int> idsInventario, string utilizador)
        {
            foreach (var ids in idsInventario.GetSplittedList(1000))
                SQL.X(BdItem.InventarioBd, "UPDATE I_Inventario SET Fk_Responsavel = @Resp, ModifiedOn = @Agora WHERE Pk_Inventario IN " + Utils.BuildIN(ids),
                    SQL.Parameter("Resp", idResponsavel), SQL.Parameter("Agora", DateTime.Now));
        }

        /// <summary>The keys of the assets of ids, or of every asset when ids is null or empty.</summary>
        private static List<int> IdsInventario(List<int> ids)
        {
            if (ids != null && ids.Count > 0)
                return ids;
            return SQL.Q(BdItem.InventarioBd, "SELECT Pk_Inventario FROM I_Inventario ORDER BY NumInventario").ColumnAsList<int>(I_Inventario.Columns.Pk_Inventario);
        }
    }
}
