/*
 * Builds the notification list shown to a user from checks on inventory, accounting and
 * maintenance data, and stores which notifications were chosen to be ignored. GetNotificacoes
 * first loads the ignored identifiers into DcNotificacoesIgnorar. Each alert method then builds a
 * CNotificacoes, asks it for its identifier and drops it when that identifier is in the
 * dictionary. GravaIgnoraNotificacao and ReativarNotificacoesIgnoradas write the Ativo flag that
 * GetDicNotificacaoIgnorar and CheckMostraNotificacao read back. The
 * ValidaDiferencaEntreMapaF3_Contabilidade overloads compare monthly depreciation between the POCE
 * accounting tables and the inventory sheet, chaining months through a ref dictionary.
 */
using Dradetix.Models;
using static Dradetix.Models.PlanoManutencao;
using System;
using System.Collections.Generic;
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using System.Data;
using InvDAL.DAL;
using System.Data.SqlClient;

namespace Dradetix.Services
{
    public class NotificacoesService
    {
        /// <summary>
        /// Reloads the ignored identifiers on every call, then appends the alert groups in a fixed
        /// order, so the returned list keeps that order. Maintenance alerts are added only for
        /// supervisor, manager or responsible profiles.
        /// </summary>
        public List<CNotificacoes> GetNotificacoes(string TipoUtilizador, List<string> Perfis, int IdUtilizador)
        {
            // Must run before any alert method, because they all filter against this field. Until
            // it is set the field holds an empty dictionary, so nothing would be skipped.
            DcNotificacoesIgnorar = GetDicNotificacaoIgnorar();            

            List<CNotificacoes> Lista = new List<CNotificacoes>();
            Lista.AddRange(DevListaInventarioSemTaxaAmortizacao());
            Lista.AddRange(GetClFuncionalInvalidas());
            Lista.AddRange(GetAlertasCompromissos());
            Lista.AddRange(GetAlertasClPatrimonialInvalidas(TipoUtilizador));
            Lista.AddRange(DevTotalClassDRADETIXInvalidas());
            Lista.AddRange(GetAlertasContasSNCInvalidas(TipoUtilizador));

            // List.Contains is case-sensitive, so Perfis must already hold the upper-case profile
            // names for these checks to match.
            if (Perfis.Contains(NomesPerfis.SUPERVISOR.ToUpper())  || Perfis.Contains(NomesPerfis.GESTOR.ToUpper()) || Perfis.Contains(NomesPerfis.RESPONSAVEL.ToUpper()) )
            {
                // A null filter leaves the maintenance query unrestricted by responsible.
                FiltroPesquisa Filtro = null;
                // Only a user whose sole profile is manager is narrowed to the responsible record
                // linked to IdUtilizador. A manager who also holds supervisor or responsible keeps
                // the null filter.
                if (Perfis.Count == 1 && Perfis[0] == NomesPerfis.GESTOR.ToUpper())
                {
                    I_Responsavel R = new I_Responsavel(I_Responsavel.Columns.Fk_Utilizador, IdUtilizador);
                    Filtro = new FiltroPesquisa() { FkResponsavel = R.Pk_Responsavel };
                }
                Lista.AddRange(GetAlertasDiaManutencao(Filtro, IdUtilizador));
            }

            // Called for every profile; the method itself returns nothing for supervisor or
            // responsible users.
            Lista.AddRange(GetAlertasNovasOcorrenciasEncaminhadas(Perfis, IdUtilizador));
            return Lista;
        }

