// Stand-in for the maker's framework library, which can't be had here: only the members that
// src/ calls. It is not the maker's code.
using System;
using System.Collections.Generic;
using System.Data;
using HcDBUtility;

namespace HcDBUtility
{
    /// <summary>
    /// What a model's row is about to be written as.
    /// </summary>
    public enum DbOperationType
    {
        Insert,
        Update
    }
}

namespace HcUtility.Core
{
    /// <summary>
    /// How a key field is checked before a write.
    /// </summary>
    public enum ModelDBOprationType
    {
        IgnoreValidator
    }

    /// <summary>
    /// A row of one table as named field values; names match without regard to case, as
    /// DataRow and SQL Server do.
    /// </summary>
    public abstract class ModelObjectBillHead
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string TableName { get; set; }

        public DbOperationType DbOperationType { get; set; }

        public abstract Dictionary<string, ModelDBOprationType> GetPKey();

        public abstract string GetBillNoFieldName();

        public abstract string GetTimeMarkFieldName();

        public void SetValue(string name, string value)
        {
            values[name] = value;
        }

        /// <summary>
        /// null for a field that was never set.
        /// </summary>
        public string GetValue(string name)
        {
            string value;
            return values.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// Loads every column of the row; a database NULL reads as "".
        /// </summary>
        public void SetExtendValue(DataTable table, DataRow row)
        {
            foreach (DataColumn column in table.Columns)
            {
                SetValue(column.ColumnName, Convert.ToString(row[column]));
            }
        }
    }
}
