/*
 * Computes per-cost-centre depreciation figures for inventory items and finds the ledger posting
 * dates of monthly depreciation and write-off runs. DevAmortizacoesCentroCustos reads inventory
 * rows joined to their acquisition value and cost-centre split for one school year. It replays
 * each item's depreciation through CInventario.ProcessaAmortizacao, using lookups loaded once
 * before the loop, and scales the yearly amounts by the cost-centre percentage. The two
 * GetDcMesesDataLancamento methods follow one pattern: read the year's postings tied to a run,
 * drop cancellations, then map each run's month to a posting date. GetDataTableInvCentroCustos
 * returns the raw inventory and cost-centre join for a three-year window.
 */
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALDTOs;
using Dradetix.Models;
using InovarMais.Core.Shared;
using InovarMais.Reporting;
using InvDAL.DAL;
using InvDAL.Dto;
using NPOI.HSSF.Util;
using ManageExcel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using InovarMais.Core.Extensions.Collections;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Extensions.Text;
using MembershipRolesProfiles.MembershipHelpers;
using SubSonic;
using InovarMais.Core;
using System.Data.SqlClient;
using InovarMais.Core.Extensions.DateTime;

namespace Dradetix.Services
{
    public partial class ContabilidadeService
    {
        /// <summary>
        /// Returns one row per inventory item and cost-centre share for the given year. Each row
        /// holds the item's depreciation for the year before and for two years before, both scaled
        /// by the share percentage.
        /// </summary>
        public List<AmortCentroCustosSimplificado> DevAmortizacoesCentroCustos(int Ano)
        {
            List<AmortCentroCustosSimplificado> res = new List<AmortCentroCustosSimplificado>();

            // For 2018 or later, no query runs and the list comes back empty.
            if (Ano >= 2018)
            {
                return res;
            }

            int AnoLectivo = Ano;

            string sql = InvDAL.DAL.DB.Select(I_Inventario.Columns.Pk_Inventario,
            I_Inventario.Columns.Data,
            I_Inventario.Columns.Fk_ClassificacaoInventario,
            I_Inventario.Columns.ClassificacaoPatrimonial,
            I_Inventario.Columns.NumInventario,
            I_InventarioAquisicao.ValorColumn.QualifiedName + " AS Valor", //Valor da Aquisição
            I_CentroCustos.Columns.CodNivel1,
            I_CentroCustos.Columns.CodNivel2,
            I_CentroCustos.Columns.CodNivel3,
            I_CentroCustos.Columns.CodNivel4,
            I_CentroCustos.Columns.CodNivel5,
            I_CentroCustos.Columns.IdEscola,
            I_CentroCustos.Columns.AnoLetivo,
            I_CentroCustos.Columns.Percentagem).From(I_Inventario.Schema).
            InnerJoin(I_InventarioAquisicao.Fk_InventarioColumn, I_Inventario.Pk_InventarioColumn).
            InnerJoin(I_CentroCustos.FK_InventarioColumn, I_Inventario.Pk_InventarioColumn).BuildSqlStatement();

            // Only items with a non-empty patrimonial classification are read; the loop checks the
            // same field again and skips rows where it is empty.
            sql = sql + " WHERE " + I_Inventario.Columns.ClassificacaoPatrimonial + " <> '' ";

            // The cost-centre school year is bound to Ano itself, so only splits recorded for that
            // year take part.
            sql = sql + "AND " + I_CentroCustos.Columns.AnoLetivo + "=@AnoLetivo ";

            // Keyed by the compacted classification code built inside the loop; it supplies the
            // class 6, 42 and 48 accounts for each row.
            Dictionary<string, ClasseAmortizacoes> dictClasseAmortizacoes = DevDcClasse42ParaClasseAmortizacoes(Ano, false);

            int AnoAnterior = Ano - 1;

            DataTable dtInventarios = SQL.Q(BdItem.Inventario, sql,
                SQL.Parameter("AnoLetivo", AnoLectivo));


            InvService InvServ = new InvService();

            InvDAL.DAL.InventarioService InventServ = new InvDAL.DAL.InventarioService();
            MapasService ms = new MapasService();

            // 31 December of Ano is the cut-off for the alteration and write-off lists loaded
            // below.
            DateTime dataAmortizDefault = new DateTime(Ano, 12, 31);
            List<CInventarioAlteracao> LstInventAltera = ms.DevListaAlteracoes(0, dataAmortizDefault);

            // These lookups and lists are read once, before the loop, so each row only does
            // in-memory searches instead of its own queries.
            Dictionary<int, DTOAmortizacao> dcDTOAmortizacoes = InvServ.DevDcAmortizacoes();

            Dictionary<int, string> dcCodigosAquisicoes = InventServ.DevDcCodigoAquisicao();
            Dictionary<int, string> dccodigosAbate = InventServ.DevDcCodigoAbate();
            Dictionary<int, string> dcCodigosAtividade = InventServ.DevDcCodigoAtividade();
            Dictionary<int, string> dcCodigosAlteracao = InventServ.DevDcCodigoAlteracao();

            List<CInventarioAbate> lstCInventAbates = ms.DevListaAbates(dataAmortizDefault);

            foreach (DataRow dr in dtInventarios.Rows)
            {
                // Starts from a row with empty codes and zero amounts, the year set to Ano, and
                // the school year set to the queried year; the fields are filled from the data row
                // below.
                AmortCentroCustosSimplificado amortCC = new AmortCentroCustosSimplificado(0, 0, "", "", "",
                    0, 0, 0, "", "", "", "", "", "", 0, 0, 0,
                    Ano, 0, AnoLectivo, "");

                string cCl42 = dr.Try(I_Inventario.Columns.ClassificacaoPatrimonial, "");
                if (cCl42 == "")
                {
                    continue;
                }

                amortCC.Desc = cCl42;
                amortCC.Valor = dr.Try<float>("Valor", 0);
                amortCC.NInv = dr.Try(I_Inventario.Columns.NumInventario, 0);
                amortCC.CN1 = dr.Try(I_CentroCustos.Columns.CodNivel1, "");
                amortCC.CN2 = dr.Try(I_CentroCustos.Columns.CodNivel2, "");
                amortCC.CN3 = dr.Try(I_CentroCustos.Columns.CodNivel3, "");
                amortCC.CN4 = dr.Try(I_CentroCustos.Columns.CodNivel4, "");
                amortCC.CN5 = dr.Try(I_CentroCustos.Columns.CodNivel5, "");
                amortCC.IdEscola = dr.Try(I_CentroCustos.Columns.IdEscola, 0);
                amortCC.Perc = dr.Try<float>(I_CentroCustos.Columns.Percentagem, 0);
                amortCC.AnoLetivo = dr.Try(I_CentroCustos.Columns.AnoLetivo, 0);
                // Turns the stored percentage into a fraction, e.g. 25 becomes 0.25, which then
                // scales both depreciation amounts.
                double Perc = amortCC.Perc / 100;

                int Pk_Inv = dr.Try(I_Inventario.Columns.Pk_Inventario, 0);
                amortCC.IdInv = Pk_Inv;
                DateTime DtInventario = dr.Try(I_Inventario.Columns.Data, new DateTime(1900, 1, 1));
                int ClassificacaoInventario = dr.Try(I_Inventario.Columns.Fk_ClassificacaoInventario, 0);

                // Classifications such as "42.1 Land" are cut at the first space and their dots
                // removed, giving "421". A value with no space keeps its dots. In either case the
                // result must match a key of dictClasseAmortizacoes.
                if (cCl42.IndexOf(" ") >= 0)
                {
                    cCl42 = cCl42.Remove(cCl42.IndexOf(" "));
                    cCl42 = cCl42.Replace(".", "");
                }

                // When the code has no mapping, Cl6, Cl42 and Cl48 keep the empty values from the
                // constructor, but the row still goes on.
                if (dictClasseAmortizacoes.ContainsKey(cCl42))
                {
                    ClasseAmortizacoes classAmort = dictClasseAmortizacoes[cCl42];
                    amortCC.Cl6 = classAmort.Classe6;
                    amortCC.Cl42 = classAmort.Classe42.Replace(".", "");
                    amortCC.Cl48 = classAmort.Classe48;
                }


                // Only the key, classification, date and acquisition value are set on these
                // objects. That is the input ProcessaAmortizacao works from.
                CInventario Inv = new CInventario();
                CInventarioAquisicao Aquisicao = new CInventarioAquisicao();
                Inv.Pk_Inventario = Pk_Inv;
                Inv.Fk_ClassificacaoInventario = ClassificacaoInventario;
                Aquisicao.Valor = amortCC.Valor;
                Inv.Data = DtInventario;

                // Items dated after Ano are never added to the result.
                if (Inv.Data.Year <= Ano)
                {
                    // Items with no depreciation setup are skipped.
                    DTOAmortizacao dtoAmort = dcDTOAmortizacoes.Try(Inv.Pk_Inventario, null);
                    if (dtoAmort == null)
                    {
                        continue;
                    }
                    List<CInventarioAlteracao> _InventAltera = LstInventAltera.FindAll(x =>
                        x.Fk_Inventario == Inv.Pk_Inventario);
                    if (_InventAltera == null)
                    {
                        continue;
                    }

                    CInventarioAbate CInventAbate = lstCInventAbates.FirstOrDefault(x => x.Fk_Inventario == Inv.Pk_Inventario);
                    // Replays the item's depreciation up to Ano, taking in its alterations, its
                    // write-off (null when there is none) and its acquisition value. The entries
                    // are then read from Inv.LstAmortizacao.
                    Inv.ProcessaAmortizacao(Ano, dtoAmort, dcCodigosAlteracao, dccodigosAbate, dcCodigosAquisicoes,
                        _InventAltera, CInventAbate, Aquisicao);
                    if (Inv.LstAmortizacao == null)
                    {
                        continue;
                    }
                    amortCC.AmAnoAnt = 0;
                    amortCC.AmMesCorr = 0;

                    // AnoAnterior - 1 is Ano - 2; the last entry dated in that year, times the
                    // share, goes into AmAnoAnt. For example, 1000 × 0.25 gives 250, rounded to 6
                    // decimals.
                    CAmortizacaoInventario ultimaAmort = Inv.LstAmortizacao.FindAll(x =>
                        x.Data.Year == AnoAnterior - 1).LastOrDefault();

                    if (ultimaAmort != null)
                    {
                        amortCC.AmAnoAnt = Math.Round(ultimaAmort.ValorAmortizacao * Perc, 6);
                        amortCC.AmMesAnt = 0;
                    }
                    // The last entry dated in Ano - 1 sets AmMesCorr. An item with no entry in
                    // that year is left out of the result, even when it had an entry in Ano - 2.
                    ultimaAmort = Inv.LstAmortizacao.FindAll(x =>
                        x.Data.Year == AnoAnterior).LastOrDefault();
                    if (ultimaAmort == null)
                    {
                        continue;
                    }
                    amortCC.AmMesCorr = Math.Round(ultimaAmort.ValorAmortizacao * Perc, 6);
                    amortCC.Perc = Math.Round(amortCC.Perc, 6);
                    res.Add(amortCC);
                }
            }
            return res;
        }

