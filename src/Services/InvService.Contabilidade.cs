using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dradetix.Models;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using InvDAL.DAL;
using InvDAL.Dto;

namespace Dradetix.Services
{
    /// <summary>
    /// The asset register with its depreciation: assets as CInventario, their depreciation setup
    /// and the schedule lines saved in I_AmortizacaoInventario.
    /// </summary>
    public partial class InvService
    {
        /// <summary>
        /// The assets (all, or those of LstIds) with their acquisition, disposal and value changes
        /// (not when SoDadosPrincipais), the names of their room, manager and supplier when asked,
        /// and, with ComAmortizacoes, their schedule: the saved lines, else the schedule computed up
        /// to DataAmortizacao.
        /// </summary>
        public List<CInventario> CarregaInventario(bool ComAmortizacoes, DateTime DataAmortizacao, bool ComLocalizacao, bool ComResponsavel,
            bool ComFornecedor, List<int> LstIds, bool SoDadosPrincipais = false)
        {
            return Carrega(ComAmortizacoes, true, DataAmortizacao, ComLocalizacao, ComResponsavel, ComFornecedor, LstIds, SoDadosPrincipais);
        }

        private List<CInventario> Carrega(bool ComAmortizacoes, bool UsarGravadas, DateTime DataAmortizacao, bool ComLocalizacao, bool ComResponsavel,
            bool ComFornecedor, List<int> LstIds, bool SoDadosPrincipais)
        {
            string filtro = LstIds != null && LstIds.Count > 0 ? " WHERE Pk_Inventario IN " + Utils.BuildIN(LstIds.Distinct().ToList()) : "";
            DataTable dt = SQL.Q(BdItem.Inventario, "SELECT * FROM I_Inventario" + filtro + " ORDER BY NumInventario");
            var lista = dt.Rows.Cast<DataRow>().Select(r => new CInventario(r)).ToList();
            if (lista.Count == 0)
                return lista;
            string filtroFk = filtro.Replace("Pk_Inventario", "Fk_Inventario");
            if (!SoDadosPrincipais)
            {
                var aquisicoes = new Dictionary<int, CInventarioAquisicao>();
                foreach (DataRow r in SQL.Q(BdItem.Inventario, "SELECT * FROM I_InventarioAquisicao" + filtroFk).Rows)
                {
                    var aq = new CInventarioAquisicao
                    {
                        Pk_InventarioAquisicao = r.Try(I_InventarioAquisicao.Columns.Pk_InventarioAquisicao, 0),
                        Fk_Inventario = r.Try(I_InventarioAquisicao.Columns.Fk_Inventario, 0),
                        Fk_CodAquisicao = r.Try(I_InventarioAquisicao.Columns.Fk_CodAquisicao, 0),
                        Fk_TipoDespesaAquisicao = r.Try(I_InventarioAquisicao.Columns.Fk_TipoDespesaAquisicao, 0),
                        Valor = r.Try(I_InventarioAquisicao.Columns.Valor, 0.0)
                    };
                    if (!aquisicoes.ContainsKey(aq.Fk_Inventario))
                        aquisicoes.Add(aq.Fk_Inventario, aq);
                }
                var abates = new Dictionary<int, CInventarioAbate>();
                foreach (DataRow r in SQL.Q(BdItem.Inventario, "SELECT * FROM I_InventarioAbate" + filtroFk).Rows)
                {
                    var ab = new CInventarioAbate
                    {
                        Pk_InventarioAbate = r.Try(I_InventarioAbate.Columns.Pk_InventarioAbate, 0),
                        Fk_Inventario = r.Try(I_InventarioAbate.Columns.Fk_Inventario, 0),
                        Fk_CodAbate = r.Try(I_InventarioAbate.Columns.Fk_CodAbate, 0),
                        Data = r.Try(I_InventarioAbate.Columns.Data, DateTime.MinValue),
                        Receita = r.Try(I_InventarioAbate.Columns.Receita, 0.0),
                        ClassificacaoReceita = r.Try(I_InventarioAbate.Columns.ClassificacaoReceita, ""),
                        Fk_MotivoAbate = r.Try(I_InventarioAbate.Columns.Fk_MotivoAbate, 0)
                    };
                    if (!abates.ContainsKey(ab.Fk_Inventario))
                        abates.Add(ab.Fk_Inventario, ab);
                }
                var alteracoes = new MapasService().DevListaAlteracoes(0, DateTime.MaxValue).GroupBy(x => x.Fk_Inventario).ToDictionary(g => g.Key, g => g.ToList());
                foreach (var inv in lista)
                {
                    if (aquisicoes.ContainsKey(inv.Pk_Inventario)) inv.Aquisicao = aquisicoes[inv.Pk_Inventario];
                    inv.Aquisicao.Fk_Inventario = inv.Pk_Inventario;
                    if (abates.ContainsKey(inv.Pk_Inventario)) inv.Abate = abates[inv.Pk_Inventario];
                    inv.TemAbate = inv.Abate.Fk_CodAbate > 0;
                    inv.LstAlteracao = alteracoes.ContainsKey(inv.Pk_Inventario) ? alteracoes[inv.Pk_Inventario] : new List<CInventarioAlteracao>();
                }
            }
            if (ComLocalizacao)
            {
                var edificios = Nomes("SELECT PK_Edificio AS Pk, Descricao AS Nome FROM I_Edificio");
                var pisos = Nomes("SELECT PK_Piso AS Pk, Descricao AS Nome FROM I_Piso");
                var salas = Nomes("SELECT PK_Sala AS Pk, Descricao AS Nome FROM I_Sala");
                foreach (var inv in lista)
                {
                    inv.NomeEdificio = edificios.ContainsKey(inv.FK_Edificio) ? edificios[inv.FK_Edificio] : "";
                    inv.NomePiso = pisos.ContainsKey(inv.FK_Piso) ? pisos[inv.FK_Piso] : "";
                    inv.NomeSala = salas.ContainsKey(inv.FK_Sala) ? salas[inv.FK_Sala] : "";
                    inv.Localizacao = string.Join(" / ", new[] { inv.NomeEdificio, inv.NomePiso, inv.NomeSala }.Where(x => x != ""));
                }
            }
            if (ComResponsavel)
            {
                var responsaveis = Nomes("SELECT Pk_Responsavel AS Pk, Nome FROM I_Responsavel");
                foreach (var inv in lista)
                    inv.NomeResponsavel = responsaveis.ContainsKey(inv.Fk_Responsavel) ? responsaveis[inv.Fk_Responsavel] : "";
            }
            if (ComFornecedor)
            {
                var fornecedores = Nomes("SELECT Pk_Fornecedor AS Pk, Nome FROM I_Fornecedor");
                foreach (var inv in lista)
                    inv.NomeFornecedor = fornecedores.ContainsKey(inv.Fk_Fornecedor) ? fornecedores[inv.Fk_Fornecedor] : "";
            }
            if (ComAmortizacoes)
            {
                var gravadas = UsarGravadas ? GetDicIdInvAmortizacaoGravada(LstIds ?? new List<int>(), 0, 0) : new Dictionary<int, List<CAmortizacaoInventario>>();
                var dtos = DevDcAmortizacoes();
                var s = new InventarioService();
                var codAq = s.DevDcCodigoAquisicao();
                var codAbate = s.DevDcCodigoAbate();
                var codAlt = s.DevDcCodigoAlteracao();
                foreach (var inv in lista)
                {
                    if (gravadas.ContainsKey(inv.Pk_Inventario))
                        inv.LstAmortizacao = gravadas[inv.Pk_Inventario];
                    else if (dtos.ContainsKey(inv.Pk_Inventario) && !SoDadosPrincipais)
                        inv.ProcessaAmortizacaoAnualComMensal(dtos[inv.Pk_Inventario], codAlt, codAbate, codAq, inv.LstAlteracao,
                            inv.TemAbate ? inv.Abate : null, inv.Aquisicao, DataAmortizacao);
                }
            }
            return lista;
        }

