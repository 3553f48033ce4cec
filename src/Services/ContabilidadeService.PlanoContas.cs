/*
 * Checks fixed-asset inventory records against the chart of accounts and against accounting
 * postings. The plan lookups GetContas and GetContasOld pick their source by year. From 2018, or
 * from 2017 in the list overloads, they use the SNC plan loaded by UtilsSNCService; before that
 * they run SQL over D_ContasPOC or D_ContasPOC_Antiga_V4. GetBensComClassPatrimonialInvalidas
 * tests each inventory classification against the plan from GetContas, while ContasValida looks up
 * a single code across both plan tables. ComparaValorAquisicaoComPOC normalises account codes on
 * both sides, totals them per account and returns readable mismatch messages.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using InovarMais.Core;
using InovarMais.Core.Shared;
using System.Linq;
using ContabilidadeDAL.DAL;
using InvDAL.DAL;
using ContabilidadeDAL.DALDTOs;
using InovarMais.Core.Extensions.Data;
using Dradetix.Models;
using ContabilidadeDAL.DALContab;
using DALContab = ContabilidadeDAL.DALContab;
using DB = InvDAL.DAL.DB;

namespace Dradetix.Services
{
    public partial class ContabilidadeService
    {
        // Obtem os bens sem classificação patrimonial…
        public List<CInfo> GetBensComClassPatrimonialInvalidas()
        {
            // Every early exit returns this same empty list rather than null, so callers can
            // iterate the result without checks.
            var lstInfo = new List<CInfo>();

            // Without accounting there is no plan to validate against, so nothing is reported.
            if (!TemContabilidade())
            {
                return lstInfo;
            }

            // Only acquisitions whose Year is below this value may lack a classification; the
            // comparison is strict, so 2017 still counts and 2018 does not.
            const int anoLimite = 2018;  // 2017 ou inferior

            // Reads every inventory row with no WHERE clause; all filtering happens in the loop
            // below.
            var query = DB.Select(I_Inventario.Pk_InventarioColumn.QualifiedName, I_Inventario.DataColumn.QualifiedName, I_Inventario.NumInventarioColumn.QualifiedName, I_Inventario.ClassificacaoPatrimonialColumn.QualifiedName)
                .From(I_Inventario.Schema)
                .BuildSqlStatement();

            var dt = SQL.Q(SQL.Empresa, query, SQL.EmptyParam);

            if (dt.Rows.Count == 0)
            {
                return lstInfo;
            }

            // Recupera o Plano e guarda as contas ativas em memoria...
            var dcContas = GetContas(2017, 1, "4", false);

            // The plan used here comes from GetContas(2017, 1, "4", false). Because 2017 is below
            // 2018, it is read by SQL from D_ContasPOC for year 2017 and holds codes whose first
            // character is 4, active or not. Each row is then reported at most once: either as
            // missing a classification or as having one that is not in that plan.
            foreach (System.Data.DataRow item in dt.Rows)
            {
                var idBem = item.Try(I_Inventario.Columns.Pk_Inventario, 0);
                var numInv = item.Try(I_Inventario.Columns.NumInventario, 0);
                var codigoConta = item.Try(I_Inventario.Columns.ClassificacaoPatrimonial, "");
                // A missing date falls back to 1900, so an asset with no date and no
                // classification is reported as missing rather than invalid.
                DateTime dtAquisicao = item.Try(I_Inventario.Columns.Data, new DateTime(1900, 1, 1));

                // SE NÃO TEM A CL. PATRIMONIAL E A AQUISIÇÂO É ANTES DE 2018 ENTÃO DÁ UM AVISO AO INVENTARIANTE PARA A PREENCHER,
                // NORMALMENTE ESTES BENS SÃO DE 2017 OU ANTES … PORQUE NO ANO DE 2018 A CLASSIFIC. PATRIMONIAL É OBRIGATORIO
                if (string.IsNullOrEmpty(codigoConta) && dtAquisicao.Year < anoLimite)
                {
                    // ValorStr carries codigoConta, which is empty in this branch.
                    var cinfo = new CInfo
                    {
                        Id = idBem,
                        Valor = numInv,
                        Msg = "NºInv " + numInv + ", sem cl. patrimonial",
                        ValorStr = codigoConta
                    };
                    lstInfo.Add(cinfo);
                    // The continue keeps a row already reported as missing from also reaching the
                    // plan lookup below.
                    continue;
                }

                // The account may come formatted ("42.3.6#OI#Nº 35", "42.6.1 Equipamento"): the
                // plan is keyed by the code before '#' or a space, without dots.
                if (!dcContas.ContainsKey(codigoConta.Split('#', ' ')[0].Replace(".", "")))
                {
                    // Utiliza uma conta inválida…
                    var cinfo = new CInfo
                    {
                        Id = idBem,
                        Valor = numInv,
                        Msg = "NºInv " + numInv + ", tem a cl. patrimonial: " + codigoConta + " inválida",
                        ValorStr = codigoConta
                    };
                    // A classification is invalid only when its normalised code is not a key of
                    // the plan; any description after the code plays no part.
                    lstInfo.Add(cinfo);
                }

            }

            return lstInfo;
        }
		
        // Obtem os bens sem classificação patrimonial…
        public List<CInfo> GetBensSemClassPatrimonial()
        {
            // Unlike GetBensComClassPatrimonialInvalidas, this method applies neither the
            // accounting check nor the year limit. Every row with an empty classification is
            // reported, whatever its acquisition date.
            var lstInfo = new List<CInfo>();

            var query = DB.Select(I_Inventario.Pk_InventarioColumn.QualifiedName, I_Inventario.NumInventarioColumn.QualifiedName, I_Inventario.ClassificacaoPatrimonialColumn.QualifiedName)
                .From(I_Inventario.Schema)
                .BuildSqlStatement();

            // Reads from SQL.Empresa, the same source as GetBensComClassPatrimonialInvalidas.
            var dt = SQL.Q(SQL.Empresa, query, SQL.EmptyParam);

            if (dt.Rows.Count == 0)
            {
                return lstInfo;
            }

            foreach (System.Data.DataRow item in dt.Rows)
            {
                var idBem = item.Try(I_Inventario.Columns.Pk_Inventario, 0);
                var numInv = item.Try(I_Inventario.Columns.NumInventario, 0);
                var codigoConta = item.Try(I_Inventario.Columns.ClassificacaoPatrimonial, "");
                
                // Only emptiness is tested; a filled but unknown code is not reported here.
                if (string.IsNullOrEmpty(codigoConta))
                {
                    var cinfo = new CInfo
                    {
                        Id = idBem,
                        Valor = numInv,
                        Msg = "NºInv " + numInv + ", sem cl. patrimonial",
                        ValorStr = ""
                    };
                    lstInfo.Add(cinfo);
                }                
            }

            return lstInfo;
        }

        // Contas ativa ou não do ano indicado…
        public Dictionary<string, ContasPOC> GetContas(Int32 Ano, Int32 NumeroDigitosFiltrar, string NumeroCodigo, bool SoAtivas)
        {
            // From 2018 the plan comes from UtilsSNCService instead of SQL. In this branch
            // NumeroDigitosFiltrar is not used, and the prefix test is a StartsWith on the whole
            // NumeroCodigo.
            if (Ano >= 2018)
            {
                var lstOrdenado = ContabilidadeDAL.DAL.UtilsSNCService.LoadPlanoSNC_Inventario(Ano).OrderBy(x => x._CodigoConta).ToList();

                var dict = new Dictionary<string, ContasPOC>();

                foreach (var item in lstOrdenado.ToList())
                {
                    if (SoAtivas && item._ContaAtiva == false)
                    {
                        continue;
                    }

                    // Sera que é filho da conta?
                    if (item._CodigoConta.StartsWith(NumeroCodigo))
                    {
                        // The indexer overwrites, so if the loaded plan repeats a code, the last
                        // one in sorted order is kept; the SQL branch below keeps the first
                        // instead.
                        dict[item._CodigoConta] = new ContasPOC(item._CodigoConta, item._DescricaoConta, item._ContaAtiva);
                    }
                }

                return dict;
            }



            // Years up to 2017 are read by SQL from the accounting database, fixed to FK_Escola 1
            // and excluding deleted rows.
            var dcContas = new Dictionary<string, ContasPOC>();

            var sql = "SELECT * ";

            // Up to 2016 the old plan table is used and no year filter is added; 2017 reads
            // D_ContasPOC filtered by AnoCivil.
            if(Ano <= 2016)
            {
                sql += "FROM D_ContasPOC_Antiga_V4 ";
            }
            else if(Ano >= 2017)
            {
                sql += $"FROM {DALContab.Tables.D_ContasPOC} ";
            }

            sql += $"WHERE ({DALContab.D_ContasPOC.Columns.FK_Escola} = 1) AND ({DALContab.D_ContasPOC.Columns.Deleted} = 0) ";
            // LEFT(CodigoConta, n) = @NumeroCodigo selects the children of a prefix. With
            // NumeroDigitosFiltrar 1 and NumeroCodigo "4", code 42361 matches and 31 does not. The
            // digit count is written into the SQL text, while the code itself is passed as a
            // parameter.
            sql += $"AND (LEFT({DALContab.D_ContasPOC.Columns.CodigoConta},{NumeroDigitosFiltrar}) = @NumeroCodigo ) ";

            if (SoAtivas)
            {
                sql += $"AND ({DALContab.D_ContasPOC.Columns.Ativa} <> 0) ";
            }

            if(Ano >= 2017)
            {
                sql += $" AND ({DALContab.D_ContasPOC.AnoCivilColumn.QualifiedName} = @Ano ) ";
            }

            sql += $"ORDER BY {DALContab.D_ContasPOC.Columns.CodigoConta}";

            // Both parameters are always supplied; @Ano appears in the text only when the year
            // filter was added.
            var DT = SQL.Q(BdItem.Contabilidade, sql, SQL.Parameter("NumeroCodigo", NumeroCodigo), SQL.Parameter("Ano", Ano));
            foreach (System.Data.DataRow item in DT.Rows)
            {
                var codigo = item.Try("CodigoConta", "");
                var descricao = item.Try("Descricao", "");
                var ativa = item.Try<bool>("Ativa", false);

                // When a code is repeated, the first row returned is kept.
                if(!dcContas.ContainsKey(codigo))
                {
                    dcContas.Add(codigo, new ContasPOC(codigo, descricao, ativa));
                }
                
            }

            return dcContas;
        }

        // Contas do plano no ano indicado…
        public List<DTOContas> GetContas(int IDEscola, bool SoAtivas, int AnoEconomico)
        {
            // From 2017 this overload uses the SNC plan, and IDEscola plays no part in that
            // branch.
            if (AnoEconomico >= 2017)
            {
                var lstOrdenado = ContabilidadeDAL.DAL.UtilsSNCService.LoadPlanoSNC_Inventario(AnoEconomico).OrderBy(x => x._CodigoConta).ToList();

                var dict = new Dictionary<string, DTOContas>();

                foreach (var item in lstOrdenado.ToList())
                {
                    if (SoAtivas && item._ContaAtiva == false)
                    {
                        continue;
                    }

                    // Filtra os dados ara evitar dados duplicados ao longo dos anos...
                    dict[item._CodigoConta] = new DTOContas(0, item._CodigoConta, item._DescricaoConta, item._ContaAtiva, false,
                        item._Classificacao, item._ClassificacaoAA, item._FonteFinanc, item._Actividade, item._VidaUtil,
                        item._TipoContaReceitaDespesa, item._RubricaBCL1, item._RubricaBCL2,
                        item._RubricaNegativa, "", item.ContaBaseGerar);
                }

                // Entries are built with id 0 and not deleted, and duplicates of a code collapse
                // to the last one read.
                return dict.Values.ToList();
            }

            // The SQL path is reached only for AnoEconomico up to 2016, so it reads
            // D_ContasPOC_Antiga_V4 for the given school with no year condition.
            var list = new List<DTOContas>();

            var sql = "SELECT * ";

            if (AnoEconomico <= 2016)
            {
                sql += "FROM D_ContasPOC_Antiga_V4 ";
            }
            else if (AnoEconomico >= 2017)
            {
                sql += $"FROM {DALContab.Tables.D_ContasPOC} ";
            }

            if (AnoEconomico <= 2016)
            {
                sql += $"WHERE ({DALContab.D_ContasPOC.Columns.FK_Escola} = @IDEscola ) AND ({DALContab.D_ContasPOC.Columns.Deleted} = 0) ";
            }
            else
            {
                sql += $"WHERE ({DALContab.D_ContasPOC.Columns.FK_Escola} = @IDEscola ) AND ({DALContab.D_ContasPOC.Columns.Deleted} = 0) AND ({DALContab.D_ContasPOC.AnoCivilColumn.QualifiedName} = @AnoEconomico ) ";
            }

            sql += $"ORDER BY {DALContab.D_ContasPOC.Columns.CodigoConta}";

            // Unlike the Dictionary overload, inactive rows are loaded too, and SoAtivas is
            // applied in memory afterwards.
            var DT = SQL.Q(BdItem.Contabilidade, sql, SQL.Parameter("IDEscola", IDEscola), SQL.Parameter("AnoEconomico", AnoEconomico));

            foreach (System.Data.DataRow item in DT.Rows)
            {
                var id = item.Try("PK_ContaPOC", 0);
                var codigo = item.Try("CodigoConta", "");
                var descricao = item.Try("Descricao", "");
                var ativa = item.Try<bool>("Ativa", false);
                var apagada = item.Try<bool>("Deleted", false);

                // These defaults are used when the year does not supply the matching columns.
                double vidaUtil = 0;

                string tipoContaReceitaDespesa = "";
                string rubricaBLC1 = "";
                string rubricaBLC2 = "";
                bool sinalNegativo = false;

                if (AnoEconomico >= 2017)
                {
                    vidaUtil = item.Try<double>(DALContab.D_ContasPOC.Columns.VidaUtilInventario, 0);
                }

                if (AnoEconomico >= 2018)
                {
                    tipoContaReceitaDespesa = item.Try<string>("TipoContaReceitaDespesa", "");
                    rubricaBLC1 = item.Try<string>("BLC_DR1", "");
                    rubricaBLC2 = item.Try<string>("BLC_DR2", "");
                    sinalNegativo = item.Try<bool>("SinalNegativo", false);
                }

                string contaSugerida = "";
                string contaSugeridaClassifAA = "";

                // contaSugerida and contaSugeridaClassifAA are always empty strings here, and the
                // final flag is false.
                list.Add(new DTOContas(id, codigo, descricao, ativa, apagada,
                 item.Try<string>("Classificacao", ""), item.Try<string>("ClassificacaoAA", ""),
                 contaSugerida, contaSugeridaClassifAA,
                 vidaUtil,
                 tipoContaReceitaDespesa, rubricaBLC1, rubricaBLC2, sinalNegativo, "", false));
            }
            // FindAll returns a new list holding only the active accounts.
            if (SoAtivas)
            {
                return list.FindAll(x => x._ContaAtiva == true);
            }

            return list;
        }

        // Contas ativa ou não do ano indicado…
        public List<DTOContas> GetContasOld(Int32 Ano, Int32 NumeroDigitosFiltrar, string NumeroCodigo, bool SoAtivas)
        {
            // Uses the same year split as the list overload of GetContas, but adds the
            // NumeroCodigo prefix filter; NumeroDigitosFiltrar is used only by the SQL path.
            if (Ano >= 2017)
            {
                // Desde 2017 que temos que incluir o plano do SNC AP…
                var lstOrdenado = ContabilidadeDAL.DAL.UtilsSNCService.LoadPlanoSNC_Inventario(Ano).OrderBy(x => x._CodigoConta).ToList();

                var dict = new Dictionary<string, DTOContas>();

                foreach (var item in lstOrdenado.ToList())
                {
                    if (SoAtivas && item._ContaAtiva == false)
                    {
                        continue;
                    }

                    // Sera que é filho da conta?
                    if (item._CodigoConta.StartsWith(NumeroCodigo))
                    {
                        dict[item._CodigoConta] = new DTOContas(0, item._CodigoConta, item._DescricaoConta, item._ContaAtiva, false,
                            item._Classificacao, item._ClassificacaoAA, item._FonteFinanc, item._Actividade, item._VidaUtil,
                            item._TipoContaReceitaDespesa, item._RubricaBCL1, item._RubricaBCL2,
                            item._RubricaNegativa, "", item.ContaBaseGerar);
                    }
                }

                // Duplicate codes collapse to the last entry read.
                return dict.Values.ToList();
            }



            // Reached for years up to 2016, reading the old plan table for FK_Escola 1.
            var list = new List<DTOContas>();

            var sql = "SELECT * ";

            if (Ano <= 2016)
            {
                sql += "FROM D_ContasPOC_Antiga_V4 ";
            }
            else if (Ano >= 2017)
            {
                sql += $"FROM {DALContab.Tables.D_ContasPOC} ";
            }

            sql += $"WHERE ({DALContab.D_ContasPOC.Columns.FK_Escola} = 1) AND ({DALContab.D_ContasPOC.Columns.Deleted} = 0) ";
            // Same prefix rule as GetContas: the first NumeroDigitosFiltrar characters of the code
            // must equal NumeroCodigo.
            sql += $"AND (LEFT({DALContab.D_ContasPOC.Columns.CodigoConta}, {NumeroDigitosFiltrar}) = @NumeroCodigo ) ";

            if (SoAtivas)
            {
                sql += $"AND ({DALContab.D_ContasPOC.Columns.Ativa} <> 0) ";
            }

            sql += $"ORDER BY {DALContab.D_ContasPOC.Columns.CodigoConta}";

            // Only NumeroCodigo is bound, since this query has no year condition.
            var DT = SQL.Q(BdItem.Contabilidade, sql, SQL.Parameter("NumeroCodigo", NumeroCodigo));
            foreach (System.Data.DataRow item in DT.Rows)
            {
                var codigo = item.Try("CodigoConta", "");
                var descricao = item.Try("Descricao", "");
                var ativa = item.Try<bool>("Ativa", false);
                // Rows carry only code, description and active flag; every other field is zero,
                // empty or false, and duplicates are not removed.
                list.Add(new DTOContas(0, codigo, descricao, ativa, false, "", "", "", "", 0, "", "", "", false, "", false));
            }

            return list;
        }

        // Verifica se uma conta existe no Plano de contas (2016 e inf e não verifica se é uma conta de operações financeiras)
        public bool ContasValida(string Conta)
        {
            // The current table is tried first and the old plan table only when nothing is found,
            // so a code present in either table is accepted. Neither query filters by year or by
            // active flag.
            var sql = "SELECT TOP 1 CodigoConta FROM D_ContasPOC ";

            sql += $"WHERE ({DALContab.D_ContasPOC.Columns.FK_Escola} = 1) AND ({DALContab.D_ContasPOC.Columns.Deleted} = 0) ";
            // No normalisation is applied, so the caller's text must equal the stored code
            // exactly.
            sql += $"AND ({DALContab.D_ContasPOC.Columns.CodigoConta} = @Conta ) ";

            var DT = SQL.Q(BdItem.Contabilidade, sql, SQL.Parameter("Conta", Conta));
            if (DT.Rows.Count > 0)
            {
                return true;
            }

            sql = "SELECT TOP 1 CodigoConta FROM D_ContasPOC_Antiga_V4 ";

            sql += $"WHERE ({DALContab.D_ContasPOC.Columns.FK_Escola} = 1) AND ({DALContab.D_ContasPOC.Columns.Deleted} = 0) ";
            sql += $"AND ({DALContab.D_ContasPOC.Columns.CodigoConta} = @Conta ) ";

            DT = SQL.Q(BdItem.Contabilidade, sql, SQL.Parameter("Conta", Conta));
            return DT.Rows.Count > 0;
        }

        // Em caso de divergência retorna uma lista de erros…
        private List<string> ComparaValorAquisicaoComPOC(Int32 Ano, System.Data.DataTable DtInventario, List<DTOLancamentoContaPOC> LstLanc, string DescricaoOrigem)
        {
            // Works in three passes. It totals postings per account, then totals inventory rows
            // per account, then compares per account, per one-sided account and in grand total,
            // adding messages to this list.
            var lstDif = new List<string>();

            var valor = decimal.Zero;

            // Obtem a estrutura das contas agregadas que existem no lançamento…
            var dictPOC = new Dictionary<string, decimal>();
            foreach (var item in LstLanc)
            {
                // Only the debit side of each posting is summed.
                var totalDebito = (decimal)item._ValorDebito;

                // Pode vir conta#DL#Nº 10 e similares e temos que avaliar isso, só deixar a conta…
                string contaPOC = item._ContaPOC;
                var idxSep = contaPOC.IndexOf('#');
                // Cutting needs idxSep > 0, so a '#' at position 0 leaves the string unchanged.
                if (idxSep > 0)
                {
                    contaPOC = contaPOC.Substring(0, idxSep);
                }

                // A conta pode vir formatada, temos que retirar os carateres, para a comparação ser fiável…
                contaPOC = contaPOC.Replace(".", "");


                // A conta pode não existir no inventario e se existir o valor pode ser diferente…

                if (!dictPOC.ContainsKey(contaPOC))
                {
                    // Repeated accounts are summed, so dictPOC holds one total per normalised
                    // code.
                    dictPOC.Add(contaPOC, totalDebito);
                }
                else
                {
                    dictPOC[contaPOC] += totalDebito;
                }

            }
            
            // Vamos agregar os dados do inventario por contas, para vermos se no inventario o total por conta bate certo com a contabilidade…
            var dictInv = new Dictionary<string, decimal>();

            foreach (System.Data.DataRow item in DtInventario.Rows)
            {
                // A missing Valor counts as zero.
                var valorItem = item.Try<decimal>("Valor", valor);
                var classPatr = item.Try(I_Inventario.Columns.ClassificacaoPatrimonial, "");


                // Pode vir 42.3.6#OI#Nº 35 e similares e temos que avaliar isso, só deixar a conta…
                string classPatrconta = classPatr;
                var idxSep = classPatrconta.IndexOf('#');
                if (idxSep > 0)
                {
                    classPatrconta = classPatrconta.Substring(0, idxSep);
                }

                // A conta pode vir formatada, temos que retirar os carateres, para a comparação ser fiável…
                classPatrconta = classPatrconta.Replace(".", "");

                // Um movimento antes de 2017 tinha uma conta que foi deletada de usar, por isso temos que trata-la…
                if (Ano <= 2016)
                {
                    if (classPatrconta == "42361" || classPatrconta == "42362")
                    {
                        classPatrconta = "4236";
                    }
                }
                if (Ano >= 2017)
                {
                    if (classPatrconta == "4236")
                    {
                        classPatrconta = "42361";
                    }
                }

                if (!dictInv.ContainsKey(classPatrconta))
                {
                    dictInv.Add(classPatrconta, valorItem);
                }
                else
                {
                    dictInv[classPatrconta] += valorItem;
                }
            }

            // Verifica se a conta no inventario existe na contabilidade e se existe vê se o valor bate certo...
            // Compared once per account, on the account's total over all its classifications.
            foreach (var classPatrconta in dictInv.Keys)
            {
                // Accounts present on both sides are compared as strings formatted to four
                // decimals, so values that format the same count as equal; accounts found on one
                // side only are handled further down.
                var totalInventario = dictInv[classPatrconta];
                if (dictPOC.ContainsKey(classPatrconta))
                {
                    string valorInventario = totalInventario.ToString("0.0000");
                    if (valorInventario != dictPOC[classPatrconta].ToString("0.0000"))
                    {
                        // Each mismatch adds two messages: one with the accounting total and one
                        // with both totals.
                        lstDif.Add(DescricaoOrigem + " - A Conta " + classPatrconta + ", tem um valor total de " +
                            dictPOC[classPatrconta].ToString("0.0000"));

                        lstDif.Add("Em " + Ano + ", o valor total do inventário das contas 42 é de " + totalInventario.ToString("0.0000") +
                            " (este valor foi o montante adquirido em " + Ano + ") e na contabilidade é de " +
                            dictPOC[classPatrconta].ToString("0.0000")
                            );
                    }
                }
                
            }

            // Vamos agora verificar se no inventario temos elementos de maior ou de menor…
            // dictPOC - Contabilidade
            // dictInv - Inventário

            var lstContabilidade = dictPOC.Keys.ToList();
            var lstInventario = dictInv.Keys.ToList();

            // Except yields the keys present on only one side: accounting codes absent from the
            // inventory, and the reverse.
            var lstNaoExisteInventario = lstContabilidade.Except(lstInventario).ToList();
            var lstNaoExisteContabilidade = lstInventario.Except(lstContabilidade).ToList();

            // Vamos verificar o lado do inventario…
            foreach (var item in lstNaoExisteContabilidade)
            {
                if (dictInv.ContainsKey(item))
                {
                    var valorInventario = dictInv[item];
                    // A one-sided account is reported only when its total, rounded to four
                    // decimals, is non-zero, so zero-value entries produce no message.
                    if (Math.Round(valorInventario, 4) != decimal.Zero)
                    {
                        lstDif.Add(DescricaoOrigem + " - A Conta " + item + ", com valor " + valorInventario.ToString("0.0000") + " não foi encontrada nos movimento POC da contabilidade");
                    }
                }
                else
                {
                    lstDif.Add(DescricaoOrigem + " - A Conta " + item + ", não foi encontrada nos movimento POC da contabilidade");
                }
            }

            // Vamos verificar o lado da contabilidade…
            foreach (var item in lstNaoExisteInventario)
            {
                if (dictPOC.ContainsKey(item))
                {
                    var valorContabilidade = dictPOC[item];
                    if (Math.Round(valorContabilidade, 4) != decimal.Zero)
                    {
                        lstDif.Add(DescricaoOrigem + " - A Conta " + item + ", com valor " + valorContabilidade.ToString("0.0000") + " não existe nos 'Bens' do inventário");
                    }
                }
                else
                {
                    lstDif.Add(DescricaoOrigem + " - A Conta " + item + ", não existe nos 'Bens' do inventário");
                }
            }

            // Grand totals are compared the same way, and a mismatch is inserted at index 0 so it
            // comes first in the returned list.
            var valorTotalInv = dictInv.Sum(x => x.Value);
            var valorTotalCont = dictPOC.Sum(x => x.Value);
            if (valorTotalInv.ToString("0.0000") != valorTotalCont.ToString("0.0000"))
            {
                lstDif.Insert(0, DescricaoOrigem + " - O Valor total no inventário das contas 42 é de " + valorTotalInv.ToString("0.0000") +
                    " (valor total da conta 42) e na contabilidade é de " +
                    valorTotalCont.ToString("0.0000"));
            }


            // An empty list means the inventory and the postings agree per account and in total.
            return lstDif;
        }
    }
}
