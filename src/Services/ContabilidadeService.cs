/*
 * Reads cost-centre rows for inventory items in a school year (AnoLetivo) from the SQL.bdParsoft
 * database and reads amortisation data and postings from SQL.bdContab. It also returns
 * account-code lookups. DevContasCentroCustosLocal and DevContasCentroCustosGeral turn each
 * I_CentroCustos row into a CDadosAnalitica and group the rows by inventory id. The two
 * DevContasDistintas* methods call them, flatten the result and keep one row per CodNivel5. The
 * bdContab queries limit amortisation values and class-9 postings to a month window worked out
 * from the economic year and the school year. DevContaRefletida and
 * DevDcClasse42ParaClasseAmortizacoes are fixed mappings from account codes. No method keeps state
 * between calls.
 */
using Amortizacoes;
using Dradetix.Models;
using Dradetix.Services.SNC;
using ContabilidadeDAL;
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALDTOs;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InvDAL.DAL;
using InvDAL.Dto;
using ManageExcel;
using Newtonsoft.Json.Linq;
using Nancy;
using SubSonic;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using ContabilidadeDAL.DALContab;
using DALContab = ContabilidadeDAL.DALContab;
using DB = InvDAL.DAL.DB;

namespace Dradetix.Services
{
    public partial class ContabilidadeService
    {

