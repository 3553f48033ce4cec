using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dradetix.Models;
using InovarMais.Core;
using InovarMais.Core.Extensions.Collections;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using InvDAL.DAL;
using InvDAL.Dto;

namespace Dradetix.Services
{
    /// <summary>
    /// The data of the maps: the depreciation map (ficha de amortizações) of a year or of a year up
    /// to a month, the map of inventoried assets (F4), the net value of the assets, the quantities
    /// sheet, and what the identification sheets of many assets read at once. Every figure comes
    /// from each asset's depreciation schedule as the register shows it: the saved lines, or the
    /// schedule worked out up to the map's date.
    /// </summary>
    public partial class MapasService
    {
        #region Depreciation map and F4 map

        /// <summary>
        /// The depreciation map of a year before 2016 (yearly depreciation): one line per asset held
        /// during the year. Tipo picks the value changes shown: 1 increases, 2 decreases, 0 both (net).
        /// Nent, ClassPatri (start of the patrimonial classification) and NumInv filter (0 or "": all).
        /// </summary>
        public List<CFAmort> FichaAmortizacoes(int Ano, int Tipo, int Nent, string ClassPatri, int NumInv)
        {
            return FichaAmortizacoes(Ano, 12, Tipo, Nent, ClassPatri, NumInv, false);
        }

        /// <summary>
        /// The depreciation map of a year from 2016 (monthly depreciation) up to the end of month Mes:
        /// the year's depreciation is that of January to Mes. Filters as in FichaAmortizacoes.
        /// </summary>
        public List<CFAmort> FichaAmortizacoesMensal(int Ano, int Mes, int Tipo, int Nent, string ClassPatri, int NumInv)
        {
            return FichaAmortizacoes(Ano, Mes, Tipo, Nent, ClassPatri, NumInv, true);
        }

        private List<CFAmort> FichaAmortizacoes(int Ano, int Mes, int Tipo, int Nent, string ClassPatri, int NumInv, bool Mensal)
        {
            var inicio = new DateTime(Ano, 1, 1);
            var fim = new DateTime(Ano, Mes, DateTime.DaysInMonth(Ano, Mes));
            var classes = CarregaClassificacaoInventario();
            var atividades = DevDcNomesAtividades();
            var codigosAq = new InventarioService().DevDcCodigoAquisicao();
            var lista = new List<CFAmort>();
            foreach (CInventario inv in BensComAmortizacoes(inicio, fim, Nent, ClassPatri, NumInv))
            {
                var cl = classes.Try(inv.Fk_ClassificacaoInventario, new CClassificacao());
                var ultima = inv.GetUltimaLinhaAmortizacaoInferiorIgualData(fim);
                double anteriores = SomaAmortizacoes(inv, DateTime.MinValue, inicio.AddDays(-1));
                double doAno = SomaAmortizacoes(inv, inicio, fim);
                double variacao = Mensal ? (double)inv.GetValorVariacaoDoAnoMes(Ano, Mes, Tipo) : inv.GetValorVariacaoDoAno(Ano, Tipo);
                double atualizado = inv.Aquisicao.Valor + (Mensal ? (double)inv.GetValorVariacaoDoAnoMes(Ano, Mes, 0) : inv.GetValorVariacaoDoAno(Ano, 0));
                // The yearly schedule has a line on 31 December of each year of life; a year ended by
                // a disposal has none, and then the last line before the end tells the life left.
                int vida = Mensal ? -1 : inv.GetVidaEsperadaAno(Ano);
                if (vida < 0)
                    vida = ultima != null ? ultima.VidaUtil : 0;
                lista.Add(new CFAmort
                {
                    CodActividade = atividades.Try(inv.Fk_Actividade, ""),
                    Classe = cl.Classe ?? "",
                    TipoBem = cl.Tipo ?? "",
                    Bem = cl.Bem ?? "",
                    NumInventario = inv.NumInventario,
                    Descricao = inv.Nome,
                    DataFatoPatrimonial = inv.Data,
                    TipoAquisicao = codigosAq.Try(inv.Aquisicao.Fk_CodAquisicao, ""),
                    ValorAquisicao = Utils.Arrendonda2casas(inv.Aquisicao.Valor),
                    TipoVariacao = Mensal ? inv.GetTipoVariacaoDoAnoMes(Ano, Mes) : inv.GetTipoVariacaoDoAno(Ano),
                    ValorVariacao = Utils.Arrendonda2casas(variacao),
                    ValorActualizado = Utils.Arrendonda2casas(atualizado),
                    VidaEsperada = vida,
                    AmortAnosAnteriores = Mensal ? anteriores : Utils.Arrendonda2casas(inv.GetAmortizacaoDeAnosAnteriores(Ano)),
                    AmortTaxas = ultima != null ? ultima.Taxa : 0,
                    AmortDoAno = doAno,
                    AmortAcumulados = Utils.Arrendonda2casas(anteriores + doAno),
                    ValorLiquido = ultima != null ? Utils.Arrendonda2casas(ultima.ValorLiquido) : Utils.Arrendonda2casas(atualizado),
                    ContaPat = inv.Cpatrimonial ?? "",
                    ContaSNC = inv.ContaSNC ?? ""
                });
            }
            return lista;
        }

