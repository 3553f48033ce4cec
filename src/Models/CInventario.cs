/*
 * Represents one inventory asset, which can be built empty, copied from a data-layer entity or
 * read from a DataRow, and checks it with RespostaErro before it is saved. It also computes the
 * asset's depreciation schedule into LstAmortizacao. ProcessaAmortizacao builds yearly
 * straight-line rows from the acquisition, then chains rows for each alteration and finally a
 * disposal row. ProcessaAmortizacaoAnualComMensal uses that routine for assets dated before 2016,
 * keeps its rows up to the end of 2015, and passes the rest to AmortizacaoService. The Get/Dev
 * query methods only read LstAmortizacao and LstAlteracao, so a schedule must be built before they
 * give meaningful results. ProcessaAmortizacao overwrites the LstAlteracao, Aquisicao and Abate
 * properties with the objects it is given, so later queries see those objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using InovarMais.Core.Extensions.Collections;
using InovarMais.Core.Extensions.Data;
using InvDAL.DAL;
using Dradetix.Services;
using Amortizacoes.Services;
using System.Linq;
using Dradetix.Helpers;
using InvDAL.Dto;
using Amortizacoes;
using InvDAL;
namespace Dradetix.Models
{
    /// <summary>
    /// Holds the stored asset columns, display-only names such as NomeFornecedor and NomeEdificio,
    /// string copies of dates for form binding, and the computed schedule rows.
    /// </summary>
    public class CInventario
    {
        public int Pk_Inventario { get; set; }
        public int NumInventario { get; set; }
        /// <summary>
        /// Both loading constructors fill this from the Designacao column, and it becomes the
        /// fallback for Nome when Nome is empty.
        /// </summary>
        public string Classificacao { get; set; }
        public string Nome { get; set; }
        public int Fk_Local { get; set; }
        public DateTime Data { get; set; }
        public string NumRequisicaoOficial { get; set; }
        public double Comprimento { get; set; }
        public double Largura { get; set; }
        public double Altura { get; set; }
        public int Fk_Fornecedor { get; set; }
        public string RefMarca { get; set; }
        public string Modelo { get; set; }
        public string Cor { get; set; }
        public int Fk_Actividade { get; set; }
        public int FK_Edificio { get; set; }
        public int FK_Piso { get; set; }
        public int FK_Sala { get; set; }
        public int FK_Imagem { get; set; }
        /// <summary>
        /// When loaded by a constructor, this keeps only the text before the first space of the
        /// stored functional classification. Ceconomica and Cpatrimonial are trimmed the same way.
        /// </summary>
        public string Cfuncional { get; set; }
        public string Observacao { get; set; }
        public string Ceconomica { get; set; }
        public string Cpatrimonial { get; set; }
        public int Fk_ClassificacaoInventario { get; set; }        
        /// <summary>
        /// ProcessaAmortizacao replaces this with a date-sorted copy. The alteration chaining walks
        /// it in index order, so the order matters.
        /// </summary>
        public List<CInventarioAlteracao> LstAlteracao { get; set; }
        public CInventarioAquisicao Aquisicao { get; set; }
        public CInventarioAbate Abate { get; set; }
        public string NomeFornecedor { get; set; }
        public string NomeLocal { get; set; }
        public string Localizacao { get; set; }
        /// <summary>
        /// The computed schedule. The processing methods rebuild it, and most query methods return
        /// -1, null or "" when it is null.
        /// </summary>
        public List<CAmortizacaoInventario> LstAmortizacao { get; set; }
        public string NumFactura { get; set; }
        public int Fk_Responsavel { get; set; }
        public string NomeResponsavel { get; set; }
        public bool LocCompleta { get; set; }
        public int FK_Entidade { get; set; }
        public string NomeEntidade { get; set; }
        public string NumInvInicial { get; set; }
        public int QuantidadeExistente { get; set; }
        public bool Bloqueado { get; set; }
        /// <summary>
        /// Read only by TrataAmortizacaoTotal. When true, the last schedule row is treated as the
        /// disposal row and rebuilt after truncation.
        /// </summary>
        public bool TemAbate { get; set; }
        public string NotasAdicionais { get; set; }
        public string OutrosElementos { get; set; }
        public bool BloqueadoAbate { get; set; }
        public string ContaSNC { get; set; }
        public string RDF { get; set; }
        public string NomeEdificio { get; set; }
        public string NomeSala { get; set; }
        public string NomePiso { get; set; }
        public DateTime CriadoEm { get; set; }
        public DateTime AlteradoEm { get; set; }

        /// <summary>
        /// Text date in yyyy-MM-dd form. CheckDatas copies it into Data only when the format check
        /// passes.
        /// </summary>
        public string DataStr { get; set; }
        /// <summary>
        /// When set, TrataAmortizacaoTotal cuts the schedule at this date and adds a row that
        /// writes off the remaining value. Null means no full write-off.
        /// </summary>
        public DateTime? DataAmortizTotal { get; set; }
        public string DataAmortizTotalStr { get; set; }

        public string DataGravAmortiz { get; set; }
        public bool RecalcAmort { get; set; }
        public bool PodeMexer { get; set; }
        public string NSerie { get; set; }

        /// <summary>
        /// Creates empty sub-objects and lists so callers can assign nested properties such as
        /// Aquisicao.Valor without null checks. PodeMexer starts true.
        /// </summary>
        public CInventario()
        {
            Aquisicao = new CInventarioAquisicao();
            Abate = new CInventarioAbate();
            LstAlteracao = new List<CInventarioAlteracao>();
            LocCompleta = false;
            PodeMexer = true;
            LstAmortizacao = new List<CAmortizacaoInventario>();
        }
        
        /// <summary>
        /// Copies the data-layer entity field by field. Display names are left empty, and schedule,
        /// acquisition and disposal start as fresh empty objects.
        /// </summary>
        public CInventario(InvDAL.DAL.I_Inventario o)
        {
            this.Pk_Inventario = o.Pk_Inventario;

            this.NumInventario = o.NumInventario;
            this.Nome = o.Nome;
            this.Observacao = o.Observacao;
            this.Data = o.Data;


            this.Comprimento = o.Comprimento;
            this.Largura = o.Largura;
            this.Altura = o.Altura;

            this.Cor = o.Cor;
            this.Modelo = o.Modelo;
            this.NumRequisicaoOficial = o.NumRequisicaoOficial;
            this.RefMarca = o.RefMarca;
            // The entity's Designacao column feeds Classificacao, not Nome.
            this.Classificacao = o.Designacao;


            this.Fk_Local = o.Fk_Local;
            this.Fk_Actividade = o.Fk_Actividade;
            this.FK_Edificio = o.FK_Edificio;
            this.FK_Piso = o.FK_Piso;
            this.FK_Sala = o.FK_Sala;
            this.FK_Imagem = o.FK_Imagem;

            this.Fk_Fornecedor = o.Fk_Fornecedor;
            this.Fk_ClassificacaoInventario = o.Fk_ClassificacaoInventario;
            this.Cfuncional = o.ClassificacaoFuncional;
            // Keeps only the code before the first space. For example, "123 abc" becomes "123". A
            // null or space-free value is kept as is.
            if (Cfuncional!=null && Cfuncional.Contains(" "))
            {
                Cfuncional = Cfuncional.Substring(0,Cfuncional.IndexOf(' '));
            }
            this.Ceconomica = o.ClassificacaoEconomica;
            if (Ceconomica!=null && Ceconomica.Contains(" "))
            {
                Ceconomica = Ceconomica.Substring(0,Ceconomica.IndexOf(' '));
            }
            this.Cpatrimonial = o.ClassificacaoPatrimonial;
            if (Cpatrimonial!=null && Cpatrimonial.Contains(" "))
            {
                Cpatrimonial = Cpatrimonial.Substring(0,Cpatrimonial.IndexOf(' '));
            }
            this.NumFactura = o.NumFactura;

            this.Fk_Responsavel = o.Fk_Responsavel;
            this.NomeResponsavel = "";            
            Aquisicao = new CInventarioAquisicao();
            Abate = new CInventarioAbate();
            LocCompleta = false;

            this.FK_Entidade = o.Fk_Entidade;
            this.NumInvInicial = o.OutroNumInventario;
            // This must run after Classificacao is assigned, or an empty Nome would fall back to
            // null. A null Nome is not replaced.
            if (this.Nome == "")
            {
                this.Nome = this.Classificacao;
            }
            OutrosElementos = o.OutrosElementos;
            NotasAdicionais = o.NotasAdicionais;
            ContaSNC = o.ContaSNC;

            NomeEdificio = "";
            NomePiso = "";
            NomeSala = "";
            CriadoEm = o.CreatedOn;
            AlteradoEm = o.ModifiedOn;
            RDF = o.RDF;
            // DataAmortizTotal stays null unless the entity reports that it has a value.
            if (o.DataAmortizTotalHasValue) { DataAmortizTotal = o.DataAmortizTotal; }            
            DataGravAmortiz = "";
            PodeMexer = true;
            LstAmortizacao = new List<CAmortizacaoInventario>();

            NSerie = o.NSerie;
        }

        /// <summary>
        /// Reads the same columns as the entity constructor. Each Row.Try call supplies a fallback
        /// of 0, an empty string or 1 Jan 1900 for dates.
        /// </summary>
        public CInventario(DataRow Row)
        {
            this.Pk_Inventario = Row.Try<int>(InvDAL.DAL.I_Inventario.Columns.Pk_Inventario, 0);
            this.NumInventario = Row.Try<int>(InvDAL.DAL.I_Inventario.Columns.NumInventario, 0);
            this.Nome = Row.Try<string>(InvDAL.DAL.I_Inventario.Columns.Nome, "");
            this.Observacao = Row.Try<string>(InvDAL.DAL.I_Inventario.Columns.Observacao, "");
            // The 1 Jan 1900 fallback marks a missing date, and RespostaErro rejects it.
            this.Data = Row.Try<DateTime>(InvDAL.DAL.I_Inventario.Columns.Data, new DateTime(1900, 1, 1));


            this.Comprimento = Row.Try<double>(InvDAL.DAL.I_Inventario.Columns.Comprimento, 0);
            this.Largura = Row.Try<double>(InvDAL.DAL.I_Inventario.Columns.Largura, 0);
            this.Altura = Row.Try<double>(InvDAL.DAL.I_Inventario.Columns.Altura, 0);

            this.Cor = Row.Try<string>(InvDAL.DAL.I_Inventario.Columns.Cor, "");
            this.Modelo = Row.Try<string>(InvDAL.DAL.I_Inventario.Columns.Modelo, "");
            this.NumRequisicaoOficial = Row.Try<string>(InvDAL.DAL.I_Inventario.Columns.NumRequisicaoOficial, "");
            this.RefMarca = Row.Try<string>(InvDAL.DAL.I_Inventario.Columns.RefMarca, "");
            this.Classificacao = Row.Try<string>(InvDAL.DAL.I_Inventario.Columns.Designacao, "");


            this.Fk_Local = Row.Try<int>(InvDAL.DAL.I_Inventario.Columns.Fk_Local, 0);
            this.Fk_Actividade = Row.Try<int>(InvDAL.DAL.I_Inventario.Columns.Fk_Actividade, 0);
            this.FK_Edificio = Row.Try<int>(InvDAL.DAL.I_Inventario.Columns.FK_Edificio, 0);
            this.FK_Piso = Row.Try<int>(InvDAL.DAL.I_Inventario.Columns.FK_Piso, 0);
            this.FK_Sala = Row.Try<int>(InvDAL.DAL.I_Inventario.Columns.FK_Sala, 0);
            this.FK_Imagem = Row.Try<int>(InvDAL.DAL.I_Inventario.Columns.FK_Imagem, 0);

            this.Fk_Fornecedor = Row.Try<int>(InvDAL.DAL.I_Inventario.Columns.Fk_Fornecedor, 0);
            this.Fk_ClassificacaoInventario = Row.Try<int>(InvDAL.DAL.I_Inventario.Columns.Fk_ClassificacaoInventario, 0);
            this.Cfuncional = Row.Try<string>(InvDAL.DAL.I_Inventario.Columns.ClassificacaoFuncional, "");
            // Same first-space truncation as in the entity constructor. Because the fallback is
            // "", these values are normally non-null here.
            if (Cfuncional != null && Cfuncional.Contains(" ")) {
                Cfuncional = Cfuncional.Substring(0, Cfuncional.IndexOf(' '));
            }
            this.Ceconomica = Row.Try<string>(InvDAL.DAL.I_Inventario.Columns.ClassificacaoEconomica, "");
            if (Ceconomica != null && Ceconomica.Contains(" "))
            {
                Ceconomica = Ceconomica.Substring(0, Ceconomica.IndexOf(' '));
            }
            this.Cpatrimonial = Row.Try<string>(InvDAL.DAL.I_Inventario.Columns.ClassificacaoPatrimonial, "");
            if (Cpatrimonial != null && Cpatrimonial.Contains(" "))
            {
                Cpatrimonial = Cpatrimonial.Substring(0, Cpatrimonial.IndexOf(' '));
            }
            this.NumFactura = Row.Try<string>(InvDAL.DAL.I_Inventario.Columns.NumFactura, "");

            this.Fk_Responsavel = Row.Try<int>(InvDAL.DAL.I_Inventario.Columns.Fk_Responsavel, 0);
            this.NomeResponsavel = "";            
            Aquisicao = new CInventarioAquisicao();
            Abate = new CInventarioAbate();
            LocCompleta = false;


            this.FK_Entidade = Row.Try<int>(InvDAL.DAL.I_Inventario.Columns.Fk_Entidade, 0);
            this.NumInvInicial = Row.Try<string>(InvDAL.DAL.I_Inventario.Columns.OutroNumInventario, "");
            // Same Nome fallback as above. It must come after Classificacao is read.
            if (this.Nome == "")
            {
                this.Nome = this.Classificacao;
            }
            OutrosElementos = Row.Try<string>(InvDAL.DAL.I_Inventario.Columns.OutrosElementos, "");
            NotasAdicionais = Row.Try<string>(InvDAL.DAL.I_Inventario.Columns.NotasAdicionais, "");
            ContaSNC = Row.Try<string>(InvDAL.DAL.I_Inventario.Columns.ContaSNC, "");

           
            RDF = Row.Try<string>(InvDAL.DAL.I_Inventario.Columns.RDF, "");

            NomeEdificio = "";
            NomePiso = "";
            NomeSala = "";
            CriadoEm = Row.Try<DateTime>(InvDAL.DAL.I_Inventario.Columns.CreatedOn, new DateTime(1900, 1, 1));
            AlteradoEm = Row.Try<DateTime>(InvDAL.DAL.I_Inventario.Columns.ModifiedOn, new DateTime(1900, 1, 1));
            // DateTime.MinValue is used as the fallback so a missing column and the 1900 marker
            // can both be detected on the next line.
            DateTime? DtAmortizTotal = Row.Try<DateTime>(InvDAL.DAL.I_Inventario.Columns.DataAmortizTotal, DateTime.MinValue);
            // DataAmortizTotal is set only when the value is neither the MinValue fallback nor 1
            // Jan 1900, so both mean that no full write-off date exists.
            if (DtAmortizTotal != DateTime.MinValue && DtAmortizTotal != new DateTime(1900, 1, 1)) { DataAmortizTotal = DtAmortizTotal; }
            DataGravAmortiz = "";
            PodeMexer = true;
            LstAmortizacao = new List<CAmortizacaoInventario>();

            NSerie = Row.Try<string>(InvDAL.DAL.I_Inventario.Columns.NSerie, "");
        }

        /// <summary>
        /// Fills only the key, number, name and image onto an existing object, for light listings.
        /// The Nome fallback uses whatever Classificacao the object already holds, because this
        /// method does not set it.
        /// </summary>
        public void SimplesDescricao(InvDAL.DAL.I_Inventario o)
        {
            this.Pk_Inventario = o.Pk_Inventario;

            this.NumInventario = o.NumInventario;
            this.Nome = o.Nome;
            if (this.Nome == "")
            {
                this.Nome = this.Classificacao;
            }
            FK_Imagem = o.FK_Imagem;
            LocCompleta = false;

            PodeMexer = true;
        }
        
        /// <summary>
        /// Returns the first failing message in the order checked, or "" when every check passes.
        /// Callers can treat an empty string as valid.
        /// </summary>
        public string RespostaErro()
        {
            // The economic classification and the SNC account are required only when the
            // application helper reports that an accounting program is in use.
            bool UsaApl = ApplicationHelper.UsaProgramaContabilidade();
            if (string.IsNullOrWhiteSpace(Nome))
            {
                return "Indique uma Designação Válida";   
            }
            if (Fk_ClassificacaoInventario==0)
            {
                return  "Indique a Classificação do Inventário";
            }
            // Rejects the 1 Jan 1900 marker that the DataRow constructor uses for a missing date.
            if (Data == new DateTime(1900,1,1))
            {
                return "A data do Inventário não é válida";
            }
            if (UsaApl && string.IsNullOrEmpty(Ceconomica))
            {
                return "A classificação económica não é válida";
            }
            if (string.IsNullOrEmpty(Cfuncional))
            {
                return "A classificação funcional não é válida";
            }
            // Reads Aquisicao without a null check. All constructors create one, but a caller that
            // sets it to null would get an exception here.
            if (Aquisicao.Fk_CodAquisicao == 0)
            {
                return "O tipo de aquisição não é válido";
            }

            if (Aquisicao.Fk_TipoDespesaAquisicao == 0)
            {
                return "O tipo de despesa não é válido";
            }

            if (UsaApl)
            {
                // The SNC account is demanded only for assets dated in 2018 or later.
                if (Data.Year >= 2018 && string.IsNullOrEmpty(ContaSNC))
                {
                    return "A Conta SNC não é válida";
                }
            }
            
            return "";
        }

        /// <summary>
        /// Chains the depreciation rows for each alteration. Each alteration starts from the net
        /// value and remaining life of the last row produced so far, so alterations must be sorted
        /// by date. Returns null when there is no alteration list, and an empty list when no
        /// alteration falls before the cutoff.
        /// </summary>
        private List<CAmortizacaoInventario> AmortizarLinhasAlteracao(Dictionary<int, string> DcCodigosAlteracao, CAmortizacaoInventario Am, int AnosDecorridos, int AnoEconomico)
        {
            if (LstAlteracao == null) { return null; }
            List<CAmortizacaoInventario> LstRes = new List<CAmortizacaoInventario>();
            // The cutoff uses today's month and day inside AnoEconomico, so the result depends on
            // the day the code runs.
            int mes = DateTime.Today.Month;
            int DiaCalc = DateTime.Today.Day;
            int DiasNMes = DateTime.DaysInMonth(AnoEconomico, mes);
            // Clamps the day for months that are shorter in AnoEconomico. For example, if today is
            // 29 Feb and AnoEconomico is 2023, February has 28 days and the cutoff becomes 28 Feb
            // 2023.
            if (DiaCalc > DiasNMes)
            {
                DiaCalc = DiasNMes;
            }
            var AuxDataAtualDataNova = new DateTime(AnoEconomico, mes, DiaCalc);

            for (int i = 0; i < LstAlteracao.Count; i++)
            {
                // For the last alteration there is no next one, so the cutoff date stands in as
                // the limit and existe_prox stays false.
                DateTime ProximaDataAlt = AuxDataAtualDataNova;
                bool existe_prox = false;
                if (i + 1 < LstAlteracao.Count)
                {
                    ProximaDataAlt = LstAlteracao[i+1].Data;
                    existe_prox = true;
                }
                // Alterations on or after the cutoff produce no rows.
                if ( LstAlteracao[i].Data < AuxDataAtualDataNova)
                {
                    List<CAmortizacaoInventario> lst = ProcessarLinhasAlteracao(DcCodigosAlteracao, LstAlteracao[i], AnosDecorridos, Am.ValorLiquido, ProximaDataAlt, existe_prox, Am.VidaUtil, AnoEconomico);
                    if (lst != null)
                    {
                        LstRes.AddRange(lst);
                        if (LstRes.Count > 0)
                        {
                            // The last row produced becomes the base for the next alteration, so
                            // its ValorLiquido and VidaUtil feed the next call.
                            Am = LstRes[LstRes.Count - 1];
                            AnosDecorridos = lst.Count - 1;
                        }
                    } 
                } 
            }
            return LstRes;
        }
        
        /// <summary>
        /// Builds the rows for one alteration. Row 0 is dated on the alteration day, and each later
        /// row falls on 31 Dec of the following years. Gross value is the incoming net value plus
        /// or minus the alteration amount, and it is depreciated straight-line over the adjusted
        /// life.
        /// </summary>
        private List<CAmortizacaoInventario> ProcessarLinhasAlteracao(Dictionary<int,string> DcCodigosAlteracao, CInventarioAlteracao Alteracao, int AnosDecorridos, double Vliquido, DateTime ProximaDataAlt, bool existe_prox, int vidaU, int AnoEconomico)
        {
            if (Alteracao == null) { return null; }

            List<CAmortizacaoInventario> Res = new List<CAmortizacaoInventario>();
            String CodigoAlteracao = DcCodigosAlteracao.Try(Alteracao.Fk_CodAlteracao, "");
            DateTime DataAlt = Alteracao.Data;
            DateTime DataFimAncora = new DateTime(DataAlt.Year, 12, 31);
            
            double TaxaTotal = 100;
            int powtax = 1;
            // Code 3 subtracts the alteration's life instead of adding it. For example, an
            // incoming life of 5 with an alteration life of 3 gives 5 - 1 + 3 = 7, or 5 - 1 - 3 =
            // 1 for code 3.
            if (Alteracao.Fk_CodAlteracao == 3)
            {
                powtax = -1;
            }
            int VidaUtil = vidaU - 1 + Alteracao.VidaUtil*powtax;
            int CodAbateGlobal = 0;
            int AnoAbate = 0;
            if (Abate != null) { CodAbateGlobal = Abate.Fk_CodAbate; AnoAbate = Abate.Data.Year; }
            // A disposal replaces the computed life with the years from the alteration to the
            // disposal. An alteration in 2019 with a disposal in 2022 gives 3.
            if (CodAbateGlobal != 0)
            {
                VidaUtil = AnoAbate - Alteracao.Data.Year;

            }

            // DataAtualDataNova
            int mes = DateTime.Today.Month;
            int DiaCalc = DateTime.Today.Day;
            int DiasNMes = DateTime.DaysInMonth(AnoEconomico, mes);
            if (DiaCalc > DiasNMes)
            {
                DiaCalc = DiasNMes;
            }
            var AuxDataAtualDataNova = new DateTime(AnoEconomico, mes, DiaCalc);

            // Linha alteração
            double TaxaEscalonada = 0;
            // The rate is 100 / VidaUtil, so 4 years gives 25%. A life of 0 leaves the rate at 0,
            // and the loop then emits just one row.
            if (VidaUtil != 0)
            {
                TaxaEscalonada = TaxaTotal / VidaUtil;
            }
            
            // Emits VidaUtil + 1 rows: the alteration row plus one year-end row per year of life,
            // unless one of the early exits below fires.
            for (int i = 0; i < VidaUtil+1; i++)
            {
                CAmortizacaoInventario o = new CAmortizacaoInventario();
                if (i == 0)
                {
         
                     o.Data = DataAlt;
                    o.Tipo = "Alteração";
                }
                else
                {
                    o.Data = DataFimAncora.AddYears(i - 1);
                    o.Tipo = "";
                }
                o.CodigoAlteracao = CodigoAlteracao;
                o.TipoInfo = "Alteracao";
                // Remaining life falls by the whole years between this row and the alteration. The
                // row in the alteration's own year keeps the full value.
                o.VidaUtil = VidaUtil - (o.Data.Year - Alteracao.Data.Year);
                o.Taxa = TaxaEscalonada;
                // The gross value is the incoming net value plus the alteration's absolute amount,
                // or minus it for code 3. For example, a net value of 800 with an amount of 200
                // gives 1000, or 600 for code 3.
                double bruto = Vliquido;
                o.ValorBruto = Dradetix.Services.Utils.Arrendonda2casas( Math.Abs(Alteracao.ValorAlteracao));
                o.ValorVariacao = Dradetix.Services.Utils.Arrendonda2casas(Alteracao.ValorAlteracao);
                if (Alteracao.Fk_CodAlteracao == 3)
                {
                    o.ValorBruto = bruto - o.ValorBruto;
                }
                else
                {
                    o.ValorBruto = o.ValorBruto + bruto;
                }
                o.ValorBruto = Dradetix.Services.Utils.Arrendonda2casas(o.ValorBruto);

                o.Fk_Iventario = Alteracao.Fk_Inventario;
                
               
                // The yearly charge is gross × rate and the accumulated charge is charge × i. For
                // example, 1000 at 25% in row 2 gives 500 accumulated and a net value of 500. Row
                // 0 reports no charge, so its net value equals its gross value.
                o.ValorAmortizacao = Dradetix.Services.Utils.Arrendonda2casas(o.ValorBruto * (o.Taxa / 100));
                double valorAmortAcc= 0.0;

                valorAmortAcc = Dradetix.Services.Utils.Arrendonda2casas(o.ValorAmortizacao * (i));
                if (i == 0)
                {
                    o.ValorAmortizacao = 0;
                }
                o.ValorLiquido = Dradetix.Services.Utils.Arrendonda2casas(o.ValorBruto - valorAmortAcc);

                double valorRestante = Dradetix.Services.Utils.Arrendonda2casas( o.ValorBruto - valorAmortAcc);
                // Rounding can make the accumulated charge exceed gross. The last charge is then
                // reduced by the excess, and the net value is set to exactly 0.
                if (valorRestante < 0)
                {
                    o.ValorAmortizacao = Dradetix.Services.Utils.Arrendonda2casas(o.ValorAmortizacao + valorRestante);
                    valorAmortAcc = o.ValorBruto;
                    o.ValorLiquido = Dradetix.Services.Utils.Arrendonda2casas(o.ValorBruto - valorAmortAcc);
                }

                Res.Add(o);

                // The row that first passes the cutoff is still kept. Setting i past the bound
                // ends the loop after it.
                if (o.Data > AuxDataAtualDataNova)
                {
                    // sai do ciclo porque ja foi atingida a data do sistema
                    i = VidaUtil + 1;
                }

                // Stops once the next alteration is less than 12 months away, so that alteration's
                // own rows take over from this row. The check is skipped when i equals the
                // incoming life vidaU.
                if (existe_prox && Dradetix.Services.Utils.GetMonthsBetween(o.Data,ProximaDataAlt) < 12 && i != vidaU)
                {
                    i = VidaUtil + 1;
                }
            }

            return Res;
        }

        /// <summary>
        /// Builds the yearly schedule from the acquisition up to AnoEconomico, capped at the useful
        /// life or cut at the disposal year. It then appends the alteration rows and a disposal
        /// row. The inputs are stored on the object before the null check on Am, so they are
        /// replaced even when no schedule is built.
        /// </summary>
        public void ProcessaAmortizacao(int AnoEconomico, DTOAmortizacao Am, Dictionary<int, string> DcCodigosAlteracao, Dictionary<int, string> DcCodigosAbate, Dictionary<int, string> DcCodigosAq, List<CInventarioAlteracao> LstAlteracaoDoBem, CInventarioAbate AbateDoBem, CInventarioAquisicao AquisicaoDoBem)
        {
            LstAlteracao = LstAlteracaoDoBem;
            Aquisicao = AquisicaoDoBem;
            Aquisicao.Valor = Dradetix.Services.Utils.Arrendonda2casas(Aquisicao.Valor);
            Abate = AbateDoBem;
            double TaxaTotal = 100;
            if (LstAlteracao != null)
            {
                // Sorting by date is required because the stop rule below reads LstAlteracao[0] as
                // the earliest alteration and the chaining walks the list in order.
                LstAlteracao = LstAlteracao.OrderBy(x => x.Data).ToList();
            }
            // With no DTO, the method returns before LstAmortizacao is reset, so any previous
            // schedule stays.
            if (Am == null) { return; }
            // Overwrites the caller's DTO rate with 100 / Vida. For example, Vida 8 gives 12.5. A
            // Vida of 0 or less keeps the incoming rate.
            if (Am.Vida > 0)
            {
                Am.Taxa = TaxaTotal / Am.Vida;
            }

            LstAmortizacao = new List<CAmortizacaoInventario>();
            DateTime DataInicio = Am.Data;
            DateTime DataFimAncora = new DateTime(DataInicio.Year, 12, 31);
            string CodigoAquisicao = DcCodigosAq.Try(Am.Fk_CodigoAquisicao, "");
            int CodAbateGlobal = 0;
            int AnoAbate = 0;
            if (Abate != null)
            {
                CodAbateGlobal = Abate.Fk_CodAbate;
                AnoAbate = Abate.Data.Year;
            }

            // Counts the years to depreciate. For an acquisition in 2018 with AnoEconomico 2023,
            // the result is 5, capped to 4 when Vida is 4. A disposal in 2020 replaces the count
            // with 2, and the cap is applied again afterwards.
            int AnosDecorridos = AnoEconomico - Am.Data.Year;
            if (AnosDecorridos > Am.Vida)
            {
                AnosDecorridos = Am.Vida;
            }
            if (CodAbateGlobal != 0)
            {
                AnosDecorridos = AnoAbate - Am.Data.Year;
            }
            if (AnosDecorridos > Am.Vida)
            {
                AnosDecorridos = Am.Vida;
            }

            // Counts only the year-end rows, not the acquisition row, and is passed on as the
            // years already elapsed.
            int AnosAmortizados = 0;
            for (int i = 0; i < AnosDecorridos + 1; i++)
            {
                CAmortizacaoInventario o = new CAmortizacaoInventario();
                if (i == 0)
                {
                    o.Data = DataInicio;
                    o.Tipo = Am.Tipo;
                }
                else
                {
                    o.Data = DataFimAncora.AddYears(i - 1);
                    o.Tipo = "";
                    AnosAmortizados++;
                }
                o.TipoInfo = "Normal";
                o.Fk_Iventario = Am.IdInventario;
                o.Pk_AmortizacaoInventario = Am.Pk_amortizacao;
                o.Taxa = Am.Taxa;
                // The charge is the acquisition value × Taxa / 100. For example, 1000 at 25% gives
                // 250 a year, so row 3 has 750 accumulated and a net value of 250.
                o.ValorAmortizacao = Dradetix.Services.Utils.Arrendonda2casas(Aquisicao.Valor * (o.Taxa / TaxaTotal));
                double valorAmortAcc = Dradetix.Services.Utils.Arrendonda2casas(o.ValorAmortizacao * i);
                if (i == 0)
                {
                    o.ValorAmortizacao = 0;
                }
                o.ValorBruto = Aquisicao.Valor;
                o.ValorBrutoStr = "";
                o.ValorLiquido = Dradetix.Services.Utils.Arrendonda2casas(o.ValorBruto - valorAmortAcc);
                // Remaining life is Vida minus the whole years since the start date, clamped below
                // at 0.
                o.VidaUtil = Am.Vida - (o.Data.Year - DataInicio.Year);

                // Rounding the yearly charge can push the accumulated amount past the gross value.
                // For example, 1000 over 6 years gives 166.67 a year, and 166.67 × 6 = 1000.02, so
                // valorRestante is -0.02. The last charge then becomes 166.65 and the net value is set to
                // exactly 0.
                double valorRestante = Dradetix.Services.Utils.Arrendonda2casas(o.ValorBruto - valorAmortAcc);
                if (valorRestante < 0)
                {
                    o.ValorAmortizacao = Dradetix.Services.Utils.Arrendonda2casas(o.ValorAmortizacao + valorRestante);
                    valorAmortAcc = o.ValorBruto;
                    o.ValorLiquido = Dradetix.Services.Utils.Arrendonda2casas(o.ValorBruto - valorAmortAcc);
                }
                if (o.VidaUtil < 0)
                {
                    o.VidaUtil = 0;
                }
                // Writes the gross value back into the caller's DTO.
                Am.ValorBruto = o.ValorBruto;
                o.ValorVariacao = o.ValorBruto;
                LstAmortizacao.Add(o);

                // Stops the acquisition rows once a row is within 12 months before the first
                // alteration, or after it, since a negative gap is clamped to 0. The alteration
                // rows then continue from that row.
                if (LstAlteracao != null && LstAlteracao.Count > 0)
                {
                    DateTime DataPrimeiraAlt = LstAlteracao[0].Data;
                    int MesesAteAlteracao = Dradetix.Services.Utils.GetMonthsBetween(o.Data, DataPrimeiraAlt);
                    if (MesesAteAlteracao < 0)
                    {
                        MesesAteAlteracao = 0;
                    }
                    if (MesesAteAlteracao < 12)
                    {
                        i = AnosDecorridos + 1;
                    }
                }
            }

            // The last acquisition row is the starting point for the alteration chain.
            if (LstAmortizacao.Count > 0)
            {
                CAmortizacaoInventario UltAmort = LstAmortizacao[LstAmortizacao.Count - 1];
                List<CAmortizacaoInventario> LstAmortAlt = AmortizarLinhasAlteracao(DcCodigosAlteracao, UltAmort, AnosAmortizados, AnoEconomico);
                if (LstAmortAlt != null)
                {
                    LstAmortizacao.AddRange(LstAmortAlt);
                }
            }

            // The disposal row copies gross value, net value and rate from the last row, carries
            // the disposal revenue as its variation, and sets no charge.
            if (CodAbateGlobal != 0)
            {
                var UltLinha = LstAmortizacao.LastOrDefault();
                if (UltLinha != null)
                {
                    CAmortizacaoInventario ObjAmortAbat = new CAmortizacaoInventario();
                    ObjAmortAbat.Tipo = "Abate";
                    ObjAmortAbat.Data = Abate.Data;
                    ObjAmortAbat.ValorVariacao = Abate.Receita;
                    ObjAmortAbat.ValorLiquido = UltLinha.ValorLiquido;
                    ObjAmortAbat.TipoInfo = "Abate";
                    ObjAmortAbat.Taxa = UltLinha.Taxa;
                    ObjAmortAbat.ValorBruto = UltLinha.ValorBruto;
                    LstAmortizacao.Add(ObjAmortAbat);
                }
            }
        }

        /// <summary>
        /// Returns the last row in list order whose date, ignoring time, is on or before Data.
        /// Returns null when there is no list or no such row.
        /// </summary>
        public CAmortizacaoInventario GetUltimaLinhaAmortizacaoInferiorIgualData(DateTime Data)
        {

            if (LstAmortizacao == null) { return null; }
            var LstA = LstAmortizacao.FindAll(x => ToDate(x.Data) <= Data);
            return LstA.LastOrDefault();
        }

        /// <summary>
        /// Sums the charges dated strictly before 31 Dec of Ano, so the charge booked on 31 Dec of
        /// that year is excluded. For example, with rows on 31 Dec 2021 and 2022, Ano 2022 counts
        /// only 2021. Returns -1 when there is no schedule.
        /// </summary>
        public double GetAmortizacaoDeAnosAnteriores(int Ano)
        {
            var Data = new DateTime(Ano, 12, 31);
            if (LstAmortizacao == null) { return -1; }
            var LstA = LstAmortizacao.FindAll(x => ToDate(x.Data) < Data);
            return LstA.Sum(x => x.ValorAmortizacao);
        }

        /// <summary>
        /// Returns the remaining life on the row dated exactly 31 Dec of Ano. It gives -1 when
        /// there is no schedule or no such row, for example when the only row in that year is the
        /// acquisition-date row.
        /// </summary>
        public int GetVidaEsperadaAno(int Ano)
        {
            int VidaUtil = -1;
            if (LstAmortizacao == null) { return -1; }
            DateTime Data = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

            var DataA = new DateTime(Ano, 12, 31);
            var ObjA = LstAmortizacao.Find(x => ToDate(x.Data) == DataA);
            if (ObjA != null)
            {
                VidaUtil = ObjA.VidaUtil;
            }

            return VidaUtil;
        }
        
        /// <summary>
        /// Returns the schedule rows whose alteration code marks an increase (AV, GR or VE) and
        /// whose date is on or before Data.
        /// </summary>
        public List<CAmortizacaoInventario> DevAmortizacoesAcrescimoAteData(DateTime Data)
        {
            if (LstAmortizacao == null) { return null; }
            return LstAmortizacao.FindAll(x => (x.CodigoAlteracao.IsIn("AV", "GR", "VE")) && ToDate(x.Data) <= Data);
        }

        /// <summary>
        /// Same filter as above for the decrease code DE.
        /// </summary>
        public List<CAmortizacaoInventario> DevAmortizacoesDiminuicaoAteData(DateTime Data)
        {
            if (LstAmortizacao == null) { return null; }
            return LstAmortizacao.FindAll(x => (x.CodigoAlteracao.IsIn("DE")) && ToDate(x.Data) <= Data);
        }

        /// <summary>
        /// Sums alteration amounts from LstAlteracao, not from the schedule, dated on or before 31
        /// Dec of Ano. The total is cumulative rather than for that year alone. Tipo 2 sums
        /// decreases, Tipo 1 sums increases, and any other value gives increases minus decreases,
        /// so 300 up and 100 down gives 200. A null schedule still returns -1.
        /// </summary>
        public double GetValorVariacaoDoAno(int Ano, int Tipo)
        {
            double Valor = 0;

            if (LstAmortizacao == null) { return -1; }
            if (LstAlteracao == null) { return 0; }
            var DataUlt = new DateTime(Ano,12,31);
            if (Tipo == 2)
            {
                List<CInventarioAlteracao> LstDiminuicoes = LstAlteracao.FindAll(x => x.CodigoAlteracao == "DE" && ToDate(x.Data) <= DataUlt);
                Valor = LstDiminuicoes.Sum(x => x.ValorAlteracao);
 
            }
            else if(Tipo == 1)
            {
                List<CInventarioAlteracao> LstAcrescimos = LstAlteracao.FindAll(x => x.CodigoAlteracao.IsIn("AV", "GR", "VE") && ToDate(x.Data) <= DataUlt);
                Valor = LstAcrescimos.Sum(x => x.ValorAlteracao);
            }
            else
            {
                List<CInventarioAlteracao> LstDiminuicoes = LstAlteracao.FindAll(x => x.CodigoAlteracao == "DE" && ToDate(x.Data) <= DataUlt);
                List<CInventarioAlteracao> LstAcrescimos = LstAlteracao.FindAll(x => x.CodigoAlteracao.IsIn("AV", "GR", "VE") && ToDate(x.Data) <= DataUlt);
                Valor = LstAcrescimos.Sum(x => x.ValorAlteracao) - LstDiminuicoes.Sum(x => x.ValorAlteracao);
            }
            return Valor;
        }

        /// <summary>
        /// Same as the yearly version, but cut at the last day of the month, with decimal sums
        /// rounded to 2 places. For example, Ano 2024 and Mes 2 cut at 29 Feb 2024.
        /// </summary>
        public decimal GetValorVariacaoDoAnoMes(int Ano, int Mes, int Tipo)
        {
            decimal Valor = 0;

            if (LstAmortizacao == null) { return -1; }
            if (LstAlteracao == null) { return 0; }
            int DiasNoMes = DateTime.DaysInMonth(Ano, Mes);
            var DataUlt = new DateTime(Ano, Mes, DiasNoMes);
            if (Tipo == 2)
            {
                var LstDiminuicoes = LstAlteracao.FindAll(x => x.CodigoAlteracao == "DE" && ToDate(x.Data) <= DataUlt);
                Valor = LstDiminuicoes.Sum(x => (decimal)x.ValorAlteracao);
            }
            else if (Tipo == 1)
            {
                var LstAcrescimos = LstAlteracao.FindAll(x => x.CodigoAlteracao.IsIn("AV", "GR", "VE") && ToDate(x.Data) <= DataUlt);
                Valor = LstAcrescimos.Sum(x => (decimal)x.ValorAlteracao);
            }
            else
            {
                var LstDiminuicoes = LstAlteracao.FindAll(x => x.CodigoAlteracao == "DE" && ToDate(x.Data) <= DataUlt);
                var LstAcrescimos = LstAlteracao.FindAll(x => x.CodigoAlteracao.IsIn("AV", "GR", "VE") && ToDate(x.Data) <= DataUlt);
                Valor = LstAcrescimos.Sum(x => (decimal)x.ValorAlteracao) - LstDiminuicoes.Sum(x => (decimal)x.ValorAlteracao);
            }
            return Valor.Arrendonda2casas();
        }

        /// <summary>
        /// Returns the alteration code of the schedule row dated exactly 31 Dec of Ano, or "" when
        /// there is none. The comparison uses the full DateTime, so a row with a time part does not
        /// match.
        /// </summary>
        public string GetTipoVariacaoDoAno(int Ano)
        {
            string Tipo = "";

            if (LstAmortizacao == null) { return ""; }
            DateTime Data = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            
            var DataA = new DateTime(Ano, 12, 31);
            var ObjA = LstAmortizacao.Find(x => x.CodigoAlteracao.IsIn("AV", "GR", "VE", "DE") && x.Data== DataA);
            if (ObjA != null)
            {
                Tipo = ObjA.CodigoAlteracao;
            }

            return Tipo;
        }

        /// <summary>
        /// Same as the yearly lookup, but matches a row dated on the last day of the given month.
        /// </summary>
        public string GetTipoVariacaoDoAnoMes(int Ano, int Mes)
        {
            string Tipo = "";

            if (LstAmortizacao == null) { return ""; }
            DateTime Data = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            int DiasNoMes = DateTime.DaysInMonth(Ano, Mes);
            var DataA = new DateTime(Ano, Mes, DiasNoMes);
            var ObjA = LstAmortizacao.Find(x => x.CodigoAlteracao.IsIn("AV", "GR", "VE", "DE") && x.Data == DataA);
            if (ObjA != null)
            {
                Tipo = ObjA.CodigoAlteracao;
            }

            return Tipo;
        }

        /// <summary>
        /// Returns true as soon as any alteration is dated before the acquisition date. Setting i
        /// to Count ends the loop at the first hit.
        /// </summary>
        public bool ErroDataAquisicaoLinhasAlteracao()
        {
            bool res = false;
            for (int i = 0; i < LstAlteracao.Count; i++)
            {
                if (Data > LstAlteracao[i].Data)
                {
                    res = true;
                    i = LstAlteracao.Count;
                }
            }
            return res;
        }

        /// <summary>
        /// Drops the time part so that date comparisons ignore the time of day.
        /// </summary>
        private DateTime ToDate(DateTime Data)
        {
            return new DateTime(Data.Year, Data.Month, Data.Day);
        }

        /// <summary>
        /// Applies the full write-off date. Alterations on or after it are discarded. If the date
        /// is on or after the acquisition, rows after it are removed and a row charging the whole
        /// remaining value on that date is appended, followed by the rebuilt disposal row when
        /// TemAbate is set.
        /// </summary>
        private void TrataAmortizacaoTotal()
        {
            if (DataAmortizTotal == null) { return; }
            if (Aquisicao == null) { return; }
            if (LstAmortizacao == null) { return; }
            var AmSer = new AmortizacaoService();

            if (LstAlteracao != null)
            {
                LstAlteracao.RemoveAll(x => x.Data >= DataAmortizTotal);
            }
            if (DataAmortizTotal >= Data)
            {
                CAmortizacaoInventario UltAbate = null;
                if (this.TemAbate)
                {
                    // The disposal row must be captured before the truncation below, because that
                    // removal can delete it.
                    UltAbate = LstAmortizacao.LastOrDefault();
                }
                LstAmortizacao.RemoveAll(x => x.Data > DataAmortizTotal);
                var UltAmort = LstAmortizacao.LastOrDefault();
                // With no row left, the write-off starts from the acquisition value as gross and 0
                // as net.
                decimal vLiquidoUlt = 0;
                decimal vBrutoUlt = (decimal)Aquisicao.Valor;
                if (UltAmort != null)
                {
                    vLiquidoUlt = (decimal)UltAmort.ValorLiquido;
                    vBrutoUlt = (decimal)UltAmort.ValorBruto;
                }
                Amortizacoes.Amortizacao Am = new Amortizacoes.Amortizacao((DateTime)DataAmortizTotal, vBrutoUlt, 0, 100, 0, "", "", vLiquidoUlt, (decimal)Aquisicao.Valor, "", "Amort. valor total", 0);
                LstAmortizacao.Add(CAmortizacaoInventario.ToCAmortizacao(Am, 0, Pk_Inventario, Aquisicao.Fk_CodAquisicao));

                if (UltAbate != null)
                {
                    Amortizacoes.Amortizacao AmAbate = new Amortizacoes.Amortizacao();
                    var LinhaAbate = AmSer.CreateLinhaAbate(AmAbate, Am, UltAbate.Data, UltAbate.DescricaoCodigo);
                    LstAmortizacao.Add(CAmortizacaoInventario.ToCAmortizacao(LinhaAbate, 0, Pk_Inventario, Aquisicao.Fk_CodAquisicao));
                }
            }
        }

        /// <summary>
        /// Returns the latest date among the acquisition, the alterations, the disposal (only when
        /// its code is above 0) and the schedule rows.
        /// </summary>
        private DateTime? GetMaiorData()
        {
            List<DateTime> LstD = new List<DateTime>();

            LstD.Add(Data);
            if (LstAlteracao != null && LstAlteracao.Count > 0)
            {
                LstD.Add(LstAlteracao.Max(x => x.Data));
            }
            if (Abate != null && Abate.Fk_CodAbate > 0)
            {
                LstD.Add(Abate.Data);
            }
            if (LstAmortizacao != null && LstAmortizacao.Count > 0)
            {
                LstD.Add(LstAmortizacao.Max(x => x.Data));
            }

            if (LstD.Count > 0)
            {
                return LstD.Max();
            }
            return null;
        }

        /// <summary>
        /// Builds the schedule up to DataFinalAmort in two phases. Assets dated before 2016 first
        /// get rows from ProcessaAmortizacao, trimmed to the end of 2015. The remainder is computed
        /// by AmortizacaoService starting from the last kept row, and its rows are appended after
        /// those kept rows.
        /// </summary>
        public void ProcessaAmortizacaoAnualComMensal(DTOAmortizacao Am, Dictionary<int, string> DcCodigosAlteracao, Dictionary<int, string> DcCodigosAbate, Dictionary<int, string> DcCodigosAq, List<CInventarioAlteracao> LstAlteracaoDoBem, CInventarioAbate AbateDoBem, CInventarioAquisicao AquisicaoDoBem, DateTime DataFinalAmort)
        {
            LstAmortizacao = new List<CAmortizacaoInventario>();
            List<CAmortizacaoInventario> LstAmortizacaoTemp = new List<CAmortizacaoInventario>();

            // Amortizar ciclo anterior
            if (ToDate(this.Data) < new DateTime(2016, 1, 1))
            {
                // For earlier assets, the local routine runs with AnoEconomico 2016. This also
                // replaces LstAlteracao, Aquisicao and Abate with the given objects, which does
                // not happen for later assets.
                ProcessaAmortizacao(2016, Am, DcCodigosAlteracao, DcCodigosAbate, DcCodigosAq, LstAlteracaoDoBem, AbateDoBem, AquisicaoDoBem);
                if (LstAmortizacao.Count > 0)
                {
                    foreach (CAmortizacaoInventario linha in LstAmortizacao)
                    {
                        linha.Fk_Iventario = AquisicaoDoBem.Fk_Inventario;
                    }
                    var UltLinha = LstAmortizacao.LastOrDefault();
                    // A disposal row with a negative net value ends processing and keeps the full
                    // local schedule.
                    if (UltLinha.Tipo == "Abate" && UltLinha.ValorLiquido < 0)
                    {
                        return;
                    }
                    // When every relevant date is before 2015, the local schedule is final. Only
                    // the full write-off handling is applied, if a write-off date is set.
                    if (GetMaiorData() < new DateTime(2015, 1, 1))
                    {
                        if (DataAmortizTotal != null)
                        {
                            TrataAmortizacaoTotal();
                        }
                        return;
                    }
                }
                // Keeps only the rows up to 31 Dec 2015 as the starting point for the service
                // phase.
                LstAmortizacao.RemoveAll(x => new DateTime(x.Data.Year, x.Data.Month, x.Data.Day) > new DateTime(2015, 12, 31));
                LstAmortizacaoTemp.AddRange(LstAmortizacao);
            }

            // Processar amortização ano a ano a partir de 2016
            double Valor = AquisicaoDoBem.Valor;
            int VidaUtil = Am.Vida;
            DateTime DataInicio = ToDate(this.Data);
            double Taxa = Am.Taxa;
            double ValorBruto = AquisicaoDoBem.Valor;
            bool PrimeiraPara2016 = false;
            // The service continues from the last kept row's net value, life, gross value and
            // rate. When that row predates 2016, the start moves to 1 Jan 2016 with one year less
            // of life, and the service's first row is dropped later as a duplicate start.
            if (LstAmortizacaoTemp.Count > 0)
            {
                var UltLinha = LstAmortizacaoTemp.LastOrDefault();
                Valor = UltLinha.ValorLiquido;
                VidaUtil = UltLinha.VidaUtil;
                ValorBruto = UltLinha.ValorBruto;
                Taxa = UltLinha.Taxa;
                if (UltLinha.Data < new DateTime(2016, 1, 1))
                {
                    DataInicio = new DateTime(2016, 1, 1);
                    PrimeiraPara2016 = true;
                    VidaUtil = UltLinha.VidaUtil - 1;
                }
            }
            AmortizacaoService Amser = new AmortizacaoService();

            // Builds the service's input from the asset, mapping code keys to code strings through
            // the lookup dictionaries.
            Inventario Inv = new Inventario();
            if (AbateDoBem != null)
            {
                Inv.Abate = new Abate();
                Inv.Abate.CodTipoAbate = DcCodigosAbate.Try(AbateDoBem.Fk_CodAbate, "");
                Inv.Abate.Data = ToDate(AbateDoBem.Data);
                Inv.Abate.Tipo = "Abate";
                Inv.Abate.ValorAbate = (decimal)AbateDoBem.Receita;
            }
            Inv.CodigoTipoAq = DcCodigosAq.Try(AquisicaoDoBem.Fk_CodAquisicao, "");
            Inv.Data = DataInicio;
            Inv.Taxa = (decimal)Taxa;
            Inv.ValorBruto = (decimal)ValorBruto;
            Inv.VidaUtil = VidaUtil;
            Inv.ValorLiquido = (decimal)Valor;
            Inv.DataAmortizTotal = DataAmortizTotal;
            Inv.DataAquisicao = Data;
            // Only alterations from 2016 onward go to the service. Earlier ones were already
            // applied in the local phase.
            var LstAlt = LstAlteracaoDoBem.FindAll(x => x.Data.Year >= 2016);
            foreach (var alteracaoDoBem in LstAlt)
            {
                Alteracao Alt = new Alteracao();
                Alt.CodTipoAlt = DcCodigosAlteracao.Try(alteracaoDoBem.Fk_CodAlteracao, "");
                Alt.Data = ToDate(alteracaoDoBem.Data);
                Alt.Taxa = (decimal)alteracaoDoBem.TaxaAmortisacao;
                Alt.Valor = (decimal)alteracaoDoBem.ValorAlteracao;
                Alt.VidaUtil = alteracaoDoBem.VidaUtil;
                Alt.Diminuicao = false;
                // Marks DE as a decrease, matching the query methods that treat DE as a decrease
                // code.
                if (Alt.CodTipoAlt == "DE")
                {
                    Alt.Diminuicao = true;
                }
                Inv.LstAlteracao.Add(Alt);
            }
            bool existemAlt = LstAlteracaoDoBem.Exists(x => ToDate(x.Data) > ToDate(Inv.Data));
            // A fully depreciated asset with no later alterations and more than one kept row needs
            // nothing further, so the kept rows stand as the schedule.
            if (Math.Round(Inv.ValorLiquido, 4) == 0 && !existemAlt && LstAmortizacaoTemp.Count > 1)
            {
                return;
            }
            // A fully depreciated asset with later alterations starts from the first alteration in
            // list order, when that date is later than the current start.
            if (Math.Round(Inv.ValorLiquido, 4) == 0 && existemAlt)
            {
                DateTime DtAlt = ToDate(LstAlteracaoDoBem.FirstOrDefault().Data);
                if (ToDate(Inv.Data) < DtAlt)
                {
                    Inv.Data = DtAlt;
                }
            }
            List<Amortizacoes.Amortizacao> LstAmortizado = Amser.ProcessaAmortizacao(Inv, DataFinalAmort);
            // Drops the row the service emits for the 1 Jan 2016 start, since the kept rows
            // already cover that point.
            if (PrimeiraPara2016 && LstAmortizado.Count > 0)
            {
                LstAmortizado.RemoveAt(0);
            }
            List<CAmortizacaoInventario> LstAuxAmort = new List<CAmortizacaoInventario>();
            // Converts each service row to the local row type. The same code goes into both
            // CodigoAlteracao and CodigoAquisicao, and the display strings are formatted with two
            // decimals.
            foreach (var linhaAmortizada in LstAmortizado)
            {
                CAmortizacaoInventario o = new CAmortizacaoInventario();
                o.AnosRestantes = linhaAmortizada.VidaUtil;
                o.CodigoAlteracao = linhaAmortizada.CodTipo;
                o.CodigoAquisicao = linhaAmortizada.CodTipo;
                o.Data = linhaAmortizada.Data;
                o.Fk_Iventario = AquisicaoDoBem.Fk_Inventario;
                o.Pk_AmortizacaoInventario = Am.Pk_amortizacao;
                o.Taxa = (double)linhaAmortizada.Taxa;
                o.TaxaStr = linhaAmortizada.Taxa.ToString("0.00");
                o.Tipo = linhaAmortizada.TipoVisivel;
                o.TipoInfo = linhaAmortizada.Tipo;
                o.TipoStr = linhaAmortizada.TipoVisivel;
                o.ValorAmortizacao = (double)linhaAmortizada.ValorAmortizacao;
                o.ValorBruto = (double)linhaAmortizada.ValorBruto;
                o.ValorBrutoStr = linhaAmortizada.ValorBruto.ToString("0.00");
                o.ValorLiquido = (double)linhaAmortizada.ValorLiquido;
                o.ValorVariacao = (double)linhaAmortizada.ValorVariacao;
                o.VidaUtil = linhaAmortizada.VidaUtil;
                o.VidaUtilStr = linhaAmortizada.VidaUtil.ToString();
                LstAuxAmort.Add(o);
            }
            LstAmortizacao.AddRange(LstAuxAmort);

        }

        /// <summary>
        /// Copies each yyyy-MM-dd text date into its DateTime field only when the format check
        /// passes. Otherwise the existing DateTime is kept. Aquisicao is read without a null check,
        /// but Abate is checked first.
        /// </summary>
        public void CheckDatas()
        {
            if (DataStr.CheckDataFormatYYYY_MM_dd())
            {
                Data = DataStr.getDataFromYYYY_MM_dd();
            }
            if (Aquisicao.DataInicioStr.CheckDataFormatYYYY_MM_dd())
            {
                Aquisicao.DataInicio = Aquisicao.DataInicioStr.getDataFromYYYY_MM_dd();
            }
            if (Aquisicao.DataTermoStr.CheckDataFormatYYYY_MM_dd())
            {
                Aquisicao.DataTermo = Aquisicao.DataTermoStr.getDataFromYYYY_MM_dd();
            }
            if (Abate != null && Abate.DataStr.CheckDataFormatYYYY_MM_dd())
            {
                Abate.Data = Abate.DataStr.getDataFromYYYY_MM_dd();
            }
            if (DataAmortizTotalStr.CheckDataFormatYYYY_MM_dd())
            {
                DataAmortizTotal = DataAmortizTotalStr.getDataFromYYYY_MM_dd();
            }
        }

    }
}
