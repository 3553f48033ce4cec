/*
 * Builds a ZIP of 24 spreadsheets describing the inventory as of the end of a chosen month.
 * GetZipSIC_EstrDados loads the inventory and drops depreciation rows dated after the last day of
 * that month. It also blanks disposals dated after that day and shortens each classification. It
 * then sorts every item by classification prefix into one of six lists held in fields. Each
 * private sheet method builds a DataTable from a fixed header list, fills rows from LstBens or
 * from one of those lists, and turns it into bytes. Sixteen of the 24 sheets carry headers only;
 * the fields must be filled before any sheet method runs, which GetZipSIC_EstrDados ensures by
 * building its dictionary of sheets last.
 */
using Dradetix.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Dradetix.Services
{
    /// <summary>
    /// Holds the loaded inventory, the two code dictionaries and the six per-category lists between
    /// the loading step and the sheet builders, so one instance carries the state of one export at
    /// a time. Until GetZipSIC_EstrDados runs, every field is null, and a sheet method that reads
    /// one would throw a NullReferenceException.
    /// </summary>
    public class ExportacaoDados
    {
        /// <summary>
        /// Every loaded item, shared by reference with the six category lists. Its items are
        /// changed in place while loading (classification, depreciation rows, disposal), and the
        /// disposals and depreciation sheets read this list directly instead of a category list.
        /// </summary>
        private List<CInventario> LstBens;
        /// <summary>
        /// Text for each acquisition key, looked up with Aquisicao.Fk_CodAquisicao by the asset
        /// sheets; a key with no entry is written as an empty cell instead of throwing
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<int, string> DcCodigoAquisicao;
        /// <summary>
        /// Text for each disposal key, read only by the disposals sheet through Abate.Fk_CodAbate;
        /// an unknown key yields an empty "Tipo Abate" cell.
        /// </summary>
        private Dictionary<int, string> DcCodigoAbate;
        /// <summary>
        /// The six category lists hold references to items of LstBens, not new objects, and
        /// together they partition it: the routing loop puts each item in exactly one of them. Each
        /// list is read only by its own sheet method (buildings, intangibles, books, vehicles,
        /// land, movable goods).
        /// </summary>
        private List<CInventario> _lstEdificios;
        private List<CInventario> _lstIncorporeos;
        private List<CInventario> _lstLivros;
        private List<CInventario> _lstViaturas;
        private List<CInventario> _lstTerrenos;
        private List<CInventario> _lstMoveis;

        /// <summary>
        /// Retorna o ZIP de acordo com a estrutura do SIC-AP
        /// </summary>
        public byte[] GetZipSIC_EstrDados(int Ano, int Mes)
        {
            // The result of CarregaInventario replaces LstBens outright, so nothing from the list
            // of an earlier call on this instance is kept.
            InvService srvInv = new InvService();
            // Loads the inventory as it stands today. The cut to the chosen month is applied
            // afterwards, and only to the depreciation rows and the disposals at the next steps,
            // so every sheet built later sees the trimmed lists.
            this.LstBens = srvInv.CarregaInventario(true, System.DateTime.Today, true, true, true, new List<int>(), false);
            // The end of the chosen month at midnight: for Mes = 4, DaysInMonth gives 30 and
            // DataFinal is day 30 at 00:00. A row or disposal stamped later on that same day
            // compares greater and is treated as falling after the month. A Mes outside 1 to 12
            // makes DaysInMonth throw ArgumentOutOfRangeException, after the inventory has already
            // been loaded.
            DateTime DataFinal = new DateTime(Ano, Mes, System.DateTime.DaysInMonth(Ano, Mes));
            // Changes here are made on the item objects themselves. Every list filled below and
            // every sheet built later therefore sees the stripped classification, the trimmed
            // depreciation rows and the blanked disposals.
            foreach (CInventario objInv in this.LstBens)
            {
                // Dots are removed so that prefixes can be tested as plain digits. For example,
                // "401.06.01" becomes "4010601". A null classification stays null through the ?.
                // operator and is routed to movable goods further down.
                objInv.Classificacao = objInv.Classificacao?.Replace(".", "");
                // Passes the dot-free text through Utils.StrLeft with a length of 7. The routing
                // tests below compare at most five leading characters, and the shortened value is
                // what the "DRADETIX" column of each asset sheet prints.
                objInv.Classificacao = Utils.StrLeft(objInv.Classificacao, 7);
                // Keeps rows dated up to and including DataFinal. For Mes = 4, a row dated day 30
                // at 00:00 stays and one at 00:01 the same day is removed. From here on, First and
                // Last in the sheet methods see only the rows up to the month's end, so the
                // reported lives and net values are those at that month.
                objInv.LstAmortizacao.RemoveAll((CAmortizacaoInventario x) => x.Data > DataFinal);
                // A disposal after the chosen month had not happened yet at its end.
                if (objInv.Abate != null && objInv.Abate.Data > DataFinal)
                    objInv.Abate = new CInventarioAbate();
            }
            // The code dictionaries do not depend on the chosen month; they are loaded once per
            // call and replace any left from an earlier call.
            MapasService srvMapas = new MapasService();
            this.DcCodigoAquisicao = srvMapas.DevDcCodigoAquisicao();
            this.DcCodigoAbate = srvMapas.DevDcCodigoAbate();
            // The lists are recreated on each call, so an item sorted during an earlier call on
            // this instance is not counted twice.
            this._lstEdificios = new List<CInventario>();
            this._lstIncorporeos = new List<CInventario>();
            this._lstLivros = new List<CInventario>();
            this._lstViaturas = new List<CInventario>();
            this._lstTerrenos = new List<CInventario>();
            this._lstMoveis = new List<CInventario>();
            // These are the prefixes that send an item to the land sheet, without dots as the
            // classification above. Some of them also start with "4", so land is tested before the
            // buildings branch.
            List<string> lstClassificacoesTerrenos = new List<string> { "3", "40106", "40107", "40201" };
            // Prefixes of items that do not belong to movable goods. Each of them is also claimed
            // by an earlier branch of the loop below, so this list only confirms what those
            // branches have already taken.
            List<string> lstClassifIgnorarMoveis = new List<string> { "2", "4", "10605", "10102", "3" };
            // The order of the tests decides where an item goes, and each item lands in at most
            // one list. For example, "40106" goes to land and never to buildings, and any "2..."
            // goes to vehicles.
            foreach (CInventario objInv in this.LstBens)
            {
                string classificacao = objInv.Classificacao;
                // A null classification cannot be tested by prefix, so it goes straight to movable
                // goods. GetTipoBemPorClassificacao likewise returns 2 for null, the same code as
                // its final fallback.
                if (classificacao == null)
                {
                    this._lstMoveis.Add(objInv);
                }
                else if (classificacao.StartsWith("10102"))
                {
                    this._lstIncorporeos.Add(objInv);
                }
                else if (classificacao.StartsWith("10605"))
                {
                    this._lstLivros.Add(objInv);
                }
                else if (classificacao.StartsWith("2"))
                {
                    this._lstViaturas.Add(objInv);
                }
                else if (Utils.StartsWithAny(classificacao, lstClassificacoesTerrenos))
                {
                    this._lstTerrenos.Add(objInv);
                }
                else if (classificacao.StartsWith("4"))
                {
                    this._lstEdificios.Add(objInv);
                }
                else if (!Utils.StartsWithAny(classificacao, lstClassifIgnorarMoveis))
                {
                    // Se não começa com nenhum desses, é móvel
                    this._lstMoveis.Add(objInv);
                }
            }
            // The dictionary initializer calls each sheet method in the order listed, after all
            // the fields above are filled. The keys name the entries, and "xls" is passed to
            // Utils.ZipFiles alongside them. Two equal keys would make Dictionary.Add throw
            // ArgumentException before any zipping. The keys for the responsibles and services
            // sheets carry accents that their method names lack.
            return Utils.ZipFiles(new Dictionary<string, byte[]>
            {
                { "SIC_EstrDados_Grandes_Reparacoes_Outras_Alt_v1_00", this.SIC_EstrDados_Grandes_Reparacoes_Outras_Alt_v1_00() },
                { "SIC_EstruDados_Abates_v1_00", this.SIC_EstruDados_Abates_v1_00() },
                { "SIC_EstruDados_Amortizacoes_v3_00", this.SIC_EstruDados_Amortizacoes_v3_00() },
                { "SIC_EstruDados_CapitalArboreo", this.SIC_EstruDados_CapitalArboreo() },
                { "SIC_EstruDados_Edificios", this.SIC_EstruDados_Edificios() },
                { "SIC_EstruDados_Incorporeos", this.SIC_EstruDados_Incorporeos() },
                { "SIC_EstruDados_Infraestr_Aguas", this.SIC_EstruDados_Infraestr_Aguas() },
                { "SIC_EstruDados_Infraestr_Saneamento", this.SIC_EstruDados_Infraestr_Saneamento() },
                { "SIC_EstruDados_Infraestr_Viarias", this.SIC_EstruDados_Infraestr_Viarias() },
                { "SIC_EstruDados_Livros", this.SIC_EstruDados_Livros() },
                { "SIC_EstruDados_Locais", this.SIC_EstruDados_Locais() },
                { "SIC_EstruDados_Moveis", this.SIC_EstruDados_Moveis() },
                { "SIC_EstruDados_OutrasConstrucoes", this.SIC_EstruDados_OutrasConstrucoes() },
                { "SIC_EstruDados_OutrasInfraestr", this.SIC_EstruDados_OutrasInfraestr() },
                { "SIC_EstruDados_Partes_Capital", this.SIC_EstruDados_Partes_Capital() },
                { "SIC_EstruDados_ProcAdministrativo", this.SIC_EstruDados_ProcAdministrativo() },
                { "SIC_EstruDados_Reg_Conservatoria", this.SIC_EstruDados_Reg_Conservatoria() },
                { "SIC_EstruDados_Reg_Financas", this.SIC_EstruDados_Reg_Financas() },
                { "SIC_EstruDados_Responsáveis", this.SIC_EstruDados_Responsaveis() },
                { "SIC_EstruDados_Serviços", this.SIC_EstruDados_Servicos() },
                { "SIC_EstruDados_Subsidios_Contratos", this.SIC_EstruDados_Subsidios_Contratos() },
                { "SIC_EstruDados_Terrenos", this.SIC_EstruDados_Terrenos() },
                { "SIC_EstruDados_Viaturas", this.SIC_EstruDados_Viaturas() },
                { "SIC_EstruDados_Zonas", this.SIC_EstruDados_Zonas() }
            }, "xls");
        }

        #region Metodos

        /// <summary>
        /// Sheet with headers only: eleven columns and no rows, since it reads no inventory data.
        /// "Tipo" and "Vida Adicional" share one source line but stay two separate columns.
        /// </summary>
        private byte[] SIC_EstrDados_Grandes_Reparacoes_Outras_Alt_v1_00()
        {
            DataTable dt = new DataTable();
            List<string> lstColunas = new List<string>
                {
                  "Tipo Bem"
                , "Nº Inventário"
                , "NºOrdem"
                , "Data"
                , "Entidade"
                , "Valor"
                , "Tipo", "Vida Adicional"
                , "Estado Conservação"
                , "Motivo"
                , "Descrição"
            };
            dt.Columns.AddRange(Utils.CriarColunasDataTable(lstColunas));
            dt.AcceptChanges();

            // The bytes returned here become the ZIP entry stored under this sheet's key in
            // GetZipSIC_EstrDados.
            return Utils.ExportToNewByteArrayExcel(dt);
        }
        /// <summary>
        /// Disposals sheet: one row per item whose Abate is set and carries a disposal key above
        /// zero. An item whose disposal fell after the chosen month was given a new
        /// CInventarioAbate while loading, and it drops out here only if that object's key is not
        /// above zero.
        /// </summary>
        private byte[] SIC_EstruDados_Abates_v1_00()
        {
            DataTable dt = new DataTable();
            List<string> lstColunas = new List<string>
                {
                  "Tipo Bem"
                , "Nº Inventário"
                , "Data"
                , "Tipo Abate"
                , "Valor Receita"
                , "Valor Indemnização Seguro"
                , "Entidade"
                , "Destino"
                , "Observações"
                , "Dt.delib"
                , "Dt.Despacho"
                , "Quantidade"
            };
            dt.Columns.AddRange(Utils.CriarColunasDataTable(lstColunas));
            dt.AcceptChanges();

            // Items with a null Abate and items with a key of zero or below are both skipped, so
            // an item with no disposal record never produces a row.
            var lstAbatidos = LstBens.FindAll(x => x.Abate != null && x.Abate.Fk_CodAbate > 0);

            // Set once and never changed, so the insurance column of every row reads "0.00", or
            // "0,00" under a culture whose decimal separator is a comma.
            decimal ValorIndemnizacaoSeguro = 0;
            foreach (CInventario inv in lstAbatidos)
            {
                // The type code comes from Ceconomica, not from Classificacao, so it can differ
                // from the list the item was routed to. Ceconomica was neither stripped nor
                // shortened while loading, and GetTipoBemPorClassificacao removes its dots itself.
                int TipoBemPorClassificacao = GetTipoBemPorClassificacao(inv.Ceconomica);
                // An unknown disposal key writes an empty "Tipo Abate" instead of throwing
                // KeyNotFoundException.
                string TipoAbate = DcCodigoAbate.ContainsKey(inv.Abate.Fk_CodAbate) ? DcCodigoAbate[inv.Abate.Fk_CodAbate] : "";
                // Twelve values for twelve columns, matched by position; the last six, from
                // "Entidade" to "Quantidade", are written empty. DataRowCollection.Add throws
                // ArgumentException when given more values than there are columns, so removing a
                // header without its value breaks the whole export.
                dt.Rows.Add(new object[] {
                    TipoBemPorClassificacao,
                    inv.NumInventario,
                    inv.Abate.Data.ToString("yyyy-MM-dd"),
                    TipoAbate,
                    inv.Abate.Receita.ToString("0.00"),
                    ValorIndemnizacaoSeguro.ToString("0.00"),
                    "",
                    "",
                    "",
                    "",
                    "",
                    ""
                });
            }
            dt.AcceptChanges();

            return Utils.ExportToNewByteArrayExcel(dt);
        }
        /// <summary>
        /// Depreciation summary sheet, built from LstBens rather than from a category list, so it
        /// also covers disposed items and items with no depreciation rows.
        /// </summary>
        private byte[] SIC_EstruDados_Amortizacoes_v3_00()
        {
            DataTable dt = new DataTable();
            List<string> lstColunas = new List<string>
                {
                    "Tipo Bem",
                    "Nº Inventário",
                    "Data",
                    "Taxa amortização",
                    "Valor amortização",
                    "Valor Acumulado",
                    "Nº anos decorridos",
                    "Conta Amort.Ac.",
                    "Conta Amort.Exercício",
                    "Anotação",
                    "Vida atual",
                    "Valor Líquido"
                };
            dt.Columns.AddRange(Utils.CriarColunasDataTable(lstColunas));
            dt.AcceptChanges();

            // One row per loaded item, summarising only the depreciation rows kept up to the
            // month's end.
            foreach (var invBem in LstBens)
            {
                int VidaInicial = 0;
                double TaxaAmortizacao = 0;
                int VidaActual = 0;
                // Defaults used when an item has no depreciation rows left. The net value column
                // falls back to the acquisition value, the lives, rate and period amount read 0,
                // and the date is empty.
                double ValorInicial = invBem.Aquisicao.Valor;
                double ValorAmortizacao = 0;
                string DataUltimaLiquid = "";

                // First and Last follow the order of the list returned by the loader. The rate and
                // initial life come from the first row; the current life, net value, period amount
                // and date come from the last row.
                if (invBem.LstAmortizacao.Count > 0)
                {
                    var first = invBem.LstAmortizacao.First();
                    var last = invBem.LstAmortizacao.Last();

                    VidaInicial = first.VidaUtil;
                    TaxaAmortizacao = first.Taxa;
                    VidaActual = last.VidaUtil;
                    ValorInicial = last.ValorLiquido;
                    ValorAmortizacao = last.ValorAmortizacao;
                    DataUltimaLiquid = last.Data.ToString("yyyy-MM-dd");

                }

                // Years elapsed, counted as the drop in remaining life between the first and last
                // rows. VidaUtil 10 on the first row and 7 on the last gives 3; with one row or
                // none the result is 0.
                int NumAnos = VidaInicial - VidaActual;

                // Classificacao is already dot-free and shortened at this point, so the Replace
                // inside GetTipoBemPorClassificacao has nothing to remove here.
                int TipoBemPorClassificacao = GetTipoBemPorClassificacao(invBem.Classificacao);
                double ValorAcumulado = 0;
                // Accumulated depreciation is the sum of ValorAmortizacao over the kept rows only,
                // so rows after the month do not count. Rows of 120, 120 and 60 give 300, written
                // "300.00".
                for (int i = 0; i < invBem.LstAmortizacao.Count; i++)
                {
                    ValorAcumulado += invBem.LstAmortizacao[i].ValorAmortizacao;
                }

                string DataInicioAmortizacao = "";

                if (invBem.Aquisicao.DataInicio != new DateTime(1900, 1, 1))
                {
                    DataInicioAmortizacao = invBem.Aquisicao.DataInicio.ToString("yyyy-MM-dd");
                }

                string codigo_aquisicao = DcCodigoAquisicao.ContainsKey(invBem.Aquisicao.Fk_CodAquisicao) ? DcCodigoAquisicao[invBem.Aquisicao.Fk_CodAquisicao] : "";

                // Amounts and the rate go out as "0.00" text, which follows the current culture's
                // decimal separator: 1234.5 becomes "1234.50" or "1234,50". The elapsed years and
                // the current life are written as integers.
                dt.Rows.Add(new object[] {
                    TipoBemPorClassificacao,
                    invBem.NumInventario,
                    DataUltimaLiquid,
                    TaxaAmortizacao.ToString("0.00"),
                    ValorAmortizacao.ToString("0.00"),
                    ValorAcumulado.ToString("0.00"),
                    NumAnos,
                    "",// Conta Amort Ac.,
                    "",// Conta Amort Exercicio",
                    "",//Anotacao
                    VidaActual,
                    ValorInicial.ToString("0.00"),

                });

            }
            dt.AcceptChanges();

            return Utils.ExportToNewByteArrayExcel(dt);
        }
        /// <summary>
        /// Sheet with headers only; no category list feeds it, so it is exported with no rows.
        /// </summary>
        private byte[] SIC_EstruDados_CapitalArboreo()
        {
            DataTable dt = new DataTable();
            List<string> lstColunas = new List<string>
            {
                "Nº Inventário",
                "Descrição do bem",
                "DRADETIX",
                "Class.Patrimonial",
                "Vida Inicial",
                "Taxa Amortização",
                "Vida Actual",
                "Valor Inicial",
                "Valor Actual",
                "Tipo Valor",
                "Tipo de aquisição",
                "Descrição Aq.",
                "Justificação",
                "Data Aq./Av.",
                "Data Início Utilização",
                "Serviço responsável",
                "Estado Conservação",
                "Nº Processo",
                "Identificação da escritura",
                "Área total",
                "Nat.Juridica",
                "Índice Urbanístico",
                "Natureza Ocupação",
                "Nº do bem subjacente",
                "Ref. na carta",
                "Freguesia",
                "Rua/localidade",
                "Nº",
                "Lote/Andar",
                "Sítio",
                "Cód.Postal"
            };
            dt.Columns.AddRange(Utils.CriarColunasDataTable(lstColunas));
            dt.AcceptChanges();

            return Utils.ExportToNewByteArrayExcel(dt);
        }
        /// <summary>
        /// Buildings sheet: one row per item in _lstEdificios, that is, classifications starting
        /// with "4" that match no land prefix.
        /// </summary>
        private byte[] SIC_EstruDados_Edificios()
        {
            DataTable dt = new DataTable();
            List<string> lstColunas = new List<string>
            {
                "Nº Inventário",
                "Descrição do bem",
                "DRADETIX",
                "Class.Patrimonial",
                "Vida Inicial",
                "Taxa Amortização",
                "Vida Actual",
                "Valor Inicial",
                "Valor Actual",
                "Tipo Valor",
                "Tipo de aquisição",
                "Descrição Aq.",
                "Justificação",
                "Data Aq./Av.",
                "Data Início Utilização",
                "Serviço responsável",
                "Estado Conservação",
                "Nº Processo",
                "Tipo Infra-Estrutura",
                "Tipo Material",
                "Qualidade Construção",
                "Tipologia",
                "Ano Construção",
                "Área total",
                "Nat.Juridica",
                "Índice de Const.",
                "Índice Urbanístico",
                "Natureza Ocupação",
                "Nat.Direitos Autarquia",
                "Entidade",
                "Classificação Histórica",
                "Nº do bem subjacente",
                "Ref. na carta",
                "Freguesia",
                "Rua/localidade",
                "Nº",
                "Lote/Andar",
                "Sítio",
                "Cód.Postal",
                "Entidade ",
                "Percentagem",
                "Tipo",
                "Nº Proc.Adm.",
                "NºProposta",
                "NºProc.Jur.",
                "Data Escr.",
                "Id.Escritura",
                "NºAlvará",
                "Dt Alvará",
                "Dt.Prop.Horiz.",
                "Delib.Assembleia",
                "Dt.Hasta Pública",
                "Data Últ.Alteração",
                "Tipo de Alteração",
                "Seguradora",
                "Ramo",
                "NºApólice",
                "Data",
                "Data Termo",
                "Capital",
                "Prémio"
            };
            dt.Columns.AddRange(Utils.CriarColunasDataTable(lstColunas));
            dt.AcceptChanges();

            foreach (CInventario invEd in this._lstEdificios)
            {
                int VidaInicial = 0;
                double TaxaAmortizacao = 0;
                int VidaActual = 0;
                // Starts as the acquisition value and, when depreciation rows remain, becomes the
                // last row's net value. It fills "Valor Actual", while the "Valor Inicial" column
                // gets Aquisicao.Valor directly.
                double ValorInicial = invEd.Aquisicao.Valor;
                if (invEd.LstAmortizacao.Count > 0)
                {
                    CAmortizacaoInventario PrimeiraLinhaL = invEd.LstAmortizacao.First();
                    CAmortizacaoInventario UltimaLinhaL = invEd.LstAmortizacao.Last();
                    VidaInicial = PrimeiraLinhaL.VidaUtil;
                    TaxaAmortizacao = PrimeiraLinhaL.Taxa;
                    VidaActual = UltimaLinhaL.VidaUtil;
                    ValorInicial = UltimaLinhaL.ValorLiquido;
                }
                string DataUltimaAlteracao = "";
                string TipoAlteracao = "";
                // Only the last entry of LstAlteracao, in list order, is reported, with its date
                // and its code. An empty list leaves both cells empty.
                if (invEd.LstAlteracao.Count > 0)
                {
                    CInventarioAlteracao UltimaAlteracao = invEd.LstAlteracao.Last();
                    DataUltimaAlteracao = UltimaAlteracao.Data.ToString("yyyy-MM-dd");
                    TipoAlteracao = UltimaAlteracao.CodigoAlteracao;
                }

                // Every buildings row reports the same value type, 1.
                int TipoValor = 1; // 1 - Valor de aquisição

                // Total area is length times width: 12.5 by 8 gives 100, written "100.00". If
                // either dimension is 0, the area is 0.
                double Area = invEd.Comprimento * invEd.Largura;
                string TipoAquisicao = "";
                // Data Inicio
                string DataInicioAquisicao = invEd.Aquisicao.DataInicio != new DateTime(1900, 01, 01) ? invEd.Aquisicao.DataInicio.ToString("yyyy-MM-dd") : "";
                // The text found for the acquisition key fills the "Tipo de aquisição" column; a
                // missing key gives an empty cell.
                string DescrAquisicao = DcCodigoAquisicao.ContainsKey(invEd.Aquisicao.Fk_CodAquisicao) ? DcCodigoAquisicao[invEd.Aquisicao.Fk_CodAquisicao] : "";
                // 61 values for 61 columns, matched by position. TipoAquisicao is empty and sits
                // under "Serviço responsável", and the literal "1" fills "Tipo Infra-Estrutura".
                // Unlike the depreciation sheet, TaxaAmortizacao is passed as a number rather than
                // as formatted text.
                dt.Rows.Add(new object[] {
                    invEd.NumInventario,
                    invEd.Nome,
                    invEd.Classificacao,
                    invEd.Cpatrimonial,
                    VidaInicial,
                    TaxaAmortizacao,
                    VidaActual,
                    invEd.Aquisicao.Valor.ToString("0.00"),
                    ValorInicial.ToString("0.00"),
                    TipoValor,
                    DescrAquisicao,
                    "",
                    "",
                    invEd.Data.ToString("yyyy-MM-dd"),
                    DataInicioAquisicao,
                    TipoAquisicao,
                    "",
                    "",
                    "1",
                    "",
                    "",
                    "",
                    "",
                    Area.ToString("0.00"),
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    DataUltimaAlteracao,
                    TipoAlteracao,
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    ""
                });

            }
            dt.AcceptChanges();

            return Utils.ExportToNewByteArrayExcel(dt);
        }
        /// <summary>
        /// Intangibles sheet: one row per item in _lstIncorporeos (classifications starting with
        /// "10102"). Its headers put "Vida Actual" before "Taxa Amortização", and the values below
        /// follow that order.
        /// </summary>
        private byte[] SIC_EstruDados_Incorporeos()
        {
            DataTable dt = new DataTable();
            List<string> lstColunas = new List<string>
            {
                "Nº Inventário",
                "Descrição do bem",
                "DRADETIX",
                "Class.Patrimonial",
                "Vida Inicial",
                "Vida Actual",
                "Taxa Amortização",
                "Valor Inicial",
                "Valor Actual",
                "Tipo Valor",
                "Descr.Aquis.",
                "Motivo Aquis.",
                "Data Aq./Av.",
                "Data Início Utilização",
                "Entidade fornec.",
                "Estado Conservação",
                "Tipo aquisição",
                "Quantidade",
                "Chave Responsável",
                "Unid.Orig/Serviço",
                "Zona", 
                "Data Últ.Alteração"
            };
            dt.Columns.AddRange(Utils.CriarColunasDataTable(lstColunas));
            dt.AcceptChanges();

            foreach (CInventario invE in this._lstIncorporeos)
            {
                int VidaInicial = 0;
                double TaxaAmortizacao = 0;
                int VidaActual = 0;
                double ValorInicial = invE.Aquisicao.Valor;
                if (invE.LstAmortizacao.Count > 0)
                {
                    CAmortizacaoInventario PrimeiraLinhaL = invE.LstAmortizacao.First();
                    CAmortizacaoInventario UltimaLinhaL = invE.LstAmortizacao.Last();
                    VidaInicial = PrimeiraLinhaL.VidaUtil;
                    TaxaAmortizacao = PrimeiraLinhaL.Taxa;
                    VidaActual = UltimaLinhaL.VidaUtil;
                    ValorInicial = UltimaLinhaL.ValorLiquido;
                }
                string DataUltimaAlteracao = "";
                // Only the date of the last alteration is reported here; this sheet has no column
                // for its code.
                if (invE.LstAlteracao.Count > 0)
                {
                    CInventarioAlteracao UltimaAlteracao = invE.LstAlteracao.Last();
                    DataUltimaAlteracao = UltimaAlteracao.Data.ToString("yyyy-MM-dd");
                }
                int TipoValor = 1; // 1 - Valor de aquisição
                string TipoAquisicao = "";
                // Quantity is written as 0 on every intangibles row.
                int Quantidade = 0;
                // Data Inicio
                string DataInicioAquisicao = invE.Aquisicao.DataInicio != new DateTime(1900, 01, 01) ? invE.Aquisicao.DataInicio.ToString("yyyy-MM-dd") : "";
                string DescrAquisicao = DcCodigoAquisicao.ContainsKey(invE.Aquisicao.Fk_CodAquisicao) ? DcCodigoAquisicao[invE.Aquisicao.Fk_CodAquisicao] : "";

                // The values are positional, so inserting a header shifts every later value.
                // DescrAquisicao holds the acquisition code, the "Tipo aquisição"; TipoAquisicao is
                // always empty.
                dt.Rows.Add(new object[] {
                    invE.NumInventario,
                    invE.Nome,
                    invE.Classificacao,
                    invE.Cpatrimonial,
                    VidaInicial,
                    VidaActual,
                    TaxaAmortizacao,
                    invE.Aquisicao.Valor.ToString("0.00"),
                    ValorInicial.ToString("0.00"),
                    TipoValor,
                    "",
                    "",
                    invE.Data.ToString("yyyy-MM-dd"),
                    DataInicioAquisicao,
                    "",
                    "",
                    DescrAquisicao,
                    Quantidade,
                    TipoAquisicao,
                    "",
                    "",
                    DataUltimaAlteracao
                } );
            }
            dt.AcceptChanges();

            return Utils.ExportToNewByteArrayExcel(dt);
        }

        /// <summary>
        /// Sheet with headers only. The address headers appear twice, and each second copy ends
        /// with a space, so "Freguesia" and "Freguesia " remain two different strings.
        /// </summary>
        private byte[] SIC_EstruDados_Infraestr_Aguas()
        {
            DataTable dt = new DataTable();
            List<string> lstColunas = new List<string>
            {
                "Nº Inventário",
                "Descrição do bem",
                "DRADETIX",
                "Class.Patrimonial",
                "Vida Inicial",
                "Taxa Amortização",
                "Vida Actual",
                "Valor Inicial",
                "Valor Actual",
                "Tipo Valor",
                "Tipo de aquisição",
                "Descrição Aq.",
                "Justificação",
                "Data Aq./Av.",
                "Data Início Utilização",
                "Serviço responsável",
                "Estado Conservação",
                "Nº Processo",
                "Tipo Infra-Estrutura",
                "Qualidade Construção",
                "Largura",
                "Extensão",
                "Tipo Material",
                "Ano Construção",
                "Área total",
                "Nat.Juridica",
                "Índice de Const.",
                "Índice Urbanístico",
                "Natureza Ocupação",
                "Ref. na carta",
                "Freguesia",
                "Rua/localidade",
                "Nº",
                "Lote/Andar",
                "Sítio",
                "Cód.Postal",
                "Troço",
                "Unidade",
                "Freguesia ",
                "Rua/localidade ",
                "Nº ",
                "Lote/Andar ",
                "Sítio ",
                "Cód.Postal ",
                "Troço ",
                "Unidade ",
                "Data Últ.Alteração",
                "Tipo de Alteração",
                "Seguradora",
                "Ramo",
                "NºApólice",
                "Data",
                "Data Termo",
                "Capital",
                "Prémio"
            };
            dt.Columns.AddRange(Utils.CriarColunasDataTable(lstColunas));
            dt.AcceptChanges();

            return Utils.ExportToNewByteArrayExcel(dt);
        }
        /// <summary>
        /// Sheet with headers only and the same trailing-space pattern for the second address
        /// block. "Tipo Material" also appears twice here, the second copy ending with a space.
        /// </summary>
        private byte[] SIC_EstruDados_Infraestr_Saneamento()
        {
            DataTable dt = new DataTable();
            List<string> lstColunas = new List<string>
            {
                "Nº Inventário",
                "Descrição do bem",
                "DRADETIX",
                "Class.Patrimonial",
                "Vida Inicial",
                "Taxa Amortização",
                "Vida Actual",
                "Valor Inicial",
                "Valor Actual",
                "Tipo Valor",
                "Tipo de aquisição",
                "Descrição Aq.",
                "Justificação",
                "Data Aq./Av.",
                "Data Início Utilização",
                "Serviço responsável",
                "Estado Conservação",
                "Nº Processo",
                "Tipo Infra-Estrutura",
                "Tipo Material",
                "Qualidade Construção",
                "Largura",
                "Extensão",
                "Tipo Material ",
                "Ano Construção",
                "Área total",
                "Nat.Juridica",
                "Índice de Const.",
                "Índice Urbanístico",
                "Natureza Ocupação",
                "Ref. na carta",
                "Freguesia",
                "Rua/localidade",
                "Nº",
                "Lote/Andar",
                "Sítio",
                "Cód.Postal",
                "Troço",
                "Unidade",
                "Freguesia ",
                "Rua/localidade ",
                "Nº ",
                "Lote/Andar ",
                "Sítio ",
                "Cód.Postal ",
                "Troço ",
                "Unidade ",
                "Data Últ.Alteração",
                "Tipo de Alteração",
                "Seguradora",
                "Ramo",
                "NºApólice",
                "Data",
                "Data Termo",
                "Capital",
                "Prémio"
            };
            dt.Columns.AddRange(Utils.CriarColunasDataTable(lstColunas));
            return Utils.ExportToNewByteArrayExcel(dt);
        }
        /// <summary>
        /// Sheet with headers only; it adds coordinate and map headers but has no insurance
        /// headers.
        /// </summary>
        private byte[] SIC_EstruDados_Infraestr_Viarias()
        {
            DataTable dt = new DataTable();
            List<string> lstColunas = new List<string>
            {
                "Nº Inventário",
                "Descrição do bem",
                "DRADETIX",
                "Class.Patrimonial",
                "Vida Inicial",
                "Taxa Amortização",
                "Vida Actual",
                "Valor Inicial",
                "Valor Atual",
                "Tipo Valor",
                "Tipo de aquisição",
                "Descrição Aq.",
                "Justificação",
                "Data Aq./Av.",
                "Data Início Utilização",
                "Serviço responsável",
                "Estado Conservação",
                "Nº Processo",
                "Tipo Infra-Estrutura",
                "Qualidade Construção",
                "Largura",
                "Extensão",
                "Tipo Material",
                "Ano Construção",
                "Área total",
                "Nat.Juridica",
                "Índice de Const.",
                "Índice Urbanístico",
                "Natureza Ocupação",
                "Ref. na carta",
                "Coord. Lat.",
                "Coord. Long.",
                "Cód. GIS",
                "Identificador gráfico",
                "Planta 500",
                "Planta 1000",
                "Freguesia",
                "Rua/localidade",
                "Nº",
                "Lote/Andar",
                "Sítio",
                "Cód.Postal",
                "Troço",
                "Unidade",
                "Freguesia ",
                "Rua/localidade ",
                "Nº ",
                "Lote/Andar ",
                "Sítio ",
                "Cód.Postal ",
                "Troço ",
                "Unidade "
            };
            dt.Columns.AddRange(Utils.CriarColunasDataTable(lstColunas));
            dt.AcceptChanges();

            return Utils.ExportToNewByteArrayExcel(dt);
        }
        /// <summary>
        /// Books sheet: one row per item in _lstLivros (classifications starting with "10605").
        /// </summary>
        private byte[] SIC_EstruDados_Livros()
        {
            DataTable dt = new DataTable();
            List<string> lstColunas = new List<string>
            {
                "Nº Inventário",
                "Descrição do bem",
                "DRADETIX",
                "Class.Patrimonial",
                "Vida Inicial",
                "Taxa Amortização",
                "Vida Actual",
                "Valor Inicial",
                "Valor actualizado",
                "Tipo Valor",
                "Descrição Aq.",
                "Data Aq./Av.",
                "Entidade fornec.",
                "Data Início Utilização",
                "Estado Conservação",
                "Tipo aquisição",
                "Quantidade",
                "Unid.Medida",
                "Chave Responsável",
                "Unid.Org./Serviço",
                "Zona",
                "Autor",
                "Editora",
                "Referência",
                "Côr",
                "Especificidades",
                "Ano de publicação",
                "Afectação",
                "Data Últ.Verif.Física"
            };
            dt.Columns.AddRange(Utils.CriarColunasDataTable(lstColunas));
            dt.AcceptChanges();
            foreach (CInventario invL in _lstLivros)
            {
                int VidaInicial = 0;
                double TaxaAmortizacao = 0;
                int VidaActual = 0;
                // As in the other asset sheets, the current value falls back to the acquisition
                // value when no depreciation row is left for the month.
                double ValorInicial = invL.Aquisicao.Valor;
                if (invL.LstAmortizacao.Count > 0)
                {
                    CAmortizacaoInventario PrimeiraLinhaL = invL.LstAmortizacao.First();
                    CAmortizacaoInventario UltimaLinhaL = invL.LstAmortizacao.Last();
                    VidaInicial = PrimeiraLinhaL.VidaUtil;
                    TaxaAmortizacao = PrimeiraLinhaL.Taxa;
                    VidaActual = UltimaLinhaL.VidaUtil;
                    ValorInicial = UltimaLinhaL.ValorLiquido;
                }
                if (invL.LstAlteracao.Count > 0)
                {
                    CInventarioAlteracao UltimaAlteracao = invL.LstAlteracao.Last();
                    UltimaAlteracao.Data.ToString("yyyy-MM-dd");
                }
                int TipoValor = 1; // 1 - Valor de aquisição
                string TipoAquisicao = "";
                int Quantidade = 0;
                // Data Inicio
                string DataInicioAquisicao = invL.Aquisicao.DataInicio != new DateTime(1900, 01, 01) ? invL.Aquisicao.DataInicio.ToString("yyyy-MM-dd") : "";
                string DescrAquisicao = DcCodigoAquisicao.ContainsKey(invL.Aquisicao.Fk_CodAquisicao) ? DcCodigoAquisicao[invL.Aquisicao.Fk_CodAquisicao] : "";
                // The unit of measure is written as 1 and the responsible key as 0 on every books
                // row.
                int UnidadeMedida = 1;
                int ChaveResponsavel = 0;

                // 29 values for 29 columns, matched by position. The acquisition text lands under
                // "Tipo aquisição", and the empty TipoAquisicao lands under "Unid.Org./Serviço".
                // RefMarca fills "Referência" and Cor fills "Côr", while "Descrição Aq." stays
                // empty.
                dt.Rows.Add(new object[] { 
                    invL.NumInventario,
                    invL.Nome,
                    invL.Classificacao,
                    invL.Cpatrimonial,
                    VidaInicial,
                    TaxaAmortizacao,
                    VidaActual,
                    invL.Aquisicao.Valor.ToString("0.00"),
                    ValorInicial.ToString("0.00"),
                    TipoValor,
                    "", //Descr Aq
                    invL.Data.ToString("yyyy-MM-dd"),
                    "", //Entidade fornec
                    DataInicioAquisicao,
                    "", 
                    DescrAquisicao,
                    Quantidade,
                    UnidadeMedida,
                    ChaveResponsavel,
                    TipoAquisicao,
                    "",
                    "",
                    "",
                    invL.RefMarca,
                    invL.Cor,
                    "",
                    "",
                    "",
                    ""
                } );
            }
            dt.AcceptChanges();

            return Utils.ExportToNewByteArrayExcel(dt);
        }
        /// <summary>
        /// Sheet with headers only: eight columns and no rows.
        /// </summary>
        private byte[] SIC_EstruDados_Locais()
        {
            DataTable dt = new DataTable();
            List<string> lstColunas = new List<string>
            {
                "(1)Código do local",
                "(2)Designação do local",
                "(3)Código da freguesia",
                "(4)Sítio",
                "(5)Código Postal",
                "Designação da rua",
                "Lote/andar",
                "Nº de polícia"
            };
            dt.Columns.AddRange(Utils.CriarColunasDataTable(lstColunas));
            dt.AcceptChanges();

            return Utils.ExportToNewByteArrayExcel(dt);
        }
        /// <summary>
        /// Movable goods sheet: one row per item in _lstMoveis. That list also holds every item
        /// with a null classification and every item whose prefix matches no other category.
        /// </summary>
        private byte[] SIC_EstruDados_Moveis()
        {
            DataTable dt = new DataTable();
            List<string> lstColunas = new List<string>
                {
              "Nº Inventário", 
              "Descrição do bem", 
              "DRADETIX", 
              "CC2", 
              "Class.Patrimonial", 
              "Vida Inicial", 
              "Taxa Amortização", 
              "Vida Actual", 
              "Valor Inicial", 
              "Valor Actual", 
              "Tipo Valor", 
              "Tipo de aquisição", 
              "Descr.Aquis.", 
              "Motivo Aquis.", 
              "Data Aq./Av.", 
              "Data Início Utilização", 
              "Entidade fornec.", 
              "Estado Conservação",
              "Nº inv. externo",
              "Quantidade",
              "Unid.Medida",
              "Chave Responsável", 
              "Unid.Org./Serviço", 
              "Zona", 
              "Marca", 
              "Modelo", 
              "Matrícula", 
              "Referência", 
              "Côr", 
              "Especificidades", 
              "Nome de utilizador", 
              "Afectação", 
              "Data Últ.Verif.Física", 
              "Seguradora", 
              "Ramo", 
              "NºApólice", 
              "Data", 
              "Data Termo", 
              "Capital", 
              "Prémio"
                };
            dt.Columns.AddRange(Utils.CriarColunasDataTable(lstColunas));
            dt.AcceptChanges();
            foreach (CInventario invM in this._lstMoveis)
            {
                int VidaInicial = 0;
                double TaxaAmortizacao = 0;
                int VidaActual = 0;
                // The current value again starts from the acquisition value and is replaced by the
                // last kept depreciation row's net value when one exists.
                double ValorInicial = invM.Aquisicao.Valor;
                if (invM.LstAmortizacao.Count > 0)
                {
                    CAmortizacaoInventario PrimeiraLinhaL = invM.LstAmortizacao.First();
                    CAmortizacaoInventario UltimaLinhaL = invM.LstAmortizacao.Last();
                    VidaInicial = PrimeiraLinhaL.VidaUtil;
                    TaxaAmortizacao = PrimeiraLinhaL.Taxa;
                    VidaActual = UltimaLinhaL.VidaUtil;
                    ValorInicial = UltimaLinhaL.ValorLiquido;
                }
                int TipoValor = 1; // 1 - Valor de aquisição
                string TipoAquisicao = "";
                int Quantidade = 0;
                // Data Inicio
                string DataInicioAquisicao = invM.Aquisicao.DataInicio != new DateTime(1900, 01, 01) ? invM.Aquisicao.DataInicio.ToString("yyyy-MM-dd") : "";
                string DescrAquisicao = DcCodigoAquisicao.ContainsKey(invM.Aquisicao.Fk_CodAquisicao) ? DcCodigoAquisicao[invM.Aquisicao.Fk_CodAquisicao] : "";
                int ChaveResponsavel = 0;

                // 40 values for 40 columns, matched by position. The empty value after
                // Classificacao fills "CC2", and the acquisition text fills "Tipo de aquisição".
                // Quantidade and ChaveResponsavel are written as 0, and the empty TipoAquisicao
                // falls under "Unid.Org./Serviço". RefMarca, Modelo and Cor fill "Marca", "Modelo"
                // and "Côr", with "Matrícula" and "Referência" left empty between them.
                dt.Rows.Add(new object[] { 
                    invM.NumInventario, 
                    invM.Nome,
                    invM.Classificacao,
                    "", 
                    invM.Cpatrimonial,
                    VidaInicial,
                    TaxaAmortizacao,
                    VidaActual,
                    invM.Aquisicao.Valor.ToString("0.00"),
                    ValorInicial.ToString("0.00"),
                    TipoValor,
                    DescrAquisicao, 
                    "", 
                    "", 
                    invM.Data.ToString("yyyy-MM-dd"), 
                    DataInicioAquisicao, 
                    "", 
                    "", 
                    "", 
                    Quantidade,
                    "", 
                    ChaveResponsavel,
                    TipoAquisicao, 
                    "",
                    invM.RefMarca, 
                    invM.Modelo, 
                    "", 
                    "", 
                    invM.Cor, 
                    "", 
                    "", 
                    "", 
                    "", 
                    "", 
                    "", 
                    "", 
                    "", 
                    "", 
                    "", 
                    ""
                } );
            }
            dt.AcceptChanges();

            return Utils.ExportToNewByteArrayExcel(dt);
        }
        /// <summary>
        /// Sheet with headers only, carrying the same 61 headers in the same order as the buildings
        /// sheet; no items are routed here.
        /// </summary>
        private byte[] SIC_EstruDados_OutrasConstrucoes()
        {
            DataTable dt = new DataTable();
            List<string> lstColunas = new List<string>
            {
                "Nº Inventário",
                "Descrição do bem",
                "DRADETIX",
                "Class.Patrimonial",
                "Vida Inicial",
                "Taxa Amortização",
                "Vida Actual",
                "Valor Inicial",
                "Valor Actual",
                "Tipo Valor",
                "Tipo de aquisição",
                "Descrição Aq.",
                "Justificação",
                "Data Aq./Av.",
                "Data Início Utilização",
                "Serviço responsável",
                "Estado Conservação",
                "Nº Processo",
                "Tipo Infra-Estrutura",
                "Tipo Material",
                "Qualidade Construção",
                "Tipologia",
                "Ano Construção",
                "Área total",
                "Nat.Juridica",
                "Índice de Const.",
                "Índice Urbanístico",
                "Natureza Ocupação",
                "Nat.Direitos Autarquia",
                "Entidade",
                "Classificação Histórica",
                "Nº do bem subjacente",
                "Ref. na carta",
                "Freguesia",
                "Rua/localidade",
                "Nº",
                "Lote/Andar",
                "Sítio",
                "Cód.Postal",
                "Entidade ",
                "Percentagem",
                "Tipo",
                "Nº Proc.Adm.",
                "NºProposta",
                "NºProc.Jur.",
                "Data Escr.",
                "Id.Escritura",
                "NºAlvará",
                "Dt Alvará",
                "Dt.Prop.Horiz.",
                "Delib.Assembleia",
                "Dt.Hasta Pública",
                "Data Últ.Alteração",
                "Tipo de Alteração",
                "Seguradora",
                "Ramo",
                "NºApólice",
                "Data",
                "Data Termo",
                "Capital",
                "Prémio"
            };
            dt.Columns.AddRange(Utils.CriarColunasDataTable(lstColunas));
            dt.AcceptChanges();

            return Utils.ExportToNewByteArrayExcel(dt);
        }
        /// <summary>
        /// Sheet with headers only. Here "Nº Processo" comes before "Estado Conservação", the
        /// reverse of the water and sanitation sheets.
        /// </summary>
        private byte[] SIC_EstruDados_OutrasInfraestr()
        {
            DataTable dt = new DataTable();
            List<string> lstColunas = new List<string>
            {
                "Nº Inventário",
                "Descrição do bem",
                "DRADETIX",
                "Class.Patrimonial",
                "Vida Inicial",
                "Taxa Amortização",
                "Vida Actual",
                "Valor Inicial",
                "Valor Actual",
                "Tipo Valor",
                "Tipo de aquisição",
                "Descrição Aq.",
                "Justificação",
                "Data Aq./Av.",
                "Data Início Utilização",
                "Serviço responsável",
                "Nº Processo",
                "Estado Conservação",
                "Tipo Infra-Estrutura",
                "Tipo Material",
                "Qualidade Construção",
                "Largura",
                "Extensão",
                "Tipo Material ",
                "Ano Construção",
                "Área total",
                "Nat.Juridica",
                "Índice de Const.",
                "Índice Urbanístico",
                "Natureza Ocupação",
                "Ref. na carta",
                "Freguesia",
                "Rua/localidade",
                "Nº",
                "Lote/Andar",
                "Sítio",
                "Cód.Postal",
                "Troço",
                "Unidade",
                "Freguesia ",
                "Rua/localidade ",
                "Nº ",
                "Lote/Andar ",
                "Sítio ",
                "Cód.Postal ",
                "Troço ",
                "Unidade "
            };
            dt.Columns.AddRange(Utils.CriarColunasDataTable(lstColunas));
            dt.AcceptChanges();

            return Utils.ExportToNewByteArrayExcel(dt);
        }
        /// <summary>
        /// Sheet with headers only: twenty columns, with no depreciation rate column.
        /// </summary>
        private byte[] SIC_EstruDados_Partes_Capital()
        {
            DataTable dt = new DataTable();
            List<string> lstColunas = new List<string>
            {
                "Nº Inventário",
                "Descrição do bem",
                "DRADETIX",
                "Class.Patrimonial",
                "Vida Inicial",
                "Vida Actual",
                "Valor Inicial",
                "Valor Actual",
                "Tipo Valor",
                "Descr.Aquis.",
                "Motivo Aquis.",
                "Data Aq./Av.",
                "Data Início Utilização",
                "Tipo aquisição",
                "Serviço",
                "Data Últ.Alteração",
                "Entidade participada",
                "Taxa participação",
                "Nº ações",
                "Capital"
            };
            dt.Columns.AddRange(Utils.CriarColunasDataTable(lstColunas));
            dt.AcceptChanges();

            return Utils.ExportToNewByteArrayExcel(dt);
        }
        /// <summary>
        /// Sheet with headers only. The eleven headers after "Nº Inventário" repeat the
        /// administrative-process block that the buildings and land sheets carry inline.
        /// </summary>
        private byte[] SIC_EstruDados_ProcAdministrativo()
        {
            DataTable dt = new DataTable();
            List<string> lstColunas = new List<string>
            {
                "Nº Inventário",
                "Tipo",
                "Nº Proc.Adm.",
                "NºProposta",
                "NºProc.Jur.",
                "Data Escr.",
                "Id.Escritura",
                "NºAlvará",
                "Dt Alvará",
                "Dt.Prop.Horiz.",
                "Delib.Assembleia",
                "Dt.Hasta Pública"
            };
            dt.Columns.AddRange(Utils.CriarColunasDataTable(lstColunas));
            dt.AcceptChanges();

            return Utils.ExportToNewByteArrayExcel(dt);
        }
        /// <summary>
        /// Sheet with headers only: fourteen columns and no rows.
        /// </summary>
        private byte[] SIC_EstruDados_Reg_Conservatoria()
        {
            DataTable dt = new DataTable();
            List<string> lstColunas = new List<string>
            {
                "Nº Inventário",
                "NºRegisto",
                "Conservatória",
                "Freguesia",
                "Data Registo",
                "Composição",
                "Livro",
                "Folha",
                "Área",
                "Confrontação:Norte",
                "Confrontação:Sul",
                "Confrontação:Nascente",
                "Confrontação:Poente",
                "Natureza"
            };
            dt.Columns.AddRange(Utils.CriarColunasDataTable(lstColunas));
            dt.AcceptChanges();

            return Utils.ExportToNewByteArrayExcel(dt);
        }
        /// <summary>
        /// Sheet with headers only: twelve columns and no rows.
        /// </summary>
        private byte[] SIC_EstruDados_Reg_Financas()
        {
            DataTable dt = new DataTable();
            List<string> lstColunas = new List<string>
            {
                "Nº Inventário",
                "NºArtigo",
                "Freguesia",
                "Data Insc.Def.",
                "Descrição",
                "Classificação",
                "Valor Patrim.",
                "Cód.Bairro Fiscal",
                "Fracção",
                "Secção",
                "Dt.Últ.Avaliação",
                "NIP"
            };
            dt.Columns.AddRange(Utils.CriarColunasDataTable(lstColunas));
            dt.AcceptChanges();

            return Utils.ExportToNewByteArrayExcel(dt);
        }
        /// <summary>
        /// Sheet with headers only: eight columns. Its ZIP entry is keyed
        /// "SIC_EstruDados_Responsáveis", with the accent.
        /// </summary>
        private byte[] SIC_EstruDados_Responsaveis()
        {
            DataTable dt = new DataTable();
            List<string> lstColunas = new List<string>
            {
                "(1)Chave",
                "(2)Código Unid.Org./Chave",
                "(3)Código da Zona/Chave",
                "(4)NºFuncionário Gestor/Responsável",
                "(5)Nome Gestor/Responsável",
                "(6) Data Despacho",
                "(7)Data Deliberação",
                "(8)Observações"
            };
            dt.Columns.AddRange(Utils.CriarColunasDataTable(lstColunas));
            dt.AcceptChanges();

            return Utils.ExportToNewByteArrayExcel(dt);
        }
        /// <summary>
        /// Sheet with headers only: four columns. Its ZIP entry is keyed "SIC_EstruDados_Serviços",
        /// with the accent.
        /// </summary>
        private byte[] SIC_EstruDados_Servicos()
        {
            DataTable dt = new DataTable();
            List<string> lstColunas = new List<string>
            {
                "(1)Chave",
                "(2)Código Unid.Org./Serviço",
                "(3)Designação",
                "(4)Tipo"
            };
            dt.Columns.AddRange(Utils.CriarColunasDataTable(lstColunas));
            dt.AcceptChanges();

            return Utils.ExportToNewByteArrayExcel(dt);
        }
        /// <summary>
        /// Sheet with headers only: nine columns and no rows.
        /// </summary>
        private byte[] SIC_EstruDados_Subsidios_Contratos()
        {
            DataTable dt = new DataTable();
            List<string> lstColunas = new List<string>
            {
                "Número contrato",
                "Tipo de ficha",
                "Nº inv",
                "Data",
                "Valor",
                "Valor acumulado",
                "Vida",
                "Conta 2745",
                "Observações"
            };
            dt.Columns.AddRange(Utils.CriarColunasDataTable(lstColunas));
            dt.AcceptChanges();

            return Utils.ExportToNewByteArrayExcel(dt);
        }
        /// <summary>
        /// Land sheet: one row per item in _lstTerrenos, that is, classifications starting with "3"
        /// or with one of the land prefixes "40106", "40107" and "40201".
        /// </summary>
        private byte[] SIC_EstruDados_Terrenos()
        {
            DataTable dt = new DataTable();
            List<string> lstColunas = new List<string>
            {
                "Nº Inventário",
                "Descrição do bem",
                "DRADETIX",
                "Class.Patrimonial",
                "Vida Inicial",
                "Taxa Amortização",
                "Vida Actual",
                "Valor Inicial",
                "Valor Actual",
                "Tipo Valor",
                "Tipo de aquisição",
                "Descrição Aq.",
                "Justificação",
                "Data Aq./Av.",
                "Data Início Utilização",
                "Serviço responsável",
                "Estado Conservação",
                "Nº Processo",
                "Área total",
                "Nat.Juridica",
                "Natureza Ocupação",
                "Nat.Direitos Autarquia",
                "Entidade",
                "Freguesia",
                "Rua/localidade",
                "Nº",
                "Lote/Andar",
                "Sítio",
                "Cód.Postal",
                "Entidade ",
                "Percentagem",
                "Tipo",
                "Nº Proc.Adm.",
                "NºProposta",
                "NºProc.Jur.",
                "Data Escr.",
                "Id.Escritura",
                "NºAlvará",
                "Dt Alvará",
                "Dt.Prop.Horiz.",
                "Delib.Assembleia",
                "Dt.Hasta Pública",
                "Data Últ.Alteração",
                "Tipo de Alteração",
                "NºApólice",
                "Data",
                "Data Termo",
                "Capital",
                "Prémio"
            };
            dt.Columns.AddRange(Utils.CriarColunasDataTable(lstColunas));
            dt.AcceptChanges();

            foreach (CInventario invT in this._lstTerrenos)
            {
                int VidaInicial = 0;
                double TaxaAmortizacao = 0;
                int VidaActual = 0;
                double ValorInicial = invT.Aquisicao.Valor;
                if (invT.LstAmortizacao.Count > 0)
                {
                    CAmortizacaoInventario PrimeiraLinhaL = invT.LstAmortizacao.First();
                    CAmortizacaoInventario UltimaLinhaL = invT.LstAmortizacao.Last();
                    VidaInicial = PrimeiraLinhaL.VidaUtil;
                    TaxaAmortizacao = PrimeiraLinhaL.Taxa;
                    VidaActual = UltimaLinhaL.VidaUtil;
                    ValorInicial = UltimaLinhaL.ValorLiquido;
                }
                string DataUltimaAlteracao = "";
                string TipoAlteracao = "";
                // The same rule as the buildings sheet applies: only the last alteration's date
                // and code are reported, and both are empty when there is none.
                if (invT.LstAlteracao.Count > 0)
                {
                    CInventarioAlteracao UltimaAlteracao = invT.LstAlteracao.Last();
                    DataUltimaAlteracao = UltimaAlteracao.Data.ToString("yyyy-MM-dd");
                    TipoAlteracao = UltimaAlteracao.CodigoAlteracao;
                }
                int TipoValor = 1; // 1 - Valor de aquisição
                string TipoAquisicao = "";
                // Area is computed the same way as for buildings; 20 by 15 gives "300.00".
                double Area = invT.Comprimento * invT.Largura;
                // Data Inicio
                string DataInicioAquisicao = invT.Aquisicao.DataInicio != new DateTime(1900, 01, 01) ? invT.Aquisicao.DataInicio.ToString("yyyy-MM-dd") : "";
                string DescrAquisicao = DcCodigoAquisicao.ContainsKey(invT.Aquisicao.Fk_CodAquisicao) ? DcCodigoAquisicao[invT.Aquisicao.Fk_CodAquisicao] : "";

                // 49 values for 49 columns, matched by position. The acquisition text fills "Tipo
                // de aquisição", the empty TipoAquisicao sits under "Serviço responsável", and the
                // area fills "Área total". This sheet has no "Seguradora" or "Ramo" columns, so
                // the last five empty values cover "NºApólice" through "Prémio".
                dt.Rows.Add(new object[] {
                    invT.NumInventario,
                    invT.Nome,
                    invT.Classificacao,
                    invT.Cpatrimonial,
                    VidaInicial,
                    TaxaAmortizacao,
                    VidaActual,
                    invT.Aquisicao.Valor.ToString("0.00"),
                    ValorInicial.ToString("0.00"),
                    TipoValor,
                    DescrAquisicao,
                    "",
                    "",
                    invT.Data.ToString("yyyy-MM-dd"),
                    DataInicioAquisicao,
                    TipoAquisicao,
                    "",
                    "",
                    Area.ToString("0.00"),
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    DataUltimaAlteracao,
                    TipoAlteracao,
                    "",
                    "",
                    "",
                    "",
                    ""
                });
                
            }
            dt.AcceptChanges();

            return Utils.ExportToNewByteArrayExcel(dt);
        }
        /// <summary>
        /// Vehicles sheet: one row per item in _lstViaturas, that is, every classification starting
        /// with "2".
        /// </summary>
        private byte[] SIC_EstruDados_Viaturas()
        {
            DataTable dt = new DataTable();
            List<string> lstColunas = new List<string>
            {
              "Nº Inventário",
              "Descrição do bem",
              "DRADETIX",
              "Class.Patrimonial",
              "Vida Inicial",
              "Taxa Amortização",
              "Vida Actual",
              "Valor Inicial",
              "Valor Actual",
              "Tipo Valor",
              "Tipo de aquisição",
              "Descrição Aq.",
              "Motivo Aquis.",
              "Data Aq./Av.",
              "Data Início Utilização",
              "Entidade fornec.",
              "Estado Conservação",
              "Quantidade",
              "Responsável",
              "Unid.Org./Serviço",
              "Zona",
              "Marca",
              "Modelo",
              "Nº motor/chassi/quadro",
              "Matrícula",
              "Nº de registo",
              "Data do registo",
              "Ano de registo",
              "Cilindrada",
              "Côr",
              "Especificidades",
              "Data últ. Inspecção",
              "Data próx. Inspecção",
              "Nome de utilizador",
              "Afectação",
              "Data Últ.Verif.Física",
              "Seguradora",
              "Ramo",
              "NºApólice",
              "Data",
              "Data Termo",
              "Capital",
              "Prémio"
                };
            dt.Columns.AddRange(Utils.CriarColunasDataTable(lstColunas));
            dt.AcceptChanges();
            foreach (CInventario invV in this._lstViaturas)
            {
                int VidaInicial = 0;
                double TaxaAmortizacao = 0;
                int VidaActual = 0;
                double ValorInicial = invV.Aquisicao.Valor;
                if (invV.LstAmortizacao.Count > 0)
                {
                    CAmortizacaoInventario PrimeiraLinhaL = invV.LstAmortizacao.First();
                    CAmortizacaoInventario UltimaLinhaL = invV.LstAmortizacao.Last();
                    VidaInicial = PrimeiraLinhaL.VidaUtil;
                    TaxaAmortizacao = PrimeiraLinhaL.Taxa;
                    VidaActual = UltimaLinhaL.VidaUtil;
                    ValorInicial = UltimaLinhaL.ValorLiquido;
                }
                // Quantity is written as 0 on every vehicles row.
                int Quantidade = 0;
                int TipoValor = 1; // 1 - Valor de aquisição
                // Fk_Responsavel is written as the raw key; it is not looked up in any dictionary.
                int idResponsavel = invV.Fk_Responsavel;
                // Data Inicio
                string DataInicioAquisicao = invV.Aquisicao.DataInicio != new DateTime(1900, 01, 01) ? invV.Aquisicao.DataInicio.ToString("yyyy-MM-dd") : "";
                string DescrAquisicao = DcCodigoAquisicao.ContainsKey(invV.Aquisicao.Fk_CodAquisicao) ? DcCodigoAquisicao[invV.Aquisicao.Fk_CodAquisicao] : "";
                // The values are placed by position, so Quantidade and idResponsavel land in the
                // columns at those positions in lstColunas; this sheet has no unit column.
                dt.Rows.Add(new object[] {
                    invV.NumInventario,
                    invV.Nome,
                    invV.Classificacao,
                    invV.Cpatrimonial,
                    VidaInicial,
                    TaxaAmortizacao,
                    VidaActual,
                    invV.Aquisicao.Valor.ToString("0.00"),
                    ValorInicial.ToString("0.00"),
                    TipoValor,
                    DescrAquisicao,
                    "",
                    "",
                    invV.Data.ToString("yyyy-MM-dd"),
                    DataInicioAquisicao,
                    "",
                    "",
                    Quantidade,
                    idResponsavel,
                    "",
                    "",
                    invV.RefMarca,
                    invV.Modelo,
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    invV.Cor,
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    ""
                });
            }
            dt.AcceptChanges();

            return Utils.ExportToNewByteArrayExcel(dt);
        }
        /// <summary>
        /// Sheet with headers only: four columns and no rows.
        /// </summary>
        private byte[] SIC_EstruDados_Zonas()
        {
            DataTable dt = new DataTable();
            List<string> lstColunas = new List<string>
            {
                "(1)Chave",
                "(2)Código da zona",
                "(3)Código do local",
                "(4)Designação da zona"
            };
            dt.Columns.AddRange(Utils.CriarColunasDataTable(lstColunas));
            dt.AcceptChanges();

            return Utils.ExportToNewByteArrayExcel(dt);
        }

        /// <summary>
        /// Maps a classification, its dots ignored, to the asset type code written in the "Tipo Bem"
        /// column. The order of tests matters: null gives 2, "10605" gives 1, "2" gives 3, "10102"
        /// gives 5, "4" except the land prefixes gives 8, "3" or a land prefix gives 9, and anything
        /// else gives 2. For example, "401.06" skips 8 and returns 9, while "401.01" returns 8.
        /// </summary>
        private int GetTipoBemPorClassificacao(string IniciaisClassif)
        {
            // The land prefixes that keep classifications starting with "4" out of code 8. "3" is
            // absent here because only values starting with "4" reach the test that uses this
            // list.
            List<string> lstPrefixosTerrenos = new List<string>()
            {
                "40106",
                "40107",
                "40201"
            };
            // Callers pass either the already dot-free Classificacao (depreciation sheet) or the
            // raw Ceconomica (disposals sheet), so this Replace has an effect only for the latter.
            // For example, "2.03.01" becomes "20301" and returns 3.
            IniciaisClassif = IniciaisClassif?.Replace(".", "");
            if (IniciaisClassif == null)
            {
                return 2;
            }
            // Code by code, the result agrees with the list the routing loop picks for the same
            // value: _lstLivros 1, _lstViaturas 3, _lstIncorporeos 5, _lstEdificios 8,
            // _lstTerrenos 9, and _lstMoveis 2, including null.
            if (IniciaisClassif.StartsWith("10605"))
            {
                return 1;
            }
            else if (IniciaisClassif.StartsWith("2"))
            {
                return 3;
            }
            else if (IniciaisClassif.StartsWith("10102"))
            {
                return 5;
            }
            else if (IniciaisClassif.StartsWith("4") && !Utils.StartsWithAny(IniciaisClassif, lstPrefixosTerrenos))
            {
                return 8;
            }
            // The "4"-prefixed entries of this list can only match values that the previous branch
            // turned away, because any other value starting with "4" has already returned 8.
            if (Utils.StartsWithAny(IniciaisClassif, new List<string>()
            {
                "3",
                "40106",
                "40107",
                "40201"
            }))
            {
                return 9;
            }
            else
            {
                return 2;
            }
        }
        #endregion
    }
}
