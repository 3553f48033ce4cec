using SubSonic;

namespace InvDAL.DAL
{
    /// <summary>
    /// Entry point of the query builder for the inventory database's tables.
    /// </summary>
    public static class DB
    {
        public static SqlQuery Select()
        {
            return new Select();
        }

        public static SqlQuery Select(params string[] columns)
        {
            return new Select(columns);
        }

        public static SqlQuery Select(Aggregate aggregate)
        {
            return new Select(aggregate);
        }
    }
}
