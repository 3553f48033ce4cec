/*
 * Repairs and bulk-edits asset data in the inventory database. A shared helper deletes duplicate
 * disposal or acquisition rows, keeping the lowest key per asset. FiltroIguais builds the WHERE
 * text that matches assets identical to a given one, appending its values to the caller's
 * parameter list. That filter is used once to count the matches and once to rewrite their
 * acquisition date, recompute depreciation and log each change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using InvDAL.Dto;

namespace InvDAL.DAL
{
    public partial class InventarioService
    {
        /// <summary>Keeps the first disposal row of each asset (the one the program shows) and deletes the others, logging each asset.</summary>
        public void CorrigeAbatesRepetidos(string user)
        {
            ApagaLinhasRepetidas("I_InventarioAbate", "Pk_InventarioAbate", "ABATE REPETIDO REMOVIDO", user);
        }

        /// <summary>Keeps the first acquisition row of each asset (the one the program shows) and deletes the others, logging each asset.</summary>
        public void CorrigeAquisicoesRepetidas(string user)
        {
            ApagaLinhasRepetidas("I_InventarioAquisicao", "Pk_InventarioAquisicao", "AQUISICAO REPETIDA REMOVIDA", user);
        }

        private static void ApagaLinhasRepetidas(string tabela, string colunaPk, string accao, string user)
        {
            // Only assets with more than one row are returned. For example, rows 10, 12 and 15 for
            // asset 7 give Manter 10 and Total 3. tabela and colunaPk go into the SQL text itself,
            // so they must be table and column names.
            var dt = SQL.Q(BdItem.InventarioBd, "SELECT Fk_Inventario, MIN(" + colunaPk + ") AS Manter, COUNT(*) AS Total FROM " + tabela +
                " GROUP BY Fk_Inventario HAVING COUNT(*) > 1");
            var log = new ServicoLog();
            foreach (DataRow r in dt.Rows)
            {
                int pkInv = r.Try("Fk_Inventario", 0);
                // Deletes every row of that asset except Manter, so in the example rows 12 and 15
                // go and row 10 stays.
                SQL.X(BdItem.InventarioBd, "DELETE FROM " + tabela + " WHERE Fk_Inventario = @Inv AND " + colunaPk + " <> @Manter",
                    SQL.Parameter("Inv", pkInv), SQL.Parameter("Manter", r.Try("Manter", 0)));
                // One log entry is written per asset, not per deleted row. It carries the row
                // count before the delete and the key that was kept.
                log.RegistarLog(accao, pkInv, "Registos: " + r.Try("Total", 0L), "Mantido: " + r.Try("Manter", 0), user);
            }
        }

        /// <summary>How many assets are identical to the given one (itself included): same acquisition day, descriptions, classifications, sizes, supplier, manager and location.</summary>
        public int DevTotalInventariosIguais(DTOInventario inv)
        {
            var p = new List<SqlParameter>();
            return SQL.Q(BdItem.InventarioBd, "SELECT Pk_Inventario FROM I_Inventario WHERE " + FiltroIguais(inv, p), p.ToArray()).Rows.Count;
        }

        /// <summary>
        /// Gives the acquisition date (yyyy-MM-dd) to every asset identical to the given one, works
        /// their depreciation out again from the earlier of the two dates and logs each; false, with
        /// the reason in erro, when there is none.
        /// </summary>
        public bool AtualizaDataInventariosIguais(DTOInventario inv, string data, string user, ref string erro)
        {
            // Parsed before any query runs, so text not in yyyy-MM-dd form throws a
            // FormatException and nothing is changed.
            DateTime nova = DateTime.ParseExact(data, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            var p = new List<SqlParameter>();
            // FiltroIguais runs while the SQL text is built, before p.ToArray() is evaluated, so
            // the array already holds its parameters. Any split of these calls must keep that
            // order.
            var dt = SQL.Q(BdItem.InventarioBd, "SELECT Pk_Inventario, NumInventario, Data FROM I_Inventario WHERE " + FiltroIguais(inv, p), p.ToArray());
            if (dt.Rows.Count == 0)
            {
                erro = "Não existem bens iguais ao indicado";
                return false;
            }
            var amortizacoes = new Dradetix.Services.InvService();
            var log = new ServicoLog();
            foreach (DataRow r in dt.Rows)
            {
                int pk = r.Try(I_Inventario.Columns.Pk_Inventario, 0);
                // The asset's current date, or the new one when the row has none. In that case the
                // depreciation start below is the new date.
                DateTime antiga = r.Try(I_Inventario.Columns.Data, nova);
                SQL.X(BdItem.InventarioBd, "UPDATE I_Inventario SET Data = @Data, ModifiedOn = @Agora WHERE Pk_Inventario = @Pk",
                    SQL.Parameter("Data", nova), SQL.Parameter("Agora", DateTime.Now), SQL.Parameter("Pk", pk));
                // Depreciation is redone from the earlier of the two dates. Old 2020-03-15 and new
                // 2019-06-01 start at 2019-06-01, while old 2020-03-15 and new 2021-01-10 start at
                // 2020-03-15.
                amortizacoes.GravaNovasAmortizacoes(DateTime.Today.Year, DateTime.Today.Month, pk, user, "LOG_ALTEROU_DATA_AQUISICAO", antiga < nova ? antiga : nova);
                log.RegistarLog("DATA AQUISICAO ALTERADA", pk, "NumInventario:" + r.Try(I_Inventario.Columns.NumInventario, 0) + ", Data: " + antiga.ToString("dd-MM-yyyy"),
                    "Data: " + nova.ToString("dd-MM-yyyy"), user);
            }
            return true;
        }

        /// <summary>The WHERE text matching the assets identical to inv, its values added to p.</summary>
        private static string FiltroIguais(DTOInventario inv, List<SqlParameter> p)
        {
            // A day range instead of equality ignores the time of day. A Data of 2023-05-04 14:30
            // matches any row from 2023-05-04 00:00 up to, but not including, 2023-05-05 00:00.
            var filtros = new List<string> { "Data >= @Dia AND Data < @DiaSeguinte" };
            p.Add(SQL.Parameter("Dia", inv.Data.Date));
            p.Add(SQL.Parameter("DiaSeguinte", inv.Data.Date.AddDays(1)));
            // Each column name also names its parameter, so keys must be unique across both
            // dictionaries and must differ from Dia and DiaSeguinte. Note that Designacao is
            // compared against inv.Classificacao.
            var textos = new Dictionary<string, string>
            {
                { I_Inventario.Columns.Designacao, inv.Classificacao }, { I_Inventario.Columns.Nome, inv.Nome },
                { I_Inventario.Columns.ClassificacaoEconomica, inv.Ceconomica }, { I_Inventario.Columns.ClassificacaoFuncional, inv.Cfuncional },
                { I_Inventario.Columns.ClassificacaoPatrimonial, inv.Cpatrimonial }, { I_Inventario.Columns.Cor, inv.Cor }, { I_Inventario.Columns.Modelo, inv.Modelo },
                { I_Inventario.Columns.RefMarca, inv.RefMarca }, { I_Inventario.Columns.Observacao, inv.Observacao },
                { I_Inventario.Columns.NumRequisicaoOficial, inv.NumRequisicaoOficial }, { I_Inventario.Columns.NumFactura, inv.NumFactura }
            };
            var numeros = new Dictionary<string, object>
            {
                { I_Inventario.Columns.Altura, inv.Altura }, { I_Inventario.Columns.Comprimento, inv.Comprimento }, { I_Inventario.Columns.Largura, inv.Largura },
                { I_Inventario.Columns.Fk_Actividade, inv.Fk_Actividade }, { I_Inventario.Columns.Fk_ClassificacaoInventario, inv.Fk_ClassificacaoInventario },
                { I_Inventario.Columns.Fk_Fornecedor, inv.Fk_Fornecedor }, { I_Inventario.Columns.FK_Edificio, inv.FK_Edificio }, { I_Inventario.Columns.FK_Piso, inv.FK_Piso },
                { I_Inventario.Columns.FK_Sala, inv.FK_Sala }, { I_Inventario.Columns.Fk_Responsavel, inv.Fk_Responsavel }
            };
            foreach (var t in textos)
            {
                // A null column and a null value both become empty text, so null and '' count as
                // equal.
                filtros.Add("COALESCE(" + t.Key + ", '') = @" + t.Key);
                p.Add(SQL.Parameter(t.Key, t.Value ?? ""));
            }
            foreach (var n in numeros)
            {
                filtros.Add("COALESCE(" + n.Key + ", 0) = @" + n.Key);
                p.Add(SQL.Parameter(n.Key, n.Value));
            }
            return string.Join(" AND ", filtros);
        }
    }
}
