/*
 * Maps I_OcorrenciaGestor rows onto an ActiveRecord object through the shared Schema and Columns
 * names. Each row pairs an incident (Fk_Ocorrencia) with the manager it was forwarded to
 * (Fk_Gestor). Nothing in this class enforces one row per incident, so a second row for the same
 * Fk_Ocorrencia would still save.
 */
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// The manager an incident was forwarded to (one row per incident).
    /// </summary>
    public partial class I_OcorrenciaGestor : ActiveRecord<I_OcorrenciaGestor>
    {
        public I_OcorrenciaGestor() { }
        public I_OcorrenciaGestor(object keyID) { LoadByKey(keyID); }
        /// <summary>
        /// Passing Columns.Fk_Ocorrencia and an incident key loads a row for that incident without
        /// knowing this table's own key.
        /// </summary>
        public I_OcorrenciaGestor(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Shared by every instance. The two true flags sit only on PK_OcorrenciaGestor.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_OcorrenciaGestor", "Inventario",
            new TableSchema.TableColumn(Columns.PK_OcorrenciaGestor, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Fk_Ocorrencia, typeof(int)),
            new TableSchema.TableColumn(Columns.Fk_Gestor, typeof(int)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn PK_OcorrenciaGestorColumn { get { return Schema.GetColumn(Columns.PK_OcorrenciaGestor); } }
        public static TableSchema.TableColumn Fk_OcorrenciaColumn { get { return Schema.GetColumn(Columns.Fk_Ocorrencia); } }
        public static TableSchema.TableColumn Fk_GestorColumn { get { return Schema.GetColumn(Columns.Fk_Gestor); } }

        public struct Columns
        {
            public static string PK_OcorrenciaGestor = "PK_OcorrenciaGestor";
            public static string Fk_Ocorrencia = "Fk_Ocorrencia";
            public static string Fk_Gestor = "Fk_Gestor";
        }

        public int PK_OcorrenciaGestor { get { return GetColumnValue<int>(Columns.PK_OcorrenciaGestor); } set { SetColumnValue(Columns.PK_OcorrenciaGestor, value); } }
        public int Fk_Ocorrencia { get { return GetColumnValue<int>(Columns.Fk_Ocorrencia); } set { SetColumnValue(Columns.Fk_Ocorrencia, value); } }
        public int Fk_Gestor { get { return GetColumnValue<int>(Columns.Fk_Gestor); } set { SetColumnValue(Columns.Fk_Gestor, value); } }
    }

    public class I_OcorrenciaGestorCollection : BindingListEx<I_OcorrenciaGestor> { }
}