        private static Dictionary<int, string> Nomes(string sql)
        {
            var dc = new Dictionary<int, string>();
            foreach (DataRow r in SQL.Q(BdItem.Inventario, sql).Rows)
                dc[r.Try("Pk", 0)] = r.Try("Nome", "");
            return dc;
        }

        /// <summary>The assets keyed by Pk_Inventario (the first one of a repeated key).</summary>
        public Dictionary<int, CInventario> ConverteParaDicionario(List<CInventario> LstInventario)
        {
            var dc = new Dictionary<int, CInventario>();
            foreach (var inv in LstInventario)
                if (!dc.ContainsKey(inv.Pk_Inventario))
                    dc.Add(inv.Pk_Inventario, inv);
            return dc;
        }

        /// <summary>
        /// How each asset is depreciated: from its date, over the useful life set for the asset
        /// (I_Amortizacao) or else its classification's, at 100/life % a year.
        /// </summary>
        public Dictionary<int, DTOAmortizacao> DevDcAmortizacoes()
        {
            DataTable dt = SQL.Q(BdItem.Inventario,
                "SELECT I_Inventario.Pk_Inventario, I_Inventario.Data, I_ClassificacaoInventario.VidaUtil AS VidaClasse, " +
                "I_ClassificacaoInventario.TaxaAmortizacao, I_Amortizacao.Pk_Amortizacao, I_Amortizacao.VidaUtil AS VidaBem, " +
                "I_InventarioAquisicao.Fk_CodAquisicao, I_InventarioAquisicao.Valor " +
                "FROM I_Inventario LEFT JOIN I_ClassificacaoInventario ON I_ClassificacaoInventario.Pk_ClassificacaoInventario = I_Inventario.Fk_ClassificacaoInventario " +
                "LEFT JOIN I_Amortizacao ON I_Amortizacao.Fk_Inventario = I_Inventario.Pk_Inventario " +
                "LEFT JOIN I_InventarioAquisicao ON I_InventarioAquisicao.Fk_Inventario = I_Inventario.Pk_Inventario");
            var dc = new Dictionary<int, DTOAmortizacao>();
            foreach (DataRow r in dt.Rows)
            {
                int pk = r.Try("Pk_Inventario", 0);
                if (dc.ContainsKey(pk))
                    continue;
                int vida = r["VidaBem"] != DBNull.Value ? r.Try("VidaBem", 0) : (int)Math.Round(r.Try("VidaClasse", 0.0));
                dc.Add(pk, new DTOAmortizacao
                {
                    Pk_amortizacao = r.Try("Pk_Amortizacao", 0),
                    IdInventario = pk,
                    Data = r.Try("Data", new DateTime(1900, 1, 1)),
                    Vida = vida,
                    Taxa = vida > 0 ? 100.0 / vida : r.Try("TaxaAmortizacao", 0.0),
                    ValorBruto = r.Try("Valor", 0.0),
                    Fk_CodigoAquisicao = r.Try("Fk_CodAquisicao", 0),
                    Tipo = "Aquisição"
                });
            }
            return dc;
        }

