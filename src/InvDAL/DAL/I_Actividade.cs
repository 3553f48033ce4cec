/*
 * Maps I_Actividade rows to records. Schema names the table and its two int columns, and the
 * properties read and write values under the same Columns names, so a change to one of those names
 * follows through both.
 */
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Activities an asset can be assigned to (Actividade is a numeric code).
    /// </summary>
    public partial class I_Actividade : ActiveRecord<I_Actividade>
    {
        public I_Actividade() { }
        public I_Actividade(object keyID) { LoadByKey(keyID); }
        /// <summary>
        /// Loads a row by the value of any column; columnName should be one of the names in
        /// Columns.
        /// </summary>
        public I_Actividade(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Only the key column carries the two true flags; Actividade is a plain int value.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_Actividade", "Inventario",
            new TableSchema.TableColumn(Columns.Pk_Actividades, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Actividade, typeof(int)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn Pk_ActividadesColumn { get { return Schema.GetColumn(Columns.Pk_Actividades); } }
        public static TableSchema.TableColumn ActividadeColumn { get { return Schema.GetColumn(Columns.Actividade); } }

        public struct Columns
        {
            public static string Pk_Actividades = "Pk_Actividades";
            public static string Actividade = "Actividade";
        }

        public int Pk_Actividades { get { return GetColumnValue<int>(Columns.Pk_Actividades); } set { SetColumnValue(Columns.Pk_Actividades, value); } }
        public int Actividade { get { return GetColumnValue<int>(Columns.Actividade); } set { SetColumnValue(Columns.Actividade, value); } }
    }

    public class I_ActividadeCollection : BindingListEx<I_Actividade> { }
}