        #region Contabilidade
        /// <summary>
        /// Counts inventory rows whose functional classification does not match the one expected
        /// for their year, and reports the total as a single notification.
        /// </summary>
        public List<CNotificacoes> GetClFuncionalInvalidas()
        {
            List<CNotificacoes> Lista = new List<CNotificacoes>();
            InvDAL.DAL.InventarioService inv = new InvDAL.DAL.InventarioService();
            I_Configuracao Config = inv.DaConfiguracao(); 
            // Configurations with this NIF get no functional-classification alert at all.
            if(Config.NIF == "600084035")
            {
                return Lista;
            }

            // Placeholder with a zero count, built only to obtain the identifier, so an ignored
            // alert skips both database queries.
            CNotificacoes N = new CNotificacoes(CNotificacoes.TiposNotificacao.CL_FUNCIONAL_INVALIDA,
                                               "Existem (0) cl. Funcional inválidas.",
                                               "Corrigir", 0, false, true);

            string Identificador = N.GetIdentificador();
            if (DcNotificacoesIgnorar.ContainsKey(Identificador))
            {
                return Lista;
            }

            string sqlstatement = DB.Select(I_Inventario.Columns.ClassificacaoFuncional)
                    .From(I_Inventario.Schema)
                    .BuildSqlStatement();

            // Rows dated up to 2020 are expected to carry 2.1.3, dotted or not. SQL comparisons
            // with NULL are never true, so rows with a null classification or date are not
            // counted.
            sqlstatement += "WHERE " + I_Inventario.Columns.ClassificacaoFuncional + "<>'2.1.3' AND " + I_Inventario.Columns.ClassificacaoFuncional + "<>'213' AND YEAR(" + I_Inventario.Columns.Data + ") <= 2020";

            // Only the row count is used; the selected column values are not read.
            DataTable dt = SQL.Q(BdItem.SobIm, sqlstatement, SQL.EmptyParam);
            int Cnt = dt.Rows.Count;
            sqlstatement = DB.Select(I_Inventario.Columns.ClassificacaoFuncional)
                    .From(I_Inventario.Schema)
                    .BuildSqlStatement();

            // Rows dated 2021 or later are expected to carry 0.9.5 instead. The two year ranges do
            // not overlap, so no row is counted twice.
            sqlstatement += "WHERE " + I_Inventario.Columns.ClassificacaoFuncional + "<>'0.9.5' AND " + I_Inventario.Columns.ClassificacaoFuncional + "<>'095' AND YEAR(" + I_Inventario.Columns.Data + ") >= 2021";

            dt = SQL.Q(BdItem.SobIm, sqlstatement, SQL.EmptyParam);
            // Example: 3 rows fail the first check and 2 fail the second, giving Cnt 5 and the
            // text 'Existem (5) cl. Funcional inválidas.'.
            Cnt += dt.Rows.Count;

            if (Cnt == 0)
                return Lista;

            // Rebuilt with the real count; the ignore check above was done on the placeholder.
            N = new CNotificacoes(CNotificacoes.TiposNotificacao.CL_FUNCIONAL_INVALIDA,
                                                "Existem (" + Cnt + ") cl. Funcional inválidas.",
                                                "Corrigir", 0, false, true);

            Lista.Add(N);


            return Lista;
        }

        /// <summary>
        /// Produces one notification per encargo returned by ContabilidadeService, each built with
        /// its own IdEncargo, and tests every one against the ignore list separately.
        /// </summary>
        public List<CNotificacoes> GetAlertasCompromissos()
        {
            List<CNotificacoes> Lista = new List<CNotificacoes>();

            ContabilidadeService eGA = new ContabilidadeService();
            List<InventarioEncargo> L = eGA.GetBensPorRegistarDaContabilidade();

            foreach (InventarioEncargo x in L)
            {
                CNotificacoes N = new CNotificacoes(CNotificacoes.TiposNotificacao.COMPROMISSO_REGISTAR,
                                                   x.Msg,
                                                   "Criar", x.IdEncargo, x.RegistoASE, true);
                // Attaches the encargo's inventory data to the notification.
                N.Dto = x.Inv;

                string Identificador = N.GetIdentificador();

                if (!DcNotificacoesIgnorar.ContainsKey(Identificador))
                {
                    Lista.Add(N);
                }
            }

            return Lista;
        }

