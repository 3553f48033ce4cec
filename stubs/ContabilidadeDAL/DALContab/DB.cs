// Stands in for the accounting program's data layer (ContabilidadeDAL): the query builder's entry
// point for its tables. A query runs on the provider of its FROM table.
using SubSonic;

namespace ContabilidadeDAL.DALContab
{
    /// <summary>
    /// Entry point of the query builder for the accounting database's tables.
    /// </summary>
    public static class DB
    {
        public static SqlQuery Select(params string[] columns)
        {
            return new Select(columns);
        }
    }
}