        /// <summary>
        /// Maps each month of the year's depreciation runs to the date on which that run was posted
        /// in the ledger. Months with no posted run are absent.
        /// </summary>
        public Dictionary<int, DateTime> GetDcMesesDataLancamento(int Ano)
        {
            Dictionary<int, DateTime> dicMesesDataLancamento = new Dictionary<int, DateTime>();

            //tirar daqui os lançamentos que servem para anular amortizações,há situações em que os lançamentos de anulação têm as datas erradas
            TabMLancPoc tb = UtilsSNCService.GetTableNameLancamentosPOC(Ano);
            // The table and its column prefix come from the year, so every column name is built
            // from this prefix.
            string prefixo = tb._NomeTabelaPCampos;
            //Estes são os campos que interessam:
            string sql = "SELECT " + prefixo + "PK_LancamentoPOC," + prefixo + "FK_POCEAmortizacoes,";
            sql += prefixo + "DataLancamento," + prefixo + "AnulacaoDePK_LancamentoPOC ";
            sql += "FROM " + tb._NomeTabela + " ";
            sql += "WHERE " + prefixo + "AnoEconomico =@Ano AND " + prefixo + "FK_Escola =1 ";
            sql += "AND " + prefixo + "FK_POCEAmortizacoes >0";//Fk_Escola está hardcoded por não haver outra opção
            DataTable dtLancs = SQL.Q(BdItem.Ledger, sql,
                SQL.Parameter("Ano", Ano));
            ContasService contasServ = new ContasService();
            List<DTOLancamentoContaPOC> lstLancamentosPOC =
                contasServ.BuildDTOLancamentoPOC_v2(new Dictionary<string, string>(), dtLancs);
            // Postings cancelled by a later posting are removed before dates are collected.
            lstLancamentosPOC = ContasService.GetLancamentosSemAnulacoes(lstLancamentosPOC);

            //esta é a chave da amortização e o seu lançamento de poc
            Dictionary<int, DateTime> dcAmortizLancamentoPoc = new Dictionary<int, DateTime>();
            // When several postings refer to the same depreciation run, only the first one read
            // keeps its date. The query has no ORDER BY, so which one is first depends on the
            // order the database returns.
            foreach (DTOLancamentoContaPOC DTO in lstLancamentosPOC)
            {
                if (dcAmortizLancamentoPoc.ContainsKey(DTO._FKAmortizacoes))
                {
                    continue;
                }
                dcAmortizLancamentoPoc.Add(DTO._FKAmortizacoes, DTO._DataLancamento);
            }

            // Depreciation runs for the year give each run's month; runs with no surviving posting
            // are skipped.
            sql = "SELECT D_POCEAmortizacoes.Mes,D_POCEAmortizacoes.PK_POCEAmortizacoes from D_POCEAmortizacoes ";
            sql += "WHERE D_POCEAmortizacoes.Ano=@Ano ";
            dtLancs = SQL.Q(BdItem.Ledger, sql,
                        SQL.Parameter("Ano", Ano));

            foreach (DataRow drAmortiz in dtLancs.Rows)
            {
                int Mes = drAmortiz.Try("Mes", 0);
                int Pk = drAmortiz.Try("PK_POCEAmortizacoes", 0);
                if (!dcAmortizLancamentoPoc.ContainsKey(Pk))
                {
                    continue;
                }
                DateTime dtLancamento = dcAmortizLancamentoPoc[Pk];
                // With two posted runs in one month, the month keeps the date of the run read
                // first.
                if (dicMesesDataLancamento.ContainsKey(Mes))
                {
                    continue;
                }
                dicMesesDataLancamento.Add(Mes, dtLancamento);
            }
            return dicMesesDataLancamento;
        }

