/*
 * Reads and writes incidents on inventory items, together with their notes, their forwarding to
 * another manager and the date windows of that forwarding, plus maintenance plans with their
 * interventions, linked items and attachments, all in the InvBD database. Reads build a statement
 * with the DB.Select builder or by string concatenation, run it, and turn each DataRow into a
 * model object using Row.Try defaults. Saves load an I_ record by key, copy the model's fields,
 * call Save with the user name and copy the resulting key back onto the model. GetOcorrencias
 * first computes forwarding windows, then builds the filtered query with them, then drops rows
 * outside those windows in memory. Plan and intervention saves reconcile their link tables by
 * deleting links missing from the given list and inserting the ones not yet stored.
 */
using Dradetix.Models;
using InvDAL.DAL;
using InvDAL.Dto;
using InovarMais.Core;
using InovarMais.Core.Extensions.Collections;
using InovarMais.Core.Extensions.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace Dradetix.Services
{
    public partial class OcorrenciasService
    {
        #region Métodos Privados
        /// <summary>
        /// Builds and runs the incident list query for GetOcorrencias. Every condition is appended
        /// to sWhere with a leading "AND ", and the first one is stripped before WHERE is added, so
        /// conditions can be appended in any order. DcIdRespDatasEnc supplies the ids of managers
        /// who forwarded incidents to Filtro.FkResponsavel; only its keys are used here, its dates
        /// are checked later by the caller.
        /// </summary>
        private DataTable BuildDataTableOcorrencias(Dradetix.Models.Ocorrencias.FiltroPesquisa Filtro, Dictionary<int, Tuple<DateTime, DateTime>> DcIdRespDatasEnc, int IdUtilizador)
        {
            var sTop = "";
            var sWhere = "";
            // A positive RegistosPorPagina becomes a TOP prefix written in front of the first
            // select column; 20 gives "TOP 20 " before the incident columns, while null or 0
            // returns every matching row.
            if (Filtro != null && Filtro.RegistosPorPagina != null && Filtro.RegistosPorPagina > 0)
            {
                sTop = "TOP " + Filtro.RegistosPorPagina + " ";
            }
            if (Filtro != null)
            {
                // DataInferiorDesde keeps only incidents dated strictly before that moment; the
                // value is written as a literal with milliseconds, so a row exactly at the
                // boundary is excluded.
                if (Filtro.DataInferiorDesde != null)
                {
                    System.DateTime DataDesde = System.Convert.ToDateTime(Filtro.DataInferiorDesde);
                    sWhere += "AND " + I_Ocorrencia.DataColumn.QualifiedName + " <'" + DataDesde.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' ";
                }
            }
            if (Filtro != null && !string.IsNullOrEmpty(Filtro.TextoProcura))
            {
                // A search text made only of digits, short enough for a number, is read as an
                // inventory number, but only when no number range was given. In that case it does not also filter the description.
                if (Filtro.TextoProcura.IsDigit() && int.TryParse(Filtro.TextoProcura, out int NumProcura) && Filtro.NinvInicial == null && Filtro.NinvFinal == null)
                {
                    // Setting NinvInicial here is what turns the text into an exact number match:
                    // GetIntervaloNumInventario below then returns one value. For example "1234"
                    // gives NumInventario = 1234, while "12a" or a digit string too long for int
                    // goes to the description LIKE instead.
                    Filtro.NinvInicial = NumProcura;
                }
                else
                {

                    // @TextoProcura is bound at the end as the search text wrapped in %, so this
                    // is a contains match on the description.
                    sWhere += "AND " + I_Ocorrencia.DescricaoColumn.QualifiedName + " like @TextoProcura ";
                }
            }
            // Left joins keep incidents that have no item, no forwarding row, or an item with no
            // building, floor or room; those columns are then read with defaults later. The inner
            // join on I_Estado drops any incident whose state id matches no state row. WHERE and
            // ORDER BY are appended to the built text afterwards, so it must come out of
            // BuildSqlStatement without a WHERE of its own.
            string sql = DB.Select(new string[] {sTop + " " +Tables.I_Ocorrencia+".*",
                                                 I_Inventario.Columns.NumInventario,
                                                 I_Estado.Columns.Sigla,
                                                 I_Estado.DescricaoColumn.QualifiedName+" AS DescEstado",
                                                 I_Inventario.Columns.Fk_Responsavel,
                                                 I_Inventario.FK_EdificioColumn.QualifiedName,
                                                 I_Edificio.Fk_EntidadeColumn.QualifiedName,
                                                 I_Edificio.DescricaoColumn.QualifiedName+" AS NomeEdificio",
                                                 I_Piso.DescricaoColumn.QualifiedName+" AS NomePiso",
                                                 I_Sala.DescricaoColumn.QualifiedName+" AS NomeSala",
                                                 I_Inventario.FK_PisoColumn.QualifiedName,
                                                 I_Inventario.FK_SalaColumn.QualifiedName,
                                                 I_OcorrenciaGestor.Columns.Fk_Gestor
            }).From(I_Ocorrencia.Schema)
                              .LeftOuterJoin(I_Inventario.Pk_InventarioColumn, I_Ocorrencia.FK_InventarioColumn)
                              .LeftOuterJoin(I_OcorrenciaGestor.Fk_OcorrenciaColumn, I_Ocorrencia.PK_OcorrenciaColumn)
                              .LeftOuterJoin(I_Edificio.PK_EdificioColumn, I_Inventario.FK_EdificioColumn)
                              .LeftOuterJoin(I_Piso.PK_PisoColumn, I_Inventario.FK_PisoColumn)
                              .LeftOuterJoin(I_Sala.PK_SalaColumn, I_Inventario.FK_SalaColumn)
                              .InnerJoin(I_Estado.PK_EstadoColumn, I_Ocorrencia.Fk_EstadoColumn)
                              .BuildSqlStatement();
            // Id-to-name map of all responsibles, used to turn the free Gestor text into ids
            // before the query runs, because the SQL here matches managers by id only.
            Dictionary<int, string> DicIdGestorNome = new InvDAL.DAL.InventarioService().DevDcIdResponsavelNome();
           
            if (Filtro != null)
            {
                // The Gestor text applies only when no FkResponsavel is given. Names are matched
                // in memory by case-insensitive substring: "ana" selects every id whose
                // upper-cased name contains "ANA". If no name matches, no manager clause is added
                // and the rows are narrowed by name later in GetOcorrencias.
                if (Filtro.FkResponsavel == null && !string.IsNullOrEmpty(Filtro.Gestor))
                {
                    string FiltroGestor = Filtro.Gestor.ToUpper();
                    List<int> LstIdGestorEncontrados = DicIdGestorNome.Where(x => x.Value.ToUpper().Contains(FiltroGestor)).Select(y => y.Key).ToList();
                    if (LstIdGestorEncontrados.Count > 0)
                    {
                        // A matching id may be either the item's responsible or the manager the
                        // incident was forwarded to in I_OcorrenciaGestor; both sides test the
                        // same id list.
                        string sComplementoGestorOcorrencia = " OR " + I_OcorrenciaGestor.Fk_GestorColumn.QualifiedName + " IN " + Utils.BuildIN(LstIdGestorEncontrados) + " ";
                        sWhere += "AND (" + I_Inventario.Columns.Fk_Responsavel + " IN " + Utils.BuildIN(LstIdGestorEncontrados) + sComplementoGestorOcorrencia + ") ";
                    }
                }
                // With a responsible chosen, an incident is listed if its item belongs to that
                // responsible or to any manager who forwarded to them, or the given user created
                // it, or it was forwarded to that responsible. Example: FkResponsavel 7 with
                // forwardings from 3 and 5 gives Fk_Responsavel in an IN list of 3, 5 and 7, OR
                // CreatedByIdUtilizador = IdUtilizador, OR Fk_Gestor = 7.
                if (Filtro.FkResponsavel != null)
                {
                    List<int> Lstids = DcIdRespDatasEnc.Keys.ToList();
                    Lstids.Add((int)Filtro.FkResponsavel);
                    string sComplementoOcorrenciasAEncaminhar = " OR " + I_OcorrenciaGestor.Fk_GestorColumn.QualifiedName + "="+Filtro.FkResponsavel+" ";
                    sWhere += "AND (" + I_Inventario.Columns.Fk_Responsavel + " IN " + Utils.BuildIN(Lstids) + " OR " + I_Ocorrencia.Columns.CreatedByIdUtilizador + "=" + IdUtilizador + sComplementoOcorrenciasAEncaminhar + ") ";
                }             
                // A null or zero IdEstado means every state.
                if (Filtro.IdEstado != null && Filtro.IdEstado > 0)
                {
                    sWhere += "AND " + I_Estado.PK_EstadoColumn.QualifiedName + " = " + Filtro.IdEstado + " ";
                }
                // One bound gives an exact match and two give an inclusive BETWEEN of the smaller
                // and larger, so bounds work in either order: NinvInicial 50 with NinvFinal 10
                // becomes BETWEEN 10 AND 50. When only NinvFinal is set, it alone is the exact
                // number.
                List<int> LstIntervaloNumInv = GetIntervaloNumInventario(Filtro);
                if (LstIntervaloNumInv.Count == 1)
                {
                    sWhere += "AND " + I_Inventario.NumInventarioColumn.QualifiedName + " = " + LstIntervaloNumInv.First() + " ";
                }
                if (LstIntervaloNumInv.Count == 2)
                {
                    sWhere += "AND " + I_Inventario.NumInventarioColumn.QualifiedName + " BETWEEN " + LstIntervaloNumInv.Min() + " AND " + LstIntervaloNumInv.Max() + " ";
                }
                // Dates compare by day: DATEADD(dd, 0, DATEDIFF(dd, 0, col)) drops the time of
                // day, and the bounds are written as yyyyMMdd literals. One valid date matches
                // that day only; two give an inclusive day range in either order.
                List<DateTime> LstIntervaloDatas = GetIntervaloDatas(Filtro);
                if (LstIntervaloDatas.Count == 1)
                {
                    sWhere += "AND DATEADD(dd, 0, DATEDIFF(dd, 0, " + I_Ocorrencia.DataColumn.QualifiedName + ")) ='" + LstIntervaloDatas[0].ToString("yyyyMMdd") + "' ";
                }
                if (LstIntervaloDatas.Count == 2)
                {
                    string DataInicial = LstIntervaloDatas.Min().ToString("yyyyMMdd");
                    string DataFinal = LstIntervaloDatas.Max().ToString("yyyyMMdd");
                    sWhere += "AND DATEADD(dd, 0, DATEDIFF(dd, 0, " + I_Ocorrencia.DataColumn.QualifiedName + ")) BETWEEN '" + DataInicial + "' AND '" + DataFinal + "' ";
                }              
                // One @Local parameter is used three times, so a location text matches if it
                // appears in the building, floor or room description.
                if (!string.IsNullOrEmpty(Filtro.Local))
                {
                    sWhere += "AND (" + I_Edificio.DescricaoColumn.QualifiedName + " LIKE @Local "+
                                 " OR " + I_Piso.DescricaoColumn.QualifiedName + " LIKE @Local "+
                                 " OR " + I_Sala.DescricaoColumn.QualifiedName + " LIKE @Local ) ";
                }
            }
            // sWhere is empty only when no condition was added; otherwise the leading "AND" of the
            // first condition is removed, and the space left behind sits after WHERE.
            if (sWhere != "")
            {
                if (sWhere.StartsWith("AND"))
                { sWhere = sWhere.Remove(0, 3); }
                sql += " WHERE " + sWhere + " ";
            }
            // Newest incidents first, so with a TOP prefix the most recent ones are the ones kept.
            sql += "ORDER BY " + I_Ocorrencia.DataColumn.QualifiedName + " DESC";
            // Both parameters are passed on every call, each wrapped in %; each is referenced by
            // the SQL only when its condition above was added.
            return SQL.Q(SQL.InvBD, sql,
                                      SQL.Parameter("TextoProcura", "%" + Filtro.TextoProcura + "%"),
                                      SQL.Parameter("Local", "%" + Filtro.Local + "%"));
        }
        /// <summary>
        /// Maps each manager who forwarded incidents to FkResponsavel onto one date window: the
        /// earliest start date and the latest end date of all that manager's forwardings. Two
        /// forwardings from manager 3 spanning day 1 to day 5 and day 10 to day 20 give the single
        /// window day 1 to day 20, so the gap between them counts as covered.
        /// </summary>
        private Dictionary<int,Tuple<DateTime,DateTime>> GetDicIdRespDatasEncaminhamento(int FkResponsavel)
        {
            Dictionary<int, Tuple<DateTime, DateTime>> DcIdRespEncaminhamento = new Dictionary<int, Tuple<DateTime, DateTime>>();
            List<Models.Encaminhamento> LstEncaminhamentoEncampanhar = GetEncaminhamentosParaEsteResponsavel(FkResponsavel);
            foreach (Models.Encaminhamento Enc in LstEncaminhamentoEncampanhar)
            {
                // Each source manager is handled once, at its first forwarding in the list; its
                // later forwardings are already included by that FindAll.
                if (!DcIdRespEncaminhamento.ContainsKey(Enc.FkResponsavel))
                {
                    List<Models.Encaminhamento> Lst = LstEncaminhamentoEncampanhar.FindAll(x => x.FkResponsavel == Enc.FkResponsavel);
                    // Both ends are cut to midnight, so GetOcorrencias compares the window by day
                    // against the incident's date.
                    DateTime LimiteEncaminhamentoMin = Lst.Min(x => x.DataInicio).Date;
                    DateTime LimiteEncaminhamentoMax = Lst.Max(x => x.DataFim).Date;
                    DcIdRespEncaminhamento.Add(Enc.FkResponsavel, Tuple.Create(LimiteEncaminhamentoMin, LimiteEncaminhamentoMax));
                }
            }
            return DcIdRespEncaminhamento;
        }
        /// <summary>
        /// Returns zero, one or two inventory numbers: NinvInicial first when set, then NinvFinal.
        /// Callers read a count of 1 as an exact match and 2 as a range; a null filter gives an
        /// empty list and so no condition.
        /// </summary>
        private List<int> GetIntervaloNumInventario(Dradetix.Models.Ocorrencias.FiltroPesquisa Filtro)
        {
            List<int> ret = new List<int>();
            if (Filtro == null)
            {
                return ret;
            }
            if (Filtro.NinvInicial != null)
            {
                ret.Add((int)Filtro.NinvInicial);
            }
            if (Filtro.NinvFinal != null)
            {
                ret.Add((int)Filtro.NinvFinal);
            }
            return ret;
        }
        /// <summary>
        /// Returns the valid start and end dates of the filter in that order, zero to two of them.
        /// A string that fails Utils.CheckDataFormatYYYY_MM_dd is dropped without error, which
        /// turns a range with one bad end into a single-day match.
        /// </summary>
        private List<DateTime> GetIntervaloDatas(Dradetix.Models.Ocorrencias.FiltroPesquisa Filtro)
        {
            List<DateTime> ret = new List<DateTime>();
            if (Filtro == null)
            {
                return ret;
            }
            // Each string is parsed only after its format check passes, so getDataFromYYYY_MM_dd
            // only receives strings in the checked form.
            if (Filtro.DataInicialStr != null && Utils.CheckDataFormatYYYY_MM_dd(Filtro.DataInicialStr))
            {
                ret.Add(Utils.getDataFromYYYY_MM_dd(Filtro.DataInicialStr));
            }
            if (Filtro.DataFinalStr != null && Utils.CheckDataFormatYYYY_MM_dd(Filtro.DataFinalStr))
            {
                ret.Add(Utils.getDataFromYYYY_MM_dd(Filtro.DataFinalStr));
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// Lists incidents for the search screen. Forwarding windows are computed first because the
        /// query needs their manager ids and the row loop needs their dates. Each row is then
        /// checked against those windows and the Gestor text, given names and a location text, and
        /// the result is sorted newest first.
        /// </summary>
        public List<Dradetix.Models.Ocorrencias> GetOcorrencias(Dradetix.Models.Ocorrencias.FiltroPesquisa Filtro, int IdUtilizador) 
        {
            List<Dradetix.Models.Ocorrencias> LstOcorr = new List<Ocorrencias>();
            // Stays empty when no responsible is chosen, so every window lookup in the loop below
            // finds nothing.
            Dictionary<int, Tuple<DateTime,DateTime>> DcIdRespDatasEncaminhamento = new Dictionary<int,Tuple<DateTime,DateTime>>();
            if (Filtro.FkResponsavel != null)
            {
                DcIdRespDatasEncaminhamento = GetDicIdRespDatasEncaminhamento((int)Filtro.FkResponsavel);
            }
            DataTable Dt = BuildDataTableOcorrencias(Filtro, DcIdRespDatasEncaminhamento,IdUtilizador);
            Dictionary<int, string> DicIdGestorNome = new InvDAL.DAL.InventarioService().DevDcIdResponsavelNome();
            MapasService ServiceMapa = new MapasService();
            Dictionary<int, string> DicIdEntidadesNome = ServiceMapa.DevDcNomesEntidades();

            // One extra query for all listed incidents gives, for each, the destination of a
            // forwarding made by its item's responsible; it is used below only when the incident
            // has no I_OcorrenciaGestor row.
            List<int> LstFkOcorrencia = Dt.ColumnAsList<int>(I_Ocorrencia.Columns.PK_Ocorrencia);
            Dictionary<int, int> DcIdOcorrFkGestorEnc = GetDicPkOcorrenciaFkGestorDestino(LstFkOcorrencia);
            foreach (DataRow Row in Dt.Rows)
            {
                DateTime Data = Row.Try(I_Ocorrencia.Columns.Data, DateTime.MinValue);
                int PkOcorrencia = Row.Try(I_Ocorrencia.Columns.PK_Ocorrencia, 0);
                int IdInv = Row.Try(I_Ocorrencia.Columns.FK_Inventario, 0);
                string Descricao = Row.Try(I_Ocorrencia.Columns.Descricao, "");
                int IdEstado = Row.Try(I_Ocorrencia.Columns.Fk_Estado, 0);
                int NumInv = Row.Try(I_Inventario.Columns.NumInventario, 0);
                string SiglaEstado = Row.Try(I_Estado.Columns.Sigla, "");
                int IdGestor = Row.Try(I_Inventario.Columns.Fk_Responsavel, 0);
                // The default 0 covers an incident for which the left join found no
                // I_OcorrenciaGestor row.
                int IdGestorEncaminhado = Row.Try(I_OcorrenciaGestor.Columns.Fk_Gestor, 0);   
                string DescEstado = Row.Try("DescEstado","");
                string NomeExiste = "";
                if (Filtro != null)
                {
                    if (Filtro.FkResponsavel != null)
                    {
                        DateTime DataGestorUltimoEncaminhamento = DateTime.MinValue;
                        DateTime DataGestorPrimeiroEncaminhamento = DateTime.MinValue;
                        // If the incident was forwarded to a manager who has a window towards the
                        // chosen responsible, it is shown only when its day lies inside that
                        // window and the window has not ended before today. A window of day 1 to
                        // day 20 with today on day 25 hides the incident even if it is dated day
                        // 10; on day 20 itself it is still shown.
                        if (DcIdRespDatasEncaminhamento.ContainsKey(IdGestorEncaminhado))
                        {
                            Tuple<DateTime, DateTime> datas = DcIdRespDatasEncaminhamento[IdGestorEncaminhado];
                            DataGestorPrimeiroEncaminhamento = datas.Item1;
                            DataGestorUltimoEncaminhamento = datas.Item2;
                            if (Data.Date < DataGestorPrimeiroEncaminhamento || Data.Date > DataGestorUltimoEncaminhamento || DateTime.Today > DataGestorUltimoEncaminhamento)
                            {
                                continue;
                            }
                        }                       
                        // When the incident is not forwarded to the chosen responsible itself, the
                        // item's responsible gets the same window test; items owned by the chosen
                        // responsible skip that test.
                        if (Filtro.FkResponsavel != IdGestorEncaminhado)
                        {
                            if (Filtro.FkResponsavel != IdGestor && DcIdRespDatasEncaminhamento.ContainsKey(IdGestor))
                            {
                                Tuple<DateTime, DateTime> datas = DcIdRespDatasEncaminhamento[IdGestor];
                                DataGestorPrimeiroEncaminhamento = datas.Item1;
                                DataGestorUltimoEncaminhamento = datas.Item2;
                                if (Data.Date < DataGestorPrimeiroEncaminhamento || Data.Date > DataGestorUltimoEncaminhamento || DateTime.Today > DataGestorUltimoEncaminhamento)
                                {
                                    continue;
                                }
                            }
                        }
                    }
                }
                // NomeExiste is the name of the item's responsible, or empty when that id has no
                // entry in the map.
                int IdRespInv = IdGestor;
                if (DicIdGestorNome.ContainsKey(IdRespInv))
                {
                    NomeExiste = DicIdGestorNome[IdRespInv];
                }
                // Second pass of the Gestor text, on the item's responsible name only: with Gestor
                // set, an incident whose item's responsible name does not contain the text,
                // case-insensitively, is left out, and so is one whose name is empty.
                if (Filtro == null || string.IsNullOrEmpty(Filtro.Gestor) || NomeExiste.ToUpper().Contains(Filtro.Gestor.ToUpper()))
                {
                    string NomeGestorEnc = "";
                    // Fallback for incidents without an I_OcorrenciaGestor row: the destination
                    // found through the forwardings of the item's responsible. The window checks
                    // above already ran on the value read from the row, before this replacement.
                    if (IdGestorEncaminhado==0 && DcIdOcorrFkGestorEnc.ContainsKey(PkOcorrencia))
                    {
                        IdGestorEncaminhado = DcIdOcorrFkGestorEnc[PkOcorrencia];
                    }
                    // A forwarded manager id with no name in the map gets an empty name, but its
                    // id is still passed to the model.
                    if (IdGestorEncaminhado>0 && DicIdGestorNome.ContainsKey(IdGestorEncaminhado))
                    {
                        NomeGestorEnc = DicIdGestorNome[IdGestorEncaminhado];
                    }
                    // The location text combines entity, building, floor and room names; the
                    // entity name is looked up in the MapasService map by the building's entity
                    // id, with an empty default.
                    int PkEntidade = Row.Try(I_Edificio.Columns.Fk_Entidade, 0);
                    string NomeEdific = Row.Try("NomeEdificio", "");
                    string NomeEntidade = DicIdEntidadesNome.Try(PkEntidade, "");
                    string NomePiso = Row.Try("NomePiso", "");
                    string NomeSala = Row.Try("NomeSala", "");                    
                    string NomeLocalizacao = DTOInventario.ControiNomeLocalizacao(NomeEntidade, NomeEdific, NomePiso, NomeSala);
                    LstOcorr.Add(new Ocorrencias(PkOcorrencia, Data, IdInv, NumInv, Descricao, NomeLocalizacao, IdEstado, SiglaEstado, IdRespInv, NomeExiste, IdGestorEncaminhado, DescEstado, NomeGestorEnc));
                }

            }
            
            // Sorted again by incident date, newest first, after the in-memory filtering.
            LstOcorr = LstOcorr.OrderByDescending(x => x.Data).ToList();
            return LstOcorr;
        }
        /// <summary>
        /// Notes of one incident, newest first. Every note carries the incident's current state
        /// sigla rather than a state of its own; the left join on I_Estado keeps the notes when the
        /// state id matches no row, and the sigla then takes its empty default.
        /// </summary>
        public List<Dradetix.Models.Ocorrencias.Detalhes> GetDetalhesOcorrencias(int FkOcorrencia)
        {
            List<Dradetix.Models.Ocorrencias.Detalhes> LstDetalhesOcorr = new List<Ocorrencias.Detalhes>();
            DataTable Dt = DB.Select(new string[] {Tables.I_DetalhesOcorrencia+".*",
                                                     I_Ocorrencia.Fk_EstadoColumn.QualifiedName,
                                                     I_Estado.SiglaColumn.QualifiedName})
                                                     .From(I_DetalhesOcorrencia.Schema)
                                                     .InnerJoin(I_Ocorrencia.PK_OcorrenciaColumn, I_DetalhesOcorrencia.FK_OcorrenciaColumn)
                                                     .LeftOuterJoin(I_Estado.PK_EstadoColumn, I_Ocorrencia.Fk_EstadoColumn)
                                                     .Where(I_DetalhesOcorrencia.Columns.FK_Ocorrencia).IsEqualTo(FkOcorrencia).ExecuteDataSet().Tables[0];
            foreach (DataRow Row in Dt.Rows)
            {
                DateTime DataDetalhe = Row.Try(I_DetalhesOcorrencia.Columns.DataHora, DateTime.MinValue);
                int PkDetalhe = Row.Try(I_DetalhesOcorrencia.Columns.PK_DetalhesOcorrencia, 0);
                string SiglaEstado = Row.Try(I_Estado.Columns.Sigla, "");
                string Asunto = Row.Try(I_DetalhesOcorrencia.Columns.Assunto,"");
                string Emissor = Row.Try(I_DetalhesOcorrencia.Columns.Emissor, "");
                string TextoNota = Row.Try(I_DetalhesOcorrencia.Columns.TextoNota, "");     
                LstDetalhesOcorr.Add(new Ocorrencias.Detalhes(PkDetalhe, FkOcorrencia, Emissor, DataDetalhe, Asunto, TextoNota, SiglaEstado));
            }
            LstDetalhesOcorr = LstDetalhesOcorr.OrderByDescending(x => x.Data).ToList();
            return LstDetalhesOcorr;
        }
        /// <summary>
        /// Incidents of one item, one entry per incident and note pair: the left join on
        /// I_DetalhesOcorrencia repeats an incident for each of its notes and keeps an incident
        /// with no notes as one entry whose detail key is 0.
        /// </summary>
        public List<Dradetix.Models.OcorrenciaDetalhes> GetOcorrenciasInv(int IdInventario)
        {
            List<Dradetix.Models.OcorrenciaDetalhes> LstOcorr = new List<OcorrenciaDetalhes>();

            DataTable Dt = DB.Select(new string[] {Tables.I_Ocorrencia+".*",
                                                    I_OcorrenciaGestor.Fk_GestorColumn.QualifiedName,
                                                     I_Inventario.Columns.NumInventario,
                                                     I_Estado.Columns.Sigla,
                                                     I_Inventario.Columns.Fk_Responsavel,

                                                     I_DetalhesOcorrencia.AssuntoColumn.QualifiedName,
                                                     I_DetalhesOcorrencia.DataHoraColumn.QualifiedName,
                                                     I_DetalhesOcorrencia.EmissorColumn.QualifiedName,
                                                     I_DetalhesOcorrencia.PK_DetalhesOcorrenciaColumn.QualifiedName,
                                                     I_DetalhesOcorrencia.TextoNotaColumn.QualifiedName,                           
                                                     
                                                     I_Inventario.Columns.FK_Edificio,
                                                     I_Inventario.Columns.FK_Piso,
                                                     I_Inventario.Columns.FK_Sala,
                                                     I_Estado.DescricaoColumn.QualifiedName+" AS DescEstado"
            })
                                         .From(I_Ocorrencia.Schema)
                                         .InnerJoin(I_Inventario.Pk_InventarioColumn, I_Ocorrencia.FK_InventarioColumn)
                                         .InnerJoin(I_Estado.PK_EstadoColumn, I_Ocorrencia.Fk_EstadoColumn)
                                         .LeftOuterJoin(I_DetalhesOcorrencia.FK_OcorrenciaColumn, I_Ocorrencia.PK_OcorrenciaColumn)
                                         .LeftOuterJoin(I_OcorrenciaGestor.Fk_OcorrenciaColumn, I_Ocorrencia.PK_OcorrenciaColumn)                                    
                                         .Where(I_Ocorrencia.Columns.FK_Inventario).IsEqualTo(IdInventario).ExecuteDataSet().Tables[0];
            // One service instance serves all name lookups in the loop; a forwarded manager's name
            // costs one lookup call per row that has one.
            InvDAL.DAL.InventarioService ServiceInventario = new InvDAL.DAL.InventarioService();  
            string NomeGestor = "";
            bool DevSolNomeGestorResp = false;

            string NomeGestorEncaminhado = "";
            string NomeLocalizacao = "";
            foreach (DataRow Row in Dt.Rows)
            {
                DateTime data = Row.Try(I_Ocorrencia.Columns.Data, DateTime.MinValue);
                int PkOcorrencia = Row.Try(I_Ocorrencia.Columns.PK_Ocorrencia, 0);
                int FkInv = Row.Try(I_Ocorrencia.Columns.FK_Inventario, 0);
                string Descricao = Row.Try(I_Ocorrencia.Columns.Descricao, "");
                int Fk_Estado = Row.Try(I_Ocorrencia.Columns.Fk_Estado, 0);
                int Ninv = Row.Try(I_Inventario.Columns.NumInventario, 0);
                string sigla = Row.Try(I_Estado.Columns.Sigla, "");
                int Fk_Resp = Row.Try(I_Inventario.Columns.Fk_Responsavel, 0);
                int FkEdific = Row.Try(I_Inventario.Columns.FK_Edificio, 0);
                int FkPiso = Row.Try(I_Inventario.Columns.FK_Piso, 0);
                int FkSala = Row.Try(I_Inventario.Columns.FK_Sala, 0);
                int FkGestor = Row.Try(I_OcorrenciaGestor.Columns.Fk_Gestor, 0);
                string DescEstado = Row.Try("DescEstado", "");
                int PkDetalheOcorr = Row.Try(I_DetalhesOcorrencia.Columns.PK_DetalhesOcorrencia, 0);
                string Emissor = Row.Try(I_DetalhesOcorrencia.Columns.Emissor, "");
                // A note-less incident takes its own date as the detail date, so it still sorts by
                // when it happened.
                DateTime DataDetalhe = Row.Try(I_DetalhesOcorrencia.Columns.DataHora, data);
                string Assunto = Row.Try(I_DetalhesOcorrencia.Columns.Assunto, "");
                string TextoNota = Row.Try(I_DetalhesOcorrencia.Columns.TextoNota, "");
                // The item's manager and location are looked up only once, from the first row, and
                // then reused on every row: all rows share the same item. The forwarded manager is
                // each incident's own.
                NomeGestorEncaminhado = FkGestor > 0 ? ServiceInventario.DevolveNomeResponsavel(FkGestor) : "";
                if (DevSolNomeGestorResp == false)
                {
                    DevSolNomeGestorResp = true;                  
                    int IdRespInv = Fk_Resp;
                    NomeGestor = ServiceInventario.DevolveNomeResponsavel(IdRespInv);
                    string NomePiso = ServiceInventario.DevolveNomePiso(FkPiso);
                    string NomeSala = ServiceInventario.DevolveNomeSala(FkSala);
                    // The building is loaded by key and its entity by the building's Fk_Entidade,
                    // giving the entity and building names for the location text.
                    I_Edificio Edificio = new I_Edificio(FkEdific);
                    I_Entidade ent = new I_Entidade(Edificio.Fk_Entidade);
                    NomeLocalizacao = DTOInventario.ControiNomeLocalizacao(ent.NomeEntidade, Edificio.Descricao, NomePiso, NomeSala);
                }
                Dradetix.Models.Ocorrencias Ocor = new Ocorrencias(PkOcorrencia, data, FkInv, Ninv, Descricao, NomeLocalizacao, Fk_Estado, sigla, Fk_Resp, NomeGestor, FkGestor, DescEstado, NomeGestorEncaminhado);
                Ocorrencias.Detalhes Det = new Ocorrencias.Detalhes(PkDetalheOcorr, PkOcorrencia, Emissor, DataDetalhe, Assunto, TextoNota, sigla);
                LstOcorr.Add(new OcorrenciaDetalhes(Ocor, Det));
            }
            // Ordering by note date interleaves the notes of different incidents by time rather
            // than grouping them per incident.
            LstOcorr = LstOcorr.OrderByDescending(x => x.Detalhe.Data).ToList();
            return LstOcorr;
        }
        /// <summary>
        /// Loads one incident with its item, state and forwarded manager, and resolves the names
        /// and location text with separate lookups. Returns null when no incident has that key. An
        /// incident without an item reads 0 for the item fields, and those zero ids are still
        /// passed to the name and location lookups.
        /// </summary>
        public Dradetix.Models.Ocorrencias GetOcorrencia(int IdOcorrencia)
        {
            DataTable Dt = DB.Select(new string[] {Tables.I_Ocorrencia+".*",
                                                     I_OcorrenciaGestor.Fk_GestorColumn.QualifiedName,
                                                     I_Inventario.Columns.NumInventario,
                                                     I_Estado.Columns.Sigla,
                                                     I_Inventario.Columns.Fk_Responsavel,
                                                     I_Inventario.Columns.FK_Edificio,
                                                     I_Inventario.Columns.FK_Piso,
                                                     I_Inventario.Columns.FK_Sala,
                                                     I_Estado.DescricaoColumn.QualifiedName+" AS DescEstado"
                                                     })
                                        .From(I_Ocorrencia.Schema)
                                        .LeftOuterJoin(I_Inventario.Pk_InventarioColumn, I_Ocorrencia.FK_InventarioColumn)
                                        .InnerJoin(I_Estado.PK_EstadoColumn, I_Ocorrencia.Fk_EstadoColumn)
                                        .LeftOuterJoin(I_OcorrenciaGestor.Fk_OcorrenciaColumn, I_Ocorrencia.PK_OcorrenciaColumn)
                                        .Where(I_Ocorrencia.Columns.PK_Ocorrencia).IsEqualTo(IdOcorrencia).ExecuteDataSet().Tables[0];
            InvDAL.DAL.InventarioService ServiceInventario = new InvDAL.DAL.InventarioService();
            if (Dt.Rows.Count == 0)
            {
                return null;
            }
           
            // Only the first row is used; if the incident had more than one I_OcorrenciaGestor
            // row, the other forwarded managers are ignored.
            DataRow Row = Dt.Rows[0];
                DateTime data = Row.Try(I_Ocorrencia.Columns.Data, DateTime.MinValue);
                int FkInv = Row.Try(I_Ocorrencia.Columns.FK_Inventario, 0);
                string Descricao = Row.Try(I_Ocorrencia.Columns.Descricao, "");
                int Fk_Estado = Row.Try(I_Ocorrencia.Columns.Fk_Estado, 0);
                int Ninv = Row.Try(I_Inventario.Columns.NumInventario, 0);
                string sigla = Row.Try(I_Estado.Columns.Sigla, "");
                int Fk_Resp = Row.Try(I_Inventario.Columns.Fk_Responsavel, 0);
                int FkEdific = Row.Try(I_Inventario.Columns.FK_Edificio, 0);
                int FkPiso = Row.Try(I_Inventario.Columns.FK_Piso, 0);
                int FkSala = Row.Try(I_Inventario.Columns.FK_Sala, 0);
                int FkGestor = Row.Try(I_OcorrenciaGestor.Columns.Fk_Gestor, 0);
                string DescEstado = Row.Try("DescEstado", "");
                
                int IdRespInv = Fk_Resp;
                string NomeGestorEncaminhado = "";
                if (FkGestor > 0)
                {
                    NomeGestorEncaminhado = ServiceInventario.DevolveNomeResponsavel(FkGestor);
                }
                string NomeGestor = ServiceInventario.DevolveNomeResponsavel(IdRespInv);
                string NomePiso = ServiceInventario.DevolveNomePiso(FkPiso);
                string NomeSala = ServiceInventario.DevolveNomeSala(FkSala);
                I_Edificio Edificio = new I_Edificio(FkEdific);
                I_Entidade ent = new I_Entidade(Edificio.Fk_Entidade);
                string NomeLocalizacao = DTOInventario.ControiNomeLocalizacao(ent.NomeEntidade, Edificio.Descricao, NomePiso, NomeSala);
                return new Ocorrencias(IdOcorrencia, data, FkInv, Ninv, Descricao, NomeLocalizacao, Fk_Estado, sigla, Fk_Resp, NomeGestor, FkGestor, DescEstado, NomeGestorEncaminhado);
        }
        /// <summary>
        /// Inserts or updates an incident from the model and returns its key. A first note is
        /// written when the incident has none, and a destination manager in FkGestorDestino is
        /// recorded and can move the incident to the state with sigla "RE".
        /// </summary>
        public int SaveOcorrencia(Dradetix.Models.Ocorrencias Info,string Utilizador, int CreatedByIdUtilizador, string NomeUtilizador)
        {
            I_Ocorrencia ocor = new I_Ocorrencia(Info.PkOcorrencia);
            // Read before the fields are overwritten, so the rule at the end tests the stored
            // state rather than the new one from Info.
            int IdEstadoAnterior = ocor.Fk_Estado;
            ocor.Data = Info.Data;
            ocor.FK_Inventario = Info.IdInv;
            ocor.Fk_Estado = Info.IdEstado;
            ocor.Descricao = Info.Descricao;            
            // The creator is recorded only on insert, so later updates keep the original creator.
            if (ocor.IsNew)
            {
                ocor.CreatedByIdUtilizador = CreatedByIdUtilizador;
            }
            ocor.Save(Utilizador);
            // Written back so the note and forwarding steps below, and the caller, use the real
            // key of a newly inserted incident.
            Info.PkOcorrencia = ocor.PK_Ocorrencia;
            // A first note is created only when the incident has none yet: the sender is
            // NomeUtilizador, the date is the incident date, the subject is the description and
            // the text is Info.Nota. Saving an incident that already has notes adds no note.
            if (new I_DetalhesOcorrencia(I_DetalhesOcorrencia.Columns.FK_Ocorrencia, Info.PkOcorrencia).IsNew) 
            { 
                Dradetix.Models.Ocorrencias.Detalhes DetOcorr = new Ocorrencias.Detalhes(0, ocor.PK_Ocorrencia,NomeUtilizador, ocor.Data, ocor.Descricao, Info.Nota, "");
                SaveDetalheOcorrencia(DetOcorr, Utilizador);
            }
            // A positive FkGestorDestino creates or updates the incident's forwarding row; 0 or
            // less leaves any existing row as it is.
            if (Info.FkGestorDestino > 0)
            {
                SaveOcorrenciaGestor(ocor.PK_Ocorrencia, Info.FkGestorDestino, Utilizador);
                // The state moves to "RE" only when the stored state before this save was 0 and a
                // state with that sigla exists; this costs a second Save and replaces the IdEstado
                // just written from Info.
                if (IdEstadoAnterior== 0)
                {
                    I_Estado Estado = new I_Estado(I_Estado.Columns.Sigla, "RE");
                    if (!Estado.IsNew && IdEstadoAnterior != Estado.PK_Estado)//No caso de existir estado
                    {
                        ocor.Fk_Estado = Estado.PK_Estado;
                        ocor.Save(Utilizador);
                    }
                }
            }
            return ocor.PK_Ocorrencia;
        }
        /// <summary>
        /// Inserts or updates one note by its key and writes the resulting key back onto Info, so a
        /// caller holding the object sees the key of a new note.
        /// </summary>
        public int SaveDetalheOcorrencia(Dradetix.Models.Ocorrencias.Detalhes Info, string Utilizador)
        {
            I_DetalhesOcorrencia Detoc = new I_DetalhesOcorrencia(Info.PkDetalhe);
            Detoc.Assunto = Info.Assunto;
            Detoc.DataHora = Info.Data;
            Detoc.Emissor = Info.Emissor;
            Detoc.FK_Ocorrencia = Info.FkOcorrencia;
            Detoc.TextoNota = Info.TextoNota;
            Detoc.Save(Utilizador);
            Info.PkDetalhe = Detoc.PK_DetalhesOcorrencia;
            return Detoc.PK_DetalhesOcorrencia;
        }
        /// <summary>
        /// Saves each note in list order through SaveDetalheOcorrencia, so each element gets its
        /// key back.
        /// </summary>
        public void SaveListaDetalheOcorrencia(List<Dradetix.Models.Ocorrencias.Detalhes> LstInfo, string Utilizador)
        {
            foreach (Dradetix.Models.Ocorrencias.Detalhes Det in LstInfo)
	        {
                SaveDetalheOcorrencia(Det, Utilizador);
	        }
        }
        /// <summary>
        /// Loads the row by incident id rather than by its own key, so an incident keeps one
        /// forwarding row that is updated when it is forwarded again instead of gaining another.
        /// </summary>
        public int SaveOcorrenciaGestor(int IdOcorrencia, int IdGestor, string Utilizador)
        {
            I_OcorrenciaGestor ocor = new I_OcorrenciaGestor(I_OcorrenciaGestor.Columns.Fk_Ocorrencia, IdOcorrencia);
            ocor.Fk_Ocorrencia = IdOcorrencia;
            ocor.Fk_Gestor = IdGestor;
            ocor.Save(Utilizador);
            return ocor.PK_OcorrenciaGestor;
        }
        /// <summary>
        /// Key of the forwarding row linking this incident to this manager, or 0 when there is
        /// none.
        /// </summary>
        public int GetPkOcorrenciaGestor(int IdOcorrencia, int IdGestor)
        {
            DataTable Dt = DB.Select(new string[]{I_OcorrenciaGestor.Columns.PK_OcorrenciaGestor
            }).From(I_OcorrenciaGestor.Schema).Where(I_OcorrenciaGestor.Columns.Fk_Ocorrencia).IsEqualTo(IdOcorrencia)
                               .And(I_OcorrenciaGestor.Columns.Fk_Gestor).IsEqualTo(IdGestor)
                              .ExecuteDataSet().Tables[0];
            if (Dt.Rows.Count == 0)
            {
                return 0;
            }
            return Dt.Rows[0].Try(I_OcorrenciaGestor.Columns.PK_OcorrenciaGestor, 0);
        }
        /// <summary>
        /// Key of the first forwarding row of the incident for any manager, or 0 when it has none.
        /// </summary>
        public int GetPkOcorrenciaGestor(int IdOcorrencia)
        {
            DataTable Dt = DB.Select(new string[]{I_OcorrenciaGestor.Columns.PK_OcorrenciaGestor
            }).From(I_OcorrenciaGestor.Schema).Where(I_OcorrenciaGestor.Columns.Fk_Ocorrencia).IsEqualTo(IdOcorrencia)
                              .ExecuteDataSet().Tables[0];
            if (Dt.Rows.Count == 0)
            {
                return 0;
            }
            return Dt.Rows[0].Try(I_OcorrenciaGestor.Columns.PK_OcorrenciaGestor, 0);
        }
        /// <summary>
        /// Ids of incidents forwarded to a manager through I_OcorrenciaGestor. Manager 0 returns an
        /// empty list without a query, and rows with an incident id of 0 or less are excluded.
        /// </summary>
        public List<int> GetLstPkOcorrenciaGestor(int IdGestor)
        {
            List<int> LstIds = new List<int>();
            if (IdGestor == 0) { return LstIds; }
            DataTable Dt = DB.Select(new string[] { I_OcorrenciaGestor.Columns.Fk_Ocorrencia
            }).From(I_OcorrenciaGestor.Schema).Where(I_OcorrenciaGestor.Columns.Fk_Gestor).IsEqualTo(IdGestor)
                                       .And(I_OcorrenciaGestor.Columns.Fk_Ocorrencia).IsGreaterThan(0)
                                       .ExecuteDataSet().Tables[0];
            foreach (DataRow Row in Dt.Rows)
            {
                LstIds.Add(Row.Try(I_OcorrenciaGestor.Columns.Fk_Ocorrencia, 0));
            }
            return LstIds;
        }
        /// <summary>
        /// All incident states, in the order the database returns them.
        /// </summary>
        public List<Dradetix.Models.EstadosOcorrencia> GetEstados()
        {
            List<Dradetix.Models.EstadosOcorrencia> LstEstados = new List<EstadosOcorrencia>();
            DataTable Dt = DB.Select().From(I_Estado.Schema).ExecuteDataSet().Tables[0];
            foreach (DataRow Row in Dt.Rows)
            {
                int IdEstado = Row.Try(I_Estado.Columns.PK_Estado, 0);
                string sigla = Row.Try(I_Estado.Columns.Sigla, "");
                string Desc = Row.Try(I_Estado.Columns.Descricao, "");
                LstEstados.Add(new EstadosOcorrencia(IdEstado, sigla, Desc));
            }
            return LstEstados;
        }
        /// <summary>
        /// Maintenance plans linked to one item. Each plan comes back with this item as its only
        /// item and number, even when the plan also covers other items.
        /// </summary>
        public List<Dradetix.Models.PlanoManutencao> GetPlanosManutencao(int IdInv)
        {
            List<Dradetix.Models.PlanoManutencao> LstPlanos = new List<PlanoManutencao>();
            // Last execution of the plan for this item: the latest date among the plan's
            // interventions that are linked to this same item. With no such intervention the
            // subselect gives NULL, read below as MinValue.
            string subSelectDataMaximaExecucao = "(SELECT MAX(I."+I_PlanoManutIntervencoes.Columns.Data+") FROM "+Tables.I_PlanoManutIntervencoes+" I"+
                                                  " INNER JOIN "+Tables.I_IntervencoesInventario+" II ON II."+I_IntervencoesInventario.Columns.Fk_PlanoManutIntervencoes+
                                                  "= I."+I_PlanoManutIntervencoes.Columns.PK_PlanoManutIntervencoes+
                                                  " WHERE I."+I_PlanoManutIntervencoes.Columns.FK_PlanoManutencao+"="+I_PlanoManutencao.PK_PlanoManutencaoColumn.QualifiedName+
                                                  " AND II."+I_IntervencoesInventario.Columns.Fk_Inventario+"="+IdInv+")";
            string sql = DB.Select(new string[]
                                                {Tables.I_PlanoManutencao+".*",
                                                 I_Responsavel.NomeColumn.QualifiedName,
                                                 I_Inventario.Columns.NumInventario,
                                                 I_Inventario.Fk_ResponsavelColumn.QualifiedName,
                                                 subSelectDataMaximaExecucao+" AS Execucao"}).From(I_PlanoManutencao.Schema)                          
                .InnerJoin(I_ManutencaoInventario.Fk_PlanoManutencaoColumn,I_PlanoManutencao.PK_PlanoManutencaoColumn)
                .InnerJoin(I_Inventario.Pk_InventarioColumn,I_ManutencaoInventario.Fk_InventarioColumn)
                .LeftOuterJoin(I_Responsavel.Pk_ResponsavelColumn,I_Inventario.Fk_ResponsavelColumn).BuildSqlStatement();
                      
                // The item id filters through the link table and is bound as @IdInv here, while
                // the subselect above carries it in its text.
                sql += "Where "+ I_ManutencaoInventario.Fk_InventarioColumn.QualifiedName + "=@IdInv ";

                DataTable Dt = SQL.Q(SQL.InvBD, sql, SQL.Parameter("IdInv",IdInv));
                foreach (DataRow Row in Dt.Rows)
                {
                    DateTime DataInicio = Row.Try(I_PlanoManutencao.Columns.DataInicio, DateTime.MinValue);
                    int PkPlano = Row.Try(I_PlanoManutencao.Columns.PK_PlanoManutencao, 0);
                    string Descricao = Row.Try(I_PlanoManutencao.Columns.Descricao, "");
                    int FkResponsavel = Row.Try(I_Inventario.Columns.Fk_Responsavel, 0);
                    string Titulo = Row.Try(I_PlanoManutencao.Columns.Titulo, "");
                    double Periodicidade = Row.Try(I_PlanoManutencao.Columns.Periodicidade, 0d);
                    string NomeResp = Row.Try(I_Responsavel.Columns.Nome, "");
                    // MinValue marks a plan with no execution for this item and becomes a null
                    // DataExecucao.
                    DateTime DataUltExecucao = Row.Try("Execucao", DateTime.MinValue);
                    DateTime? DataExecucao = DataUltExecucao;
                    if(DataUltExecucao==DateTime.MinValue){ DataExecucao = null;}
                    int NumInv = Row.Try(I_Inventario.Columns.NumInventario, 0);
                    bool bFinalizado = Row.Try(I_PlanoManutencao.Columns.Finalizado, false);
                    LstPlanos.Add(new PlanoManutencao(PkPlano, DataInicio, Periodicidade, NomeResp, Titulo, Descricao, IdInv, FkResponsavel, DataExecucao, NumInv.ToString(), new List<int>() { IdInv }, bFinalizado));
                }
            return LstPlanos;
        }
        /// <summary>
        /// Searches maintenance plans with filter rules like those of the incident search, merges
        /// the one-row-per-item results into one entry per plan, sorts by DataAviso, then applies
        /// DataInferiorDesde and the page size in memory.
        /// </summary>
        public List<Dradetix.Models.PlanoManutencao> GetPlanosManutencao(Dradetix.Models.PlanoManutencao.FiltroPesquisa Filtro)
        {
            List<Dradetix.Models.PlanoManutencao> LstPlanos = new List<PlanoManutencao>();
            string sWhere = "";
            string sTop = "";
            string FiltroGestorProcura = "";
            string FiltroTextoProcuraParaRet = "";
            // The text is copied to a local so the @TextoProcura parameter can be built even when
            // Filtro is null, in which case it becomes "%%".
            if (Filtro != null && !string.IsNullOrEmpty(Filtro.TextoProcura))
            {
                FiltroTextoProcuraParaRet = Filtro.TextoProcura;
                // Same rule as the incident search: a pure digit text with no number range becomes
                // an exact inventory number, anything else a description LIKE.
                if (Filtro.TextoProcura.IsDigit() && int.TryParse(Filtro.TextoProcura, out int NumProcura) && Filtro.NinvInicial == null && Filtro.NinvFinal == null)
                {
                    Filtro.NinvInicial = NumProcura;
                }
                else
                {
                    sWhere += "AND " + I_PlanoManutencao.DescricaoColumn.QualifiedName + " like @TextoProcura ";
                }
            }
            // sTop stays empty, so no limit is applied in SQL; paging happens after merging. The
            // subselect here takes the latest intervention date of the plan across all its items.
            // The inner joins return one row per plan and item and leave out plans with no items.
            string sqlFull = DB.Select(new string[] {sTop + " " + Tables.I_PlanoManutencao+".*",
                                                     I_Responsavel.NomeColumn.QualifiedName,
                                                     I_Inventario.Columns.NumInventario,
                                                     I_Inventario.Fk_ResponsavelColumn.QualifiedName,
                                                     I_ManutencaoInventario.Fk_InventarioColumn.QualifiedName, 
                                                     "(SELECT MAX(I."+I_PlanoManutIntervencoes.Columns.Data+") FROM "+Tables.I_PlanoManutIntervencoes+" I"+
                                                     " WHERE I."+I_PlanoManutIntervencoes.Columns.FK_PlanoManutencao+"="+I_PlanoManutencao.PK_PlanoManutencaoColumn.QualifiedName+") AS Execucao"}).From(I_PlanoManutencao.Schema)
                                                    .InnerJoin(I_ManutencaoInventario.Fk_PlanoManutencaoColumn, I_PlanoManutencao.PK_PlanoManutencaoColumn)
                                                    .InnerJoin(I_Inventario.Pk_InventarioColumn, I_ManutencaoInventario.Fk_InventarioColumn)
                                                    .LeftOuterJoin(I_Responsavel.Pk_ResponsavelColumn, I_Inventario.Fk_ResponsavelColumn)
                .BuildSqlStatement();
            if(Filtro!=null)
            {
                FiltroGestorProcura = Filtro.Gestor;
                // The plan filter's dates and numbers are copied into an incident filter so
                // GetIntervaloNumInventario and GetIntervaloDatas can be reused; NinvInicial
                // includes a value set from a numeric search text above.
                Dradetix.Models.Ocorrencias.FiltroPesquisa FiltroSimula = new Ocorrencias.FiltroPesquisa()
                {
                    DataInicialStr = Filtro.DataInicialStr,
                    DataFinalStr = Filtro.DataFinalStr,
                    Gestor = Filtro.Gestor,
                    NinvInicial = Filtro.NinvInicial,
                    NinvFinal = Filtro.NinvFinal
                };
                // Here the Gestor text is matched in SQL with LIKE on the responsible's name, not
                // through an id list as in the incident search.
                if (Filtro.FkResponsavel == null && !string.IsNullOrEmpty(Filtro.Gestor))
                {
                    sWhere += "AND " + I_Responsavel.NomeColumn.QualifiedName + " LIKE @FiltroGestor ";
                }
                // A chosen responsible must equal the item's responsible; forwardings play no part
                // for plans.
                if (Filtro.FkResponsavel != null)
                {
                    sWhere += "AND " + I_Inventario.Columns.Fk_Responsavel + " = " + Filtro.FkResponsavel + " ";
                }
                 List<int> LstIntervaloNumInv = GetIntervaloNumInventario(FiltroSimula);
                if (LstIntervaloNumInv.Count == 1)
                {
                    sWhere += "AND " + I_Inventario.NumInventarioColumn.QualifiedName + " = " + LstIntervaloNumInv.First() + " ";
                }
                if (LstIntervaloNumInv.Count == 2)
                {
                    sWhere += "AND " + I_Inventario.NumInventarioColumn.QualifiedName + " BETWEEN " + LstIntervaloNumInv.Min() + " AND " + LstIntervaloNumInv.Max() + " ";
                }
                List<DateTime> LstIntervaloDatas = GetIntervaloDatas(FiltroSimula);
                // The date filter applies to the plan's start date, compared by day as in the
                // incident query.
                if (LstIntervaloDatas.Count == 1)
                {
                    sWhere += "AND DATEADD(dd, 0, DATEDIFF(dd, 0, " + I_PlanoManutencao.DataInicioColumn.QualifiedName + ")) ='" + LstIntervaloDatas[0].ToString("yyyyMMdd") + "' ";
                }
                if (LstIntervaloDatas.Count == 2)
                {
                    string DataInicial = LstIntervaloDatas.Min().ToString("yyyyMMdd");
                    string DataFinal = LstIntervaloDatas.Max().ToString("yyyyMMdd");
                    sWhere += "AND DATEADD(dd, 0, DATEDIFF(dd, 0, " + I_PlanoManutencao.DataInicioColumn.QualifiedName + ")) BETWEEN '" + DataInicial + "' AND '" + DataFinal + "' ";
                }
            }
            if (sWhere != "")
            {
                if (sWhere.StartsWith("AND"))
                { sWhere = sWhere.Remove(0, 3); }
                sqlFull += " WHERE " + sWhere;
            }
            // Both parameters are bound from locals that are set even when Filtro is null.
            DataTable Dt = SQL.Q(SQL.InvBD, sqlFull,
                                      SQL.Parameter("TextoProcura", "%" + FiltroTextoProcuraParaRet + "%"),
                                      SQL.Parameter("FiltroGestor", "%" + FiltroGestorProcura + "%"));
            // Keyed by plan id so the several rows of a multi-item plan collapse into one entry.
            Dictionary<int, Models.PlanoManutencao> DcIdPlano = new Dictionary<int, PlanoManutencao>();
            foreach (DataRow Row in Dt.Rows)
            {
                int PkPlano = Row.Try(I_PlanoManutencao.Columns.PK_PlanoManutencao, 0);
                int IdResp = Row.Try(I_Inventario.Columns.Fk_Responsavel, 0);
                string NomeResp = Row.Try(I_Responsavel.Columns.Nome, "");
                int NumInv = Row.Try(I_Inventario.Columns.NumInventario, 0);
                string StrNumInv = NumInv.ToString();
                int Fk_Inventario = Row.Try(I_ManutencaoInventario.Columns.Fk_Inventario, 0);
                // The first row of a plan fills the entry with that row's item number, responsible
                // and item id.
                if (!DcIdPlano.ContainsKey(PkPlano))
                {
                    
                    DateTime DataInicio = Row.Try(I_PlanoManutencao.Columns.DataInicio, DateTime.MinValue);
                    string Descricao = Row.Try(I_PlanoManutencao.Columns.Descricao, "");
                    string sTitulo = Row.Try(I_PlanoManutencao.Columns.Titulo, "");
                    double fPeriodicidade = Row.Try(I_PlanoManutencao.Columns.Periodicidade, 0d);

                    DateTime DataUltExecucao = Row.Try("Execucao", DateTime.MinValue);
                   DateTime? DataExecucao = DataUltExecucao;
                   if (DataUltExecucao == DateTime.MinValue) { DataExecucao = null; }

                    bool bFinalizado = Row.Try(I_PlanoManutencao.Columns.Finalizado, false);
                    DcIdPlano.Add(PkPlano, new PlanoManutencao(PkPlano, DataInicio, fPeriodicidade, NomeResp, sTitulo, Descricao, Fk_Inventario, IdResp, DataExecucao, StrNumInv, new List<int>() { Fk_Inventario }, bFinalizado));
                }
                else 
                {
                    // Each further row of the same plan marks the number as "(Vários)" and adds
                    // its item id; the responsible name becomes "(Vários)" once two rows disagree.
                    // A plan on items of two different responsibles shows "(Vários)" in both
                    // fields, while one on two items of the same responsible keeps that name.
                    Models.PlanoManutencao Plano = DcIdPlano[PkPlano];
                    Plano.NumInventario = "(Vários)";
                    Plano.LstIdInventario.Add(Fk_Inventario);
                    if (Plano.Responsavel != "(Vários)" && Plano.Responsavel!=NomeResp)
                    {
                        Plano.Responsavel = "(Vários)"; //Se os planos têm bens de vários gestores
                    }
                }
            }
            LstPlanos = DcIdPlano.Values.ToList();
            LstPlanos =  LstPlanos.OrderBy(x=>x.DataAviso).ToList();  //Como lst está em memória faz-se a filtragem no C# atualmente a data não deve conferir por isso nao confere datatime
            if (Filtro != null)
            {
                // Keeps plans whose DataAviso is after the given moment; a plan exactly at it is
                // removed too.
                if (Filtro.DataInferiorDesde != null)
                {
                    System.DateTime DataDesde = System.Convert.ToDateTime(Filtro.DataInferiorDesde);
                    LstPlanos.RemoveAll(x=>x.DataAviso<=DataDesde);   
                }                
            }
            if (LstPlanos.Count > 0)
            {
                if (Filtro != null)
                {
                    // Paging keeps every plan up to the DataAviso of the last one on the first
                    // page, so ties at the boundary are not cut. With a page size of 3 and dates
                    // d1, d2, d5, d5, d7 the boundary is d5 and four plans are returned. A page
                    // size larger than the list is first reduced to the list's length.
                    if (Filtro.RegistosPorPagina != null && Filtro.RegistosPorPagina > 0)
                    {
                        int MaximoLst = (int)Filtro.RegistosPorPagina;

                        if (MaximoLst > LstPlanos.Count) { MaximoLst = LstPlanos.Count; }
                        DateTime MaxDataNaPagina = LstPlanos.GetRange(0, MaximoLst).Last().DataAviso;
                        List<Models.PlanoManutencao> LstFiltro = new List<PlanoManutencao>();
                        foreach (Models.PlanoManutencao item in LstPlanos)
                        {
                            if (item.DataAviso <= MaxDataNaPagina)
                            {
                                LstFiltro.Add(item);
                            }
                        }
                        LstPlanos = LstFiltro;
                    }
                    
                }
            }
            return LstPlanos;
        }
        /// <summary>
        /// Items linked to one plan, with their responsible's name and the Abatido flag, true when
        /// Fk_CodAbate from I_InventarioAbate is positive. The left joins keep items with no
        /// I_InventarioAbate row or no responsible.
        /// </summary>
        public List<Dradetix.Models.PlanoManutencao.BensAssociados> GetBensAssociadoPlanoManutencao(int PkPlano)
        {
            List<Models.PlanoManutencao.BensAssociados> LstInv = new List<PlanoManutencao.BensAssociados>();
            string sWhere = "";
            string sql = DB.Select(new string[] {
                                                     I_Responsavel.NomeColumn.QualifiedName,
                                                     I_Inventario.Columns.NumInventario,
                                                     I_Inventario.NomeColumn.QualifiedName+" AS NomeInv",
                                                     I_Inventario.Fk_ResponsavelColumn.QualifiedName,
                                                     I_ManutencaoInventario.Fk_InventarioColumn.QualifiedName,
                                                     I_InventarioAbate.Fk_CodAbateColumn.QualifiedName}).From(I_PlanoManutencao.Schema)
                                                    .InnerJoin(I_ManutencaoInventario.Fk_PlanoManutencaoColumn, I_PlanoManutencao.PK_PlanoManutencaoColumn)
                                                    .InnerJoin(I_Inventario.Pk_InventarioColumn, I_ManutencaoInventario.Fk_InventarioColumn)
                                                     .LeftOuterJoin(I_InventarioAbate.Fk_InventarioColumn, I_Inventario.Pk_InventarioColumn)
                                                    .LeftOuterJoin(I_Responsavel.Pk_ResponsavelColumn, I_Inventario.Fk_ResponsavelColumn)
                                         .BuildSqlStatement();
            // The plan id is bound as @PkPlano rather than written into the text.
            sWhere = " WHERE " + I_PlanoManutencao.Columns.PK_PlanoManutencao + "=@PkPlano ";

            sql += sWhere;
            DataTable Dt = SQL.Q(SQL.InvBD, sql, SQL.Parameter("PkPlano", PkPlano));
            foreach (DataRow Row in Dt.Rows)
            {
                int FkResponsavel = Row.Try(I_Inventario.Columns.Fk_Responsavel, 0);
                string NomeResp = Row.Try(I_Responsavel.Columns.Nome, "");
                int NumInv = Row.Try(I_Inventario.Columns.NumInventario, 0);
                int Fk_Inventario = Row.Try(I_ManutencaoInventario.Columns.Fk_Inventario, 0);
                string NomeInv = Row.Try("NomeInv", "");
                bool Abatido = Row.Try(I_InventarioAbate.Columns.Fk_CodAbate, 0)>0;
                LstInv.Add(new Models.PlanoManutencao.BensAssociados(Fk_Inventario, NumInv, NomeInv, NomeResp, Abatido));
            }
            return LstInv;
        }
        /// <summary>
        /// Interventions of a plan, newest first, each flagged when it has at least one attachment.
        /// Attachment presence is fetched in one query for all interventions rather than one per
        /// row.
        /// </summary>
        public List<Dradetix.Models.PlanoIntervencoes> GetIntervencoesPlanosManutencao(int IdPlano)
        {
            List<Models.PlanoIntervencoes> LstIntervencoes = new List<PlanoIntervencoes>();
            DataTable Dt = DB.Select().From(I_PlanoManutIntervencoes.Schema).Where(I_PlanoManutIntervencoes.Columns.FK_PlanoManutencao).IsEqualTo(IdPlano).ExecuteDataSet().Tables[0];
            // A plan with no interventions returns early, so no attachment query runs.
            if (Dt.Rows.Count == 0) 
            { 
                return LstIntervencoes; 
            }
            List<int> LstPkIntervencao = Dt.ColumnAsList<int>(I_PlanoManutIntervencoes.Columns.PK_PlanoManutIntervencoes).Distinct().ToList();
            var hashIntervencoesComDocs = GetIdsPlanoIntervencoesComAnexos(LstPkIntervencao);
            foreach (DataRow Row in Dt.Rows)
            {
                DateTime Data = Row.Try(I_PlanoManutIntervencoes.Columns.Data, DateTime.MinValue);
                int PkIntervencao = Row.Try(I_PlanoManutIntervencoes.Columns.PK_PlanoManutIntervencoes, 0);
                string Descricao = Row.Try(I_PlanoManutIntervencoes.Columns.Descricao, "");
                int FkPlanoMAnut = Row.Try(I_PlanoManutIntervencoes.Columns.FK_PlanoManutencao, 0);
                string Observacoes = Row.Try(I_PlanoManutIntervencoes.Columns.Observacoes);
                bool ExistemAnexos = hashIntervencoesComDocs.Contains(PkIntervencao);
                LstIntervencoes.Add(new PlanoIntervencoes(PkIntervencao, FkPlanoMAnut, Data, Descricao, Observacoes, ExistemAnexos));
            }
            LstIntervencoes = LstIntervencoes.OrderByDescending(x => x.Data).ToList();
            return LstIntervencoes;
        }
        /// <summary>
        /// Interventions of a plan that are linked to one item through I_IntervencoesInventario,
        /// newest first, with the same attachment flag.
        /// </summary>
        public List<Dradetix.Models.PlanoIntervencoes> GetIntervencoesPlanosManutencao(int IdPlano, int IdInventario)
        {
            List<Models.PlanoIntervencoes> LstIntervencoes = new List<PlanoIntervencoes>();
            DataTable Dt = DB.Select().From(I_PlanoManutIntervencoes.Schema)
                .InnerJoin(I_IntervencoesInventario.Fk_PlanoManutIntervencoesColumn, I_PlanoManutIntervencoes.PK_PlanoManutIntervencoesColumn)
                .Where(I_PlanoManutIntervencoes.Columns.FK_PlanoManutencao).IsEqualTo(IdPlano)
                .And(I_IntervencoesInventario.Columns.Fk_Inventario).IsEqualTo(IdInventario)
                .ExecuteDataSet().Tables[0];
            // With no rows the id list is empty and GetIdsPlanoIntervencoesComAnexos returns at
            // once without a query.
            List<int> LstPkIntervencao = Dt.ColumnAsList<int>(I_PlanoManutIntervencoes.Columns.PK_PlanoManutIntervencoes).Distinct().ToList();
            var hashIntervencoesComDocs = GetIdsPlanoIntervencoesComAnexos(LstPkIntervencao);
            foreach (DataRow Row in Dt.Rows)
            {
                DateTime Data = Row.Try(I_PlanoManutIntervencoes.Columns.Data, DateTime.MinValue);
                int PkIntervencao = Row.Try(I_PlanoManutIntervencoes.Columns.PK_PlanoManutIntervencoes, 0);
                string Descricao = Row.Try(I_PlanoManutIntervencoes.Columns.Descricao, "");
                int FkPlanoMAnut = Row.Try(I_PlanoManutIntervencoes.Columns.FK_PlanoManutencao, 0);
                string Observacoes = Row.Try(I_PlanoManutIntervencoes.Columns.Observacoes);
                bool ExistemAnexos = hashIntervencoesComDocs.Contains(PkIntervencao);
                PlanoIntervencoes Dados = new PlanoIntervencoes(PkIntervencao, FkPlanoMAnut, Data, Descricao, Observacoes, ExistemAnexos);
                LstIntervencoes.Add(Dados);
            }
            LstIntervencoes = LstIntervencoes.OrderByDescending(x => x.Data).ToList();
            return LstIntervencoes;
        }
        /// <summary>
        /// Deletes the links between an intervention and items that are stored but absent from
        /// LstIdsBensAtuais. Id 0 stands for an unsaved intervention and does nothing. Each batched
        /// delete is bound to the intervention id.
        /// </summary>
        public void RemoveInventarioIntervencaoQueNaoSejamDaListaAtuais(int IdPlanoIntervencoes, HashSet<int> LstIdsBensAtuais)
        {
            if (IdPlanoIntervencoes == 0) { return; }
            HashSet<int> LstIdsBensNaBd = GetIdsBensAssociadosPlanoIntervencao(IdPlanoIntervencoes);
            List<int> LstIdsParaEliminar = new List<int>();
            foreach (int IdBd in LstIdsBensNaBd)
            {
                if (!LstIdsBensAtuais.Contains(IdBd))
                {
                    LstIdsParaEliminar.Add(IdBd);
                }
            }
            if (LstIdsParaEliminar.Count == 0) { return; } //Inidica que foram mantidos todos
            foreach (var item in LstIdsParaEliminar.GetSplittedList<int>(2000)) //Usa-se apenas um na maioria dos casos, mas o padrão é para tal caso existam dezenas de itens numa alteração de mudança de inventário e poderiam ter + de 2000 items e por isso foi optato por utilizar split
            {
                string IN = Utils.BuildIN(item);
                string sql = "DELETE FROM " + Tables.I_IntervencoesInventario + " WHERE " + I_IntervencoesInventario.Columns.Fk_PlanoManutIntervencoes + "=@IdPlanoIntervencoes " +
                                                 "AND " + I_IntervencoesInventario.Columns.Fk_Inventario + " IN  " + IN;
                SQL.X(SQL.InvBD, sql, SQL.Parameter("IdPlanoIntervencoes", IdPlanoIntervencoes));
            }
        }
        /// <summary>
        /// Saves an intervention and then makes its linked items equal to the distinct ids in
        /// lstInvIntervencao: links not in the list are deleted, missing ones inserted and existing
        /// ones left alone. The intervention is saved first so that a new one has a key for its
        /// links.
        /// </summary>
        public int SaveIntervencoesPlanoManutencao(Dradetix.Models.PlanoIntervencoes Dados, string Utilizador)
        {
            I_PlanoManutIntervencoes plan = new I_PlanoManutIntervencoes(Dados.Pk_PlanoIntervencao);
            plan.Data = Dados.Data;
            plan.Descricao = Dados.Descricao;
            plan.FK_PlanoManutencao = Dados.FkPlano;
            plan.Observacoes = Dados.Observacoes;
            plan.Save(Utilizador);
            Dados.Pk_PlanoIntervencao = plan.PK_PlanoManutIntervencoes;
            List<int> LstIdsBens = Dados.lstInvIntervencao.Select(x => x.FkInventario).Distinct().ToList();
            RemoveInventarioIntervencaoQueNaoSejamDaListaAtuais(plan.PK_PlanoManutIntervencoes, new HashSet<int>(LstIdsBens));
            foreach (var FkInv in LstIdsBens)
            {
                SaveInventarioIntervencao(plan.PK_PlanoManutIntervencoes, FkInv, Utilizador);
            }
            return plan.PK_PlanoManutIntervencoes;
        }
        /// <summary>
        /// Inserts the link only when it does not exist yet. Returns the new key, or 0 when the
        /// link was already there, not the existing key.
        /// </summary>
        public int SaveInventarioIntervencao(int IdPlanoIntervencao, int FkInventario, string Utilizador)
        {
            int PkIntervencaoInventario = GetPkIntervencaoInventario(IdPlanoIntervencao, FkInventario);
            int Pk = 0;
            if (PkIntervencaoInventario == 0)
            {
                I_IntervencoesInventario inter = new I_IntervencoesInventario();
                inter.Fk_PlanoManutIntervencoes = IdPlanoIntervencao;
                inter.Fk_Inventario = FkInventario;
                inter.Save(Utilizador);
                Pk = inter.PK_IntervencoesInventario;
            }
            return Pk;
        }
        public int GetPkIntervencaoInventario(int IdPlanoIntervencao, int IdInventario)
        {
            DataTable Dt = DB.Select(new string[]{I_IntervencoesInventario.Columns.PK_IntervencoesInventario
            }).From(I_IntervencoesInventario.Schema).Where(I_IntervencoesInventario.Columns.Fk_PlanoManutIntervencoes).IsEqualTo(IdPlanoIntervencao)
                               .And(I_IntervencoesInventario.Columns.Fk_Inventario).IsEqualTo(IdInventario)
                              .ExecuteDataSet().Tables[0];
            if (Dt.Rows.Count == 0)
            {
                return 0;
            }
            return Dt.Rows[0].Try(I_IntervencoesInventario.Columns.PK_IntervencoesInventario, 0);
        }
        /// <summary>
        /// Saves a plan and makes its items equal to LstIdsInv in the same way as interventions:
        /// save first for the key, delete links to items not in the list, insert the missing ones.
        /// A duplicate id in the list yields one link, because each insert first checks for an
        /// existing one.
        /// </summary>
        public int SavePlanoManutencao(Dradetix.Models.PlanoManutencao Plano,List<int> LstIdsInv, string Utilizador)
        {
            I_PlanoManutencao plan = new I_PlanoManutencao(Plano.PkPlano);
            plan.DataInicio = Plano.DataInicio;
            plan.Descricao = Plano.Descricao;
            plan.Periodicidade = Plano.Periodicidade;
            plan.Titulo = Plano.Titulo;
            plan.Finalizado = Plano.Finalizado;  
            plan.Save(Utilizador);
            Plano.PkPlano = plan.PK_PlanoManutencao;
            RemoveManutencaoInventarioQueNaoSejamDaListaAtuais(Plano.PkPlano, new HashSet<int>(LstIdsInv));
            foreach (var IdInv in LstIdsInv)
            {
                SaveManutencaoInventario(Plano.PkPlano, IdInv, Utilizador);
            }
            return plan.PK_PlanoManutencao;
        }
        /// <summary>
        /// Deletes plan-item links stored for the plan but absent from LstIdsAtuais, in batches;
        /// plan 0 does nothing.
        /// </summary>
        public void RemoveManutencaoInventarioQueNaoSejamDaListaAtuais(int PkPlano, HashSet<int> LstIdsAtuais)
        {
            if (PkPlano == 0) { return; }
            HashSet<int> LstHashBdIds = GetHashIdInvManutencao(PkPlano);
            List<int> LstIdsParaEliminar = new List<int>();
            foreach (int IdBd in LstHashBdIds)
            {
                if (!LstIdsAtuais.Contains(IdBd))
                {
                    LstIdsParaEliminar.Add(IdBd);
                }
            }
            if (LstIdsParaEliminar.Count == 0) { return; } //Inidica que foram mantidos todos
            foreach (var item in LstIdsParaEliminar.GetSplittedList<int>(2000)) //Usa-se apenas um na maioria dos casos, mas o padrão é para tal caso existam dezenas de itens numa alteração de mudança de inventário e poderiam ter + de 2000 items e por isso foi optato por utilizar split
            {
                string IN = Utils.BuildIN(item);
                string sql = "DELETE FROM " + Tables.I_ManutencaoInventario + " WHERE " + I_ManutencaoInventario.Columns.Fk_PlanoManutencao + "=@PkPlano " +
                                                 "AND " + I_ManutencaoInventario.Columns.Fk_Inventario + " IN  " + IN;
                SQL.X(SQL.InvBD, sql, SQL.Parameter("PkPlano", PkPlano));
            }
        }
        /// <summary>
        /// Inserts the plan-item link only when it is missing; returns the new key, or 0 when it
        /// already existed.
        /// </summary>
        public int SaveManutencaoInventario(int PkPlano, int FkInventario, string Utilizador)
        {
            int PkManutencaoInventario = GetPkManutencaoInventario(PkPlano, FkInventario);
            int Pk = 0;
            if (PkManutencaoInventario == 0)
            {
                I_ManutencaoInventario inter = new I_ManutencaoInventario();
                inter.Fk_PlanoManutencao = PkPlano;
                inter.Fk_Inventario = FkInventario;
                inter.Save(Utilizador);
                Pk = inter.PK_ManutencaoInventario;
            }
            return Pk;
        }
        /// <summary>
        /// Key of the link between this plan and item, or 0 when there is none.
        /// </summary>
        public int GetPkManutencaoInventario(int IdPlanoManutencao, int IdInventario)
        {
            DataTable Dt = DB.Select(new string[]{I_ManutencaoInventario.Columns.PK_ManutencaoInventario
            }).From(I_ManutencaoInventario.Schema).Where(I_ManutencaoInventario.Columns.Fk_PlanoManutencao).IsEqualTo(IdPlanoManutencao)
                               .And(I_ManutencaoInventario.Columns.Fk_Inventario).IsEqualTo(IdInventario)
                              .ExecuteDataSet().Tables[0];
            if (Dt.Rows.Count == 0)
            {
                return 0;
            }
            return Dt.Rows[0].Try(I_ManutencaoInventario.Columns.PK_ManutencaoInventario, 0);
        }
        /// <summary>
        /// Ids of all items linked to a plan, as a set for the membership test in
        /// RemoveManutencaoInventarioQueNaoSejamDaListaAtuais.
        /// </summary>
        public HashSet<int> GetHashIdInvManutencao(int IdPlanoManutencao)
        {
            DataTable Dt = DB.Select(new string[]{I_ManutencaoInventario.Columns.Fk_Inventario
            }).From(I_ManutencaoInventario.Schema).Where(I_ManutencaoInventario.Columns.Fk_PlanoManutencao).IsEqualTo(IdPlanoManutencao)
                              .ExecuteDataSet().Tables[0];
            HashSet<int> Hash = new HashSet<int>();
            foreach (DataRow Row in Dt.Rows)
            {
                Hash.Add(Row.Try(I_ManutencaoInventario.Columns.Fk_Inventario, 0));
            }
            return Hash;
        }
        /// <summary>
        /// Adapts a ListaBens to the other overload; the empty responsible, zero ids and null
        /// execution are not used there, since it saves only start date, description, periodicity,
        /// title, the finished flag and the item list.
        /// </summary>
        public void SavePlanoManutencao(Dradetix.Models.PlanoManutencao.ListaBens Info, string Utilizador)
        {
            Dradetix.Models.PlanoManutencao plano = new PlanoManutencao(Info.PkPlano, Info.DataInicio, Info.Periodicidade, "", Info.Titulo, Info.Descricao, 0, 0, null, "", Info.LstIdInventario, Info.Finalizado);
            SavePlanoManutencao(plano, Info.LstIdInventario, Utilizador);
        }
        /// <summary>
        /// Inserts or updates an attachment with its content, file name and intervention, and
        /// writes the key back onto DocAnexo.
        /// </summary>
        public int SaveAnexoIntervencao(Dradetix.Models.PlanoIntervencoes.DocumentoAnexo DocAnexo, string Utilizador)
        {
            I_AnexoIntervencoes AnexIntervencao = new I_AnexoIntervencoes(DocAnexo.PkAnexo);
            AnexIntervencao.Anexo = DocAnexo.Anexo;
            AnexIntervencao.FK_PlanoManutIntervencoes = DocAnexo.FkPlanoIntervencao;
            AnexIntervencao.NomeFicheiro = DocAnexo.NomeFicheiro;
            AnexIntervencao.Save(Utilizador);
            DocAnexo.PkAnexo = AnexIntervencao.PK_AnexoIntervencoes;
            return AnexIntervencao.PK_AnexoIntervencoes;
        }
        public void RemoveAnexoIntervencao(int PkAnexo)
        {
            I_AnexoIntervencoes.Delete(PkAnexo);
        }
        /// <summary>
        /// Attachments of an intervention with their full content; GetListaAnexosIntervencao gives
        /// the same list without the content.
        /// </summary>
        public List<Dradetix.Models.PlanoIntervencoes.DocumentoAnexo> GetAnexosIntervencao(int IdPlanoIntervencoes)
        {
            List<Models.PlanoIntervencoes.DocumentoAnexo> LstInfo = new List<PlanoIntervencoes.DocumentoAnexo>();
            DataTable Dt = DB.Select().From(I_AnexoIntervencoes.Schema).Where(I_AnexoIntervencoes.Columns.FK_PlanoManutIntervencoes).IsEqualTo(IdPlanoIntervencoes).ExecuteDataSet().Tables[0];
            foreach (DataRow Row in Dt.Rows)
            {
                int PkAnexo = Row.Try(I_AnexoIntervencoes.Columns.PK_AnexoIntervencoes, 0);
                string NomeArquivo = Row.Try(I_AnexoIntervencoes.Columns.NomeFicheiro, "");
                byte[] Anexo = (byte[])Row[I_AnexoIntervencoes.Columns.Anexo];
                LstInfo.Add(new PlanoIntervencoes.DocumentoAnexo(PkAnexo, Anexo, NomeArquivo, IdPlanoIntervencoes));
            }
            return LstInfo;
        }
        /// <summary>
        /// Lists attachments by key and file name only, with null content, so the stored files are
        /// not read for a listing.
        /// </summary>
        public List<Dradetix.Models.PlanoIntervencoes.DocumentoAnexo> GetListaAnexosIntervencao(int IdPlanoIntervencoes)
        {
            List<Models.PlanoIntervencoes.DocumentoAnexo> LstInfo = new List<PlanoIntervencoes.DocumentoAnexo>();
            DataTable Dt = DB.Select(new string[] {I_AnexoIntervencoes.Columns.PK_AnexoIntervencoes,
                                                 I_AnexoIntervencoes.Columns.FK_PlanoManutIntervencoes,
                                                 I_AnexoIntervencoes.Columns.NomeFicheiro})
                .From(I_AnexoIntervencoes.Schema).Where(I_AnexoIntervencoes.Columns.FK_PlanoManutIntervencoes).IsEqualTo(IdPlanoIntervencoes).ExecuteDataSet().Tables[0];
            foreach (DataRow Row in Dt.Rows)
            {
                int PkAnexo = Row.Try(I_AnexoIntervencoes.Columns.PK_AnexoIntervencoes, 0);
                string NomeArquivo = Row.Try(I_AnexoIntervencoes.Columns.NomeFicheiro, "");
                LstInfo.Add(new PlanoIntervencoes.DocumentoAnexo(PkAnexo, null, NomeArquivo, IdPlanoIntervencoes));
            }
            return LstInfo;
        }
        /// <summary>
        /// Ids among the given interventions that have at least one attachment. An empty input
        /// returns an empty set without a query, and DISTINCT gives one row per intervention.
        /// </summary>
        public HashSet<int> GetIdsPlanoIntervencoesComAnexos(List<int> LstIdPlanoIntervencoes)
        {
            if (LstIdPlanoIntervencoes.Count == 0)
            {
                return new HashSet<int>();
            }
            string sql = DB.Select(new string[] { "DISTINCT " + I_AnexoIntervencoes.Columns.FK_PlanoManutIntervencoes })
                                        .From(I_AnexoIntervencoes.Schema).BuildSqlStatement();
            sql += "WHERE " + I_AnexoIntervencoes.Columns.FK_PlanoManutIntervencoes + " IN " + Utils.BuildIN(LstIdPlanoIntervencoes);
            var Dt = SQL.Q(SQL.InvBD, sql, SQL.EmptyParam);
            if (Dt.Rows.Count == 0)
            {
                return new HashSet<int>();
            }
            return new HashSet<int>(Dt.ColumnAsList<int>(I_AnexoIntervencoes.Columns.FK_PlanoManutIntervencoes));
        }
        /// <summary>
        /// Loads one attachment with its content by key and copies it into the model.
        /// </summary>
        public Dradetix.Models.PlanoIntervencoes.DocumentoAnexo GetDadosAnexosIntervencao(int PkAnexo)
        {
            Models.PlanoIntervencoes.DocumentoAnexo DocAnexo = new PlanoIntervencoes.DocumentoAnexo();
            I_AnexoIntervencoes AnexIntervencao = new I_AnexoIntervencoes(PkAnexo);
            DocAnexo = new PlanoIntervencoes.DocumentoAnexo(AnexIntervencao.PK_AnexoIntervencoes, AnexIntervencao.Anexo, AnexIntervencao.NomeFicheiro, AnexIntervencao.FK_PlanoManutIntervencoes);
            return DocAnexo;
        }

        /// <summary>
        /// Tells whether another forwarding exists with the same source, destination and exact
        /// start and end. The record's own key is excluded, so editing a forwarding does not find
        /// itself; a new one passes 0.
        /// </summary>
        public bool ExisteEncaminhamento(int PkEncaminhamento,int IdGestor, int IdGestorDestino, DateTime DataInicio, DateTime DataFim)
        {
            DataTable Dt = DB.Select(new string[]{ "TOP 1 "+I_OcorrEncaminhamento.Columns.PK_OcorrEncaminhamento
            }).From(I_OcorrEncaminhamento.Schema).Where(I_OcorrEncaminhamento.Columns.FK_Responsavel).IsEqualTo(IdGestor)
                              .And(I_OcorrEncaminhamento.Columns.FK_ResponsavelDestino).IsEqualTo(IdGestorDestino)
                              .And(I_OcorrEncaminhamento.Columns.DataInicio).IsEqualTo(DataInicio)
                              .And(I_OcorrEncaminhamento.Columns.DataFim).IsEqualTo(DataFim)
                              .And(I_OcorrEncaminhamento.Columns.PK_OcorrEncaminhamento).IsNotEqualTo(PkEncaminhamento)
                              .ExecuteDataSet().Tables[0];
            return Dt.Rows.Count > 0;
        }
        /// <summary>
        /// Inserts or updates a forwarding and writes its key back. When a state with sigla "RE"
        /// exists, the source manager's incidents dated within the forwarding period are then moved
        /// to that state.
        /// </summary>
        public int SaveEncaminhamento(Dradetix.Models.Encaminhamento Dados, string Utilizador)
        {
            I_OcorrEncaminhamento Encam = new I_OcorrEncaminhamento(Dados.PkEncaminhamento);
            Encam.FK_Responsavel = Dados.FkResponsavel;
            Encam.FK_ResponsavelDestino = Dados.FkResponsavelDestino;
            Encam.DataInicio = Dados.DataInicio;
            Encam.DataFim = Dados.DataFim;
            Encam.Save(Utilizador);
            Dados.PkEncaminhamento = Encam.PK_OcorrEncaminhamento;
            I_Estado Estado = new I_Estado(I_Estado.Columns.Sigla, "RE");
            if (!Estado.IsNew)
            {
                AtualizaSituacaoOcorrenciaNoPeriodo(Encam.FK_Responsavel, Encam.DataInicio, Encam.DataFim, Estado.PK_Estado, Utilizador);
            }
            return Encam.PK_OcorrEncaminhamento;
        }
        /// <summary>
        /// Sets the given state on incidents whose item belongs to IdGestor and whose day lies
        /// between DataInicial and DataFim inclusive. Incidents already in that state, or in the
        /// state with sigla "R" that EncerraOcorrencia assigns, are not touched. ModifiedOn and
        /// ModifiedBy are set in the same statement.
        /// </summary>
        public void AtualizaSituacaoOcorrenciaNoPeriodo(int IdGestor, DateTime DataInicial, DateTime DataFim, int IdEstado, string Utilizador)
        {


            // The bounds are sent as yyyyMMdd strings and compared against the day-truncated
            // incident date.
            string DInicial = DataInicial.ToString("yyyyMMdd");
            string DFinal = DataFim.ToString("yyyyMMdd");
            // Loaded by sigla only to exclude that state; its key is written into the SQL text.
            I_Estado EstadoIgnora = new I_Estado(I_Estado.Columns.Sigla, "R");
            string sql = "UPDATE "+InvDAL.DAL.Tables.I_Ocorrencia+" SET "+I_Ocorrencia.Fk_EstadoColumn.QualifiedName +"=@IdEstado,"+
                                                                         I_Ocorrencia.ModifiedOnColumn.QualifiedName+"=GETDATE(),"+
                                                                         I_Ocorrencia.ModifiedByColumn.QualifiedName+"=@Utilizador"+
                                        " FROM "+InvDAL.DAL.Tables.I_Ocorrencia+" INNER JOIN "+InvDAL.DAL.Tables.I_Inventario+
                                        " ON "+I_Inventario.Pk_InventarioColumn.QualifiedName+"="+I_Ocorrencia.FK_InventarioColumn.QualifiedName+
                                        " WHERE "+I_Inventario.Fk_ResponsavelColumn.QualifiedName+"=@IdGestor AND "+ 
                                                  "DATEADD(dd, 0, DATEDIFF(dd, 0, "+ I_Ocorrencia.DataColumn.QualifiedName +")) BETWEEN @Di AND @Df AND "+
                                                   I_Ocorrencia.Fk_EstadoColumn.QualifiedName+"<> @IdEstado AND "+I_Ocorrencia.Fk_EstadoColumn.QualifiedName+"<>"+EstadoIgnora.PK_Estado;
            SQL.X(SQL.InvBD, sql, SQL.Parameter("Di", DInicial),SQL.Parameter("Df",DFinal),SQL.Parameter("IdEstado",IdEstado), SQL.Parameter("IdGestor", IdGestor),
                                  SQL.Parameter("Utilizador",Utilizador));
        }
        public void RemoveEncaminhamento(int PkEncaminhamento)
        {
            I_OcorrEncaminhamento.Delete(PkEncaminhamento);
        }
        /// <summary>
        /// Every forwarding with source and destination names; the name map is loaded only when
        /// there is at least one forwarding.
        /// </summary>
        public List<Dradetix.Models.Encaminhamento> GetEncaminhamentos()
        {
            List<Models.Encaminhamento> LstEncaminhamentos = new List<Encaminhamento>();
            DataTable Dt = DB.Select().From(I_OcorrEncaminhamento.Schema).ExecuteDataSet().Tables[0];
            Dictionary<int, string> DicIdGestorNome = new Dictionary<int, string>();
            if (Dt.Rows.Count > 0)
            {
                DicIdGestorNome = new InvDAL.DAL.InventarioService().DevDcIdResponsavelNome();
            }
            foreach (DataRow Row in Dt.Rows)
            {               
                int PkEncaminhamento = Row.Try(I_OcorrEncaminhamento.Columns.PK_OcorrEncaminhamento, 0);
                DateTime DataInicio = Row.Try(I_OcorrEncaminhamento.Columns.DataInicio, DateTime.MinValue);
                DateTime DataFim = Row.Try(I_OcorrEncaminhamento.Columns.DataFim, DateTime.MinValue);
                int IdGestor = Row.Try(I_OcorrEncaminhamento.Columns.FK_Responsavel, 0);
                int IdGestorEncaminhado = Row.Try(I_OcorrEncaminhamento.Columns.FK_ResponsavelDestino, 0);
                string NomeGestor = "";
                if (DicIdGestorNome.ContainsKey(IdGestor))
                {
                    NomeGestor = DicIdGestorNome[IdGestor];           
                }
                string NomeGestorEnc = "";
                if (DicIdGestorNome.ContainsKey(IdGestorEncaminhado))
                {
                    NomeGestorEnc = DicIdGestorNome[IdGestorEncaminhado];
                }
                LstEncaminhamentos.Add(new Encaminhamento(PkEncaminhamento, DataInicio, DataFim, IdGestor, IdGestorEncaminhado, NomeGestor, NomeGestorEnc));
            }
            return LstEncaminhamentos;
        }
        /// <summary>
        /// Forwardings whose destination is IdResponsavel, used by GetDicIdRespDatasEncaminhamento.
        /// The inner join with I_Responsavel supplies the source's name and drops forwardings whose
        /// source has no responsible row; the destination name is left empty.
        /// </summary>
        public List<Dradetix.Models.Encaminhamento> GetEncaminhamentosParaEsteResponsavel(int IdResponsavel)
        {
            List<Models.Encaminhamento> LstEncaminhamentos = new List<Models.Encaminhamento>();
            string sql = DB.Select(new string[] {Tables.I_OcorrEncaminhamento+".*",
                                                 I_Responsavel.NomeColumn.QualifiedName+" AS NomeResp"})
                                                 .From(I_OcorrEncaminhamento.Schema)
                                                 .InnerJoin(I_Responsavel.Pk_ResponsavelColumn,I_OcorrEncaminhamento.FK_ResponsavelColumn).BuildSqlStatement();
            sql+="WHERE "+I_OcorrEncaminhamento.Columns.FK_ResponsavelDestino+"= @IdResponsavel ";
            DataTable Dt = SQL.Q(SQL.InvBD,sql, SQL.Parameter("IdResponsavel", IdResponsavel));
            foreach (DataRow Row in Dt.Rows)
            {
                int PkEncaminhamento = Row.Try(I_OcorrEncaminhamento.Columns.PK_OcorrEncaminhamento, 0);
                DateTime DataInicio = Row.Try(I_OcorrEncaminhamento.Columns.DataInicio, DateTime.MinValue);
                DateTime DataFim = Row.Try(I_OcorrEncaminhamento.Columns.DataFim, DateTime.MinValue);
                int IdGestor = Row.Try(I_OcorrEncaminhamento.Columns.FK_Responsavel, 0);
                int IdGestorEncaminhado = Row.Try(I_OcorrEncaminhamento.Columns.FK_ResponsavelDestino, 0);
                string NomeGestor = Row.Try("NomeResp","");
                string NomeGestorEnc = "";
                LstEncaminhamentos.Add(new Encaminhamento(PkEncaminhamento, DataInicio, DataFim, IdGestor, IdGestorEncaminhado, NomeGestor, NomeGestorEnc));
            }
            return LstEncaminhamentos;
        }
        /// <summary>
        /// Forwardings where IdResponsavel is either the source or the destination, with both
        /// names, sorted by the model's NomeResponsavel and then by start date.
        /// </summary>
        public List<Models.Encaminhamento> GetEncaminhamentosResponsavel(int IdResponsavel)
        {
            List<Models.Encaminhamento> LstEncaminhamentos = new List<Models.Encaminhamento>();            
                string sql = DB.Select(new string[] { Tables.I_OcorrEncaminhamento + ".*" })
                                .From(I_OcorrEncaminhamento.Schema).BuildSqlStatement();
                sql += "WHERE " + I_OcorrEncaminhamento.Columns.FK_Responsavel + "=@IdResponsavel ";
                // The same @IdResponsavel parameter serves both sides of the OR.
                sql += "OR " + I_OcorrEncaminhamento.Columns.FK_ResponsavelDestino + "=@IdResponsavel ";
                DataTable DtEncaminhs = SQL.Q(SQL.InvBD, sql, SQL.Parameter("IdResponsavel", IdResponsavel));
                Dictionary<int, string> DcIdGestorNome = new Dictionary<int, string>();
                if (DtEncaminhs.Rows.Count > 0)
                {
                    DcIdGestorNome = new InvDAL.DAL.InventarioService().DevDcIdResponsavelNome();
                }
                foreach (DataRow Row in DtEncaminhs.Rows)
                {
                    int PkEncaminhamento = Row.Try(I_OcorrEncaminhamento.Columns.PK_OcorrEncaminhamento, 0);
                    DateTime DataInicio = Row.Try(I_OcorrEncaminhamento.Columns.DataInicio, DateTime.MinValue);
                    DateTime DataFim = Row.Try(I_OcorrEncaminhamento.Columns.DataFim, DateTime.MinValue);
                    int IdGestor = Row.Try(I_OcorrEncaminhamento.Columns.FK_Responsavel, 0);
                    int IdGestorEncaminhado = Row.Try(I_OcorrEncaminhamento.Columns.FK_ResponsavelDestino, 0);
                    string NomeGestor = "";
                    if (DcIdGestorNome.ContainsKey(IdGestor))
                    {
                        NomeGestor = DcIdGestorNome[IdGestor];
                    }
                    string NomeGestorEnc = "";
                    if (DcIdGestorNome.ContainsKey(IdGestorEncaminhado))
                    {
                        NomeGestorEnc = DcIdGestorNome[IdGestorEncaminhado];
                    }
                    LstEncaminhamentos.Add(new Encaminhamento(PkEncaminhamento, DataInicio, DataFim, IdGestor, IdGestorEncaminhado, NomeGestor, NomeGestorEnc));
                }
                LstEncaminhamentos = LstEncaminhamentos.OrderBy(x => x.NomeResponsavel).ThenBy(y => y.DataInicio).ToList();
            return LstEncaminhamentos;
        }
        /// <summary>
        /// Builds the maintenance alert list from the filtered plans: unfinished plans with a
        /// positive periodicity whose DataAviso is at most 15 days ahead, overdue ones included.
        /// Each alert carries its day count and a title with a relative wording.
        /// </summary>
        public List<Dradetix.Models.PlanoManutencao.Alertas> GetAlertasDiaManutencao(Dradetix.Models.PlanoManutencao.FiltroPesquisa Filtro)
        {
            List<Models.PlanoManutencao.Alertas> LstAlertas = new List<PlanoManutencao.Alertas>();
            // The 15-day test uses TimeSpan.Days of the full difference, which drops the fraction:
            // an alert 15 days and 10 hours away still passes.
            List<Models.PlanoManutencao> LstPlanosAlertas = GetPlanosManutencao(Filtro).FindAll(x => x.Periodicidade > 0 && x.DataAviso.Subtract(DateTime.Today).Days <= 15 && x.Finalizado==false);
            if(Filtro!=null) 
            {
                // With a responsible chosen, plans without a responsible id are dropped;
                // GetPlanosManutencao has already limited the plans to that responsible's items.
                if (Filtro.FkResponsavel != null && Filtro.FkResponsavel > 0)
                {
                    LstPlanosAlertas = LstPlanosAlertas.FindAll(x => x.FkResponsavel > 0);
                }
            }
            foreach (Models.PlanoManutencao Plano in LstPlanosAlertas)
            {
                // Days from today to the alert date, both at midnight; a negative count means
                // overdue.
                int DiasPorPasssar = Plano.DataAviso.Date.Subtract(DateTime.Today).Days;
                string sDiasPorPassar = "";
                // Wording: -3 gives "(Há 3 dias)", 0 gives "(Hoje)", 1 to 15 gives "(n dias)"; a
                // count above 15 does not pass the filter above.
                if (DiasPorPasssar < 0)
                {
                    sDiasPorPassar = "(Há " + Math.Abs(DiasPorPasssar) + " dias)";
                }
                else if (DiasPorPasssar == 0)
                {
                    sDiasPorPassar = "(Hoje)";
                }
                else if (DiasPorPasssar <= 15)
                {
                    sDiasPorPassar = "(" + DiasPorPasssar + " dias)";
                }
                string Titulo = "Aviso de manutenção para o 'Bem' nº" + Plano.NumInventario + ", na data " + Plano.DataAvisoStr + " " + sDiasPorPassar;
                // Plans with several items name the plan's title instead of a single inventory
                // number.
                if (Plano.NumInventario == "(Vários)" || Plano.LstIdInventario.Count > 1)
                {
                    Titulo = "Aviso de manutenção para '" + Plano.Titulo + "' " + Plano.NumInventario + ", na data " + Plano.DataAvisoStr + " " + sDiasPorPassar;
                }
                LstAlertas.Add(new PlanoManutencao.Alertas(Plano.PkPlano, DiasPorPasssar, Titulo));
            }
            return LstAlertas;
        }
        /// <summary>
        /// True when at least one intervention refers to the plan, read as a lookup by plan id
        /// whose IsNew is false.
        /// </summary>
        public bool ExisteIntervencoesPlano(int PkPlano)
        {
            return !new I_PlanoManutIntervencoes(I_PlanoManutIntervencoes.Columns.FK_PlanoManutencao, PkPlano).IsNew;
        }
        public void RemovePlanoDeManutencao(int PkPlano)
        {
            // Links between interventions and items and the interventions' attachments are deleted
            // first, then the interventions, then the plan's items and the plan, so no row is left
            // pointing at a removed parent.
            string sql = "DELETE Interv FROM " + Tables.I_IntervencoesInventario + " Interv"+
                                            " INNER JOIN "+Tables.I_PlanoManutIntervencoes+" ON "+ I_PlanoManutIntervencoes.PK_PlanoManutIntervencoesColumn.QualifiedName+"=Interv."+ I_IntervencoesInventario.Columns.Fk_PlanoManutIntervencoes+
                                            " WHERE "+I_PlanoManutIntervencoes.FK_PlanoManutencaoColumn.QualifiedName+"=@PkPlano ";
            SQL.X(SQL.InvBD, sql, SQL.Parameter("PkPlano", PkPlano));
            // Attachments are found through a subquery on the plan's interventions, so this must
            // run before those interventions are deleted.
            sql = "DELETE FROM " + Tables.I_AnexoIntervencoes + " WHERE " + I_AnexoIntervencoes.Columns.FK_PlanoManutIntervencoes + " IN (SELECT " + I_PlanoManutIntervencoes.Columns.PK_PlanoManutIntervencoes +
                " FROM " + Tables.I_PlanoManutIntervencoes + " WHERE " + I_PlanoManutIntervencoes.Columns.FK_PlanoManutencao + "=@PkPlano) ";
            SQL.X(SQL.InvBD, sql, SQL.Parameter("PkPlano", PkPlano));
            sql = "DELETE FROM " + Tables.I_PlanoManutIntervencoes + " WHERE " + I_PlanoManutIntervencoes.Columns.FK_PlanoManutencao + "=@PkPlano ";
            SQL.X(SQL.InvBD, sql, SQL.Parameter("PkPlano", PkPlano));
            // The plan's item links and then the plan itself are removed last.
            I_ManutencaoInventario.Delete(I_ManutencaoInventario.Columns.Fk_PlanoManutencao, PkPlano);
            I_PlanoManutencao.Delete(PkPlano);
        }
        /// <summary>
        /// Items linked to one intervention, with number and name, each marked as associated.
        /// </summary>
        public List<Dradetix.Models.PlanoIntervencoes.BensAssociados> GetBensAssociadosPlanoIntervencao(int IdPlanoManutIntervencoes)
        {
            List<Models.PlanoIntervencoes.BensAssociados> LstBens = new List<PlanoIntervencoes.BensAssociados>();
            DataTable Dt = DB.Select(new string[] {I_IntervencoesInventario.PK_IntervencoesInventarioColumn.QualifiedName,
                                                 I_IntervencoesInventario.Fk_InventarioColumn.QualifiedName,
                                                 I_Inventario.NumInventarioColumn.QualifiedName,I_Inventario.NomeColumn.QualifiedName})
                                        .From(I_IntervencoesInventario.Schema).InnerJoin(I_Inventario.Pk_InventarioColumn, I_IntervencoesInventario.Fk_InventarioColumn)
                                        .Where(I_IntervencoesInventario.Columns.Fk_PlanoManutIntervencoes).IsEqualTo(IdPlanoManutIntervencoes).ExecuteDataSet().Tables[0];
            foreach (DataRow Row in Dt.Rows)
            {
                  int PkIntervencaoInventario = Row.Try(I_IntervencoesInventario.Columns.PK_IntervencoesInventario, 0);
                 int FkInv = Row.Try(I_IntervencoesInventario.Columns.Fk_Inventario, 0);
                int NumInv = Row.Try(I_Inventario.Columns.NumInventario, 0);
                string Nome = Row.Try(I_Inventario.Columns.Nome, "");
                LstBens.Add(new PlanoIntervencoes.BensAssociados(PkIntervencaoInventario, IdPlanoManutIntervencoes, FkInv, NumInv, Nome, true));
            }
            return LstBens;
        }
        /// <summary>
        /// Set of item ids linked to an intervention, for the comparison in
        /// RemoveInventarioIntervencaoQueNaoSejamDaListaAtuais.
        /// </summary>
        public HashSet<int> GetIdsBensAssociadosPlanoIntervencao(int IdPlanoManutIntervencoes)
        {
            return new HashSet<int>(DB.Select(new string[] { I_IntervencoesInventario.Fk_InventarioColumn.QualifiedName }).From(I_IntervencoesInventario.Schema)
                                        .Where(I_IntervencoesInventario.Columns.Fk_PlanoManutIntervencoes).IsEqualTo(IdPlanoManutIntervencoes).ExecuteDataSet().Tables[0]
                                        .ColumnAsList<int>(I_IntervencoesInventario.Columns.Fk_Inventario));
        }  
        /// <summary>
        /// Devolve a lista de bens associados ao Plano de Manutenção, e apenas aqueles que estão associados à Intervenção com indicação de que estão, senão estiverem o ret tem IdIntervenção==0 e Está Associados==false
        /// </summary>
        /// <param name="IdPlano">Id Plano de Manutenção</param>
        /// <param name="IdPlanoManutIntervencoes">Id Plano de Manutenção da Intervenção</param>
        /// <param name="MostrarTodos">Se true, devolve todos os bens do planom, independentemente de estarem associados ou não</param>
        /// <returns></returns>
        public List<Dradetix.Models.PlanoIntervencoes.BensAssociados> GetBensAssociadosPlanoIntervencao(int IdPlano, int IdPlanoManutIntervencoes, bool MostrarTodos)
        {
            List<PlanoIntervencoes.BensAssociados> LstCompleta = new List<PlanoIntervencoes.BensAssociados>();
            // The plan's items are the base list; an intervention link only marks an item as
            // included, so a linked item that is no longer on the plan is not returned.
            List<PlanoManutencao.BensAssociados> LstInvPlano = GetBensAssociadoPlanoManutencao(IdPlano);
            if (LstInvPlano.Count == 0)
            {
                return LstCompleta;
            }
            // Links of the intervention are read only when it belongs to IdPlano; an intervention
            // from another plan yields no links, so every item reads as not included.
            DataTable Dt = DB.Select(new string[] {I_IntervencoesInventario.Columns.PK_IntervencoesInventario,
                                                 I_IntervencoesInventario.Fk_InventarioColumn.QualifiedName})
                                        .From(I_IntervencoesInventario.Schema)
                                        .InnerJoin(I_PlanoManutIntervencoes.PK_PlanoManutIntervencoesColumn,I_IntervencoesInventario.Fk_PlanoManutIntervencoesColumn)
                                        .Where(I_IntervencoesInventario.Columns.Fk_PlanoManutIntervencoes).IsEqualTo(IdPlanoManutIntervencoes)
                                        .And(I_PlanoManutIntervencoes.Columns.FK_PlanoManutencao).IsEqualTo(IdPlano).ExecuteDataSet().Tables[0];
            Dictionary<int,int> DicIdInvPkInterv = new Dictionary<int, int>();
            foreach (DataRow Row in Dt.Rows)
            {
                int PkIntervencaoInventario = Row.Try(I_IntervencoesInventario.Columns.PK_IntervencoesInventario, 0);
                int FkInv = Row.Try(I_IntervencoesInventario.Columns.Fk_Inventario, 0);
                // Indexer assignment keeps one link key per item, the last row read, instead of
                // failing on a repeated item.
                DicIdInvPkInterv[FkInv] = PkIntervencaoInventario;
            }
            foreach (PlanoManutencao.BensAssociados InvPlano in LstInvPlano)
            {
                int PkIntervencaoInventario = 0;
                bool Incluido = false;
                if (DicIdInvPkInterv.ContainsKey(InvPlano.Pk_Inventario))
                {
                    PkIntervencaoInventario = DicIdInvPkInterv[InvPlano.Pk_Inventario];
                    Incluido = true;
                }
                if (MostrarTodos || Incluido)
                {
                    LstCompleta.Add(new PlanoIntervencoes.BensAssociados(PkIntervencaoInventario, IdPlanoManutIntervencoes, InvPlano.Pk_Inventario, InvPlano.NumInventario, InvPlano.Nome, Incluido));
                }
            }
            return LstCompleta;
        }
        /// <summary>
        /// Moves an incident to the state with sigla "R" and returns the saved record. Returns null
        /// without saving when the incident or that state is not found.
        /// </summary>
        public I_Ocorrencia EncerraOcorrencia(int Pk_Ocorrencia, string Utilizador)
        {
            I_Ocorrencia ocor = new I_Ocorrencia(Pk_Ocorrencia);
            if (ocor.IsNew) { return null; }
            I_Estado Estado =  new I_Estado(I_Estado.Columns.Sigla, "R");
            if (Estado.IsNew) { return null; }
            ocor.Fk_Estado = Estado.PK_Estado;

            ocor.Save(Utilizador);
            return ocor;
        }
        /// <summary>
        /// True unless the intervention belongs to a plan marked Finalizado; an unknown
        /// intervention id also yields true, because the join finds no row.
        /// </summary>
        public bool PodeRemoverPlanoDeManutencaoIntervencao(int PkPlanoIntervencao)
        {
            DataTable Dt = DB.Select(new string[] { "TOP 1 " + I_PlanoManutencao.Columns.Finalizado })
                                         .From(I_PlanoManutencao.Schema)
                                         .InnerJoin(I_PlanoManutIntervencoes.FK_PlanoManutencaoColumn, I_PlanoManutencao.PK_PlanoManutencaoColumn)
                                         .Where(I_PlanoManutIntervencoes.Columns.PK_PlanoManutIntervencoes).IsEqualTo(PkPlanoIntervencao)
                                         .And(I_PlanoManutencao.Columns.Finalizado).IsEqualTo(1)                                       
                                         .ExecuteDataSet().Tables[0];
            return Dt.Rows.Count == 0;
        }
        public void RemovePlanoDeManutencaoIntervencao(int PkPlanoIntervencao)
        {
            // Its attachments and its links to items are deleted first, by intervention id, then
            // the intervention.
            I_AnexoIntervencoes.Delete(I_AnexoIntervencoes.Columns.FK_PlanoManutIntervencoes, PkPlanoIntervencao);
            I_IntervencoesInventario.Delete(I_IntervencoesInventario.Columns.Fk_PlanoManutIntervencoes, PkPlanoIntervencao);
            I_PlanoManutIntervencoes.Delete(PkPlanoIntervencao);
        }
        /// <summary>
        /// True when the incident has at least one note.
        /// </summary>
        public bool ExisteOcorrenciaDetalhes(int PkOcorrencia)
        {
            return !new I_DetalhesOcorrencia(I_DetalhesOcorrencia.Columns.FK_Ocorrencia, PkOcorrencia).IsNew;
        }
        /// <summary>
        /// Deletes the incident's forwarding rows and its notes, the rows that refer to it, before
        /// the incident itself.
        /// </summary>
        public void RemoveOcorrencia(int PkOcorrencia)
        {
            string sql = "DELETE FROM " + Tables.I_OcorrenciaGestor + " WHERE " + I_OcorrenciaGestor.Columns.Fk_Ocorrencia + "=@PkOcorrencia ";
            SQL.X(SQL.InvBD, sql, SQL.Parameter("PkOcorrencia", PkOcorrencia));
            sql = "DELETE FROM " + Tables.I_DetalhesOcorrencia + " WHERE " + I_DetalhesOcorrencia.Columns.FK_Ocorrencia + "=@PkOcorrencia ";
            SQL.X(SQL.InvBD, sql, SQL.Parameter("PkOcorrencia", PkOcorrencia));
            I_Ocorrencia.Delete(PkOcorrencia);
        }
        public void RemoveDetalheOcorrencia(int PkDetalheOcorrencia)
        {
            I_DetalhesOcorrencia.Delete(I_DetalhesOcorrencia.Columns.PK_DetalhesOcorrencia, PkDetalheOcorrencia);
        }
        /// <summary>
        /// For each listed incident, the destination of a forwarding whose source is the
        /// responsible of the incident's item. Forwarding dates are not checked here. An empty list
        /// returns an empty map without a query.
        /// </summary>
        public Dictionary<int, int> GetDicPkOcorrenciaFkGestorDestino(List<int> LstIdsOrcorrencia) 
        {
            Dictionary<int, int> DcOcorrIdGestorDestino = new Dictionary<int, int>();
            if (LstIdsOrcorrencia.Count == 0) 
            {
                return DcOcorrIdGestorDestino;
            }
            string sql = "SELECT " + I_Ocorrencia.PK_OcorrenciaColumn.QualifiedName + "," + I_OcorrEncaminhamento.FK_ResponsavelDestinoColumn.QualifiedName +
                        " FROM " + Tables.I_OcorrEncaminhamento + " INNER JOIN " + Tables.I_Responsavel + " ON " + I_Responsavel.Pk_ResponsavelColumn.QualifiedName + "=" + I_OcorrEncaminhamento.FK_ResponsavelColumn.QualifiedName +
                        " INNER JOIN " + Tables.I_Inventario + " ON " + I_Inventario.Fk_ResponsavelColumn.QualifiedName + "=" + I_Responsavel.Pk_ResponsavelColumn.QualifiedName +
                        " INNER JOIN " + Tables.I_Ocorrencia + " ON " + I_Ocorrencia.FK_InventarioColumn.QualifiedName + "=" + I_Inventario.Pk_InventarioColumn.QualifiedName +
                        " WHERE " + I_Ocorrencia.PK_OcorrenciaColumn.QualifiedName + " IN " + Utils.BuildIN(LstIdsOrcorrencia);
            DataTable Dt = SQL.Q(SQL.InvBD, sql, SQL.EmptyParam);
            foreach (DataRow Row in Dt.Rows)
            {
                int PkOcorr = Row.Try(I_Ocorrencia.Columns.PK_Ocorrencia, 0);
                int FkGestEnc = Row.Try(I_OcorrEncaminhamento.Columns.FK_ResponsavelDestino, 0);
                // When that responsible has several forwardings, the indexer keeps the destination
                // of the last row read for the incident.
                DcOcorrIdGestorDestino[PkOcorr] = FkGestEnc;
            }
            return DcOcorrIdGestorDestino;
        }
    }
}