        /// <summary>
        /// The map of inventoried assets (F4) of the year: one line per asset held during the year,
        /// in order of classification and number. Gross values are the acquisition value with the
        /// increases less the decreases; the net value is the schedule's. An asset disposed of in the
        /// year leaves with its net value then (Abates) and the depreciation accumulated on it
        /// (Amort. acumuladas), and ends the year at 0. So the final gross value is the initial one
        /// plus the increases less the decreases in value, the disposal and its accumulated
        /// depreciation; the final net value is the initial one plus the increases less the total of
        /// the decreases (the year's depreciation, the disposal and the decreases in value).
        /// </summary>
        public List<CFBensInv> ListaInventarioMapaSintese(int Ano)
        {
            var inicio = new DateTime(Ano, 1, 1);
            var fim = new DateTime(Ano, 12, 31);
            var fimAnterior = inicio.AddDays(-1);
            var classes = CarregaClassificacaoInventario();
            var lista = new List<CFBensInv>();
            foreach (CInventario inv in BensComAmortizacoes(inicio, fim, 0, "", 0))
            {
                var cl = classes.Try(inv.Fk_ClassificacaoInventario, new CClassificacao());
                var b = new CFBensInv { Classe = cl.Classe ?? "", TipoBem = cl.Tipo ?? "", Bem = cl.Bem ?? "", Descricao = inv.Nome, NumInventario = inv.NumInventario };
                if (inv.Data.Date < inicio)
                {
                    b.PatrimonioInicialBruto = Utils.Arrendonda2casas(inv.Aquisicao.Valor + inv.GetValorVariacaoDoAno(Ano - 1, 0));
                    var li = inv.GetUltimaLinhaAmortizacaoInferiorIgualData(fimAnterior);
                    b.PatrimonioInicialLiquido = li != null ? Utils.Arrendonda2casas(li.ValorLiquido) : b.PatrimonioInicialBruto;
                }
                else
                    b.AcresAquisicoes = Utils.Arrendonda2casas(inv.Aquisicao.Valor);
                var alteracoes = inv.LstAlteracao.FindAll(x => x.Data.Date >= inicio && x.Data.Date <= fim);
                b.AcresReavalicoes = Utils.Arrendonda2casas(alteracoes.Where(x => x.CodigoAlteracao.IsIn("AV", "VE")).Sum(x => x.ValorAlteracao));
                b.AcresGrandesReparacoes = Utils.Arrendonda2casas(alteracoes.Where(x => x.CodigoAlteracao == "GR").Sum(x => x.ValorAlteracao));
                b.DiminDesvalorizacoes = Utils.Arrendonda2casas(alteracoes.Where(x => x.CodigoAlteracao == "DE").Sum(x => x.ValorAlteracao));
                b.AcresTotal = Utils.Arrendonda2casas(b.AcresAquisicoes + b.AcresReavalicoes + b.AcresGrandesReparacoes);
                b.DiminAmortExercicio = SomaAmortizacoes(inv, inicio, fim);
                double bruto = Utils.Arrendonda2casas(b.PatrimonioInicialBruto + b.AcresTotal - b.DiminDesvalorizacoes);
                if (inv.TemAbate && inv.Abate.Data.Date <= fim)
                {
                    var la = inv.GetUltimaLinhaAmortizacaoInferiorIgualData(inv.Abate.Data.Date);
                    b.DiminAbates = la != null ? Utils.Arrendonda2casas(la.ValorLiquido) : bruto;
                    b.DiminAmortAcumul = Utils.Arrendonda2casas(bruto - b.DiminAbates);
                }
                else
                {
                    b.PatriFinalBruto = bruto;
                    var lf = inv.GetUltimaLinhaAmortizacaoInferiorIgualData(fim);
                    b.PatriFinalLiquido = lf != null ? Utils.Arrendonda2casas(lf.ValorLiquido) : bruto;
                }
                b.DiminTotal = Utils.Arrendonda2casas(b.DiminAmortExercicio + b.DiminAbates + b.DiminDesvalorizacoes);
                b.VarPatriFinalBruto = Utils.Arrendonda2casas(b.PatriFinalBruto - b.PatrimonioInicialBruto);
                b.VarPatriLiquido = Utils.Arrendonda2casas(b.PatriFinalLiquido - b.PatrimonioInicialLiquido);
                lista.Add(b);
            }
            return lista.OrderBy(x => x.Classe).ThenBy(x => x.TipoBem).ThenBy(x => x.Bem).ThenBy(x => x.NumInventario).ToList();
        }

