/*
 * Maps the I_Destaques table onto an ActiveRecord. Schema describes its five columns, GetSchema
 * returns that schema to the base class, and each property reads or writes one column by its
 * Columns name. The static …Column properties return single TableColumn entries from Schema, for
 * callers that need a column object rather than a value.
 */
using System;
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Highlights (news items) shown to users.
    /// </summary>
    public partial class I_Destaques : ActiveRecord<I_Destaques>
    {
        public I_Destaques() { }
        public I_Destaques(object keyID) { LoadByKey(keyID); }
        public I_Destaques(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// PK_Destaques carries two true flags, the first marking it as the key. Data is read as a
        /// plain DateTime and Mostrar as a bool.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_Destaques", "Inventario",
            new TableSchema.TableColumn(Columns.PK_Destaques, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Titulo, typeof(string)),
            new TableSchema.TableColumn(Columns.Conteudo, typeof(string)),
            new TableSchema.TableColumn(Columns.Data, typeof(DateTime)),
            new TableSchema.TableColumn(Columns.Mostrar, typeof(bool)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        /// <summary>
        /// Asks Schema.GetColumn for the column by name on every call instead of caching the
        /// result.
        /// </summary>
        public static TableSchema.TableColumn PK_DestaquesColumn { get { return Schema.GetColumn(Columns.PK_Destaques); } }
        public static TableSchema.TableColumn TituloColumn { get { return Schema.GetColumn(Columns.Titulo); } }
        public static TableSchema.TableColumn ConteudoColumn { get { return Schema.GetColumn(Columns.Conteudo); } }
        public static TableSchema.TableColumn DataColumn { get { return Schema.GetColumn(Columns.Data); } }
        public static TableSchema.TableColumn MostrarColumn { get { return Schema.GetColumn(Columns.Mostrar); } }

        public struct Columns
        {
            public static string PK_Destaques = "PK_Destaques";
            public static string Titulo = "Titulo";
            public static string Conteudo = "Conteudo";
            public static string Data = "Data";
            public static string Mostrar = "Mostrar";
        }

        public int PK_Destaques { get { return GetColumnValue<int>(Columns.PK_Destaques); } set { SetColumnValue(Columns.PK_Destaques, value); } }
        public string Titulo { get { return GetColumnValue<string>(Columns.Titulo); } set { SetColumnValue(Columns.Titulo, value); } }
        public string Conteudo { get { return GetColumnValue<string>(Columns.Conteudo); } set { SetColumnValue(Columns.Conteudo, value); } }
        public DateTime Data { get { return GetColumnValue<DateTime>(Columns.Data); } set { SetColumnValue(Columns.Data, value); } }
        /// <summary>
        /// Each highlight stores its own Mostrar flag as a bool.
        /// </summary>
        public bool Mostrar { get { return GetColumnValue<bool>(Columns.Mostrar); } set { SetColumnValue(Columns.Mostrar, value); } }
    }

    /// <summary>
    /// Named list type for several highlights, built on BindingListEx with no members of its own.
    /// </summary>
    public class I_DestaquesCollection : BindingListEx<I_Destaques> { }
}