        /// <summary>
        /// Returns the cost-centre rows of the items placed in the given building, floor and room
        /// for AnoLetivo, keyed by inventory id. An item with no cost-centre row for that year gets
        /// no key. If the location holds no items, the result is an empty dictionary and no query
        /// runs.
        /// </summary>
        public Dictionary<int, List<CDadosAnalitica>> DevContasCentroCustosLocal(int IdEdificio, int IdPiso, int IdSala, int AnoLetivo)
        {
            //Carregar Inventario do Espaco e guardar Ids
            List<int> l_IdsBensLocal = new InventarioService().ListarInventarioLocalizacao(IdEdificio, IdPiso, IdSala).Select(x => x.Pk_Inventario).Distinct().ToList();
            Dictionary<int, List<CDadosAnalitica>> DcContasCC = new Dictionary<int, List<CDadosAnalitica>>();

            // Returning early here avoids building an IN clause with no values.
            if (l_IdsBensLocal.Count == 0)
            {
                return DcContasCC;
            }
            else
            {
                // The set is used to filter rows in the loop. Above 1000 ids the SQL is not
                // restricted by item, so the loop must discard rows of items at other locations.
                HashSet<int> HS_IdsBensLocal = new HashSet<int>(l_IdsBensLocal);
                string sqlCentroCustos = DB.Select().From(I_CentroCustos.Schema).BuildSqlStatement();
                // With up to 1000 ids, the filter is an IN list built by BuildIN plus the year.
                // Above that, only the year is filtered in SQL. For example, with 1500 ids the
                // query returns every item's rows for AnoLetivo, and the HashSet check keeps only
                // the 1500 wanted items.
                if (l_IdsBensLocal.Count <= 1000)
                {
                    sqlCentroCustos += "WHERE " + I_CentroCustos.Columns.FK_Inventario + " IN " + l_IdsBensLocal.BuildIN() + " ";
                    sqlCentroCustos += "AND " + I_CentroCustos.Columns.AnoLetivo + "=@AnoLetivo ";
                }
                else
                {
                    sqlCentroCustos += "WHERE " + I_CentroCustos.Columns.AnoLetivo + "=@AnoLetivo ";
                }

                // Centros de Custos do ano letivo atual (para saber a conta antiga do bem na altura)
                DataTable DtCentroCustos = SQL.Q(SQL.bdParsoft, sqlCentroCustos, SQL.Parameter("AnoLetivo", AnoLetivo));
                foreach (DataRow DrCentroCustos in DtCentroCustos.Rows)
                {
                    // A missing FK value falls back to 0, the default passed to Try. Such a row
                    // then passes the set check only if 0 is in the set.
                    int FkInventario = DrCentroCustos.Try(I_CentroCustos.Columns.FK_Inventario, 0);
                    if (!HS_IdsBensLocal.Contains(FkInventario))
                    {
                        continue;
                    }

                    // The first row seen for an item creates its list. Later rows append to it, so
                    // an item split over several cost centres gets one entry per row.
                    if (!DcContasCC.ContainsKey(FkInventario))
                    {
                        DcContasCC.Add(FkInventario, new List<CDadosAnalitica>());
                    }

                    // The constructor fixes the inventory id, the location arguments and
                    // AnoLetivo. The cost-centre fields are then overwritten from the row.
                    CDadosAnalitica LinhaCC = new CDadosAnalitica(0, "", "", "", "", 0, "", "", 0, "", "", "", "", "", "", "", FkInventario, 0, 0, IdEdificio, IdPiso, IdSala, 0, AnoLetivo);
                    LinhaCC.IdCentroCusto = DrCentroCustos.Try(I_CentroCustos.Columns.PK_CentroCustos, 0);
                    LinhaCC.Nivel1 = DrCentroCustos.Try(I_CentroCustos.Columns.Nivel1, "");
                    LinhaCC.CodNivel1 = DrCentroCustos.Try(I_CentroCustos.Columns.CodNivel1, "");
                    LinhaCC.Nivel2 = DrCentroCustos.Try(I_CentroCustos.Columns.Nivel2, "");
                    LinhaCC.CodNivel2 = DrCentroCustos.Try(I_CentroCustos.Columns.CodNivel2, "");
                    LinhaCC.NivelEnsino = DrCentroCustos.Try(I_CentroCustos.Columns.NivelEnsino, 0);
                    LinhaCC.Nivel3 = DrCentroCustos.Try(I_CentroCustos.Columns.Nivel3, "");
                    LinhaCC.CodNivel3 = DrCentroCustos.Try(I_CentroCustos.Columns.CodNivel3, "");
                    LinhaCC.IdEscola = DrCentroCustos.Try(I_CentroCustos.Columns.IdEscola, 0);
                    LinhaCC.Nivel4 = DrCentroCustos.Try(I_CentroCustos.Columns.Nivel4, "");
                    LinhaCC.CodNivel4 = DrCentroCustos.Try(I_CentroCustos.Columns.CodNivel4, "");
                    LinhaCC.Nivel5 = DrCentroCustos.Try(I_CentroCustos.Columns.Nivel5, "");
                    LinhaCC.CodNivel5 = DrCentroCustos.Try(I_CentroCustos.Columns.CodNivel5, "");
                    LinhaCC.TipoCusto = DrCentroCustos.Try(I_CentroCustos.Columns.TipoCusto, "");
                    LinhaCC.TipoEnsino = DrCentroCustos.Try(I_CentroCustos.Columns.TipoEnsino, "");
                    LinhaCC.CodigoEscola = DrCentroCustos.Try(I_CentroCustos.Columns.CodigoEscola, "");
                    LinhaCC.IdInventario = FkInventario;
                    LinhaCC.Ano = DrCentroCustos.Try(I_CentroCustos.Columns.Ano, 0);
                    // Valor and Percent are read as float with 0f as fallback, so a null value
                    // becomes 0 rather than an error.
                    LinhaCC.Valor = DrCentroCustos.Try(I_CentroCustos.Columns.Valor, 0f);
                    LinhaCC.Percent = DrCentroCustos.Try(I_CentroCustos.Columns.Percentagem, 0f);
                    LinhaCC.AnoLetivo = AnoLetivo;

                    DcContasCC[FkInventario].Add(LinhaCC);

                }

            }

            return DcContasCC;
        }

