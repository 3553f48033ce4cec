// Stands in for the maker's InovarMais.Core library (class InovarMais.Core.SQL): runs SQL on a
// database named by BdItem, through SqlServer.Executor.
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using InovarMais.Core.Shared;

namespace InovarMais.Core
{
    public static class SQL
    {
        /// <summary>The inventory database.</summary>
        public const BdItem InvBD = BdItem.InventarioBd;
        public const BdItem bdParsoft = BdItem.InventarioBd;
        public const BdItem Empresa = BdItem.InventarioBd;

        /// <summary>The accounting database.</summary>
        public const BdItem bdContab = BdItem.ContabilidadeBd;

        public static readonly SqlParameter[] EmptyParam = new SqlParameter[0];

        private static readonly Dictionary<BdItem, string> ConnectionStrings = new Dictionary<BdItem, string>();

        public static void SetConnectionString(BdItem db, string connectionString)
        {
            lock (ConnectionStrings) ConnectionStrings[db] = connectionString;
        }

        /// <summary>Runs a query on the database.</summary>
        public static DataTable Q(BdItem db, string sql, params SqlParameter[] parameters)
        {
            return SqlServer.Executor.Query(ConnectionString(db), sql, parameters);
        }

        /// <summary>Runs a statement on the database; returns the rows affected.</summary>
        public static int X(BdItem db, string sql, params SqlParameter[] parameters)
        {
            return SqlServer.Executor.Execute(ConnectionString(db), sql, parameters);
        }

        /// <summary>A parameter "@name" (the '@' may be left out); null becomes DBNull.</summary>
        public static SqlParameter Parameter(string name, object value)
        {
            return new SqlParameter { ParameterName = name.StartsWith("@") ? name : "@" + name, Value = value ?? System.DBNull.Value };
        }

        public static SqlParameter Parameter<T>(string name, T value)
        {
            return Parameter(name, (object)value);
        }

        private static string ConnectionString(BdItem db)
        {
            string cs;
            lock (ConnectionStrings)
                if (ConnectionStrings.TryGetValue(db, out cs) && !string.IsNullOrEmpty(cs))
                    return cs;
            throw new System.InvalidOperationException("No connection string set for database " + db + " (" + (int)db + "): call SQL.SetConnectionString first");
        }
    }
}
