/*
 * Runs the program's entry point through ProgramRun with output switches against the table that
 * MakeDb creates. It then compares the captured standard output, with line ends already turned to
 * "\n", against exact text. Each test covers one output feature: CSV quoting, XML naming, XML
 * files in a chosen encoding, empty results, date and boolean formats, and binary fields saved to
 * files.
 */
using System.IO;
using System.Text;
using Xunit;

namespace OleDbCmd.Tests
{
    public class OutputTests : ProgramRun
    {
        [Fact]
        public void CsvQuotesFieldsHoldingTheSeparator()
        {
            string db = MakeDb();
            Assert.Equal(0, Run("/file=" + db, "/CSV", "/sep=;", "/cmd=SELECT id, name FROM t"));
            // With /sep=; the field a;b is quoted. The field x,"y" is quoted and has its quotes
            // doubled because it holds a quote, while its comma needs no quoting.
            Assert.Equal("id;name\n1;\"a;b\"\n2;\"x,\"\"y\"\"\"\n[2 row(s)]\n\n", Output);
            // The earlier version of the engine, which the front end does not start.
            var earlier = new global::OleDbTextEngine();
            earlier.Open("Data Source=" + db, false);
            // Calling the engine directly skips Run's line-end change, so these CSV lines end in
            // "\r\n".
            Assert.Equal("q\r\n\"say \"\"hi\"\"\"\r\n", earlier.ExecuteSQL("SELECT 'say \"hi\"' AS q", true, true, false));
            earlier.Close();
        }

        [Fact]
        public void XmlNamesRootRowAndItemElements()
        {
            string db = MakeDb();
            Assert.Equal(0, Run("/file=" + db, "/XML", "/xmlRoot=rows", "/xmlRow=r", "/xmlItem=f", "/cmd=SELECT id, '<&>' AS v FROM t WHERE id = 1"));
            // Column elements come first, each with its index, and the value <&> is escaped to
            // &lt;&amp;&gt;.
            Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n<rows>\n<column index=\"0\">id</column>\n\n<column index=\"1\">v</column>\n\n"
                + "<r>\n<f index=\"0\">1</f>\n\n<f index=\"1\">&lt;&amp;&gt;</f>\n</r>\n</rows>\n\n", Output);
        }

        [Fact]
        public void XmlStyleTwoNamesItemsAfterTheirColumns()
        {
            string db = MakeDb();
            Assert.Equal(0, Run("/file=" + db, "/XML=2", "/cmd=SELECT id AS [the id] FROM t WHERE id = 2"));
            // Style 2 uses the column name as the element name, with the space in "the id" turned
            // into an underscore.
            Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n<oledbcmdOutput>\n\n<row>\n<the_id>2</the_id>\n</row>\n</oledbcmdOutput>\n\n", Output);
        }

        [Fact]
        public void XmlFileIsWrittenInTheNamedEncoding()
        {
            string db = MakeDb();
            string file = PathOf("out.xml");
            Assert.Equal(0, Run("/file=" + db, "/XML", "/xmlEncoding=windows-1252", "/xmlFile=" + file, "/nohead", "/cmd=SELECT '€' AS v; SELECT 2 AS w"));
            byte[] bytes = File.ReadAllBytes(file);
            string xml = Encoding.Latin1.GetString(bytes);
            string doc = "<?xml version=\"1.0\" encoding=\"windows-1252\" ?>\r\n<oledbcmdOutput>\r\n<row>\r\n<item index=\"0\">V</item>\r\n</row>\r\n</oledbcmdOutput>\r\n";
            Assert.Equal(doc.Replace("V", "\u0080") + doc.Replace("V", "2"), xml);
            Assert.Equal(xml.Length, bytes.Length);
            // One message per statement reports the character count of its document.
            string written = doc.Length + " characters written to file '" + file + "'";
            Assert.Equal(written + written + "\n", Output);
        }

        [Fact]
        public void EmitEmptyWritesTheHeaderOfAnEmptyResult()
        {
            string db = MakeDb();
            Assert.Equal(0, Run("/file=" + db, "/emitEmpty", "/cmd=SELECT id, name FROM t WHERE id = 0"));
            // Zero rows still print the tab-separated header.
            Assert.Equal("id\tname\n[0 row(s)]\n\n", Output);
        }

        [Fact]
        public void DatesAndBooleansTakeTheirFormats()
        {
            string db = MakeDb();
            Assert.Equal(0, Run("/file=" + db, "/cmd=SELECT born, ok FROM t WHERE id = 1"));
            // The default date format gives 15:04:05 as 03:04:05 PM, and a true bit prints 1.
            Assert.Equal("born\tok\n2024-01-05 03:04:05 PM\t1\n[1 row(s)]\n\n", Output);
            Assert.Equal(0, Run("/file=" + db, "/dateFormat=yyyy", "/boolText=T+F+X", "/cmd=SELECT born, ok FROM t ORDER BY id"));
            // The second row has no date, so it prints as an empty field.
            Assert.Equal("born\tok\n2024\tT\n\tF\n[2 row(s)]\n\n", Output);
        }

        [Fact]
        public void BinaryFieldsAreWrittenToFilesFromTheOffset()
        {
            string db = MakeDb();
            string prefix = PathOf("Bin");
            Assert.Equal(0, Run("/file=" + db, "/binPrefix=" + prefix, "/binType=txt", "/binOffset=2", "/nohead", "/quiet",
                "/cmd=UPDATE t SET pic = x'0000414243' WHERE id = 1; UPDATE t SET pic = x'41' WHERE id = 2; SELECT pic FROM t ORDER BY id"));
            Assert.Equal(prefix + "[0]pic.txt\n" + prefix + "[1]pic.txt\n\n", Output);
            // An offset of 2 drops the two zero bytes of 0000414243, leaving 414243, the text ABC.
            Assert.Equal("ABC", File.ReadAllText(prefix + "[0]pic.txt"));
            // This one-byte field is shorter than the offset, so its file is empty.
            Assert.Equal(0, new FileInfo(prefix + "[1]pic.txt").Length);
            Assert.Equal(0, Run("/file=" + db, "/binPrefix=" + prefix, "/quiet", "/cmd=UPDATE t SET pic = zeroblob(70000) WHERE id = 1; SELECT pic FROM t WHERE id = 1"));
            // Without /binType the extension is gif, and without /binOffset 78 bytes are skipped.
            Assert.Equal(70000 - 78, new FileInfo(prefix + "[0]pic.gif").Length);
        }
    }
}