        /// <summary>
        /// Same as GetDcMesesDataLancamento, but keyed by write-off runs (D_POCEAbateBens) and the
        /// postings that refer to them through Fk_AbateBens.
        /// </summary>
        public Dictionary<int, DateTime> GetDcMesesDataLancamentoAbates(int Ano)
        {
            Dictionary<int, DateTime> dicMesesDataLancamento = new Dictionary<int, DateTime>();

            //tirar daqui os lançamentos que servem para anular amortizações,há situações em que os lançamentos de anulação têm as datas erradas
            TabMLancPoc tb = UtilsSNCService.GetTableNameLancamentosPOC(Ano);
            string prefixo = tb._NomeTabelaPCampos;
            //Estes são os campos que interessam:
            string sql = "SELECT " + prefixo + "Fk_AbateBens," + prefixo + "DataLancamento,";
            sql += prefixo + "PK_LancamentoPOC," + prefixo + "AnulacaoDePK_LancamentoPOC ";
            sql += "FROM " + tb._NomeTabela + " ";
            sql += "WHERE " + prefixo + "AnoEconomico=@Ano AND " + prefixo + "FK_Escola=1 ";
            sql += "AND " + prefixo + "Fk_AbateBens>0";//Fk_Escola está hardcoded por não haver outra opção

            DataTable dtLancs = SQL.Q(BdItem.Ledger, sql,
                SQL.Parameter("Ano", Ano));
            ContasService contasServ = new ContasService();
            List<DTOLancamentoContaPOC> lstLancamentosPOC =
                contasServ.BuildDTOLancamentoPOC_v2(new Dictionary<string, string>(), dtLancs);
            lstLancamentosPOC = ContasService.GetLancamentosSemAnulacoes(lstLancamentosPOC);
            //esta é a chave do abate e o seu lançamento de poc
            Dictionary<int, DateTime> dcAbateLancamentoPoc = new Dictionary<int, DateTime>();
            // The first posting read for each write-off run sets its date; later ones for the same
            // run are ignored.
            foreach (DTOLancamentoContaPOC DTO in lstLancamentosPOC)
            {
                if (dcAbateLancamentoPoc.ContainsKey(DTO._FkAbateBens))
                {
                    continue;
                }
                dcAbateLancamentoPoc.Add(DTO._FkAbateBens, DTO._DataLancamento);
            }

            sql = "SELECT D_POCEAbateBens.Mes,D_POCEAbateBens.PK_POCEAbateBens from D_POCEAbateBens ";
            sql += "WHERE D_POCEAbateBens.Ano=@Ano ";
            dtLancs = SQL.Q(BdItem.Ledger, sql,
                        SQL.Parameter("Ano", Ano));

            // Each run's month maps to its posting date; the first posted run read for a month
            // wins.
            foreach (DataRow drAbate in dtLancs.Rows)
            {
                int Mes = drAbate.Try("Mes", 0);
                int Pk = drAbate.Try("PK_POCEAbateBens", 0);
                if (!dcAbateLancamentoPoc.ContainsKey(Pk))
                {
                    continue;
                }
                DateTime dtLancamento = dcAbateLancamentoPoc[Pk];
                if (dicMesesDataLancamento.ContainsKey(Mes))
                {
                    continue;
                }
                dicMesesDataLancamento.Add(Mes, dtLancamento);
            }
            return dicMesesDataLancamento;
        }
        /// <summary>
        /// Returns inventory items joined to their acquisition value and cost-centre split for
        /// school years Ano - 1 through Ano + 1. For example, 2020 covers 2019 to 2021. The SNC
        /// account and full-depreciation date columns are included.
        /// </summary>
        public DataTable GetDataTableInvCentroCustos(int Ano, int MesInicial, int MesFinal)
        {
            int AnoInicial = Ano - 1;
            int AnoFinal = Ano + 1;

            string sql = InvDAL.DAL.DB.Select(I_Inventario.Columns.Pk_Inventario,
            I_Inventario.Columns.Data,
            (I_Inventario.Columns.Fk_ClassificacaoInventario),
            I_Inventario.Columns.ClassificacaoPatrimonial,
            I_Inventario.Columns.NumInventario,
            I_InventarioAquisicao.ValorColumn.QualifiedName + " AS Valor", //Valor da Aquisição
            I_CentroCustos.Columns.CodNivel1,
            I_CentroCustos.Columns.CodNivel2,
            I_CentroCustos.Columns.CodNivel3,
            I_CentroCustos.Columns.CodNivel4,
            I_CentroCustos.Columns.CodNivel5,
            I_CentroCustos.Columns.IdEscola,
            I_CentroCustos.Columns.Percentagem,
            I_CentroCustos.Columns.AnoLetivo,
            I_Inventario.Columns.ContaSNC,
            I_Inventario.Columns.DataAmortizTotal).
            From(I_Inventario.Schema).InnerJoin(I_InventarioAquisicao.Fk_InventarioColumn, I_Inventario.Pk_InventarioColumn).
            InnerJoin(I_CentroCustos.FK_InventarioColumn, I_Inventario.Pk_InventarioColumn).
            BuildSqlStatement();

            // For 2017 or earlier, items are chosen by a non-empty patrimonial classification; for
            // later years, by a non-empty SNC account. ISNULL makes a null value count as empty.
            if (Ano <= 2017)
            {
                sql = sql + " WHERE ISNULL(" + I_Inventario.Columns.ClassificacaoPatrimonial + ",'') <> '' ";
            }
            else
            {
                sql = sql + " WHERE ISNULL(" + I_Inventario.Columns.ContaSNC + ",'') <> '' ";
            }

            // BETWEEN includes both ends of the window.
            sql = sql + "AND " + I_CentroCustos.Columns.AnoLetivo + " BETWEEN @AnoLetivoInicial AND @AnoLetivoFinal ";

            return SQL.Q(BdItem.Inventario, sql,
                SQL.Parameter("AnoLetivoInicial", AnoInicial),
                SQL.Parameter("AnoLetivoFinal", AnoFinal));
        }
    }
}
