// Stands in for the accounting program's data layer (ContabilidadeDAL.DAL.EncargosService): a
// commitment that buys assets, read from the stand-in's tables.
using System;
using System.Data;
using ContabilidadeDAL.DALDTOs;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;

namespace ContabilidadeDAL.DAL
{
    public class EncargosService
    {
        /// <summary>
        /// The commitment of the charge (by FK_EncargoSASE for a school social services charge,
        /// else by PK_Encargo) with its asset lines; PK_CompromissosInventario 0 when there is none.
        /// </summary>
        public DTOCompromissoInventario GetCompromissoInventario(int IdEncargo, bool EncargoDoSASE)
        {
            var comp = new DTOCompromissoInventario { EncargoDoSASE = EncargoDoSASE };
            DataTable dt = SQL.Q(BdItem.Contabilidade,
                "SELECT * FROM M_CompromissosInventario WHERE FK_Encargo = @Id AND EncargoDoSASE = @SASE ORDER BY PK_CompromissosInventario DESC LIMIT 1",
                SQL.Parameter("Id", IdEncargo), SQL.Parameter("SASE", EncargoDoSASE));
            if (dt.Rows.Count == 0)
                return comp;
            DataRow r = dt.Rows[0];
            comp.PK_CompromissosInventario = r.Try("PK_CompromissosInventario", 0);
            comp.NifFornecedor = r.Try("NifFornecedor", "");
            comp.NomeFornecedor = r.Try("NomeFornecedor", "");
            comp.ClEconomica = r.Try("ClEconomica", "");
            comp.Atividade = r.Try("Atividade", "");
            DataTable enc = SQL.Q(BdItem.Contabilidade,
                "SELECT DataRDF FROM M_Encargo WHERE " + (EncargoDoSASE ? "FK_EncargoSASE" : "PK_Encargo") + " = @Id LIMIT 1",
                SQL.Parameter("Id", IdEncargo));
            if (enc.Rows.Count > 0)
                comp.DataRDF = enc.Rows[0].Try("DataRDF", DateTime.MinValue);
            DataTable linhas = SQL.Q(BdItem.Contabilidade,
                "SELECT * FROM M_CompromissosInventarioValores WHERE FK_CompromissosInventario = @Pk ORDER BY PK_CompromissosInventarioValores",
                SQL.Parameter("Pk", comp.PK_CompromissosInventario));
            foreach (DataRow l in linhas.Rows)
                comp.LstPatrimonio.Add(new DTOCompromissoInventario.Patrimonio(comp.PK_CompromissosInventario, l.Try("PK_EncargoProduto", 0),
                    l.Try("NumInv", 0), l.Try("ClPatrimonial", ""), l.Try("FkInv", 0), l.Try("NomeProduto", ""),
                    l.Try("PrecoSIva", 0.0), l.Try("QT", 0), l.Try("ValorIva", 0.0)));
            return comp;
        }
    }

    /// <summary>Stands in for the accounting program's non-budget operations service; Dradetix only creates it.</summary>
    public class OperNaoOrcamentaisService
    {
    }
}