        /// <summary>
        /// Splits the items with patrimonial-class problems by their message text into missing and
        /// invalid groups. It emits at most one summary notification per group.
        /// </summary>
        public List<CNotificacoes> GetAlertasClPatrimonialInvalidas(string TipoUt)
        {
            List<CNotificacoes> Lista = new List<CNotificacoes>();

            ContabilidadeService conta = new ContabilidadeService();

            List<CInfo> L = conta.GetBensComClassPatrimonialInvalidas();

            // Matching is by substring, so a message containing both phrases is counted in both
            // groups, and one containing neither is counted in none.
            List<CInfo> SemCl = L.FindAll(x => x.Msg.Contains("sem cl. patrimonial"));
            List<CInfo> ClInvalida = L.FindAll(x => x.Msg.Contains("inválida"));

            if (SemCl.Count > 0)
            {
                CNotificacoes N = new CNotificacoes(CNotificacoes.TiposNotificacao.SEM_CL_PATRIMONIAL,
                                               "Existem (" + SemCl.Count + ") 'Bens' sem cl. patrimonial",
                                               "Verificar", 0, false, true);

                string Identificador = N.GetIdentificador();

                if (!DcNotificacoesIgnorar.ContainsKey(Identificador))
                {
                    Lista.Add(N);
                }
            }

            // The invalid-class alert is shown only when TipoUt is exactly 'Inovar'; the
            // missing-class alert ignores TipoUt.
            if (ClInvalida.Count > 0 && TipoUt == "Inovar")
            {
                CNotificacoes N = new CNotificacoes(CNotificacoes.TiposNotificacao.CL_PATRIMONIAL_INVALIDA,
                                               "Existem (" + ClInvalida.Count + ") 'Bens' com cl. patrimonial inválida",
                                               "Verificar", 0, false, true);

                string Identificador = N.GetIdentificador();

                if (!DcNotificacoesIgnorar.ContainsKey(Identificador))
                {
                    Lista.Add(N);
                }
            }

            return Lista;
        }

        /// <summary>
        /// Returns nothing when no accounting program is in use, before the ignore list is even
        /// consulted.
        /// </summary>
        public List<CNotificacoes> GetAlertasContasSNCInvalidas(string TipoUt)
        {
            if (!Helpers.ApplicationHelper.UsaProgramaContabilidade())
            {
                return new List<CNotificacoes>();
            }
            
            List<CNotificacoes> L = new List<CNotificacoes>();

            // Placeholder built only for its identifier, so an ignored alert avoids the SNC query.
            CNotificacoes N = new CNotificacoes(CNotificacoes.TiposNotificacao.SEM_CONTA_SNC,
                                               "Existem (0) 'Bens' com conta SNC inválida",
                                               "Excel", 0, false, true);

            string Identificador = N.GetIdentificador();
            if (DcNotificacoesIgnorar.ContainsKey(Identificador))
            {
                return L;
            }

            Services.SNC.ContabilidadeSNC conta = new Services.SNC.ContabilidadeSNC();
            List<CInfo> Dados = conta.GetBensComContaSNCInvalidas();

            if (Dados.Count > 0)
            {
                N = new CNotificacoes(CNotificacoes.TiposNotificacao.SEM_CONTA_SNC,
                                               "Existem (" + Dados.Count + ") 'Bens' com conta SNC inválida",
                                               "Excel", 0, false, true);

                L.Add(N);               
            }

            return L;
        }
        #endregion

