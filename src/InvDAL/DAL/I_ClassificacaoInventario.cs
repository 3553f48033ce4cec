/*
 * Maps rows of the I_ClassificacaoInventario table onto an ActiveRecord class. Schema declares
 * eight columns with their types, and Columns holds their names. Each property reads or writes its
 * value by that name through GetColumnValue and SetColumnValue. Objects start empty or are loaded
 * by key or by one column value, and I_ClassificacaoInventarioCollection holds lists of them.
 */
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Asset classes (Classe.Tipo.Bem) with their depreciation rate and useful life.
    /// </summary>
    public partial class I_ClassificacaoInventario : ActiveRecord<I_ClassificacaoInventario>
    {
        public I_ClassificacaoInventario() { }
        /// <summary>
        /// Loads by the primary key Pk_ClassificacaoInventario. Its prefix is cased Pk_, not PK_ as
        /// in I_CentroCustos, so copy key names from Columns instead of typing them by pattern.
        /// </summary>
        public I_ClassificacaoInventario(object keyID) { LoadByKey(keyID); }
        /// <summary>
        /// Loads by any single column, for example new I_ClassificacaoInventario(Columns.Classe,
        /// value), which matches on the Classe string.
        /// </summary>
        public I_ClassificacaoInventario(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Classe, Tipo, Bem and Classificacao are four separate string columns. Nothing here
        /// builds Classificacao from the other three, so each is stored as given.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_ClassificacaoInventario", "Inventario",
            new TableSchema.TableColumn(Columns.Pk_ClassificacaoInventario, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Classe, typeof(string)),
            new TableSchema.TableColumn(Columns.Tipo, typeof(string)),
            new TableSchema.TableColumn(Columns.Bem, typeof(string)),
            new TableSchema.TableColumn(Columns.Designacao, typeof(string)),
            new TableSchema.TableColumn(Columns.Classificacao, typeof(string)),
            new TableSchema.TableColumn(Columns.TaxaAmortizacao, typeof(double)),
            new TableSchema.TableColumn(Columns.VidaUtil, typeof(double)));
        /// <summary>
        /// Returns the one static Schema, so every instance shares the same table definition.
        /// </summary>
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn Pk_ClassificacaoInventarioColumn { get { return Schema.GetColumn(Columns.Pk_ClassificacaoInventario); } }
        public static TableSchema.TableColumn ClasseColumn { get { return Schema.GetColumn(Columns.Classe); } }
        public static TableSchema.TableColumn TipoColumn { get { return Schema.GetColumn(Columns.Tipo); } }
        public static TableSchema.TableColumn BemColumn { get { return Schema.GetColumn(Columns.Bem); } }
        public static TableSchema.TableColumn DesignacaoColumn { get { return Schema.GetColumn(Columns.Designacao); } }
        public static TableSchema.TableColumn ClassificacaoColumn { get { return Schema.GetColumn(Columns.Classificacao); } }
        public static TableSchema.TableColumn TaxaAmortizacaoColumn { get { return Schema.GetColumn(Columns.TaxaAmortizacao); } }
        public static TableSchema.TableColumn VidaUtilColumn { get { return Schema.GetColumn(Columns.VidaUtil); } }

        public struct Columns
        {
            public static string Pk_ClassificacaoInventario = "Pk_ClassificacaoInventario";
            public static string Classe = "Classe";
            public static string Tipo = "Tipo";
            public static string Bem = "Bem";
            public static string Designacao = "Designacao";
            public static string Classificacao = "Classificacao";
            public static string TaxaAmortizacao = "TaxaAmortizacao";
            public static string VidaUtil = "VidaUtil";
        }

        public int Pk_ClassificacaoInventario { get { return GetColumnValue<int>(Columns.Pk_ClassificacaoInventario); } set { SetColumnValue(Columns.Pk_ClassificacaoInventario, value); } }
        public string Classe { get { return GetColumnValue<string>(Columns.Classe); } set { SetColumnValue(Columns.Classe, value); } }
        public string Tipo { get { return GetColumnValue<string>(Columns.Tipo); } set { SetColumnValue(Columns.Tipo, value); } }
        public string Bem { get { return GetColumnValue<string>(Columns.Bem); } set { SetColumnValue(Columns.Bem, value); } }
        public string Designacao { get { return GetColumnValue<string>(Columns.Designacao); } set { SetColumnValue(Columns.Designacao, value); } }
        public string Classificacao { get { return GetColumnValue<string>(Columns.Classificacao); } set { SetColumnValue(Columns.Classificacao, value); } }
        /// <summary>
        /// TaxaAmortizacao and VidaUtil are independent doubles; this class computes neither from
        /// the other, so changing one does not update the other.
        /// </summary>
        public double TaxaAmortizacao { get { return GetColumnValue<double>(Columns.TaxaAmortizacao); } set { SetColumnValue(Columns.TaxaAmortizacao, value); } }
        public double VidaUtil { get { return GetColumnValue<double>(Columns.VidaUtil); } set { SetColumnValue(Columns.VidaUtil, value); } }
    }

    public class I_ClassificacaoInventarioCollection : BindingListEx<I_ClassificacaoInventario> { }
}
