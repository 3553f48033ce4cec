// Stands in for SubSonic 2's table metadata (TableSchema.Table and TableSchema.TableColumn), the
// value of a table class's Schema and XColumn members. Names are unquoted and unqualified by schema.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SubSonic
{
    public static class TableSchema
    {
        public class Table
        {
            public Table(string tableName, string providerName, params TableColumn[] columns)
            {
                Name = tableName;
                Provider = providerName;
                Columns = new List<TableColumn>();
                foreach (var c in columns ?? new TableColumn[0])
                {
                    c.Table = this;
                    Columns.Add(c);
                }
            }

            public string Name { get; private set; }

            /// <summary>The SubSonic provider name (see DataService.GetInstance).</summary>
            public string Provider { get; private set; }

            public List<TableColumn> Columns { get; private set; }

            public TableColumn PrimaryKey { get { return Columns.FirstOrDefault(c => c.IsPrimaryKey); } }

            /// <summary>The column of that name (case ignored), or null.</summary>
            public TableColumn GetColumn(string columnName)
            {
                return Columns.FirstOrDefault(c => string.Equals(c.ColumnName, columnName, StringComparison.OrdinalIgnoreCase));
            }

            public override string ToString() { return Name; }
        }

        public class TableColumn
        {
            public TableColumn(string columnName, Type dataType, bool isPrimaryKey = false, bool autoIncrement = false)
            {
                ColumnName = columnName;
                DataType = dataType;
                IsPrimaryKey = isPrimaryKey;
                AutoIncrement = autoIncrement;
            }

            public string ColumnName { get; private set; }
            public Type DataType { get; private set; }
            public bool IsPrimaryKey { get; private set; }
            public bool AutoIncrement { get; private set; }

            /// <summary>The table the column was given to.</summary>
            public Table Table { get; internal set; }

            /// <summary>"Table.Column".</summary>
            public string QualifiedName { get { return Table == null ? ColumnName : Table.Name + "." + ColumnName; } }

            /// <summary>The bare column name.</summary>
            public override string ToString() { return ColumnName; }
        }
    }
}
