/*
 * Maps room rows of I_Sala onto an ActiveRecord object. Each room has a description and the floor
 * it is on (FK_Piso). Schema declares the columns once and is shared by all instances. Each
 * property reads or writes its column by the name in Columns.
 */
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Rooms of a floor.
    /// </summary>
    public partial class I_Sala : ActiveRecord<I_Sala>
    {
        public I_Sala() { }
        public I_Sala(object keyID) { LoadByKey(keyID); }
        public I_Sala(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_Sala", "Inventario",
            new TableSchema.TableColumn(Columns.PK_Sala, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Descricao, typeof(string)),
            new TableSchema.TableColumn(Columns.FK_Piso, typeof(int)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn PK_SalaColumn { get { return Schema.GetColumn(Columns.PK_Sala); } }
        public static TableSchema.TableColumn DescricaoColumn { get { return Schema.GetColumn(Columns.Descricao); } }
        public static TableSchema.TableColumn FK_PisoColumn { get { return Schema.GetColumn(Columns.FK_Piso); } }

        public struct Columns
        {
            public static string PK_Sala = "PK_Sala";
            public static string Descricao = "Descricao";
            public static string FK_Piso = "FK_Piso";
        }

        public int PK_Sala { get { return GetColumnValue<int>(Columns.PK_Sala); } set { SetColumnValue(Columns.PK_Sala, value); } }
        public string Descricao { get { return GetColumnValue<string>(Columns.Descricao); } set { SetColumnValue(Columns.Descricao, value); } }
        /// <summary>
        /// Completes the chain from room to floor (FK_Piso) to building (I_Piso.FK_Edificio).
        /// InventarioService compares an asset's building, floor and room keys separately, so none
        /// of them is derived from another there.
        /// </summary>
        public int FK_Piso { get { return GetColumnValue<int>(Columns.FK_Piso); } set { SetColumnValue(Columns.FK_Piso, value); } }
    }

    public class I_SalaCollection : BindingListEx<I_Sala> { }
}
