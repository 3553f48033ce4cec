using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Dradetix.Models;
using InovarMais.Core;
using InovarMais.Core.Extensions.Collections;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using InovarMais.Reporting;
using InvDAL.DAL;
using Nancy;
using Relatorios.Inventario;

namespace Dradetix.Services
{
    /// <summary>
    /// The program's own documents of the maps: the values per account, the disposal proposal and
    /// records, the acquisition record, the list of the assets at a location and the acquisitions
    /// of a year (PDF, through the report renderer's RelatorioGenerico), and the data-quality
    /// exports (.xls). Amounts go with two decimals.
    /// </summary>
    public partial class ImprimirService
    {
        private static readonly CultureInfo Pt = CultureInfo.GetCultureInfo("pt-PT");

        private static string Valor(double v)
        {
            return v.ToString("#,##0.00", Pt);
        }

        /// <summary>A document headed by the school's name.</summary>
        private static RelatorioGenerico Documento(string titulo, bool paisagem)
        {
            var rel = new RelatorioGenerico(titulo) { Paisagem = paisagem };
            rel.AdicionaCampo("Escola", new InventarioService().CarregaConfiguracoes().NomeEscola ?? "");
            return rel;
        }

        #region Values per account

        /// <summary>
        /// The value and accumulated depreciation per account (SNC accounts with contasSNC, else the
        /// patrimonial ones), with the net value, the number of assets and the totals, as a PDF; null
        /// when there is no line.
        /// </summary>
        public byte[] GeraMapaValoresContasPatrimonial(List<CSaldosIniciais> Lista, bool ContasSNC)
        {
            var linhas = LinhasValoresContas(Lista);
            if (linhas == null)
                return null;
            var rel = Documento(ContasSNC ? "Mapa de Valores por Conta Financeira (SNC)" : "Mapa de Valores por Conta Patrimonial", false);
            rel.AdicionaCampo("Ano", Lista[0].AnoEconomico.ToString());
            rel.Colunas.AddRange(new[] { "Conta", "Descrição", "Nº Bens", "Valor", "Amortizações Acumuladas", "Valor Líquido" });
            rel.ColunasNumericas.AddRange(new[] { 2, 3, 4, 5 });
            foreach (var l in linhas)
                rel.Linhas.Add(new[] { (string)l[0], (string)l[1], l[2].ToString(), Valor((double)l[3]), Valor((double)l[4]), Valor((double)l[5]) });
            return rel.ToPDF();
        }

        /// <summary>The same map as an .xls sheet; null when there is no line.</summary>
        public byte[] GeraMapaValoresContasPatrimonialExcel(List<CSaldosIniciais> Lista, bool ContasSNC)
        {
            var linhas = LinhasValoresContas(Lista);
            if (linhas == null)
                return null;
            return Utils.CriaFolhaExcel(ContasSNC ? "Contas Financeiras" : "Contas Patrimoniais",
                new[] { "Conta", "Descrição", "Nº Bens", "Valor", "Amortizações Acumuladas", "Valor Líquido" }, linhas);
        }

        /// <summary>One row per account in account order ({conta, descrição, nº, valor, amortizações, líquido}), then the totals; null for no line.</summary>
        private static List<object[]> LinhasValoresContas(List<CSaldosIniciais> Lista)
        {
            if (Lista == null || Lista.Count == 0)
                return null;
            var linhas = Lista.GroupBy(x => x.CodigoConta ?? "").OrderBy(g => g.Key).Select(g =>
            {
                double valor = Utils.Arrendonda2casas(g.Sum(x => x.Valor)), amort = Utils.Arrendonda2casas(g.Sum(x => x.ValorAmortizacao));
                return new object[] { g.Key, g.First().DescricaoConta ?? "", g.Count(), valor, amort, Utils.Arrendonda2casas(valor - amort) };
            }).ToList();
            double tv = Utils.Arrendonda2casas(linhas.Sum(x => (double)x[3])), ta = Utils.Arrendonda2casas(linhas.Sum(x => (double)x[4]));
            linhas.Add(new object[] { "Total", "", Lista.Count, tv, ta, Utils.Arrendonda2casas(tv - ta) });
            return linhas;
        }

        #endregion

        #region Disposal and acquisition records

        /// <summary>The asset with its acquisition, disposal, names and schedule up to today; 400 when there is none.</summary>
        private static CInventario Bem(int IdInventario)
        {
            var inv = new InvService().CarregaInventario(IdInventario, true, DateTime.Today, false);
            if (inv.Pk_Inventario == 0)
                throw new DradetixAppException(HttpStatusCode.BadRequest, "O Bem não existe");
            return inv;
        }

