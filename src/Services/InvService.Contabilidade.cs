using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dradetix.Models;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using InvDAL.Dto;

namespace Dradetix.Services
{
    /// <summary>
    /// The asset register with its depreciation: assets as CInventario, their depreciation setup
    /// and the schedule lines saved in I_Amortizacao.
    /// </summary>
    public partial class InvService
    {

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
        /// (I_AmortizacaoInventario) or else its classification's, at 100/life % a year.
        /// </summary>
        public Dictionary<int, DTOAmortizacao> DevDcAmortizacoes()
        {
            DataTable dt = SQL.Q(BdItem.Inventario,
                "SELECT I_Inventario.Pk_Inventario, I_Inventario.Data, I_ClassificacaoInventario.VidaUtil AS VidaClasse, " +
                "I_ClassificacaoInventario.TaxaAmortizacao, I_AmortizacaoInventario.Pk_AmortizacaoInventario AS Pk_Amortizacao, I_AmortizacaoInventario.VidaUtil AS VidaBem, " +
                "I_InventarioAquisicao.Fk_CodAquisicao, I_InventarioAquisicao.Valor " +
                "FROM I_Inventario LEFT JOIN I_ClassificacaoInventario ON I_ClassificacaoInventario.Pk_ClassificacaoInventario = I_Inventario.Fk_ClassificacaoInventario " +
                "LEFT JOIN I_AmortizacaoInventario ON I_AmortizacaoInventario.Fk_Inventario = I_Inventario.Pk_Inventario " +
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
            string sql = "SELECT * FROM I_Amortizacao WHERE 1 = 1 ";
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
            sql += "ORDER BY FkInventario, Data, Pk_Amortizacao";
            DataTable dt = SQL.Q(BdItem.Inventario, sql, parametros.ToArray());
            var dc = new Dictionary<int, List<CAmortizacaoInventario>>();
            foreach (DataRow r in dt.Rows)
            {
                var a = LinhaGravada(r);
                if (!dc.ContainsKey(a.Fk_Iventario))
                    dc.Add(a.Fk_Iventario, new List<CAmortizacaoInventario>());
                dc[a.Fk_Iventario].Add(a);
            }
            return dc;
        }

        /// <summary>The saved disposal line of each disposed asset (its net value at disposal).</summary>
        public Dictionary<int, CAmortizacaoInventario> GetDicIdInvAmortizacaoAbate_Gravada()
        {
            DataTable dt = SQL.Q(BdItem.Inventario, "SELECT * FROM I_Amortizacao WHERE Tipo = 'Abate' ORDER BY FkInventario, Data, Pk_Amortizacao");
            var dc = new Dictionary<int, CAmortizacaoInventario>();
            foreach (DataRow r in dt.Rows)
            {
                var a = LinhaGravada(r);
                dc[a.Fk_Iventario] = a;
            }
            return dc;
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
