// Stands in for the accounting program's data layer (ContabilidadeDAL, its SubSonic-generated
// table classes): only the columns Dradetix uses. Schema: ../Schema/Contabilidade.sql.
using SubSonic;

namespace ContabilidadeDAL.DALContab
{
    /// <summary>
    /// A depreciation run posted to the accounts (one per year and month).
    /// </summary>
    public partial class D_POCEAmortizacoes : ActiveRecord<D_POCEAmortizacoes>
    {
        public D_POCEAmortizacoes() { }
        public D_POCEAmortizacoes(object keyID) { LoadByKey(keyID); }
        public D_POCEAmortizacoes(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = new TableSchema.Table("D_POCEAmortizacoes", "SubsonicProviderContabilidade",
            new TableSchema.TableColumn(Columns.PK_POCEAmortizacoes, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Ano, typeof(int)),
            new TableSchema.TableColumn(Columns.Mes, typeof(int)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn PK_POCEAmortizacoesColumn { get { return Schema.GetColumn(Columns.PK_POCEAmortizacoes); } }
        public static TableSchema.TableColumn AnoColumn { get { return Schema.GetColumn(Columns.Ano); } }
        public static TableSchema.TableColumn MesColumn { get { return Schema.GetColumn(Columns.Mes); } }

        public struct Columns
        {
            public static string PK_POCEAmortizacoes = "PK_POCEAmortizacoes";
            public static string Ano = "Ano";
            public static string Mes = "Mes";
        }

        public int PK_POCEAmortizacoes { get { return GetColumnValue<int>(Columns.PK_POCEAmortizacoes); } set { SetColumnValue(Columns.PK_POCEAmortizacoes, value); } }
        public int Ano { get { return GetColumnValue<int>(Columns.Ano); } set { SetColumnValue(Columns.Ano, value); } }
        public int Mes { get { return GetColumnValue<int>(Columns.Mes); } set { SetColumnValue(Columns.Mes, value); } }
    }

    public class D_POCEAmortizacoesCollection : BindingListEx<D_POCEAmortizacoes> { }
}