        /// <summary>The lines that identify the asset on its records.</summary>
        private static void IdentificacaoBem(RelatorioGenerico rel, CInventario inv)
        {
            rel.AdicionaCampo("Nº de Inventário", inv.NumInventario.ToString());
            rel.AdicionaCampo("Designação", inv.Nome);
            rel.AdicionaCampo("Classificação", inv.Classificacao ?? "");
            rel.AdicionaCampo("Cl. Patrimonial", inv.Cpatrimonial ?? "");
            rel.AdicionaCampo("Conta SNC", inv.ContaSNC ?? "");
            rel.AdicionaCampo("Localização", NomeLocalizacao(inv));
            rel.AdicionaCampo("Data de Aquisição", inv.Data.ToString("dd-MM-yyyy"));
            rel.AdicionaCampo("Valor de Aquisição", Valor(inv.Aquisicao.Valor));
        }

        private static string NomeLocalizacao(CInventario inv)
        {
            return InvDAL.Dto.DTOInventario.ControiNomeLocalizacao(inv.NomeEntidade, inv.NomeEdificio, inv.NomePiso, inv.NomeSala);
        }

        private static void Assinaturas(RelatorioGenerico rel, params string[] quem)
        {
            rel.AdicionaCampo("", "");
            foreach (var q in quem)
                rel.AdicionaCampo(q, "______________________________");
            rel.AdicionaCampo("Data", "____ / ____ / ________");
        }

        /// <summary>
        /// The proposal to dispose of the asset: what it is, its value and its net value today (or at
        /// its disposal), and the disposal's type and reason when one is recorded.
        /// </summary>
        public byte[] ImprimePropostaAbate(int IdInventario)
        {
            var inv = Bem(IdInventario);
            var rel = Documento("Proposta de Abate", false);
            IdentificacaoBem(rel, inv);
            var ultima = inv.GetUltimaLinhaAmortizacaoInferiorIgualData(DateTime.Today);
            rel.AdicionaCampo("Valor Líquido Atual", Valor(ultima != null ? ultima.ValorLiquido : inv.Aquisicao.Valor));
            if (inv.TemAbate)
            {
                rel.AdicionaCampo("Tipo de Abate", new InventarioService().DevolveNomeAbate(inv.Abate.Fk_CodAbate));
                rel.AdicionaCampo("Motivo", new InventarioService().DevDcMotivosAbate().Try(inv.Abate.Fk_MotivoAbate, ""));
            }
            rel.AdicionaCampo("", "Propõe-se o abate do bem acima identificado.");
            Assinaturas(rel, "O Responsável", "O Diretor");
            return rel.ToPDF();
        }

        /// <summary>
        /// The record of the asset's disposal: what it is, the disposal's date, type, reason, revenue
        /// and its classification, and the net value at the disposal; 400 when none is recorded.
        /// </summary>
        public byte[] ImprimeAutoAbate(int IdInventario)
        {
            var inv = Bem(IdInventario);
            if (!inv.TemAbate)
                throw new DradetixAppException(HttpStatusCode.BadRequest, "O Bem não tem abate registado");
            var rel = Documento("Auto de Abate", false);
            IdentificacaoBem(rel, inv);
            var invS = new InventarioService();
            var ultima = inv.GetUltimaLinhaAmortizacaoInferiorIgualData(inv.Abate.Data.Date);
            rel.AdicionaCampo("Data do Abate", inv.Abate.Data.ToString("dd-MM-yyyy"));
            rel.AdicionaCampo("Tipo de Abate", invS.DevolveNomeAbate(inv.Abate.Fk_CodAbate));
            rel.AdicionaCampo("Motivo", invS.DevDcMotivosAbate().Try(inv.Abate.Fk_MotivoAbate, ""));
            rel.AdicionaCampo("Receita", Valor(inv.Abate.Receita));
            rel.AdicionaCampo("Classificação da Receita", inv.Abate.ClassificacaoReceita ?? "");
            rel.AdicionaCampo("Valor Líquido no Abate", Valor(ultima != null ? ultima.ValorLiquido : inv.Aquisicao.Valor));
            rel.AdicionaCampo("", "Certifica-se o abate do bem acima identificado.");
            Assinaturas(rel, "O Responsável", "O Diretor");
            return rel.ToPDF();
        }

