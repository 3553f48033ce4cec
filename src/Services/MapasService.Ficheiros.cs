/*
 * Exports the inventory to a legacy .xls workbook with NPOI and stores the label printing layout.
 * The export runs one query that joins each asset to its classification, acquisition, disposal,
 * location, responsible person and supplier. It picks the cells by column name through two
 * parallel arrays, writes one sheet row per data row, and returns the file as a read-only stream.
 * Label settings are saved on the row keyed by conf.Id. They are read back from row 1, with a
 * default layout while that row has no column count.
 */
using Dradetix.Models;
using InovarMais.Core;
using InovarMais.Core.Shared;
using InvDAL.DAL;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Data;
using System.IO;
using System.Linq;

namespace Dradetix.Services
{
    public partial class MapasService
    {
        /// <summary>
        /// The whole inventory as one .xls sheet, by inventory number; null when there is no asset.
        /// The "Inovar" layout adds the internal key first and the accounting classifications last.
        /// </summary>
        public MemoryStream GerarInventarioExcel(bool isInovar)
        {
            DataTable dt = SQL.Q(BdItem.InventarioBd,
                "SELECT i.Pk_Inventario, i.NumInventario, i.Nome, i.Designacao, c.Classificacao, c.Designacao AS DesignacaoClassificacao, i.Data, aq.Valor, " +
                "e.Descricao AS Edificio, p.Descricao AS Piso, s.Descricao AS Sala, r.Nome AS Responsavel, f.Nome AS Fornecedor, " +
                "i.RefMarca, i.Modelo, i.NSerie, i.NumFactura, ab.Data AS DataAbate, i.Observacao, " +
                "i.ContaSNC, i.ClassificacaoEconomica, i.ClassificacaoPatrimonial, i.ClassificacaoFuncional " +
                "FROM I_Inventario i " +
                "LEFT JOIN I_ClassificacaoInventario c ON c.Pk_ClassificacaoInventario = i.Fk_ClassificacaoInventario " +
                "LEFT JOIN I_InventarioAquisicao aq ON aq.Fk_Inventario = i.Pk_Inventario " +
                "LEFT JOIN I_InventarioAbate ab ON ab.Fk_Inventario = i.Pk_Inventario " +
                "LEFT JOIN I_Edificio e ON e.PK_Edificio = i.FK_Edificio " +
                "LEFT JOIN I_Piso p ON p.PK_Piso = i.FK_Piso " +
                "LEFT JOIN I_Sala s ON s.PK_Sala = i.FK_Sala " +
                "LEFT JOIN I_Responsavel r ON r.Pk_Responsavel = i.Fk_Responsavel " +
                "LEFT JOIN I_Fornecedor f ON f.Pk_Fornecedor = i.Fk_Fornecedor " +
                "ORDER BY i.NumInventario, i.Pk_Inventario");
            // The method returns null instead of an empty workbook, so callers must check for
            // null.
            if (dt.Rows.Count == 0)
                return null;

            // The two arrays run in parallel: entry i of each fills sheet column i. Both must keep
            // the same length and order, and every name must be a column selected above.
            string[] colunas = { "NumInventario", "Nome", "Designacao", "Classificacao", "DesignacaoClassificacao", "Data", "Valor", "Edificio", "Piso", "Sala",
                "Responsavel", "Fornecedor", "RefMarca", "Modelo", "NSerie", "NumFactura", "DataAbate", "Observacao" };
            string[] titulos = { "Nº Inventário", "Nome", "Designação", "Classificação", "Designação Classificação", "Data Aquisição", "Valor Aquisição", "Edifício", "Piso", "Sala",
                "Responsável", "Fornecedor", "Marca", "Modelo", "Nº Série", "Nº Factura", "Data Abate", "Observações" };
            if (isInovar)
            {
                // The Inovar layout has 1 + 18 + 4 = 23 columns. Putting Id first moves every
                // other column one place to the right.
                colunas = new[] { "Pk_Inventario" }.Concat(colunas).Concat(new[] { "ContaSNC", "ClassificacaoEconomica", "ClassificacaoPatrimonial", "ClassificacaoFuncional" }).ToArray();
                titulos = new[] { "Id" }.Concat(titulos).Concat(new[] { "Conta SNC", "Cl. Económica", "Cl. Patrimonial", "Cl. Funcional" }).ToArray();
            }

            var wb = new HSSFWorkbook();
            ISheet folha = wb.CreateSheet("Inventario");
            // This one date style is created once and shared by all date cells, because an .xls
            // workbook can hold only a limited number of cell styles.
            ICellStyle estiloData = wb.CreateCellStyle();
            estiloData.DataFormat = wb.CreateDataFormat().GetFormat("dd/mm/yyyy");
            // Headers go in row 0, so data starts at row 1.
            IRow cab = folha.CreateRow(0);
            for (int i = 0; i < titulos.Length; i++)
                cab.CreateCell(i).SetCellValue(titulos[i]);
            int linha = 1;
            foreach (DataRow r in dt.Rows)
            {
                IRow row = folha.CreateRow(linha++);
                for (int i = 0; i < colunas.Length; i++)
                {
                    // Indexing by name throws if the name is missing from the query's columns.
                    object v = r[colunas[i]];
                    // No cell is created for a NULL value, so that cell stays blank in the sheet.
                    if (v == DBNull.Value)
                        continue;
                    ICell cel = row.CreateCell(i);
                    // A DateTime is stored as an Excel date number and shows as a date only
                    // through estiloData.
                    if (v is DateTime)
                    {
                        cel.SetCellValue((DateTime)v);
                        cel.CellStyle = estiloData;
                    }
                    else if (v is int || v is long || v is double || v is decimal || v is float)
                        cel.SetCellValue(Convert.ToDouble(v));
                    else
                        cel.SetCellValue(Convert.ToString(v));
                }
            }
            // Columns are sized after all rows are written, so the widths fit the longest content.
            for (int i = 0; i < titulos.Length; i++)
                folha.AutoSizeColumn(i);

            // ToArray copies the bytes, which lets the using block dispose the first stream. The
            // stream returned is not writable and starts at position 0.
            using (var ms = new MemoryStream())
            {
                wb.Write(ms);
                byte[] b = ms.ToArray();
                // Its buffer is exactly the document, so GetBuffer() gives the file and nothing more.
                return new MemoryStream(b, 0, b.Length, false, true);
            }
        }

