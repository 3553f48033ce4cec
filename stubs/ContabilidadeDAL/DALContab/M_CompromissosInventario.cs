// Stands in for the accounting program's data layer (ContabilidadeDAL, its SubSonic-generated
// table classes): only the columns Dradetix uses. Schema: ../Schema/Contabilidade.sql.
using SubSonic;

namespace ContabilidadeDAL.DALContab
{
    /// <summary>
    /// A commitment that buys assets (header; FK_Encargo names the charge).
    /// </summary>
    public partial class M_CompromissosInventario : ActiveRecord<M_CompromissosInventario>
    {
        public M_CompromissosInventario() { }
        public M_CompromissosInventario(object keyID) { LoadByKey(keyID); }
        public M_CompromissosInventario(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// The schema declares only these four columns, with PK_CompromissosInventario as its sole
        /// key. Any other column that the real M_CompromissosInventario table may have cannot be
        /// read or set through this stub.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("M_CompromissosInventario", "SubsonicProviderContabilidade",
            new TableSchema.TableColumn(Columns.PK_CompromissosInventario, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.FK_Encargo, typeof(int)),
            new TableSchema.TableColumn(Columns.EncargoDoSASE, typeof(bool)),
            new TableSchema.TableColumn(Columns.AnoEconomico, typeof(int)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn PK_CompromissosInventarioColumn { get { return Schema.GetColumn(Columns.PK_CompromissosInventario); } }
        public static TableSchema.TableColumn FK_EncargoColumn { get { return Schema.GetColumn(Columns.FK_Encargo); } }
        public static TableSchema.TableColumn EncargoDoSASEColumn { get { return Schema.GetColumn(Columns.EncargoDoSASE); } }
        public static TableSchema.TableColumn AnoEconomicoColumn { get { return Schema.GetColumn(Columns.AnoEconomico); } }

        public struct Columns
        {
            public static string PK_CompromissosInventario = "PK_CompromissosInventario";
            public static string FK_Encargo = "FK_Encargo";
            public static string EncargoDoSASE = "EncargoDoSASE";
            public static string AnoEconomico = "AnoEconomico";
        }

        public int PK_CompromissosInventario { get { return GetColumnValue<int>(Columns.PK_CompromissosInventario); } set { SetColumnValue(Columns.PK_CompromissosInventario, value); } }
        public int FK_Encargo { get { return GetColumnValue<int>(Columns.FK_Encargo); } set { SetColumnValue(Columns.FK_Encargo, value); } }
        public bool EncargoDoSASE { get { return GetColumnValue<bool>(Columns.EncargoDoSASE); } set { SetColumnValue(Columns.EncargoDoSASE, value); } }
        public int AnoEconomico { get { return GetColumnValue<int>(Columns.AnoEconomico); } set { SetColumnValue(Columns.AnoEconomico, value); } }
    }

    public class M_CompromissosInventarioCollection : BindingListEx<M_CompromissosInventario> { }
}
