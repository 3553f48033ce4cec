// Stands in for the accounting program's data layer (ContabilidadeDAL, its SubSonic-generated
// table classes): only the columns Dradetix uses. Schema: ../Schema/Contabilidade.sql.
using SubSonic;

namespace ContabilidadeDAL.DALContab
{
    /// <summary>
    /// A trial balance of a month of an economic year.
    /// </summary>
    public partial class M_BalancetePOC : ActiveRecord<M_BalancetePOC>
    {
        public M_BalancetePOC() { }
        public M_BalancetePOC(object keyID) { LoadByKey(keyID); }
        public M_BalancetePOC(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = new TableSchema.Table("M_BalancetePOC", "SubsonicProviderContabilidade",
            new TableSchema.TableColumn(Columns.PK_BalancetePOC, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.FK_AnoEconomico, typeof(int)),
            new TableSchema.TableColumn(Columns.Mes, typeof(int)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn PK_BalancetePOCColumn { get { return Schema.GetColumn(Columns.PK_BalancetePOC); } }
        public static TableSchema.TableColumn FK_AnoEconomicoColumn { get { return Schema.GetColumn(Columns.FK_AnoEconomico); } }
        public static TableSchema.TableColumn MesColumn { get { return Schema.GetColumn(Columns.Mes); } }

        public struct Columns
        {
            public static string PK_BalancetePOC = "PK_BalancetePOC";
            public static string FK_AnoEconomico = "FK_AnoEconomico";
            public static string Mes = "Mes";
        }

        public int PK_BalancetePOC { get { return GetColumnValue<int>(Columns.PK_BalancetePOC); } set { SetColumnValue(Columns.PK_BalancetePOC, value); } }
        public int FK_AnoEconomico { get { return GetColumnValue<int>(Columns.FK_AnoEconomico); } set { SetColumnValue(Columns.FK_AnoEconomico, value); } }
        public int Mes { get { return GetColumnValue<int>(Columns.Mes); } set { SetColumnValue(Columns.Mes, value); } }
    }

    public class M_BalancetePOCCollection : BindingListEx<M_BalancetePOC> { }
}