        /// <summary>
        /// Follows the same placeholder-then-query pattern; the count is the size of the list of
        /// items without depreciation returned by AuxiliosService.
        /// </summary>
        public List<CNotificacoes> DevListaInventarioSemTaxaAmortizacao()
        {
            List<CNotificacoes> Lista = new List<CNotificacoes>();
            CNotificacoes N = new CNotificacoes(CNotificacoes.TiposNotificacao.BEM_SEM_TAXA_AMORT,
                                               "Existem (0) 'Bens' sem tem taxa amort. associada",
                                               "Corrigir", 0, false, true);

            string Identificador = N.GetIdentificador();
            if (DcNotificacoesIgnorar.ContainsKey(Identificador))
            {
                return Lista;
            }


            AuxiliosService aux = new AuxiliosService();
            List<InvDAL.Dto.DTOInventario> L = aux.DevListaInventarioSemAmortizacao();

            if (L.Count > 0)
            {
               N = new CNotificacoes(CNotificacoes.TiposNotificacao.BEM_SEM_TAXA_AMORT,
                                               "Existem (" + L.Count + ") 'Bens' sem tem taxa amort. associada",
                                               "Corrigir", 0, false, true);
                Lista.Add(N);               
            }

            return Lista;
        }

        /// <summary>
        /// Counts inventory rows whose classification foreign key is null or 0; both values are
        /// treated alike by the ISNULL test.
        /// </summary>
        public List<CNotificacoes> DevTotalClassDRADETIXInvalidas()
        {
            List<CNotificacoes> Lista = new List<CNotificacoes>();

            CNotificacoes N = new CNotificacoes(CNotificacoes.TiposNotificacao.CL_DRADETIX_INVALIDA,
                                               "Existem (0) classificações DRADETIX inválidas",
                                               "Excel", 0, false, true);

            string Identificador = N.GetIdentificador();
            if (DcNotificacoesIgnorar.ContainsKey(Identificador))
            {
                return Lista;
            }

            string sqlstatement = DB.Select("COUNT(" + I_Inventario.Columns.Pk_Inventario + ") AS N")
                      .From(I_Inventario.Schema)
                      .BuildSqlStatement();
            sqlstatement += "WHERE ISNULL(" + I_Inventario.Columns.Fk_ClassificacaoInventario + ",0)=0";


            DataTable dt = SQL.Q(BdItem.SobIm, sqlstatement, SQL.EmptyParam);
            // An aggregate COUNT yields one row; the Try default of 0 applies when N cannot be
            // read, and no notification is then added.
            if (dt.Rows.Count > 0)
            {
                int TotalCl = dt.Rows[0].Try("N", 0);
                if (TotalCl > 0)
                {
                    N = new CNotificacoes(CNotificacoes.TiposNotificacao.CL_DRADETIX_INVALIDA,
                                        "Existem (" + TotalCl + ") classificações DRADETIX inválidas",
                                        "Excel", 0, false, true);
                    Lista.Add(N);
                }

            }
            return Lista;
        }