        /// <summary>
        /// The assets held at some time from Inicio to Fim (acquired by Fim and not disposed of before
        /// Inicio), of the entity (its own, else its building's), whose patrimonial classification
        /// starts with ClassPatri and with inventory number NumInv (0 or "": any), in order of number;
        /// each with its value changes and its schedule: the saved lines, or worked out up to Fim.
        /// </summary>
        private List<CInventario> BensComAmortizacoes(DateTime Inicio, DateTime Fim, int Nent, string ClassPatri, int NumInv)
        {
            ClassPatri = (ClassPatri ?? "").Trim();
            DataTable dt = SQL.Q(BdItem.Inventario,
                "SELECT I_Inventario.Pk_Inventario FROM I_Inventario " +
                "LEFT JOIN I_Edificio ON I_Edificio.PK_Edificio = I_Inventario.FK_Edificio " +
                "LEFT JOIN I_InventarioAbate ON I_InventarioAbate.Fk_Inventario = I_Inventario.Pk_Inventario AND I_InventarioAbate.Fk_CodAbate > 0 " +
                "WHERE I_Inventario.Data < @DepoisFim AND (I_InventarioAbate.Data IS NULL OR I_InventarioAbate.Data >= @Inicio) " +
                "AND (@Ent = 0 OR COALESCE(NULLIF(I_Inventario.Fk_Entidade, 0), I_Edificio.Fk_Entidade) = @Ent) " +
                "AND (@Num = 0 OR I_Inventario.NumInventario = @Num) " +
                "AND (@Todas = 1 OR I_Inventario.ClassificacaoPatrimonial LIKE @Classe) " +
                "ORDER BY I_Inventario.NumInventario, I_Inventario.Pk_Inventario",
                SQL.Parameter("DepoisFim", Fim.Date.AddDays(1)), SQL.Parameter("Inicio", Inicio.Date), SQL.Parameter("Ent", Nent),
                SQL.Parameter("Num", NumInv), SQL.Parameter("Todas", ClassPatri == "" ? 1 : 0), SQL.Parameter("Classe", ClassPatri + "%"));
            List<int> ids = dt.ColumnAsList<int>(I_Inventario.Columns.Pk_Inventario);
            if (ids.Count == 0)
                return new List<CInventario>();
            return new InvService().CarregaInventario(true, Fim, false, false, false, ids);
        }

