// Stands in for the maker's InovarMais.Core library (InovarMais.Core.Extensions.Data): reading
// DataRow and DataTable values without caring for missing columns, NULLs or the exact type.
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace InovarMais.Core.Extensions.Data
{
    public static class DataRows
    {
        /// <summary>The column's value as T; def when the column is missing, NULL or not convertible.</summary>
        public static T Try<T>(this DataRow row, string column, T def)
        {
            if (row == null || column == null || row.Table == null || !row.Table.Columns.Contains(column)) return def;
            return SqlServer.Values.To(row[column], def);
        }

        /// <summary>The column's value as text; "" when missing or NULL.</summary>
        public static string Try(this DataRow row, string column)
        {
            return Try(row, column, "");
        }

        /// <summary>The column's value of every row, as T (default(T) for NULL).</summary>
        public static List<T> ColumnAsList<T>(this DataTable table, string column)
        {
            return table.Rows.Cast<DataRow>().Select(r => r.Try(column, default(T))).ToList();
        }

        /// <summary>The distinct non-NULL integer values of the column.</summary>
        public static IEnumerable<int> Distinct(this DataTable table, string column)
        {
            return table.Rows.Cast<DataRow>().ToArray().Distinct(column);
        }

        /// <summary>The distinct non-NULL integer values of the column in these rows.</summary>
        public static IEnumerable<int> Distinct(this DataRow[] rows, string column)
        {
            var seen = new HashSet<int>();
            var list = new List<int>();
            foreach (var r in rows)
            {
                int v;
                if (r.Table.Columns.Contains(column) && r[column] != System.DBNull.Value && TryInt(r[column], out v) && seen.Add(v))
                    list.Add(v);
            }
            return list;
        }

        private static bool TryInt(object value, out int v)
        {
            object o;
            bool ok = SqlServer.Values.TryConvert(value, typeof(int), out o);
            v = ok ? (int)o : 0;
            return ok;
        }
    }
}
