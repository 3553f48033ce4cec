/*
 * Reads fixed-asset figures from the Base database and totals them per ContaSNC account.
 * Alteration totals for codes AV, GR and VE, and separately for code DE, come from one SQL query
 * each, as do acquisition totals by code. In each query SubSonic builds the select and joins,
 * hand-written WHERE, GROUP BY and HAVING text is appended, and each result row is mapped to a
 * value object. Disposal totals instead list single disposals, price each one with net values
 * fetched through InvService, and group them in memory by account and disposal code. Every method
 * returns a new list, which is empty when nothing matches.
 */
using Dradetix.Models;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Extensions.Text;
using InovarMais.Core.Shared;
using InvDAL.DAL;
using SubSonic;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace Dradetix.Services {
    public class AtivosFixosService {
        /// <summary>
        /// Sums ValorAlteracao per ContaSNC over alterations coded AV, GR or VE whose alteration
        /// date falls in Ano. The HAVING clause drops accounts whose sum is zero, so an account
        /// with +100 and -100 in that year gives no row at all.
        /// </summary>
        public List<ValorAlterPatrimoniaisPorConta> GetValorAcrescimosPorConta(int Ano) {
            var result = new List<ValorAlterPatrimoniaisPorConta>();

            var s = DB.Select(I_Inventario.ContaSNCColumn.QualifiedName, "SUM(" + I_InventarioAlteracao.ValorAlteracaoColumn.QualifiedName + ") AS Valor ");
            // Only SELECT, FROM and the two inner joins come from SubSonic. The WHERE text below
            // is joined straight onto the built statement.
            string _cmdSelectSQL = s.From(I_Inventario.Schema)
                                        .InnerJoin(I_InventarioAlteracao.Fk_InventarioColumn, I_Inventario.Pk_InventarioColumn)
                                        .InnerJoin(I_CodAlteracao.Pk_CodAlteracaoColumn, I_InventarioAlteracao.Fk_CodAlteracaoColumn).BuildSqlStatement();

            _cmdSelectSQL = _cmdSelectSQL + "WHERE YEAR(" + I_InventarioAlteracao.DataColumn.QualifiedName + ")=@Ano  AND " +
                                                 I_CodAlteracao.CodigoColumn.QualifiedName + " IN ('AV','GR','VE') ";
            _cmdSelectSQL = _cmdSelectSQL + "GROUP BY " + I_Inventario.ContaSNCColumn.QualifiedName + " ";
            _cmdSelectSQL = _cmdSelectSQL + "HAVING SUM(" + I_InventarioAlteracao.ValorAlteracaoColumn + ")<>0";


            // Ano is bound as the @Ano parameter and is not spliced into the SQL text.
            var dtResults = SQL.Q(BdItem.Base, _cmdSelectSQL, SQL.Parameter("Ano", Ano));
            foreach(DataRow row in dtResults.Rows) {
                // Fallbacks of an empty account and 0.0 are passed to Try for each column.
                string contaSNC = row.Try(I_Inventario.Columns.ContaSNC, "");

                double valor = row.Try("Valor", 0.0);

                result.Add(new ValorAlterPatrimoniaisPorConta(contaSNC, valor));
            }

            return result;
        }
        /// <summary>
        /// Same query as the year overload but with no date filter, so it totals the AV, GR and VE
        /// alterations over every year and binds no parameters.
        /// </summary>
        public List<ValorAlterPatrimoniaisPorConta> GetValorAcrescimosPorConta() {
            var result = new List<ValorAlterPatrimoniaisPorConta>();

            var s = DB.Select(I_Inventario.ContaSNCColumn.QualifiedName, "SUM(" + I_InventarioAlteracao.ValorAlteracaoColumn.QualifiedName + ") AS Valor ");
            string _cmdSelectSQL = s.From(I_Inventario.Schema)
                                        .InnerJoin(I_InventarioAlteracao.Fk_InventarioColumn, I_Inventario.Pk_InventarioColumn)
                                        .InnerJoin(I_CodAlteracao.Pk_CodAlteracaoColumn, I_InventarioAlteracao.Fk_CodAlteracaoColumn).BuildSqlStatement();

            _cmdSelectSQL = _cmdSelectSQL + "WHERE " + I_CodAlteracao.CodigoColumn.QualifiedName + " IN ('AV','GR','VE') ";
            _cmdSelectSQL = _cmdSelectSQL + "GROUP BY " + I_Inventario.ContaSNCColumn.QualifiedName + " ";
            _cmdSelectSQL = _cmdSelectSQL + "HAVING SUM(" + I_InventarioAlteracao.ValorAlteracaoColumn + ")<>0";


            var dtResults = SQL.Q(BdItem.Base, _cmdSelectSQL, SQL.EmptyParam);
            foreach(DataRow row in dtResults.Rows) {
                string contaSNC = row.Try(I_Inventario.Columns.ContaSNC, "");

                double valor = row.Try("Valor", 0.0);

                result.Add(new ValorAlterPatrimoniaisPorConta(contaSNC, valor));
            }

            return result;
        }

        /// <summary>
        /// Same shape as GetValorAcrescimosPorConta(int), but only for alterations coded DE. Values
        /// are returned as summed, with no change of sign.
        /// </summary>
        public List<ValorAlterPatrimoniaisPorConta> GetValorDiminuicoesPorConta(int Ano) {
            var result = new List<ValorAlterPatrimoniaisPorConta>();

            var s = DB.Select(I_Inventario.ContaSNCColumn.QualifiedName, "SUM(" + I_InventarioAlteracao.ValorAlteracaoColumn.QualifiedName + ") AS Valor ");
            string _cmdSelectSQL = s.From(I_Inventario.Schema)
                                        .InnerJoin(I_InventarioAlteracao.Fk_InventarioColumn, I_Inventario.Pk_InventarioColumn)
                                        .InnerJoin(I_CodAlteracao.Pk_CodAlteracaoColumn, I_InventarioAlteracao.Fk_CodAlteracaoColumn).BuildSqlStatement();

            _cmdSelectSQL = _cmdSelectSQL + "WHERE YEAR(" + I_InventarioAlteracao.DataColumn.QualifiedName + ")=@Ano AND " +
                                                 I_CodAlteracao.CodigoColumn.QualifiedName + " = 'DE' ";
            _cmdSelectSQL = _cmdSelectSQL + "GROUP BY " + I_Inventario.ContaSNCColumn.QualifiedName + " ";
            _cmdSelectSQL = _cmdSelectSQL + "HAVING SUM(" + I_InventarioAlteracao.ValorAlteracaoColumn + ")<>0";


            var dtResults = SQL.Q(BdItem.Base, _cmdSelectSQL, SQL.Parameter("Ano", Ano));

            foreach(DataRow row in dtResults.Rows) {
                string contaSNC = row.Try(I_Inventario.Columns.ContaSNC, "");

                double valor = row.Try("Valor", 0.0);

                result.Add(new ValorAlterPatrimoniaisPorConta(contaSNC, valor));
            }

            return result;
        }
        /// <summary>
        /// All-years version of the DE totals, with no parameters bound.
        /// </summary>
        public List<ValorAlterPatrimoniaisPorConta> GetValorDiminuicoesPorConta() {
            var result = new List<ValorAlterPatrimoniaisPorConta>();

            var s = DB.Select(I_Inventario.ContaSNCColumn.QualifiedName, "SUM(" + I_InventarioAlteracao.ValorAlteracaoColumn.QualifiedName + ") AS Valor ");
            string _cmdSelectSQL = s.From(I_Inventario.Schema)
                                        .InnerJoin(I_InventarioAlteracao.Fk_InventarioColumn, I_Inventario.Pk_InventarioColumn)
                                        .InnerJoin(I_CodAlteracao.Pk_CodAlteracaoColumn, I_InventarioAlteracao.Fk_CodAlteracaoColumn).BuildSqlStatement();

            _cmdSelectSQL = _cmdSelectSQL + "WHERE " + I_CodAlteracao.CodigoColumn.QualifiedName + " = 'DE' ";
            _cmdSelectSQL = _cmdSelectSQL + "GROUP BY " + I_Inventario.ContaSNCColumn.QualifiedName + " ";
            _cmdSelectSQL = _cmdSelectSQL + "HAVING SUM(" + I_InventarioAlteracao.ValorAlteracaoColumn + ")<>0";


            var dtResults = SQL.Q(BdItem.Base, _cmdSelectSQL, SQL.EmptyParam);

            foreach(DataRow row in dtResults.Rows) {
                string contaSNC = row.Try(I_Inventario.Columns.ContaSNC, "");

                double valor = row.Try("Valor", 0.0);

                result.Add(new ValorAlterPatrimoniaisPorConta(contaSNC, valor));
            }

            return result;
        }

        /// <summary>
        /// Totals acquisition values per pair of ContaSNC and acquisition code 01 to 09. The year
        /// filter uses the Data column of the inventory record, not a date on the acquisition row.
        /// ISNULL(...,'')&lt;&gt;'' drops rows with a null or empty account. Each pair is one
        /// entry, so an account with codes 01 and 03 yields two.
        /// </summary>
        public List<ValorPorContaTipoAquisicaoAbate> GetValoresPorContaTipoAquisicao(int Ano) {
            var result = new List<ValorPorContaTipoAquisicaoAbate>();

            var s = DB.Select(I_Inventario.ContaSNCColumn.QualifiedName, I_CodAquisicao.CodigoColumn.QualifiedName, "SUM(" + I_InventarioAquisicao.ValorColumn.QualifiedName + ") AS Valor ");
            string _cmdSelectSQL = s.From(I_Inventario.Schema)
                                        .InnerJoin(I_InventarioAquisicao.Fk_InventarioColumn, I_Inventario.Pk_InventarioColumn)
                                        .InnerJoin(I_CodAquisicao.Pk_CodAquisicaoColumn, I_InventarioAquisicao.Fk_CodAquisicaoColumn).BuildSqlStatement();

            _cmdSelectSQL = _cmdSelectSQL + "WHERE YEAR(" + I_Inventario.DataColumn.QualifiedName + ")=@Ano AND " +
                                                I_CodAquisicao.CodigoColumn.QualifiedName + " IN ('01','02','03','04','05','06','07','08','09') ";
            _cmdSelectSQL = _cmdSelectSQL + "AND ISNULL(" + I_Inventario.ContaSNCColumn.QualifiedName + ",'') <>'' ";
            _cmdSelectSQL = _cmdSelectSQL + "GROUP BY " + I_Inventario.ContaSNCColumn.QualifiedName + "," + I_CodAquisicao.CodigoColumn.QualifiedName + " ";
            _cmdSelectSQL = _cmdSelectSQL + "HAVING SUM(" + I_InventarioAquisicao.ValorColumn.QualifiedName + ")<>0";

            var dtResults = SQL.Q(BdItem.Base, _cmdSelectSQL, SQL.Parameter("Ano", Ano));

            foreach(DataRow row in dtResults.Rows) {
                string contaSNC = row.Try(I_Inventario.Columns.ContaSNC, "");

                double valor = row.Try("Valor", 0.0);

                // Unlike the account and the value, no fallback is passed for the code.
                string tipoAquisicao = row.Try(I_CodAquisicao.Columns.Codigo);

                result.Add(new ValorPorContaTipoAquisicaoAbate(contaSNC, valor, tipoAquisicao));

            }

            return result;
        }

        /// <summary>
        /// Public entry point; the work is done in GetValoresPorContaTipoAbateV2.
        /// </summary>
        public List<ValorPorContaTipoAquisicaoAbate> GetValoresPorContaTipoAbate(int Ano) {
            return GetValoresPorContaTipoAbateV2(Ano);
        }
        /// <summary>
        /// Values are not summed in SQL here. The query returns one row per disposal with inventory
        /// id, disposal code and account, and the amount for each comes from the ValorLiquido held
        /// in InvService's dictionary keyed by inventory id.
        /// </summary>
        private List<ValorPorContaTipoAquisicaoAbate> GetValoresPorContaTipoAbateV2(int Ano) {
            var result = new List<ValorPorContaTipoAquisicaoAbate>();
            var s = DB.Select(I_Inventario.Pk_InventarioColumn.QualifiedName, I_CodAbate.CodigoColumn.QualifiedName, I_Inventario.ContaSNCColumn.QualifiedName);
            string _cmdSelectSQL = s.From(I_Inventario.Schema)
                                        .InnerJoin(I_InventarioAbate.Fk_InventarioColumn, I_Inventario.Pk_InventarioColumn)
                                        .InnerJoin(I_CodAbate.Pk_CodAbateColumn, I_InventarioAbate.Fk_CodAbateColumn).BuildSqlStatement();

            // Filters: the disposal date falls in Ano, the disposal code is 01 to 08, the account
            // is not null or empty, and Fk_CodAbate is positive. The ORDER BY only sets the order
            // rows are visited in, not the totals.
            _cmdSelectSQL += "WHERE YEAR(" + I_InventarioAbate.DataColumn.QualifiedName + ")=@Ano AND " +
                                    I_CodAbate.CodigoColumn.QualifiedName + " IN ('01','02','03','04','05','06','07','08') ";
            _cmdSelectSQL += "AND ISNULL(" + I_Inventario.ContaSNCColumn.QualifiedName + ",'')<>'' ";
            _cmdSelectSQL += "AND " + I_InventarioAbate.Fk_CodAbateColumn.QualifiedName + ">0 ";
            _cmdSelectSQL += "ORDER BY " + I_Inventario.DataColumn.QualifiedName + " ASC ";

            var dtResults = SQL.Q(BdItem.Base, _cmdSelectSQL, SQL.Parameter("Ano", Ano));
            // Returning here skips the GetDicIdInvAmortizacaoAbate_Gravada lookup when there is
            // nothing to price.
            if(dtResults.Rows.Count == 0) {
                return result;
            }
            var srv = new Dradetix.Services.InvService();

            var dicInventarioAmortizacao = srv.GetDicIdInvAmortizacaoAbate_Gravada();


            var dicResult = new Dictionary<string, ValorPorContaTipoAquisicaoAbate>();

            foreach(DataRow row in dtResults.Rows) {
                int id_inventario = row.Try(I_Inventario.Columns.Pk_Inventario, 0);
                string contaSNC = row.Try(I_Inventario.Columns.ContaSNC, "");
                string tipoAbate = row.Try(I_CodAbate.Columns.Codigo, "");

                // An item with no entry, or a null entry, in that dictionary adds nothing, so a
                // disposal with no stored value is left out of the totals and is not counted as
                // zero.
                if(!dicInventarioAmortizacao.ContainsKey(id_inventario)) {
                    continue;
                }
                var linhaAbate = dicInventarioAmortizacao[id_inventario];
                if(linhaAbate == null) {
                    continue;
                }

                double valor = linhaAbate.ValorLiquido;

                // Key joins account and code with '#', e.g. account X and code 02 give X#02. Two
                // items under that key with ValorLiquido 10 and 5.25 first store 10, then update
                // the entry to 15.25.
                string key = contaSNC + "#" + tipoAbate;
                if(!dicResult.ContainsKey(key)) {
                    dicResult.Add(key, new ValorPorContaTipoAquisicaoAbate(contaSNC, valor, tipoAbate));
                    continue;
                }

                // The stored object is changed in place, so it needs no reinsertion. Only sums are
                // passed through Arrendonda2casas; an entry with a single item keeps its raw
                // value.
                var acumulado = dicResult[key];
                acumulado.Valor = (acumulado.Valor + valor).Arrendonda2casas();
            }
            return dicResult.Values.ToList();
        }

      

    }
}
