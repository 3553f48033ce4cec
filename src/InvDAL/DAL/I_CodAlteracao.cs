/*
 * Maps rows of the I_CodAlteracao table, an int key with Codigo and Designacao strings, onto an
 * ActiveRecord class. Schema, the Columns names and the properties share the same name strings,
 * and I_CodAlteracaoCollection is the list type for the records.
 */
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Value-change codes: AV, GR, VE (increases) and DE (decrease); key 2 is GR and key 3 is DE.
    /// </summary>
    public partial class I_CodAlteracao : ActiveRecord<I_CodAlteracao>
    {
        public I_CodAlteracao() { }
        /// <summary>
        /// Takes the int key Pk_CodAlteracao; to load by the short code text, use the column-name
        /// constructor with Columns.Codigo instead.
        /// </summary>
        public I_CodAlteracao(object keyID) { LoadByKey(keyID); }
        public I_CodAlteracao(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_CodAlteracao", "Inventario",
            new TableSchema.TableColumn(Columns.Pk_CodAlteracao, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Codigo, typeof(string)),
            new TableSchema.TableColumn(Columns.Designacao, typeof(string)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn Pk_CodAlteracaoColumn { get { return Schema.GetColumn(Columns.Pk_CodAlteracao); } }
        public static TableSchema.TableColumn CodigoColumn { get { return Schema.GetColumn(Columns.Codigo); } }
        public static TableSchema.TableColumn DesignacaoColumn { get { return Schema.GetColumn(Columns.Designacao); } }

        public struct Columns
        {
            public static string Pk_CodAlteracao = "Pk_CodAlteracao";
            public static string Codigo = "Codigo";
            public static string Designacao = "Designacao";
        }

        public int Pk_CodAlteracao { get { return GetColumnValue<int>(Columns.Pk_CodAlteracao); } set { SetColumnValue(Columns.Pk_CodAlteracao, value); } }
        /// <summary>
        /// The code text; nothing in this class interprets it or decides whether a code raises or
        /// lowers a value.
        /// </summary>
        public string Codigo { get { return GetColumnValue<string>(Columns.Codigo); } set { SetColumnValue(Columns.Codigo, value); } }
        public string Designacao { get { return GetColumnValue<string>(Columns.Designacao); } set { SetColumnValue(Columns.Designacao, value); } }
    }

    public class I_CodAlteracaoCollection : BindingListEx<I_CodAlteracao> { }
}
