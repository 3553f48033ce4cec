/*
 * Maps rows of the I_ConferenciasLog table onto an ActiveRecord class. Each row ties a calendar
 * year to an entity, building, floor and room, and adds a location string, a verification string
 * and a locked flag. Schema, the Columns names and the properties share the same name strings, and
 * I_ConferenciasLogCollection holds lists of rows.
 */
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// The yearly check of a room: the verified assets (JSON) and whether the check is locked.
    /// </summary>
    public partial class I_ConferenciasLog : ActiveRecord<I_ConferenciasLog>
    {
        public I_ConferenciasLog() { }
        /// <summary>
        /// Loads by the int key PK_ConferenciasLog; to find a row by room, use the column-name
        /// overload with Columns.FK_Sala.
        /// </summary>
        public I_ConferenciasLog(object keyID) { LoadByKey(keyID); }
        public I_ConferenciasLog(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// ModifiedOn is declared with System.DateTime spelled out, because this file has no using
        /// System.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_ConferenciasLog", "Inventario",
            new TableSchema.TableColumn(Columns.PK_ConferenciasLog, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.AnoCivil, typeof(int)),
            new TableSchema.TableColumn(Columns.FK_Entidade, typeof(int)),
            new TableSchema.TableColumn(Columns.FK_Edificio, typeof(int)),
            new TableSchema.TableColumn(Columns.FK_Piso, typeof(int)),
            new TableSchema.TableColumn(Columns.FK_Sala, typeof(int)),
            new TableSchema.TableColumn(Columns.Local, typeof(string)),
            new TableSchema.TableColumn(Columns.Verificacoes, typeof(string)),
            new TableSchema.TableColumn(Columns.Trancado, typeof(bool)),
            new TableSchema.TableColumn(Columns.ModifiedOn, typeof(System.DateTime)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        /// <summary>
        /// There are static accessors for every column except ModifiedOn, which is reached only
        /// through Columns.ModifiedOn and its property.
        /// </summary>
        public static TableSchema.TableColumn PK_ConferenciasLogColumn { get { return Schema.GetColumn(Columns.PK_ConferenciasLog); } }
        public static TableSchema.TableColumn AnoCivilColumn { get { return Schema.GetColumn(Columns.AnoCivil); } }
        public static TableSchema.TableColumn FK_EntidadeColumn { get { return Schema.GetColumn(Columns.FK_Entidade); } }
        public static TableSchema.TableColumn FK_EdificioColumn { get { return Schema.GetColumn(Columns.FK_Edificio); } }
        public static TableSchema.TableColumn FK_PisoColumn { get { return Schema.GetColumn(Columns.FK_Piso); } }
        public static TableSchema.TableColumn FK_SalaColumn { get { return Schema.GetColumn(Columns.FK_Sala); } }
        public static TableSchema.TableColumn LocalColumn { get { return Schema.GetColumn(Columns.Local); } }
        public static TableSchema.TableColumn VerificacoesColumn { get { return Schema.GetColumn(Columns.Verificacoes); } }
        public static TableSchema.TableColumn TrancadoColumn { get { return Schema.GetColumn(Columns.Trancado); } }

        public struct Columns
        {
            public static string PK_ConferenciasLog = "PK_ConferenciasLog";
            public static string AnoCivil = "AnoCivil";
            public static string FK_Entidade = "FK_Entidade";
            public static string FK_Edificio = "FK_Edificio";
            public static string FK_Piso = "FK_Piso";
            public static string FK_Sala = "FK_Sala";
            public static string Local = "Local";
            public static string Verificacoes = "Verificacoes";
            public static string Trancado = "Trancado";
            public static string ModifiedOn = "ModifiedOn";
        }

        public int PK_ConferenciasLog { get { return GetColumnValue<int>(Columns.PK_ConferenciasLog); } set { SetColumnValue(Columns.PK_ConferenciasLog, value); } }
        /// <summary>
        /// AnoCivil is the year stored on the row; nothing here stops two rows from having the same
        /// year and room.
        /// </summary>
        public int AnoCivil { get { return GetColumnValue<int>(Columns.AnoCivil); } set { SetColumnValue(Columns.AnoCivil, value); } }
        /// <summary>
        /// The four location keys are independent ints; this class does not check that the room
        /// belongs to the floor or the floor to the building.
        /// </summary>
        public int FK_Entidade { get { return GetColumnValue<int>(Columns.FK_Entidade); } set { SetColumnValue(Columns.FK_Entidade, value); } }
        public int FK_Edificio { get { return GetColumnValue<int>(Columns.FK_Edificio); } set { SetColumnValue(Columns.FK_Edificio, value); } }
        public int FK_Piso { get { return GetColumnValue<int>(Columns.FK_Piso); } set { SetColumnValue(Columns.FK_Piso, value); } }
        public int FK_Sala { get { return GetColumnValue<int>(Columns.FK_Sala); } set { SetColumnValue(Columns.FK_Sala, value); } }
        /// <summary>
        /// A string kept alongside the four ids; nothing here builds it from them.
        /// </summary>
        public string Local { get { return GetColumnValue<string>(Columns.Local); } set { SetColumnValue(Columns.Local, value); } }
        /// <summary>
        /// A single string; this class neither parses nor validates what it holds.
        /// </summary>
        public string Verificacoes { get { return GetColumnValue<string>(Columns.Verificacoes); } set { SetColumnValue(Columns.Verificacoes, value); } }
        /// <summary>
        /// A plain bool; setting it to true does not stop other fields from being changed or saved
        /// through this class.
        /// </summary>
        public bool Trancado { get { return GetColumnValue<bool>(Columns.Trancado); } set { SetColumnValue(Columns.Trancado, value); } }
        /// <summary>
        /// Read as non-nullable System.DateTime, unlike ModifiedOn in I_CentroCustos and
        /// I_ConfigNotificacoes, which are read as DateTime?.
        /// </summary>
        public System.DateTime ModifiedOn { get { return GetColumnValue<System.DateTime>(Columns.ModifiedOn); } set { SetColumnValue(Columns.ModifiedOn, value); } }
    }

    public class I_ConferenciasLogCollection : BindingListEx<I_ConferenciasLog> { }
}
