// Stands in for SubSonic 2's query builder (SqlQuery, Select, Aggregate and the Where/And
// constraints): builds SQL Server-style text and runs it through SqlServer.Executor on the
// connection of the FROM table's provider.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Npgsql;

namespace SubSonic
{
    /// <summary>An aggregate select column, such as Aggregate.Count("Pk_Inventario") → COUNT(Pk_Inventario).</summary>
    public class Aggregate
    {
        private readonly string text;
        private Aggregate(string text) { this.text = text; }

        public static Aggregate Count(string columnName) { return new Aggregate("COUNT(" + columnName + ")"); }

        public override string ToString() { return text; }
    }

    public class SqlQuery
    {
        private readonly List<string> columns = new List<string>();
        private TableSchema.Table from;
        private readonly List<Tuple<string, TableSchema.TableColumn, TableSchema.TableColumn>> joins = new List<Tuple<string, TableSchema.TableColumn, TableSchema.TableColumn>>();
        private readonly List<Tuple<string, string, object>> wheres = new List<Tuple<string, string, object>>();

        protected SqlQuery(IEnumerable<string> selectColumns)
        {
            if (selectColumns != null) columns.AddRange(selectColumns.Where(c => !string.IsNullOrWhiteSpace(c)));
        }

        public SqlQuery From(TableSchema.Table table) { from = table; return this; }

        /// <summary>INNER JOIN joinedTableColumn's table ON joinedTableColumn = existingColumn.</summary>
        public SqlQuery InnerJoin(TableSchema.TableColumn joinedTableColumn, TableSchema.TableColumn existingColumn)
        {
            joins.Add(Tuple.Create("INNER JOIN", joinedTableColumn, existingColumn));
            return this;
        }

        /// <summary>LEFT OUTER JOIN joinedTableColumn's table ON joinedTableColumn = existingColumn.</summary>
        public SqlQuery LeftOuterJoin(TableSchema.TableColumn joinedTableColumn, TableSchema.TableColumn existingColumn)
        {
            joins.Add(Tuple.Create("LEFT OUTER JOIN", joinedTableColumn, existingColumn));
            return this;
        }

        private readonly List<string> orderBy = new List<string>();

        /// <summary>ORDER BY the columns, ascending, after the WHERE.</summary>
        public SqlQuery OrderAsc(params string[] columnNames) { orderBy.AddRange(columnNames); return this; }

        public Constraint Where(string columnName) { return new Constraint(this, columnName); }

        public Constraint And(string columnName) { return new Constraint(this, columnName); }

        internal SqlQuery AddWhere(string column, string op, object value)
        {
            wheres.Add(Tuple.Create(column, op, value));
            return this;
        }

        /// <summary>The statement, each clause on its own line, ending with a newline (callers append raw text).</summary>
        public string BuildSqlStatement()
        {
            List<IDataParameter> unused;
            return Build(out unused);
        }

        /// <summary>Runs the query on the FROM table's provider; the rows are in Tables[0].</summary>
        public DataSet ExecuteDataSet()
        {
            if (from == null) throw new InvalidOperationException("SqlQuery without From");
            List<IDataParameter> parameters;
            string sql = Build(out parameters);
            string cs = DataService.GetInstance(from.Provider).DefaultConnectionString;
            var ds = new DataSet();
            ds.Tables.Add(SqlServer.Executor.Query(cs, sql, parameters.ToArray()));
            return ds;
        }

        /// <summary>Runs the query and fills a table class's collection (a BindingListEx of the table class) with its rows.</summary>
        public TList ExecuteAsCollection<TList>() where TList : IList, new()
        {
            var list = new TList();
            var t = typeof(TList);
            while (!(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(BindingListEx<>))) t = t.BaseType;
            var item = t.GetGenericArguments()[0];
            var load = item.GetMethod("Load", new[] { typeof(DataRow) });
            foreach (DataRow r in ExecuteDataSet().Tables[0].Rows)
            {
                var record = Activator.CreateInstance(item);
                load.Invoke(record, new object[] { r });
                list.Add(record);
            }
            return list;
        }

