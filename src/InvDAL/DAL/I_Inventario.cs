/*
 * Maps one database table to a typed record on the SubSonic ActiveRecord base. The static Schema
 * lists each column's name and .NET type, and the nested Columns struct supplies those names as
 * strings. Each instance property reads or writes its column through GetColumnValue and
 * SetColumnValue, using the same name. The static *Column accessors look columns up in that Schema
 * by name, and GetSchema hands Schema to the base class. So each column lives in four places
 * (Columns, Schema, accessor, property), and all four must agree in name and type;
 * I_InventarioCollection is the list type for these records.
 */
using System;
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// The asset register: one row per asset (inventory number, classification, location, supplier, responsible).
    /// </summary>
    public partial class I_Inventario : ActiveRecord<I_Inventario>
    {
        /// <summary>
        /// Builds a record with no row loaded; it holds values only once its properties are set.
        /// </summary>
        public I_Inventario() { }
        /// <summary>
        /// Loads the row whose key equals keyID through the base LoadByKey. keyID is typed object,
        /// so the caller must pass a value of the key's type, which is int in Schema, for example
        /// new I_Inventario(42).
        /// </summary>
        public I_Inventario(object keyID) { LoadByKey(keyID); }
        /// <summary>
        /// Loads by any column through LoadByParam. Passing a name from Columns keeps the call in
        /// step with Schema: new I_Inventario(I_Inventario.Columns.NumInventario, 1234) matches on
        /// NumInventario rather than on the key.
        /// </summary>
        public I_Inventario(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Built once when the type is first used and shared by every instance. The first argument
        /// repeats the class name, and all five tables in these files pass the same second
        /// argument. Pk_Inventario is the only column given the two extra true arguments; every
        /// other column is declared with just a name and a type. Adding a column means adding it
        /// here, in Columns, as an accessor and as a property, all with the same name string and a
        /// matching type.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_Inventario", "Inventario",
            new TableSchema.TableColumn(Columns.Pk_Inventario, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.NumInventario, typeof(int)),
            new TableSchema.TableColumn(Columns.Nome, typeof(string)),
            new TableSchema.TableColumn(Columns.Designacao, typeof(string)),
            new TableSchema.TableColumn(Columns.Observacao, typeof(string)),
            new TableSchema.TableColumn(Columns.Data, typeof(DateTime)),
            new TableSchema.TableColumn(Columns.Comprimento, typeof(double)),
            new TableSchema.TableColumn(Columns.Largura, typeof(double)),
            new TableSchema.TableColumn(Columns.Altura, typeof(double)),
            new TableSchema.TableColumn(Columns.Cor, typeof(string)),
            new TableSchema.TableColumn(Columns.Modelo, typeof(string)),
            new TableSchema.TableColumn(Columns.RefMarca, typeof(string)),
            new TableSchema.TableColumn(Columns.NSerie, typeof(string)),
            new TableSchema.TableColumn(Columns.NumRequisicaoOficial, typeof(string)),
            new TableSchema.TableColumn(Columns.NumFactura, typeof(string)),
            new TableSchema.TableColumn(Columns.RDF, typeof(string)),
            new TableSchema.TableColumn(Columns.Fk_Local, typeof(int)),
            new TableSchema.TableColumn(Columns.Fk_Actividade, typeof(int)),
            new TableSchema.TableColumn(Columns.Fk_Entidade, typeof(int)),
            new TableSchema.TableColumn(Columns.FK_Edificio, typeof(int)),
            new TableSchema.TableColumn(Columns.FK_Piso, typeof(int)),
            new TableSchema.TableColumn(Columns.FK_Sala, typeof(int)),
            new TableSchema.TableColumn(Columns.FK_Imagem, typeof(int)),
            new TableSchema.TableColumn(Columns.Fk_Fornecedor, typeof(int)),
            new TableSchema.TableColumn(Columns.Fk_Responsavel, typeof(int)),
            new TableSchema.TableColumn(Columns.Fk_ClassificacaoInventario, typeof(int)),
            new TableSchema.TableColumn(Columns.ClassificacaoFuncional, typeof(string)),
            new TableSchema.TableColumn(Columns.ClassificacaoEconomica, typeof(string)),
            new TableSchema.TableColumn(Columns.ClassificacaoPatrimonial, typeof(string)),
            new TableSchema.TableColumn(Columns.ContaSNC, typeof(string)),
            new TableSchema.TableColumn(Columns.OutroNumInventario, typeof(string)),
            new TableSchema.TableColumn(Columns.OutrosElementos, typeof(string)),
            new TableSchema.TableColumn(Columns.NotasAdicionais, typeof(string)),
            new TableSchema.TableColumn(Columns.DataAmortizTotal, typeof(DateTime)),
            new TableSchema.TableColumn(Columns.CreatedOn, typeof(DateTime)),
            new TableSchema.TableColumn(Columns.ModifiedOn, typeof(DateTime)));
        /// <summary>
        /// Returns the static Schema rather than building one, so every instance and the static
        /// accessors below describe the table with the same column objects.
        /// </summary>
        protected override TableSchema.Table GetSchema() { return Schema; }

        /// <summary>
        /// Each accessor looks its column up in Schema by name on every call and returns the column
        /// descriptor, not a row value, so it can be used without any instance or loaded row.
        /// </summary>
        public static TableSchema.TableColumn Pk_InventarioColumn { get { return Schema.GetColumn(Columns.Pk_Inventario); } }
        public static TableSchema.TableColumn NumInventarioColumn { get { return Schema.GetColumn(Columns.NumInventario); } }
        public static TableSchema.TableColumn NomeColumn { get { return Schema.GetColumn(Columns.Nome); } }
        public static TableSchema.TableColumn DesignacaoColumn { get { return Schema.GetColumn(Columns.Designacao); } }
        public static TableSchema.TableColumn ObservacaoColumn { get { return Schema.GetColumn(Columns.Observacao); } }
        public static TableSchema.TableColumn DataColumn { get { return Schema.GetColumn(Columns.Data); } }
        public static TableSchema.TableColumn ComprimentoColumn { get { return Schema.GetColumn(Columns.Comprimento); } }
        public static TableSchema.TableColumn LarguraColumn { get { return Schema.GetColumn(Columns.Largura); } }
        public static TableSchema.TableColumn AlturaColumn { get { return Schema.GetColumn(Columns.Altura); } }
        public static TableSchema.TableColumn CorColumn { get { return Schema.GetColumn(Columns.Cor); } }
        public static TableSchema.TableColumn ModeloColumn { get { return Schema.GetColumn(Columns.Modelo); } }
        public static TableSchema.TableColumn RefMarcaColumn { get { return Schema.GetColumn(Columns.RefMarca); } }
        public static TableSchema.TableColumn NSerieColumn { get { return Schema.GetColumn(Columns.NSerie); } }
        public static TableSchema.TableColumn NumRequisicaoOficialColumn { get { return Schema.GetColumn(Columns.NumRequisicaoOficial); } }
        public static TableSchema.TableColumn NumFacturaColumn { get { return Schema.GetColumn(Columns.NumFactura); } }
        public static TableSchema.TableColumn RDFColumn { get { return Schema.GetColumn(Columns.RDF); } }
        public static TableSchema.TableColumn Fk_LocalColumn { get { return Schema.GetColumn(Columns.Fk_Local); } }
        public static TableSchema.TableColumn Fk_ActividadeColumn { get { return Schema.GetColumn(Columns.Fk_Actividade); } }
        public static TableSchema.TableColumn Fk_EntidadeColumn { get { return Schema.GetColumn(Columns.Fk_Entidade); } }
        public static TableSchema.TableColumn FK_EdificioColumn { get { return Schema.GetColumn(Columns.FK_Edificio); } }
        public static TableSchema.TableColumn FK_PisoColumn { get { return Schema.GetColumn(Columns.FK_Piso); } }
        public static TableSchema.TableColumn FK_SalaColumn { get { return Schema.GetColumn(Columns.FK_Sala); } }
        public static TableSchema.TableColumn FK_ImagemColumn { get { return Schema.GetColumn(Columns.FK_Imagem); } }
        public static TableSchema.TableColumn Fk_FornecedorColumn { get { return Schema.GetColumn(Columns.Fk_Fornecedor); } }
        public static TableSchema.TableColumn Fk_ResponsavelColumn { get { return Schema.GetColumn(Columns.Fk_Responsavel); } }
        public static TableSchema.TableColumn Fk_ClassificacaoInventarioColumn { get { return Schema.GetColumn(Columns.Fk_ClassificacaoInventario); } }
        public static TableSchema.TableColumn ClassificacaoFuncionalColumn { get { return Schema.GetColumn(Columns.ClassificacaoFuncional); } }
        public static TableSchema.TableColumn ClassificacaoEconomicaColumn { get { return Schema.GetColumn(Columns.ClassificacaoEconomica); } }
        public static TableSchema.TableColumn ClassificacaoPatrimonialColumn { get { return Schema.GetColumn(Columns.ClassificacaoPatrimonial); } }
        public static TableSchema.TableColumn ContaSNCColumn { get { return Schema.GetColumn(Columns.ContaSNC); } }
        public static TableSchema.TableColumn OutroNumInventarioColumn { get { return Schema.GetColumn(Columns.OutroNumInventario); } }
        public static TableSchema.TableColumn OutrosElementosColumn { get { return Schema.GetColumn(Columns.OutrosElementos); } }
        public static TableSchema.TableColumn NotasAdicionaisColumn { get { return Schema.GetColumn(Columns.NotasAdicionais); } }
        public static TableSchema.TableColumn DataAmortizTotalColumn { get { return Schema.GetColumn(Columns.DataAmortizTotal); } }
        public static TableSchema.TableColumn CreatedOnColumn { get { return Schema.GetColumn(Columns.CreatedOn); } }
        /// <summary>
        /// The accessors follow the order of Schema, but that order has no effect on lookup, which
        /// goes by name alone.
        /// </summary>
        public static TableSchema.TableColumn ModifiedOnColumn { get { return Schema.GetColumn(Columns.ModifiedOn); } }

        /// <summary>
        /// Holds no instance data; the struct only groups the column name strings that Schema, the
        /// accessors and the properties all read, so one spelling of each name serves all three.
        /// </summary>
        public struct Columns
        {
            /// <summary>
            /// These fields are static but neither const nor readonly. Schema receives each name
            /// once, when it is built, while the accessors and properties read the field again on
            /// every call.
            /// </summary>
            public static string Pk_Inventario = "Pk_Inventario";
            public static string NumInventario = "NumInventario";
            public static string Nome = "Nome";
            public static string Designacao = "Designacao";
            public static string Observacao = "Observacao";
            public static string Data = "Data";
            public static string Comprimento = "Comprimento";
            public static string Largura = "Largura";
            public static string Altura = "Altura";
            public static string Cor = "Cor";
            public static string Modelo = "Modelo";
            public static string RefMarca = "RefMarca";
            public static string NSerie = "NSerie";
            public static string NumRequisicaoOficial = "NumRequisicaoOficial";
            public static string NumFactura = "NumFactura";
            public static string RDF = "RDF";
            /// <summary>
            /// Names keep their exact casing, Fk_ on some keys and FK_ on others (FK_Edificio,
            /// FK_Piso, FK_Sala, FK_Imagem). These strings are what reach the schema, so keep each
            /// spelling unchanged when editing.
            /// </summary>
            public static string Fk_Local = "Fk_Local";
            public static string Fk_Actividade = "Fk_Actividade";
            public static string Fk_Entidade = "Fk_Entidade";
            public static string FK_Edificio = "FK_Edificio";
            public static string FK_Piso = "FK_Piso";
            public static string FK_Sala = "FK_Sala";
            public static string FK_Imagem = "FK_Imagem";
            public static string Fk_Fornecedor = "Fk_Fornecedor";
            public static string Fk_Responsavel = "Fk_Responsavel";
            public static string Fk_ClassificacaoInventario = "Fk_ClassificacaoInventario";
            public static string ClassificacaoFuncional = "ClassificacaoFuncional";
            public static string ClassificacaoEconomica = "ClassificacaoEconomica";
            public static string ClassificacaoPatrimonial = "ClassificacaoPatrimonial";
            public static string ContaSNC = "ContaSNC";
            public static string OutroNumInventario = "OutroNumInventario";
            public static string OutrosElementos = "OutrosElementos";
            public static string NotasAdicionais = "NotasAdicionais";
            public static string DataAmortizTotal = "DataAmortizTotal";
            public static string CreatedOn = "CreatedOn";
            public static string ModifiedOn = "ModifiedOn";
        }

        /// <summary>
        /// Each property reads its column with GetColumnValue, using the same type that Schema
        /// declares for that column, and writes it with SetColumnValue. Keep the type argument and
        /// the Schema type in step when changing either.
        /// </summary>
        public int Pk_Inventario { get { return GetColumnValue<int>(Columns.Pk_Inventario); } set { SetColumnValue(Columns.Pk_Inventario, value); } }
        /// <summary>
        /// NumInventario is an int column, while OutroNumInventario is a string, so only the former
        /// holds a number. The class ties neither of them to Pk_Inventario.
        /// </summary>
        public int NumInventario { get { return GetColumnValue<int>(Columns.NumInventario); } set { SetColumnValue(Columns.NumInventario, value); } }
        public string Nome { get { return GetColumnValue<string>(Columns.Nome); } set { SetColumnValue(Columns.Nome, value); } }
        public string Designacao { get { return GetColumnValue<string>(Columns.Designacao); } set { SetColumnValue(Columns.Designacao, value); } }
        public string Observacao { get { return GetColumnValue<string>(Columns.Observacao); } set { SetColumnValue(Columns.Observacao, value); } }
        /// <summary>
        /// Data is read as a plain DateTime, so unlike DataAmortizTotal it has no member here that
        /// tells an unset date from a stored one; the same holds for CreatedOn and ModifiedOn.
        /// </summary>
        public DateTime Data { get { return GetColumnValue<DateTime>(Columns.Data); } set { SetColumnValue(Columns.Data, value); } }
        /// <summary>
        /// Comprimento, Largura and Altura are doubles stored as given; the class neither checks
        /// their sign nor combines them.
        /// </summary>
        public double Comprimento { get { return GetColumnValue<double>(Columns.Comprimento); } set { SetColumnValue(Columns.Comprimento, value); } }
        public double Largura { get { return GetColumnValue<double>(Columns.Largura); } set { SetColumnValue(Columns.Largura, value); } }
        public double Altura { get { return GetColumnValue<double>(Columns.Altura); } set { SetColumnValue(Columns.Altura, value); } }
        public string Cor { get { return GetColumnValue<string>(Columns.Cor); } set { SetColumnValue(Columns.Cor, value); } }
        public string Modelo { get { return GetColumnValue<string>(Columns.Modelo); } set { SetColumnValue(Columns.Modelo, value); } }
        public string RefMarca { get { return GetColumnValue<string>(Columns.RefMarca); } set { SetColumnValue(Columns.RefMarca, value); } }
        /// <summary>
        /// Identifiers such as NSerie, NumRequisicaoOficial and NumFactura are string columns, so
        /// letters and leading zeros are kept as set.
        /// </summary>
        public string NSerie { get { return GetColumnValue<string>(Columns.NSerie); } set { SetColumnValue(Columns.NSerie, value); } }
        public string NumRequisicaoOficial { get { return GetColumnValue<string>(Columns.NumRequisicaoOficial); } set { SetColumnValue(Columns.NumRequisicaoOficial, value); } }
        public string NumFactura { get { return GetColumnValue<string>(Columns.NumFactura); } set { SetColumnValue(Columns.NumFactura, value); } }
        public string RDF { get { return GetColumnValue<string>(Columns.RDF); } set { SetColumnValue(Columns.RDF, value); } }
        /// <summary>
        /// The Fk_ and FK_ properties are plain ints. Setting Fk_Local = 7 stores 7 whatever rows
        /// exist elsewhere, and reading it returns only that number without loading any related
        /// record.
        /// </summary>
        public int Fk_Local { get { return GetColumnValue<int>(Columns.Fk_Local); } set { SetColumnValue(Columns.Fk_Local, value); } }
        public int Fk_Actividade { get { return GetColumnValue<int>(Columns.Fk_Actividade); } set { SetColumnValue(Columns.Fk_Actividade, value); } }
        public int Fk_Entidade { get { return GetColumnValue<int>(Columns.Fk_Entidade); } set { SetColumnValue(Columns.Fk_Entidade, value); } }
        public int FK_Edificio { get { return GetColumnValue<int>(Columns.FK_Edificio); } set { SetColumnValue(Columns.FK_Edificio, value); } }
        public int FK_Piso { get { return GetColumnValue<int>(Columns.FK_Piso); } set { SetColumnValue(Columns.FK_Piso, value); } }
        public int FK_Sala { get { return GetColumnValue<int>(Columns.FK_Sala); } set { SetColumnValue(Columns.FK_Sala, value); } }
        public int FK_Imagem { get { return GetColumnValue<int>(Columns.FK_Imagem); } set { SetColumnValue(Columns.FK_Imagem, value); } }
        public int Fk_Fornecedor { get { return GetColumnValue<int>(Columns.Fk_Fornecedor); } set { SetColumnValue(Columns.Fk_Fornecedor, value); } }
        public int Fk_Responsavel { get { return GetColumnValue<int>(Columns.Fk_Responsavel); } set { SetColumnValue(Columns.Fk_Responsavel, value); } }
        public int Fk_ClassificacaoInventario { get { return GetColumnValue<int>(Columns.Fk_ClassificacaoInventario); } set { SetColumnValue(Columns.Fk_ClassificacaoInventario, value); } }
        /// <summary>
        /// The three Classificacao strings and ContaSNC are free text, separate from the int
        /// Fk_ClassificacaoInventario; nothing here keeps them consistent with it.
        /// </summary>
        public string ClassificacaoFuncional { get { return GetColumnValue<string>(Columns.ClassificacaoFuncional); } set { SetColumnValue(Columns.ClassificacaoFuncional, value); } }
        public string ClassificacaoEconomica { get { return GetColumnValue<string>(Columns.ClassificacaoEconomica); } set { SetColumnValue(Columns.ClassificacaoEconomica, value); } }
        public string ClassificacaoPatrimonial { get { return GetColumnValue<string>(Columns.ClassificacaoPatrimonial); } set { SetColumnValue(Columns.ClassificacaoPatrimonial, value); } }
        public string ContaSNC { get { return GetColumnValue<string>(Columns.ContaSNC); } set { SetColumnValue(Columns.ContaSNC, value); } }
        public string OutroNumInventario { get { return GetColumnValue<string>(Columns.OutroNumInventario); } set { SetColumnValue(Columns.OutroNumInventario, value); } }
        public string OutrosElementos { get { return GetColumnValue<string>(Columns.OutrosElementos); } set { SetColumnValue(Columns.OutrosElementos, value); } }
        public string NotasAdicionais { get { return GetColumnValue<string>(Columns.NotasAdicionais); } set { SetColumnValue(Columns.NotasAdicionais, value); } }
        /// <summary>
        /// Reads the column as a non-nullable DateTime; the HasValue member below reads the same
        /// column name as DateTime? instead.
        /// </summary>
        public DateTime DataAmortizTotal { get { return GetColumnValue<DateTime>(Columns.DataAmortizTotal); } set { SetColumnValue(Columns.DataAmortizTotal, value); } }
        /// <summary>
        /// CreatedOn and ModifiedOn are ordinary read/write columns, and this class sets neither of
        /// them itself.
        /// </summary>
        public DateTime CreatedOn { get { return GetColumnValue<DateTime>(Columns.CreatedOn); } set { SetColumnValue(Columns.CreatedOn, value); } }
        public DateTime ModifiedOn { get { return GetColumnValue<DateTime>(Columns.ModifiedOn); } set { SetColumnValue(Columns.ModifiedOn, value); } }

        /// <summary>True when DataAmortizTotal (date of full depreciation) is set; DataAmortizTotal reads DateTime.MinValue when it is not.</summary>
        public bool DataAmortizTotalHasValue { get { return GetColumnValue<DateTime?>(Columns.DataAmortizTotal).HasValue; } }
    }

    /// <summary>
    /// Adds no members of its own; it is the typed BindingListEx of these records, so all list
    /// behaviour comes from that base.
    /// </summary>
    public class I_InventarioCollection : BindingListEx<I_Inventario> { }
}
