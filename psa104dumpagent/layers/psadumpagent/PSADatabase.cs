using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using MySqlConnector;

namespace psadumpagent
{
    /// <summary>
    /// The panel database.
    /// </summary>
    public class PSADatabase
    {
        private readonly string connectionString;

        public PSADatabase(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Runs the SQL with the values bound to @p0, @p1, … and returns all of its rows.
        /// </summary>
        public PSASQLRecordSet query(string sql, params object[] values)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            using (MySqlCommand command = new MySqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                connection.Open();
                using (MySqlDataReader reader = command.ExecuteReader())
                {
                    return new PSASQLRecordSet(reader);
                }
            }
        }

        /// <summary>
        /// Runs the SQL like query() and maps the column "name" of each row to its column "value".
        /// </summary>
        public Dictionary<string, string> queryMap(string sql, params object[] values)
        {
            Dictionary<string, string> map = new Dictionary<string, string>();
            using (PSASQLRecordSet rs = query(sql, values))
            {
                while (rs.next())
                {
                    map[rs["name"]] = rs["value"];
                }
            }
            return map;
        }
    }

    /// <summary>
    /// The rows of a query, read one by one with next(); values come as strings, NULL as null.
    /// </summary>
    public class PSASQLRecordSet : IDisposable
    {
        private readonly List<string> columns = new List<string>();
        private readonly List<object[]> rows = new List<object[]>();
        private int current = -1;

        public PSASQLRecordSet(IDataReader reader)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                columns.Add(reader.GetName(i));
            }
            while (reader.Read())
            {
                object[] row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
        }

        public bool next()
        {
            return ++current < rows.Count;
        }

        public string this[string name]
        {
            get { return getItemByName(name); }
        }

        public string getItemByName(string name)
        {
            if (current < 0 || current >= rows.Count)
            {
                throw new InvalidOperationException("The record set has no current row");
            }
            object value = rows[current][columns.FindIndex(column => string.Equals(column, name, StringComparison.OrdinalIgnoreCase))];
            return value is DBNull ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public void Dispose()
        {
            rows.Clear();
        }
    }
}