        /// <summary>The depreciation charged on the asset's schedule lines dated from De to Ate (days), to the cent.</summary>
        private static double SomaAmortizacoes(CInventario inv, DateTime De, DateTime Ate)
        {
            return Utils.Arrendonda2casas((inv.LstAmortizacao ?? new List<CAmortizacaoInventario>())
                .Where(x => x.Data.Date >= De.Date && x.Data.Date <= Ate.Date).Sum(x => x.ValorAmortizacao));
        }

        #endregion

        #region Net value of the assets and the F3 map against the accounting

        /// <summary>
        /// The assets held at the end of the month (acquired by then, not disposed of by then) as an
        /// .xls sheet: each one's gross value, accumulated depreciation and net value, and the totals.
        /// </summary>
        public byte[] GetValorLiquidoDosBens(int Ano, int Mes)
        {
            var fim = new DateTime(Ano, Mes, DateTime.DaysInMonth(Ano, Mes));
            var linhas = new List<object[]>();
            double tBruto = 0, tAmort = 0, tLiquido = 0;
            foreach (CInventario inv in BensComAmortizacoes(fim.AddDays(1), fim, 0, "", 0))
            {
                double bruto = Utils.Arrendonda2casas(inv.Aquisicao.Valor + (double)inv.GetValorVariacaoDoAnoMes(Ano, Mes, 0));
                double amort = SomaAmortizacoes(inv, DateTime.MinValue, fim);
                var ultima = inv.GetUltimaLinhaAmortizacaoInferiorIgualData(fim);
                double liquido = ultima != null ? Utils.Arrendonda2casas(ultima.ValorLiquido) : bruto;
                tBruto += bruto;
                tAmort += amort;
                tLiquido += liquido;
                linhas.Add(new object[] { inv.NumInventario, inv.Nome, inv.Classificacao ?? "", inv.Cpatrimonial ?? "", inv.ContaSNC ?? "",
                    inv.Data.ToString("dd-MM-yyyy"), bruto, amort, liquido });
            }
            linhas.Add(new object[] { "", "Total", "", "", "", "", Utils.Arrendonda2casas(tBruto), Utils.Arrendonda2casas(tAmort), Utils.Arrendonda2casas(tLiquido) });
            return Utils.CriaFolhaExcel("Valor Líquido " + Mes.ToString("00") + "-" + Ano, new[] { "Nº Inventário", "Designação", "Classificação", "Cl. Patrimonial",
                "Conta SNC", "Data Aquisição", "Valor Bruto", "Amort. Acumuladas", "Valor Líquido" }, linhas);
        }

        /// <summary>
        /// The months of the year in which an asset's depreciation in the inventory (the F3 map)
        /// differs from the accounting's, as an .xls sheet (only the header when there is none, or no
        /// accounting).
        /// </summary>
        public byte[] GetMapaExcelDiferencaEntreMapaF3_Contabilidade(int Ano)
        {
            var linhas = new NotificacoesService().ValidaDiferencaEntreMapaF3_Contabilidade(Ano).Select(x => new object[] { x.Ano, x.Mes, x.NumInv,
                x.ContaPat ?? "", x.ContaSNC ?? "", x.AmortInventario, x.AmortContabilidade, Utils.Arrendonda2casas(x.AmortInventario - x.AmortContabilidade), x.Msg }).ToList();
            return Utils.CriaFolhaExcel("Diferenças " + Ano, new[] { "Ano", "Mês", "Nº Inventário", "Cl. Patrimonial", "Conta SNC", "Amort. Inventário",
                "Amort. Contabilidade", "Diferença", "Observação" }, linhas);
        }