        /// <summary>
        /// Compares one month's depreciation from the POCE accounting tables with the inventory
        /// depreciation sheet and lists each divergence. DcAmortAntInv must hold the previous
        /// month's inventory rows keyed by inventory number. On return it is replaced by this
        /// month's rows, so consecutive calls chain. The inventory amount for the month is
        /// AmortDoAno minus the previous month's AmortDoAno.
        /// </summary>
        public List<CInfoAmortMovimentosContab> ValidaDiferencaEntreMapaF3_Contabilidade(int Ano, int Mes, ref Dictionary<int, CFAmort> DcAmortAntInv)
        {
            List<CInfoAmortMovimentosContab> Lista = new List<CInfoAmortMovimentosContab>();
            
            //1º Vemos se a contabilidade está a ser utilizada
            ContabilidadeService eGA = new ContabilidadeService();
            // Without accounting there is nothing to compare, and the ref dictionary is left
            // unchanged in that case.
            if(!eGA.TemContabilidade())
            {
                return Lista;
            }
            
            MapasService ms = new MapasService();

            //Vamos buscar as amortizações (POCE) por inventário e periodo
            string sql = @"SELECT REPLACE(ClPatrimonial,'.','') AS ClPatrimonial,
                REPLACE(ContaAmort,'.','') AS ContaAmort,
                REPLACE(ContaSNC,'.','') AS ContaSNC,
                FkInventario,NumInventario,Valor,
                SUM(AmortAnoAnterior) AS AmortAnoAnterior,
                SUM(AmortMesAnterior) AS AmortMesAnterior,
                SUM(AmortMesCorrente) AS AmortMesCorrente
                FROM D_POCEAmortizacoes 
                INNER JOIN D_POCEAmortizacoesValores ON FK_POCEAmortizacoes=PK_POCEAmortizacoes
                WHERE Ano=@Ano and Mes=@Mes
                GROUP BY REPLACE(ClPatrimonial,'.',''),REPLACE(ContaAmort,'.',''),REPLACE(ContaSNC,'.',''),
                FkInventario,NumInventario,Valor
                ORDER BY NumInventario ASC";
            // Dots are stripped from the account codes, and the three amount columns are summed
            // per inventory item and accounts. One item can still yield several rows if its
            // accounts or Valor differ.
            DataTable dtPOCE = SQL.Q(BdItem.InovarGold, sql, SQL.Parameter<int>("Ano", Ano), SQL.Parameter<int>("Mes", Mes));

            //Obter amortizações (do inventário)
            List<CFAmort> FichaAmortizacoes = ms.FichaAmortizacoesMensal(Ano, Mes,0, 0, "", 0);

            // Keyed by NumInventario; when the sheet returns the same number twice, only the first
            // entry is kept.
            Dictionary<int, CFAmort> Dc = new Dictionary<int, CFAmort>();
            foreach(CFAmort x in FichaAmortizacoes)
            {
                if(!Dc.ContainsKey(x.NumInventario))
                {
                    Dc.Add(x.NumInventario, x);
                }
            }

            // Records every inventory number seen on the accounting side, used afterwards to find
            // items present only in the inventory.
            Dictionary<int, int> DcTodos = new Dictionary<int, int>();

            foreach(DataRow dr in dtPOCE.Rows)
            {
                string ClPatrimonial = dr.Try("ClPatrimonial", "");
                string ContaAmort = dr.Try("ContaAmort", "");
                string ContaSNC = dr.Try("ContaSNC", "");
                int Num = dr.Try("NumInventario", 0);
                double AmortMA1 = Utils.Arrendonda2casas(dr.Try("AmortAnoAnterior", 0.00));
                double AmortMA =   Utils.Arrendonda2casas(dr.Try("AmortMesAnterior", 0.00));
                double AmortMC =   Utils.Arrendonda2casas(dr.Try("AmortMesCorrente", 0.00));
                double Valor = Utils.Arrendonda2casas(dr.Try("Valor", 0.00));

                if (!DcTodos.ContainsKey(Num))
                {
                    DcTodos.Add(Num, Num);
                }

                if(Dc.ContainsKey(Num))
                {
                    CFAmort x = Dc[Num];

                    double AAInv = 0;
                    if (DcAmortAntInv.ContainsKey(Num))
                    {
                        AAInv = DcAmortAntInv[Num].AmortDoAno;
                    }

                    // Example: AmortDoAno of 300.00 in March and 200.00 in February gives 100.00
                    // for March, which is compared with AmortMesCorrente. In January, or with an
                    // empty dictionary, AAInv is 0 and the whole AmortDoAno is used.
                    double AmortAcumulada = Utils.Arrendonda2casas(x.AmortDoAno - AAInv);
                    // A negative monthly difference is never reported here, and equality is tested
                    // after both sides are rounded to two decimals.
                    if (AmortAcumulada >= 0 && AmortAcumulada != AmortMC)
                    {
                        Lista.Add(new CInfoAmortMovimentosContab(x.NumInventario, x.ContaPat, x.ContaSNC, AmortAcumulada, AmortMC, "A amortização da contabilidade é diferente da amortização no inventário", Ano, Mes));
                    }
                }
                else if (AmortMC != 0)
                {
                    // Accounting rows without an inventory counterpart are reported only when they
                    // carry a non-zero current-month amount.
                    Lista.Add(new CInfoAmortMovimentosContab(Num, ClPatrimonial, ContaSNC, 0, AmortMC, "Este 'Bem' existe nas amortizações da contabilidade, mas não no inventário", Ano, Mes));
                }
                
            }
                   
            // Second pass over inventory items that never appeared in the accounting rows. Each is
            // reported when its monthly amount is non-zero, in either sign.
            foreach (int NumInv in Dc.Keys)
            {
                if (!DcTodos.ContainsKey(NumInv))
                {
                    CFAmort x = Dc[NumInv];

                    double AAInv = 0;
                    if (DcAmortAntInv.ContainsKey(NumInv))
                    {
                        AAInv = DcAmortAntInv[NumInv].AmortDoAno;
                    }

                    double AmortAcumulada = Utils.Arrendonda2casas(x.AmortDoAno - AAInv);
                    if (AmortAcumulada != 0)
                    {
                        Lista.Add(new CInfoAmortMovimentosContab(x.NumInventario, x.ContaPat, x.ContaSNC, AmortAcumulada, 0, "Este 'Bem' não existe nas amortizações da contabilidade", Ano, Mes));
                    }
                }
            }

            // The two passes append in different orders, so the result is sorted by inventory
            // number. OrderBy is stable, which keeps pass order for equal numbers.
            Lista = Lista.OrderBy(x => x.NumInv).ToList();

            // Hands this month's rows back to the caller as the baseline for the next month.
            DcAmortAntInv = Dc;
            return Lista;
        }

