using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dradetix.Models;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using InvDAL.DAL;
using InvDAL.Dto;

namespace Dradetix.Services
{
    public partial class AuxiliosService
    {
        /// <summary>
        /// Makes each asset's location hang together: a room or floor or building that no longer
        /// exists is cleared, the floor is the room's, the building the floor's, the entity the
        /// building's.
        /// </summary>
        public void RepararRelacaoEntreLocais(string user)
        {
            string[] sqls =
            {
                "UPDATE I_Inventario SET FK_Sala = 0 WHERE COALESCE(FK_Sala, 0) <> 0 AND NOT EXISTS (SELECT 1 FROM I_Sala s WHERE s.PK_Sala = I_Inventario.FK_Sala)",
                "UPDATE I_Inventario SET FK_Piso = (SELECT s.FK_Piso FROM I_Sala s WHERE s.PK_Sala = I_Inventario.FK_Sala) " +
                    "WHERE EXISTS (SELECT 1 FROM I_Sala s WHERE s.PK_Sala = I_Inventario.FK_Sala AND COALESCE(s.FK_Piso, 0) <> COALESCE(I_Inventario.FK_Piso, 0))",
                "UPDATE I_Inventario SET FK_Piso = 0 WHERE COALESCE(FK_Piso, 0) <> 0 AND NOT EXISTS (SELECT 1 FROM I_Piso p WHERE p.PK_Piso = I_Inventario.FK_Piso)",
                "UPDATE I_Inventario SET FK_Edificio = (SELECT p.FK_Edificio FROM I_Piso p WHERE p.PK_Piso = I_Inventario.FK_Piso) " +
                    "WHERE EXISTS (SELECT 1 FROM I_Piso p WHERE p.PK_Piso = I_Inventario.FK_Piso AND COALESCE(p.FK_Edificio, 0) <> COALESCE(I_Inventario.FK_Edificio, 0))",
                "UPDATE I_Inventario SET FK_Edificio = 0 WHERE COALESCE(FK_Edificio, 0) <> 0 AND NOT EXISTS (SELECT 1 FROM I_Edificio e WHERE e.PK_Edificio = I_Inventario.FK_Edificio)",
                "UPDATE I_Inventario SET Fk_Entidade = (SELECT e.Fk_Entidade FROM I_Edificio e WHERE e.PK_Edificio = I_Inventario.FK_Edificio) " +
                    "WHERE EXISTS (SELECT 1 FROM I_Edificio e WHERE e.PK_Edificio = I_Inventario.FK_Edificio AND COALESCE(e.Fk_Entidade, 0) <> COALESCE(I_Inventario.Fk_Entidade, 0))"
            };
            foreach (var sql in sqls)
                SQL.X(BdItem.InventarioBd, sql, SQL.EmptyParam);
        }

        /// <summary>The assets with more than one acquisition row.</summary>
        public List<CInfo> DevInventarioComErrosAquisicao()
        {
            return LinhasRepetidas("I_InventarioAquisicao", "registos de aquisição");
        }

        /// <summary>The assets with more than one disposal row.</summary>
        public List<CInfo> DevInventariosComErrosAbates()
        {
            return LinhasRepetidas("I_InventarioAbate", "registos de abate");
        }

        private static List<CInfo> LinhasRepetidas(string tabela, string nome)
        {
            var dt = SQL.Q(BdItem.InventarioBd, "SELECT t.Fk_Inventario, i.NumInventario, COUNT(*) AS Total FROM " + tabela + " t " +
                "LEFT JOIN I_Inventario i ON i.Pk_Inventario = t.Fk_Inventario GROUP BY t.Fk_Inventario, i.NumInventario HAVING COUNT(*) > 1 ORDER BY i.NumInventario");
            return dt.Rows.Cast<DataRow>().Select(r => new CInfo
            {
                Id = r.Try("Fk_Inventario", 0),
                Valor = r.Try(I_Inventario.Columns.NumInventario, 0),
                Msg = "NºInv " + r.Try(I_Inventario.Columns.NumInventario, 0) + ", tem " + r.Try("Total", 0L) + " " + nome,
                ValorStr = tabela
            }).ToList();
        }

