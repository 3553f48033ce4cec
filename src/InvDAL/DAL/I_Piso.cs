/*
 * Maps floor rows of I_Piso onto an ActiveRecord object. Each floor has a description and the
 * building it belongs to (FK_Edificio). The static Schema declares the columns once, and each
 * typed property reads or writes its column by the name in Columns.
 */
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Floors of a building.
    /// </summary>
    public partial class I_Piso : ActiveRecord<I_Piso>
    {
        public I_Piso() { }
        public I_Piso(object keyID) { LoadByKey(keyID); }
        public I_Piso(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Built once and shared by all instances. Only PK_Piso has the two true flags.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_Piso", "Inventario",
            new TableSchema.TableColumn(Columns.PK_Piso, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Descricao, typeof(string)),
            new TableSchema.TableColumn(Columns.FK_Edificio, typeof(int)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn PK_PisoColumn { get { return Schema.GetColumn(Columns.PK_Piso); } }
        public static TableSchema.TableColumn DescricaoColumn { get { return Schema.GetColumn(Columns.Descricao); } }
        public static TableSchema.TableColumn FK_EdificioColumn { get { return Schema.GetColumn(Columns.FK_Edificio); } }

        public struct Columns
        {
            public static string PK_Piso = "PK_Piso";
            public static string Descricao = "Descricao";
            public static string FK_Edificio = "FK_Edificio";
        }

        public int PK_Piso { get { return GetColumnValue<int>(Columns.PK_Piso); } set { SetColumnValue(Columns.PK_Piso, value); } }
        public string Descricao { get { return GetColumnValue<string>(Columns.Descricao); } set { SetColumnValue(Columns.Descricao, value); } }
        /// <summary>
        /// Links the floor up to its building, in the same way that I_Sala.FK_Piso links rooms to
        /// floors. InventarioService compares building, floor and room separately when matching
        /// assets.
        /// </summary>
        public int FK_Edificio { get { return GetColumnValue<int>(Columns.FK_Edificio); } set { SetColumnValue(Columns.FK_Edificio, value); } }
    }

    public class I_PisoCollection : BindingListEx<I_Piso> { }
}
