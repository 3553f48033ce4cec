/*
 * Maps one row of the I_CentroCustos table onto an ActiveRecord object. The static Schema declares
 * each column with its .NET type, and the nested Columns struct supplies the name strings. Each
 * typed property reads or writes its value through GetColumnValue or SetColumnValue, keyed by one
 * of those names, so the schema, the static column accessors and the properties all rely on the
 * same strings. An object either starts empty or is loaded by key or by a single column value, and
 * I_CentroCustosCollection is the list type for these records.
 */
using System;
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Cost-centre allocations of an asset per school year (analytic accounting levels 1–5).
    /// </summary>
    public partial class I_CentroCustos : ActiveRecord<I_CentroCustos>
    {
        /// <summary>
        /// Starts a record with no values; unlike the two overloads below, the body does no
        /// loading, so the caller fills the properties itself.
        /// </summary>
        public I_CentroCustos() { }
        /// <summary>
        /// Loads the row whose primary key, PK_CentroCustos, equals keyID, through LoadByKey; the
        /// parameter is an untyped object, so nothing here checks that an int was passed.
        /// </summary>
        public I_CentroCustos(object keyID) { LoadByKey(keyID); }
        /// <summary>
        /// Loads the row matching one column, named as a string. Passing a Columns field keeps the
        /// name in step with Schema, for example new I_CentroCustos(Columns.FK_Inventario, 42),
        /// which matches on FK_Inventario equal to 42.
        /// </summary>
        public I_CentroCustos(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Built once, when the type is first used, and returned by GetSchema for every instance.
        /// The first argument matches the class name, and 'Inventario' is the second argument for
        /// every table in these files. Only the key column gets the two extra true arguments. Each
        /// typeof equals the type its property reads with, except ModifiedOn, so change both
        /// together when a column's type changes.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_CentroCustos", "Inventario",
            new TableSchema.TableColumn(Columns.PK_CentroCustos, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.FK_Inventario, typeof(int)),
            new TableSchema.TableColumn(Columns.AnoLetivo, typeof(int)),
            new TableSchema.TableColumn(Columns.Ano, typeof(int)),
            new TableSchema.TableColumn(Columns.Valor, typeof(double)),
            new TableSchema.TableColumn(Columns.Percentagem, typeof(double)),
            new TableSchema.TableColumn(Columns.CodNivel1, typeof(string)),
            new TableSchema.TableColumn(Columns.CodNivel2, typeof(string)),
            new TableSchema.TableColumn(Columns.CodNivel3, typeof(string)),
            new TableSchema.TableColumn(Columns.CodNivel4, typeof(string)),
            new TableSchema.TableColumn(Columns.CodNivel5, typeof(string)),
            new TableSchema.TableColumn(Columns.Nivel1, typeof(string)),
            new TableSchema.TableColumn(Columns.Nivel2, typeof(string)),
            new TableSchema.TableColumn(Columns.Nivel3, typeof(string)),
            new TableSchema.TableColumn(Columns.Nivel4, typeof(string)),
            new TableSchema.TableColumn(Columns.Nivel5, typeof(string)),
            new TableSchema.TableColumn(Columns.NivelEnsino, typeof(int)),
            new TableSchema.TableColumn(Columns.IdEscola, typeof(int)),
            new TableSchema.TableColumn(Columns.TipoCusto, typeof(string)),
            new TableSchema.TableColumn(Columns.TipoEnsino, typeof(string)),
            new TableSchema.TableColumn(Columns.CodigoEscola, typeof(string)),
            new TableSchema.TableColumn(Columns.ModifiedBy, typeof(string)),
            new TableSchema.TableColumn(Columns.ModifiedOn, typeof(DateTime)));
        /// <summary>
        /// Gives the base class the single shared Schema, so no instance builds a table definition
        /// of its own.
        /// </summary>
        protected override TableSchema.Table GetSchema() { return Schema; }

        /// <summary>
        /// Each static ...Column property looks its column up in Schema by name on every call and
        /// returns the TableColumn object, for code that needs more than the bare name string.
        /// </summary>
        public static TableSchema.TableColumn PK_CentroCustosColumn { get { return Schema.GetColumn(Columns.PK_CentroCustos); } }
        public static TableSchema.TableColumn FK_InventarioColumn { get { return Schema.GetColumn(Columns.FK_Inventario); } }
        public static TableSchema.TableColumn AnoLetivoColumn { get { return Schema.GetColumn(Columns.AnoLetivo); } }
        public static TableSchema.TableColumn AnoColumn { get { return Schema.GetColumn(Columns.Ano); } }
        public static TableSchema.TableColumn ValorColumn { get { return Schema.GetColumn(Columns.Valor); } }
        public static TableSchema.TableColumn PercentagemColumn { get { return Schema.GetColumn(Columns.Percentagem); } }
        public static TableSchema.TableColumn CodNivel1Column { get { return Schema.GetColumn(Columns.CodNivel1); } }
        public static TableSchema.TableColumn CodNivel2Column { get { return Schema.GetColumn(Columns.CodNivel2); } }
        public static TableSchema.TableColumn CodNivel3Column { get { return Schema.GetColumn(Columns.CodNivel3); } }
        public static TableSchema.TableColumn CodNivel4Column { get { return Schema.GetColumn(Columns.CodNivel4); } }
        public static TableSchema.TableColumn CodNivel5Column { get { return Schema.GetColumn(Columns.CodNivel5); } }
        public static TableSchema.TableColumn Nivel1Column { get { return Schema.GetColumn(Columns.Nivel1); } }
        public static TableSchema.TableColumn Nivel2Column { get { return Schema.GetColumn(Columns.Nivel2); } }
        public static TableSchema.TableColumn Nivel3Column { get { return Schema.GetColumn(Columns.Nivel3); } }
        public static TableSchema.TableColumn Nivel4Column { get { return Schema.GetColumn(Columns.Nivel4); } }
        public static TableSchema.TableColumn Nivel5Column { get { return Schema.GetColumn(Columns.Nivel5); } }
        public static TableSchema.TableColumn NivelEnsinoColumn { get { return Schema.GetColumn(Columns.NivelEnsino); } }
        public static TableSchema.TableColumn IdEscolaColumn { get { return Schema.GetColumn(Columns.IdEscola); } }
        public static TableSchema.TableColumn TipoCustoColumn { get { return Schema.GetColumn(Columns.TipoCusto); } }
        public static TableSchema.TableColumn TipoEnsinoColumn { get { return Schema.GetColumn(Columns.TipoEnsino); } }
        public static TableSchema.TableColumn CodigoEscolaColumn { get { return Schema.GetColumn(Columns.CodigoEscola); } }
        public static TableSchema.TableColumn ModifiedByColumn { get { return Schema.GetColumn(Columns.ModifiedBy); } }
        public static TableSchema.TableColumn ModifiedOnColumn { get { return Schema.GetColumn(Columns.ModifiedOn); } }

        /// <summary>
        /// Holds the exact column-name strings used as keys by Schema, the static accessors and the
        /// properties; changing one string here changes it in all three places at once.
        /// </summary>
        public struct Columns
        {
            public static string PK_CentroCustos = "PK_CentroCustos";
            public static string FK_Inventario = "FK_Inventario";
            public static string AnoLetivo = "AnoLetivo";
            public static string Ano = "Ano";
            public static string Valor = "Valor";
            public static string Percentagem = "Percentagem";
            public static string CodNivel1 = "CodNivel1";
            public static string CodNivel2 = "CodNivel2";
            public static string CodNivel3 = "CodNivel3";
            public static string CodNivel4 = "CodNivel4";
            public static string CodNivel5 = "CodNivel5";
            public static string Nivel1 = "Nivel1";
            public static string Nivel2 = "Nivel2";
            public static string Nivel3 = "Nivel3";
            public static string Nivel4 = "Nivel4";
            public static string Nivel5 = "Nivel5";
            public static string NivelEnsino = "NivelEnsino";
            public static string IdEscola = "IdEscola";
            public static string TipoCusto = "TipoCusto";
            public static string TipoEnsino = "TipoEnsino";
            public static string CodigoEscola = "CodigoEscola";
            public static string ModifiedBy = "ModifiedBy";
            public static string ModifiedOn = "ModifiedOn";
        }

        /// <summary>
        /// The one column declared with the extra true arguments in Schema; the keyID constructor
        /// loads rows by it.
        /// </summary>
        public int PK_CentroCustos { get { return GetColumnValue<int>(Columns.PK_CentroCustos); } set { SetColumnValue(Columns.PK_CentroCustos, value); } }
        /// <summary>
        /// Stored as a plain int, and Schema declares no relation for it, so any link to another
        /// table rests only on the values callers store.
        /// </summary>
        public int FK_Inventario { get { return GetColumnValue<int>(Columns.FK_Inventario); } set { SetColumnValue(Columns.FK_Inventario, value); } }
        /// <summary>
        /// AnoLetivo and Ano are two separate int columns; neither is derived from the other here,
        /// so each has to be set on its own.
        /// </summary>
        public int AnoLetivo { get { return GetColumnValue<int>(Columns.AnoLetivo); } set { SetColumnValue(Columns.AnoLetivo, value); } }
        public int Ano { get { return GetColumnValue<int>(Columns.Ano); } set { SetColumnValue(Columns.Ano, value); } }
        /// <summary>
        /// Valor and Percentagem are independent doubles; this class computes neither from the
        /// other, so setting one leaves the other unchanged.
        /// </summary>
        public double Valor { get { return GetColumnValue<double>(Columns.Valor); } set { SetColumnValue(Columns.Valor, value); } }
        public double Percentagem { get { return GetColumnValue<double>(Columns.Percentagem); } set { SetColumnValue(Columns.Percentagem, value); } }
        /// <summary>
        /// CodNivel1 to CodNivel5 and Nivel1 to Nivel5 form two numbered sets of five strings;
        /// nothing in this class ties a CodNivelN to its NivelN, so each is stored exactly as
        /// assigned.
        /// </summary>
        public string CodNivel1 { get { return GetColumnValue<string>(Columns.CodNivel1); } set { SetColumnValue(Columns.CodNivel1, value); } }
        public string CodNivel2 { get { return GetColumnValue<string>(Columns.CodNivel2); } set { SetColumnValue(Columns.CodNivel2, value); } }
        public string CodNivel3 { get { return GetColumnValue<string>(Columns.CodNivel3); } set { SetColumnValue(Columns.CodNivel3, value); } }
        public string CodNivel4 { get { return GetColumnValue<string>(Columns.CodNivel4); } set { SetColumnValue(Columns.CodNivel4, value); } }
        public string CodNivel5 { get { return GetColumnValue<string>(Columns.CodNivel5); } set { SetColumnValue(Columns.CodNivel5, value); } }
        public string Nivel1 { get { return GetColumnValue<string>(Columns.Nivel1); } set { SetColumnValue(Columns.Nivel1, value); } }
        public string Nivel2 { get { return GetColumnValue<string>(Columns.Nivel2); } set { SetColumnValue(Columns.Nivel2, value); } }
        public string Nivel3 { get { return GetColumnValue<string>(Columns.Nivel3); } set { SetColumnValue(Columns.Nivel3, value); } }
        public string Nivel4 { get { return GetColumnValue<string>(Columns.Nivel4); } set { SetColumnValue(Columns.Nivel4, value); } }
        public string Nivel5 { get { return GetColumnValue<string>(Columns.Nivel5); } set { SetColumnValue(Columns.Nivel5, value); } }
        /// <summary>
        /// NivelEnsino and IdEscola are ints, while TipoEnsino and CodigoEscola below are strings;
        /// the row carries both forms, and nothing here keeps them consistent with each other.
        /// </summary>
        public int NivelEnsino { get { return GetColumnValue<int>(Columns.NivelEnsino); } set { SetColumnValue(Columns.NivelEnsino, value); } }
        public int IdEscola { get { return GetColumnValue<int>(Columns.IdEscola); } set { SetColumnValue(Columns.IdEscola, value); } }
        public string TipoCusto { get { return GetColumnValue<string>(Columns.TipoCusto); } set { SetColumnValue(Columns.TipoCusto, value); } }
        public string TipoEnsino { get { return GetColumnValue<string>(Columns.TipoEnsino); } set { SetColumnValue(Columns.TipoEnsino, value); } }
        public string CodigoEscola { get { return GetColumnValue<string>(Columns.CodigoEscola); } set { SetColumnValue(Columns.CodigoEscola, value); } }
        /// <summary>
        /// Nothing in this class fills ModifiedBy or ModifiedOn; both hold whatever was assigned or
        /// loaded.
        /// </summary>
        public string ModifiedBy { get { return GetColumnValue<string>(Columns.ModifiedBy); } set { SetColumnValue(Columns.ModifiedBy, value); } }
        /// <summary>
        /// Read with GetColumnValue&lt;DateTime?&gt;, a nullable type, although Schema declares
        /// plain DateTime.
        /// </summary>
        public DateTime? ModifiedOn { get { return GetColumnValue<DateTime?>(Columns.ModifiedOn); } set { SetColumnValue(Columns.ModifiedOn, value); } }
    }

    /// <summary>
    /// List type for these records, built on BindingListEx; it adds no members of its own.
    /// </summary>
    public class I_CentroCustosCollection : BindingListEx<I_CentroCustos> { }
}
