/*
 * Maps the I_IntervencoesInventario table onto an ActiveRecord, where each row links one
 * intervention to one asset. Each row pairs Fk_PlanoManutIntervencoes with Fk_Inventario, so the
 * assets of one intervention are all the rows that share the same Fk_PlanoManutIntervencoes.
 * Schema, the typed properties and the static …Column lookups share the names in Columns.
 */
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Assets included in an intervention.
    /// </summary>
    public partial class I_IntervencoesInventario : ActiveRecord<I_IntervencoesInventario>
    {
        public I_IntervencoesInventario() { }
        public I_IntervencoesInventario(object keyID) { LoadByKey(keyID); }
        public I_IntervencoesInventario(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Only the surrogate key carries flags, so nothing in Schema prevents the same asset from
        /// being linked to the same intervention twice.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_IntervencoesInventario", "Inventario",
            new TableSchema.TableColumn(Columns.PK_IntervencoesInventario, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Fk_PlanoManutIntervencoes, typeof(int)),
            new TableSchema.TableColumn(Columns.Fk_Inventario, typeof(int)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn PK_IntervencoesInventarioColumn { get { return Schema.GetColumn(Columns.PK_IntervencoesInventario); } }
        public static TableSchema.TableColumn Fk_PlanoManutIntervencoesColumn { get { return Schema.GetColumn(Columns.Fk_PlanoManutIntervencoes); } }
        public static TableSchema.TableColumn Fk_InventarioColumn { get { return Schema.GetColumn(Columns.Fk_Inventario); } }

        public struct Columns
        {
            public static string PK_IntervencoesInventario = "PK_IntervencoesInventario";
            public static string Fk_PlanoManutIntervencoes = "Fk_PlanoManutIntervencoes";
            public static string Fk_Inventario = "Fk_Inventario";
        }

        public int PK_IntervencoesInventario { get { return GetColumnValue<int>(Columns.PK_IntervencoesInventario); } set { SetColumnValue(Columns.PK_IntervencoesInventario, value); } }
        /// <summary>
        /// Plain int keys with no relation declared in Schema, so this class does not check them
        /// against their tables.
        /// </summary>
        public int Fk_PlanoManutIntervencoes { get { return GetColumnValue<int>(Columns.Fk_PlanoManutIntervencoes); } set { SetColumnValue(Columns.Fk_PlanoManutIntervencoes, value); } }
        public int Fk_Inventario { get { return GetColumnValue<int>(Columns.Fk_Inventario); } set { SetColumnValue(Columns.Fk_Inventario, value); } }
    }

    /// <summary>
    /// Named list type for these link rows, with no members beyond BindingListEx.
    /// </summary>
    public class I_IntervencoesInventarioCollection : BindingListEx<I_IntervencoesInventario> { }
}
