// Stands in for System.Data.OleDb and the Jet provider, which exist only on Windows: the members
// the program calls, handing the SQL to SQLite. The connection string's Data Source is the SQLite
// file; Provider and Extended Properties are accepted and not used.
using System;
using System.Data.Common;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace System.Data.OleDb
{
    public class OleDbConnectionStringBuilder : DbConnectionStringBuilder
    {
    }

    public class OleDbConnection
    {
        private readonly string m_sConnectionString;

        public OleDbConnection(string connectionString)
        {
            m_sConnectionString = connectionString;
        }

        internal SqliteConnection Sqlite { get; private set; }

        // Fails on a missing file, as Jet does; making a new file is ADOX.Catalog.Create's work.
        public void Open()
        {
            Sqlite = Stubs.SqliteFile.Open(m_sConnectionString, false);
        }

        public void Close()
        {
            Sqlite.Close();
        }
    }

    public class OleDbCommand
    {
        private readonly string m_sCommandText;
        private readonly OleDbConnection m_Connection;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            m_sCommandText = cmdText;
            m_Connection = connection;
        }

        public OleDbDataReader ExecuteReader()
        {
            var command = m_Connection.Sqlite.CreateCommand();
            command.CommandText = m_sCommandText;
            // SQLite's own count carries the last change over to a statement that changes no
            // rows, such as CREATE TABLE; counted here, that is 0. A query gives -1.
            int nChanges = raw.sqlite3_total_changes(m_Connection.Sqlite.Handle);
            SqliteDataReader reader = command.ExecuteReader();
            nChanges = reader.FieldCount > 0 ? -1 : raw.sqlite3_total_changes(m_Connection.Sqlite.Handle) - nChanges;
            return new OleDbDataReader(reader, nChanges);
        }
    }

    public class OleDbDataReader : IDisposable
    {
        private readonly SqliteDataReader m_Reader;
        private readonly int m_nRecordsAffected;

        internal OleDbDataReader(SqliteDataReader reader, int recordsAffected)
        {
            m_Reader = reader;
            m_nRecordsAffected = recordsAffected;
        }

        public bool HasRows { get { return m_Reader.HasRows; } }
        public int FieldCount { get { return m_Reader.FieldCount; } }
        public int RecordsAffected { get { return m_nRecordsAffected; } }
        public bool Read() { return m_Reader.Read(); }
        public string GetName(int ordinal) { return m_Reader.GetName(ordinal); }
        public bool IsDBNull(int ordinal) { return m_Reader.IsDBNull(ordinal); }
        public object GetValue(int ordinal) { return m_Reader.GetValue(ordinal); }
        public DateTime GetDateTime(int ordinal) { return m_Reader.GetDateTime(ordinal); }
        public bool GetBoolean(int ordinal) { return m_Reader.GetBoolean(ordinal); }

        public long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            return m_Reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        }

        // The OLE DB type name for the column's declared SQLite type (or, for an expression, the
        // value's storage class): DBTYPE_DATE, DBTYPE_BOOL and DBTYPE_LONGVARBINARY for the kinds
        // the program treats apart, DBTYPE_ and the type's own name for the rest.
        public string GetDataTypeName(int ordinal)
        {
            string sType = m_Reader.GetDataTypeName(ordinal).ToUpperInvariant();
            int nParen = sType.IndexOf('(');
            if (nParen >= 0)
                sType = sType.Substring(0, nParen).Trim();
            switch (sType)
            {
                case "DATETIME":
                case "DATE":
                case "TIME":
                    return "DBTYPE_DATE";
                case "BIT":
                case "YESNO":
                case "BOOLEAN":
                    return "DBTYPE_BOOL";
                case "LONGBINARY":
                case "OLEOBJECT":
                case "IMAGE":
                case "BLOB":
                    return "DBTYPE_LONGVARBINARY";
                default:
                    return "DBTYPE_" + sType;
            }
        }

        public void Close()
        {
            m_Reader.Close();
        }

        public void Dispose()
        {
            m_Reader.Dispose();
        }
    }
}
