/*
 * Maps the I_Configuracao table of the Inventario store onto a SubSonic ActiveRecord, so one
 * object stands for one configuration row. The static Schema lists each column with the CLR type
 * it is read as, and GetSchema hands that schema to the ActiveRecord base. Each typed property
 * reads or writes its column by passing the matching Columns name to GetColumnValue or
 * SetColumnValue. A row is loaded in the constructors, through LoadByKey or LoadByParam, before
 * any property is read; the parameterless constructor loads nothing.
 */
using System;
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// The school's configuration; row 1 is the school in use.
    /// </summary>
    public partial class I_Configuracao : ActiveRecord<I_Configuracao>
    {
        public I_Configuracao() { }
        /// <summary>
        /// Loads the row whose key column, Pk_Configuracao, equals keyID, so new I_Configuracao(1)
        /// reads the first row.
        /// </summary>
        public I_Configuracao(object keyID) { LoadByKey(keyID); }
        /// <summary>
        /// Loads by a column other than the key; columnName should be one of the Columns names, for
        /// example Columns.CodEscola together with a school code.
        /// </summary>
        public I_Configuracao(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Column list shared by every instance. The third argument true marks Pk_Configuracao as
        /// the key, and unlike the key columns of the other tables in this document it gets no
        /// fourth flag. Each entry pairs a Columns name with the type the property below reads it
        /// as, so a type changed here must also be changed in that property.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_Configuracao", "Inventario",
            new TableSchema.TableColumn(Columns.Pk_Configuracao, typeof(int), true),
            new TableSchema.TableColumn(Columns.NomeEscola, typeof(string)),
            new TableSchema.TableColumn(Columns.CodEscola, typeof(string)),
            new TableSchema.TableColumn(Columns.Director, typeof(string)),
            new TableSchema.TableColumn(Columns.CoordenadorTecnico, typeof(string)),
            new TableSchema.TableColumn(Columns.Indice100, typeof(double)),
            new TableSchema.TableColumn(Columns.Fk_Ano, typeof(int)),
            new TableSchema.TableColumn(Columns.Morada, typeof(string)),
            new TableSchema.TableColumn(Columns.Telefone, typeof(string)),
            new TableSchema.TableColumn(Columns.Fax, typeof(string)),
            new TableSchema.TableColumn(Columns.EMail, typeof(string)),
            new TableSchema.TableColumn(Columns.EndPointContab, typeof(string)),
            new TableSchema.TableColumn(Columns.AnoLetivo, typeof(int)),
            new TableSchema.TableColumn(Columns.NIF, typeof(string)),
            new TableSchema.TableColumn(Columns.CO1, typeof(string)),
            new TableSchema.TableColumn(Columns.CO2, typeof(string)),
            new TableSchema.TableColumn(Columns.CO3, typeof(string)),
            new TableSchema.TableColumn(Columns.CO4, typeof(string)),
            new TableSchema.TableColumn(Columns.CO5, typeof(string)),
            new TableSchema.TableColumn(Columns.ModifiedBy, typeof(string)),
            new TableSchema.TableColumn(Columns.ModifiedOn, typeof(DateTime)));
        /// <summary>
        /// Returns the one static Schema, so the base class sees the same table description for
        /// every record.
        /// </summary>
        protected override TableSchema.Table GetSchema() { return Schema; }

        /// <summary>
        /// Column names kept as static strings. Schema and every property find their column through
        /// these, so each value must equal the real column name in the table, and changing one
        /// entry changes the schema and the accessor together.
        /// </summary>
        public struct Columns
        {
            public static string Pk_Configuracao = "Pk_Configuracao";
            public static string NomeEscola = "NomeEscola";
            public static string CodEscola = "CodEscola";
            public static string Director = "Director";
            public static string CoordenadorTecnico = "CoordenadorTecnico";
            public static string Indice100 = "Indice100";
            public static string Fk_Ano = "Fk_Ano";
            public static string Morada = "Morada";
            public static string Telefone = "Telefone";
            public static string Fax = "Fax";
            public static string EMail = "EMail";
            public static string EndPointContab = "EndPointContab";
            public static string AnoLetivo = "AnoLetivo";
            public static string NIF = "NIF";
            public static string CO1 = "CO1";
            public static string CO2 = "CO2";
            public static string CO3 = "CO3";
            public static string CO4 = "CO4";
            public static string CO5 = "CO5";
            public static string ModifiedBy = "ModifiedBy";
            public static string ModifiedOn = "ModifiedOn";
        }

        public int Pk_Configuracao { get { return GetColumnValue<int>(Columns.Pk_Configuracao); } set { SetColumnValue(Columns.Pk_Configuracao, value); } }
        public string NomeEscola { get { return GetColumnValue<string>(Columns.NomeEscola); } set { SetColumnValue(Columns.NomeEscola, value); } }
        public string CodEscola { get { return GetColumnValue<string>(Columns.CodEscola); } set { SetColumnValue(Columns.CodEscola, value); } }
        public string Director { get { return GetColumnValue<string>(Columns.Director); } set { SetColumnValue(Columns.Director, value); } }
        public string CoordenadorTecnico { get { return GetColumnValue<string>(Columns.CoordenadorTecnico); } set { SetColumnValue(Columns.CoordenadorTecnico, value); } }
        /// <summary>
        /// Indice100 is declared as double in Schema and read as double here, so the two
        /// declarations must keep the same type.
        /// </summary>
        public double Indice100 { get { return GetColumnValue<double>(Columns.Indice100); } set { SetColumnValue(Columns.Indice100, value); } }
        public int Fk_Ano { get { return GetColumnValue<int>(Columns.Fk_Ano); } set { SetColumnValue(Columns.Fk_Ano, value); } }
        public string Morada { get { return GetColumnValue<string>(Columns.Morada); } set { SetColumnValue(Columns.Morada, value); } }
        public string Telefone { get { return GetColumnValue<string>(Columns.Telefone); } set { SetColumnValue(Columns.Telefone, value); } }
        public string Fax { get { return GetColumnValue<string>(Columns.Fax); } set { SetColumnValue(Columns.Fax, value); } }
        public string EMail { get { return GetColumnValue<string>(Columns.EMail); } set { SetColumnValue(Columns.EMail, value); } }
        /// <summary>
        /// The EPointContab alias below reads and writes this same column, so a value set through
        /// either name is seen through the other.
        /// </summary>
        public string EndPointContab { get { return GetColumnValue<string>(Columns.EndPointContab); } set { SetColumnValue(Columns.EndPointContab, value); } }
        /// <summary>
        /// AnoLetivo and Fk_Ano are separate int columns; setting one leaves the other unchanged.
        /// </summary>
        public int AnoLetivo { get { return GetColumnValue<int>(Columns.AnoLetivo); } set { SetColumnValue(Columns.AnoLetivo, value); } }
        public string NIF { get { return GetColumnValue<string>(Columns.NIF); } set { SetColumnValue(Columns.NIF, value); } }
        /// <summary>
        /// CO1 to CO5 are five independent string columns with the same shape.
        /// </summary>
        public string CO1 { get { return GetColumnValue<string>(Columns.CO1); } set { SetColumnValue(Columns.CO1, value); } }
        public string CO2 { get { return GetColumnValue<string>(Columns.CO2); } set { SetColumnValue(Columns.CO2, value); } }
        public string CO3 { get { return GetColumnValue<string>(Columns.CO3); } set { SetColumnValue(Columns.CO3, value); } }
        public string CO4 { get { return GetColumnValue<string>(Columns.CO4); } set { SetColumnValue(Columns.CO4, value); } }
        public string CO5 { get { return GetColumnValue<string>(Columns.CO5); } set { SetColumnValue(Columns.CO5, value); } }
        public string ModifiedBy { get { return GetColumnValue<string>(Columns.ModifiedBy); } set { SetColumnValue(Columns.ModifiedBy, value); } }
        /// <summary>
        /// Read as DateTime? although Schema lists the column as DateTime, so callers get a
        /// nullable value here, unlike the plain DateTime properties of the other tables in this
        /// document.
        /// </summary>
        public DateTime? ModifiedOn { get { return GetColumnValue<DateTime?>(Columns.ModifiedOn); } set { SetColumnValue(Columns.ModifiedOn, value); } }

        /// <summary>EndPointContab under the name ContabilidadeService.GetEndPointContabilidade reads it by.</summary>
        public string EPointContab { get { return EndPointContab; } set { EndPointContab = value; } }
    }
}
