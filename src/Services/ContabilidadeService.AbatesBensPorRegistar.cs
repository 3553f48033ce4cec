/*
 * Builds two accounting views over the inventory and accounting databases: per-cost-centre figures
 * for assets disposed of in a given month, and the accounting commitments that have no inventory
 * number yet. The disposal method runs one SQL query, then for each returned cost-centre row loads
 * or computes the asset's amortisation history and scales the totals by that cost centre's
 * percentage. The rows are grouped per asset so that helpers can adjust the shares against
 * per-asset totals. The commitment methods query the accounting database, count the commitments or
 * match them with their encargo data, and return 0 or an empty list when there is no accounting
 * database or any step throws.
 */
using Dradetix.Models;
using Dradetix.Services.SNC;
using InovarMais.Core;
using InovarMais.Core.Extensions.Collections;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Extensions.IO;
using InovarMais.Core.Shared;
using InvDAL;
using InvDAL.Dto;
using InvDAL.DAL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using SubSonic;
using ContabilidadeDAL;
using DAL = InvDAL.DAL;
namespace Dradetix.Services
{
    public partial class ContabilidadeService
    {
        /// <summary>
        /// Returns one CAbateBensCentroCustos per asset and cost-centre pair for assets disposed of
        /// in month Mes of year Ano. Each entry holds the asset's prior-year and prior-month
        /// amortisation and its net value at disposal, all scaled by the cost centre's percentage.
        /// Rows that fail any lookup further down are dropped without an error.
        /// </summary>
        public List<CAbateBensCentroCustos> DevValorLiquidoAbateBensCentroCustosMensal(int Ano, int Mes, int MesLancamento, Dictionary<int, CInventario> DcInv)
        {
            // From 2018 onward the whole calculation is handed to ContabilidadeSNC, and only
            // earlier years use the code below.
            if (Ano >= 2018) {
                return new ContabilidadeSNC().DevValorLiquidoAbateBensCentroCustosMensal(Ano, Mes, MesLancamento, DcInv);
            }
            Dictionary<int, List<CAbateBensCentroCustos>> dcCbbPorInventario = new Dictionary<int, List<CAbateBensCentroCustos>>();
            // The school year comes from MesLancamento, not from Mes. For example, Ano 2017 with
            // MesLancamento 5 gives AnoLetivo 2016, while MesLancamento 10 gives 2017.
            int AnoLetivo = Ano - 1;

            if (MesLancamento > 8) {
                AnoLetivo = Ano;
            }

            // Maps a disposal code to its class 6 account. Several codes share one account, and a
            // code missing from this map causes the row to be skipped at the class 42 check below.
            Dictionary<string, string> DCodigoAbateParaClasse6 = new Dictionary<string, string>();
            DCodigoAbateParaClasse6.Add("01", "6942");
            DCodigoAbateParaClasse6.Add("02", "5761");

            DCodigoAbateParaClasse6.Add("03", "6944");
            DCodigoAbateParaClasse6.Add("04", "6944");
            DCodigoAbateParaClasse6.Add("07", "6944");

            DCodigoAbateParaClasse6.Add("05", "6945");

            DCodigoAbateParaClasse6.Add("06", "6948");
            DCodigoAbateParaClasse6.Add("08", "6948");

            List<CAbateBensCentroCustos> lCbb = new List<CAbateBensCentroCustos>();

            // The inner joins return only assets that have an acquisition, cost-centre, disposal
            // and disposal-code row. An asset split over several cost centres comes back as one
            // row per cost centre, and each such row becomes its own result entry.
            string select = DAL.DB
                .Select(
                DAL.I_Inventario.Columns.Pk_Inventario,
                DAL.I_Inventario.Columns.Data,
                DAL.I_Inventario.Columns.Fk_ClassificacaoInventario,
                DAL.I_Inventario.Columns.ClassificacaoPatrimonial,
                DAL.I_Inventario.Columns.NumInventario,
                DAL.I_InventarioAquisicao.ValorColumn.QualifiedName + " AS Valor",
                DAL.I_CentroCustos.Columns.Percentagem,
                DAL.I_CodAbate.DesignacaoColumn.QualifiedName + " AS DescricaoCodAbate",
                DAL.I_CodAbate.CodigoColumn.QualifiedName + " AS CodAbate",
                DAL.I_CentroCustos.Columns.CodNivel1,
                DAL.I_CentroCustos.Columns.CodNivel2,
                DAL.I_CentroCustos.Columns.CodNivel3,
                DAL.I_CentroCustos.Columns.CodNivel4,
                DAL.I_CentroCustos.Columns.CodNivel5,
                DAL.I_CentroCustos.Columns.Nivel1,
                DAL.I_CentroCustos.Columns.Nivel2,
                DAL.I_CentroCustos.Columns.Nivel3,
                DAL.I_CentroCustos.Columns.Nivel4,
                DAL.I_CentroCustos.Columns.Nivel5,
                DAL.I_CentroCustos.Columns.IdEscola,
                DAL.I_CentroCustos.Columns.TipoCusto,
                DAL.I_CentroCustos.Columns.NivelEnsino,
                DAL.I_CentroCustos.Columns.TipoEnsino,
                DAL.I_CentroCustos.Columns.CodigoEscola,
                DAL.I_Inventario.DataAmortizTotalColumn.QualifiedName
                )
                .From(DAL.I_Inventario.Schema)
                .InnerJoin(DAL.I_InventarioAquisicao.Fk_InventarioColumn, DAL.I_Inventario.Pk_InventarioColumn)
                .InnerJoin(DAL.I_CentroCustos.FK_InventarioColumn, DAL.I_Inventario.Pk_InventarioColumn)
                .InnerJoin(DAL.I_InventarioAbate.Fk_InventarioColumn, DAL.I_Inventario.Pk_InventarioColumn)
                .InnerJoin(I_CodAbate.Pk_CodAbateColumn, I_InventarioAbate.Fk_CodAbateColumn)
                .BuildSqlStatement();

            string sql = select;
            // Keeps rows with a non-empty patrimonial classification and a disposal code above
            // zero. The disposal date must fall in the requested year and month, and only
            // cost-centre rows for the computed AnoLetivo are kept.
            sql += "WHERE " + DAL.I_Inventario.Columns.ClassificacaoPatrimonial + "<>'' ";
            sql += "AND " + DAL.I_InventarioAbate.Columns.Fk_CodAbate + ">0 ";
            sql += "AND YEAR(" + DAL.I_InventarioAbate.DataColumn.QualifiedName + ")=@Ano ";
            sql += "AND MONTH(" + DAL.I_InventarioAbate.DataColumn.QualifiedName + ")=@Mes ";
            sql += "AND " + DAL.I_CentroCustos.Columns.AnoLetivo + "=@AnoLetivo ";

            // Keyed by the compacted class 42 code, and looked up once the classification text has
            // been trimmed below.
            Dictionary<string, ClasseAmortizacoes> dcClasseAmortizacoes = DevDcClasse42ParaClasseAmortizacoes(Ano, false);
            DataTable dt = SQL.Q(BdItem.Inventario, sql,
    SQL.Parameter<int>("Ano", Ano),
    SQL.Parameter<int>("Mes", Mes),
    SQL.Parameter<int>("AnoLetivo", AnoLetivo));

            InvDAL.DAL.InventarioService InventServ = new InvDAL.DAL.InventarioService();
            InvService InvServ = new InvService();

            MapasService MapasServ = new MapasService();


            // Alterations and disposals are loaded once, up to 31 December of Ano, and filtered
            // per asset inside the loop. This avoids one query per row.
            DateTime DataFim = new DateTime(Ano, 12, 31);
            List<CInventarioAlteracao> lAlt = MapasServ.DevListaAlteracoes(0, DataFim);


            Dictionary<int, DTOAmortizacao> dcDTOAmortizacoes = InvServ.DevDcAmortizacoes();

            Dictionary<int, string> dcCodigoAquisicao = InventServ.DevDcCodigoAquisicao();
            Dictionary<int, string> dcCodigoAbate = InventServ.DevDcCodigoAbate();
            Dictionary<int, string> dcCodigoAlteracao = InventServ.DevDcCodigoAlteracao();
            List<CInventarioAbate> lAbate = MapasServ.DevListaAbates(DataFim);


            // Amortisations already saved for the year, keyed by inventory id. These take
            // precedence over computing the history again.
            Dictionary<int, List<CAmortizacaoInventario>> dcIdInvAmortizacaoGravada = InvServ.GetDicIdInvAmortizacaoGravada(0, Ano);

            foreach (DataRow row in dt.Rows)
            {
                // A NULL classification falls back to "", so such rows are skipped even though the
                // SQL already excludes empty strings.
                string Adescricao = DataRows.Try<string>(row, DAL.I_Inventario.Columns.ClassificacaoPatrimonial, "");
                if (Adescricao != "")
                {
                    //dados do inventario
                    CAbateBensCentroCustos cbb = new CAbateBensCentroCustos();
                    cbb.Descricao = Adescricao;
                    cbb.ValorAq = Utils.Arrendonda2casas(DataRows.Try<double>(row,"Valor",0)); 
                    cbb.NumInventario = DataRows.Try(row, DAL.I_Inventario.Columns.NumInventario, 0);

                    cbb.CentroCustos = DataRows.Try<string>(row, DAL.I_CentroCustos.Columns.CodNivel5, "");
                    cbb.Percent = DataRows.Try<double>(row, DAL.I_CentroCustos.Columns.Percentagem, 0);
                    cbb.DescricaoCodAbate = DataRows.Try<string>(row, "DescricaoCodAbate", "");
                    cbb.CodAbate = DataRows.Try<string>(row, "CodAbate", "");
                    cbb.Nivel1 = DataRows.Try<string>(row, DAL.I_CentroCustos.Columns.Nivel1, "");
                    cbb.Nivel2 = DataRows.Try<string>(row, DAL.I_CentroCustos.Columns.Nivel2, "");
                    cbb.Nivel3 = DataRows.Try<string>(row, DAL.I_CentroCustos.Columns.Nivel3, "");
                    cbb.Nivel4 = DataRows.Try<string>(row, DAL.I_CentroCustos.Columns.Nivel4, "");
                    cbb.Nivel5 = DataRows.Try<string>(row, DAL.I_CentroCustos.Columns.Nivel5, "");
                    cbb.CodNivel1 = DataRows.Try<string>(row, DAL.I_CentroCustos.Columns.CodNivel1, "");
                    cbb.CodNivel2 = DataRows.Try<string>(row, DAL.I_CentroCustos.Columns.CodNivel2, "");
                    cbb.CodNivel3 = DataRows.Try<string>(row, DAL.I_CentroCustos.Columns.CodNivel3, "");
                    cbb.CodNivel4 = DataRows.Try<string>(row, DAL.I_CentroCustos.Columns.CodNivel4, "");
                    cbb.CodNivel5 = DataRows.Try<string>(row, DAL.I_CentroCustos.Columns.CodNivel5, "");
                    cbb.TipoCusto = DataRows.Try<string>(row, DAL.I_CentroCustos.Columns.TipoCusto, "");
                    cbb.CodigoEscola = DataRows.Try<string>(row, DAL.I_CentroCustos.Columns.CodigoEscola, "");
                    // The reflected account is derived from the level-1 cost-centre code.
                    cbb.ContaRefletida = DevContaRefletida(cbb.CodNivel1, "4");
                    cbb.IdEscola = DataRows.Try(row, DAL.I_CentroCustos.Columns.IdEscola, 0);
                    cbb.TipoEnsino = DataRows.Try<string>(row, DAL.I_CentroCustos.Columns.TipoEnsino, "");
                    cbb.NivelEnsino = DataRows.Try(row, DAL.I_CentroCustos.Columns.NivelEnsino, 0);
                    // The percentage becomes a factor. For example, Percent 25 gives 0.25, and
                    // every amount below is multiplied by it so that each cost centre gets its
                    // share.
                    double ValorPerc = cbb.Percent / 100;


                    //serie de validações para ver se o bem deve ou não aparecer nesse mês.

                    int idinv = DataRows.Try(row, DAL.I_Inventario.Columns.Pk_Inventario, 0);
                    cbb.IdInventario = idinv;
                    // A missing date falls back to 1 January 1900 instead of failing.
                    DateTime datainv = DataRows.Try<DateTime>(row, DAL.I_Inventario.Columns.Data, new DateTime(1900, 1, 1));
                    int fkclassinv = DataRows.Try(row, DAL.I_Inventario.Columns.Fk_ClassificacaoInventario, 0);


                    // Keeps only the code before the first space and removes its dots. For
                    // example, "42.1.2 Edifícios" becomes "4212". Text without a space keeps its
                    // dots and will not match a dictionary key written without them.
                    if (Adescricao.IndexOf(" ") >= 0)
                    {
                        Adescricao = Adescricao.Remove(Adescricao.IndexOf(" "));
                        Adescricao = Adescricao.Replace(".", "");
                    }

                    // All three conditions must hold: a class 42 code, a known amortisation class,
                    // and a mapped disposal code. Otherwise the row produces no entry.
                    if (Adescricao.StartsWith("42") && dcClasseAmortizacoes.ContainsKey(Adescricao) && DCodigoAbateParaClasse6.ContainsKey(cbb.CodAbate))
                    {
                        var classAmort = dcClasseAmortizacoes[Adescricao];
                        cbb.Classe6 = DCodigoAbateParaClasse6[cbb.CodAbate];
                        cbb.ClPatrimonial = classAmort.Classe42.Replace(".", "");
                        cbb.Classe48 = classAmort.Classe48.Replace(".", "");


                        // Builds a minimal in-memory asset holding only the fields the
                        // amortisation routine needs. Nothing here is saved.
                        Dradetix.Models.CInventario Inv = new Dradetix.Models.CInventario();
                        Dradetix.Models.CInventarioAquisicao Aquisicao = new Dradetix.Models.CInventarioAquisicao();

                        Inv.Pk_Inventario = idinv;
                        Inv.Fk_ClassificacaoInventario = fkclassinv;
                        Aquisicao.Valor = cbb.ValorAq;
                        Aquisicao.Fk_CodAquisicao = 0;
                        Inv.Data = datainv;

                        // DateTime.MinValue stands for "no date in the row". It is turned into
                        // null so that the asset counts as not fully amortised.
                        DateTime? DataAmortTotal = DataRows
                            .Try<DateTime>(row, DAL.I_Inventario.Columns.DataAmortizTotal, DateTime.MinValue);
                        if (DataAmortTotal == DateTime.MinValue)
                            DataAmortTotal = null;
                        Inv.DataAmortizTotal = DataAmortTotal;

                        // An asset with no amortisation settings is dropped.
                        DTOAmortizacao dto = dcDTOAmortizacoes.Try(Inv.Pk_Inventario, null);
                        if (dto != null)
                        {

                            //alteraçao sem aquisiçao dá para confirmar que existe a alteraçao anula.
                            List<CInventarioAlteracao> lsAlteracaoSemAquisicao = lAlt.FindAll(x => x.Fk_Inventario == Inv.Pk_Inventario);

                            // FindAll returns an empty list when nothing matches, so assets
                            // without alterations still go on to the amortisation step.
                            if (lsAlteracaoSemAquisicao != null)
                            {
                                /// alterações

                                CInventarioAbate abate = lAbate.FirstOrDefault(x => x.Fk_Inventario == Inv.Pk_Inventario);
                                // The disposal found for the asset can be null when lAbate holds
                                // none for it.
                                Inv.LstAlteracao = lsAlteracaoSemAquisicao;
                                Inv.Aquisicao = Aquisicao;
                                Inv.Abate = abate;

                                /// amortizações

                                // recupera amortizaçoes do bem na base de dados caso estiver gravada
                                // pois se ele for abatido no último mês do ano, não vai buscar o ano ao inventario.ProcessaAmortizacaoAnualComMensal.
                                if (dcIdInvAmortizacaoGravada.ContainsKey(Inv.Pk_Inventario))
                                    Inv.LstAmortizacao = dcIdInvAmortizacaoGravada[Inv.Pk_Inventario];
                                else
                                    Inv.ProcessaAmortizacaoAnualComMensal(dto, dcCodigoAlteracao, dcCodigoAbate, dcCodigoAquisicao, lsAlteracaoSemAquisicao, abate, Aquisicao, DateTime.Today);

                                // Only assets with an amortisation list reach the result. An asset
                                // with no list is left out entirely.
                                if (Inv.LstAmortizacao != null)
                                {
                                    cbb.AmortAnoAnterior = 0;

                                    // Sums every amortisation dated up to the previous year. For
                                    // example, 1000 and 500 in earlier years with Percent 40 give
                                    // 600.
                                    List<CAmortizacaoInventario> lstAmortAteAnoAnterior = Inv.LstAmortizacao.FindAll(x => x.Data.Year <= Ano - 1);
                                    cbb.AmortAnoAnterior = lstAmortAteAnoAnterior.Sum(x => x.ValorAmortizacao * ValorPerc);


                                    if (Mes > 1)
                                    {
                                        int MesAnterior = Mes - 1;
                                        // Sums this year's amortisations from January through the
                                        // month before Mes, then scales them. For example, Mes 3
                                        // adds January and February. For Mes 1 there is no earlier
                                        // month, so the value is 0.
                                        double somaamort = Inv.LstAmortizacao.FindAll(x => x.Data.Year == Ano && x.Data.Month <= MesAnterior).Sum(x => x.ValorAmortizacao);
                                        cbb.AmortMesAnterior = somaamort * ValorPerc;
                                    }
                                    else
                                    {
                                        cbb.AmortMesAnterior = 0;
                                    }

                                    #region valor liquido
                                    // The net value comes from the last entry of type "Abate". If
                                    // there is none, ValorLiquido keeps its default.
                                    CAmortizacaoInventario Ultima = Inv.LstAmortizacao.LastOrDefault(x => x.Tipo == "Abate");
                                    if (Ultima != null)
                                    {
                                        cbb.ValorLiquido = Ultima.ValorLiquido * ValorPerc;
                                    }
                                    #endregion

                                    cbb.Ano = Ano;
                                    cbb.Mes = Mes;

                                    // não contar meses anteriores, deixar só o mês pretendido. Se eu quiser listar meses anteriores, devo procura-los.
                                    lCbb.Add(cbb);
                                    // The same cbb object goes into both lCbb and dcCbbPorInventario, so
                                    // any change the rounding helpers make to the per-asset lists
                                    // also shows in the returned list.
                                    if (!dcCbbPorInventario.ContainsKey(cbb.IdInventario))
                                        dcCbbPorInventario.Add(cbb.IdInventario, new List<CAbateBensCentroCustos>());

                                    // Groups the cost-centre shares of one asset so that the
                                    // helpers below can compare them with the asset's totals.
                                    dcCbbPorInventario[cbb.IdInventario].Add(cbb);
                                }
                              
                            }
                        }
                    }
                }
            }



            // Per asset, the shares are summed in decimal and the sums go through
            // Utils.Arrendonda2casas. Each sum is then passed with the list to a helper: net value
            // first, then the prior-year amount, then the prior-month amount.
            foreach (int idinv in dcCbbPorInventario.Keys)
            {
                List<CAbateBensCentroCustos> lstAbatesInv = dcCbbPorInventario[idinv];
                decimal valor_liquido_bens = Utils.Arrendonda2casas(lstAbatesInv.Sum(x => (decimal)x.ValorLiquido));
                decimal soma_amortizacao_mesanterior = Utils.Arrendonda2casas( lstAbatesInv.Sum(x => (decimal)x.AmortMesAnterior));
                decimal soma_depreciacao_acumulada = Utils.Arrendonda2casas( lstAbatesInv.Sum(x => (decimal)x.AmortAnoAnterior));

                TrataCasasDecimaisAbateValorLiquido(ref lstAbatesInv, valor_liquido_bens);
                TrataCasasDecimaisAbateAnoAnterior(ref lstAbatesInv, soma_depreciacao_acumulada);
                TrataCasasDecimaisAbateMesAnterior(ref lstAbatesInv, soma_amortizacao_mesanterior);
            }


            // The returned entries are the same objects the helpers worked on.
            return lCbb;

        }