        /// <summary>
        /// Returns the distinct inventory ids that have amortisation values in bdContab for
        /// AnoEconomico, within the month window, under cost-centre code CentroCustos (CodNivel5).
        /// If TemContabilidade() is false, it returns an empty list without querying.
        /// </summary>
        public List<int> DevIdsBensComCentroCustosContabilidade(int AnoEconomico, int AnoLetivo, string CentroCustos)
        {
            if (!TemContabilidade())
            {
                return new List<int>();
            }
            // Month window: when AnoEconomico differs from AnoLetivo, months 1 to 8 are used; when
            // they are equal, months DefinicoesAnoLetivo.MES_INICIO to 12. For example, AnoLetivo
            // 2023 with AnoEconomico 2024 reads months 1–8 of 2024, and AnoEconomico 2023 reads
            // MES_INICIO–12 of 2023.
            int MesInicial = 1;
            int MesFinal = 8;
            if (AnoEconomico == AnoLetivo)
            {
                MesInicial = DefinicoesAnoLetivo.MES_INICIO;
                MesFinal = 12;
            }
            // Year and month come from the D_POCEAmortizacoes header and the cost centre from the
            // joined D_POCEAmortizacoesValores row. Only the FkInventario column is selected.
            string SqlAmortizacoesValores = DALContab.DB.Select(D_POCEAmortizacoesValores.Columns.FkInventario).From(D_POCEAmortizacoes.Schema).InnerJoin(D_POCEAmortizacoesValores.FK_POCEAmortizacoesColumn, D_POCEAmortizacoes.PK_POCEAmortizacoesColumn).BuildSqlStatement();
            SqlAmortizacoesValores += "WHERE " + D_POCEAmortizacoes.Columns.Ano + "=@AnoEconomico ";
            SqlAmortizacoesValores += "AND " + D_POCEAmortizacoes.Columns.Mes + ">=@MesInicial ";
            SqlAmortizacoesValores += "AND " + D_POCEAmortizacoes.Columns.Mes + "<=@MesFinal ";
            SqlAmortizacoesValores += "AND " + D_POCEAmortizacoesValores.Columns.CodNivel5 + " = @CentroCustos ";
            DataTable dtAmortizacoesValores = SQL.Q(SQL.bdContab, SqlAmortizacoesValores, SQL.Parameter("AnoEconomico", AnoEconomico), SQL.Parameter("MesInicial", MesInicial), SQL.Parameter("MesFinal", MesFinal), SQL.Parameter("CentroCustos", CentroCustos));

            // An empty result returns a new empty list rather than going through Distinct.
            if (dtAmortizacoesValores.Rows.Count == 0) return new List<int>();

            // Distinct over the FkInventario column collapses ids that have values in several
            // months, so each item appears once.
            return dtAmortizacoesValores.Distinct(D_POCEAmortizacoesValores.Columns.FkInventario).ToList();
        }

        /// <summary>
        /// Returns the ids of items with a cost-centre row in bdParsoft for AnoLetivo and
        /// cost-centre code CentroCustos. Unlike the bdContab variant above, there is no
        /// TemContabilidade check and no month window.
        /// </summary>
        public List<int> DevIdsBensComCentroCustos(int AnoLetivo, string CentroCustos)
        {
            List<int> listIds = new List<int>();
            // DISTINCT in the SELECT makes each inventory id come back once, so the loop needs no
            // duplicate check.
            string SqlCentroCustos = DB.Select("DISTINCT " + I_CentroCustos.Columns.FK_Inventario).From(I_CentroCustos.Schema).BuildSqlStatement();
            SqlCentroCustos += "WHERE " + I_CentroCustos.Columns.AnoLetivo + "=@AnoLetivo ";
            SqlCentroCustos += "AND " + I_CentroCustos.Columns.CodNivel5 + "=@CentroCustos ";
            DataTable dtCentroCustos = SQL.Q(SQL.bdParsoft, SqlCentroCustos, SQL.Parameter("AnoLetivo", AnoLetivo), SQL.Parameter("CentroCustos", CentroCustos));
            foreach (DataRow drCentroCustos in dtCentroCustos.Rows)
            {
                // A null FK value is added as 0, the Try fallback.
                int FkInventario = drCentroCustos.Try(I_CentroCustos.Columns.FK_Inventario, 0);
                listIds.Add(FkInventario);
            }

            return listIds;
        }

