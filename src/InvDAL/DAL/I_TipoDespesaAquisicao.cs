/*
 * Maps rows of the lookup table I_TipoDespesaAquisicao onto an ActiveRecord object. Each row holds
 * a key and a description for one acquisition expense type. The properties read and write columns
 * through the shared Schema and Columns names.
 */
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Expense types of an acquisition (1 acquisition, 2 production, 3 fair value, 4 purchase expenses included).
    /// </summary>
    public partial class I_TipoDespesaAquisicao : ActiveRecord<I_TipoDespesaAquisicao>
    {
        public I_TipoDespesaAquisicao() { }
        public I_TipoDespesaAquisicao(object keyID) { LoadByKey(keyID); }
        /// <summary>
        /// Loading with Columns.Descricao looks a type up by its text instead of by its key.
        /// </summary>
        public I_TipoDespesaAquisicao(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_TipoDespesaAquisicao", "Inventario",
            new TableSchema.TableColumn(Columns.Pk_TipoDespesaAquisicao, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Descricao, typeof(string)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn Pk_TipoDespesaAquisicaoColumn { get { return Schema.GetColumn(Columns.Pk_TipoDespesaAquisicao); } }
        public static TableSchema.TableColumn DescricaoColumn { get { return Schema.GetColumn(Columns.Descricao); } }

        public struct Columns
        {
            public static string Pk_TipoDespesaAquisicao = "Pk_TipoDespesaAquisicao";
            public static string Descricao = "Descricao";
        }

        /// <summary>
        /// Code that tests for a specific type compares against this key, so changing a row's key
        /// changes which type it means.
        /// </summary>
        public int Pk_TipoDespesaAquisicao { get { return GetColumnValue<int>(Columns.Pk_TipoDespesaAquisicao); } set { SetColumnValue(Columns.Pk_TipoDespesaAquisicao, value); } }
        public string Descricao { get { return GetColumnValue<string>(Columns.Descricao); } set { SetColumnValue(Columns.Descricao, value); } }
    }

    public class I_TipoDespesaAquisicaoCollection : BindingListEx<I_TipoDespesaAquisicao> { }
}
