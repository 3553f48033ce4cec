using Dradetix.Models;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Dradetix.Services.SNC
{
    public partial class ContabilidadeSNC
    {
        /// <summary>
        /// The SNC account that takes the place of the class 42 account of a classification such as
        /// "42.6.1 Equipamento administrativo" (I_EquivalenciaContasSNC, longest match first); ""
        /// when there is none.
        /// </summary>
        public string GetContaSNCPorClassificacaoDRADETIX(string classificacao)
        {
            if (string.IsNullOrWhiteSpace(classificacao))
                return "";
            string codigo = classificacao.Trim().Split(' ')[0].Replace(".", "");
            var dt = SQL.Q(BdItem.InventarioBd, "SELECT Classe42, ContaSNC FROM I_EquivalenciaContasSNC");
            var eq = dt.Rows.Cast<DataRow>().Select(r => new { Classe = r.Try("Classe42", "").Replace(".", ""), Conta = r.Try("ContaSNC", "") })
                .Where(x => x.Classe.Length > 0 && codigo.StartsWith(x.Classe)).OrderByDescending(x => x.Classe.Length).FirstOrDefault();
            return eq == null ? "" : eq.Conta;
        }

        /// <summary>
        /// The assets disposed of in the year whose saved depreciation does not end with their
        /// disposal: the disposal line is missing, or lines charge depreciation from the disposal
        /// month on. LstAm holds the lines that put it right (worked out again), each marked Gravar
        /// and carrying the key of the saved line of the same day it replaces, and the saved charges
        /// past the disposal turned into lines of no charge.
        /// </summary>
        public List<InventarioErrosAmortizacao> GetValidacaoErrosAbatesAmortizacoes(int ano)
        {
            var lista = new List<InventarioErrosAmortizacao>();
            var dt = SQL.Q(BdItem.InventarioBd,
                "SELECT i.Pk_Inventario, i.NumInventario, ab.Data FROM I_Inventario i INNER JOIN I_InventarioAbate ab ON ab.Fk_Inventario = i.Pk_Inventario " +
                "WHERE ab.Fk_CodAbate > 0 AND YEAR(ab.Data) = @Ano ORDER BY i.NumInventario", SQL.Parameter("Ano", ano));
            var srv = new InvService();
            foreach (DataRow r in dt.Rows)
            {
                int pk = r.Try("Pk_Inventario", 0);
                DateTime data = r.Try("Data", DateTime.MinValue);
                var inicioMes = new DateTime(data.Year, data.Month, 1);
                var gravadas = srv.GetAmortizacoes(pk, false);
                string erro = !gravadas.Exists(x => x.Tipo == "Abate") ? "Não tem a linha de abate gravada"
                    : gravadas.Exists(x => x.Tipo != "Abate" && x.Data >= inicioMes && x.ValorAmortizacao != 0) ? "Tem amortizações gravadas depois do abate" : "";
                if (erro == "")
                    continue;
                var calculadas = srv.GetAmortizacoes(pk, true);
                var abate = calculadas.FindLast(x => x.Tipo == "Abate");
                var corretas = calculadas.FindAll(x => x.Data >= inicioMes);
                foreach (var l in corretas)
                {
                    var g = gravadas.Find(x => x.Data == l.Data && x.Tipo == l.Tipo);
                    l.Pk_Amortizacao = g == null ? 0 : g.Pk_Amortizacao;
                    l.Gravar = true;
                }
                // A saved charge the schedule no longer has (from the disposal month on) is put right
                // as a line of no charge at the disposal's net value: saving the lines cannot delete.
                foreach (var g in gravadas.FindAll(x => x.Tipo != "Abate" && x.Data >= inicioMes && x.ValorAmortizacao != 0
                    && !corretas.Exists(c => c.Pk_Amortizacao == x.Pk_Amortizacao)))
                {
                    g.ValorLiquido = abate != null ? abate.ValorLiquido : g.ValorLiquido + g.ValorAmortizacao;
                    g.ValorAmortizacao = 0;
                    g.Gravar = true;
                    corretas.Add(g);
                }
                corretas = corretas.OrderBy(x => x.Data).ToList();
                lista.Add(new InventarioErrosAmortizacao { IdInventario = pk, NumInventario = r.Try("NumInventario", 0), Erro = erro, LstAm = corretas });
            }
            return lista;
        }
    }
}