        #endregion

        #region Quantities sheet and the identification sheets

        /// <summary>
        /// The assets not disposed of in the entity, building, floor and room (0: any), counted by
        /// name, location and classification: QuantidadeExistente is how many there are.
        /// </summary>
        public List<CInventario> CriarMapaBensQuantidades(int IdEntidade, int IdEdificio, int IdPiso, int IdSala)
        {
            DataTable dt = SQL.Q(BdItem.Inventario,
                "SELECT I_Inventario.Nome, I_Inventario.Designacao, I_Edificio.Descricao AS Edificio, I_Piso.Descricao AS Piso, I_Sala.Descricao AS Sala " +
                "FROM I_Inventario " +
                "LEFT JOIN I_Edificio ON I_Edificio.PK_Edificio = I_Inventario.FK_Edificio " +
                "LEFT JOIN I_Piso ON I_Piso.PK_Piso = I_Inventario.FK_Piso " +
                "LEFT JOIN I_Sala ON I_Sala.PK_Sala = I_Inventario.FK_Sala " +
                "WHERE NOT EXISTS (SELECT 1 FROM I_InventarioAbate WHERE I_InventarioAbate.Fk_Inventario = I_Inventario.Pk_Inventario AND I_InventarioAbate.Fk_CodAbate > 0) " +
                "AND (@Ent = 0 OR COALESCE(NULLIF(I_Inventario.Fk_Entidade, 0), I_Edificio.Fk_Entidade) = @Ent) " +
                "AND (@Ed = 0 OR I_Inventario.FK_Edificio = @Ed) AND (@Piso = 0 OR I_Inventario.FK_Piso = @Piso) AND (@Sala = 0 OR I_Inventario.FK_Sala = @Sala) " +
                "ORDER BY I_Inventario.NumInventario",
                SQL.Parameter("Ent", IdEntidade), SQL.Parameter("Ed", IdEdificio), SQL.Parameter("Piso", IdPiso), SQL.Parameter("Sala", IdSala));
            return dt.Rows.Cast<DataRow>().Select(r => new
            {
                Classificacao = r.Try("Designacao", ""),
                Nome = r.Try("Nome", "") == "" ? r.Try("Designacao", "") : r.Try("Nome", ""),
                Localizacao = DTOInventario.ControiNomeLocalizacao("", r.Try("Edificio", ""), r.Try("Piso", ""), r.Try("Sala", ""))
            }).GroupBy(x => x).Select(g => new CInventario
            {
                Nome = g.Key.Nome,
                Classificacao = g.Key.Classificacao,
                Localizacao = g.Key.Localizacao,
                QuantidadeExistente = g.Count()
            }).ToList();
        }

