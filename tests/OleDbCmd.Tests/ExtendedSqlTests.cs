/*
 * Runs the program in extended SQL mode end to end: each test makes a database, passes one /cmd
 * string of semicolon-separated statements through Extended, and compares the exit code and the
 * captured output or error text exactly. The statements cover procedures, views, linked tables,
 * table and column properties, filling a field from a file, DROP with IF EXISTS, and a malformed
 * statement. Many extended-SQL failures are printed on Output and still end with exit code 0,
 * while 2 comes with a message on Error. The text is compared character for character, so the
 * missing line breaks between messages, as in "created[0 record(s) affected]", are part of what is
 * checked.
 */
using System.IO;
using Xunit;

namespace OleDbCmd.Tests
{
    public class ExtendedSqlTests : ProgramRun
    {
        /// <summary>
        /// The database, the mode flag and the statements go in as three separate arguments, and
        /// the exit code is handed back.
        /// </summary>
        private int Extended(string db, string sql)
        {
            return Run("/file=" + db, "/extendedSQL", "/cmd=" + sql);
        }

        [Fact]
        public void ProceduresAndViewsAreShownAlteredAndDropped()
        {
            string db = MakeDb();
            Assert.Equal(0, Extended(db, "CREATE PROCEDURE p1 AS SELECT id FROM t; CREATE VIEW v1 AS SELECT name FROM t; SHOW PROCEDURES; SHOW VIEWS"));
            // CREATE VIEW prints nothing. SHOW PROCEDURES prints a bracketed name with the text
            // after a lone AS line, while SHOW VIEWS keeps "AS" on the name's line.
            Assert.Equal("PROCEDURE p1 created[0 record(s) affected]\nCREATE PROCEDURE [p1]\nAS\nSELECT id FROM t\nCREATE VIEW [v1] AS\nSELECT name FROM t\n\n", Output);
            Assert.Equal(0, Extended(db, "ALTER PROCEDURE P1 AS SELECT name FROM t; SHOW PROCEDURES; DROP PROCEDURE p1; DROP VIEW v1; SHOW VIEWS; SHOW PROCEDURES"));
            // P1 finds p1 because names are matched without regard to case, and the listing keeps
            // the stored spelling p1. After both drops, SHOW VIEWS and SHOW PROCEDURES print
            // nothing but the final newline.
            Assert.Equal("PROCEDURE P1 updatedCREATE PROCEDURE [p1]\nAS\nSELECT name FROM t\nPROCEDURE p1 deleted.VIEW v1 deleted.\n", Output);
        }

        [Fact]
        public void LinkedTablesAreListedAlteredAndDropped()
        {
            string db = MakeDb();
            Assert.Equal(0, Extended(db, "CREATE LINKEDTABLE [lt 1] AS FOR remote WITH DATASOURCE 'c:\\other.mdb'; SHOW LINKEDTABLES; SHOW TABLES"));
            // Each link is listed as the ALTER LINKEDTABLE statement that sets its data source,
            // and SHOW TABLES shows the link beside the real table t. CREATE LINKEDTABLE prints no
            // message.
            Assert.Equal("ALTER LINKEDTABLE [lt 1] WITH DATASOURCE 'c:\\other.mdb';\nlt 1\nt\n\n", Output);
            Assert.Equal(0, Extended(db, "ALTER LINKEDTABLE [lt 1] AS WITH PROVIDER 'ODBC;DSN=x'; SHOW LINKEDTABLES; CREATE LINKEDTABLE t AS FOR r WITH PROVIDER 'p'"));
            // Creating a link with the name of the table t fails with a message on Output, yet the
            // run still exits with 0.
            Assert.Equal("Linked Table lt 1 updated.ALTER LINKEDTABLE [lt 1] WITH PROVIDER 'ODBC;DSN=x';\nTable t already exists:  CREATE LINKEDTABLE t AS FOR r WITH PROVIDER 'p' failed!\n", Output);
            Assert.Equal(0, Extended(db, "DROP LINKEDTABLE [lt 1]; ALTER LINKEDTABLE t AS WITH PROVIDER 'p'; SHOW TABLES"));
            // Once the link is dropped, t is the only table, and ALTER LINKEDTABLE does not find t
            // because t is a table, not a link.
            Assert.Equal("LINKEDTABLE lt 1 deleted.Table t not found:  ALTER LINKEDTABLE t AS WITH PROVIDER 'p'; failed!t\n\n", Output);
        }

