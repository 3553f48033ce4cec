/*
 * Maps rows of I_TarefasCorrArranque onto an ActiveRecord object through the shared Schema and
 * Columns names. Each row records one start-up task by its name in Tarefa.
 */
using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Start-up tasks already run, one row per task name.
    /// </summary>
    public partial class I_TarefasCorrArranque : ActiveRecord<I_TarefasCorrArranque>
    {
        public I_TarefasCorrArranque() { }
        public I_TarefasCorrArranque(object keyID) { LoadByKey(keyID); }
        /// <summary>
        /// Loading with Columns.Tarefa and a task name, then checking IsNew, tells whether that
        /// task already has a row. The class itself does not stop two rows from having the same
        /// name.
        /// </summary>
        public I_TarefasCorrArranque(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = new TableSchema.Table("I_TarefasCorrArranque", "Inventario",
            new TableSchema.TableColumn(Columns.Pk_TarefasCorrArranque, typeof(int), true, true),
            new TableSchema.TableColumn(Columns.Tarefa, typeof(string)));
        protected override TableSchema.Table GetSchema() { return Schema; }

        /// <summary>
        /// Only Tarefa has a static column accessor; the key is reached through
        /// Columns.Pk_TarefasCorrArranque.
        /// </summary>
        public static TableSchema.TableColumn TarefaColumn { get { return Schema.GetColumn(Columns.Tarefa); } }

        public struct Columns
        {
            public static string Pk_TarefasCorrArranque = "Pk_TarefasCorrArranque";
            public static string Tarefa = "Tarefa";
        }

        public int Pk_TarefasCorrArranque { get { return GetColumnValue<int>(Columns.Pk_TarefasCorrArranque); } set { SetColumnValue(Columns.Pk_TarefasCorrArranque, value); } }
        public string Tarefa { get { return GetColumnValue<string>(Columns.Tarefa); } set { SetColumnValue(Columns.Tarefa, value); } }
    }
}