        /// <summary>
        /// Deletes the repeated rows of each civil year, keeping the selected one (else the first);
        /// returns the years of the rows deleted.
        /// </summary>
        public List<int> ApagaDevolveAnosDuplicados()
        {
            int selecionado = new I_Configuracao(1).Fk_Ano;
            var apagados = new List<int>();
            var dt = SQL.Q(BdItem.InventarioBd, "SELECT Pk_Ano, Ano FROM I_Ano ORDER BY Ano, Pk_Ano");
            foreach (var g in dt.Rows.Cast<DataRow>().GroupBy(r => r.Try(I_Ano.Columns.Ano, 0)).Where(g => g.Count() > 1))
            {
                var pks = g.Select(r => r.Try(I_Ano.Columns.Pk_Ano, 0)).ToList();
                int manter = pks.Contains(selecionado) ? selecionado : pks[0];
                foreach (int pk in pks.Where(x => x != manter))
                {
                    I_Ano.Delete(pk);
                    apagados.Add(g.Key);
                }
            }
            return apagados;
        }

        /// <summary>Deletes the years after next year, but the selected one.</summary>
        public void RetiraAnosEmExcesso()
        {
            SQL.X(BdItem.InventarioBd, "DELETE FROM I_Ano WHERE Ano > @Limite AND Pk_Ano <> @Selecionado",
                SQL.Parameter("Limite", DateTime.Today.Year + 1), SQL.Parameter("Selecionado", new I_Configuracao(1).Fk_Ano));
        }

        /// <summary>Adds the civil years missing between the first one and this year (the past ones locked).</summary>
        public void RetificaAnosEmFalta()
        {
            var anos = new HashSet<int>(SQL.Q(BdItem.InventarioBd, "SELECT Ano FROM I_Ano").ColumnAsList<int>(I_Ano.Columns.Ano));
            if (anos.Count == 0)
                return;
            for (int ano = anos.Min(); ano <= DateTime.Today.Year; ano++)
                if (!anos.Contains(ano))
                    new I_Ano { Ano = ano, Bloqueado = ano < DateTime.Today.Year }.Save();
        }

        /// <summary>The assets with no depreciation settings of their own (I_AmortizacaoInventario).</summary>
        public List<DTOInventario> DevListaInventarioSemAmortizacao()
        {
            var dt = SQL.Q(BdItem.InventarioBd, "SELECT Pk_Inventario, NumInventario, Nome, Data FROM I_Inventario i " +
                "WHERE NOT EXISTS (SELECT 1 FROM I_AmortizacaoInventario a WHERE a.Fk_Inventario = i.Pk_Inventario) ORDER BY NumInventario");
            return dt.Rows.Cast<DataRow>().Select(r => new DTOInventario
            {
                Pk_Inventario = r.Try(I_Inventario.Columns.Pk_Inventario, 0),
                NumInventario = r.Try(I_Inventario.Columns.NumInventario, 0),
                Nome = r.Try(I_Inventario.Columns.Nome, ""),
                Data = r.Try(I_Inventario.Columns.Data, DateTime.MinValue)
            }).ToList();
        }

        /// <summary>
        /// Links each asset with no depreciation settings to the useful life of its SNC account or
        /// classification (when that has one), and saves its depreciation again.
        /// </summary>
        public void VerificaAssociaInventarioAmortizacao()
        {
            var srv = new InvService();
            foreach (var inv in DevListaInventarioSemAmortizacao())
            {
                int vida = srv.DevAmortizacaoInventario(inv.Pk_Inventario, inv.Data).Vida;
                if (vida > 0)
                    srv.SaveVidaUtilInventario(inv.Pk_Inventario, vida, "Auxilio");
            }
        }

        /// <summary>Gives the functional classification 2.1.3 to the assets up to 2020, and 0.9.5 to those from 2021, that have another.</summary>
        public void CorrigirClFuncionaisInvalidas()
        {
            SQL.X(BdItem.InventarioBd, "UPDATE I_Inventario SET ClassificacaoFuncional = @Cl WHERE ClassificacaoFuncional <> @Cl AND ClassificacaoFuncional <> @ClSemPontos AND YEAR(Data) <= 2020",
                SQL.Parameter("Cl", "2.1.3"), SQL.Parameter("ClSemPontos", "213"));
            SQL.X(BdItem.InventarioBd, "UPDATE I_Inventario SET ClassificacaoFuncional = @Cl WHERE ClassificacaoFuncional <> @Cl AND ClassificacaoFuncional <> @ClSemPontos AND YEAR(Data) >= 2021",
                SQL.Parameter("Cl", "0.9.5"), SQL.Parameter("ClSemPontos", "095"));
        }

