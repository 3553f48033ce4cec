// Stands in for the accounting program's data layer (ContabilidadeDAL.DAL): the analytic (cost)
// plan: its accounts with their parents (DadosAnaliticaService), saving an account
// (PlanoAnaliticoService), and the reflected account of a cost centre (ContabilidadeAnaliticaService).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ContabilidadeDAL.DALDTOs;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;

namespace ContabilidadeDAL.DAL
{
    public class ContabilidadeAnaliticaService
    {
        public enum TipoCusto { Custos, Proveitos }

        public enum TipoEnsino { Nenhum, PreEscolar, Basico, Secundario, Profissional }

        /// <summary>
        /// The class 90 account that mirrors a cost centre: the prefix of its layer-1 code followed by
        /// its last digit (the cost type), e.g. 94101014 → 901414; "" for any other code.
        /// </summary>
        public static string DevContaRefletida(string CodNivel5)
        {
            if (string.IsNullOrEmpty(CodNivel5)) return "";
            string tipo = CodNivel5.Substring(CodNivel5.Length - 1);
            foreach (var p in new[] { new[] { "941", "90141" }, new[] { "942", "90142" }, new[] { "91", "9011" }, new[] { "95", "9015" }, new[] { "96", "9016" }, new[] { "99", "9019" } })
                if (CodNivel5.StartsWith(p[0]))
                    return p[1] + tipo;
            return "";
        }

        /// <summary>The name of a teaching type given by number or name; "" for none.</summary>
        public static string GetTipoEnsinoDescricao(string tipoEnsino)
        {
            TipoEnsino t;
            if (string.IsNullOrWhiteSpace(tipoEnsino) || !Enum.TryParse(tipoEnsino.Trim(), true, out t) || !Enum.IsDefined(typeof(TipoEnsino), t))
                return tipoEnsino ?? "";
            return t == TipoEnsino.Nenhum ? "" : t.ToString();
        }
    }

    public class DadosAnaliticaService
    {
        /// <summary>
        /// The school year's active layer-5 accounts, keyed by code, each with the codes and names of
        /// its layer 1 to 4 parents (the account of that layer whose code begins its own).
        /// </summary>
        public Dictionary<string, DTODadosAnalitica> GetContasAnalticaAtivas(int IdEscola, int AnoLetivo)
        {
            DataTable dt = SQL.Q(BdItem.Contabilidade,
                "SELECT * FROM D_PlanoAnalitico WHERE FK_Escola = @Escola AND AnoLetivo = @Ano AND Ativa <> 0 ORDER BY Conta",
                SQL.Parameter("Escola", IdEscola), SQL.Parameter("Ano", AnoLetivo));
            var contas = dt.Rows.Cast<DataRow>().Select(r => new { Conta = r.Try("Conta", ""), Camada = r.Try("Camada", 0), Descricao = r.Try("Descricao", ""), Linha = r }).ToList();
            var res = new Dictionary<string, DTODadosAnalitica>();
            foreach (var c in contas.Where(x => x.Camada == 5))
            {
                var d = new DTODadosAnalitica { CodNivel5 = c.Conta, Nivel5 = c.Descricao, IdEscola = IdEscola, IdNivel = c.Linha.Try("IdNivel", 0), TipoEnsino = c.Linha.Try("TipoEnsino", "") };
                string refletida = c.Linha.Try("ContaRefletida", "");
                d.ContaRefletida = refletida != "" ? refletida : ContabilidadeAnaliticaService.DevContaRefletida(c.Conta);
                var cods = new string[5];
                var nomes = new string[5];
                for (int camada = 1; camada <= 4; camada++)
                {
                    var pai = contas.Where(x => x.Camada == camada && c.Conta.StartsWith(x.Conta)).OrderByDescending(x => x.Conta.Length).FirstOrDefault();
                    cods[camada] = pai == null ? "" : pai.Conta;
                    nomes[camada] = pai == null ? "" : pai.Descricao;
                }
                d.CodNivel1 = cods[1]; d.Nivel1 = nomes[1];
                d.CodNivel2 = cods[2]; d.Nivel2 = nomes[2];
                d.CodNivel3 = cods[3]; d.Nivel3 = nomes[3];
                d.CodNivel4 = cods[4]; d.Nivel4 = nomes[4];
                if (!res.ContainsKey(d.CodNivel5))
                    res.Add(d.CodNivel5, d);
            }
            return res;
        }
    }

    public class PlanoAnaliticoService
    {
        /// <summary>
        /// Creates (Pk_Conta 0) or updates the account of the school year; its description is the
        /// level text of its layer. Dados.Pk_Conta receives the key.
        /// </summary>
        public void GravaContaPlanoAnalitico(int IdEscola, int AnoLetivo, ref DTOPlanoAnalitico Dados, string Utilizador)
        {
            string[] niveis = { Dados.Nivel1, Dados.Nivel2, Dados.Nivel3, Dados.Nivel4, Dados.Nivel5 };
            string descricao = Dados.Camada >= 1 && Dados.Camada <= 5 ? niveis[Dados.Camada - 1] ?? "" : "";
            var p = new[]
            {
                SQL.Parameter("Pk", Dados.Pk_Conta), SQL.Parameter("Escola", IdEscola), SQL.Parameter("Ano", AnoLetivo),
                SQL.Parameter("Conta", Dados.Conta), SQL.Parameter("Camada", Dados.Camada), SQL.Parameter("Descricao", descricao),
                SQL.Parameter("Ativa", Dados.Ativa), SQL.Parameter("Refletida", Dados.ContaRefletida ?? ""),
                SQL.Parameter("TipoEnsino", Dados.Tipo == null ? "" : ContabilidadeAnaliticaService.GetTipoEnsinoDescricao(Dados.Tipo.TipoEnsino.ToString())),
                SQL.Parameter("IdNivel", Dados.Tipo == null ? 0 : Dados.Tipo.IdNivel), SQL.Parameter("User", Utilizador ?? ""), SQL.Parameter("Agora", DateTime.Now)
            };
            DataTable dt = Dados.Pk_Conta > 0
                ? SQL.Q(BdItem.Contabilidade, "UPDATE D_PlanoAnalitico SET Conta = @Conta, Camada = @Camada, Descricao = @Descricao, Ativa = @Ativa, " +
                    "ContaRefletida = @Refletida, TipoEnsino = @TipoEnsino, IdNivel = @IdNivel, ModifiedBy = @User, ModifiedOn = @Agora " +
                    "WHERE PK_PlanoAnalitico = @Pk AND FK_Escola = @Escola AND AnoLetivo = @Ano RETURNING PK_PlanoAnalitico", p)
                : SQL.Q(BdItem.Contabilidade, "INSERT INTO D_PlanoAnalitico (FK_Escola, AnoLetivo, Conta, Camada, Descricao, Ativa, ContaRefletida, TipoEnsino, IdNivel, ModifiedBy, ModifiedOn) " +
                    "VALUES (@Escola, @Ano, @Conta, @Camada, @Descricao, @Ativa, @Refletida, @TipoEnsino, @IdNivel, @User, @Agora) RETURNING PK_PlanoAnalitico", p);
            if (dt.Rows.Count == 0)
                throw new InvalidOperationException("A conta " + Dados.Pk_Conta + " não existe no plano analítico de " + AnoLetivo);
            Dados.Pk_Conta = dt.Rows[0].Try("PK_PlanoAnalitico", 0);
        }
    }
}
