using System.Collections.Generic;
using System.Data;
using ContabilidadeDAL.DALDTOs;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;

namespace InvDAL
{
    /// <summary>
    /// The classifications an asset takes from the accounting database: economic ones and
    /// patrimonial accounts.
    /// </summary>
    public class ClassificacoesService
    {
        /// <summary>
        /// The economic classifications not deleted, by code.
        /// </summary>
        public List<Classificacao> LoadClassificacoes()
        {
            var lista = new List<Classificacao>();
            foreach (DataRow r in SQL.Q(BdItem.Contabilidade, "SELECT Val1, Val2, Val3, Descricao, Valor FROM D_ClassificacaoEconomica WHERE Deleted = 0 ORDER BY Valor").Rows)
                lista.Add(new Classificacao { Val1 = r.Try("Val1"), Val2 = r.Try("Val2"), Val3 = r.Try("Val3"), Descricao = r.Try("Descricao"), Value = r.Try("Valor") });
            return lista;
        }

        /// <summary>
        /// The accounts of the patrimonial chart (the chart before SNC) not deleted, by code.
        /// </summary>
        public List<DTOContas> LoadClassificacoesPatrimoniais()
        {
            var lista = new List<DTOContas>();
            foreach (DataRow r in SQL.Q(BdItem.Contabilidade, "SELECT * FROM D_ContasPOC_Antiga_V4 WHERE FK_Escola = 1 AND Deleted = 0 ORDER BY CodigoConta").Rows)
                lista.Add(new DTOContas(r.Try("PK_ContaPOC", 0), r.Try("CodigoConta"), r.Try("Descricao"), r.Try("Ativa", false), false,
                    r.Try("Classificacao"), r.Try("ClassificacaoAA"), "", "", 0, "", "", "", false, "", false));
            return lista;
        }
    }
}
