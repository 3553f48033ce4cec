/*
 * Maps the I_DetalhesOcorrencia table, one row per note on an incident, onto an ActiveRecord.
 * Schema fixes the six columns and their types, the typed properties read and write them by the
 * names in Columns, and the static …Column properties return the matching TableColumn from Schema.
 * A note points at its incident only through the int FK_Ocorrencia. Schema declares no relation,
 * so the link is only as correct as the value the writing code sets.
 */
using System;
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Notes (details) of an incident.
    /// </summary>
    public partial class I_DetalhesOcorrencia : ActiveRecord<I_DetalhesOcorrencia>
    {
        public I_DetalhesOcorrencia() { }
        public I_DetalhesOcorrencia(object keyID) { LoadByKey(keyID); }
        /// <summary>
        /// Selects the row by a column other than the key, such as Columns.FK_Ocorrencia; the
        /// object holds one record.
        /// </summary>
        public I_DetalhesOcorrencia(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// The key PK_DetalhesOcorrencia carries both true flags. DataHora is a full DateTime, so a
        /// note keeps its time of day as well as its date.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_DetalhesOcorrencia", "Inventario",
            new TableSchema.TableColumn(Columns.PK_DetalhesOcorrencia, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.FK_Ocorrencia, typeof(int)),
            new TableSchema.TableColumn(Columns.DataHora, typeof(DateTime)),
            new TableSchema.TableColumn(Columns.Assunto, typeof(string)),
            new TableSchema.TableColumn(Columns.Emissor, typeof(string)),
            new TableSchema.TableColumn(Columns.TextoNota, typeof(string)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn PK_DetalhesOcorrenciaColumn { get { return Schema.GetColumn(Columns.PK_DetalhesOcorrencia); } }
        public static TableSchema.TableColumn FK_OcorrenciaColumn { get { return Schema.GetColumn(Columns.FK_Ocorrencia); } }
        public static TableSchema.TableColumn DataHoraColumn { get { return Schema.GetColumn(Columns.DataHora); } }
        public static TableSchema.TableColumn AssuntoColumn { get { return Schema.GetColumn(Columns.Assunto); } }
        public static TableSchema.TableColumn EmissorColumn { get { return Schema.GetColumn(Columns.Emissor); } }
        public static TableSchema.TableColumn TextoNotaColumn { get { return Schema.GetColumn(Columns.TextoNota); } }

        public struct Columns
        {
            public static string PK_DetalhesOcorrencia = "PK_DetalhesOcorrencia";
            public static string FK_Ocorrencia = "FK_Ocorrencia";
            public static string DataHora = "DataHora";
            public static string Assunto = "Assunto";
            public static string Emissor = "Emissor";
            public static string TextoNota = "TextoNota";
        }

        public int PK_DetalhesOcorrencia { get { return GetColumnValue<int>(Columns.PK_DetalhesOcorrencia); } set { SetColumnValue(Columns.PK_DetalhesOcorrencia, value); } }
        /// <summary>
        /// Holds the incident's key as a plain int; this class does not catch a value that matches
        /// no incident.
        /// </summary>
        public int FK_Ocorrencia { get { return GetColumnValue<int>(Columns.FK_Ocorrencia); } set { SetColumnValue(Columns.FK_Ocorrencia, value); } }
        public DateTime DataHora { get { return GetColumnValue<DateTime>(Columns.DataHora); } set { SetColumnValue(Columns.DataHora, value); } }
        public string Assunto { get { return GetColumnValue<string>(Columns.Assunto); } set { SetColumnValue(Columns.Assunto, value); } }
        /// <summary>
        /// Emissor is free text rather than a key, so the sender is stored exactly as written.
        /// </summary>
        public string Emissor { get { return GetColumnValue<string>(Columns.Emissor); } set { SetColumnValue(Columns.Emissor, value); } }
        public string TextoNota { get { return GetColumnValue<string>(Columns.TextoNota); } set { SetColumnValue(Columns.TextoNota, value); } }
    }

    /// <summary>
    /// Named list type for several notes, adding nothing to BindingListEx.
    /// </summary>
    public class I_DetalhesOcorrenciaCollection : BindingListEx<I_DetalhesOcorrencia> { }
}