        /// <summary>The record of the asset's acquisition: what it is, how, from whom and for how much, and where it went.</summary>
        public byte[] ImprimeAutoAquisicao(int IdInventario)
        {
            var inv = Bem(IdInventario);
            var invS = new InventarioService();
            var rel = Documento("Auto de Aquisição", false);
            IdentificacaoBem(rel, inv);
            rel.AdicionaCampo("Tipo de Aquisição", invS.DevolveNomeAquisicao(inv.Aquisicao.Fk_CodAquisicao));
            rel.AdicionaCampo("Tipo de Despesa", new I_TipoDespesaAquisicao(inv.Aquisicao.Fk_TipoDespesaAquisicao).Descricao ?? "");
            rel.AdicionaCampo("Fornecedor", inv.NomeFornecedor ?? "");
            rel.AdicionaCampo("Nº da Fatura", inv.NumFactura ?? "");
            rel.AdicionaCampo("Requisição Oficial", inv.NumRequisicaoOficial ?? "");
            rel.AdicionaCampo("Responsável", inv.NomeResponsavel ?? "");
            rel.AdicionaCampo("", "Certifica-se a receção e a entrada no inventário do bem acima identificado.");
            Assinaturas(rel, "O Responsável", "O Diretor");
            return rel.ToPDF();
        }

        #endregion

        #region Lists of assets

        /// <summary>
        /// The assets at the location, not disposed of: the entity, building, floor and room (0: any),
        /// in order of number, as a PDF.
        /// </summary>
        public byte[] GeraMapaRelacaoBens(int IdEntidade, int IdEdificio, int IdPiso, int IdSala)
        {
            DataTable dt = SQL.Q(BdItem.Inventario,
                "SELECT I_Inventario.NumInventario, I_Inventario.Nome, I_Inventario.Designacao, I_Inventario.Data, I_InventarioAquisicao.Valor, " +
                "I_Edificio.Descricao AS Edificio, I_Piso.Descricao AS Piso, I_Sala.Descricao AS Sala FROM I_Inventario " +
                "LEFT JOIN I_InventarioAquisicao ON I_InventarioAquisicao.Fk_Inventario = I_Inventario.Pk_Inventario " +
                "LEFT JOIN I_Edificio ON I_Edificio.PK_Edificio = I_Inventario.FK_Edificio " +
                "LEFT JOIN I_Piso ON I_Piso.PK_Piso = I_Inventario.FK_Piso " +
                "LEFT JOIN I_Sala ON I_Sala.PK_Sala = I_Inventario.FK_Sala " +
                "WHERE NOT EXISTS (SELECT 1 FROM I_InventarioAbate WHERE I_InventarioAbate.Fk_Inventario = I_Inventario.Pk_Inventario AND I_InventarioAbate.Fk_CodAbate > 0) " +
                "AND (@Ent = 0 OR COALESCE(NULLIF(I_Inventario.Fk_Entidade, 0), I_Edificio.Fk_Entidade) = @Ent) " +
                "AND (@Ed = 0 OR I_Inventario.FK_Edificio = @Ed) AND (@Piso = 0 OR I_Inventario.FK_Piso = @Piso) AND (@Sala = 0 OR I_Inventario.FK_Sala = @Sala) " +
                "ORDER BY I_Inventario.NumInventario",
                SQL.Parameter("Ent", IdEntidade), SQL.Parameter("Ed", IdEdificio), SQL.Parameter("Piso", IdPiso), SQL.Parameter("Sala", IdSala));
            var invS = new InventarioService();
            var rel = Documento("Relação de Bens", false);
            rel.AdicionaCampo("Entidade", IdEntidade > 0 ? invS.CarregaEntidadePorPk(IdEntidade).NomeEntidade ?? "" : "Todas");
            rel.AdicionaCampo("Edifício", IdEdificio > 0 ? invS.DevolveEdificio(IdEdificio).Descricao ?? "" : "Todos");
            rel.AdicionaCampo("Piso", IdPiso > 0 ? invS.DevolveNomePiso(IdPiso) : "Todos");
            rel.AdicionaCampo("Sala", IdSala > 0 ? invS.DevolveNomeSala(IdSala) : "Todas");
            rel.AdicionaCampo("Nº de Bens", dt.Rows.Count.ToString());
            rel.Colunas.AddRange(new[] { "Nº Inv.", "Designação", "Classificação", "Localização", "Data Aquisição", "Valor Aquisição" });
            rel.ColunasNumericas.AddRange(new[] { 0, 5 });
            foreach (DataRow r in dt.Rows)
                rel.Linhas.Add(new[] { r.Try("NumInventario", 0).ToString(), r.Try("Nome", ""), r.Try("Designacao", ""),
                    InvDAL.Dto.DTOInventario.ControiNomeLocalizacao("", r.Try("Edificio", ""), r.Try("Piso", ""), r.Try("Sala", "")),
                    r.Try("Data", DateTime.MinValue).ToString("dd-MM-yyyy"), Valor(r.Try("Valor", 0.0)) });
            return rel.ToPDF();
        }

