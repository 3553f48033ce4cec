/*
 * Reads accounting movements for the maps. These are value changes with the code of their change
 * type, disposals that have a disposal code, and activity names taken from InventarioService. Both
 * queries keep rows dated on or before Ate and sort by date and then by key. This gives a fixed
 * order when several rows share a date. Columns that come back NULL become the default value
 * passed to Try.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dradetix.Models;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using InvDAL.DAL;

namespace Dradetix.Services
{
    public partial class MapasService
    {
        /// <summary>
        /// The value changes dated up to Ate, of one asset (IdInventario) or of all (0), with their
        /// code (AV, GR, DE, VE), in date order.
        /// </summary>
        public List<CInventarioAlteracao> DevListaAlteracoes(int IdInventario, DateTime Ate)
        {
            // "@Id = 0 OR" lets one query serve both cases. With Id 0 the filter on the asset is
            // dropped and the changes of every asset come back.
            DataTable dt = SQL.Q(BdItem.Inventario,
                "SELECT I_InventarioAlteracao.*, I_CodAlteracao.Codigo FROM I_InventarioAlteracao " +
                "LEFT JOIN I_CodAlteracao ON I_CodAlteracao.Pk_CodAlteracao = I_InventarioAlteracao.Fk_CodAlteracao " +
                "WHERE I_InventarioAlteracao.Data <= @Ate AND (@Id = 0 OR I_InventarioAlteracao.Fk_Inventario = @Id) " +
                "ORDER BY I_InventarioAlteracao.Data, I_InventarioAlteracao.Pk_InventarioAlteracao",
                SQL.Parameter("Ate", Ate), SQL.Parameter("Id", IdInventario));
            // A change whose code has no matching row (LEFT JOIN) gets CodigoAlteracao "".
            return dt.Rows.Cast<DataRow>().Select(r => new CInventarioAlteracao
            {
                Pk_InventarioAlteracao = r.Try(I_InventarioAlteracao.Columns.Pk_InventarioAlteracao, 0),
                Fk_Inventario = r.Try(I_InventarioAlteracao.Columns.Fk_Inventario, 0),
                Fk_CodAlteracao = r.Try(I_InventarioAlteracao.Columns.Fk_CodAlteracao, 0),
                Data = r.Try(I_InventarioAlteracao.Columns.Data, DateTime.MinValue),
                ValorAlteracao = r.Try(I_InventarioAlteracao.Columns.ValorAlteracao, 0.0),
                VidaUtil = r.Try(I_InventarioAlteracao.Columns.VidaUtil, 0),
                TaxaAmortisacao = r.Try(I_InventarioAlteracao.Columns.TaxaAmortisacao, 0.0),
                CodigoAlteracao = r.Try("Codigo", "")
            }).ToList();
        }

        /// <summary>The disposals (with a disposal code) dated up to Ate.</summary>
        public List<CInventarioAbate> DevListaAbates(DateTime Ate)
        {
            // "Fk_CodAbate > 0" leaves out disposal rows with code 0. It also leaves out rows with
            // a NULL code, because SQL comparisons with NULL are never true.
            DataTable dt = SQL.Q(BdItem.Inventario,
                "SELECT * FROM I_InventarioAbate WHERE Fk_CodAbate > 0 AND Data <= @Ate ORDER BY Data, Pk_InventarioAbate",
                SQL.Parameter("Ate", Ate));
            return dt.Rows.Cast<DataRow>().Select(r => new CInventarioAbate
            {
                Pk_InventarioAbate = r.Try(I_InventarioAbate.Columns.Pk_InventarioAbate, 0),
                Fk_Inventario = r.Try(I_InventarioAbate.Columns.Fk_Inventario, 0),
                Fk_CodAbate = r.Try(I_InventarioAbate.Columns.Fk_CodAbate, 0),
                Data = r.Try(I_InventarioAbate.Columns.Data, DateTime.MinValue),
                Receita = r.Try(I_InventarioAbate.Columns.Receita, 0.0),
                ClassificacaoReceita = r.Try(I_InventarioAbate.Columns.ClassificacaoReceita, ""),
                Fk_MotivoAbate = r.Try(I_InventarioAbate.Columns.Fk_MotivoAbate, 0)
            }).ToList();
        }

        /// <summary>The activities' names (their codes) by key.</summary>
        public Dictionary<int, string> DevDcNomesAtividades()
        {
            // The dictionary comes unchanged from InventarioService.DevDcCodigoAtividade.
            return new InventarioService().DevDcCodigoAtividade();
        }
    }
}
