/*
 * Maps a small table of places onto a SubSonic ActiveRecord with the same pattern as the other
 * records: Schema declares three columns, Columns names them, and the properties read and write
 * through those names. It needs no using System because no column is a DateTime.
 */
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Named places with their responsible.
    /// </summary>
    public partial class I_Local : ActiveRecord<I_Local>
    {
        public I_Local() { }
        /// <summary>
        /// Loads by Pk_Local; new I_Local(7) fetches the place whose key is 7.
        /// </summary>
        public I_Local(object keyID) { LoadByKey(keyID); }
        public I_Local(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Pk_Local is the only column given the two extra true arguments.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_Local", "Inventario",
            new TableSchema.TableColumn(Columns.Pk_Local, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.NomeLocal, typeof(string)),
            new TableSchema.TableColumn(Columns.Fk_Responsavel, typeof(int)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn Pk_LocalColumn { get { return Schema.GetColumn(Columns.Pk_Local); } }
        public static TableSchema.TableColumn NomeLocalColumn { get { return Schema.GetColumn(Columns.NomeLocal); } }
        public static TableSchema.TableColumn Fk_ResponsavelColumn { get { return Schema.GetColumn(Columns.Fk_Responsavel); } }

        public struct Columns
        {
            public static string Pk_Local = "Pk_Local";
            public static string NomeLocal = "NomeLocal";
            public static string Fk_Responsavel = "Fk_Responsavel";
        }

        public int Pk_Local { get { return GetColumnValue<int>(Columns.Pk_Local); } set { SetColumnValue(Columns.Pk_Local, value); } }
        public string NomeLocal { get { return GetColumnValue<string>(Columns.NomeLocal); } set { SetColumnValue(Columns.NomeLocal, value); } }
        /// <summary>
        /// Fk_Responsavel is a plain int, so setting it neither loads nor checks a responsible
        /// record.
        /// </summary>
        public int Fk_Responsavel { get { return GetColumnValue<int>(Columns.Fk_Responsavel); } set { SetColumnValue(Columns.Fk_Responsavel, value); } }
    }

    /// <summary>
    /// Typed BindingListEx of places, with no members of its own.
    /// </summary>
    public class I_LocalCollection : BindingListEx<I_Local> { }
}