        /// <summary>
        /// The assets of the entity, building, floor and room (0: any), held during the year Ano
        /// (acquired by its end, not disposed of before it; 0: any year), in order of number.
        /// </summary>
        public List<CInventario> DevInventarioLocalizacao(int IdEntidade, int IdEdificio, int IdPiso, int IdSala, int Ano)
        {
            DataTable dt = SQL.Q(BdItem.Inventario,
                "SELECT I_Inventario.* FROM I_Inventario " +
                "LEFT JOIN I_Edificio ON I_Edificio.PK_Edificio = I_Inventario.FK_Edificio " +
                "LEFT JOIN I_InventarioAbate ON I_InventarioAbate.Fk_Inventario = I_Inventario.Pk_Inventario AND I_InventarioAbate.Fk_CodAbate > 0 " +
                "WHERE (@Ent = 0 OR COALESCE(NULLIF(I_Inventario.Fk_Entidade, 0), I_Edificio.Fk_Entidade) = @Ent) " +
                "AND (@Ed = 0 OR I_Inventario.FK_Edificio = @Ed) AND (@Piso = 0 OR I_Inventario.FK_Piso = @Piso) AND (@Sala = 0 OR I_Inventario.FK_Sala = @Sala) " +
                "AND (@Ano = 0 OR (I_Inventario.Data < @DepoisAno AND (I_InventarioAbate.Data IS NULL OR I_InventarioAbate.Data >= @InicioAno))) " +
                "ORDER BY I_Inventario.NumInventario, I_Inventario.Pk_Inventario",
                SQL.Parameter("Ent", IdEntidade), SQL.Parameter("Ed", IdEdificio), SQL.Parameter("Piso", IdPiso), SQL.Parameter("Sala", IdSala),
                SQL.Parameter("Ano", Ano), SQL.Parameter("DepoisAno", new DateTime(Math.Max(Ano, 1) + 1, 1, 1)), SQL.Parameter("InicioAno", new DateTime(Math.Max(Ano, 1), 1, 1)));
            return dt.Rows.Cast<DataRow>().Select(r => new CInventario(r)).ToList();
        }

        /// <summary>
        /// What the depreciation schedules of every asset are worked out from, read once: the
        /// depreciation settings and acquisitions by asset, the value changes and disposals dated up
        /// to Ate, and the codes of changes, disposals and acquisitions.
        /// </summary>
        public CDadosAmortizacao CarregaDadosParaAmortizacao(DateTime Ate)
        {
            var invS = new InventarioService();
            var aquisicoes = new Dictionary<int, CInventarioAquisicao>();
            foreach (DataRow r in SQL.Q(BdItem.Inventario, "SELECT * FROM I_InventarioAquisicao ORDER BY Pk_InventarioAquisicao").Rows)
            {
                int pk = r.Try(I_InventarioAquisicao.Columns.Fk_Inventario, 0);
                if (aquisicoes.ContainsKey(pk))
                    continue;
                aquisicoes.Add(pk, new CInventarioAquisicao
                {
                    Pk_InventarioAquisicao = r.Try(I_InventarioAquisicao.Columns.Pk_InventarioAquisicao, 0),
                    Fk_Inventario = pk,
                    Fk_CodAquisicao = r.Try(I_InventarioAquisicao.Columns.Fk_CodAquisicao, 0),
                    Fk_TipoDespesaAquisicao = r.Try(I_InventarioAquisicao.Columns.Fk_TipoDespesaAquisicao, 0),
                    Valor = r.Try(I_InventarioAquisicao.Columns.Valor, 0.0),
                    ValorContrato = r.Try(I_InventarioAquisicao.Columns.ValorContrato, 0.0),
                    NumeroRendas = r.Try(I_InventarioAquisicao.Columns.NumeroRendas, 0),
                    DataInicio = r.Try(I_InventarioAquisicao.Columns.DataInicio, new DateTime(1900, 1, 1)),
                    DataTermo = r.Try(I_InventarioAquisicao.Columns.DataTermo, new DateTime(1900, 1, 1)),
                    ValorRenda = r.Try(I_InventarioAquisicao.Columns.ValorRenda, 0.0),
                    ValorResidual = r.Try(I_InventarioAquisicao.Columns.ValorResidual, 0.0),
                    OpcaoCompra = r.Try(I_InventarioAquisicao.Columns.OpcaoCompra, 0) == 1
                });
            }
            return new CDadosAmortizacao
            {
                DicAmortizacoes = new InvService().DevDcAmortizacoes(),
                LstAlteracoes = DevListaAlteracoes(0, Ate),
                LstAbates = DevListaAbates(Ate),
                DicAquisicao = aquisicoes,
                DicCodAl = invS.DevDcCodigoAlteracao(),
                DicCodAbates = invS.DevDcCodigoAbate(),
                DicCodAq = invS.DevDcCodigoAquisicao()
            };
        }

