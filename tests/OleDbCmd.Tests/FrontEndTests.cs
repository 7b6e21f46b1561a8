/*
 * Runs the program's front end with command-line options and checks the exit code and the exact
 * text written to standard output and error. The tests cover usage and version text, pairs of
 * options that conflict, opening and creating database files, splitting /cmd and /script text into
 * statements, interactive input typed through RunTyping, ODBC value formatting, and the /flush and
 * /prep flags. The exit codes seen are 0 for success, 1 for no arguments, 2 when a file cannot be
 * opened or a statement fails, and 3 for conflicting options. Query results appear as a header,
 * tab-separated rows, "[n row(s)]" and a closing blank line.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace OleDbCmd.Tests
{
    public class FrontEndTests : ProgramRun
    {
        [Fact]
        public void NoArgumentsPrintsVersionLicenseAndUsage()
        {
            // Without arguments the run exits with 1, with the banner and licence text on Output
            // and the usage on Error.
            Assert.Equal(1, Run());
            Assert.Contains("*** OleDbCmd v", Output);
            Assert.Contains("without warranty", Output);
            Assert.Contains("Syntax: ", Error);
        }

        [Fact]
        public void HelpPrintsUsageAndVerPrintsVersion()
        {
            Assert.Equal(0, Run("/help"));
            // The usage names the process the code runs in, which here is the test's own process.
            Assert.StartsWith("Syntax: " + Process.GetCurrentProcess().ProcessName + " ", Error);
            Assert.Contains("/extendedSQL", Error);
            Assert.Equal(0, Run("/ver"));
            Assert.Contains("without warranty", Output);
            // /ver writes nothing at all to Error.
            Assert.Equal("", Error);
        }

        [Theory]
        [InlineData("Can not use ODBC and extendedSQL", "/ODBC", "/extendedSQL")]
        [InlineData("Can not use connect and file", "/connect=Data Source=x", "/file=x")]
        [InlineData("Can not use script and cmd", "/script=x", "/cmd=x")]
        [InlineData("Can not use CSV and XML", "/CSV", "/XML")]
        [InlineData("xmlRoot, xmlRow and xmlItem parameters can only be used with the XML flags", "/file=x", "/xmlItem=x")]
        public void ConflictingOptionsStopWithUsage(string message, string first, string second)
        {
            // Each pair exits with 3, with the reason first and the usage after it. In the last
            // row, an xml option without an XML flag is refused even alongside /file.
            Assert.Equal(3, Run(first, second));
            Assert.StartsWith(message, Error);
            Assert.Contains("Syntax: ", Error);
        }

        [Fact]
        public void CreatedFileOpensThroughAConnectionString()
        {
            string db = MakeDb();
            // The Provider key is accepted, and the file named by Data Source is what gets opened.
            Assert.Equal(0, Run("/connect=Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + db, "/cmd=SELECT COUNT(*) AS n FROM t"));
            Assert.Equal("n\n2\n[1 row(s)]\n\n", Output);
        }

        [Fact]
        public void MissingFileWithoutCreateCannotBeOpened()
        {
            Assert.Equal(2, Run("/file=" + PathOf("none.mdb"), "/cmd=SELECT 1"));
            Assert.StartsWith("Could not open connection to ", Error);
            // The open fails without creating the file, so no empty database is left behind.
            Assert.False(File.Exists(PathOf("none.mdb")));
        }

        [Fact]
        public void CreateRefusesAnExistingFile()
        {
            string db = MakeDb();
            Assert.Equal(2, Run("/file=" + db, "/create", "/cmd=SELECT 1"));
            Assert.Contains("could not be created", Error);
        }

        [Fact]
        public void CmdRunsEachStatementSplitOutsideQuotes()
        {
            string db = MakeDb();
            // The ';' inside 'c;d' is quoted and does not split. The empty statements around ";;"
            // and at the end are skipped, so exactly three results are printed.
            Assert.Equal(0, Run("/file=" + db, "/cmd=UPDATE t SET name = 'c;d' WHERE id = 2; SELECT id, name FROM t;; CREATE TABLE u (x INT);;"));
            Assert.Equal("[1 record(s) affected]\nid\tname\n1\ta;b\n2\tc;d\n[2 row(s)]\n[0 record(s) affected]\n\n", Output);
        }

        [Fact]
        public void FailingStatementReportsTheStatement()
        {
            string db = MakeDb();
            Assert.Equal(2, Run("/file=" + db, "/cmd=SELECT nothing FROM t"));
            Assert.StartsWith("Could not execute command 'SELECT nothing FROM t': error ", Error);
        }

        [Fact]
        public void ScriptSkipsCommentsAndJoinsLines()
        {
            string db = MakeDb();
            string script = PathOf("s.sql");
            File.WriteAllText(script, "-- first\n\nSELECT id\n  FROM t WHERE id = 1 /* not 2 */;;\n--? Look\nSELECT 'a;b' AS v;;\n");
            Assert.Equal(0, RunTyping("x", "/file=" + db, "/script=" + script, "/delim=;;", "/starComments", "/quiet"));
            Assert.Equal("id\n1\n\nLook\nPress any key to proceed\nv\na;b\n\n", Output);
        }

        [Fact]
        public void ScriptStopsAtAFailingStatement()
        {
            string db = MakeDb();
            string script = PathOf("s.sql");
            File.WriteAllText(script, "SELECT nothing;\nDELETE FROM t;\n");
            Assert.Equal(2, Run("/file=" + db, "/script=" + script));
            // The script stops at its first failing statement, so DELETE never runs and t keeps
            // its 2 rows.
            Assert.Equal(0, Run("/file=" + db, "/cmd=SELECT COUNT(*) AS n FROM t", "/nohead", "/quiet"));
            Assert.Equal("2\n\n", Output);
        }

        [Fact]
        public void InteractiveModeGoesOnAfterAnErrorUntilQuit()
        {
            string db = MakeDb();
            // After the error the "> " prompt comes back. ".. " asks for the rest of the
            // unfinished SELECT, the lone ";" adds nothing, and BYE ends the session, so "SELECT
            // 1" never runs.
            Assert.Equal(0, RunTyping("SELECT nothing;\nSELECT id\nFROM t WHERE id = 2; ;\nBYE\nSELECT 1;\n", "/file=" + db));
            Assert.EndsWith("> > .. id\n2\n[1 row(s)]\n\n> ", Output);
            Assert.StartsWith("Could not execute command 'SELECT nothing': ", Error);
            // With /delim=/ a trailing "/" ends the statement, and QUIT also ends the session.
            Assert.Equal(0, RunTyping("SELECT id FROM t WHERE id = 1 /\nQUIT\n", "/file=" + db, "/delim=/"));
            Assert.EndsWith("> id\n1\n[1 row(s)]\n\n> ", Output);
        }

        [Fact]
        public void OdbcRunsThroughTheDriverManager()
        {
            string db = MakeDb();
            Assert.Equal(0, Run("/ODBC", "/connect=Driver=SQLite3;Database=" + db, "/cmd=SELECT born, ok FROM t ORDER BY id", "/dateFormat=dd.MM.yyyy HH:mm", "/boolText=yes+no"));
            // /dateFormat shapes born and /boolText turns ok into "yes" or "no". The second row's
            // born comes out empty.
            Assert.Equal("born\tok\n05.01.2024 15:04\tyes\n\tno\n[2 row(s)]\n\n", Output);
        }

        [Fact]
        public void FlushReopensBetweenStatements()
        {
            string db = MakeDb();
            Assert.Equal(0, Run("/file=" + db, "/flush", "/extendedSQL", "/cmd=DELETE FROM t WHERE id = 1; SELECT id FROM t; SHOW TABLES"));
            // With /flush, the row deleted by the first statement stays gone for the SELECT, and
            // SHOW TABLES still works afterwards.
            Assert.Equal("[1 record(s) affected]\nid\n2\n[1 row(s)]\nt\n\n", Output);
        }

        [Fact]
        public void PrepWarnsAndRunsStatementsUnchanged()
        {
            string db = MakeDb();
            Assert.Equal(0, Run("/file=" + db, "/prep", "/cmd=SELECT id FROM t WHERE id = 1"));
            // /prep only prints a warning on Output, and the statement runs as it was given.
            Assert.Equal("Warning prep flag not yet implemented - ignored\nid\n1\n[1 row(s)]\n\n", Output);
        }
    }
}
