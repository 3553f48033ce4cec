/*
 * Maps incident rows of I_Ocorrencia onto an ActiveRecord object. A row holds the incident's date,
 * the asset it concerns, its state, a free-text description, and audit data about who created it
 * and who last changed it. The static Schema declares the eight columns, and GetSchema passes it
 * to the base class. Every typed property reads or writes its column through the shared Columns
 * names, and I_OcorrenciaCollection holds lists of these records for loading and binding.
 */
using System;
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Incidents reported on an asset.
    /// </summary>
    public partial class I_Ocorrencia : ActiveRecord<I_Ocorrencia>
    {
        public I_Ocorrencia() { }
        /// <summary>
        /// LoadByKey fills the properties from the row with that primary key. InventarioService
        /// checks IsNew afterwards, as it does for years, to see whether a row was found.
        /// </summary>
        public I_Ocorrencia(object keyID) { LoadByKey(keyID); }
        public I_Ocorrencia(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Shared by every instance, and only PK_Ocorrencia carries the two true flags.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_Ocorrencia", "Inventario",
            new TableSchema.TableColumn(Columns.PK_Ocorrencia, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Data, typeof(DateTime)),
            new TableSchema.TableColumn(Columns.FK_Inventario, typeof(int)),
            new TableSchema.TableColumn(Columns.Fk_Estado, typeof(int)),
            new TableSchema.TableColumn(Columns.Descricao, typeof(string)),
            new TableSchema.TableColumn(Columns.CreatedByIdUtilizador, typeof(int)),
            new TableSchema.TableColumn(Columns.ModifiedBy, typeof(string)),
            new TableSchema.TableColumn(Columns.ModifiedOn, typeof(DateTime)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn PK_OcorrenciaColumn { get { return Schema.GetColumn(Columns.PK_Ocorrencia); } }
        public static TableSchema.TableColumn DataColumn { get { return Schema.GetColumn(Columns.Data); } }
        public static TableSchema.TableColumn FK_InventarioColumn { get { return Schema.GetColumn(Columns.FK_Inventario); } }
        public static TableSchema.TableColumn Fk_EstadoColumn { get { return Schema.GetColumn(Columns.Fk_Estado); } }
        public static TableSchema.TableColumn DescricaoColumn { get { return Schema.GetColumn(Columns.Descricao); } }
        public static TableSchema.TableColumn CreatedByIdUtilizadorColumn { get { return Schema.GetColumn(Columns.CreatedByIdUtilizador); } }
        public static TableSchema.TableColumn ModifiedByColumn { get { return Schema.GetColumn(Columns.ModifiedBy); } }
        public static TableSchema.TableColumn ModifiedOnColumn { get { return Schema.GetColumn(Columns.ModifiedOn); } }

        public struct Columns
        {
            public static string PK_Ocorrencia = "PK_Ocorrencia";
            public static string Data = "Data";
            public static string FK_Inventario = "FK_Inventario";
            public static string Fk_Estado = "Fk_Estado";
            public static string Descricao = "Descricao";
            /// <summary>
            /// The creator is kept as a user key (int), while the last editor in ModifiedBy is kept
            /// as text, so the two cannot be compared directly.
            /// </summary>
            public static string CreatedByIdUtilizador = "CreatedByIdUtilizador";
            public static string ModifiedBy = "ModifiedBy";
            public static string ModifiedOn = "ModifiedOn";
        }

        public int PK_Ocorrencia { get { return GetColumnValue<int>(Columns.PK_Ocorrencia); } set { SetColumnValue(Columns.PK_Ocorrencia, value); } }
        public DateTime Data { get { return GetColumnValue<DateTime>(Columns.Data); } set { SetColumnValue(Columns.Data, value); } }
        public int FK_Inventario { get { return GetColumnValue<int>(Columns.FK_Inventario); } set { SetColumnValue(Columns.FK_Inventario, value); } }
        /// <summary>
        /// Holds the incident's state as an int key. The meaning of each value is not defined in
        /// this class.
        /// </summary>
        public int Fk_Estado { get { return GetColumnValue<int>(Columns.Fk_Estado); } set { SetColumnValue(Columns.Fk_Estado, value); } }
        public string Descricao { get { return GetColumnValue<string>(Columns.Descricao); } set { SetColumnValue(Columns.Descricao, value); } }
        public int CreatedByIdUtilizador { get { return GetColumnValue<int>(Columns.CreatedByIdUtilizador); } set { SetColumnValue(Columns.CreatedByIdUtilizador, value); } }
        public string ModifiedBy { get { return GetColumnValue<string>(Columns.ModifiedBy); } set { SetColumnValue(Columns.ModifiedBy, value); } }
        /// <summary>
        /// Nullable, unlike Data, so callers must handle a row that has no modification date.
        /// </summary>
        public DateTime? ModifiedOn { get { return GetColumnValue<DateTime?>(Columns.ModifiedOn); } set { SetColumnValue(Columns.ModifiedOn, value); } }
    }

    public class I_OcorrenciaCollection : BindingListEx<I_Ocorrencia> { }
}
