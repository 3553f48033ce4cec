/*
 * Maps the I_ErrosConferenciaLog table, one row per error found while checking a room, onto an
 * ActiveRecord. Each row records the location as four int keys (entity, building, floor and room)
 * plus the calendar year, next to the asset's name, its inventory number and the error text.
 * Schema holds thirteen columns, but this part of the class gives typed properties for eleven of
 * them and a static column lookup for the key alone.
 */
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// An error found in a room's stock check: the asset scanned, where it was scanned and what was wrong.
    /// </summary>
    public partial class I_ErrosConferenciaLog : ActiveRecord<I_ErrosConferenciaLog>
    {
        public I_ErrosConferenciaLog() { }
        public I_ErrosConferenciaLog(object keyID) { LoadByKey(keyID); }
        public I_ErrosConferenciaLog(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Lists all thirteen columns. CreatedBy and CreatedOn appear here and in Columns but have
        /// no typed property in this part of the class, so they are reached by name through
        /// Columns.CreatedBy and Columns.CreatedOn.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_ErrosConferenciaLog", "Inventario",
            new TableSchema.TableColumn(Columns.PK_ErrosConferenciaLog, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.AnoCivil, typeof(int)),
            new TableSchema.TableColumn(Columns.FK_Entidade, typeof(int)),
            new TableSchema.TableColumn(Columns.FK_Edificio, typeof(int)),
            new TableSchema.TableColumn(Columns.FK_Piso, typeof(int)),
            new TableSchema.TableColumn(Columns.FK_Sala, typeof(int)),
            new TableSchema.TableColumn(Columns.NomeBem, typeof(string)),
            new TableSchema.TableColumn(Columns.FK_ConferenciasLog, typeof(int)),
            new TableSchema.TableColumn(Columns.Erro, typeof(string)),
            new TableSchema.TableColumn(Columns.NumInventario, typeof(int)),
            new TableSchema.TableColumn(Columns.FK_Inventario, typeof(int)),
            new TableSchema.TableColumn(Columns.CreatedBy, typeof(string)),
            new TableSchema.TableColumn(Columns.CreatedOn, typeof(System.DateTime)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        /// <summary>
        /// The key is the one column given a static TableColumn lookup in this class.
        /// </summary>
        public static TableSchema.TableColumn PK_ErrosConferenciaLogColumn { get { return Schema.GetColumn(Columns.PK_ErrosConferenciaLog); } }

        public struct Columns
        {
            public static string PK_ErrosConferenciaLog = "PK_ErrosConferenciaLog";
            public static string AnoCivil = "AnoCivil";
            public static string FK_Entidade = "FK_Entidade";
            public static string FK_Edificio = "FK_Edificio";
            public static string FK_Piso = "FK_Piso";
            public static string FK_Sala = "FK_Sala";
            public static string NomeBem = "NomeBem";
            public static string FK_ConferenciasLog = "FK_ConferenciasLog";
            public static string Erro = "Erro";
            public static string NumInventario = "NumInventario";
            public static string FK_Inventario = "FK_Inventario";
            public static string CreatedBy = "CreatedBy";
            public static string CreatedOn = "CreatedOn";
        }

        public int PK_ErrosConferenciaLog { get { return GetColumnValue<int>(Columns.PK_ErrosConferenciaLog); } set { SetColumnValue(Columns.PK_ErrosConferenciaLog, value); } }
        /// <summary>
        /// AnoCivil is a plain int year stored with each error, separate from any year held in the
        /// configuration.
        /// </summary>
        public int AnoCivil { get { return GetColumnValue<int>(Columns.AnoCivil); } set { SetColumnValue(Columns.AnoCivil, value); } }
        public int FK_Entidade { get { return GetColumnValue<int>(Columns.FK_Entidade); } set { SetColumnValue(Columns.FK_Entidade, value); } }
        public int FK_Edificio { get { return GetColumnValue<int>(Columns.FK_Edificio); } set { SetColumnValue(Columns.FK_Edificio, value); } }
        public int FK_Piso { get { return GetColumnValue<int>(Columns.FK_Piso); } set { SetColumnValue(Columns.FK_Piso, value); } }
        public int FK_Sala { get { return GetColumnValue<int>(Columns.FK_Sala); } set { SetColumnValue(Columns.FK_Sala, value); } }
        public string NomeBem { get { return GetColumnValue<string>(Columns.NomeBem); } set { SetColumnValue(Columns.NomeBem, value); } }
        /// <summary>
        /// Plain int like the other FK_ columns; Schema declares no relation, so this class does
        /// not check it.
        /// </summary>
        public int FK_ConferenciasLog { get { return GetColumnValue<int>(Columns.FK_ConferenciasLog); } set { SetColumnValue(Columns.FK_ConferenciasLog, value); } }
        /// <summary>
        /// Erro is free text, so nothing here limits it to a fixed set of messages.
        /// </summary>
        public string Erro { get { return GetColumnValue<string>(Columns.Erro); } set { SetColumnValue(Columns.Erro, value); } }
        /// <summary>
        /// NumInventario and FK_Inventario are separate int columns, and setting one leaves the
        /// other unchanged, so code that writes an error has to set both.
        /// </summary>
        public int NumInventario { get { return GetColumnValue<int>(Columns.NumInventario); } set { SetColumnValue(Columns.NumInventario, value); } }
        public int FK_Inventario { get { return GetColumnValue<int>(Columns.FK_Inventario); } set { SetColumnValue(Columns.FK_Inventario, value); } }
    }
}
