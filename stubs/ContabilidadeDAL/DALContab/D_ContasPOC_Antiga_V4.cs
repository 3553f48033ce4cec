// Stands in for the accounting program's data layer (ContabilidadeDAL, its SubSonic-generated
// table classes): only the columns Dradetix uses. Schema: ../Schema/Contabilidade.sql.
using SubSonic;

namespace ContabilidadeDAL.DALContab
{
    /// <summary>
    /// The chart of accounts up to 2016 (no year column).
    /// </summary>
    public partial class D_ContasPOC_Antiga_V4 : ActiveRecord<D_ContasPOC_Antiga_V4>
    {
        public D_ContasPOC_Antiga_V4() { }
        public D_ContasPOC_Antiga_V4(object keyID) { LoadByKey(keyID); }
        public D_ContasPOC_Antiga_V4(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = new TableSchema.Table("D_ContasPOC_Antiga_V4", "SubsonicProviderContabilidade",
            new TableSchema.TableColumn(Columns.PK_ContaPOC, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.FK_Escola, typeof(int)),
            new TableSchema.TableColumn(Columns.CodigoConta, typeof(string)),
            new TableSchema.TableColumn(Columns.Descricao, typeof(string)),
            new TableSchema.TableColumn(Columns.Ativa, typeof(bool)),
            new TableSchema.TableColumn(Columns.Deleted, typeof(bool)),
            new TableSchema.TableColumn(Columns.Classificacao, typeof(string)),
            new TableSchema.TableColumn(Columns.ClassificacaoAA, typeof(string)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn PK_ContaPOCColumn { get { return Schema.GetColumn(Columns.PK_ContaPOC); } }
        public static TableSchema.TableColumn FK_EscolaColumn { get { return Schema.GetColumn(Columns.FK_Escola); } }
        public static TableSchema.TableColumn CodigoContaColumn { get { return Schema.GetColumn(Columns.CodigoConta); } }
        public static TableSchema.TableColumn DescricaoColumn { get { return Schema.GetColumn(Columns.Descricao); } }
        public static TableSchema.TableColumn AtivaColumn { get { return Schema.GetColumn(Columns.Ativa); } }
        public static TableSchema.TableColumn DeletedColumn { get { return Schema.GetColumn(Columns.Deleted); } }
        public static TableSchema.TableColumn ClassificacaoColumn { get { return Schema.GetColumn(Columns.Classificacao); } }
        public static TableSchema.TableColumn ClassificacaoAAColumn { get { return Schema.GetColumn(Columns.ClassificacaoAA); } }

        public struct Columns
        {
            public static string PK_ContaPOC = "PK_ContaPOC";
            public static string FK_Escola = "FK_Escola";
            public static string CodigoConta = "CodigoConta";
            public static string Descricao = "Descricao";
            public static string Ativa = "Ativa";
            public static string Deleted = "Deleted";
            public static string Classificacao = "Classificacao";
            public static string ClassificacaoAA = "ClassificacaoAA";
        }

        public int PK_ContaPOC { get { return GetColumnValue<int>(Columns.PK_ContaPOC); } set { SetColumnValue(Columns.PK_ContaPOC, value); } }
        public int FK_Escola { get { return GetColumnValue<int>(Columns.FK_Escola); } set { SetColumnValue(Columns.FK_Escola, value); } }
        public string CodigoConta { get { return GetColumnValue<string>(Columns.CodigoConta); } set { SetColumnValue(Columns.CodigoConta, value); } }
        public string Descricao { get { return GetColumnValue<string>(Columns.Descricao); } set { SetColumnValue(Columns.Descricao, value); } }
        public bool Ativa { get { return GetColumnValue<bool>(Columns.Ativa); } set { SetColumnValue(Columns.Ativa, value); } }
        public bool Deleted { get { return GetColumnValue<bool>(Columns.Deleted); } set { SetColumnValue(Columns.Deleted, value); } }
        public string Classificacao { get { return GetColumnValue<string>(Columns.Classificacao); } set { SetColumnValue(Columns.Classificacao, value); } }
        public string ClassificacaoAA { get { return GetColumnValue<string>(Columns.ClassificacaoAA); } set { SetColumnValue(Columns.ClassificacaoAA, value); } }
    }

    public class D_ContasPOC_Antiga_V4Collection : BindingListEx<D_ContasPOC_Antiga_V4> { }
}