        /// <summary>The saved schedule lines dated from year AnoDe (0: any) to year AnoAte (0: any), by asset, in date order.</summary>
        public Dictionary<int, List<CAmortizacaoInventario>> GetDicIdInvAmortizacaoGravada(int AnoDe, int AnoAte)
        {
            return GetDicIdInvAmortizacaoGravada(new List<int>(), AnoDe, AnoAte);
        }

        private Dictionary<int, List<CAmortizacaoInventario>> GetDicIdInvAmortizacaoGravada(List<int> LstIds, int AnoDe, int AnoAte)
        {
            string sql = "SELECT * FROM I_AmortizacaoInventario WHERE 1 = 1 ";
            var parametros = new List<System.Data.SqlClient.SqlParameter>();
            if (LstIds.Count > 0) sql += "AND FkInventario IN " + Utils.BuildIN(LstIds.Distinct().ToList()) + " ";
            if (AnoDe > 0)
            {
                sql += "AND Data >= @De ";
                parametros.Add(SQL.Parameter("De", new DateTime(AnoDe, 1, 1)));
            }
            if (AnoAte > 0)
            {
                sql += "AND Data < @Ate ";
                parametros.Add(SQL.Parameter("Ate", new DateTime(AnoAte + 1, 1, 1)));
            }
            sql += "ORDER BY FkInventario, Data, Pk_AmortizacaoInventario";
            DataTable dt = SQL.Q(BdItem.Inventario, sql, parametros.ToArray());
            var dc = new Dictionary<int, List<CAmortizacaoInventario>>();
            foreach (DataRow r in dt.Rows)
            {
                var a = ParaCAmortizacao(r);
                if (!dc.ContainsKey(a.Fk_Iventario))
                    dc.Add(a.Fk_Iventario, new List<CAmortizacaoInventario>());
                dc[a.Fk_Iventario].Add(a);
            }
            return dc;
        }