        /// <summary>Every classification, by key.</summary>
        public Dictionary<int, CClassificacao> CarregaClassificacaoInventario()
        {
            var dc = new Dictionary<int, CClassificacao>();
            foreach (I_ClassificacaoInventario c in new InventarioService().CarregaClassificacaoInventario())
                dc[c.Pk_ClassificacaoInventario] = new CClassificacao(c);
            return dc;
        }

        /// <summary>The names of the acquisition codes, by key.</summary>
        public Dictionary<int, string> DevDcNomesAquisicao()
        {
            return InventarioService.DevDcNomes("SELECT Pk_CodAquisicao AS Pk, Designacao AS Nome FROM I_CodAquisicao");
        }

        /// <summary>The suppliers' names, by key.</summary>
        public Dictionary<int, string> DevDcNomesFornecedores()
        {
            return InventarioService.DevDcNomes("SELECT Pk_Fornecedor AS Pk, Nome FROM I_Fornecedor");
        }

        /// <summary>The names of the disposal codes, by key.</summary>
        public Dictionary<int, string> DevDcNomesAbate()
        {
            return InventarioService.DevDcNomes("SELECT Pk_CodAbate AS Pk, Designacao AS Nome FROM I_CodAbate");
        }

        /// <summary>The floors' names, by key.</summary>
        public Dictionary<int, string> DevDcNomesPisos()
        {
            return InventarioService.DevDcNomes("SELECT PK_Piso AS Pk, Descricao AS Nome FROM I_Piso");
        }

        /// <summary>The rooms' names, by key.</summary>
        public Dictionary<int, string> DevDcNomesSalas()
        {
            return InventarioService.DevDcNomes("SELECT PK_Sala AS Pk, Descricao AS Nome FROM I_Sala");
        }

        /// <summary>The buildings (name and entity), by key.</summary>
        public Dictionary<int, CEdificio> DevDcNomesEdificios()
        {
            var dc = new Dictionary<int, CEdificio>();
            foreach (DataRow r in SQL.Q(BdItem.Inventario, "SELECT PK_Edificio, Descricao, Fk_Entidade FROM I_Edificio").Rows)
            {
                var e = new CEdificio { PK_Edificio = r.Try("PK_Edificio", 0), Descricao = r.Try("Descricao", ""), FK_Entidade = r.Try("Fk_Entidade", 0) };
                dc[e.PK_Edificio] = e;
            }
            return dc;
        }

        /// <summary>Each asset's disposal record (with or without a disposal code), by asset.</summary>
        public Dictionary<int, CInventarioAbate> DevDcInventarioAbate()
        {
            var dc = new Dictionary<int, CInventarioAbate>();
            foreach (DataRow r in SQL.Q(BdItem.Inventario, "SELECT * FROM I_InventarioAbate ORDER BY Pk_InventarioAbate").Rows)
            {
                int pk = r.Try(I_InventarioAbate.Columns.Fk_Inventario, 0);
                if (dc.ContainsKey(pk))
                    continue;
                dc.Add(pk, new CInventarioAbate
                {
                    Pk_InventarioAbate = r.Try(I_InventarioAbate.Columns.Pk_InventarioAbate, 0),
                    Fk_Inventario = pk,
                    Fk_CodAbate = r.Try(I_InventarioAbate.Columns.Fk_CodAbate, 0),
                    Data = r.Try(I_InventarioAbate.Columns.Data, new DateTime(1900, 1, 1)),
                    Receita = r.Try(I_InventarioAbate.Columns.Receita, 0.0),
                    ClassificacaoReceita = r.Try(I_InventarioAbate.Columns.ClassificacaoReceita, ""),
                    Fk_MotivoAbate = r.Try(I_InventarioAbate.Columns.Fk_MotivoAbate, 0)
                });
            }
            return dc;
        }

        #endregion
    }
}
