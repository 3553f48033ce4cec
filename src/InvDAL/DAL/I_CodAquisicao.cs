/*
 * Maps rows of the I_CodAquisicao table onto an ActiveRecord class. Each row has an int key, a
 * Codigo string and a Designacao string, read and written by the names in Columns.
 * I_CodAquisicaoCollection holds lists of these records.
 */
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Acquisition codes ('01'…'09').
    /// </summary>
    public partial class I_CodAquisicao : ActiveRecord<I_CodAquisicao>
    {
        public I_CodAquisicao() { }
        /// <summary>
        /// Loads by the int Pk_CodAquisicao key; the code string is a separate column and cannot be
        /// passed here in its place.
        /// </summary>
        public I_CodAquisicao(object keyID) { LoadByKey(keyID); }
        /// <summary>
        /// Use this overload with Columns.Codigo to look an entry up by its code text.
        /// </summary>
        public I_CodAquisicao(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_CodAquisicao", "Inventario",
            new TableSchema.TableColumn(Columns.Pk_CodAquisicao, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Codigo, typeof(string)),
            new TableSchema.TableColumn(Columns.Designacao, typeof(string)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn Pk_CodAquisicaoColumn { get { return Schema.GetColumn(Columns.Pk_CodAquisicao); } }
        public static TableSchema.TableColumn CodigoColumn { get { return Schema.GetColumn(Columns.Codigo); } }
        public static TableSchema.TableColumn DesignacaoColumn { get { return Schema.GetColumn(Columns.Designacao); } }

        public struct Columns
        {
            public static string Pk_CodAquisicao = "Pk_CodAquisicao";
            public static string Codigo = "Codigo";
            public static string Designacao = "Designacao";
        }

        public int Pk_CodAquisicao { get { return GetColumnValue<int>(Columns.Pk_CodAquisicao); } set { SetColumnValue(Columns.Pk_CodAquisicao, value); } }
        /// <summary>
        /// Kept as a string, distinct from the int key; this class neither validates nor parses it.
        /// </summary>
        public string Codigo { get { return GetColumnValue<string>(Columns.Codigo); } set { SetColumnValue(Columns.Codigo, value); } }
        public string Designacao { get { return GetColumnValue<string>(Columns.Designacao); } set { SetColumnValue(Columns.Designacao, value); } }
    }

    public class I_CodAquisicaoCollection : BindingListEx<I_CodAquisicao> { }
}