        /// <summary>Keeps the layout of the labels being printed on the label settings' row (conf.Id).</summary>
        public void SaveConfigEtiquetas(CConfigEtiquetas conf, string utilizador)
        {
            // If there is no row with that key, the key is set to conf.Id so the new row gets that
            // key.
            var ce = new I_ConfigEtiquetas(conf.Id);
            if (ce.IsNew)
                ce.PK_ConfigEtiquetas = conf.Id;
            // All 13 layout fields are copied. Logotipo is not written, so saving the layout
            // leaves the stored logo as it is.
            ce.Altura = conf.Altura;
            ce.NColunas = conf.NColunas;
            ce.MargemEsquerda = conf.MargemEsquerda;
            ce.MargemDireita = conf.MargemDireita;
            ce.MargemSuperior = conf.MargemSuperior;
            ce.MargemInferior = conf.MargemInferior;
            ce.LegendaNoCodigo = conf.LegendaNoCodigo;
            ce.LarguraPagina_mm = conf.LarguraPagina_mm;
            ce.EspacamentoVertical = conf.EspacamentoVertical;
            ce.Todos = conf.Todos;
            ce.MostrarLocal = conf.MostrarLocal;
            ce.TamanhoTexto_pt = conf.TamanhoTexto_pt;
            ce.EspacamentoHorizontal = conf.EspacamentoHorizontal;
            ce.Save(utilizador);
        }

        /// <summary>
        /// The label settings (row 1) with the logo; until labels are first printed, the layout the
        /// labels route uses by default.
        /// </summary>
        public CConfigEtiquetas GetConfiguracaoEtiquetas()
        {
            // Reading always uses row 1, whatever key SaveConfigEtiquetas was given.
            var ce = new I_ConfigEtiquetas(1);
            // A column count of 0 means no layout has been saved. In that case the defaults are
            // used: height 28, one column, zero margins, page width 50, vertical spacing 3, text
            // size 5.67 and horizontal spacing 0, with the stored logo kept.
            if (ce.NColunas == 0)
                return new CConfigEtiquetas(1, 28, 1, 0, 0, 0, 0, false, 50, 3, false, false, 5.67, ce.Logotipo, 0, false);
            // The arguments follow the same order as the default call above, and the last argument
            // is false in both.
            return new CConfigEtiquetas(1, ce.Altura, ce.NColunas, ce.MargemEsquerda, ce.MargemDireita, ce.MargemSuperior, ce.MargemInferior,
                ce.LegendaNoCodigo, ce.LarguraPagina_mm, ce.EspacamentoVertical, ce.Todos, ce.MostrarLocal, ce.TamanhoTexto_pt, ce.Logotipo,
                ce.EspacamentoHorizontal, false);
        }
    }
}
