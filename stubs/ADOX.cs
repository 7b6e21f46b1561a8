// Stands in for ADOX, a Windows COM library: the catalog members the program calls, over the
// SQLite file of the catalog's ADODB connection. Tables are the file's tables (its own sqlite_
// tables and ADOX_Catalog left out) and its linked tables; views are its views; procedures,
// linked tables and property values are kept in ADOX_Catalog. A linked table is a catalog entry
// only: reading rows through it is the Windows engine's work. Lookups by name ignore case.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Stubs;

namespace ADOX
{
    public class Catalog
    {
        public ADODB.Connection ActiveConnection { get; set; }

        internal SqliteConnection Sqlite
        {
            get { return ActiveConnection.Sqlite; }
        }

        // Makes the new, empty database file that Data Source names; fails when it exists.
        public void Create(string ConnectString)
        {
            string sFile = SqliteFile.DataSource(ConnectString);
            if (File.Exists(sFile))
                throw new IOException("Database '" + sFile + "' already exists.");
            // Real ADOX Create also opens the new database, returns its connection and sets
            // ActiveConnection to it; this stub only makes the file and closes it again, leaving
            // ActiveConnection as it was.
            SqliteFile.Open(ConnectString, true).Close();
        }

        public Tables Tables
        {
            // Each read builds a new list from the file, so changes show at once, without the
            // Refresh that the collections of real ADOX need.
            get { return new Tables(Sqlite); }
        }

        public Views Views
        {
            get { return new Views(Sqlite); }
        }

        public Procedures Procedures
        {
            get { return new Procedures(Sqlite); }
        }
    }

    public class CatalogClass : Catalog
    {
    }

    public abstract class Named
    {
        public string Name { get; set; }
    }

    public class NamedCollection<T> : IEnumerable<T> where T : Named
    {
        protected readonly List<T> m_Items = new List<T>();

        public int Count
        {
            get { return m_Items.Count; }
        }

        public T this[int index]
        {
            get { return m_Items[index]; }
        }

