/*
 * Reads and writes the asset data the accounting side works with: monthly acquisitions,
 * cost-centre lines per school year, and the month-end financial map of values and depreciation.
 * Cost-centre lines live in I_CentroCustos keyed by asset and school year; every read maps rows
 * through ParaCDadosAnalitica, and every write deletes the asset's lines of that year before
 * inserting the new set, so a save replaces rather than merges. GravaCentrosCustosBensLocal
 * applies GravaListaCentroCustos to each asset found at a location. GetDadosCentroCustos builds
 * its chart from GetContasAnaliticaContabilidade, and DevValoresAmortizacoesSaldosIniciais
 * combines the loaded inventory with account-class lookups.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ContabilidadeDAL.DALDTOs;
using Dradetix.Models;
using Dradetix.Services.SNC;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using InvDAL.DAL;

namespace Dradetix.Services
{
    public partial class ContabilidadeService
    {
        /// <summary>The assets acquired in the month (by their date), with their acquisition value and accounts.</summary>
        public List<CInventarioResumido> GetAquisicaoBens(int Ano, int Mes)
        {
            // The inner join drops assets with no acquisition row and repeats an asset once per
            // acquisition row it has. The month is tested on the asset's own Data. The left join
            // keeps an acquisition whose code row is missing, and its CodAquisicao is then read
            // with the default "".
            DataTable dt = SQL.Q(BdItem.Inventario,
                "SELECT I_Inventario.Pk_Inventario, I_Inventario.NumInventario, I_Inventario.Nome, I_Inventario.Data, I_Inventario.ClassificacaoPatrimonial, " +
                "I_Inventario.ContaSNC, I_Inventario.ClassificacaoEconomica, I_Inventario.RDF, I_InventarioAquisicao.Valor, " +
                "I_InventarioAquisicao.Fk_TipoDespesaAquisicao, I_CodAquisicao.Codigo " +
                "FROM I_Inventario INNER JOIN I_InventarioAquisicao ON I_InventarioAquisicao.Fk_Inventario = I_Inventario.Pk_Inventario " +
                "LEFT JOIN I_CodAquisicao ON I_CodAquisicao.Pk_CodAquisicao = I_InventarioAquisicao.Fk_CodAquisicao " +
                "WHERE YEAR(I_Inventario.Data) = @Ano AND MONTH(I_Inventario.Data) = @Mes ORDER BY I_Inventario.NumInventario",
                SQL.Parameter("Ano", Ano), SQL.Parameter("Mes", Mes));
            // Ano and Mes are copied from the arguments, not read from the row; Valor goes through
            // Utils.Arrendonda2casas.
            return dt.Rows.Cast<DataRow>().Select(r => new CInventarioResumido
            {
                IdInventario = r.Try(I_Inventario.Columns.Pk_Inventario, 0),
                NumInventario = r.Try(I_Inventario.Columns.NumInventario, 0),
                Nome = r.Try(I_Inventario.Columns.Nome, ""),
                Data = r.Try(I_Inventario.Columns.Data, DateTime.MinValue),
                Valor = Utils.Arrendonda2casas(r.Try(I_InventarioAquisicao.Columns.Valor, 0.0)),
                ClPatrimonial = r.Try(I_Inventario.Columns.ClassificacaoPatrimonial, ""),
                ContaSNC = r.Try(I_Inventario.Columns.ContaSNC, ""),
                ClEconomica = r.Try(I_Inventario.Columns.ClassificacaoEconomica, ""),
                CodAquisicao = r.Try(I_CodAquisicao.Columns.Codigo, ""),
                TipoDespesa = r.Try(I_InventarioAquisicao.Columns.Fk_TipoDespesaAquisicao, 0),
                RDF = r.Try(I_Inventario.Columns.RDF, ""),
                Ano = Ano,
                Mes = Mes
            }).ToList();
        }

        /// <summary>
        /// The cost-centre chart of the school year as the accounting program gives it (empty when
        /// it cannot be reached), in LstAnalitica.
        /// </summary>
        public CDadosCentroCustos GetDadosCentroCustos(int AnoEconomico, int AnoLetivo)
        {
            var dados = new CDadosCentroCustos();
            Dictionary<string, DTODadosAnalitica> contas = GetContasAnaliticaContabilidade(AnoEconomico, AnoLetivo);
            // A null lookup returns dados without LstAnalitica being set here.
            if (contas == null)
                return dados;
            // Ordered by level 5 code, with null texts stored as "". The cost type is the last
            // character of CodNivel5, e.g. "1234A" gives "A". The slots that ParaCDadosAnalitica
            // fills with key, school code, asset, value and share are left as 0 or "", because
            // these are chart entries and not an asset's saved lines.
            dados.LstAnalitica = contas.Values.OrderBy(c => c.CodNivel5).Select(c => new CDadosAnalitica(0, c.Nivel1 ?? "", c.CodNivel1 ?? "",
                c.Nivel2 ?? "", c.CodNivel2 ?? "", c.IdNivel, c.Nivel3 ?? "", c.CodNivel3 ?? "", c.IdEscola, c.Nivel4 ?? "", c.CodNivel4 ?? "",
                c.Nivel5 ?? "", c.CodNivel5 ?? "", Utils.StrRight(c.CodNivel5, 1), c.TipoEnsino ?? "", "", 0, 0, 0, 0, 0, 0, AnoEconomico, AnoLetivo)).ToList();
            return dados;
        }

        /// <summary>The asset's cost-centre lines of the school year.</summary>
        public List<CDadosAnalitica> DevContasCentroCustos(int IdInventario, int AnoLetivo)
        {
            // Gives an empty list when the asset has no lines in that year.
            DataTable dt = SQL.Q(BdItem.Inventario,
                "SELECT * FROM I_CentroCustos WHERE FK_Inventario = @Id AND AnoLetivo = @AnoLetivo ORDER BY PK_CentroCustos",
                SQL.Parameter("Id", IdInventario), SQL.Parameter("AnoLetivo", AnoLetivo));
            return dt.Rows.Cast<DataRow>().Select(ParaCDadosAnalitica).ToList();
        }

        /// <summary>The cost-centre lines of the school year (of every year when 0), keyed by asset.</summary>
        public Dictionary<int, List<CDadosAnalitica>> DevDcContasCentroCustos(int AnoLetivo = 0)
        {
            // @AnoLetivo = 0 switches the year test off. One asset's list may then mix several
            // years, ordered by year and then by key.
            DataTable dt = SQL.Q(BdItem.Inventario,
                "SELECT * FROM I_CentroCustos WHERE (@AnoLetivo = 0 OR AnoLetivo = @AnoLetivo) ORDER BY FK_Inventario, AnoLetivo, PK_CentroCustos",
                SQL.Parameter("AnoLetivo", AnoLetivo));
            // An asset with no lines has no key at all; it is not mapped to an empty list.
            return dt.Rows.Cast<DataRow>().Select(ParaCDadosAnalitica).GroupBy(x => x.IdInventario).ToDictionary(g => g.Key, g => g.ToList());
        }

        /// <summary>
        /// Passes one I_CentroCustos row, by position, to the same constructor GetDadosCentroCustos
        /// calls. Each column is read with Try and a default of the matching type, and the three
        /// zeros fill the slots between Percentagem and Ano.
        /// </summary>
        private static CDadosAnalitica ParaCDadosAnalitica(DataRow r)
        {
            return new CDadosAnalitica(r.Try(I_CentroCustos.Columns.PK_CentroCustos, 0), r.Try(I_CentroCustos.Columns.Nivel1, ""),
                r.Try(I_CentroCustos.Columns.CodNivel1, ""), r.Try(I_CentroCustos.Columns.Nivel2, ""), r.Try(I_CentroCustos.Columns.CodNivel2, ""),
                r.Try(I_CentroCustos.Columns.NivelEnsino, 0), r.Try(I_CentroCustos.Columns.Nivel3, ""), r.Try(I_CentroCustos.Columns.CodNivel3, ""),
                r.Try(I_CentroCustos.Columns.IdEscola, 0), r.Try(I_CentroCustos.Columns.Nivel4, ""), r.Try(I_CentroCustos.Columns.CodNivel4, ""),
                r.Try(I_CentroCustos.Columns.Nivel5, ""), r.Try(I_CentroCustos.Columns.CodNivel5, ""), r.Try(I_CentroCustos.Columns.TipoCusto, ""),
                r.Try(I_CentroCustos.Columns.TipoEnsino, ""), r.Try(I_CentroCustos.Columns.CodigoEscola, ""), r.Try(I_CentroCustos.Columns.FK_Inventario, 0),
                r.Try(I_CentroCustos.Columns.Valor, 0.0), r.Try(I_CentroCustos.Columns.Percentagem, 0.0), 0, 0, 0,
                r.Try(I_CentroCustos.Columns.Ano, 0), r.Try(I_CentroCustos.Columns.AnoLetivo, 0));
        }

        /// <summary>The last school year with cost centres saved for the asset (0 when none).</summary>
        public int GetUltimoAnoLetivoGravadoCentroCustos(int IdInventario)
        {
            // With no lines, MAX still yields one row holding NULL, which is read through Try with
            // default 0.
            DataTable dt = SQL.Q(BdItem.Inventario, "SELECT MAX(AnoLetivo) AS AnoLetivo FROM I_CentroCustos WHERE FK_Inventario = @Id",
                SQL.Parameter("Id", IdInventario));
            return dt.Rows.Count == 0 ? 0 : dt.Rows[0].Try("AnoLetivo", 0);
        }

        /// <summary>
        /// Gives every asset of the room the cost-centre lines for the school year; false, with Erro,
        /// when the room has no assets.
        /// </summary>
        public bool GravaCentrosCustosBensLocal(List<CDadosAnalitica> Lst, int AnoLetivo, int IdEdificio, int IdPiso, int IdSala, string Utilizador, ref string Erro)
        {
            // Distinct keeps an asset that is listed twice from being written twice. Which assets
            // match the three ids is decided by ListarInventarioLocalizacao.
            List<int> ids = new InventarioService().ListarInventarioLocalizacao(IdEdificio, IdPiso, IdSala).Select(x => x.Pk_Inventario).Distinct().ToList();
            if (ids.Count == 0)
            {
                Erro = "Não existem bens no local selecionado";
                return false;
            }
            // Every asset gets the same lines, but each line's Valor is recomputed from that
            // asset's own acquisition value. An exception stops the loop, and assets already
            // written stay written.
            foreach (int id in ids)
                GravaListaCentroCustos(id, Lst, AnoLetivo, Utilizador);
            return true;
        }

        /// <summary>
        /// Replaces the asset's cost-centre lines of the school year by these; each line's value is
        /// its share of the acquisition value.
        /// </summary>
        public bool GravaListaCentroCustos(int IdInventario, List<CDadosAnalitica> Lst, int AnoLetivo, string Utilizador)
        {
            // Deleting first makes the save a full replacement: lines missing from Lst are gone,
            // and an empty Lst just clears the year.
            SQL.X(BdItem.Inventario, "DELETE FROM I_CentroCustos WHERE FK_Inventario = @Id AND AnoLetivo = @AnoLetivo",
                SQL.Parameter("Id", IdInventario), SQL.Parameter("AnoLetivo", AnoLetivo));
            // Every line's Valor is this times Percent / 100, e.g. 1234.56 at 33.33 gives
            // 411.478848, which is then passed through Utils.Arrendonda2casas.
            double valorAquisicao = new I_InventarioAquisicao(I_InventarioAquisicao.Columns.Fk_Inventario, IdInventario).Valor;
            foreach (var linha in Lst)
            {
                // Percentages are not checked to add up to 100. For each line, an Ano of 0 or less
                // becomes AnoLetivo and an IdEscola of 0 or less becomes 1. An empty TipoCusto
                // takes the last character of CodNivel5, as in GetDadosCentroCustos, and null
                // texts are stored as "".
                new I_CentroCustos
                {
                    FK_Inventario = IdInventario,
                    AnoLetivo = AnoLetivo,
                    Ano = linha.Ano > 0 ? linha.Ano : AnoLetivo,
                    Percentagem = linha.Percent,
                    Valor = Utils.Arrendonda2casas(valorAquisicao * linha.Percent / 100),
                    CodNivel1 = linha.CodNivel1 ?? "",
                    CodNivel2 = linha.CodNivel2 ?? "",
                    CodNivel3 = linha.CodNivel3 ?? "",
                    CodNivel4 = linha.CodNivel4 ?? "",
                    CodNivel5 = linha.CodNivel5 ?? "",
                    Nivel1 = linha.Nivel1 ?? "",
                    Nivel2 = linha.Nivel2 ?? "",
                    Nivel3 = linha.Nivel3 ?? "",
                    Nivel4 = linha.Nivel4 ?? "",
                    Nivel5 = linha.Nivel5 ?? "",
                    NivelEnsino = linha.NivelEnsino,
                    IdEscola = linha.IdEscola > 0 ? linha.IdEscola : 1,
                    TipoCusto = string.IsNullOrEmpty(linha.TipoCusto) ? Utils.StrRight(linha.CodNivel5, 1) : linha.TipoCusto,
                    TipoEnsino = linha.TipoEnsino ?? "",
                    CodigoEscola = linha.CodigoEscola ?? ""
                }.Save(Utilizador);
            }
            // Always true; a failed save is never reported through the result.
            return true;
        }

        /// <summary>
        /// The financial map at the end of the month: one line per asset acquired by then and not yet
        /// disposed of, with its value (acquisition plus increases less decreases), its accumulated
        /// depreciation, and its accounts: from 2018 with ContasSNC its SNC account and the SNC
        /// depreciation accounts, else its class 42 account's.
        /// </summary>
        public List<CSaldosIniciais> DevValoresAmortizacoesSaldosIniciais(int Ano, int Mes, bool ContasSNC)
        {
            var lista = new List<CSaldosIniciais>();
            // Last day of the month, e.g. 2020 and 2 give 29 February 2020. Acquisition, disposal
            // and depreciation dates are all measured against it.
            DateTime fim = new DateTime(Ano, Mes, DateTime.DaysInMonth(Ano, Mes));
            // Asking for SNC accounts before 2018 falls back to the class 42 codes.
            bool snc = ContasSNC && Ano >= 2018;
            // Lookup from a class 42 code without dots to its account classes, built for the year
            // and the account mode.
            Dictionary<string, ClasseAmortizacoes> classes = DevDcClasse42ParaClasseAmortizacoes(Ano, ContasSNC);
            var contabSNC = new ContabilidadeSNC();
            foreach (CInventario inv in new InvService().CarregaInventario(true, fim, false, false, false, new List<int>()))
            {
                // An asset acquired after fim, or disposed of on or before it, is left out. For
                // example, a disposal on 31 March removes the asset from the March map, but a
                // disposal on 1 April leaves it in.
                if (inv.Data.Date > fim || (inv.TemAbate && inv.Abate.Data.Date <= fim))
                    continue;
                var csi = new CSaldosIniciais { IdInventario = inv.Pk_Inventario, AnoEconomico = Ano };
                // In SNC mode, an asset with an empty ContaSNC still goes through the class 42
                // lookup below.
                if (snc && !string.IsNullOrEmpty(inv.ContaSNC))
                {
                    ClasseAmortizacoes cla = contabSNC.DevClasseContaSNC(inv.ContaSNC);
                    csi.CodigoConta = inv.ContaSNC;
                    csi.DescricaoConta = cla.Descricao;
                    csi.Classe6 = cla.Classe6;
                    csi.Classe48 = cla.Classe48;
                }
                else
                {
                    // Dots are removed so that "42.3.1" matches the key "4231". An asset whose
                    // class is not in the lookup gets no line at all.
                    string cl42 = (inv.Cpatrimonial ?? "").Replace(".", "");
                    if (!classes.ContainsKey(cl42))
                        continue;
                    ClasseAmortizacoes cla = classes[cl42];
                    // In SNC mode the line shows the SNC account mapped to the class, otherwise
                    // the class 42 code itself.
                    csi.CodigoConta = snc ? cla.ContaSNC : cla.Classe42;
                    csi.DescricaoConta = cla.Descricao;
                    csi.Classe6 = cla.Classe6;
                    csi.Classe48 = cla.Classe48;
                }
                // The variation for the year and month is added to the acquisition value, e.g.
                // 1000.00 with a variation of -150.00 gives 850.00.
                csi.Valor = Utils.Arrendonda2casas(inv.Aquisicao.Valor + (double)inv.GetValorVariacaoDoAnoMes(Ano, Mes, 0));
                // Only depreciation lines dated up to fim are summed, so entries saved for later
                // months do not enter an earlier map.
                csi.ValorAmortizacao = Utils.Arrendonda2casas(inv.LstAmortizacao.Where(x => x.Data.Date <= fim).Sum(x => x.ValorAmortizacao));
                lista.Add(csi);
            }
            return lista;
        }
    }
}
