// Stands in for the accounting program's data layer (ContabilidadeDAL.DAL.UtilsSNCService): where
// an economic year's ledger entries are and the SNC chart of a year, read from the stand-in's tables.
using System.Collections.Generic;
using System.Data;
using ContabilidadeDAL.DALDTOs;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;

namespace ContabilidadeDAL.DAL
{
    public static class UtilsSNCService
    {
        /// <summary>The ledger of the year: here every year is in M_LancamentosPOC, columns unprefixed.</summary>
        public static TabMLancPoc GetTableNameLancamentosPOC(int ano)
        {
            return new TabMLancPoc("M_LancamentosPOC", "");
        }

        /// <summary>The accounts of the year's chart (D_ContasPOC of that civil year, school 1, not deleted).</summary>
        public static List<DTOPlanoSNCInventario> LoadPlanoSNC_Inventario(int ano)
        {
            var lista = new List<DTOPlanoSNCInventario>();
            DataTable dt = SQL.Q(BdItem.Contabilidade,
                "SELECT * FROM D_ContasPOC WHERE AnoCivil = @Ano AND FK_Escola = 1 AND Deleted = 0 ORDER BY CodigoConta",
                SQL.Parameter("Ano", ano));
            foreach (DataRow r in dt.Rows)
                lista.Add(new DTOPlanoSNCInventario
                {
                    _CodigoConta = r.Try("CodigoConta", ""),
                    _DescricaoConta = r.Try("Descricao", ""),
                    _ContaAtiva = r.Try("Ativa", false),
                    _Classificacao = r.Try("Classificacao", ""),
                    _ClassificacaoAA = r.Try("ClassificacaoAA", ""),
                    _VidaUtil = r.Try("VidaUtilInventario", 0.0),
                    _TipoContaReceitaDespesa = r.Try("TipoContaReceitaDespesa", ""),
                    _RubricaBCL1 = r.Try("BLC_DR1", ""),
                    _RubricaBCL2 = r.Try("BLC_DR2", ""),
                    _RubricaNegativa = r.Try("SinalNegativo", false)
                });
            return lista;
        }
    }
}
