// Stands in for ADODB, a Windows COM library: the members the program calls, working on the
// SQLite file that the connection string's Data Source names.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Stubs;

namespace ADODB
{
    public enum CursorTypeEnum
    {
        adOpenDynamic = 2
    }

    public enum LockTypeEnum
    {
        adLockPessimistic = 2
    }

    public class Connection
    {
        private string m_sConnectionString;

        internal SqliteConnection Sqlite { get; private set; }

        // Opens the file; an empty connection string reopens the one it had.
        public void Open(string ConnectionString, string UserID, string Password, int Options)
        {
            if (ConnectionString != "")
                m_sConnectionString = ConnectionString;
            Sqlite = SqliteFile.Open(m_sConnectionString, false);
            CatalogTable.Create(Sqlite);
        }

        public void Close()
        {
            Sqlite.Close();
        }
    }

    // Jet keeps a procedure's parameters in its text; none are taken apart here.
    public class Parameter
    {
    }

    public class Parameters : List<Parameter>
    {
    }

    public class Command
    {
        public string CommandText { get; set; }

        public Parameters Parameters { get; } = new Parameters();
    }

    public class Recordset
    {
        private Connection m_Connection;
        private string m_sTable;
        private object m_RowId;

        // Opens on the first row that the source (SELECT ... FROM table ...) selects.
        public void Open(string Source, Connection ActiveConnection, CursorTypeEnum CursorType, LockTypeEnum LockType, int Options)
        {
            Match m = Regex.Match(Source, @"^\s*SELECT\s.*?\sFROM\s+((\[[^\]]*\]|""[^""]*""|\S+).*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success)
                throw new ArgumentException("The source is no SELECT ... FROM: " + Source);
            m_Connection = ActiveConnection;
            m_sTable = m.Groups[2].Value;
            List<object[]> rows = CatalogTable.Query(m_Connection.Sqlite, "SELECT rowid FROM " + m.Groups[1].Value + " LIMIT 1");
            m_RowId = rows.Count > 0 ? rows[0][0] : null;
        }

        // Writes the value into the field of the current row; throws when the source selected none.
        public void Update(object Fields, object Values)
        {
            if (m_RowId == null)
                throw new InvalidOperationException("Either BOF or EOF is True: the source selected no row.");
            CatalogTable.Execute(m_Connection.Sqlite, "UPDATE " + m_sTable + " SET " + CatalogTable.Quote(Fields.ToString()) + " = @p0 WHERE rowid = @p1", Values, m_RowId);
        }

        public void Close()
        {
            m_RowId = null;
        }
    }
}
