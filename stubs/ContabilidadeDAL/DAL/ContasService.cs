// Stands in for the accounting program's data layer (ContabilidadeDAL.DAL.ContasService): ledger
// rows as entries, and the entries left once reversals are taken out.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ContabilidadeDAL.DALDTOs;
using InovarMais.Core.Extensions.Data;

namespace ContabilidadeDAL.DAL
{
    public class ContasService
    {
        /// <summary>
        /// One entry per row. Columns are found by name, with or without the year's prefix; Colunas
        /// may name a different column for a field (field name → column name).
        /// </summary>
        public List<DTOLancamentoContaPOC> BuildDTOLancamentoPOC_v2(Dictionary<string, string> Colunas, DataTable Dt)
        {
            Func<DataRow, string, string> coluna = (r, campo) =>
            {
                string nome;
                if (Colunas != null && Colunas.TryGetValue(campo, out nome)) return nome;
                var c = r.Table.Columns.Cast<DataColumn>().FirstOrDefault(x => x.ColumnName.EndsWith(campo, StringComparison.OrdinalIgnoreCase)
                    && !(campo == "PK_LancamentoPOC" && x.ColumnName.EndsWith("AnulacaoDePK_LancamentoPOC", StringComparison.OrdinalIgnoreCase)));
                return c == null ? campo : c.ColumnName;
            };
            var lista = new List<DTOLancamentoContaPOC>();
            foreach (DataRow r in Dt.Rows)
                lista.Add(new DTOLancamentoContaPOC
                {
                    _PK_LancamentoPOC = r.Try(coluna(r, "PK_LancamentoPOC"), 0),
                    _AnulacaoDePK_LancamentoPOC = r.Try(coluna(r, "AnulacaoDePK_LancamentoPOC"), 0),
                    _ContaPOC = r.Try(coluna(r, "ContaPOC"), ""),
                    _FKAmortizacoes = r.Try(coluna(r, "FK_POCEAmortizacoes"), 0),
                    _FkAbateBens = r.Try(coluna(r, "Fk_AbateBens"), 0),
                    _DataLancamento = r.Try(coluna(r, "DataLancamento"), DateTime.MinValue),
                    _ValorDebito = r.Try(coluna(r, "ValorDebito"), 0.0),
                    _ValorCredito = r.Try(coluna(r, "ValorCredito"), 0.0)
                });
            return lista;
        }

        /// <summary>Drops every reversing entry and the entry it reverses.</summary>
        public static List<DTOLancamentoContaPOC> GetLancamentosSemAnulacoes(List<DTOLancamentoContaPOC> Lista)
        {
            var anulados = new HashSet<int>(Lista.Where(x => x._AnulacaoDePK_LancamentoPOC > 0).Select(x => x._AnulacaoDePK_LancamentoPOC));
            return Lista.FindAll(x => x._AnulacaoDePK_LancamentoPOC <= 0 && !anulados.Contains(x._PK_LancamentoPOC));
        }
    }
}
