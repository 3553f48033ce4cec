// Stands in for the accounting program's database (ContabilidadeDAL): its schema,
// Schema/Contabilidade.sql and then Schema/Ligacao.sql, embedded in this assembly. Here it lives in the same PostgreSQL
// database as the inventory's tables.
namespace ContabilidadeDAL
{
    public static class Esquema
    {
        /// <summary>The accounting tables Dradetix reads and writes (D_*, M_*); idempotent.</summary>
        public static string Sql()
        {
            return SqlServer.Executor.ReadResource("ContabilidadeDAL.Schema.Contabilidade.sql") + "\n"
                + SqlServer.Executor.ReadResource("ContabilidadeDAL.Schema.Ligacao.sql");
        }
    }
}
