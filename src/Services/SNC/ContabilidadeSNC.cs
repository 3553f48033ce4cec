using System.Collections.Generic;
using System.Data;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;

namespace Dradetix.Services.SNC
{
    /// <summary>
    /// Accounting under the SNC standard (school years from 2018).
    /// </summary>
    public partial class ContabilidadeSNC
    {
        /// <summary>
        /// Class 42 account of the DRADETIX classification, its description, and the SNC
        /// accounts that take its place: the asset account, the depreciation expense account and
        /// the accumulated depreciation account.
        /// </summary>
        private static readonly string[,] EquivalenciasDRADETIX_SNC =
        {
            { "421", "Terrenos e recursos naturais", "431", "6421", "4381" },
            { "422", "Edifícios e outras construções", "432", "6422", "4382" },
            { "423", "Equipamento básico", "433", "6423", "4383" },
            { "424", "Equipamento de transporte", "434", "6424", "4384" },
            { "425", "Ferramentas e utensílios", "437", "6427", "4387" },
            { "426", "Equipamento administrativo", "435", "6425", "4385" },
            { "427", "Taras e vasilhame", "437", "6427", "4387" },
            { "429", "Outras imobilizações corpóreas", "437", "6427", "4387" },
        };

        /// <summary>
        /// The equivalences of I_EquivalenciaContasSNC keyed by class 42 account (built first when the
        /// table is empty).
        /// </summary>
        public Dictionary<string, ContabilidadeService.ClasseAmortizacoes> CarregaDcEquivalenciasContas()
        {
            DataTable dt = SQL.Q(BdItem.InventarioBd, "SELECT Classe42, Descricao, ContaSNC, Classe6, Classe48 FROM I_EquivalenciaContasSNC ORDER BY Classe42");
            if (dt.Rows.Count == 0)
            {
                ProcessaEquivalenciaDRADETIX_SNC();
                dt = SQL.Q(BdItem.InventarioBd, "SELECT Classe42, Descricao, ContaSNC, Classe6, Classe48 FROM I_EquivalenciaContasSNC ORDER BY Classe42");
            }
            var dc = new Dictionary<string, ContabilidadeService.ClasseAmortizacoes>();
            foreach (DataRow r in dt.Rows)
                dc[r.Try("Classe42", "")] = new ContabilidadeService.ClasseAmortizacoes(r.Try("Descricao", ""), r.Try("Classe42", ""),
                    r.Try("Classe6", ""), r.Try("Classe48", ""), r.Try("ContaSNC", ""));
            return dc;
        }

        /// <summary>
        /// Builds the table of equivalences between the DRADETIX class 42 accounts and the SNC
        /// accounts (I_EquivalenciaContasSNC). Running it again rewrites the same rows.
        /// </summary>
        public void ProcessaEquivalenciaDRADETIX_SNC()
        {
            for (int i = 0; i < EquivalenciasDRADETIX_SNC.GetLength(0); i++)
            {
                SQL.X(BdItem.InventarioBd,
                    "INSERT INTO I_EquivalenciaContasSNC (Classe42, Descricao, ContaSNC, Classe6, Classe48) " +
                    "VALUES (@Classe42, @Descricao, @ContaSNC, @Classe6, @Classe48) " +
                    "ON CONFLICT (Classe42) DO UPDATE SET Descricao = EXCLUDED.Descricao, ContaSNC = EXCLUDED.ContaSNC, " +
                    "Classe6 = EXCLUDED.Classe6, Classe48 = EXCLUDED.Classe48",
                    SQL.Parameter("Classe42", EquivalenciasDRADETIX_SNC[i, 0]), SQL.Parameter("Descricao", EquivalenciasDRADETIX_SNC[i, 1]),
                    SQL.Parameter("ContaSNC", EquivalenciasDRADETIX_SNC[i, 2]), SQL.Parameter("Classe6", EquivalenciasDRADETIX_SNC[i, 3]),
                    SQL.Parameter("Classe48", EquivalenciasDRADETIX_SNC[i, 4]));
            }
        }
    }
}