        /// <summary>
        /// Same grouping as DevContasCentroCustosLocal but for every item with a cost-centre row in
        /// AnoLetivo. Location fields stay 0 because no location is known.
        /// </summary>
        public Dictionary<int, List<CDadosAnalitica>> DevContasCentroCustosGeral(int AnoLetivo)
        {
            Dictionary<int, List<CDadosAnalitica>> dcContasCC = new Dictionary<int, List<CDadosAnalitica>>();
            // The inner join with I_Inventario drops cost-centre rows whose FK_Inventario has no
            // matching inventory record.
            string SqlCentroCustos = DB.Select().From(I_CentroCustos.Schema).InnerJoin(I_Inventario.Pk_InventarioColumn, I_CentroCustos.FK_InventarioColumn).BuildSqlStatement();
            SqlCentroCustos += "WHERE " + I_CentroCustos.Columns.AnoLetivo + "=@AnoLetivo ";
            // Centros de Custos do ano letivo atual (para saber a conta antiga do bem na altura)
            DataTable dtCentroCustos = SQL.Q(SQL.bdParsoft, SqlCentroCustos, SQL.Parameter("AnoLetivo", AnoLetivo));
            foreach (DataRow drCentroCustos in dtCentroCustos.Rows)
            {
                int FkInventario = drCentroCustos.Try(I_CentroCustos.Columns.FK_Inventario, 0);
                // Rows for the same item accumulate in one list, as in the local variant.
                if (!dcContasCC.ContainsKey(FkInventario))
                {
                    dcContasCC.Add(FkInventario, new List<CDadosAnalitica>());
                }
                    
                // Building, floor and room are passed as 0 here, unlike the local variant, which
                // copies its arguments.
                CDadosAnalitica LinhaCC = new CDadosAnalitica(0, "", "", "", "", 0, "", "", 0, "", "", "", "", "", "", "", FkInventario, 0, 0, 0, 0, 0,0, AnoLetivo);
                LinhaCC.IdCentroCusto = drCentroCustos.Try(I_CentroCustos.Columns.PK_CentroCustos, 0);
                LinhaCC.Nivel1 = drCentroCustos.Try(I_CentroCustos.Columns.Nivel1, "");
                LinhaCC.CodNivel1 = drCentroCustos.Try(I_CentroCustos.Columns.CodNivel1, "");
                LinhaCC.Nivel2 = drCentroCustos.Try(I_CentroCustos.Columns.Nivel2, "");
                LinhaCC.CodNivel2 = drCentroCustos.Try(I_CentroCustos.Columns.CodNivel2, "");
                LinhaCC.NivelEnsino = drCentroCustos.Try(I_CentroCustos.Columns.NivelEnsino, 0);
                LinhaCC.Nivel3 = drCentroCustos.Try(I_CentroCustos.Columns.Nivel3, "");
                LinhaCC.CodNivel3 = drCentroCustos.Try(I_CentroCustos.Columns.CodNivel3, "");
                LinhaCC.IdEscola = drCentroCustos.Try(I_CentroCustos.Columns.IdEscola, 0);
                LinhaCC.Nivel4 = drCentroCustos.Try(I_CentroCustos.Columns.Nivel4, "");
                LinhaCC.CodNivel4 = drCentroCustos.Try(I_CentroCustos.Columns.CodNivel4, "");
                LinhaCC.Nivel5 = drCentroCustos.Try(I_CentroCustos.Columns.Nivel5, "");
                LinhaCC.CodNivel5 = drCentroCustos.Try(I_CentroCustos.Columns.CodNivel5, "");
                LinhaCC.TipoCusto = drCentroCustos.Try(I_CentroCustos.Columns.TipoCusto, "");
                LinhaCC.TipoEnsino = drCentroCustos.Try(I_CentroCustos.Columns.TipoEnsino, "");
                LinhaCC.CodigoEscola = drCentroCustos.Try(I_CentroCustos.Columns.CodigoEscola, "");
                LinhaCC.IdInventario = FkInventario;
                LinhaCC.Ano = drCentroCustos.Try(I_CentroCustos.Columns.Ano, 0);
                LinhaCC.Valor = drCentroCustos.Try(I_CentroCustos.Columns.Valor, 0f);
                LinhaCC.Percent = drCentroCustos.Try(I_CentroCustos.Columns.Percentagem, 0f);
                LinhaCC.AnoLetivo = AnoLetivo;

                dcContasCC[FkInventario].Add(LinhaCC);
                

            }

            return dcContasCC;

        }

