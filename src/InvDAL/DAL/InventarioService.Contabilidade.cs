/*
 * Reads assets and code catalogues from the inventory database with parameter-free or
 * parameterised raw SQL, turning rows into DTOs or key-to-text dictionaries. Both asset readers
 * share ParaDTOInventario, so their DTOs carry only key, number and name. The four code lookups
 * alias their key column as Pk and their text column as Nome, which lets DevDcNomes read any
 * catalogue the same way.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using InvDAL.Dto;

namespace InvDAL.DAL
{
    public partial class InventarioService
    {
        /// <summary>The assets of one room (building, floor and room as given).</summary>
        public List<DTOInventario> ListarInventarioLocalizacao(int IdEdificio, int IdPiso, int IdSala)
        {
            // Plain equality on all three keys, so a 0 matches only rows stored with 0, never
            // NULL; the six-argument overload instead turns a 0 into no filter or into ISNULL(...,
            // 0) = 0.
            DataTable dt = SQL.Q(BdItem.InventarioBd,
                "SELECT Pk_Inventario, NumInventario, Nome FROM I_Inventario WHERE FK_Edificio = @Ed AND FK_Piso = @Piso AND FK_Sala = @Sala ORDER BY NumInventario",
                SQL.Parameter("Ed", IdEdificio), SQL.Parameter("Piso", IdPiso), SQL.Parameter("Sala", IdSala));
            return dt.Rows.Cast<DataRow>().Select(ParaDTOInventario).ToList();
        }

        /// <summary>Every asset, keyed by Pk_Inventario.</summary>
        public Dictionary<int, DTOInventario> DevDcInventario()
        {
            // Unfiltered: every asset row is loaded into memory at once.
            DataTable dt = SQL.Q(BdItem.InventarioBd, "SELECT Pk_Inventario, NumInventario, Nome FROM I_Inventario");
            // ToDictionary throws ArgumentException if two rows share a Pk_Inventario.
            return dt.Rows.Cast<DataRow>().Select(ParaDTOInventario).ToDictionary(x => x.Pk_Inventario);
        }

        /// <summary>
        /// Only key, number and name are set; every other field keeps its default, and PodeMexer
        /// stays true.
        /// </summary>
        private static DTOInventario ParaDTOInventario(DataRow r)
        {
            return new DTOInventario
            {
                Pk_Inventario = r.Try(I_Inventario.Columns.Pk_Inventario, 0),
                NumInventario = r.Try(I_Inventario.Columns.NumInventario, 0),
                Nome = r.Try(I_Inventario.Columns.Nome, "")
            };
        }

        /// <summary>Acquisition codes ("01"…) by key.</summary>
        public Dictionary<int, string> DevDcCodigoAquisicao()
        {
            // Any new catalogue lookup must alias its columns exactly Pk and Nome, the names
            // DevDcNomes reads.
            return DevDcNomes("SELECT Pk_CodAquisicao AS Pk, Codigo AS Nome FROM I_CodAquisicao");
        }

        /// <summary>Disposal codes ("01"…) by key.</summary>
        public Dictionary<int, string> DevDcCodigoAbate()
        {
            return DevDcNomes("SELECT Pk_CodAbate AS Pk, Codigo AS Nome FROM I_CodAbate");
        }

        /// <summary>Activity codes by key.</summary>
        public Dictionary<int, string> DevDcCodigoAtividade()
        {
            return DevDcNomes("SELECT Pk_Actividades AS Pk, Actividade AS Nome FROM I_Actividade");
        }

        /// <summary>Value-change codes (AV, GR, DE, VE) by key.</summary>
        public Dictionary<int, string> DevDcCodigoAlteracao()
        {
            return DevDcNomes("SELECT Pk_CodAlteracao AS Pk, Codigo AS Nome FROM I_CodAlteracao");
        }

        /// <summary>The query's Nome of each Pk, in its order: the name and code lookups of the catalogues.</summary>
        internal static Dictionary<int, string> DevDcNomes(string sql)
        {
            var dc = new Dictionary<int, string>();
            // Indexer assignment, unlike ToDictionary, does not throw on a repeated Pk: the later
            // row's Nome replaces the earlier one.
            foreach (DataRow r in SQL.Q(BdItem.InventarioBd, sql).Rows)
                dc[r.Try("Pk", 0)] = r.Try("Nome", "");
            return dc;
        }

    }
}