        public T this[string name]
        {
            get
            {
                T item = m_Items.Find(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
                // Real ADOX reports an item that is not in a collection with a COMException; this
                // stub throws ArgumentException instead.
                if (item == null)
                    throw new ArgumentException("Item '" + name + "' cannot be found in the collection.");
                return item;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Property : Named
    {
        private object m_Value;

        // Set once the owner is in the catalog: writes each new value to ADOX_Catalog.
        internal Action<Property> Save;

        public object Value
        {
            get { return m_Value; }
            set
            {
                m_Value = value;
                if (Save != null)
                    Save(this);
            }
        }
    }

    public class Properties : NamedCollection<Property>
    {
        internal Properties(string[] names, object[] defaults)
        {
            for (int i = 0; i < names.Length; i++)
                m_Items.Add(new Property { Name = names[i], Value = defaults[i] });
        }

        // Ties the properties to an object (a column, where field is not "") in the file:
        // loads the stored values, and stores each value set from then on.
        internal void Attach(SqliteConnection connection, string table, string field)
        {
            foreach (object[] row in CatalogTable.Query(connection, "SELECT Property, Value FROM " + CatalogTable.Name
                + " WHERE Kind = 'PROPERTY' AND Object = @p0 AND Field = @p1", table, field))
            {
                Property p = m_Items.Find(x => string.Equals(x.Name, (string)row[0], StringComparison.OrdinalIgnoreCase));
                if (p != null)
                    p.Value = row[1];
            }
            foreach (Property p in m_Items)
                p.Save = x => CatalogTable.Execute(connection, "INSERT OR REPLACE INTO " + CatalogTable.Name
                    + " (Kind, Object, Field, Property, Value) VALUES ('PROPERTY', @p0, @p1, @p2, @p3)", table, field, x.Name, x.Value);
        }
    }

    public class Column : Named
    {
        public Properties Properties { get; internal set; }
    }

    public class Columns : NamedCollection<Column>
    {
        internal void Add(Column column)
        {
            m_Items.Add(column);
        }
    }

    public class Table : Named
    {
        public Table()
        {
            Type = "TABLE";
            Columns = new Columns();
            Properties = new Properties(
                new[] { "Description", "Jet OLEDB:Create Link", "Jet OLEDB:Link Datasource", "Jet OLEDB:Link Provider String", "Jet OLEDB:Remote Table Name" },
                new object[] { "", false, "", "", "" });
        }

        public string Type { get; internal set; }

        public Catalog ParentCatalog { get; set; }

        public Properties Properties { get; private set; }

        public Columns Columns { get; private set; }
    }

    public class Tables : NamedCollection<Table>
    {
        private readonly SqliteConnection m_Sqlite;

        internal Tables(SqliteConnection connection)
        {
            m_Sqlite = connection;
            // Real ADOX over Jet also lists views and system tables here, with types such as VIEW
            // and SYSTEM TABLE; this stub gives only TABLE and LINK entries, and each column gets
            // a Description property and no other.
            foreach (object[] row in CatalogTable.Query(connection, "SELECT name, 'TABLE' FROM sqlite_master WHERE type = 'table' "
                + "AND name NOT LIKE 'sqlite\\_%' ESCAPE '\\' AND name <> '" + CatalogTable.Name + "' "
                + "UNION ALL SELECT Object, Kind FROM " + CatalogTable.Name + " WHERE Kind = 'LINK' ORDER BY 1 COLLATE NOCASE"))
            {
                var table = new Table { Name = (string)row[0], Type = (string)row[1] };
                table.Properties.Attach(connection, table.Name, "");
                foreach (object[] col in CatalogTable.Query(connection, "SELECT name FROM pragma_table_info(@p0)", table.Name))
                {
                    var column = new Column { Name = (string)col[0], Properties = new Properties(new[] { "Description" }, new object[] { "" }) };
                    column.Properties.Attach(connection, table.Name, column.Name);
                    table.Columns.Add(column);
                }
                m_Items.Add(table);
            }
        }

        // Appends a linked table, the only kind the program appends, with the properties set on it.
        public void Append(object Item)
        {
            var table = (Table)Item;
            CatalogTable.Execute(m_Sqlite, "INSERT INTO " + CatalogTable.Name + " (Kind, Object, Field, Property) VALUES ('LINK', @p0, '', '')", table.Name);
            table.Type = "LINK";
            table.Properties.Attach(m_Sqlite, table.Name, "");
            foreach (Property p in table.Properties)
                p.Save(p);
        }

        // Drops a table or removes a link, with the properties kept for either.
        public void Delete(object Item)
        {
            Table table = this[Item.ToString()];
            if (table.Type == "TABLE")
                CatalogTable.Execute(m_Sqlite, "DROP TABLE " + CatalogTable.Quote(table.Name));
            CatalogTable.Execute(m_Sqlite, "DELETE FROM " + CatalogTable.Name + " WHERE Kind IN ('LINK', 'PROPERTY') AND Object = @p0", table.Name);
        }
    }

    // A view or a procedure: a named command whose text, once set anew, is saved.
    public abstract class CommandObject : Named
    {
        private ADODB.Command m_Command;
        internal Action<ADODB.Command> Save;

        public ADODB.Command Command
        {
            get { return m_Command; }
            set
            {
                if (Save != null)
                    Save(value);
                m_Command = value;
            }
        }
    }

    public class View : CommandObject
    {
    }

    public class Procedure : CommandObject
    {
    }

    public abstract class CommandObjects<T> : NamedCollection<T> where T : CommandObject, new()
    {
        protected readonly SqliteConnection m_Sqlite;

        protected CommandObjects(SqliteConnection connection, List<object[]> namesAndTexts)
        {
            m_Sqlite = connection;
            foreach (object[] row in namesAndTexts)
            {
                var item = new T { Name = (string)row[0], Command = new ADODB.Command { CommandText = (string)row[1] } };
                item.Save = command => { Remove(item.Name); Add(item.Name, command.CommandText); };
                m_Items.Add(item);
            }
        }

        protected abstract void Add(string name, string text);

        protected abstract void Remove(string name);

        public void Append(string Name, object Command)
        {
            Add(Name, ((ADODB.Command)Command).CommandText);
        }

        public void Delete(object Item)
        {
            Remove(this[Item.ToString()].Name);
        }
    }

    public class Views : CommandObjects<View>
    {
        // What follows AS in the CREATE VIEW statement that SQLite keeps.
        private static readonly Regex s_ViewHead = new Regex(@"^\s*CREATE\s+VIEW\s+(\[[^\]]*\]|""[^""]*""|`[^`]*`|\S+)\s+AS\s+", RegexOptions.IgnoreCase);

        internal Views(SqliteConnection connection)
            : base(connection, CatalogTable.Query(connection, "SELECT name, sql FROM sqlite_master WHERE type = 'view' ORDER BY name COLLATE NOCASE")
                .ConvertAll(row => new object[] { row[0], s_ViewHead.Replace((string)row[1], "") }))
        {
        }

        protected override void Add(string name, string text)
        {
            CatalogTable.Execute(m_Sqlite, "CREATE VIEW " + CatalogTable.Quote(name) + " AS " + text);
        }

        protected override void Remove(string name)
        {
            CatalogTable.Execute(m_Sqlite, "DROP VIEW " + CatalogTable.Quote(name));
        }
    }

    public class Procedures : CommandObjects<Procedure>
    {
        internal Procedures(SqliteConnection connection)
            : base(connection, CatalogTable.Query(connection, "SELECT Object, Value FROM " + CatalogTable.Name + " WHERE Kind = 'PROCEDURE' ORDER BY Object"))
        {
        }

        protected override void Add(string name, string text)
        {
            CatalogTable.Execute(m_Sqlite, "INSERT INTO " + CatalogTable.Name + " (Kind, Object, Field, Property, Value) VALUES ('PROCEDURE', @p0, '', '', @p1)", name, text);
        }

        protected override void Remove(string name)
        {
            CatalogTable.Execute(m_Sqlite, "DELETE FROM " + CatalogTable.Name + " WHERE Kind = 'PROCEDURE' AND Object = @p0", name);
        }
    }
}