        /// <summary>
        /// Collects the cost-centre rows of all items at the location and keeps one row per
        /// distinct CodNivel5. The kept row still carries the IdInventario, Valor and Percent of
        /// one item only, so it is useful for the account code, not the amounts.
        /// </summary>
        public List<CDadosAnalitica> DevContasDistintasCentroCustosLocal(int IdEdificio, int IdPiso, int IdSala, int AnoLetivo)
        {
            Dictionary<int, List<CDadosAnalitica>> DcCentroCustosInventarioLocal = DevContasCentroCustosLocal(IdEdificio, IdPiso, IdSala, AnoLetivo);
            List<CDadosAnalitica> listBensAmortizacao = new List<CDadosAnalitica>();

            // Flattening follows the dictionary's key order and each list's row order. That order
            // decides which row survives the grouping below.
            foreach (int IdInventario in DcCentroCustosInventarioLocal.Keys)
            {
                List<CDadosAnalitica> bensAmortizar = DcCentroCustosInventarioLocal[IdInventario];
                listBensAmortizacao.AddRange(bensAmortizar);
            }

            // GroupBy keeps groups in order of first appearance, and First takes the earliest row.
            // For example, if items 5 and 9 both have CodNivel5 "X" and item 5 is enumerated
            // first, only item 5's row is returned.
            listBensAmortizacao = listBensAmortizacao
                .GroupBy(x => x.CodNivel5)
                .Select(x => x.First())
                .ToList();

            return listBensAmortizacao;
        }

        /// <summary>
        /// Same deduplication as the local variant, applied to every item's cost-centre rows for
        /// AnoLetivo.
        /// </summary>
        public List<CDadosAnalitica> DevContasDistintasCentroCustos(int AnoLetivo)
        {
            Dictionary<int, List<CDadosAnalitica>> DcCentroCustosInventario = DevContasCentroCustosGeral(AnoLetivo);
            List<CDadosAnalitica> listBensAmortizacao = new List<CDadosAnalitica>();

            foreach (int IdInventario in DcCentroCustosInventario.Keys)
            {
                List<CDadosAnalitica> bensAmortizar = DcCentroCustosInventario[IdInventario];
                listBensAmortizacao.AddRange(bensAmortizar);
            }

            // The earliest row per CodNivel5 in flattened order is kept; the other rows are
            // dropped.
            listBensAmortizacao = listBensAmortizacao
                .GroupBy(x => x.CodNivel5)
                .Select(x => x.First())
                .ToList();

            return listBensAmortizacao;
        }
        /// <summary>
        /// Returns one CDadosAnalitica per distinct ContaPOC found in the amortisation postings of
        /// AnoEconomico within the month window. Only Ano, AnoLetivo and CodNivel5 are set on each
        /// entry.
        /// </summary>
        public List<CDadosAnalitica> DevContasDistintasLancamentosAmortizacoes(int AnoEconomico, int AnoLetivo)
        {
            // Same month window as DevIdsBensComCentroCustosContabilidade: months 1–8 when the
            // years differ, MES_INICIO–12 when they are equal.
            int MesInicial = 1;
            int MesFinal = 8;
            if (AnoEconomico==AnoLetivo)
            {
                MesInicial = DefinicoesAnoLetivo.MES_INICIO;
                MesFinal = 12;
            }
            // The postings table name and its column prefix depend on AnoEconomico, so this query
            // is built by string concatenation instead of the query builder.
            TabMLancPoc TBL = UtilsSNCService.GetTableNameLancamentosPOC(AnoEconomico);
            string Prefixo = TBL._NomeTabelaPCampos;
            string SqlLancamentos = "SELECT " + Prefixo + "PK_LancamentoPOC," + Prefixo + "ContaPOC," + Prefixo + "AnulacaoDePK_LancamentoPOC ";
            SqlLancamentos += "FROM " + TBL._NomeTabela + " ";
            // Postings must have a positive FK_POCEAmortizacoes and an account starting with '9'.
            SqlLancamentos += "WHERE " + Prefixo + "FK_POCEAmortizacoes>0 ";
            SqlLancamentos += "AND " + Prefixo + "AnoEconomico={0} AND LEFT(" + Prefixo + "ContaPOC,1)='9' ";
            SqlLancamentos += "AND MONTH(" + Prefixo + "DataLancamento) BETWEEN '{1}' AND '{2}'";
            // The three integers are inserted into the {0}, {1} and {2} placeholders, which is why
            // the query is sent with SQL.EmptyParam.
            SqlLancamentos = string.Format(SqlLancamentos,  AnoEconomico, MesInicial, MesFinal);
            DataTable DtLancamentos = SQL.Q(SQL.bdContab,SqlLancamentos, SQL.EmptyParam);
            // The three selected columns are what BuildDTOLancamentoPOC_v2 receives, with an empty
            // dictionary. The resulting list goes through GetLancamentosSemAnulacoes before any
            // account is collected.
            List<DTOLancamentoContaPOC> ItemsDtLancamentos = ContasService.GetLancamentosSemAnulacoes(new ContasService().BuildDTOLancamentoPOC_v2(new Dictionary<string, string> { }, DtLancamentos));

            Dictionary<string, CDadosAnalitica> dcContasLancamentos = new Dictionary<string, CDadosAnalitica>();
            foreach (DTOLancamentoContaPOC drLancamento in ItemsDtLancamentos)
            {
                // The first posting for an account creates its entry, and later postings with the
                // same ContaPOC are skipped.
                if (!dcContasLancamentos.ContainsKey(drLancamento._ContaPOC))
                {
                    CDadosAnalitica LinhaCCAmortLancamentos = new CDadosAnalitica();
                    LinhaCCAmortLancamentos.Ano = AnoEconomico;
                    LinhaCCAmortLancamentos.AnoLetivo = AnoLetivo;
                    LinhaCCAmortLancamentos.CodNivel5 = drLancamento._ContaPOC;
                    dcContasLancamentos.Add(drLancamento._ContaPOC, LinhaCCAmortLancamentos);
                }
            }
            return dcContasLancamentos.Values.ToList();
        }