        /// <summary>The saved disposal line of each disposed asset (its net value at disposal).</summary>
        public Dictionary<int, CAmortizacaoInventario> GetDicIdInvAmortizacaoAbate_Gravada()
        {
            DataTable dt = SQL.Q(BdItem.Inventario, "SELECT * FROM I_AmortizacaoInventario WHERE Tipo = 'Abate' ORDER BY FkInventario, Data, Pk_AmortizacaoInventario");
            var dc = new Dictionary<int, CAmortizacaoInventario>();
            foreach (DataRow r in dt.Rows)
            {
                var a = ParaCAmortizacao(r);
                dc[a.Fk_Iventario] = a;
            }
            return dc;
        }

        private static CAmortizacaoInventario ParaCAmortizacao(DataRow r)
        {
            var a = new CAmortizacaoInventario
            {
                Pk_AmortizacaoInventario = r.Try("Pk_AmortizacaoInventario", 0),
                Fk_Iventario = r.Try("FkInventario", 0),
                Data = r.Try("Data", DateTime.MinValue),
                ValorAmortizacao = r.Try("ValorAmortizacao", 0.0),
                ValorLiquido = r.Try("ValorLiquido", 0.0),
                ValorBruto = r.Try("ValorBruto", 0.0),
                ValorVariacao = r.Try("ValorVariacao", 0.0),
                Taxa = r.Try("Taxa", 0.0),
                VidaUtil = r.Try("VidaUtil", 0),
                Tipo = r.Try("Tipo", ""),
                TipoInfo = r.Try("TipoInfo", ""),
                CodigoAlteracao = r.Try("CodigoAlteracao", "")
            };
            a.Pk_Amortizacao = a.Pk_AmortizacaoInventario;
            a.AnosRestantes = a.VidaUtil;
            a.TipoStr = a.Tipo;
            return a;
        }

        /// <summary>The asset's schedule: computed afresh when Recalcular, else the saved one if there is one.</summary>
        public List<CAmortizacaoInventario> GetAmortizacoes(int PkInventario, bool Recalcular)
        {
            var inv = Carrega(true, !Recalcular, DateTime.Today, false, false, false, new List<int> { PkInventario }, false).FirstOrDefault();
            return inv == null || inv.LstAmortizacao == null ? new List<CAmortizacaoInventario>() : inv.LstAmortizacao;
        }

