/*
 * Links accounting commitments to inventory assets and checks that inventory and accounting agree.
 * CriaProdutoPeloCompromisso validates a commitment and the caller's inventory template, then
 * creates one inventory record per unit of each asset line. It then records the link through
 * RegistaCompromissoInventario, and deletes the new records if that step fails.
 * Check_AmortizacoesContabilidade compares monthly cost-centre depreciation from the inventory
 * with the depreciation rows stored in accounting, using GetMesesAmortizacoesGravadosContabilidade
 * for the saved months. The two GetBens methods return maps from inventory id to a message for
 * assets with no cost centre or an unknown patrimonial class.
 */
using Dradetix.Models;
using ContabilidadeDAL.DAL;
using ContabilidadeDAL.DALContab;
using Tables = ContabilidadeDAL.DALContab.Tables;
using ContabilidadeDAL.DALDTOs;
using InovarMais.Core;
using InovarMais.Core.Shared;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Misc;
using InovarMais.Core.Support.SubSonic;
using InvDAL.DAL;
using SubSonic;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Dradetix.Services
{
    public partial class ContabilidadeService
    {

        /// <summary>
        /// Cria produtos no modulo de inventario a partir dos compromissos do ASE ou MP
        /// </summary>
        public bool CriaProdutoPeloCompromisso(int IdEncargo, bool EncDoASE, CInventario Inv, string Username, ref string Erros)
        {
            // Erros is cleared first, so a true result always comes back with an empty message.
            // Every guard below returns false with its own message before anything is written.
            Erros = "";
            if (!TemContabilidade())
            {
                Erros = "Não foi possivel criar os bens porque o programa não está ligado à contabilidade";
                return false;
            }

            // A zero id is rejected before any database lookup.
            if (IdEncargo == 0)
            {
                Erros = "Não foi possivel criar os bens porque o compromisso é inválido";
                return false;
            }

            var EncargoService = new EncargosService();

            M_Encargo encargo = new M_Encargo(IdEncargo);

            // When EncDoASE is set, IdEncargo is read as the FK_EncargoSASE value and the row
            // loaded by primary key above is replaced. This encargo later supplies the
            // observations, invoice number and RDF number for every record.
            if (EncDoASE)
            {
                encargo = new M_Encargo(M_Encargo.Columns.FK_EncargoSASE, IdEncargo);
            }

            if (encargo.IsNew)
            {
                Erros = "Não foi possivel criar os bens porque o compromisso do ASE não existe";
                return false;
            }


            // The same id and flag are passed on, so Comp comes from the same source as encargo. A
            // zero key means no commitment-to-inventory data exists.
            DTOCompromissoInventario Comp = EncargoService.GetCompromissoInventario(IdEncargo, EncDoASE);
            if (Comp.PK_CompromissosInventario == 0)
            {
                Erros = "Não foi possivel criar os bens porque não existe dados suficientes";
                return false;
            }

            if (Comp.LstPatrimonio.Count == 0)
            {
                Erros = "Não foi possivel criar os bens porque existem Contas inválidas";
                return false;
            }

            // One account that does not start with "41" rejects the whole commitment. The check
            // uses the full account text, including any '#' suffix.
            if (Comp.LstPatrimonio.Exists(x => x.ClPatrimonial.StartsWith("41") == false))
            {
                Erros = "Não foi possivel criar os bens porque existem Contas inválidas";
                return false;

            }


            // The next four checks validate the caller-supplied template, which provides
            // classification, location, responsible person and acquisition codes for every record.
            if (Inv.Fk_ClassificacaoInventario == 0)
            {
                Erros = "Indique a Classificação do Inventário";
                return false;
            }

            if (string.IsNullOrEmpty(Inv.Cfuncional))
            {
                Erros = "A classificação funcional não é válida";
                return false;
            }

            if (Inv.Aquisicao.Fk_CodAquisicao == 0)
            {
                Erros = "O tipo de aquisição não é válido";
                return false;
            }


            if (Inv.Aquisicao.Fk_TipoDespesaAquisicao == 0)
            {
                Erros = "O tipo de despesa não é válido";
                return false;
            }


            MapasService MapasServ = new MapasService();
            Dictionary<int, string> DcDescNomeAtividades = MapasServ.DevDcNomesAtividades();
            int IdCC = 0;
            // Finds the activity whose name equals the commitment's activity. Where never returns
            // null, so when nothing matches, FirstOrDefault gives the default pair and IdCC stays
            // 0. With several matches the first one wins.
            var NomeActEnc = DcDescNomeAtividades.Where(x => x.Value == Comp.Atividade.ToString());
            if (NomeActEnc != null)
            {
                IdCC = NomeActEnc.FirstOrDefault().Key;
            }



            InventarioService InventServ = new InventarioService();
            int IdFornecedor = 0;
            string NIF = Comp.NifFornecedor;
            // With no NIF the records get supplier id 0. Otherwise the supplier is looked up by
            // NIF and created with the commitment's supplier name if it is missing, so repeated
            // runs reuse one supplier row.
            if (!string.IsNullOrEmpty(NIF))
            {
                I_Fornecedor Fornec = new I_Fornecedor(I_Fornecedor.Columns.NIF, NIF);
                if (Fornec.IsNew)
                {
                    Fornec.Nome = Comp.NomeFornecedor;
                    Fornec.NIF = NIF;
                    Fornec.Save(Username);
                }

                IdFornecedor = Fornec.Pk_Fornecedor;
            }

            List<DTOCompromissoInventario.Patrimonio> LstPatrimonioGravadoOk = new List<DTOCompromissoInventario.Patrimonio>();
            List<int> LstIdsInvGravados = new List<int>();

            foreach (var Pat in Comp.LstPatrimonio)
            {
                string ClPatrimPoceClasse = Pat.ClPatrimonial;
                // Only the part before the first '#' is kept as the account. For example, "4121#x"
                // becomes "4121".
                string[] partesConta = ClPatrimPoceClasse.Split('#');
                if (partesConta.Length > 1)
                {
                    ClPatrimPoceClasse = partesConta[0];
                }

                string ClPatrimPOCONormal = "";
                // The RDF date's year decides which field receives the account. From 2018 it goes
                // to the normal class and the POCE class is left empty; before 2018 it stays in
                // the POCE class.
                if (Comp.DataRDF.Year >= 2018)
                {
                    ClPatrimPOCONormal = ClPatrimPoceClasse;
                    ClPatrimPoceClasse = "";
                }

                // The line total with VAT is ValorIva applied as a fraction and rounded to cents.
                // For example, 100 with 0.23 gives 123.00.
                double PrecoSIvaArredondado = Utils.Arrendonda2casas(Pat.PrecoSIva * (1 + Pat.ValorIva));
                List<ValorGererico> LstValores = new List<ValorGererico>();
                double TotalVal = 0.0;
                // The loop runs Qt times, one value per unit, so a zero or negative Qt produces no
                // values and no records.
                for (int i = 0; i < Pat.Qt; i++)
                {
                    double ValUnitario = 0.0;
                    if (Pat.Qt != 0)
                    {
                        ValUnitario = Utils.Arrendonda2casas(PrecoSIvaArredondado / Pat.Qt);
                    }
                    LstValores.Add(new ValorGererico(ValUnitario));
                    TotalVal += ValUnitario;
                }

                TotalVal = Utils.Arrendonda2casas(TotalVal);

                // Rounding each unit can leave a few cents unassigned, and that remainder goes to
                // the last unit. For example, 100.00 over Qt 3 gives 33.33 three times (99.99), so
                // the last unit becomes 33.34 and the units sum to the line total.
                double ValorARetirar = Utils.Arrendonda2casas(PrecoSIvaArredondado - TotalVal);
                if (LstValores.Count > 0)
                {
                    if (ValorARetirar != 0.0)
                    {
                        LstValores.Last().Valor = Utils.Arrendonda2casas(LstValores.Last().Valor + ValorARetirar);
                    }
                }


                foreach (var ValUnitario in LstValores)
                {
                    // The next number is read again for each unit. This relies on GravaInventario
                    // having persisted the previous record, so consecutive units get consecutive
                    // numbers.
                    int NewNumInv = InventServ.CarregaUltimoNumInventario() + 1;
                    string MsgErro = "";
                    double ValUnit = ValUnitario.Valor;
                    // Each unit becomes its own inventory record with quantity 1. It carries its
                    // share of the value, the RDF date, the activity's cost-centre id, the
                    // supplier and both account forms.
                    I_Inventario invNovo = InventServ.GravaInventario(0, NewNumInv, "", Inv.Fk_ClassificacaoInventario, 0, Comp.DataRDF, Inv.NumRequisicaoOficial, IdCC, Comp.ClEconomica, ClPatrimPoceClasse, Inv.Cfuncional, Inv.RefMarca, Inv.Modelo, "", 0.0, 0.0, 0.0, encargo.ObservacoesEncargo, IdFornecedor, 0, Inv.FK_Sala, Inv.FK_Edificio, Inv.FK_Piso, Pat.NomeProduto, encargo.NumeroFatura, Inv.Fk_Responsavel, "", ref MsgErro, Username, "", "", ValUnit, 0, ClPatrimPOCONormal, 1, encargo.NumeroRDF.ToString(),Inv.Aquisicao.Fk_TipoDespesaAquisicao);
                    // The acquisition row is loaded by the new record's id, or left new if none
                    // exists. Its two codes are then overwritten from the template and saved.
                    I_InventarioAquisicao invAq = new I_InventarioAquisicao(I_InventarioAquisicao.Columns.Fk_Inventario, invNovo.Pk_Inventario) { Fk_TipoDespesaAquisicao = Inv.Aquisicao.Fk_TipoDespesaAquisicao, Fk_CodAquisicao = Inv.Aquisicao.Fk_CodAquisicao };
                    invAq.Save();
                    // The link entry keeps the unsplit account and the line's PrecoSIva, not the
                    // unit value, with quantity 1 and the new inventory number and id.
                    DTOCompromissoInventario.Patrimonio patGravado = new DTOCompromissoInventario.Patrimonio(Comp.PK_CompromissosInventario, Pat.FK_EncargoProduto, NewNumInv, Pat.ClPatrimonial, invNovo.Pk_Inventario, Pat.NomeProduto, Pat.PrecoSIva, 1, Pat.ValorIva);
                    LstPatrimonioGravadoOk.Add(patGravado);
                    LstIdsInvGravados.Add(invNovo.Pk_Inventario);

                    InvService InvServ = new InvService();
                    // Depreciation is computed for the new record. Useful life and the schedule
                    // are saved only when the first entry's VidaUtil is between 0 and 100
                    // inclusive; otherwise nothing is stored.
                    List<CAmortizacaoInventario> LstAm = InvServ.GetAmortizacoes(invNovo.Pk_Inventario, true);
                    if (LstAm.Count > 0)
                    {
                        CAmortizacaoInventario primeiraAmort = LstAm.First();
                        if (primeiraAmort.VidaUtil >= 0 && primeiraAmort.VidaUtil <= 100)
                        {
                            InvServ.SaveVidaUtilInventario(invNovo.Pk_Inventario, primeiraAmort.VidaUtil, Username);
                            InvServ.GravarAmortizacoes(Username, LstAm, null);
                        }
                    }
                }
            }

            // If the link cannot be recorded, the inventory records created above are deleted one
            // by one. Only the ids collected in LstIdsInvGravados are removed.
            if (!RegistaCompromissoInventario(IdEncargo, Comp.EncargoDoSASE, LstPatrimonioGravadoOk, Username))
            {
                foreach (var Idinv in LstIdsInvGravados)
                {
                    InventServ.ApagarInventario(Idinv);
                }

                Erros = "Não foi possivel criar os bens";
                return false;
            }


            return true;
        }

        /// <summary>
        /// Replaces the stored value rows of a commitment with Lista in three steps: mark the old
        /// rows, insert the new ones, then delete the marked rows. Any exception returns false. If
        /// it happens after the marking step, the old rows stay marked with -1 until a later call.
        /// </summary>
        public bool RegistaCompromissoInventario(int IdEncargo, bool EncDoSASE, List<DTOCompromissoInventario.Patrimonio> Lista, string UtilizadorLog)
        {
            try
            {


                EncargosService encS = new EncargosService();

                // The commitment is loaded again from the same id and flag, only to get its key
                // for the two SQL statements.
                DTOCompromissoInventario Comp = encS.GetCompromissoInventario(IdEncargo, EncDoSASE);

                // Old rows are marked with -1 in PK_EncargoProduto so they can be told apart from
                // the new rows, which carry real product ids.
                string Sql = "UPDATE " + Tables.M_CompromissosInventarioValores + " SET " + M_CompromissosInventarioValores.Columns.PK_EncargoProduto + "=-1 ";
                Sql += "WHERE " + M_CompromissosInventarioValores.Columns.FK_CompromissosInventario + "=@PK_CompromissosInventario ";
                SQL.X(BdItem.Contabilidade, Sql, SQL.Parameter("PK_CompromissosInventario", Comp.PK_CompromissosInventario));

                foreach (var lp in Lista)
                {
                    // Each row takes its commitment key from the list item rather than from Comp.
                    // In CriaProdutoPeloCompromisso both keys come from the same commitment.
                    new M_CompromissosInventarioValores
                    {
                        FK_CompromissosInventario = lp.FK_CompromissosInventario,
                        NumInv = lp.NumInv,
                        PK_EncargoProduto = lp.FK_EncargoProduto,
                        ClPatrimonial = lp.ClPatrimonial,
                        FkInv = lp.FkInv,
                        NomeProduto = lp.NomeProduto,
                        PrecoSIva = lp.PrecoSIva,
                        QT = lp.Qt,
                        ValorIva = lp.ValorIva
                    }.Save(UtilizadorLog);
                }


                // Only the marked rows are deleted, which leaves just the rows inserted above.
                Sql = "DELETE FROM " + Tables.M_CompromissosInventarioValores + " WHERE " + M_CompromissosInventarioValores.Columns.FK_CompromissosInventario + "=@PK_CompromissosInventario ";
                Sql += "AND " + M_CompromissosInventarioValores.Columns.PK_EncargoProduto + "=-1";
                SQL.X(BdItem.Contabilidade, Sql, SQL.Parameter("PK_CompromissosInventario", Comp.PK_CompromissosInventario));
                return true;
            }
            catch (Exception)
            {
                return false;
            }


        }

        /// <summary>
        /// Returns the distinct months that have a depreciation header row in accounting for the
        /// given year, or an empty list when there are none. The WHERE clause is appended to the
        /// SQL built from the select and from parts.
        /// </summary>
        public List<int> GetMesesAmortizacoesGravadosContabilidade(int Ano)
        {

            List<int> ret = new List<int>();


            string Sql = ContabilidadeDAL.DALContab.DB.Select(D_POCEAmortizacoes.Columns.Mes).From(D_POCEAmortizacoes.Schema).BuildSqlStatement();
            Sql += "WHERE " + D_POCEAmortizacoes.Columns.Ano + "=@Ano ";
            DataTable Dt = SQL.Q(BdItem.Contabilidade, Sql, SQL.Parameter("Ano", Ano));

            if (Dt.Rows.Count == 0)
            {
                return ret;
            }

            return Dt.Distinct(D_POCEAmortizacoes.Columns.Mes).ToList();
        }

        /// <summary>
        /// Returns validation messages, and an empty list means the inventory and accounting
        /// depreciation agree for months MesInicial to MesFinal of AnoEconomico. Checking is done
        /// in order: duplicate cost centres first, then months missing in accounting, then
        /// accounting rows with no inventory match, then inventory entries with no accounting
        /// match.
        /// </summary>
        public List<CValidadorDadosGerais> Check_AmortizacoesContabilidade(DataTable DTInvCentroCustos, int AnoEconomico, int MesInicial, int MesFinal, Dictionary<int, CInventario> DcInv)
        {
            // Maps each period month to its posting date. That date's month becomes MesReal when
            // it is present and not DateTime.MinValue.
            Dictionary<int, DateTime> DcMesDataLanc = GetDcMesesDataLancamento(AnoEconomico); //mês, data_lancamento
            List<CAmortCentroCustosReduzido> LstAmortCentroCustos = new List<CAmortCentroCustosReduzido>();
            double VALOR_ZERO = 0.0;
            var ret = new List<CValidadorDadosGerais>();
            // Years before 2016 always return an empty list.
            if (AnoEconomico < 2016)
                return ret;//para já estes programas não retornam dados para esta contagem

            InvService InvServ = new InvService();

            Dictionary<int, InvDAL.Dto.DTOAmortizacao> DcAmortInv = InvServ.DevDcAmortizacoes();

            // The integer values are joined straight into the text. Only an upper month bound is
            // applied here; the lower bound is checked per row further down.
            string Where = " WHERE " + D_POCEAmortizacoes.AnoColumn.QualifiedName + "=" + AnoEconomico + " AND " + D_POCEAmortizacoes.MesColumn.QualifiedName + "<=" + MesFinal + "";
            OperNaoOrcamentaisService O = new ContabilidadeDAL.DAL.OperNaoOrcamentaisService();


            List<AmortCentroCustosSimplificado> LstAmortInventario = new List<AmortCentroCustosSimplificado>();
            Dictionary<string, string> DcMesIdsSemAmort = new Dictionary<string, string>();
            // For example, period 3 with a posting date of 5 April gives MesReal 4. Period m and
            // MesReal are both passed on to the monthly calculation.
            for (int m = MesInicial; m <= MesFinal; m++)
            {

                List<int> LstIdsSemAmort = new List<int>();

                int MesReal = m;

                if (DcMesDataLanc.ContainsKey(m))
                {
                    DateTime dt = DcMesDataLanc[m];
                    if (dt != DateTime.MinValue)
                    {
                        MesReal = dt.Month;
                    }
                }

                LstAmortInventario.AddRange(DevAmortizacoesCentroCustosMensal(DTInvCentroCustos, AnoEconomico, m, MesReal, DcAmortInv, ref LstIdsSemAmort, DcInv));

                // Inventory ids without depreciation are stored under "period#id" keys, and
                // repeats are ignored. These keys are later matched against "month#id" built from
                // accounting rows.
                foreach (var IdInvSemAmort in LstIdsSemAmort)
                {
                    if (!DcMesIdsSemAmort.ContainsKey(m + "#" + IdInvSemAmort))
                    {
                        DcMesIdsSemAmort.Add(m + "#" + IdInvSemAmort, "");
                    }
                }

            }



            foreach (var amortCC in LstAmortInventario)
            {
                CAmortCentroCustosReduzido amortReduzida = new CAmortCentroCustosReduzido(amortCC.Valor, amortCC.IdInv, amortCC.AmMesCorr, amortCC.CN5, amortCC.NInv, amortCC.Ano, amortCC.Mes, amortCC.AnoLetivo);
                // Entries whose own month falls outside the requested range are dropped.
                if (amortReduzida.Mes >= MesInicial && amortReduzida.Mes <= MesFinal)
                {
                    LstAmortCentroCustos.Add(amortReduzida);
                }
            }


            // Joins each depreciation header, which holds year and month, to its value rows, which
            // hold inventory id, number, value, level-5 account and current-month amount.
            string Sql = "Select ";
            Sql += D_POCEAmortizacoes.AnoColumn.QualifiedName + "," + D_POCEAmortizacoes.MesColumn.QualifiedName + ",";
            Sql += D_POCEAmortizacoesValores.FkInventarioColumn.QualifiedName + "," + D_POCEAmortizacoesValores.NumInventarioColumn.QualifiedName + ",";
            Sql += D_POCEAmortizacoesValores.ValorColumn.QualifiedName + "," + D_POCEAmortizacoesValores.CodNivel5Column.QualifiedName + ",";
            Sql += D_POCEAmortizacoesValores.AmortMesCorrenteColumn.QualifiedName + " ";
            Sql += "FROM " + Tables.D_POCEAmortizacoes + " ";
            Sql += "INNER JOIN " + Tables.D_POCEAmortizacoesValores + " ON " + D_POCEAmortizacoesValores.FK_POCEAmortizacoesColumn.QualifiedName + "=" + D_POCEAmortizacoes.PK_POCEAmortizacoesColumn.QualifiedName;



            string SqlAmort = Sql + Where;


            Dictionary<string, CAmortCentroCustosReduzido> DcAmortCentroCustosIt = new Dictionary<string, CAmortCentroCustosReduzido>();


            //adiciona ao log de erros os inventários que estão repetidos
            List<int> lstNumInv = new List<int>();
            HashSet<string> hsEvitarDuplicados = new HashSet<string>();
            foreach (CAmortCentroCustosReduzido it in LstAmortCentroCustos)
            {
                // Key identifies an entry without the school year and is the key used for
                // comparison. The second key adds the school year and is used to detect
                // duplicates.
                string Key = it.Ano + "#" + it.Mes + "#" + it.IdInv + "#" + it.CN5 + "#" + it.NumInv;
                string KeComAnoLetivo = it.Ano + "#" + it.Mes + "#" + it.IdInv + "#" + it.CN5 + "#" + it.NumInv + "#" + it.AnoLetivo;


                // A repeated key with the school year means the same item, account and month
                // appear twice for one school year. Each inventory number is reported once,
                // however often it repeats.
                if (hsEvitarDuplicados.Contains(KeComAnoLetivo))
                {
                    if (!lstNumInv.Contains(it.NumInv))
                    {
                        ret.Add(new CValidadorDadosGerais(0, "O Nº de Inventário " + it.NumInv, "Tem centro de custos repetidos no programa inventário no Ano Letivo " + it.AnoLetivo + "/" + (it.AnoLetivo + 1)));
                        lstNumInv.Add(it.NumInv);
                    }
                }
                else
                {
                    hsEvitarDuplicados.Add(KeComAnoLetivo);
                }



                // Only the first entry per comparison key is kept. Entries that differ only by
                // school year do not both survive.
                if (!DcAmortCentroCustosIt.ContainsKey(Key))
                {
                    DcAmortCentroCustosIt.Add(Key, it);
                }
            }

            // Any duplicate stops the check here, so no comparison with accounting is reported in
            // that case.
            if (ret.Count > 0)
            {
                return ret;
            }

            List<int> LstMesReferencia = DcAmortCentroCustosIt.Values.Select(x => x.Mes).Distinct().ToList();
            DataTable DtAmortCont = SQL.Q(BdItem.Contabilidade, SqlAmort);
            List<int> LstMesesAmortizacoesGravadosContabilidade = GetMesesAmortizacoesGravadosContabilidade(AnoEconomico);

            //verifica se os meses que estão no programa do inventário existem na contabilidade
            bool LogCompletoVerificacao = false;
            // Each inventory month missing in accounting is reported once. This also turns off the
            // inventory-to-accounting comparison further down, which would otherwise flag every
            // item of that month.
            foreach (var Mes in LstMesReferencia)
            {
                if (!LstMesesAmortizacoesGravadosContabilidade.Contains(Mes))
                {
                    ret.Add(new CValidadorDadosGerais(0, "Ano " + AnoEconomico + ", Mês " + Mes.ToString().PadLeft(2), "O mês não está gravado na contabilidade."));
                    LogCompletoVerificacao = true;
                }
            }


            //devolve uma lista de chaves do Dt desta forma (chave: 2017#5#267#4121050400#4772)
            List<string> LstDtAmortKeys = new List<string>();
            foreach (DataRow Linha in DtAmortCont.Rows)
            {
                int Ano = Linha.Try(D_POCEAmortizacoes.Columns.Ano, 0);
                int Mes = Linha.Try(D_POCEAmortizacoes.Columns.Mes, 0);



                // Rows before MesInicial are skipped here, because the SQL only limited the upper
                // month.
                if (Mes >= MesInicial && Mes <= MesFinal)
                {
                    double Val = Linha.Try(D_POCEAmortizacoesValores.Columns.Valor, VALOR_ZERO);
                    double ValAmortMesCorrente = Linha.Try(D_POCEAmortizacoesValores.Columns.AmortMesCorrente, VALOR_ZERO);

                    int NumInv = Linha.Try(D_POCEAmortizacoesValores.Columns.NumInventario, 0);
                    string Cn5 = Linha.Try(D_POCEAmortizacoesValores.Columns.CodNivel5, "");
                    int FkInv = Linha.Try(D_POCEAmortizacoesValores.Columns.FkInventario, 0);

                    string Chave = Ano + "#" + Mes + "#" + FkInv + "#" + Cn5 + "#" + NumInv;


                    LstDtAmortKeys.Add(Chave);


                    // A key with no matching inventory item is reported when its month and id are
                    // not in DcMesIdsSemAmort, or when its current-month value is non-zero at four
                    // decimals.
                    if (!DcAmortCentroCustosIt.ContainsKey(Chave))
                    {
                        string ChaveMesIdInv = Mes + "#" + FkInv;
                        if (!DcMesIdsSemAmort.ContainsKey(ChaveMesIdInv) || Math.Round(ValAmortMesCorrente, 4) != 0.0)
                        {
                            // The message shows the stored value with two decimals and the level-5
                            // account.
                            string logErro = "O Nº de Inventário " + NumInv + ", com valor " + Val.ToString("0.00") + ", Conta Poc " + Cn5 + ", não está gravado no inventário";
                            CValidadorDadosGerais validador = new CValidadorDadosGerais(0, "Ano " + Ano + ", Mês " + Mes.ToString().PadLeft(2), logErro);
                            ret.Add(validador);
                        }

                    }

                }
            }

            // Runs only when every inventory month exists in accounting.
            if (!LogCompletoVerificacao)
            {
                //verifica se tem valores amortizações no campo "D_POCEAmortizacoesValores.AmortMesCorrente" e se todos estão gravados na contabilidade 

                HashSet<string> LstDtAmortKeysHS = new HashSet<string>(LstDtAmortKeys);

                List<string> LstDifInv = new List<string>();
                foreach (var chaveInv in DcAmortCentroCustosIt.Keys)
                {
                    if (!LstDtAmortKeysHS.Contains(chaveInv))
                    {
                        LstDifInv.Add(chaveInv);
                    }
                }

                LstDifInv = LstDifInv.Distinct().ToList().ToList();
                foreach (var chaveDif in LstDifInv)
                {
                    CAmortCentroCustosReduzido ccInv = DcAmortCentroCustosIt[chaveDif];

                    // Only entries with a non-zero current-month amount at four decimals are
                    // reported. For example, 0.00004 rounds to zero and is ignored.
                    if (Math.Round(ccInv.AmMesCorr, 4) != 0.0)
                    {

                        string logErro = "O Nº de Inventário " + ccInv.NumInv + ", com valor " + ccInv.Val.ToString("0.00") + ", Conta Poc " + ccInv.CN5 + ", não está gravado nas amortizações na contabilidade";
                        CValidadorDadosGerais validador = new CValidadorDadosGerais(0, "Ano " + ccInv.Ano + ", Mês " + ccInv.Mes.ToString().PadLeft(2), logErro);
                        ret.Add(validador);
                    }
                }
            }


            return ret;
        }

        /// <summary>
        /// Years from 2018 on are delegated to the SNC implementation. Before 2018, the cost
        /// centres checked belong to the school year decided by the posting month.
        /// </summary>
        public Dictionary<int, string> GetBensComCentroCustosInvalidos(int Ano, int Mes, int MesLancamento, List<CInventario> LstInv)
        {

            if (Ano >= 2018)
            {

                var contabSNC = new Dradetix.Services.SNC.ContabilidadeSNC();
                return contabSNC.GetBensComCentroCustosInvalidos(Ano, Mes, MesLancamento, LstInv);

            }


            // A posting month after August uses the current year, otherwise the previous one. For
            // example, Ano 2017 with month 9 checks 2017/2018, and with month 5 checks 2016/2017.
            int AnoLetivoPossiveisCCPOCE = Ano - 1;
            if (MesLancamento > 8)
            {
                AnoLetivoPossiveisCCPOCE = Ano;
            }

            InvService InvServ = new InvService();

            Dictionary<int, string> ret = new Dictionary<int, string>();
            // Selects the distinct inventory ids that have a cost-centre row for that school year.
            // The school year value is written into the text, and the resulting dictionary maps
            // each id to itself and serves as a lookup set.
            string Sql = InvDAL.DAL.DB.Select("DISTINCT " + I_Inventario.Pk_InventarioColumn.QualifiedName, I_Inventario.NumInventarioColumn.QualifiedName).From(I_Inventario.Schema).InnerJoin(I_CentroCustos.FK_InventarioColumn, I_Inventario.Pk_InventarioColumn).BuildSqlStatement();
            Sql += "AND " + I_CentroCustos.Columns.AnoLetivo + "=" + AnoLetivoPossiveisCCPOCE;
            DataTable DtInv = SQL.Q(BdItem.Inventario, Sql, SQL.Parameter(I_CentroCustos.Columns.AnoLetivo, AnoLetivoPossiveisCCPOCE));
            Dictionary<int, int> DcInvCentroCustos = new Dictionary<int, int>();
            if (DtInv.Rows.Count > 0)
            {
                DcInvCentroCustos = DtInv.Distinct(I_Inventario.Columns.Pk_Inventario).ToDictionary(x => x, y => y);
            }

            Dictionary<int, CInventario> DcInv = InvServ.ConverteParaDicionario(LstInv);

            foreach (int IdInvAmort in DcInv.Keys)
            {
                CInventario invAmort = DcInv[IdInvAmort];



                // Only items with a depreciation entry dated in the given year and month are
                // checked, and the last such entry is taken.
                var Filtro = invAmort.LstAmortizacao.FindAll(x => x.Data.Year == Ano && x.Data.Month == Mes);

                var Am = Filtro.LastOrDefault();

                if (Am != null)
                {
                    // An item without a cost centre gets the missing-cost-centre message. An item
                    // with a cost centre but an empty patrimonial class gets the other message.
                    // Only the first message per id is kept.
                    if (!DcInvCentroCustos.ContainsKey(IdInvAmort))
                    {
                        if (!ret.ContainsKey(IdInvAmort))
                        {
                            ret.Add(IdInvAmort, "Nº Inv. " + invAmort.NumInventario + ", Data: " + invAmort.Data.ToString("dd-MM-yyyy") + ", Valor: " + invAmort.Aquisicao.Valor + ", sem C.Custos POCE no Ano Letivo " + AnoLetivoPossiveisCCPOCE + "/" + (AnoLetivoPossiveisCCPOCE + 1));
                        }

                    }
                    else
                    {

                        string VerifCPatrim = invAmort.Cpatrimonial;
                        if (string.IsNullOrEmpty(VerifCPatrim) && !ret.ContainsKey(IdInvAmort))
                        {
                            ret.Add(IdInvAmort, "Nº Inv:" + invAmort.NumInventario + ", com centro de custos, mas sem classf. patrimonial");
                        }
                    }
                }
            }


            return ret;
        }

        /// <summary>
        /// Returns messages for items that were depreciated in the month before DataAmort but whose
        /// patrimonial class is not among the valid accounts. The result is empty when there is no
        /// accounting link or no matching items.
        /// </summary>
        public Dictionary<int, string> GetBensComClassPatrimonialInvalidas(DateTime DataAmort, int IdInventario = 0)
        {
            Dictionary<int, string> ret = new Dictionary<int, string>();
            if (!TemContabilidade())
            {
                return ret;
            }

            string Sql = InvDAL.DAL.DB.Select(I_Inventario.Pk_InventarioColumn.QualifiedName, I_Inventario.NumInventarioColumn.QualifiedName, I_Inventario.ClassificacaoPatrimonialColumn.QualifiedName).From(I_Inventario.Schema).BuildSqlStatement();

            DataTable Dt = SQL.Q(BdItem.Inventario, Sql);
            if (Dt.Rows.Count == 0)
            {
                return ret;
            }



            // All rows are checked unless IdInventario is positive, in which case only that id is
            // checked.
            DataRow[] RowsFiltro = Dt.Select();
            if (IdInventario > 0)
            {
                RowsFiltro = Dt.Select(I_Inventario.Columns.Pk_Inventario + " = " + IdInventario);
            }

            if (RowsFiltro.Length == 0)
            {
                return ret;
            }

            List<int> LstIdsInv = RowsFiltro.Distinct(I_Inventario.Columns.Pk_Inventario).ToList();

            if (LstIdsInv.Count == 0)
            {
                return ret;
            }



            InvService InvServ = new InvService();

            // Full inventory data, including depreciation, is loaded as of DataAmort for the
            // selected ids only.
            List<CInventario> LstInv = InvServ.CarregaInventario(true, DataAmort, false, false, false, LstIdsInv);
            Dictionary<int, CInventario> DcInv = InvServ.ConverteParaDicionario(LstInv);

            // The valid accounts are those returned by GetContas for DataAmort's year. The class
            // text from the row must equal one of their keys exactly.
            Dictionary<string, ContasPOC> DcClPatrim = GetContas(DataAmort.Year, 2, "42", true);

            MapasService M = new MapasService();
            // The month before DataAmort is checked, and the year rolls back with it. For example,
            // DataAmort in January 2019 checks December 2018.
            DateTime DataValidar = DataAmort.AddMonths(-1);
            foreach (DataRow Linha in RowsFiltro)
            {
                int IdInv = Linha.Try(I_Inventario.Columns.Pk_Inventario, 0);
                int NumInv = Linha.Try(I_Inventario.Columns.NumInventario, 0);
                string ClPatrim = Linha.Try(I_Inventario.Columns.ClassificacaoPatrimonial, "");

                if (DcInv.ContainsKey(IdInv))
                {
                    CInventario Inv = DcInv[IdInv];


                    // Items dated after DataAmort are skipped.
                    if (Inv.Data.ToDate() <= DataAmort)
                    {
                        //verifica se tem amortizações

                        if (Inv.LstAmortizacao != null)
                        {
                            int AnoAValidar = DataValidar.Year;

                            var Am = Inv.LstAmortizacao.FindAll(x => x.Data.Year == AnoAValidar && x.Data.Month == DataValidar.Month).LastOrDefault();

                            // Items with no entry for that month, or with a zero value, are not
                            // flagged.
                            if (Am != null && Am.ValorAmortizacao != 0.0)
                            {
                                // The message includes DataAmort's year, and each id is reported
                                // at most once.
                                if (!DcClPatrim.ContainsKey(ClPatrim) && !ret.ContainsKey(IdInv))
                                {
                                    ret.Add(IdInv, "NºInv " + NumInv + ", tem a cl. patrimonial: " + ClPatrim + " inválida para " + DataAmort.Year);
                                }
                            }


                        }

                    }
                }
            }



            return ret;
        }
    }

}