        /// <summary>The assets acquired in the year (by their date), in date order, with their value and the total, as a PDF.</summary>
        public byte[] GeraMapaAquisicao(int Ano)
        {
            DataTable dt = SQL.Q(BdItem.Inventario,
                "SELECT I_Inventario.NumInventario, I_Inventario.Nome, I_Inventario.Designacao, I_Inventario.Data, I_Inventario.NumFactura, " +
                "I_InventarioAquisicao.Valor, I_CodAquisicao.Codigo, I_Fornecedor.Nome AS Fornecedor FROM I_Inventario " +
                "LEFT JOIN I_InventarioAquisicao ON I_InventarioAquisicao.Fk_Inventario = I_Inventario.Pk_Inventario " +
                "LEFT JOIN I_CodAquisicao ON I_CodAquisicao.Pk_CodAquisicao = I_InventarioAquisicao.Fk_CodAquisicao " +
                "LEFT JOIN I_Fornecedor ON I_Fornecedor.Pk_Fornecedor = I_Inventario.Fk_Fornecedor " +
                "WHERE I_Inventario.Data >= @Inicio AND I_Inventario.Data < @Fim ORDER BY I_Inventario.Data, I_Inventario.NumInventario",
                SQL.Parameter("Inicio", new DateTime(Ano, 1, 1)), SQL.Parameter("Fim", new DateTime(Ano + 1, 1, 1)));
            var rel = Documento("Mapa de Aquisição de Bens", true);
            rel.AdicionaCampo("Ano", Ano.ToString());
            rel.Colunas.AddRange(new[] { "Nº Inv.", "Data", "Designação", "Classificação", "Tipo Aquisição", "Fornecedor", "Nº Fatura", "Valor" });
            rel.ColunasNumericas.AddRange(new[] { 0, 7 });
            double total = 0;
            foreach (DataRow r in dt.Rows)
            {
                double v = r.Try("Valor", 0.0);
                total += v;
                rel.Linhas.Add(new[] { r.Try("NumInventario", 0).ToString(), r.Try("Data", DateTime.MinValue).ToString("dd-MM-yyyy"), r.Try("Nome", ""),
                    r.Try("Designacao", ""), r.Try("Codigo", ""), r.Try("Fornecedor", ""), r.Try("NumFactura", ""), Valor(v) });
            }
            rel.Linhas.Add(new[] { "", "", "Total", "", "", "", "", Valor(Utils.Arrendonda2casas(total)) });
            return rel.ToPDF();
        }

        #endregion

        #region Data-quality exports

        /// <summary>The assets without a classification of the catalogue (DRADETIX classification), as an .xls sheet.</summary>
        public byte[] ExportaExcelClassDRADETIXInvalidas()
        {
            DataTable dt = SQL.Q(BdItem.Inventario,
                "SELECT NumInventario, Nome, Designacao, Data FROM I_Inventario WHERE COALESCE(Fk_ClassificacaoInventario, 0) = 0 ORDER BY NumInventario");
            var linhas = dt.Rows.Cast<DataRow>().Select(r => new object[] { r.Try("NumInventario", 0), r.Try("Nome", ""), r.Try("Designacao", ""),
                r.Try("Data", DateTime.MinValue).ToString("dd-MM-yyyy") }).ToList();
            return Utils.CriaFolhaExcel("Classificações Inválidas", new[] { "Nº Inventário", "Designação", "Classificação", "Data Aquisição" }, linhas);
        }

        /// <summary>The assets from 2018 on whose SNC account is missing or not in the accounting's chart, as an .xls sheet.</summary>
        public byte[] ExportaExcelContasSNCInvalidas()
        {
            var linhas = new SNC.ContabilidadeSNC().GetBensComContaSNCInvalidas().Select(x => new object[] { x.Valor, x.ValorStr ?? "", x.Msg ?? "" }).ToList();
            return Utils.CriaFolhaExcel("Contas SNC Inválidas", new[] { "Nº Inventário", "Conta SNC", "Observação" }, linhas);
        }

        #endregion
    }
}
