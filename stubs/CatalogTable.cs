// Part of the stand-ins for ADODB and ADOX: the one table of their own, ADOX_Catalog, that keeps
// in the SQLite file what SQLite has no place for: procedures, linked tables and property values.
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace Stubs
{
    internal static class CatalogTable
    {
        public const string Name = "ADOX_Catalog";

        // Kind is PROCEDURE (Value: its text), LINK, or PROPERTY (of Object, or of its column Field).
        public static void Create(SqliteConnection connection)
        {
            Execute(connection, "CREATE TABLE IF NOT EXISTS " + Name + " (Kind TEXT NOT NULL, Object TEXT NOT NULL COLLATE NOCASE, "
                + "Field TEXT NOT NULL COLLATE NOCASE, Property TEXT NOT NULL COLLATE NOCASE, Value, PRIMARY KEY (Kind, Object, Field, Property))");
        }

        public static string Quote(string identifier)
        {
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }

        private static SqliteCommand Command(SqliteConnection connection, string sql, object[] values)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return command;
        }

        public static int Execute(SqliteConnection connection, string sql, params object[] values)
        {
            using (var command = Command(connection, sql, values))
                return command.ExecuteNonQuery();
        }

        public static List<object[]> Query(SqliteConnection connection, string sql, params object[] values)
        {
            var rows = new List<object[]>();
            using (var command = Command(connection, sql, values))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
            }
            return rows;
        }
    }
}