        [Fact]
        public void PropertiesAreSetOnTablesAndTheirFields()
        {
            string db = MakeDb();
            Assert.Equal(0, Extended(db, "CREATE TABLE w (Col2 TEXT); ALTER PROPERTYOFTABLE w AS SET Description = 'a table'; "
                + "ALTER PROPERTYOFFIELDIN w AS SET [Description] = 'x' FOR Col2"));
            // The two property statements print nothing, so only CREATE TABLE reports a count.
            Assert.Equal("[0 record(s) affected]\n\n", Output);
            // The stand-in keeps the values in its table ADOX_Catalog.
            Assert.Equal(0, Run("/file=" + db, "/nohead", "/quiet", "/cmd=SELECT Value FROM ADOX_Catalog WHERE Object = 'w' AND Property = 'Description' ORDER BY Field"));
            Assert.Equal("a table\nx\n\n", Output);
            Assert.Equal(0, Extended(db, "ALTER PROPERTYOFTABLE w AS SET Size = 2; ALTER PROPERTYOFFIELDIN w AS SET Size = 2 FOR Col2; "
                + "ALTER PROPERTYOFFIELDIN w AS SET Description = 2 FOR Col3; ALTER PROPERTYOFTABLE none AS SET Description = 2"));
            // There is one failure per statement: an unknown table property, an unknown column
            // property, a missing column and a missing table. All of them still give exit code 0.
            Assert.Equal("Property of Table w not found: SET Size = 2 failed!"
                + "Column [Col2] in Table [w] does not have Property [Size]: SET Size = 2 FOR Col2 failed!"
                + "Column [Col3] not in Table [w]: SET Description = 2 FOR Col3 failed!"
                + "Table none not found:  ALTER PROPERTYOFTABLE none AS SET Description = 2 failed!\n", Output);
        }

        [Fact]
        public void TablefieldTakesTheTextOfAFile()
        {
            string db = MakeDb();
            // The file holds CRLF. The replace call shows the CR as the letters CR, so "oneCR"
            // proves that the text went in unchanged.
            File.WriteAllText(PathOf("note.txt"), "one\r\ntwo");
            Assert.Equal(0, Extended(db, "ALTER TABLEFIELD t AS SET name = FILE '" + PathOf("note.txt") + "' WHERE {id = 2}; SELECT replace(name, char(13), 'CR') AS name FROM t WHERE id = 2"));
            Assert.Equal("name\noneCR\ntwo\n[1 row(s)]\n\n", Output);
            // No row has id 3, so nothing can take the text, and the run exits with 2.
            Assert.Equal(2, Extended(db, "ALTER TABLEFIELD t AS SET name = FILE '" + PathOf("note.txt") + "' WHERE {id = 3}"));
        }

        [Fact]
        public void DropChecksExistenceOnlyWhenAsked()
        {
            string db = MakeDb();
            Assert.Equal(0, Extended(db, "UPDATE t SET name = 'drop table t' WHERE id = 1; DROP TABLE gone IF EXISTS; DROP VIEW gone IF EXISTS; DROP TABLE t IF EXISTS; SHOW TABLES"));
            // With IF EXISTS, a missing name prints "not found." and the run goes on. SHOW TABLES
            // then prints nothing, because t was the only table.
            Assert.Equal("[1 record(s) affected]\nTABLE gone not found.VIEW gone not found.TABLE t deleted.\n", Output);
            // Without IF EXISTS, dropping a missing object is an error, with exit code 2 and the
            // message on Error.
            Assert.Equal(2, Extended(db, "DROP PROCEDURE gone"));
            Assert.StartsWith("Could not execute command 'DROP PROCEDURE gone': error ", Error);
        }

        [Fact]
        public void NonConformingExtendedSqlIsRefused()
        {
            string db = MakeDb();
            // AS is not followed by SET, so the statement is refused as a whole, and the message
            // quotes what follows AS.
            Assert.Equal(2, Extended(db, "ALTER PROPERTYOFTABLE t AS Description = 'x'"));
            Assert.Contains("Attempt to execute non-conforming extended SQL 'Description = 'x''", Error);
        }
    }
}