        /// <summary>Gives each listed asset (Id) the patrimonial classification in its ValorStr; an empty one stops with its message.</summary>
        public void AlteraContaPatrimonial(List<CInfo> Dados, string user)
        {
            foreach (var d in Dados)
            {
                if (string.IsNullOrWhiteSpace(d.ValorStr))
                    throw new Exception("Indique a cl. patrimonial do NºInv " + d.Valor);
                SQL.X(BdItem.InventarioBd, "UPDATE I_Inventario SET ClassificacaoPatrimonial = @Conta, ModifiedOn = @Agora WHERE Pk_Inventario = @Pk",
                    SQL.Parameter("Conta", d.ValorStr.Trim()), SQL.Parameter("Agora", DateTime.Now), SQL.Parameter("Pk", d.Id));
            }
        }

        /// <summary>Changes the patrimonial classification ContaInicial to ContaFinal on every asset that has it.</summary>
        public void AlteraContaPatrimonial(string ContaInicial, string ContaFinal, string user)
        {
            SQL.X(BdItem.InventarioBd, "UPDATE I_Inventario SET ClassificacaoPatrimonial = @Final, ModifiedOn = @Agora WHERE ClassificacaoPatrimonial = @Inicial",
                SQL.Parameter("Final", ContaFinal), SQL.Parameter("Agora", DateTime.Now), SQL.Parameter("Inicial", ContaInicial));
        }

        /// <summary>
        /// Joins the repeated cost centres (same level 5 code) of each asset in the school year into
        /// the first of them, with the shares and values summed; one message per centre joined.
        /// </summary>
        public IEnumerable<string> CorrigirCentroCustosDuplicadosNosBens(int ano, string user)
        {
            var msgs = new List<string>();
            var dt = SQL.Q(BdItem.InventarioBd, "SELECT c.FK_Inventario, c.CodNivel5, i.NumInventario, MIN(c.PK_CentroCustos) AS Manter, COUNT(*) AS Total, " +
                "SUM(c.Percentagem) AS Percentagem, SUM(c.Valor) AS Valor FROM I_CentroCustos c LEFT JOIN I_Inventario i ON i.Pk_Inventario = c.FK_Inventario " +
                "WHERE c.AnoLetivo = @Ano GROUP BY c.FK_Inventario, c.CodNivel5, i.NumInventario HAVING COUNT(*) > 1 ORDER BY i.NumInventario",
                SQL.Parameter("Ano", ano));
            var log = new ServicoLog();
            foreach (DataRow r in dt.Rows)
            {
                int manter = r.Try("Manter", 0), pkInv = r.Try(I_CentroCustos.Columns.FK_Inventario, 0);
                string cc = r.Try(I_CentroCustos.Columns.CodNivel5, "");
                double perc = r.Try(I_CentroCustos.Columns.Percentagem, 0.0);
                SQL.X(BdItem.InventarioBd, "UPDATE I_CentroCustos SET Percentagem = @Perc, Valor = @Valor, ModifiedBy = @User, ModifiedOn = @Agora WHERE PK_CentroCustos = @Pk",
                    SQL.Parameter("Perc", perc), SQL.Parameter("Valor", r.Try(I_CentroCustos.Columns.Valor, 0.0)), SQL.Parameter("User", user),
                    SQL.Parameter("Agora", DateTime.Now), SQL.Parameter("Pk", manter));
                SQL.X(BdItem.InventarioBd, "DELETE FROM I_CentroCustos WHERE FK_Inventario = @Inv AND AnoLetivo = @Ano AND COALESCE(CodNivel5, '') = @Cc AND PK_CentroCustos <> @Pk",
                    SQL.Parameter("Inv", pkInv), SQL.Parameter("Ano", ano), SQL.Parameter("Cc", cc), SQL.Parameter("Pk", manter));
                string msg = "NºInv " + r.Try(I_Inventario.Columns.NumInventario, 0) + ": o centro de custos " + cc + " estava repetido " + r.Try("Total", 0L) +
                    " vezes em " + ano + "/" + (ano + 1) + ", ficou um só com " + Utils.Arrendonda2casas(perc) + "%";
                log.RegistarLog("CENTRO CUSTOS REPETIDO", pkInv, msg, "", user);
                msgs.Add(msg);
            }
            return msgs;
        }
    }
}