        /// <summary>
        /// Counts distinct (encargo, SASE flag, year) groups of commitments that have no inventory
        /// number. Returns 0 when there is no accounting database or the query throws.
        /// </summary>
        public int GetNumBensPorRegistarDaContabilidade()
        {
            if (!TemContabilidade())
                return 0;
            try
            {
                // 19/03/2020 para bater certo com a contabilidade
                string sql = "SELECT FK_Encargo,EncargoDoSASE,AnoEconomico FROM M_CompromissosInventario ";
                // NumInv 0 and NULL both count as unregistered, and only years after 2016 are
                // included. Unlike the list method below, there is no join to the value rows here,
                // so commitments without value lines are also counted.
                sql += "WHERE (NumInv=0 OR NumInv IS NULL) AND AnoEconomico>2016 ";
                sql += "GROUP BY FK_Encargo,EncargoDoSASE,AnoEconomico";
                return SQL.Q(BdItem.Contab, sql, SQL.EmptyParam).Rows.Count;

            }
            catch
            {
                return 0;
            }
        }


        /// <summary>
        /// Arranjar uma lista de inventario já com o proprio encargo, para mostrar no sistema de inventario
        /// </summary>
        public List<InventarioEncargo> GetBensPorRegistarDaContabilidade()
        {
            // Every exit returns this list, so callers never receive null.
            List<InventarioEncargo> lstInventarioEncargo = new List<InventarioEncargo>();
            if (!TemContabilidade())
                return lstInventarioEncargo;

            try
            {
                // 19/03/2020 para bater certo com a contabilidade
                string sql = "SELECT FK_Encargo,EncargoDoSASE,AnoEconomico FROM M_CompromissosInventario ";
                // The inner join keeps only commitments that have at least one value line.
                sql += "INNER JOIN M_CompromissosInventarioValores on M_CompromissosInventarioValores.FK_CompromissosInventario=M_CompromissosInventario.PK_CompromissosInventario ";
                sql += "WHERE (NumInv=0 OR NumInv IS NULL) AND AnoEconomico>2016 ";
                sql += "GROUP BY FK_Encargo,EncargoDoSASE,AnoEconomico";
                DataTable dt = SQL.Q(BdItem.Contab, sql, SQL.EmptyParam);

                // With no encargo ids there is nothing to look up, so the method returns the empty
                // list before running the encargo queries.
                List<int> lEncargo = dt.Distinct("FK_Encargo").ToList();
                if (lEncargo.Count == 0)
                    return lstInventarioEncargo;

                // SASE encargos are looked up by FK_EncargoSASE. Non-SASE encargos are looked up
                // further down by PK_Encargo where FK_EncargoSASE is 0. Both lookups use the ids
                // from the first query.
                string sql_s = "select FK_EncargoSASE, DataRDF, NumeroRDF,ValorTotalComIva from M_Encargo where FK_EncargoSASE>0 and AnoEconomico>2016 and FK_EncargoSASE IN " + Utils.BuildIN(lEncargo);
                DataTable dts = SQL.Q(BdItem.Contab, sql_s, SQL.EmptyParam);

                // Tuple items are: id, RDF date, RDF number and total value including VAT. Rows
                // with a zero id or no RDF date are skipped, and the first row for an id wins.
                Dictionary<int, Tuple<int, DateTime, int,double>> dcEncargosSASE = new Dictionary<int, Tuple<int, DateTime, int, double>>();
                foreach (DataRow r in dts.Rows)
                {
                    int PK_EncargoSASE = DataRows.Try(r, "FK_EncargoSASE", 0);
                    if (PK_EncargoSASE == 0)
                        continue;
                    DateTime DataRDF = DataRows.Try(r, "DataRDF", DateTime.MinValue);
                    if (DataRDF == DateTime.MinValue)
                        continue;
                    int NumeroRDF = DataRows.Try(r, "NumeroRDF", 0);
                    double ValorTotalComIva = DataRows.Try(r, "ValorTotalComIva", 0D);
                    if (!dcEncargosSASE.ContainsKey(PK_EncargoSASE))
                        dcEncargosSASE.Add(PK_EncargoSASE, new Tuple<int, DateTime, int,double>(PK_EncargoSASE, DataRDF, NumeroRDF, ValorTotalComIva));
                }

                // Same filtering as the SASE lookup, but keyed by the encargo's own primary key.
                string sql_n = "select PK_Encargo, DataRDF, NumeroRDF,ValorTotalComIva from M_Encargo where FK_EncargoSASE=0 and AnoEconomico>2016 AND PK_Encargo IN " + Utils.BuildIN(lEncargo);
                DataTable dtn = SQL.Q(BdItem.Contab, sql_n, SQL.EmptyParam);

                Dictionary<int, Tuple<int, DateTime, int, double>> dcEncargosNaoSASE = new Dictionary<int, Tuple<int, DateTime, int, double>>();
                foreach (DataRow r in dtn.Rows)
                {
                    int PK_Encargo = DataRows.Try(r, "PK_Encargo", 0);
                    if (PK_Encargo == 0)
                        continue;
                    DateTime DataRDF = DataRows.Try(r, "DataRDF", DateTime.MinValue);
                    if (DataRDF == DateTime.MinValue)
                        continue;
                    int NumeroRDF = DataRows.Try(r, "NumeroRDF", 0);
                    double ValorTotalComIva = DataRows.Try(r, "ValorTotalComIva", 0D);
                    if (!dcEncargosNaoSASE.ContainsKey(PK_Encargo))
                        dcEncargosNaoSASE.Add(PK_Encargo, new Tuple<int, DateTime, int, double>(PK_Encargo, DataRDF, NumeroRDF, ValorTotalComIva));
                }

                if (dt.Rows.Count > 0)
                {
                    // Adds up QT per encargo and SASE flag over all commitments after 2016, with
                    // no NumInv filter. The quantity therefore covers every value line of the
                    // encargo, not only the lines that have no inventory number.
                    string sqlQuantidades = "SELECT M_CompromissosInventario.FK_Encargo,SUM(M_CompromissosInventarioValores.QT) AS quant,M_CompromissosInventario.EncargoDoSASE ";
                    sqlQuantidades += "FROM M_CompromissosInventario ";
                    sqlQuantidades += "INNER JOIN M_CompromissosInventarioValores on M_CompromissosInventarioValores.FK_CompromissosInventario=M_CompromissosInventario.PK_CompromissosInventario ";
                    sqlQuantidades += "WHERE M_CompromissosInventario.AnoEconomico>2016 ";
                    sqlQuantidades += "GROUP BY M_CompromissosInventario.FK_Encargo,M_CompromissosInventario.EncargoDoSASE ";
                    DataTable dtQuantidades = SQL.Q(BdItem.Contab, sqlQuantidades, SQL.EmptyParam);

                    foreach (DataRow dr in dtQuantidades.Rows)
                    {
                        int encargo = DataRows.Try(dr, "FK_Encargo", 0);
                        bool EncargoDoSASE = DataRows.Try(dr, "EncargoDoSASE", false);
                        DateTime DataRDF = DateTime.MinValue;
                        int NumeroRDF = 0;
                        double ValorTotalComIva = 0;
                        // The SASE flag decides which dictionary to use. Both dictionaries hold
                        // only ids from the first query, so this step also drops encargos that
                        // were not unregistered.
                        if (EncargoDoSASE)
                        {
                            if (!dcEncargosSASE.ContainsKey(encargo))
                                continue;
                            var dadosEncargo = dcEncargosSASE[encargo];
                            DataRDF = dadosEncargo.Item2;
                            NumeroRDF = dadosEncargo.Item3;
                            ValorTotalComIva = dadosEncargo.Item4;
                        }
                        else
                        {
                            if (!dcEncargosNaoSASE.ContainsKey(encargo))
                                continue;
                            var dadosEncargo = dcEncargosNaoSASE[encargo];
                            DataRDF = dadosEncargo.Item2;
                            NumeroRDF = dadosEncargo.Item3;
                            ValorTotalComIva = dadosEncargo.Item4;
                        }

                        double qt = DataRows.Try(dr, "Quant", 0D);
                        // The placeholder asset carries only the RDF date and an empty
                        // acquisition, which is enough for display in the inventory screen.
                        CInventario inv = new CInventario();
                        inv.Aquisicao = new CInventarioAquisicao();
                        inv.Data = DataRDF;
                        // Produces text such as "Data RDF: 05-03-2019, Nº RDF: 12, Valor: 150.00,
                        // (3) produto(s)". The value and the quantity are formatted with the
                        // current culture.
                        string msg = "Data RDF: " + DataRDF.ToString("dd-MM-yyyy") + ", Nº RDF: " + NumeroRDF + ", Valor: " + ValorTotalComIva.ToString("0.00") + ", (" + qt + ") produto(s)";
                        InventarioEncargo ie = new InventarioEncargo(inv, DataRDF, encargo, ValorTotalComIva, msg, EncargoDoSASE);
                        lstInventarioEncargo.Add(ie);
                    }
                }
                return lstInventarioEncargo;
            }
            catch
            {
                // Any exception returns whatever was built so far, which may be a partial list.
                return lstInventarioEncargo;
            }
        }//fim: GetBensPorRegistarDaContabilidade
    }
}