        private static readonly Regex Prefix = new Regex(@"^\s*((?:(?:TOP\s+(?:\(\s*\S+?\s*\)|\S+)|DISTINCT)\s+)*)(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private string Build(out List<IDataParameter> parameters)
        {
            if (from == null) throw new InvalidOperationException("SqlQuery without From");
            parameters = new List<IDataParameter>();
            var cols = columns.Select(SelectColumn).ToList();
            string nl = Environment.NewLine;
            var sql = "SELECT " + (cols.Count == 0 ? "*" : string.Join(", ", cols)) + nl + " FROM " + from.Name + nl;
            foreach (var j in joins)
                sql += " " + j.Item1 + " " + j.Item2.Table.Name + " ON " + j.Item2.QualifiedName + " = " + j.Item3.QualifiedName + nl;
            for (int i = 0; i < wheres.Count; i++)
            {
                var w = wheres[i];
                string col = Qualify(w.Item1) ?? w.Item1, name = "@p" + i;
                string cond;
                if (w.Item3 == null || w.Item3 is DBNull)
                    cond = col + (w.Item2 == "<>" ? " IS NOT NULL" : " IS NULL");
                else
                {
                    cond = col + " " + w.Item2 + " " + name;
                    parameters.Add(new NpgsqlParameter(name, w.Item3));
                }
                sql += (i == 0 ? " WHERE " : " AND ") + cond + nl;
            }
            if (orderBy.Count > 0)
                sql += " ORDER BY " + string.Join(", ", orderBy.Select(c => Qualify(c) ?? c)) + nl;
            return sql;
        }

        /// <summary>
        /// A select-list entry: "TOP n " / "DISTINCT " prefixes are kept; a bare column name of the
        /// FROM or a joined table becomes "Table.Column AS Column"; anything else stays as written.
        /// </summary>
        private string SelectColumn(string column)
        {
            var m = Prefix.Match(column);
            string prefix = m.Groups[1].Value, rest = m.Groups[2].Value.Trim();
            bool verbatim = rest.Length == 0 || rest.IndexOfAny(new[] { ' ', '(', ')', '.', '*', '\t', '\n', '\r' }) >= 0;
            string q = verbatim ? null : Qualify(rest);
            return prefix + (q != null ? q + " AS " + rest : rest);
        }

        /// <summary>"Table.Column" for a bare name of the FROM table or (next) a joined table; else null.</summary>
        private string Qualify(string column)
        {
            if (column.IndexOf('.') >= 0) return null;
            foreach (var t in new[] { from }.Concat(joins.Select(j => j.Item2.Table)))
            {
                var c = t == null ? null : t.GetColumn(column);
                if (c != null) return c.QualifiedName;
            }
            return null;
        }
    }

    public class Select : SqlQuery
    {
        /// <summary>All columns (SELECT *).</summary>
        public Select() : base(null) { }

        public Select(params string[] columns) : base(columns) { }

        public Select(Aggregate aggregate) : base(new[] { aggregate.ToString() }) { }
    }

    /// <summary>A Where/And condition waiting for its operator; the value goes as a parameter.</summary>
    public class Constraint
    {
        private readonly SqlQuery query;
        private readonly string column;

        internal Constraint(SqlQuery query, string column) { this.query = query; this.column = column; }

        public SqlQuery IsEqualTo(object value) { return query.AddWhere(column, "=", value); }
        public SqlQuery IsNotEqualTo(object value) { return query.AddWhere(column, "<>", value); }
        public SqlQuery IsGreaterThan(object value) { return query.AddWhere(column, ">", value); }
        public SqlQuery IsLessThanOrEqualTo(object value) { return query.AddWhere(column, "<=", value); }

        /// <summary>LIKE, case-insensitive as under SQL Server's default collation (ILIKE).</summary>
        public SqlQuery Like(string pattern) { return query.AddWhere(column, "ILIKE", pattern); }
    }
}
