// Stands in for the accounting program's data layer (ContabilidadeDAL.DAL): its economic
// classifications (D_ClassificacaoEconomica) and the ones in use per school and economic year
// (D_ClassificacaoEconomicaAno). Schema: ../Schema/Contabilidade.sql.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ContabilidadeDAL.DALDTOs;
using InovarMais.Core;
using InovarMais.Core.Shared;

namespace ContabilidadeDAL.DAL
{
    public class ClassificacaoEconomicaService
    {
        /// <summary>The key of the classification with that code ("02.01.00"), or 0.</summary>
        public int GetPKClassificacaoEconomica(string valor)
        {
            DataTable dt = SQL.Q(BdItem.ContabilidadeBd, "SELECT PK_ClassificacaoEconomica FROM D_ClassificacaoEconomica WHERE Valor = @Valor",
                SQL.Parameter("Valor", valor));
            return dt.Rows.Count == 0 ? 0 : Convert.ToInt32(dt.Rows[0][0]);
        }

        /// <summary>Saves the classification with that key (0 adds one); returns its key.</summary>
        public int SaveclassifEconomica(int pk, string val1, string val2, string val3, string val4, string val5, string descricao,
            string utilizador, bool apagada)
        {
            string valor = string.Join(".", new[] { val1, val2, val3, val4, val5 }.Where(v => !string.IsNullOrEmpty(v)));
            var p = new[] { SQL.Parameter("Pk", pk), SQL.Parameter("Val1", val1), SQL.Parameter("Val2", val2), SQL.Parameter("Val3", val3),
                SQL.Parameter("Val4", val4), SQL.Parameter("Val5", val5), SQL.Parameter("Valor", valor), SQL.Parameter("Descricao", descricao),
                SQL.Parameter("Apagada", apagada), SQL.Parameter("Utilizador", utilizador) };
            if (pk > 0 && SQL.X(BdItem.ContabilidadeBd,
                    "UPDATE D_ClassificacaoEconomica SET Val1 = @Val1, Val2 = @Val2, Val3 = @Val3, Val4 = @Val4, Val5 = @Val5, Valor = @Valor, " +
                    "Descricao = @Descricao, Deleted = @Apagada, ModifiedBy = @Utilizador, ModifiedOn = now() WHERE PK_ClassificacaoEconomica = @Pk", p) > 0)
                return pk;
            return Convert.ToInt32(SQL.Q(BdItem.ContabilidadeBd,
                "INSERT INTO D_ClassificacaoEconomica (Val1, Val2, Val3, Val4, Val5, Valor, Descricao, Deleted, ModifiedBy, ModifiedOn) " +
                "VALUES (@Val1, @Val2, @Val3, @Val4, @Val5, @Valor, @Descricao, @Apagada, @Utilizador, now()) RETURNING PK_ClassificacaoEconomica", p).Rows[0][0]);
        }

        /// <summary>
        /// Saves each classification as one of the school's in that economic year (substituir and
        /// observacoes are not used by this stand-in).
        /// </summary>
        public void SaveClassificacaoEconomica(List<DTOClassificacaoEconomica> lista, int idEscola, int anoEconomico, bool substituir,
            string observacoes, string criadoPor, string alteradoPor)
        {
            foreach (var c in lista)
                SQL.X(BdItem.ContabilidadeBd,
                    "INSERT INTO D_ClassificacaoEconomicaAno (FK_ClassificacaoEconomica, FK_Escola, AnoEconomico, Valor, Descricao, Ativa, Deleted, CreatedBy, ModifiedBy, ModifiedOn) " +
                    "VALUES (@Pk, @Escola, @Ano, @Valor, @Descricao, @Ativa, @Apagada, @CriadoPor, @AlteradoPor, now()) " +
                    "ON CONFLICT (FK_ClassificacaoEconomica, FK_Escola, AnoEconomico) DO UPDATE SET Valor = EXCLUDED.Valor, Descricao = EXCLUDED.Descricao, " +
                    "Ativa = EXCLUDED.Ativa, Deleted = EXCLUDED.Deleted, ModifiedBy = EXCLUDED.ModifiedBy, ModifiedOn = EXCLUDED.ModifiedOn",
                    SQL.Parameter("Pk", c._IdClassificacao), SQL.Parameter("Escola", idEscola), SQL.Parameter("Ano", anoEconomico),
                    SQL.Parameter("Valor", c._Valor), SQL.Parameter("Descricao", c._Descricao), SQL.Parameter("Ativa", c._Ativa),
                    SQL.Parameter("Apagada", c._Apagada), SQL.Parameter("CriadoPor", criadoPor), SQL.Parameter("AlteradoPor", alteradoPor));
        }
    }
}
