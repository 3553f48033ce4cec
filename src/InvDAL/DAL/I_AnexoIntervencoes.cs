/*
 * Maps I_AnexoIntervencoes rows to records, each holding one attached file. The file's name is in
 * NomeFicheiro, its content is in the Anexo byte column, and FK_PlanoManutIntervencoes ties it to
 * an intervention. Schema, the Columns names and the typed properties match column by column, and
 * the collection type groups the records as a bindable list.
 */
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Files attached to an intervention.
    /// </summary>
    public partial class I_AnexoIntervencoes : ActiveRecord<I_AnexoIntervencoes>
    {
        public I_AnexoIntervencoes() { }
        public I_AnexoIntervencoes(object keyID) { LoadByKey(keyID); }
        /// <summary>
        /// Loading with Columns.FK_PlanoManutIntervencoes fills this one record from a row of that
        /// intervention.
        /// </summary>
        public I_AnexoIntervencoes(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Anexo is typed byte[], so the file's whole content is a value of the record, read and
        /// written with the rest of the row.
        /// </summary>
        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_AnexoIntervencoes", "Inventario",
            new TableSchema.TableColumn(Columns.PK_AnexoIntervencoes, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.FK_PlanoManutIntervencoes, typeof(int)),
            new TableSchema.TableColumn(Columns.NomeFicheiro, typeof(string)),
            new TableSchema.TableColumn(Columns.Anexo, typeof(byte[])));
        protected override TableSchema.Table GetSchema() { return Schema; }

        public static TableSchema.TableColumn PK_AnexoIntervencoesColumn { get { return Schema.GetColumn(Columns.PK_AnexoIntervencoes); } }
        public static TableSchema.TableColumn FK_PlanoManutIntervencoesColumn { get { return Schema.GetColumn(Columns.FK_PlanoManutIntervencoes); } }
        public static TableSchema.TableColumn NomeFicheiroColumn { get { return Schema.GetColumn(Columns.NomeFicheiro); } }
        public static TableSchema.TableColumn AnexoColumn { get { return Schema.GetColumn(Columns.Anexo); } }

        public struct Columns
        {
            public static string PK_AnexoIntervencoes = "PK_AnexoIntervencoes";
            public static string FK_PlanoManutIntervencoes = "FK_PlanoManutIntervencoes";
            public static string NomeFicheiro = "NomeFicheiro";
            public static string Anexo = "Anexo";
        }

        public int PK_AnexoIntervencoes { get { return GetColumnValue<int>(Columns.PK_AnexoIntervencoes); } set { SetColumnValue(Columns.PK_AnexoIntervencoes, value); } }
        public int FK_PlanoManutIntervencoes { get { return GetColumnValue<int>(Columns.FK_PlanoManutIntervencoes); } set { SetColumnValue(Columns.FK_PlanoManutIntervencoes, value); } }
        public string NomeFicheiro { get { return GetColumnValue<string>(Columns.NomeFicheiro); } set { SetColumnValue(Columns.NomeFicheiro, value); } }
        /// <summary>
        /// Holds only the bytes; the file name is kept apart in NomeFicheiro, so both are set when
        /// attaching a file.
        /// </summary>
        public byte[] Anexo { get { return GetColumnValue<byte[]>(Columns.Anexo); } set { SetColumnValue(Columns.Anexo, value); } }
    }

    /// <summary>
    /// Names the bindable list type for attachments; it adds no members.
    /// </summary>
    public class I_AnexoIntervencoesCollection : BindingListEx<I_AnexoIntervencoes> { }
}