        /// <summary>Sets the asset's useful life (years).</summary>
        public void SaveVidaUtilInventario(int PkInventario, int VidaUtil, string Utilizador)
        {
            SQL.X(BdItem.Inventario,
                "INSERT INTO I_Amortizacao (Fk_Inventario, VidaUtil, ModifiedBy, ModifiedOn) VALUES (@Pk, @Vida, @User, @Agora) " +
                "ON CONFLICT (Fk_Inventario) DO UPDATE SET VidaUtil = EXCLUDED.VidaUtil, ModifiedBy = EXCLUDED.ModifiedBy, ModifiedOn = EXCLUDED.ModifiedOn",
                SQL.Parameter("Pk", PkInventario), SQL.Parameter("Vida", VidaUtil), SQL.Parameter("User", Utilizador ?? ""), SQL.Parameter("Agora", DateTime.Now));
        }

        /// <summary>
        /// Saves the lines as the schedule of their assets (replacing what was saved for them); the
        /// new keys go to LstPks when given.
        /// </summary>
        public void GravarAmortizacoes(string Utilizador, List<CAmortizacaoInventario> LstAmortizacoes, List<long> LstPks)
        {
            foreach (int pk in LstAmortizacoes.Select(x => x.Fk_Iventario).Distinct())
                SQL.X(BdItem.Inventario, "DELETE FROM I_AmortizacaoInventario WHERE FkInventario = @Pk", SQL.Parameter("Pk", pk));
            foreach (var a in LstAmortizacoes)
            {
                DataTable dt = SQL.Q(BdItem.Inventario,
                    "INSERT INTO I_AmortizacaoInventario (FkInventario, Data, ValorAmortizacao, ValorLiquido, ValorBruto, ValorVariacao, Taxa, VidaUtil, Tipo, TipoInfo, CodigoAlteracao, CreatedBy, CreatedOn) " +
                    "VALUES (@Fk, @Data, @Amort, @Liquido, @Bruto, @Variacao, @Taxa, @Vida, @Tipo, @TipoInfo, @Cod, @User, @Agora) RETURNING Pk_AmortizacaoInventario",
                    SQL.Parameter("Fk", a.Fk_Iventario), SQL.Parameter("Data", a.Data), SQL.Parameter("Amort", a.ValorAmortizacao),
                    SQL.Parameter("Liquido", a.ValorLiquido), SQL.Parameter("Bruto", a.ValorBruto), SQL.Parameter("Variacao", a.ValorVariacao),
                    SQL.Parameter("Taxa", a.Taxa), SQL.Parameter("Vida", a.VidaUtil), SQL.Parameter("Tipo", a.Tipo ?? ""), SQL.Parameter("TipoInfo", a.TipoInfo ?? ""),
                    SQL.Parameter("Cod", a.CodigoAlteracao ?? ""), SQL.Parameter("User", Utilizador ?? ""), SQL.Parameter("Agora", DateTime.Now));
                a.Pk_Amortizacao = dt.Rows[0].Try("Pk_AmortizacaoInventario", 0);
                if (LstPks != null)
                    LstPks.Add(a.Pk_Amortizacao);
            }
        }

        /// <summary>The assets disposed of (with a disposal code) in the month of the year.</summary>
        public List<int> GetPkBensAbatidos(int Ano, int Mes)
        {
            return GetPkBensAbatidos(Ano, Mes, Mes);
        }

        /// <summary>The assets disposed of (with a disposal code) from MesInicial to MesFinal of the year.</summary>
        public List<int> GetPkBensAbatidos(int Ano, int MesInicial, int MesFinal)
        {
            DataTable dt = SQL.Q(BdItem.Inventario,
                "SELECT DISTINCT Fk_Inventario FROM I_InventarioAbate WHERE Fk_CodAbate > 0 AND YEAR(Data) = @Ano AND MONTH(Data) BETWEEN @MesInicial AND @MesFinal",
                SQL.Parameter("Ano", Ano), SQL.Parameter("MesInicial", MesInicial), SQL.Parameter("MesFinal", MesFinal));
            return dt.ColumnAsList<int>("Fk_Inventario");
        }
    }
}
