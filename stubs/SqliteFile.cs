// Part of the stand-ins for OLE DB, Jet, ADODB and ADOX: the SQLite file that a connection
// string's Data Source names. Provider, Extended Properties and the other keys are not used.
using System;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Stubs
{
    internal static class SqliteFile
    {
        public static string DataSource(string connectString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectString };
            object dataSource;
            if (!builder.TryGetValue("Data Source", out dataSource) || dataSource.ToString() == "")
                throw new ArgumentException("The connection string names no Data Source: " + connectString);
            return dataSource.ToString();
        }

        // Opens the file that Data Source names; a missing file fails unless create is set.
        public static SqliteConnection Open(string connectString, bool create)
        {
            var builder = new SqliteConnectionStringBuilder
            {
                DataSource = DataSource(connectString),
                Mode = create ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadWrite,
                Pooling = false
            };
            var connection = new SqliteConnection(builder.ToString());
            connection.Open();
            return connection;
        }
    }
}
