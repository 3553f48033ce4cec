// Stands in for the accounting program's data layer (ContabilidadeDAL, its SubSonic-generated
// table classes): only the columns Dradetix uses. Schema: ../Schema/Contabilidade.sql.
using SubSonic;

namespace ContabilidadeDAL.DALContab
{
    /// <summary>
    /// Economic (fiscal) years of the accounting program; Ativo marks the one in use.
    /// </summary>
    public partial class D_AnoEconomico : ActiveRecord<D_AnoEconomico>
    {
        public D_AnoEconomico() { }
        public D_AnoEconomico(object keyID) { LoadByKey(keyID); }
        public D_AnoEconomico(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = new TableSchema.Table("D_AnoEconomico", "SubsonicProviderContabilidade",
            new TableSchema.TableColumn(Columns.PK_AnoEconomico, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Ano, typeof(int)),
            new TableSchema.TableColumn(Columns.Ativo, typeof(bool)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn PK_AnoEconomicoColumn { get { return Schema.GetColumn(Columns.PK_AnoEconomico); } }
        public static TableSchema.TableColumn AnoColumn { get { return Schema.GetColumn(Columns.Ano); } }
        public static TableSchema.TableColumn AtivoColumn { get { return Schema.GetColumn(Columns.Ativo); } }

        public struct Columns
        {
            public static string PK_AnoEconomico = "PK_AnoEconomico";
            public static string Ano = "Ano";
            public static string Ativo = "Ativo";
        }

        public int PK_AnoEconomico { get { return GetColumnValue<int>(Columns.PK_AnoEconomico); } set { SetColumnValue(Columns.PK_AnoEconomico, value); } }
        public int Ano { get { return GetColumnValue<int>(Columns.Ano); } set { SetColumnValue(Columns.Ano, value); } }
        public bool Ativo { get { return GetColumnValue<bool>(Columns.Ativo); } set { SetColumnValue(Columns.Ativo, value); } }
    }

    public class D_AnoEconomicoCollection : BindingListEx<D_AnoEconomico> { }
}