        /// <summary>
        /// Runs months 1 to 12 in order with one shared dictionary that starts empty, so each month
        /// is measured against the previous one.
        /// </summary>
        public List<CInfoAmortMovimentosContab> ValidaDiferencaEntreMapaF3_Contabilidade(int Ano)
        {
            List<CInfoAmortMovimentosContab> Lista = new List<CInfoAmortMovimentosContab>();

            Dictionary<int, CFAmort> DcAmort = new Dictionary<int, CFAmort>();
            for (int Mes = 1; Mes <= 12; Mes++)
            {
                Lista.AddRange(ValidaDiferencaEntreMapaF3_Contabilidade(Ano, Mes, ref DcAmort));
            }
            return Lista;
        }

        
        /// <summary>
        /// Shows a notification when no config row exists for its type and identifier. Otherwise it
        /// shows only when the first matching row has Ativo true.
        /// </summary>
        public bool CheckMostraNotificacao(CNotificacoes N)
        {
            string Identificador = N.GetIdentificador();

            DataTable dt = DB.Select(I_ConfigNotificacoes.Columns.Ativo)
                         .From(I_ConfigNotificacoes.Schema)
                         .Where(I_ConfigNotificacoes.Columns.TipoNotificacao).IsEqualTo(N.TipoNotificacao.ToString())
                         .And(I_ConfigNotificacoes.Columns.Identificador).IsEqualTo(Identificador)
                         .ExecuteDataSet().Tables[0];

            if (dt.Rows.Count == 0)
            {
                return true;
            }

            if (dt.Rows[0].Try(I_ConfigNotificacoes.Columns.Ativo, false))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Identifiers chosen to be ignored, filled by GetNotificacoes and read by every alert
        /// method.
        /// </summary>
        private Dictionary<string, string> DcNotificacoesIgnorar = new Dictionary<string, string>();
        /// <summary>
        /// Reads config rows whose Ativo is 0 or null, keyed by Identificador alone, so a repeated
        /// identifier keeps its first row. The alert filters in this class test only the key, not
        /// the stored type.
        /// </summary>
        public Dictionary<string, string> GetDicNotificacaoIgnorar()
        {
            Dictionary <string, string> Dc = new Dictionary <string, string>();

            string sqlstatement = DB.Select(I_ConfigNotificacoes.Columns.Identificador, I_ConfigNotificacoes.Columns.TipoNotificacao)
                         .From(I_ConfigNotificacoes.Schema)
                         .BuildSqlStatement();
            sqlstatement += "WHERE ISNULL(" + I_ConfigNotificacoes.Columns.Ativo + ",0) = 0";

            DataTable dt = SQL.Q(BdItem.SobIm, sqlstatement, SQL.EmptyParam);
            foreach (DataRow dr in dt.Rows)
            {
                string Identificador = dr.Try(I_ConfigNotificacoes.Columns.Identificador, "");
                string TipoNotificacao = dr.Try(I_ConfigNotificacoes.Columns.TipoNotificacao, "");

                if (!Dc.ContainsKey(Identificador))
                {
                    Dc.Add(Identificador, TipoNotificacao);
                }
            }
            return Dc;
        }

        /// <summary>
        /// Returns 0 when no row matches; the notification type is not part of this lookup.
        /// </summary>
        public int GetPkNotificacao(string Identificador)
        {
            DataTable dt = DB.Select(I_ConfigNotificacoes.Columns.PK_ConfigNotificacoes)
                         .From(I_ConfigNotificacoes.Schema)
                         .Where(I_ConfigNotificacoes.Columns.Identificador).IsEqualTo(Identificador)
                         .ExecuteDataSet().Tables[0];

            if(dt.Rows.Count == 0)
            {
                return 0;
            }
            
            return dt.Rows[0].Try(I_ConfigNotificacoes.Columns.PK_ConfigNotificacoes, 0);
        }

        /// <summary>
        /// Marks a notification as ignored by writing Ativo false for its identifier. The key from
        /// GetPkNotificacao, which is 0 when no row exists, is passed straight to the
        /// I_ConfigNotificacoes constructor.
        /// </summary>
        public void GravaIgnoraNotificacao(CNotificacoes N)
        {
            string Identificador = N.GetIdentificador();
            I_ConfigNotificacoes C = new I_ConfigNotificacoes(GetPkNotificacao(Identificador));
            
            C.Ativo = false;
            C.Descricao = N.Descricao;
            C.Identificador = Identificador;
            C.TipoNotificacao = N.TipoNotificacao.ToString();
            
            C.Save();
        }

        public void ReativarNotificacoesIgnoradas(string UtilizadorLOG)
        {
            // The UPDATE has no WHERE clause, so every row in the config table is set active,
            // stamped with the current time and UtilizadorLOG.
            string sql = $"UPDATE {Tables.I_ConfigNotificacoes} SET {I_ConfigNotificacoes.Columns.Ativo}= 1, ";
                  sql += $"{I_ConfigNotificacoes.Columns.ModifiedOn}=GETDATE(), {I_ConfigNotificacoes.Columns.ModifiedBy} = @UtilizadorLOG ";
            SQL.X(BdItem.SobIm, sql, SQL.Parameter<string>("UtilizadorLOG", UtilizadorLOG));
        }

        /// <summary>
        /// Turns each maintenance alert into a notification built from its plan key. IdUtilizador
        /// is passed as text in the last argument, and each notification is tested against the
        /// ignore list.
        /// </summary>
        public List<CNotificacoes> GetAlertasDiaManutencao(FiltroPesquisa Filtro, int IdUtilizador)
        {
            List<CNotificacoes> ListaN = new List<CNotificacoes>();

            OcorrenciasService eGA = new OcorrenciasService();

            List<Alertas> Lista = eGA.GetAlertasDiaManutencao(Filtro);

            foreach (Alertas A in Lista)
            {
                CNotificacoes N = new CNotificacoes(CNotificacoes.TiposNotificacao.ALERTA_MANUTENCAO,
                                                   A.DescricaoAlerta,
                                                   "", A.PkPlano, false, true, IdUtilizador.ToString());

                string Identificador = N.GetIdentificador();

                if (!DcNotificacoesIgnorar.ContainsKey(Identificador))
                {
                    ListaN.Add(N);
                }
            }

            return ListaN;
        }

        /// <summary>
        /// Builds notifications for new and for resolved occurrences of the responsible record
        /// linked to IdUtilizador.
        /// </summary>
        public List<CNotificacoes> GetAlertasNovasOcorrenciasEncaminhadas(List<string>Perfis, int IdUtilizador)
        {
            List<CNotificacoes> ListaN = new List<CNotificacoes>();

            // Unlike the checks in GetNotificacoes, this comparison upper-cases both sides, so it
            // is case-insensitive.
            if (Perfis.Exists(y => y.ToUpper() == NomesPerfis.SUPERVISOR.ToUpper() || y.ToUpper() == NomesPerfis.RESPONSAVEL.ToUpper()))
            {
                return ListaN;  // no caso de ser SUPER outro perfil, tem q ter acesso a todas as notificações ret. lista vazia
            }

            OcorrenciasService eGA = new OcorrenciasService();

            // ter de buscar o responsavel
            I_Responsavel R = new I_Responsavel(I_Responsavel.Columns.Fk_Utilizador, IdUtilizador);
            // A user with no responsible record gets no occurrence alerts.
            if (R.IsNew)
            {
                return ListaN;
            }

            Models.Ocorrencias.FiltroPesquisa Filtro = new Models.Ocorrencias.FiltroPesquisa();
            Filtro.FkResponsavel = R.Pk_Responsavel;

            List<Models.Ocorrencias> L = eGA.GetOcorrencias(Filtro, IdUtilizador);

            // The resolved state is looked up by its sigla. Each occurrence then falls in exactly
            // one of the two lists below, by comparing IdEstado with that key.
            I_Estado EstadoResolvida = new I_Estado(I_Estado.Columns.Sigla, "R");
            // alertar novas ocorrenciasm cujo estado é diferente de resolvido
            List<Models.Ocorrencias> LNaoResolvida = L.FindAll(x => x.IdEstado != EstadoResolvida.PK_Estado);
            // alertar ocorrencias resolvidas
            List<Models.Ocorrencias> LResolvida = L.FindAll(x => x.IdEstado == EstadoResolvida.PK_Estado);

            foreach (Models.Ocorrencias x in LNaoResolvida)
            {
                string Aviso = "Aviso de ocorrência para o 'Bem' nº" + x.NumInv + ", na data " + x.DataStr;

                CNotificacoes N = new CNotificacoes(CNotificacoes.TiposNotificacao.ALERTA_NOVA_OCORRENCIA,
                                                   Aviso,
                                                   "",  x.PkOcorrencia, false, true, IdUtilizador.ToString());

                string Identificador = N.GetIdentificador();

                if (!DcNotificacoesIgnorar.ContainsKey(Identificador))
                {
                    ListaN.Add(N);
                }
            }
            // Resolved occurrences use their own notification type and message, separate from the
            // unresolved ones above.
            foreach (Models.Ocorrencias x in LResolvida)
            {
                string Aviso = "Aviso de ocorrência resolvida para o 'Bem' nº" + x.NumInv + ", na data " + x.DataStr;

                CNotificacoes N = new CNotificacoes(CNotificacoes.TiposNotificacao.ALERTA_OCORRENCIA_RESOLVIDA,
                                                   Aviso,
                                                   "", x.PkOcorrencia, false, true, IdUtilizador.ToString());

                string Identificador = N.GetIdentificador();

                if (!DcNotificacoesIgnorar.ContainsKey(Identificador))
                {
                    ListaN.Add(N);
                }
            }

            return ListaN;
        }
    }
}
