/*
 * Turns a room's stock check (CInfoConferencia) into a PDF or an .xls workbook, both headed by the
 * same fields from CabecalhoConferencia with one row per check line in LinhasConf order. It also
 * renders a civil year's check errors as a landscape PDF. The two check-sheet methods return null
 * when there is no check or its IdConf is 0.
 */
using System.Collections.Generic;
using System.Linq;
using Dradetix.Models;
using InovarMais.Reporting;
using ManageExcel;
using NPOI.SS.UserModel;
using Relatorios.Inventario;

namespace Dradetix.Services
{
    public partial class ImprimirService
    {
        /// <summary>The check sheet of a room (PDF): its assets and whether each was confirmed; null for an empty sheet (no log).</summary>
        public byte[] GeraMapaConf(CInfoConferencia Conf)
        {
            // An IdConf of 0 marks a sheet with no check log, so no document is produced rather
            // than one with only a header.
            if (Conf == null || Conf.IdConf == 0)
                return null;
            var rep = new RelatorioGenerico("Conferência de Bens");
            CabecalhoConferencia(Conf).ForEach(c => rep.AdicionaCampo(c.Key, c.Value));
            rep.Colunas.AddRange(new[] { "Nº Inventário", "Designação", "Conferido" });
            rep.ColunasNumericas.Add(0);
            // Null asset names print as empty cells, and the confirmed flag prints as "Sim" or
            // "Não".
            rep.Linhas.AddRange(Conf.LinhasConf.Select(l => new[] { l.NumInventario.ToString(), l.NomeBem ?? "", l.Conferido ? "Sim" : "Não" }));
            return rep.ToPDF();
        }

        /// <summary>The check sheet of a room as an .xls workbook; null for an empty sheet (no log).</summary>
        public byte[] CriarExcelConferencias(CInfoConferencia Conf)
        {
            if (Conf == null || Conf.IdConf == 0)
                return null;
            var xls = new PretyXLS();
            xls.CreatSingleShet("Conferência de Bens");
            xls.AddRow(new[] { new PretyXLS.Cell("Conferência de Bens", 3, 64, HorizontalAlignment.Left) }, 12, 0);
            // Each header pair becomes its own row, with the label in one cell and the value in
            // the next, above the column titles.
            foreach (var c in CabecalhoConferencia(Conf))
                xls.AddRow(new[] { new PretyXLS.Cell(c.Key, 1, 64, HorizontalAlignment.Left), new PretyXLS.Cell(c.Value, 2, 64, HorizontalAlignment.Left) }, 10, 0);
            xls.AddRow(new[] { "Nº Inventário", "Designação", "Conferido" }.Select(t => new PretyXLS.Cell(t, 1, 22, HorizontalAlignment.Center)).ToArray(), 10, 0);
            foreach (var l in Conf.LinhasConf)
                xls.AddRow(new[] { new PretyXLS.Cell(l.NumInventario.ToString(), 1, 64, HorizontalAlignment.Right), new PretyXLS.Cell(l.NomeBem ?? "", 1, 64, HorizontalAlignment.Left),
                    new PretyXLS.Cell(l.Conferido ? "Sim" : "Não", 1, 64, HorizontalAlignment.Center) }, 10, 0);
            xls.SetColumnSize(0, 4000);
            xls.SetColumnSize(1, 12000);
            xls.SetColumnSize(2, 3000);
            return xls.AsByteArray();
        }

        private static List<KeyValuePair<string, string>> CabecalhoConferencia(CInfoConferencia Conf)
        {
            // "Local" is taken from the first line's full path, so an empty sheet shows "".
            // "Conferidos" counts the confirmed lines against all lines: for example, 7 confirmed
            // out of 10 gives "7 de 10".
            return new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Ano civil", Conf.AnoCivil.ToString()),
                new KeyValuePair<string, string>("Local", Conf.LinhasConf.Select(l => l.CaminhoLocalCompleto).FirstOrDefault() ?? ""),
                new KeyValuePair<string, string>("Estado", Conf.EstaTrancado ? "Trancada" : "Aberta"),
                new KeyValuePair<string, string>("Conferidos", Conf.LinhasConf.Count(l => l.Conferido) + " de " + Conf.LinhasConf.Count)
            };
        }

        /// <summary>The report of the errors of the stock checks of a civil year (PDF).</summary>
        public byte[] GeraMapaErrosConf(CInfoErrosConferencia Info)
        {
            // Six columns are printed, so the page is set to landscape.
            var rep = new RelatorioGenerico("Erros de Conferência de Bens") { Paisagem = true };
            rep.AdicionaCampo("Ano civil", Info.AnoCivil.ToString());
            rep.AdicionaCampo("Erros", Info.Erros.Count.ToString());
            rep.Colunas.AddRange(new[] { "Data", "Local da conferência", "Nº Inventário", "Designação", "Erro", "Utilizador" });
            rep.ColunasNumericas.Add(2);
            // Dates carry both day and time. Null names, errors and users print as empty text.
            rep.Linhas.AddRange(Info.Erros.Select(e => new[] { e.Data.ToString("dd-MM-yyyy HH:mm"), e.Local, e.NumInventario.ToString(), e.NomeBem ?? "", e.Erro ?? "", e.Utilizador ?? "" }));
            return rep.ToPDF();
        }
    }
}
