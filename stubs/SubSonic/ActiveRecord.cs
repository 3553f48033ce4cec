// Stands in for SubSonic 2's ActiveRecord<T> base (the table classes' load/save/delete) and its
// BindingListEx<T> collection base. SQL runs through SqlServer.Executor on the table's provider.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Npgsql;

namespace SubSonic
{
    /// <summary>A table class's row, as a collection loads it.</summary>
    public interface IActiveRecord
    {
        void Load(DataRow dr);
    }

    public abstract class ActiveRecord<T> : IActiveRecord where T : ActiveRecord<T>, new()
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> dirty = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        protected ActiveRecord() { IsNew = true; }

        protected abstract TableSchema.Table GetSchema();

        /// <summary>True until the record is loaded from, or saved to, the database.</summary>
        public bool IsNew { get; private set; }

        /// <summary>Loads the row with that primary key; none found → IsNew stays true.</summary>
        public void LoadByKey(object keyID)
        {
            LoadByParam(PrimaryKeyOf(GetSchema()).ColumnName, keyID);
        }

        /// <summary>Loads the first row (by primary key) whose column has that value; none found → IsNew stays true.</summary>
        public void LoadByParam(string columnName, object paramValue)
        {
            var schema = GetSchema();
            var pk = schema.PrimaryKey;
            bool isNull = paramValue == null || paramValue is DBNull;
            string sql = "SELECT * FROM " + schema.Name + " WHERE " + columnName + (isNull ? " IS NULL" : " = @p0")
                         + (pk != null ? " ORDER BY " + pk.ColumnName : "") + " LIMIT 1";
            var dt = SqlServer.Executor.Query(ConnectionOf(schema), sql, isNull ? new IDataParameter[0] : new IDataParameter[] { new NpgsqlParameter("p0", paramValue) });
            if (dt.Rows.Count == 0) return;
            Load(dt.Rows[0]);
        }

        /// <summary>Takes the row's values as the record's own (a loaded record: IsNew false).</summary>
        public void Load(DataRow dr)
        {
            values.Clear();
            dirty.Clear();
            foreach (DataColumn c in dr.Table.Columns) values[c.ColumnName] = dr[c];
            IsNew = false;
        }

        /// <summary>The column's value as TV; default(TV) when missing, NULL or not convertible.</summary>
        public TV GetColumnValue<TV>(string columnName)
        {
            object v;
            return values.TryGetValue(columnName, out v) ? SqlServer.Values.To(v, default(TV)) : default(TV);
        }

        public void SetColumnValue(string columnName, object value)
        {
            values[columnName] = value ?? DBNull.Value;
            dirty.Add(columnName);
        }

        public void Save() { Save(null); }

        /// <summary>
        /// Inserts a new record (the auto-increment key comes back through RETURNING) or updates the
        /// changed columns of a loaded one by its key. With a user, CreatedOn/CreatedBy (insert) and
        /// ModifiedOn/ModifiedBy are filled when the table has those columns.
        /// </summary>
        public void Save(string userName)
        {
            var schema = GetSchema();
            var pk = PrimaryKeyOf(schema);
            if (userName != null)
            {
                var now = DateTime.Now;
                if (IsNew) { SetIfColumn(schema, "CreatedOn", now); SetIfColumn(schema, "CreatedBy", userName); }
                SetIfColumn(schema, "ModifiedOn", now);
                SetIfColumn(schema, "ModifiedBy", userName);
            }
            var cols = schema.Columns.Where(c => dirty.Contains(c.ColumnName) && !(c.IsPrimaryKey && c.AutoIncrement && IsNew)).ToList();
            if (!IsNew && cols.All(c => c.IsPrimaryKey)) return;
            var parameters = cols.Select((c, i) => (IDataParameter)new NpgsqlParameter("p" + i, values[c.ColumnName])).ToList();
            string cs = ConnectionOf(schema);
            if (IsNew)
            {
                string sql = cols.Count == 0
                    ? "INSERT INTO " + schema.Name + " DEFAULT VALUES RETURNING " + pk.ColumnName
                    : "INSERT INTO " + schema.Name + " (" + string.Join(", ", cols.Select(c => c.ColumnName)) + ") VALUES ("
                      + string.Join(", ", cols.Select((c, i) => "@p" + i)) + ") RETURNING " + pk.ColumnName;
                values[pk.ColumnName] = SqlServer.Executor.Scalar(cs, sql, parameters.ToArray());
                IsNew = false;
            }
            else
            {
                object key;
                values.TryGetValue(pk.ColumnName, out key);
                parameters.Add(new NpgsqlParameter("key", key ?? DBNull.Value));
                string sql = "UPDATE " + schema.Name + " SET " + string.Join(", ", cols.Select((c, i) => c.ColumnName + " = @p" + i))
                             + " WHERE " + pk.ColumnName + " = @key";
                SqlServer.Executor.Execute(cs, sql, parameters.ToArray());
            }
            dirty.Clear();
        }

        /// <summary>Deletes the row with that primary key; returns the rows deleted.</summary>
        public static int Delete(object keyID)
        {
            var schema = new T().GetSchema();
            return Delete(PrimaryKeyOf(schema).ColumnName, keyID);
        }

        /// <summary>Deletes the rows whose column has that value; returns the rows deleted.</summary>
        public static int Delete(string columnName, object value)
        {
            var schema = new T().GetSchema();
            return SqlServer.Executor.Execute(ConnectionOf(schema), "DELETE FROM " + schema.Name + " WHERE " + columnName + " = @p0",
                new NpgsqlParameter("p0", value ?? DBNull.Value));
        }

        private void SetIfColumn(TableSchema.Table schema, string column, object value)
        {
            var c = schema.GetColumn(column);
            if (c != null) SetColumnValue(c.ColumnName, value);
        }

        private static TableSchema.TableColumn PrimaryKeyOf(TableSchema.Table schema)
        {
            var pk = schema.PrimaryKey;
            if (pk == null) throw new InvalidOperationException("Table " + schema.Name + " has no primary key column in its schema");
            return pk;
        }

        private static string ConnectionOf(TableSchema.Table schema)
        {
            return DataService.GetInstance(schema.Provider).DefaultConnectionString;
        }
    }

    /// <summary>The base of the table classes' collections.</summary>
    public class BindingListEx<T> : BindingList<T>
    {
        /// <summary>The items as a List (a copy).</summary>
        public List<T> GetList() { return new List<T>(this); }

        /// <summary>Adds one record per row of the table, in its order (T is a table class).</summary>
        public void Load(DataTable dataTable)
        {
            foreach (DataRow dr in dataTable.Rows)
            {
                var item = Activator.CreateInstance<T>();
                ((IActiveRecord)item).Load(dr);
                Add(item);
            }
        }
    }
}