        /// <summary>
        /// Maps a level-1 code to a class-90 prefix and appends TipoCusto. For example, CodNivel1
        /// "941" with TipoCusto "2" gives "901412", and "91" with "3" gives "90113". Any other
        /// code, null included, matches no case and returns an empty string whatever TipoCusto is.
        /// </summary>
        public string DevContaRefletida(string CodNivel1, string TipoCusto)
        {
            string ValorConta = "";
            {
                switch (CodNivel1)
                {
                    case "91":
                        ValorConta = "9011" + TipoCusto;
                        break;
                    case "941":
                        ValorConta = "90141" + TipoCusto;
                        break;
                    case "942":
                        ValorConta = "90142" + TipoCusto;
                        break;
                    case "95":
                        ValorConta = "9015" + TipoCusto;
                        break;
                    case "96":
                        ValorConta = "9016" + TipoCusto;
                        break;
                    case "99":
                        ValorConta = "9019" + TipoCusto;
                        break;
                }
            }

            return ValorConta;
        }

        /// <summary>
        /// Returns a lookup keyed by an account code without dots, for classes 42 and 43. Each
        /// value holds a description, the dotted asset code, a 662/663 code and a 482/483 code.
        /// From Ano 2018, with ContasSNC set, the SNC equivalences are loaded instead.
        /// </summary>
        public Dictionary<string, ClasseAmortizacoes> DevDcClasse42ParaClasseAmortizacoes(int Ano, bool ContasSNC)
        {
            // Both conditions must hold. For example, Ano 2020 with ContasSNC false still builds
            // the table below, using its post-2016 branches.
            if (Ano >= 2018 & ContasSNC) { return new ContabilidadeSNC().CarregaDcEquivalenciasContas(); }

            // Dictionary.Add throws on a repeated key. The year-dependent keys ("426", "4235",
            // "4236", "42361", "42362", "4291", "4299") are added once in each branch, so adding
            // any of them outside the branches would throw.
            Dictionary<string, ClasseAmortizacoes> DcClasse42ClasseAmortizacoes = new Dictionary<string, ClasseAmortizacoes>(); DcClasse42ClasseAmortizacoes.Add("421", new ClasseAmortizacoes("Terrenos e recursos naturais", "421", "662.1", "482.1", ""));
            DcClasse42ClasseAmortizacoes.Add("4221", new ClasseAmortizacoes("Edifícios administrativos gerais", "422.1", "662.21", "482.21", ""));
            DcClasse42ClasseAmortizacoes.Add("4222", new ClasseAmortizacoes("Edifícios escolares / pedagógicos", "422.2", "662.22", "482.22", ""));
            DcClasse42ClasseAmortizacoes.Add("4223", new ClasseAmortizacoes("Edifícios laboratoriais/investigação", "422.3", "662.23", "482.23", ""));
            DcClasse42ClasseAmortizacoes.Add("4224", new ClasseAmortizacoes("Bibliotecas", "422.4", "662.24", "482.24", ""));
            DcClasse42ClasseAmortizacoes.Add("4225", new ClasseAmortizacoes("Cantinas e bares", "422.5", "662.25", "482.25", ""));
            DcClasse42ClasseAmortizacoes.Add("4226", new ClasseAmortizacoes("Residências", "422.6", "662.26", "482.26", ""));
            DcClasse42ClasseAmortizacoes.Add("4227", new ClasseAmortizacoes("Instalações desportivas", "422.7", "662.27", "482.27", ""));
            DcClasse42ClasseAmortizacoes.Add("4229", new ClasseAmortizacoes("Outros edifícios e outras construções", "422.9", "662.29", "482.29", ""));
            DcClasse42ClasseAmortizacoes.Add("4231", new ClasseAmortizacoes("Equipamento e material de ensino", "423.1", "662.31", "482.31", ""));
            DcClasse42ClasseAmortizacoes.Add("4232", new ClasseAmortizacoes("Equipamento de investigação", "423.2", "662.32", "482.32", ""));
            DcClasse42ClasseAmortizacoes.Add("4233", new ClasseAmortizacoes("Equipamento de biblioteca", "423.3", "662.33", "482.33", ""));
            DcClasse42ClasseAmortizacoes.Add("4234", new ClasseAmortizacoes("Equipamento de reprografia", "423.4", "662.34", "482.34", ""));
            DcClasse42ClasseAmortizacoes.Add("42351", new ClasseAmortizacoes("Eq. de hotelaria - De alojamento", "423.51", "662.351", "482.351", ""));
            DcClasse42ClasseAmortizacoes.Add("42352", new ClasseAmortizacoes("Eq. de hotelaria - De alimentação", "423.52", "662.352", "482.352", ""));
            
            // Years up to 2016 use the older codes. For example, key "426" maps to 426 / 662.6 /
            // 482.6 for Ano 2016, but to 426.9 / 662.69 / 482.69 for Ano 2017. Key "4235" maps to
            // 423.5 up to 2016 and to 423.51 afterwards.
            if (Ano <= 2016)
            {
                DcClasse42ClasseAmortizacoes.Add("426", new ClasseAmortizacoes("Outro equipamento administrativo", "426", "662.6", "482.6", ""));
                DcClasse42ClasseAmortizacoes.Add("4236", new ClasseAmortizacoes("Equipamento de desporto e lazer", "423.6", "662.36", "482.36", ""));
                DcClasse42ClasseAmortizacoes.Add("42361", new ClasseAmortizacoes("Equipamento de desporto e lazer", "423.6", "662.36", "482.36", ""));
                DcClasse42ClasseAmortizacoes.Add("42362", new ClasseAmortizacoes("Equipamento de desporto e lazer", "423.6", "662.36", "482.36", ""));
                DcClasse42ClasseAmortizacoes.Add("4235", new ClasseAmortizacoes("Eq. de hotelaria - De alojamento", "423.5", "662.35", "482.35", ""));
            }
            else
            {
                // In this branch, "4236" and "42361" share one description and the code "42361".
                // "42362" keeps its own code.
                DcClasse42ClasseAmortizacoes.Add("4236", new ClasseAmortizacoes("Material de educação, cultura e recreio - desporto e lazer", "42361", "662.36", "482.36", ""));
                DcClasse42ClasseAmortizacoes.Add("42361", new ClasseAmortizacoes("Material de educação, cultura e recreio - desporto e lazer", "42361", "662.36", "482.36", ""));
                DcClasse42ClasseAmortizacoes.Add("42362", new ClasseAmortizacoes("Equipamento de desporto e lazer ", "42362", "662.36", "482.36", ""));
                DcClasse42ClasseAmortizacoes.Add("426", new ClasseAmortizacoes("Outro equipamento administrativo", "426.9", "662.69", "482.69", ""));
                DcClasse42ClasseAmortizacoes.Add("4235", new ClasseAmortizacoes("Eq. de hotelaria - De alojamento", "423.51", "662.351", "482.351", ""));
            }
            
            DcClasse42ClasseAmortizacoes.Add("4237", new ClasseAmortizacoes("Equipamento agricola", "423.7", "662.37", "482.37", ""));
            // Keys of six digits, such as "423811", map to codes with two dots, such as 662.381.1.
            DcClasse42ClasseAmortizacoes.Add("423811", new ClasseAmortizacoes("Animais de trabalho", "423.811", "662.381.1", "482.381.1", ""));
            DcClasse42ClasseAmortizacoes.Add("423812", new ClasseAmortizacoes("Animais reprodutores", "423.812", "662.381.2", "482.381.2", ""));
            DcClasse42ClasseAmortizacoes.Add("42382", new ClasseAmortizacoes("Animais para atividades desportivas", "423.82", "662.382", "482.382", ""));
            DcClasse42ClasseAmortizacoes.Add("42389", new ClasseAmortizacoes("Outros animais", "423.89", "662.389", "482.389", ""));
            DcClasse42ClasseAmortizacoes.Add("42411", new ClasseAmortizacoes("Viaturas de passageiros - Ligeiros", "424.11", "662.411", "482.411", ""));
            DcClasse42ClasseAmortizacoes.Add("42412", new ClasseAmortizacoes("Viaturas de passageiros - Pesados", "424.12", "662.412", "482.412", ""));
            DcClasse42ClasseAmortizacoes.Add("4242", new ClasseAmortizacoes("Viaturas de mercadorias", "424.2", "662.42", "482.42", ""));
            DcClasse42ClasseAmortizacoes.Add("4243", new ClasseAmortizacoes("Tratores e outras viaturas agrícolas", "424.3", "662.43", "482.43", ""));
            DcClasse42ClasseAmortizacoes.Add("4249", new ClasseAmortizacoes("Outras viaturas", "424.9", "662.49", "482.49", ""));
            DcClasse42ClasseAmortizacoes.Add("425", new ClasseAmortizacoes("Ferramentas e utensílios", "425", "662.5", "482.5", ""));
            DcClasse42ClasseAmortizacoes.Add("4261", new ClasseAmortizacoes("Equipamento e material de informática", "426.1", "662.61", "482.61", ""));
            DcClasse42ClasseAmortizacoes.Add("4262", new ClasseAmortizacoes("Equipamento de escritório", "426.2", "662.62", "482.62", ""));
            DcClasse42ClasseAmortizacoes.Add("4269", new ClasseAmortizacoes("Outro equipamento administrativo", "426.9", "662.69", "482.69", ""));
            DcClasse42ClasseAmortizacoes.Add("427", new ClasseAmortizacoes("Taras e vasilhame", "427", "662.7", "482.7", ""));
            // Second year split: "4291" and "4299" use 662.81 up to 2016 and 662.8 from 2017.
            // Their 482 codes are the same in both cases.
            if (Ano <= 2016)
            {
                DcClasse42ClasseAmortizacoes.Add("4291", new ClasseAmortizacoes("Outras imobilizações corpóreas - livros", "429.1", "662.81", "482.91", ""));
                DcClasse42ClasseAmortizacoes.Add("4299", new ClasseAmortizacoes("Outras imobilizações corpóreas", "429.9", "662.81", "482.99", ""));
            }
            else
            {
                DcClasse42ClasseAmortizacoes.Add("4291", new ClasseAmortizacoes("Outras imobilizações corpóreas - livros", "429.1", "662.8", "482.91", ""));
                DcClasse42ClasseAmortizacoes.Add("4299", new ClasseAmortizacoes("Outras imobilizações corpóreas", "429.9", "662.8", "482.99", ""));
            }

            // The class-43 entries map to 663x and 483x codes written without dots. Keys "4321"
            // and "4322" both map to 6632 / 4832.
            DcClasse42ClasseAmortizacoes.Add("431", new ClasseAmortizacoes("Despesas de instalação", "431", "6631", "4831", ""));
            DcClasse42ClasseAmortizacoes.Add("4321", new ClasseAmortizacoes("Despesas de investigação e de desenvolvimento", "4321", "6632", "4832", ""));
            DcClasse42ClasseAmortizacoes.Add("4322", new ClasseAmortizacoes("Despesas de investigação e de desenvolvimento", "4322", "6632", "4832", ""));
            DcClasse42ClasseAmortizacoes.Add("433", new ClasseAmortizacoes("Propriedade industrial e outros direitos", "433", "6633", "4833", ""));
            DcClasse42ClasseAmortizacoes.Add("435", new ClasseAmortizacoes("Programas de Computador", "435", "6635", "4835", ""));

            return DcClasse42ClasseAmortizacoes;
        }
    }
}
