/*
 * Works out which assets in a list a user may act on, based on the user's profiles. Any
 * Supervisor, Responsável or Administrativo profile gives the whole list. Any other profile gives
 * only the assets that a database query links to the user's responsible record. No profiles, no
 * assets, or no responsible record give an empty set.
 */
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InvDAL.DAL;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Dradetix.Services
{
    public partial class OcorrenciasService
    {
        /// <summary>
        /// The result holds asset keys from LstInv only, and repeated keys are stored once.
        /// </summary>
        public HashSet<int> GetInventarioQuePodeMexer(List<Dradetix.Models.CInventario> LstInv, int PK_Utilizador, List<string> LstPerfis)
        {
            HashSet<int> LstIdInv = new HashSet<int>();
            // An empty profile list yields an empty set even when assets are given, and this check
            // runs before the asset list is looked at.
            if (LstPerfis.Count == 0) 
            {
                return LstIdInv;
            }
            if (LstInv == null || LstInv.Count == 0)
            {
                return LstIdInv;
            }
            // Both sides are upper-cased, so "supervisor" or "RESPONSÁVEL" match as well.
            if (LstPerfis.Exists(y => y.ToUpper() == "Supervisor".ToUpper() || y.ToUpper() == "Responsável".ToUpper() || y.ToUpper() == "Administrativo".ToUpper()))
            {
                LstIdInv = new HashSet<int>(LstInv.Select(x => x.Pk_Inventario).ToList());
            }
            else   //Se for gestor ou outro qualquer perfil
            {
                // Looks up the responsible record tied to this user, and leaves the set empty when
                // there is none.
                I_Responsavel resp = new I_Responsavel(I_Responsavel.Columns.Fk_Utilizador, PK_Utilizador);
                if (!resp.IsNew)
                { //Se for responsável
                    if (resp.Pk_Responsavel != 0)
                    {
                        // The asset keys are queried in groups built by GetSplittedList with 1000,
                        // so each IN list stays bounded.
                        foreach (var item in LstInv.Select(x => x.Pk_Inventario).ToList().GetSplittedList<int>(1000))
                        {
                            string IN = Utils.BuildIN(item);
                            // The query is the UNION of three queries, each limited to the group's
                            // keys. The first finds assets whose responsible is a routing
                            // destination and that have occurrences. The second uses a left join,
                            // so assets without occurrences still match by responsible alone. The
                            // third finds assets whose occurrences list the user's responsible
                            // record as manager. In every branch, an occurrence created by the
                            // user also qualifies.
                            string sql = "SELECT " + I_Inventario.Pk_InventarioColumn.QualifiedName + " FROM " + Tables.I_OcorrEncaminhamento +
                                    " INNER JOIN " + Tables.I_Inventario + " ON " + I_Inventario.Fk_ResponsavelColumn.QualifiedName + "=" + I_OcorrEncaminhamento.FK_ResponsavelDestinoColumn.QualifiedName +
                                    " INNER JOIN " + Tables.I_Ocorrencia + " ON " + I_Ocorrencia.FK_InventarioColumn.QualifiedName + "=" + I_Inventario.Pk_InventarioColumn.QualifiedName +
                                    " WHERE (" + I_Inventario.Fk_ResponsavelColumn.QualifiedName + "=@PkResponsavel OR " + I_Ocorrencia.CreatedByIdUtilizadorColumn.QualifiedName + "=@PkUtilizador) " +
                                    "AND (" + I_Inventario.Pk_InventarioColumn.QualifiedName + " IN " + IN + ") " +
                                    "UNION " +
                                    "SELECT " + I_Inventario.Pk_InventarioColumn.QualifiedName + " FROM " + Tables.I_Inventario +
                                    " LEFT OUTER JOIN " + Tables.I_Ocorrencia + " ON " + I_Ocorrencia.FK_InventarioColumn.QualifiedName + "=" + I_Inventario.Pk_InventarioColumn.QualifiedName +
                                    " WHERE (" + I_Inventario.Fk_ResponsavelColumn.QualifiedName + "=@PkResponsavel OR " + I_Ocorrencia.CreatedByIdUtilizadorColumn.QualifiedName + "=@PkUtilizador) " +
                                    "AND (" + I_Inventario.Pk_InventarioColumn.QualifiedName + " IN " + IN + ") " +
                                    "UNION " +
                                    "SELECT " + I_Inventario.Pk_InventarioColumn.QualifiedName + " FROM " + Tables.I_OcorrenciaGestor +
                                    " INNER JOIN " + Tables.I_Ocorrencia + " ON " + I_Ocorrencia.PK_OcorrenciaColumn.QualifiedName + "=" + I_OcorrenciaGestor.Fk_OcorrenciaColumn.QualifiedName +
                                    " INNER JOIN " + Tables.I_Inventario + " ON " + I_Inventario.Pk_InventarioColumn.QualifiedName + "=" + I_Ocorrencia.FK_InventarioColumn.QualifiedName +
                                    " WHERE (" + I_OcorrenciaGestor.Fk_GestorColumn.QualifiedName + "=@PkResponsavel OR " + I_Ocorrencia.CreatedByIdUtilizadorColumn.QualifiedName + "=@PkUtilizador) " +
                                    "AND (" + I_Inventario.Pk_InventarioColumn.QualifiedName + " IN " + IN + ")";
                            // Only the IN list is built into the text; the responsible and user
                            // keys go in as parameters.
                            DataTable Dt = SQL.Q(SQL.InvBD,sql, SQL.Parameter("PkResponsavel",resp.Pk_Responsavel),
                                                              SQL.Parameter("PkUtilizador",PK_Utilizador));
                            // Keys found in every group are merged into the one set.
                            foreach (DataRow Row in Dt.Rows)
                            {
                                LstIdInv.Add(Row.Try(I_Inventario.Columns.Pk_Inventario, 0));
                            }
                        }
                    }
                }
            }
            return LstIdInv;
        }
    }
}
