/*
 * Maps I_Amortizacao rows, one saved depreciation line each, to records. Schema lists the
 * twenty-one columns with their types. Each typed property reads and writes under its Columns name
 * with the matching CLR type, and the static *Column properties return the column definitions from
 * Schema by that name. A line carries int links in FkInventario and Fk_AmortizacaoInventario, and
 * I_AmortizacaoCollection holds several records as one bindable list.
 */
using System;
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// The saved depreciation lines of the assets: each asset's schedule as last saved.
    /// </summary>
    public partial class I_Amortizacao : ActiveRecord<I_Amortizacao>
    {
        /// <summary>
        /// Creates an empty record with no row loaded; its values are set before it is saved as a
        /// new row.
        /// </summary>
        public I_Amortizacao() { }
        /// <summary>
        /// Loads the line whose Pk_Amortizacao equals keyID; this key is long, not int as in the
        /// other tables shown.
        /// </summary>
        public I_Amortizacao(object keyID) { LoadByKey(keyID); }
        /// <summary>
        /// Loads a line by the value of a named column, for example Columns.FkInventario with an
        /// asset key.
        /// </summary>
        public I_Amortizacao(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// The types here and the T of each property's GetColumnValue agree column by column: a
        /// long key, int links and VidaUtil, DateTime dates, double amounts and Taxa, string codes
        /// and bool flags. A type change must be made in both places.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_Amortizacao", "Inventario",
            new TableSchema.TableColumn(Columns.Pk_Amortizacao, typeof(long), true, true),
            new TableSchema.TableColumn(Columns.FkInventario, typeof(int)),
            new TableSchema.TableColumn(Columns.Fk_AmortizacaoInventario, typeof(int)),
            new TableSchema.TableColumn(Columns.Data, typeof(DateTime)),
            new TableSchema.TableColumn(Columns.ValorAmortizacao, typeof(double)),
            new TableSchema.TableColumn(Columns.ValorLiquido, typeof(double)),
            new TableSchema.TableColumn(Columns.ValorBruto, typeof(double)),
            new TableSchema.TableColumn(Columns.ValorVariacao, typeof(double)),
            new TableSchema.TableColumn(Columns.Taxa, typeof(double)),
            new TableSchema.TableColumn(Columns.VidaUtil, typeof(int)),
            new TableSchema.TableColumn(Columns.Tipo, typeof(string)),
            new TableSchema.TableColumn(Columns.TipoInfo, typeof(string)),
            new TableSchema.TableColumn(Columns.CodigoAlteracao, typeof(string)),
            new TableSchema.TableColumn(Columns.CodigoAquisicao, typeof(string)),
            new TableSchema.TableColumn(Columns.DescricaoCodigo, typeof(string)),
            new TableSchema.TableColumn(Columns.AlteracaoManual, typeof(bool)),
            new TableSchema.TableColumn(Columns.GravarAmortizacaoAutomatica, typeof(bool)),
            new TableSchema.TableColumn(Columns.CreatedBy, typeof(string)),
            new TableSchema.TableColumn(Columns.CreatedOn, typeof(DateTime)),
            new TableSchema.TableColumn(Columns.ModifiedBy, typeof(string)),
            new TableSchema.TableColumn(Columns.ModifiedOn, typeof(DateTime)));
        /// <summary>
        /// Hands Schema to the base class, which takes the table and column definitions from it.
        /// </summary>
        protected override TableSchema.Table GetSchema() { return Schema; }

        /// <summary>
        /// Each accessor looks its column up in Schema by name on every call, for places that need
        /// a column definition rather than a value.
        /// </summary>
        public static TableSchema.TableColumn Pk_AmortizacaoColumn { get { return Schema.GetColumn(Columns.Pk_Amortizacao); } }
        public static TableSchema.TableColumn FkInventarioColumn { get { return Schema.GetColumn(Columns.FkInventario); } }
        public static TableSchema.TableColumn Fk_AmortizacaoInventarioColumn { get { return Schema.GetColumn(Columns.Fk_AmortizacaoInventario); } }
        public static TableSchema.TableColumn DataColumn { get { return Schema.GetColumn(Columns.Data); } }
        public static TableSchema.TableColumn ValorAmortizacaoColumn { get { return Schema.GetColumn(Columns.ValorAmortizacao); } }
        public static TableSchema.TableColumn ValorLiquidoColumn { get { return Schema.GetColumn(Columns.ValorLiquido); } }
        public static TableSchema.TableColumn ValorBrutoColumn { get { return Schema.GetColumn(Columns.ValorBruto); } }
        public static TableSchema.TableColumn ValorVariacaoColumn { get { return Schema.GetColumn(Columns.ValorVariacao); } }
        public static TableSchema.TableColumn TaxaColumn { get { return Schema.GetColumn(Columns.Taxa); } }
        public static TableSchema.TableColumn VidaUtilColumn { get { return Schema.GetColumn(Columns.VidaUtil); } }
        public static TableSchema.TableColumn TipoColumn { get { return Schema.GetColumn(Columns.Tipo); } }
        public static TableSchema.TableColumn TipoInfoColumn { get { return Schema.GetColumn(Columns.TipoInfo); } }
        public static TableSchema.TableColumn CodigoAlteracaoColumn { get { return Schema.GetColumn(Columns.CodigoAlteracao); } }
        public static TableSchema.TableColumn CodigoAquisicaoColumn { get { return Schema.GetColumn(Columns.CodigoAquisicao); } }
        public static TableSchema.TableColumn DescricaoCodigoColumn { get { return Schema.GetColumn(Columns.DescricaoCodigo); } }
        public static TableSchema.TableColumn AlteracaoManualColumn { get { return Schema.GetColumn(Columns.AlteracaoManual); } }
        public static TableSchema.TableColumn GravarAmortizacaoAutomaticaColumn { get { return Schema.GetColumn(Columns.GravarAmortizacaoAutomatica); } }
        public static TableSchema.TableColumn CreatedByColumn { get { return Schema.GetColumn(Columns.CreatedBy); } }
        public static TableSchema.TableColumn CreatedOnColumn { get { return Schema.GetColumn(Columns.CreatedOn); } }
        public static TableSchema.TableColumn ModifiedByColumn { get { return Schema.GetColumn(Columns.ModifiedBy); } }
        public static TableSchema.TableColumn ModifiedOnColumn { get { return Schema.GetColumn(Columns.ModifiedOn); } }

        /// <summary>
        /// Gives the column names; Schema and every accessor take them from here, so one edit
        /// renames the column everywhere in this class.
        /// </summary>
        public struct Columns
        {
            public static string Pk_Amortizacao = "Pk_Amortizacao";
            /// <summary>
            /// Spelled without the underscore, unlike Fk_Inventario of I_AmortizacaoInventario; a
            /// query must use each table's own name.
            /// </summary>
            public static string FkInventario = "FkInventario";
            /// <summary>
            /// An int, the same type as Pk_AmortizacaoInventario in I_AmortizacaoInventario.
            /// </summary>
            public static string Fk_AmortizacaoInventario = "Fk_AmortizacaoInventario";
            public static string Data = "Data";
            public static string ValorAmortizacao = "ValorAmortizacao";
            public static string ValorLiquido = "ValorLiquido";
            public static string ValorBruto = "ValorBruto";
            public static string ValorVariacao = "ValorVariacao";
            public static string Taxa = "Taxa";
            public static string VidaUtil = "VidaUtil";
            public static string Tipo = "Tipo";
            public static string TipoInfo = "TipoInfo";
            public static string CodigoAlteracao = "CodigoAlteracao";
            public static string CodigoAquisicao = "CodigoAquisicao";
            public static string DescricaoCodigo = "DescricaoCodigo";
            public static string AlteracaoManual = "AlteracaoManual";
            public static string GravarAmortizacaoAutomatica = "GravarAmortizacaoAutomatica";
            public static string CreatedBy = "CreatedBy";
            public static string CreatedOn = "CreatedOn";
            public static string ModifiedBy = "ModifiedBy";
            public static string ModifiedOn = "ModifiedOn";
        }

        /// <summary>
        /// Long in both Schema and the property, so a key from this table does not fit an int
        /// variable without a cast.
        /// </summary>
        public long Pk_Amortizacao { get { return GetColumnValue<long>(Columns.Pk_Amortizacao); } set { SetColumnValue(Columns.Pk_Amortizacao, value); } }
        public int FkInventario { get { return GetColumnValue<int>(Columns.FkInventario); } set { SetColumnValue(Columns.FkInventario, value); } }
        public int Fk_AmortizacaoInventario { get { return GetColumnValue<int>(Columns.Fk_AmortizacaoInventario); } set { SetColumnValue(Columns.Fk_AmortizacaoInventario, value); } }
        public DateTime Data { get { return GetColumnValue<DateTime>(Columns.Data); } set { SetColumnValue(Columns.Data, value); } }
        /// <summary>
        /// The four amount columns and Taxa are double in both Schema and these properties; moving
        /// them to decimal means changing both.
        /// </summary>
        public double ValorAmortizacao { get { return GetColumnValue<double>(Columns.ValorAmortizacao); } set { SetColumnValue(Columns.ValorAmortizacao, value); } }
        public double ValorLiquido { get { return GetColumnValue<double>(Columns.ValorLiquido); } set { SetColumnValue(Columns.ValorLiquido, value); } }
        public double ValorBruto { get { return GetColumnValue<double>(Columns.ValorBruto); } set { SetColumnValue(Columns.ValorBruto, value); } }
        public double ValorVariacao { get { return GetColumnValue<double>(Columns.ValorVariacao); } set { SetColumnValue(Columns.ValorVariacao, value); } }
        public double Taxa { get { return GetColumnValue<double>(Columns.Taxa); } set { SetColumnValue(Columns.Taxa, value); } }
        /// <summary>
        /// An int, like the VidaUtil column of I_AmortizacaoInventario.
        /// </summary>
        public int VidaUtil { get { return GetColumnValue<int>(Columns.VidaUtil); } set { SetColumnValue(Columns.VidaUtil, value); } }
        /// <summary>
        /// Tipo and TipoInfo are free strings in this class; no set of allowed values is enforced
        /// here.
        /// </summary>
        public string Tipo { get { return GetColumnValue<string>(Columns.Tipo); } set { SetColumnValue(Columns.Tipo, value); } }
        public string TipoInfo { get { return GetColumnValue<string>(Columns.TipoInfo); } set { SetColumnValue(Columns.TipoInfo, value); } }
        public string CodigoAlteracao { get { return GetColumnValue<string>(Columns.CodigoAlteracao); } set { SetColumnValue(Columns.CodigoAlteracao, value); } }
        public string CodigoAquisicao { get { return GetColumnValue<string>(Columns.CodigoAquisicao); } set { SetColumnValue(Columns.CodigoAquisicao, value); } }
        public string DescricaoCodigo { get { return GetColumnValue<string>(Columns.DescricaoCodigo); } set { SetColumnValue(Columns.DescricaoCodigo, value); } }
        /// <summary>
        /// AlteracaoManual and GravarAmortizacaoAutomatica are independent flags; nothing in this
        /// class ties one to the other or to the amounts.
        /// </summary>
        public bool AlteracaoManual { get { return GetColumnValue<bool>(Columns.AlteracaoManual); } set { SetColumnValue(Columns.AlteracaoManual, value); } }
        public bool GravarAmortizacaoAutomatica { get { return GetColumnValue<bool>(Columns.GravarAmortizacaoAutomatica); } set { SetColumnValue(Columns.GravarAmortizacaoAutomatica, value); } }
        /// <summary>
        /// The audit columns are plain string and DateTime values; this class itself sets none of
        /// them.
        /// </summary>
        public string CreatedBy { get { return GetColumnValue<string>(Columns.CreatedBy); } set { SetColumnValue(Columns.CreatedBy, value); } }
        public DateTime CreatedOn { get { return GetColumnValue<DateTime>(Columns.CreatedOn); } set { SetColumnValue(Columns.CreatedOn, value); } }
        public string ModifiedBy { get { return GetColumnValue<string>(Columns.ModifiedBy); } set { SetColumnValue(Columns.ModifiedBy, value); } }
        public DateTime ModifiedOn { get { return GetColumnValue<DateTime>(Columns.ModifiedOn); } set { SetColumnValue(Columns.ModifiedOn, value); } }
    }

    /// <summary>
    /// Adds nothing to BindingListEx; it only names the list type for these records.
    /// </summary>
    public class I_AmortizacaoCollection : BindingListEx<I_Amortizacao> { }
}
