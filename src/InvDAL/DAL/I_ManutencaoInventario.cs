/*
 * Maps one row of I_ManutencaoInventario onto an ActiveRecord object whose typed properties read
 * and write column values by name. Each row links a maintenance plan to an asset. The static
 * Schema lists the three columns once, and GetSchema hands it to the base class. The Columns names
 * feed both the schema and every accessor, so renaming a column means changing only its Columns
 * entry.
 */
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Assets covered by a maintenance plan.
    /// </summary>
    public partial class I_ManutencaoInventario : ActiveRecord<I_ManutencaoInventario>
    {
        public I_ManutencaoInventario() { }
        /// <summary>
        /// Loads the row whose primary key equals keyID. InventarioService checks IsNew after such
        /// a load to tell whether a row was found.
        /// </summary>
        public I_ManutencaoInventario(object keyID) { LoadByKey(keyID); }
        public I_ManutencaoInventario(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Built once per type and shared by all instances. Only the key column carries the two
        /// true flags.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_ManutencaoInventario", "Inventario",
            new TableSchema.TableColumn(Columns.PK_ManutencaoInventario, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Fk_PlanoManutencao, typeof(int)),
            new TableSchema.TableColumn(Columns.Fk_Inventario, typeof(int)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn PK_ManutencaoInventarioColumn { get { return Schema.GetColumn(Columns.PK_ManutencaoInventario); } }
        public static TableSchema.TableColumn Fk_PlanoManutencaoColumn { get { return Schema.GetColumn(Columns.Fk_PlanoManutencao); } }
        public static TableSchema.TableColumn Fk_InventarioColumn { get { return Schema.GetColumn(Columns.Fk_Inventario); } }

        public struct Columns
        {
            public static string PK_ManutencaoInventario = "PK_ManutencaoInventario";
            public static string Fk_PlanoManutencao = "Fk_PlanoManutencao";
            public static string Fk_Inventario = "Fk_Inventario";
        }

        public int PK_ManutencaoInventario { get { return GetColumnValue<int>(Columns.PK_ManutencaoInventario); } set { SetColumnValue(Columns.PK_ManutencaoInventario, value); } }
        public int Fk_PlanoManutencao { get { return GetColumnValue<int>(Columns.Fk_PlanoManutencao); } set { SetColumnValue(Columns.Fk_PlanoManutencao, value); } }
        public int Fk_Inventario { get { return GetColumnValue<int>(Columns.Fk_Inventario); } set { SetColumnValue(Columns.Fk_Inventario, value); } }
    }

    public class I_ManutencaoInventarioCollection : BindingListEx<I_ManutencaoInventario> { }
}
