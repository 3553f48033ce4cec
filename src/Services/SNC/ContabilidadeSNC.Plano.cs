using System.Collections.Generic;
using System.Data;
using ContabilidadeDAL.DALContab;
using ContabilidadeDAL.DALDTOs;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;

namespace Dradetix.Services.SNC
{
    public partial class ContabilidadeSNC
    {
        /// <summary>
        /// An account of the SNC chart of an economic year.
        /// </summary>
        public class PlanoSNC
        {
            public int Pk_Conta { get; set; }
            public int AnoEconomico { get; set; }
            public string ContaSNC { get; set; }
            public string Descricao { get; set; }
            public bool Ativa { get; set; }
            public int VidaUtilControlo { get; set; }
        }

        /// <summary>
        /// The school's SNC chart of that year (D_ContasPOC), without deleted accounts, by account.
        /// </summary>
        public List<PlanoSNC> CarregaPlanoSNC(int ano)
        {
            var lista = new List<PlanoSNC>();
            foreach (DataRow r in SQL.Q(BdItem.Contabilidade,
                "SELECT * FROM D_ContasPOC WHERE FK_Escola = 1 AND AnoCivil = @Ano AND Deleted = 0 ORDER BY CodigoConta", SQL.Parameter("Ano", ano)).Rows)
                lista.Add(new PlanoSNC
                {
                    Pk_Conta = r.Try("PK_ContaPOC", 0), AnoEconomico = ano, ContaSNC = r.Try("CodigoConta"), Descricao = r.Try("Descricao"),
                    Ativa = r.Try("Ativa", false), VidaUtilControlo = (int)r.Try("VidaUtilInventario", 0.0)
                });
            return lista;
        }

        /// <summary>
        /// True when another account (key other than pkConta) of that year's chart has that code.
        /// </summary>
        public bool ExisteContaPlano(int ano, string conta, int pkConta)
        {
            return SQL.Q(BdItem.Contabilidade,
                "SELECT 1 FROM D_ContasPOC WHERE FK_Escola = 1 AND AnoCivil = @Ano AND CodigoConta = @Conta AND Deleted = 0 AND PK_ContaPOC <> @Pk",
                SQL.Parameter("Ano", ano), SQL.Parameter("Conta", conta), SQL.Parameter("Pk", pkConta)).Rows.Count > 0;
        }

        /// <summary>
        /// Saves the account in that year's chart: the one with the account's key, or a new one
        /// when the key is 0 or not found.
        /// </summary>
        public void CriaContaNoPlano(int ano, DTOContas conta, string utilizador)
        {
            var c = new D_ContasPOC(conta._IdConta);
            c.FK_Escola = 1;
            c.AnoCivil = ano;
            c.CodigoConta = conta._CodigoConta;
            c.Descricao = conta._DescricaoConta;
            c.Ativa = conta._ContaAtiva;
            c.Deleted = conta._ContaApagada;
            c.Classificacao = conta._Classificacao;
            c.ClassificacaoAA = conta._ClassificacaoAA;
            c.VidaUtilInventario = conta._VidaUtil;
            c.TipoContaReceitaDespesa = conta._TipoContaReceitaDespesa;
            c.BLC_DR1 = conta._RubricaBCL1;
            c.BLC_DR2 = conta._RubricaBCL2;
            c.SinalNegativo = conta._RubricaNegativa;
            c.Save(utilizador);
        }
    }
}
