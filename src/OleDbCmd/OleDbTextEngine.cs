/*
 * Runs batches of SQL text against an Access database or Excel workbook and renders each
 * statement's result as CSV, TSV or XML text, which is either returned as a string or written to a
 * file. ExecuteSQL splits the batch with GetNextStatement and sends each piece one of two ways.
 * Pieces that match the extended SHOW/CREATE/ALTER/DROP forms go to DoExtendedSQL, which works
 * through an ADOX catalog. All other pieces go to the OLE DB or ODBC reader routine, which fills
 * the shared m_ResultBuffer through the Add/Start/End helpers. Every execution path clears that
 * buffer first, so it holds only one statement's output when ExecuteSQL collects it. Open must run
 * before ExecuteSQL and Close after it, and UseOdbc and AllowExtended must stay unchanged in
 * between, because all three pick their connections from those flags.
 */
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Data.OleDb;
using System.Data.Odbc;
using System;
using System.Data;

namespace OleDbCmd
{
    /// <summary>
    /// Settings are plain fields that are read at execution time, so a change made between
    /// ExecuteSQL calls takes effect on the next statement. UseOdbc and AllowExtended are the
    /// settings that decide which connections Open creates and which ones Close and Flush touch.
    /// </summary>
    public class OleDbTextEngine
    {
        // Pattern for extended SQL commands
        private const string c_sExtendedSQLPattern = @"^\s*(SHOW)\s+(TABLES|LINKEDTABLES|VIEWS|PROCEDURES)\s*;|^\s*(CREATE|ALTER|DROP)\s+(TABLE|VIEW|PROCEDURE|PROPERTYOFTABLE|PROPERTYOFFIELDIN|LINKEDTABLE|TABLEFIELD)\s+(\[[A-Za-z_][ A-Za-z0-9_]*\]|[A-Za-z_][A-Za-z0-9_]*)(\s+AS\s+|)\s*(.*);";
        // Specalized Pattern for CREATE/ALTER TABLE/VIEW (needed in order to exclude these as extended commands)
        private const string c_sCreateTableSQLPattern = @"^\s*(CREATE|ALTER)\s+(TABLE|VIEW)\s+.*;";

        // Pattern for SET PROPERTY OF TABLE statement
        private const string c_sPropertyOfTableSQLPattern = @"^\s*(SET)\s+(\[[A-Za-z_][ A-Za-z0-9_]*\]|[A-Za-z_][A-Za-z0-9_]*)\s*\=\s*('.*'|[+-]{0,1}[0-9]*\.{0,1}[0-9]*)\s*$";

        // Pattern for SET PROPERTY IN FIELD statement
        private const string c_sPropertyOfFieldInSQLPattern = @"^\s*(SET)\s+(\[[A-Za-z_][ A-Za-z0-9_]*\]|[A-Za-z_][A-Za-z0-9_]*)\s*\=\s*('.*'|[+-]{0,1}[0-9]*\.{0,1}[0-9]*)\s+FOR\s+(\[[A-Za-z_][ A-Za-z0-9_]*\]|[A-Za-z_][A-Za-z0-9_]*)\s*$";

        // Pattern for CREATE LINKED TABLE statement
        private const string c_sLinkedTableCreateSQLPattern = @"^\s*(FOR)\s+(\[[A-Za-z_][ A-Za-z0-9_]*\]|[A-Za-z_][A-Za-z0-9_]*)\s+WITH\s+(DATASOURCE|PROVIDER)\s+'(.*)'\s*$";

        // Pattern for ALTER LINKED TABLE statement
        private const string c_sLinkedTableAlterSQLPattern = @"^\s*WITH\s+(DATASOURCE|PROVIDER)\s+'(.*)'\s*$";

        // Pattern for SET FIELD = FILE statement
        private const string c_sTablefieldPattern = @"^\s*(SET)\s+(\[[A-Za-z_][ A-Za-z0-9_]*\]|[A-Za-z_][A-Za-z0-9_]*)\s*\=\s*FILE\s+'([^']*)'\s+WHERE\s+\{([^}]*)\}\s*$";

        /// <summary>
        /// Does no work: the defaults come from the field initializers at the end of the class,
        /// which give TSV output, a comma separator, double-quote quoting and utf-8 encoding.
        /// </summary>
        public OleDbTextEngine()
        {
        }

        /// <summary>
        /// When true, the '[n row(s)]' and '[n record(s) affected]' trailer lines are left out of
        /// each statement's output.
        /// </summary>
        public bool Silent
        {
            get
            {
                return m_bSilent;
            }
            set
            {
                m_bSilent = value;
            }
        }

        /// <summary>
        /// When true, a result with no rows still gets its header and, in XML mode, its wrapper
        /// instead of the records-affected line. The choice is made per statement from the reader's
        /// HasRows.
        /// </summary>
        public bool EmitEmptyTable
        {
            get
            {
                return m_bEmitEmptyTable;
            }
            set
            {
                m_bEmitEmptyTable = value;
            }
        }

        /// <summary>
        /// Selects the ODBC connection and reader path instead of OLE DB. Open, Close, Flush and
        /// ExecuteSQL all read this flag, so it has to be set before Open and left alone until
        /// Close.
        /// </summary>
        public bool UseOdbc
        {
            get
            {
                return m_bUseOdbc;
            }
            set
            {
                m_bUseOdbc = value;
            }
        }

        /// <summary>
        /// Enables the SHOW/CREATE/ALTER/DROP extensions. When it is set at Open time, a separate
        /// ADODB connection is opened for the ADOX catalog that DoExtendedSQL works through.
        /// </summary>
        public bool AllowExtended
        {
            get
            {
                return m_bAllowExtended;
            }
            set
            {
                m_bAllowExtended = value;
            }
        }

        public E_OutputMode OutputMode
        {
            get
            {
                return m_OutputMode;
            }
            set
            {
                m_OutputMode = value;
                // XML output turns Silent on so that the plain-text row-count trailers stay out of
                // the XML document. Setting Silent to false afterwards undoes this, because this
                // setter is the only place that ties the two together.
                if (value == E_OutputMode.OutputXML)
                {
                    m_bSilent = true;
                }
            }
        }

        /// <summary>
        /// Skips the header pass in both reader routines. Under XmlStyle 2 that pass is also what
        /// records the element names used for each item.
        /// </summary>
        public bool NoHeader
        {
            get
            {
                return m_bNoHeader;
            }
            set
            {
                m_bNoHeader = value;
            }
        }

        /// <summary>
        /// Routes every statement through Preprocess before it is classified and executed.
        /// </summary>
        public bool PrepOn
        {
            get
            {
                return m_bPrepOn;
            }
            set
            {
                m_bPrepOn = value;
            }
        }

        /// <summary>
        /// Makes ExecuteSQL call Flush after every statement, which closes and reopens the
        /// connections each time.
        /// </summary>
        public bool AutoFlush
        {
            get
            {
                return m_bAutoFlush;
            }
            set
            {
                m_bAutoFlush = value;
            }
        }

        /// <summary>
        /// A .NET custom format string applied to date columns. The default uses hh, the 12-hour
        /// clock, so tt adds the AM/PM designator to tell morning from afternoon.
        /// </summary>
        public string DateFormat
        {
            get
            {
                return m_sDateFormat;
            }
            set
            {
                m_sDateFormat = value;
            }
        }

        public string TrueString
        {
            get
            {
                return m_sTrueString;
            }
            set
            {
                m_sTrueString = value;
            }
        }

        /// <summary>
        /// BinPrefix, BinType and BinOffset shape the files written for long binary columns. The
        /// file name is BinPrefix[row]Column.BinType, so with the defaults row 0 of a column named
        /// Photo goes to BinData[0]Photo.gif.
        /// </summary>
        public string BinPrefix
        {
            get
            {
                return m_sBinPrefix;
            }
            set
            {
                m_sBinPrefix = value;
            }
        }

        public string BinType
        {
            get
            {
                return m_sBinType;
            }
            set
            {
                m_sBinType = value;
            }
        }

        /// <summary>
        /// Number of leading bytes dropped from every long binary value before it is written to its
        /// file.
        /// </summary>
        public int BinOffset
        {
            get
            {
                return m_nBinOffset;
            }
            set
            {
                m_nBinOffset = value;
            }
        }

        public string FalseString
        {
            get
            {
                return m_sFalseString;
            }
            set
            {
                m_sFalseString = value;
            }
        }

        /// <summary>
        /// Quote and Sep apply only to CSV output. Quote serves both as the doubled escape and as
        /// the field wrapper, and both are used as whole strings, so either may be longer than one
        /// character.
        /// </summary>
        public string Quote
        {
            get
            {
                return m_sQuote;
            }
            set
            {
                m_sQuote = value;
            }
        }

        public string Sep
        {
            get
            {
                return m_sSep;
            }
            set
            {
                m_sSep = value;
            }
        }

        /// <summary>
        /// A value of 2 names each item element after its column header, with spaces turned into
        /// underscores. Any other value gives indexed column and item elements.
        /// </summary>
        public int XmlStyle
        {
            get
            {
                return m_nXmlStyle;
            }
            set
            {
                m_nXmlStyle = value;
            }
        }

        public string XmlRoot
        {
            get
            {
                return m_sXmlRoot;
            }
            set
            {
                m_sXmlRoot = value;
            }
        }

        public string XmlRow
        {
            get
            {
                return m_sXmlRow;
            }
            set
            {
                m_sXmlRow = value;
            }
        }

        public string XmlItem
        {
            get
            {
                return m_sXmlItem;
            }
            set
            {
                m_sXmlItem = value;
            }
        }

        /// <summary>
        /// Used as the encoding name written into the XML declaration and to pick the Encoding for
        /// the output file, so it must be a name that Encoding.GetEncoding accepts.
        /// </summary>
        public string OutputEncoding
        {
            get
            {
                return m_sOutputEncoding;
            }
            set
            {
                m_sOutputEncoding = value;
            }
        }

        /// <summary>
        /// When empty, results are returned from ExecuteSQL. Otherwise each statement's output is
        /// written to this path and only a character count is returned.
        /// </summary>
        public string OutputFile
        {
            get
            {
                return m_sOutputFile;
            }
            set
            {
                m_sOutputFile = value;
            }
        }

        //---------------------------------------------------
        // Method to clear the results buffer before building a new one
        //---------------------------------------------------
        private void ClearResultsBuffer()
        {
            m_ResultBuffer = "";
            // Dropping the names means XmlStyle 2 element names never carry over from one
            // statement to the next. InitResultsBuffer creates a fresh array sized for the new
            // result.
            m_sFieldName = null;
        }

        //---------------------------------------------------
        // Method to initialize the results buffer before building a new one
        //---------------------------------------------------
        private void InitResultsBuffer(int nFields)
        {
            if (m_OutputMode == E_OutputMode.OutputXML)
            {
                // The declaration names the same OutputEncoding that ExecuteSQL uses when writing
                // the file. The root element is opened here and closed in EndResultsBuffer.
                m_ResultBuffer = "<?xml version=\"1.0\" encoding=\"" + m_sOutputEncoding + "\" ?>\r\n<" + m_sXmlRoot + ">\r\n";
            }
            // One slot per column, indexed by column position in AddResultField and filled only by
            // the XmlStyle 2 header pass.
            m_sFieldName = new string[nFields];
        }
        //---------------------------------------------------
        // Method to close up the results buffer when done building it
        //---------------------------------------------------
        private void EndResultsBuffer()
        {
            if (m_OutputMode == E_OutputMode.OutputXML)
            {
                // The reader routines add their row-count trailer before calling this method, so
                // in XML mode that trailer would fall inside the root element unless Silent is on.
                m_ResultBuffer = m_ResultBuffer + "</" + m_sXmlRoot + ">\r\n";
            }
        }

        //---------------------------------------------------
        // Method to output a field separator to results buffer according to mode
        //---------------------------------------------------
        private void AddResultSeparator()
        {
            // Called only between fields, never after the last one. In XML mode each element
            // already ends its own line, so the CRLF added here puts an extra line break between
            // elements.
            switch (m_OutputMode)
            {
                case E_OutputMode.OutputCSV:
                    m_ResultBuffer += m_sSep;
                    break;
                case E_OutputMode.OutputTSV:
                    m_ResultBuffer += "\t";
                    break;
                case E_OutputMode.OutputXML:
                    m_ResultBuffer += "\r\n";
                    break;
            }
        }

        //---------------------------------------------------
        // Method to output the result buffer line terminator
        //---------------------------------------------------
        private void EndResultLine()
        {
            // Used after the header and after each SHOW line. Unlike EndResultRow, it adds no XML
            // closing tag.
            m_ResultBuffer += "\r\n";
        }

        //---------------------------------------------------
        // Method to output the result buffer row beginning according to mode
        //---------------------------------------------------
        private void StartResultRow() // outputs a row beginning
        {
            if (m_OutputMode == E_OutputMode.OutputXML)
            {
                // Each data row becomes an element named by XmlRow that wraps its field elements.
                // The header pass gets no such wrapper.
                m_ResultBuffer = m_ResultBuffer + "<" + m_sXmlRow + ">\r\n";
            }
        }

        //---------------------------------------------------
        // Method to output the result buffer row terminator according to mode
        //---------------------------------------------------
        private void EndResultRow() // outputs a row ending
        {
            if (m_OutputMode == E_OutputMode.OutputXML)
            {
                m_ResultBuffer = m_ResultBuffer + "</" + m_sXmlRow + ">\r\n";
            }
            else
            {
                // CSV and TSV rows end with CRLF.
                m_ResultBuffer += "\r\n";
            }
        }

        //---------------------------------------------------
        // Method to add a literal string into the results buffer
        //---------------------------------------------------
        private void AddResultString(string sText)
        {
            m_ResultBuffer += sText;
        }
        /// <summary>
        /// Per-column element names for XmlStyle 2. ClearResultsBuffer sets the array to null
        /// between statements, and InitResultsBuffer sizes it from the reader's field count.
        /// </summary>
        string[] m_sFieldName;
        //---------------------------------------------------
        // Method to format a field value in the result/output buffer
        // Applies all necessary treatment according to mode, esc characters
        //---------------------------------------------------
        private void AddResultField(string sFieldType, int nIndex, string sText)
        {
            // sFieldType is 'column' for header names and 'item' for data values. Only CSV escapes
            // separators; TSV values pass through unchanged, and XML values get only the markup
            // escaping of MakeXmlText.
            string sOutput = sText;
            switch (m_OutputMode)
            {
                case E_OutputMode.OutputCSV:// if need be, change all " to "" + enclose in 
                    // CSV escaping doubles every quote, and wraps the field in quotes when it
                    // contains the separator, a quote or a line break.
                    if (sOutput.IndexOf(m_sQuote) >= 0)
                    {
                        // With the default quote, the value say "hi", ok first becomes say ""hi"",
                        // ok here, and the next step wraps it in quotes.
                        sOutput = sOutput.Replace(m_sQuote, (m_sQuote + m_sQuote));
                    }
                    // The quote test runs on the already doubled text, so any value that contained
                    // a quote is always wrapped, because doubled quotes only have meaning inside a
                    // quoted field.
                    if (sOutput.IndexOf(m_sSep) >= 0 || sOutput.IndexOf(m_sQuote) >= 0 || sOutput.IndexOfAny(new char[] { '\r', '\n' }) >= 0)
                    {
                        sOutput = m_sQuote + sOutput + m_sQuote;
                    }
                    break;
            }
            if (m_OutputMode == E_OutputMode.OutputXML)
            {
                switch (m_nXmlStyle)
                {
                    default:
                        // Any XmlStyle other than 2 gives <column index="n"> elements, and items
                        // as elements named by XmlItem (default <item index="n">).
                        string sTag = (sFieldType == "item") ? m_sXmlItem : sFieldType;
                        // The index is the zero-based column position. For example, the third
                        // column's value x becomes <item index="2">x</item> with the default
                        // XmlItem, and its header becomes a column element with the same index.
                        m_ResultBuffer = m_ResultBuffer + "<" + sTag + " index=\"" + nIndex.ToString() + "\">" + MakeXmlText(sOutput) + "</" + sTag + ">\r\n";
                        break;
                    case 2:
                        if (sFieldType == "column")
                        {
                            // Header names are only recorded, not written, so style 2 emits no
                            // header elements. For example, Unit Price is stored as Unit_Price.
                            m_sFieldName[nIndex] = MakeQnameText(sOutput);
                        }
                        else
                        {
                            // The element name is the one recorded for this column position, so
                            // the header pass for the same statement must already have run.
                            m_ResultBuffer = m_ResultBuffer + "<" + m_sFieldName[nIndex] + ">" + MakeXmlText(sOutput) + "</" + m_sFieldName[nIndex] + ">\r\n";
                        }
                        break;
                }
            }
            else
            {
                m_ResultBuffer += sOutput;
            }
        }

        //---------------------------------------------------
        // Method to escape text for use as XML content
        //---------------------------------------------------
        private string MakeXmlText(string sText)
        {
            // Ampersands are replaced first so that the & in the &lt; and &gt; entities added
            // afterwards is not escaped a second time. For example, a<b&c becomes a&lt;b&amp;c.
            // Quotes are left as they are because the text only goes into element content.
            return sText.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        //---------------------------------------------------
        // Method to turn text into a name usable as XML element name
        //---------------------------------------------------
        private string MakeQnameText(string sText)
        {
            // Only spaces are changed; every other character passes into the element name as it
            // is.
            return sText.Replace(" ", "_");
        }

        //---------------------------------------------------
        // Create a connect string for a file (database, workbook) by 
        // enveloping it around with the proper connector code 
        // depending on the Excel/Access and ODBC/oledb mode.
        //---------------------------------------------------
        public static string File2Connect(string sFile, bool bODBC)
        {
            string sResult = "";
            // The ODBC form names the Access driver with the file as Dbq and an empty user id and
            // password. The OLE DB form uses the Jet 4.0 provider with the file as Data Source.
            if (bODBC)
            {
                System.Data.Odbc.OdbcConnectionStringBuilder ocsb = new OdbcConnectionStringBuilder();
                ocsb.ConnectionString = "Dbq=" + sFile;
                ocsb.Add("Provider", "MSDASQL");
                ocsb.Add("Driver", "{Microsoft Access Driver (*.mdb)}");
                ocsb.Add("Uid", "");
                ocsb.Add("Pwd", "");
                sResult = ocsb.ConnectionString;
            }
            else
            {
                System.Data.OleDb.OleDbConnectionStringBuilder odsb = new OleDbConnectionStringBuilder();
                odsb.ConnectionString = "Data Source=" + sFile;
                odsb.Add("Provider", "Microsoft.Jet.Oledb.4.0");
                // The extension test is case-insensitive through ToUpper, so Book.xls and BOOK.XLS
                // both get the Excel 5.0 extended property. Any other file is opened as a Jet
                // database.
                if (sFile.ToUpper().EndsWith(".XLS"))
                {
                    odsb.Add("Extended Properties", "Excel 5.0");
                }
                sResult = odsb.ConnectionString;
            }
            return sResult;
        }
        //---------------------------------------------------
        // Method to create a NEW ACCESS DATABASE FILE
        //---------------------------------------------------
        public string NewDB(string connectStr)
        {
            string sResult = "";
            try
            {
                // ADOX Catalog.Create builds a new database file from the connection string. Any
                // failure is rethrown as an ApplicationException whose message carries the
                // connection string and the original message.
                var cat = new ADOX.Catalog();
                cat.Create(connectStr);
                sResult = "Database " + connectStr + " Created Successfully";
                cat = null;
            }
            catch (System.Exception e)
            {
                throw new ApplicationException("Database " + connectStr + " could not be created " + e.Message);
            }
            return sResult;
        }
        //---------------------------------------------------
        // Method to open database (Access) or workbook (Excel) 
        //---------------------------------------------------
        public string Open(string connectStr, bool createBool)
        {
            string sResult = "";
            // Kept so that the ADODB connection below can be opened with the same string.
            m_sConnString = connectStr;
            try
            {
                // With createBool set, the database is created first and the creation message is
                // returned instead of the 'Using Existing' text.
                if (createBool)
                {
                    sResult = NewDB(connectStr);
                }
                else
                {
                    sResult = "Using Existing Database " + connectStr;
                }
                // Only one of the two ADO.NET connection fields is set, chosen by UseOdbc. Close
                // and Flush choose the same way, so UseOdbc must not change before Close.
                if (UseOdbc)
                {
                    m_conOdbc = new OdbcConnection(connectStr);
                    m_conOdbc.Open();
                }
                else
                {
                    m_conOleDb = new OleDbConnection(connectStr);
                    m_conOleDb.Open();
                }
                if (AllowExtended)
                {
                    // This ADODB connection is separate from the ADO.NET one. It serves the ADOX
                    // catalog in DoExtendedSQL and the recordset in ALTER TABLEFIELD.
                    m_conAdoDb = new ADODB.Connection();
                    m_conAdoDb.Open(m_sConnString, "", "", 0);
                }
            }
            catch (System.Exception e)
            {
                // A failure while creating the file or opening any of the connections surfaces as
                // a single ApplicationException that names the connection string.
                throw new ApplicationException("Could not open connection to '" + connectStr + "': " + e.Message);
            }
            return sResult;
        }
        //---------------------------------------------------
        // Method to test whether an SQL command is an extended SQL command
        //---------------------------------------------------
        public bool IsExtendedSQL(string sql)
        {
            var sSQL = sql;
            // Expects a non-empty string because it indexes the last character; ExecuteSQL only
            // calls it for statements that are not blank. The semicolon is added because both
            // patterns require one, while the last statement of a batch may lack it.
            if (sSQL[sSQL.Length - 1] != ';')
            {
                sSQL += ";";
            }
            // The trailing (.*) runs without the Singleline option, so it cannot cross a line
            // break. A statement's body and its closing semicolon must therefore be on one line
            // for the statement to be recognised.
            var r = new Regex(c_sExtendedSQLPattern, RegexOptions.IgnoreCase);
            if (r.IsMatch(sSQL))
            {
                var re = new Regex(c_sCreateTableSQLPattern, RegexOptions.IgnoreCase);
                // CREATE and ALTER of TABLE or VIEW also match the extended pattern, but they are
                // excluded here so they go to the database as ordinary SQL. TABLEFIELD is not
                // caught by this check, because the pattern needs whitespace right after TABLE.
                return !re.IsMatch(sSQL);
            }
            else
            {
                return false;
            }
        }
        //---------------------------------------------------
        // Utility Method to turn a term into a name by remove [] delimiters
        //---------------------------------------------------
        private string GetDelimitedName(string sTerm)
        {
            // Removes every bracket, so [Order Details] becomes Order Details and a bare name
            // passes through unchanged.
            return sTerm.Replace("[", "").Replace("]", "");
        }
        //---------------------------------------------------
        // Method to handle Extended SQL statements for DB management
        // This method assumes that IsExtendedSQL(sql) returned TRUE
        //---------------------------------------------------
        public void DoExtendedSQL(string sql)
        {
            // start by clearing results buffer (in case statement displays stuff)
            Regex res;
            MatchCollection matchColl;
            string sName;
            string sType;
            string sCommand;
            string sTable;
            string sProperty;
            string sConn;
            ADOX.Table newAdoTable;
            string sValue;

            // Output is written with AddResultString and EndResultLine only, without
            // InitResultsBuffer, so SHOW listings and status messages are plain lines in every
            // output mode.
            ClearResultsBuffer();
            var sSQL = sql;
            if (sSQL[sSQL.Length - 1] != ';')
            {
                sSQL += ";";
            }
            res = new Regex(c_sExtendedSQLPattern, RegexOptions.IgnoreCase);
            matchColl = res.Matches(sSQL);
            // At this point there should be one Match: IsExtendedSQL ensures this
            if (matchColl.Count == 1)
            {
                var m = matchColl[0];
                // We know match is composed of subgroups 1,2 OR 3,4,5,6,7
                int n = (m.Groups[1].Length == 0) ? 3 : 1;
                sCommand = m.Groups[n + 0].Value.ToUpper();
                sType = m.Groups[n + 1].Value.ToUpper();
                sName = GetDelimitedName(m.Groups[n + 2].Value);

                // The catalog is created anew for each statement and works through the ADODB
                // connection that Open made when AllowExtended was set.
                var catalog = new ADOX.Catalog();
                catalog.ActiveConnection = m_conAdoDb;

                switch (sCommand)
                {

                    //------------------------------------------------
                    // SHOW Statements Pattern: ^\s*(U:SHOW)\s+(U:TABLES|U:VIEWS|U:PROCEDURES)\s*; 
                    //------------------------------------------------
                    case "SHOW": // SHOW TABLES, SHOW VIEWS, SHOW PROCEDURES
                        switch (sType)
                        {

                            //------------------------------------------------
                            // SHOW TABLES; Statements: Pattern: ^\s*(U:SHOW)\s+(U:TABLES)\s*; 
                            //------------------------------------------------
                            case "TABLES":
                            case "LINKEDTABLES":
                                // TABLES lists every entry of the catalog's Tables collection
                                // whatever its type, while LINKEDTABLES lists only entries whose
                                // Type is LINK.
                                foreach (ADOX.Table table in catalog.Tables)
                                {
                                    if (sType == "TABLES")
                                    {
                                        AddResultString(table.Name);
                                        EndResultLine();
                                    }
                                    else if (table.Type == "LINK")
                                    {
                                        // Each link is printed as an ALTER LINKEDTABLE statement,
                                        // the same form this method accepts, so the listing can be
                                        // run again to restore link connection strings. The
                                        // provider string is used when it is non-empty, otherwise
                                        // the datasource.
                                        sCommand = "ALTER LINKEDTABLE [{TABLE}] WITH {TYPE} '{CONN}';";
                                        sCommand = sCommand.Replace("{TABLE}", table.Name).Replace("{RMTTABLE}", table.Properties["Jet OLEDB:Remote Table Name"].Value.ToString());
                                        if (table.Properties["Jet OLEDB:Link Provider String"].Value.ToString() != "")
                                        {
                                            sCommand = sCommand.Replace("{TYPE}", "PROVIDER").Replace("{CONN}", table.Properties["Jet OLEDB:Link Provider String"].Value.ToString());
                                        }
                                        else
                                        {
                                            sCommand = sCommand.Replace("{TYPE}", "DATASOURCE").Replace("{CONN}", table.Properties["Jet OLEDB:Link Datasource"].Value.ToString());
                                        }
                                        AddResultString(sCommand);
                                        EndResultLine();
                                    }
                                }
                                break;

                            //------------------------------------------------
                            // SHOW VIEWS; Statements
                            //------------------------------------------------
                            case "VIEWS":
                                foreach (ADOX.View view in catalog.Views)
                                {
                                    // The view's stored command text is printed on the line after
                                    // a CREATE VIEW header.
                                    var Cmd = (ADODB.Command)view.Command;
                                    AddResultString("CREATE VIEW [" + view.Name + "] AS");
                                    EndResultLine();
                                    AddResultString(Cmd.CommandText);
                                    EndResultLine();
                                }
                                break;

                            //------------------------------------------------
                            // SHOW PROCEDURES; Statements
                            //------------------------------------------------
                            case "PROCEDURES":
                                foreach (ADOX.Procedure proc in catalog.Procedures)
                                {
                                    var Cmd = (ADODB.Command)proc.Command;
                                    AddResultString("CREATE PROCEDURE [" + proc.Name + "]");
                                    EndResultLine();
                                    // The parameter block is printed only when the command has
                                    // parameters, with one p.ToString() per line between the
                                    // parentheses.
                                    if (Cmd.Parameters.Count > 0)
                                    {
                                        AddResultString("(");
                                        EndResultLine();
                                        foreach (ADODB.Parameter p in Cmd.Parameters)
                                        {
                                            AddResultString(p.ToString());
                                            EndResultLine();
                                        }
                                        AddResultString(")");
                                        EndResultLine();
                                    }
                                    AddResultString("AS");
                                    EndResultLine();
                                    AddResultString(Cmd.CommandText);
                                    EndResultLine();
                                }

                                break;
                            default:
                                throw new ConstraintException("Attempt to execute non-conforming extended SQL '" + sql + "'");
                        }
                        break;

                    //------------------------------------------------
                    // CREATE Statements Pattern: ^\s*(U:CREATE|U:ALTER)\s+(U:TABLE|U:VIEW|U:PROCEDURE)\s+(Name)\s+(U:AS\s+)*(.*); 
                    //------------------------------------------------
                    case "CREATE": // CREATE TABLE, CREATE VIEW, CREATE PROCEDURE, create property of table
                        // The body after the name becomes the new command's text. For example,
                        // CREATE PROCEDURE P AS SELECT * FROM T; appends P with the text SELECT *
                        // FROM T.
                        if (sType == "VIEW" || sType == "PROCEDURE")
                        {
                            // sType = view or procedure
                            // sName = name
                            // sCommand = SQL command text
                            var newCmd = new ADODB.Command();
                            newCmd.CommandText = m.Groups[n + 4].Value;
                            if (sType == "VIEW")
                            {
                                catalog.Views.Append(sName, newCmd);
                            }
                            else if (sType == "PROCEDURE")
                            {
                                catalog.Procedures.Append(sName, newCmd);
                            }
                            else
                            {
                                throw new ConstraintException("Attempt to execute non-conforming extended SQL '" + sql + "'");
                            }
                            AddResultString(sType + " " + sName + " created");
                            break;
                        }
                        else if (sType == "LINKEDTABLE")
                        {
                            // sType = linkedtable
                            // sName = name
                            // sCommand = SQL command text
                            if (!InADOTableCollection(catalog.Tables, sName))
                            {
                                // The body must read FOR remote WITH DATASOURCE or PROVIDER
                                // 'conn'. For example, CREATE LINKEDTABLE L AS FOR [Remote T] WITH
                                // PROVIDER 'x'; links L to Remote T. If the name already exists,
                                // nothing is created and a failure line is output instead of
                                // throwing.
                                var res1 = new Regex(c_sLinkedTableCreateSQLPattern, RegexOptions.IgnoreCase);
                                var matchColl1 = res1.Matches(m.Groups[n + 4].Value);
                                if (matchColl1.Count == 1)
                                {
                                    var m1 = matchColl1[0];
                                    sTable = GetDelimitedName(m1.Groups[2].Value);
                                    sType = m1.Groups[3].Value.ToUpper();
                                    sConn = m1.Groups[4].Value;
                                    newAdoTable = new ADOX.Table();
                                    newAdoTable.Name = sName;
                                    // ParentCatalog is set before the Jet-specific properties are
                                    // touched, because ADOX reaches provider-specific table
                                    // properties through the parent catalog.
                                    newAdoTable.ParentCatalog = catalog;
                                    // We set the connection string and the underlying table name,
                                    // and we need to set the Jet OLEDB:Create Link property
                                    newAdoTable.Properties["Jet OLEDB:Create Link"].Value = true;
                                    if (sType == "DATASOURCE")
                                    {
                                        newAdoTable.Properties["Jet OLEDB:Link Datasource"].Value = sConn;
                                    }
                                    else
                                    {
                                        newAdoTable.Properties["Jet OLEDB:Link Provider String"].Value = sConn;
                                    }
                                    newAdoTable.Properties["Jet OLEDB:Remote Table Name"].Value = sTable;
                                    // The rest (datatype, length, primary key, etc...) is retrieved from the given
                                    // Connection String / Object Name by the Jet OLEDB driver itself
                                    catalog.Tables.Append(newAdoTable);
                                }
                                else
                                {
                                    throw new ConstraintException("Attempt to execute non-conforming extended SQL '" + m.Groups[n + 4].Value + "'");
                                }
                            }
                            else
                            {
                                // The name check ignores case. An existing table is reported in
                                // the output rather than thrown, so the rest of the batch still
                                // runs.
                                AddResultString("Table " + sName + " already exists: " + sql + " failed!");
                            }
                            break;
                        }
                        else
                        {
                            throw new ConstraintException("Attempt to execute non-conforming extended SQL '" + sql + "'");
                        }

                    //------------------------------------------------
                    // ALTER Statements Pattern: ^\s*(U:CREATE|U:ALTER)\s+(U:TABLE|U:VIEW|U:PROCEDURE)\s+(Name)\s+(U:AS\s+)*(.*); 
                    //------------------------------------------------
                    case "ALTER": // ALTER TABLE, ALTER VIEW, ALTER PROCEDURE,
                        // The VIEW and PROCEDURE branches both look the object up by name. A name
                        // that is not in the catalog makes the lookup throw, and ExecuteSQL
                        // reports that as a failed command.
                        if (sType == "VIEW" || sType == "PROCEDURE")
                        {
                            // sType = view or procedure
                            // sName = name
                            // sCommand = SQL command text
                            ADODB.Command updCmd;
                            if (sType == "VIEW")
                            {
                                updCmd = (ADODB.Command)catalog.Views[sName].Command;
                            }
                            else
                            {
                                updCmd = (ADODB.Command)catalog.Procedures[sName].Command;
                            }
                            updCmd.CommandText = m.Groups[n + 4].Value; // creates SQL text for new object
                            if (sType == "VIEW")
                            {
                                // The edited command is assigned back to the catalog object so
                                // that the new text is stored.
                                catalog.Views[sName].Command = updCmd;
                            }
                            else
                            {
                                catalog.Procedures[sName].Command = updCmd;
                            }
                            AddResultString(sType + " " + sName + " updated");
                            break;
                        }
                        else if (sType == "PROPERTYOFTABLE")
                        {
                            // sType = PROPERTYOFTABLE
                            // sName = The object name that we are altering
                            // sCommand = SQL command text
                            if (InADOTableCollection(catalog.Tables, sName))
                            {
                                // The body must be SET Property = value, where the value is either
                                // a quoted string or an optionally signed decimal, for example SET
                                // Description = 'Orders' or SET Width = -1.5.
                                var res1 = new Regex(c_sPropertyOfTableSQLPattern, RegexOptions.IgnoreCase);
                                var matchColl1 = res1.Matches(m.Groups[n + 4].Value);
                                if (matchColl1.Count == 1)
                                {
                                    var m1 = matchColl1[0];
                                    sProperty = GetDelimitedName(m1.Groups[2].Value);
                                    // A quoted value is stored without its quotes.
                                    sValue = m1.Groups[3].Value;
                                    if (sValue.StartsWith("'"))
                                    {
                                        // Strips one character from each end; the pattern
                                        // guarantees a closing quote whenever the value starts
                                        // with one, so 'Orders' gives Orders. Numeric values are
                                        // stored as their text.
                                        sValue = sValue.Substring(1, sValue.Length - 2);
                                    }
                                    // Only properties that already exist are set. An unknown name,
                                    // matched without regard to case, is reported in the output
                                    // instead of throwing.
                                    if (InADOPropCollection(catalog.Tables[sName].Properties, sProperty))
                                    {
                                        catalog.Tables[sName].Properties[sProperty].Value = sValue;
                                    }
                                    else
                                    {
                                        AddResultString("Property of Table " + sName + " not found: " + m.Groups[n + 4].Value + " failed!");
                                    }
                                }
                                else
                                {
                                    throw new ConstraintException("Attempt to execute non-conforming extended SQL '" + m.Groups[n + 4].Value + "'");
                                }
                            }
                            else
                            {
                                AddResultString("Table " + sName + " not found: " + sql + " failed!");
                            }
                            break;
                        }
                        else if (sType == "PROPERTYOFFIELDIN")
                        {
                            // Alter Property of field in table: Pattern: ^\s*(U:SET)\s+(Name)\s*\=\s*(Value)\s+(FOR)\s+(Name)\s*$  
                            // sType = PROPERTYOFFIELDIN
                            // sName = The object name that we are altering
                            // sColumn = the column whose property is set
                            if (InADOTableCollection(catalog.Tables, sName))
                            {
                                // The body must be SET Property = value FOR Column, for example
                                // SET Description = 'Net price' FOR [Unit Price]. The table is the
                                // statement's name and the column follows FOR.
                                var res1 = new Regex(c_sPropertyOfFieldInSQLPattern, RegexOptions.IgnoreCase);
                                var matchColl1 = res1.Matches(m.Groups[n + 4].Value);
                                if (matchColl1.Count == 1)
                                {
                                    var m1 = matchColl1[0];
                                    var sColumn = GetDelimitedName(m1.Groups[4].Value);
                                    sProperty = GetDelimitedName(m1.Groups[2].Value);
                                    sValue = m1.Groups[3].Value;
                                    if (sValue.StartsWith("'"))
                                    {
                                        sValue = sValue.Substring(1, sValue.Length - 2);
                                    }
                                    // The column is checked first and then the property, and each
                                    // missing one gives its own failure line rather than an
                                    // exception.
                                    if (InADOColumnsCollection(catalog.Tables[sName].Columns, sColumn))
                                    {
                                        if (InADOPropCollection(catalog.Tables[sName].Columns[sColumn].Properties, sProperty))
                                        {
                                            catalog.Tables[sName].Columns[sColumn].Properties[sProperty].Value = sValue;
                                        }
                                        else
                                        {
                                            AddResultString("Column [" + sColumn + "] in Table [" + sName + "] does not have Property [" + sProperty + "]: " + m.Groups[n + 4].Value + " failed!");
                                        }
                                    }
                                    else
                                    {
                                        AddResultString("Column [" + sColumn + "] not in Table [" + sName + "]: " + m.Groups[n + 4].Value + " failed!");
                                    }
                                }
                                else
                                {
                                    throw new ConstraintException("Attempt to execute non-conforming extended SQL '" + m.Groups[n + 4].Value + "'");
                                }
                            }
                            else
                            {
                                AddResultString("Table " + sName + " not found: " + sql + " failed!");
                            }
                            break;
                        }
                        else if (sType == "LINKEDTABLE")
                        {
                            // sType = linkedtable
                            // sName = name
                            // sCommand = SQL command text
                            if (InADOTableCollection(catalog.Tables, sName) && catalog.Tables[sName].Type == "LINK")
                            {
                                // Only existing tables of type LINK are altered. The body is just
                                // WITH DATASOURCE or PROVIDER 'conn', the form that SHOW
                                // LINKEDTABLES prints, and only the named one of the two
                                // connection properties is changed.
                                var res1 = new Regex(c_sLinkedTableAlterSQLPattern, RegexOptions.IgnoreCase);
                                var matchColl1 = res1.Matches(m.Groups[n + 4].Value);
                                if (matchColl1.Count == 1)
                                {
                                    var m1 = matchColl1[0];
                                    sType = m1.Groups[1].Value.ToUpper();
                                    sValue = m1.Groups[2].Value;
                                    ADOX.Table altAdoTable;
                                    altAdoTable = catalog.Tables[sName];

                                    if (sType == "DATASOURCE")
                                    {
                                        altAdoTable.Properties["Jet OLEDB:Link Datasource"].Value = sValue;
                                    }
                                    else
                                    {
                                        altAdoTable.Properties["Jet OLEDB:Link Provider String"].Value = sValue;
                                    }
                                    AddResultString("Linked Table " + sName + " updated.");
                                }
                                else
                                {
                                    throw new ConstraintException("Attempt to execute non-conforming extended SQL '" + m.Groups[n + 4].Value + "'");
                                }
                            }
                            else
                            {
                                AddResultString("Table " + sName + " not found: " + sql + " failed!");
                            }
                            break;
                        }
                        else if (sType == "TABLEFIELD")
                        {
                            // sType = tablefield
                            // sName = name
                            // sCommand = whole command string
                            if (InADOTableCollection(catalog.Tables, sName))
                            {
                                // The body must be SET Field = FILE 'path' WHERE {condition}, for
                                // example SET Notes = FILE 'notes.txt' WHERE {ID=3}. The path
                                // cannot contain an apostrophe and the condition cannot contain a
                                // closing brace.
                                var res1 = new Regex(c_sTablefieldPattern, RegexOptions.IgnoreCase);
                                var matchColl1 = res1.Matches(m.Groups[n + 4].Value);
                                if (matchColl1.Count == 1)
                                {
                                    var m1 = matchColl1[0];
                                    string sField;
                                    sField = GetDelimitedName(m1.Groups[2].Value);
                                    string sFile;
                                    sFile = m1.Groups[3].Value;
                                    string sKey;
                                    sKey = m1.Groups[4].Value;
                                    if (InADOColumnsCollection(catalog.Tables[sName].Columns, sField))
                                    {
                                        string sData;
                                        // The file's text as it is, line ends included.
                                        sData = ReadFileText(sFile);
                                        var rs = new ADODB.Recordset();
                                        // The braced condition is inserted into the WHERE clause
                                        // as written. Update then writes the file text into the
                                        // field of the record the recordset is positioned on after
                                        // opening, which is the first match.
                                        rs.Open("SELECT [" + sField + "] FROM [" + sName + "] WHERE " + sKey, m_conAdoDb, ADODB.CursorTypeEnum.adOpenDynamic, ADODB.LockTypeEnum.adLockPessimistic, -1);
                                        try
                                        {
                                            rs.Update(sField, sData);
                                        }
                                        finally
                                        {
                                            // The recordset is closed even when Update throws, and
                                            // the exception still reaches ExecuteSQL.
                                            rs.Close();
                                        }
                                    }
                                    else
                                    {
                                        AddResultString("Column [" + sField + "] not in Table [" + sName + "]: " + m.Groups[n + 4].Value + " failed!");
                                    }
                                }
                                else
                                {
                                    throw new ConstraintException("Attempt to execute non-conforming extended SQL '" + m.Groups[n + 4].Value + "'");
                                }
                            }
                            else
                            {
                                AddResultString("Table " + sName + " not found: " + sql + " failed!");
                            }
                            break;
                        }
                        else
                        {
                            throw new ConstraintException("Attempt to execute non-conforming extended SQL '" + sql + "'");
                        }

                    //------------------------------------------------
                    // DROP Statements Pattern: ^\s*(U:DROP)\s+(U:TABLE|U:VIEW|U:PROCEDURE)\s+(Name)\s+(U:AS\s+)*(.*); 
                    //------------------------------------------------
                    case "DROP": // DROP TABLE, DROP VIEW, DROP PROCEDURE
                        bool bExists;
                        // The body after the name must be exactly IF EXISTS in any case, as in
                        // DROP VIEW V IF EXISTS;. Without it, Delete is called at once and a
                        // missing object throws; with it, a missing object only changes the status
                        // to not found.
                        bExists = (m.Groups[n + 4].Value.ToUpper() == "IF EXISTS");
                        string sStatus;
                        sStatus = " deleted."; // for no existence check and cases where resource exists
                        if (sType == "VIEW")
                        {
                            if (!bExists || InADOViewCollection(catalog.Views, sName))
                            {
                                catalog.Views.Delete(sName);
                            }
                            else
                            {
                                sStatus = " not found.";
                            }
                        }
                        else if (sType == "PROCEDURE")
                        {
                            if (!bExists || InADOProcCollection(catalog.Procedures, sName))
                            {
                                catalog.Procedures.Delete(sName);
                            }
                            else
                            {
                                sStatus = " not found.";
                            }
                        }
                        else if ((sType == "TABLE") || (sType == "LINKEDTABLE"))
                        {
                            // TABLE and LINKEDTABLE are dropped the same way, since both are
                            // entries of the Tables collection.
                            if (!bExists || InADOTableCollection(catalog.Tables, sName))
                            {
                                catalog.Tables.Delete(sName);
                            }
                            else
                            {
                                sStatus = " not found.";
                            }
                        }
                        else
                        {
                            throw new ConstraintException("Attempt to execute non-conforming extended SQL '" + sql + "'");
                        }
                        // sType is the uppercased keyword, so the result line reads, for example,
                        // PROCEDURE P deleted. or PROCEDURE P not found.
                        AddResultString(sType + " " + sName + sStatus);
                        break;
                    default:
                        throw new ConstraintException("Attempt to execute non-conforming extended SQL '" + sql + "'");
                }
            }
            else
            {
                // Reached when the pattern, anchored at the start, does not match.
                throw new ConstraintException("Attempt to execute non-conforming extended SQL '" + sql + "'");
            }
        }
        /// <summary>
        /// Scans the collection linearly and compares uppercased names, so lookups ignore case. The
        /// four methods below repeat the same scan for the other ADOX collection types.
        /// </summary>
        private bool InADOViewCollection(ADOX.Views col, string sName)
        {
            for (var i = 0; i <= col.Count - 1; i++)
            {
                if (col[i].Name.ToUpper() == sName.ToUpper())
                {
                    return true;
                }
            }
            return false;
        }

        private bool InADOProcCollection(ADOX.Procedures col, string sName)
        {
            for (var i = 0; i <= col.Count - 1; i++)
            {
                if (col[i].Name.ToUpper() == sName.ToUpper())
                {
                    return true;
                }
            }
            return false;
        }

        private bool InADOPropCollection(ADOX.Properties col, string sName)
        {
            for (var i = 0; i <= col.Count - 1; i++)
            {
                if (col[i].Name.ToUpper() == sName.ToUpper())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Called before table lookups, appends and alters, so that a missing or duplicate table
        /// becomes an output message instead of a catalog error.
        /// </summary>
        private bool InADOTableCollection(ADOX.Tables col, string sName)
        {
            for (var i = 0; i <= col.Count - 1; i++)
            {
                if (col[i].Name.ToUpper() == sName.ToUpper())
                {
                    return true;
                }
            }
            return false;
        }

        private bool InADOColumnsCollection(ADOX.Columns col, string sName)
        {
            for (var i = 0; i <= col.Count - 1; i++)
            {
                if (col[i].Name.ToUpper() == sName.ToUpper())
                {
                    return true;
                }
            }
            return false;
        }

        //---------------------------------------------------
        // Method to break out a full command as a statement
        // Set of rules:  
        // Ignore semicolon between double or single quotes
        //---------------------------------------------------
        private string GetNextStatement(string sqlCommands, ref int nPos)
        {
            var nStart = nPos;
            bool bDQuotes;
            bool bQuotes;
            bDQuotes = false;
            bQuotes = false;

            // Leading semicolons are skipped so that empty statements such as ;; produce nothing,
            // and nStart is then reset to the first character after them.
            while ((nPos < sqlCommands.Length) && (sqlCommands[nPos] == ';'))
            {
                nPos += 1;
            }
            nStart = nPos;

            // A semicolon ends a statement only outside single and double quotes. A quote of one
            // kind inside the other kind is ignored, so in 'it"s' the single-quote state stays on.
            // A doubled '' inside a literal toggles off and on again and leaves the state
            // unchanged.
            while ((nPos < sqlCommands.Length) && (bQuotes || bDQuotes || (sqlCommands[nPos] != ';')))
            {
                switch (sqlCommands[nPos])
                {
                    case '"':
                        if (bDQuotes)
                        {
                            bDQuotes = false;
                        }
                        else if (!bQuotes)
                        {
                            bDQuotes = true;
                        }
                        break;
                    case '\'':
                        if (bQuotes)
                        {
                            bQuotes = false;
                        }
                        else if (!bDQuotes)
                        {
                            bQuotes = true;
                        }
                        break;
                }
                nPos += 1;
            }
            // The terminating semicolon is consumed and kept in the returned text. For example,
            // INSERT INTO T VALUES ('a;b');SELECT 1 gives INSERT INTO T VALUES ('a;b'); and then
            // SELECT 1.
            if (nPos < sqlCommands.Length)
            {
                nPos += 1;
            }
            // Returns text from after the skipped leading semicolons; at end of input this is "".
            // Example: "a;;b" gives "a;" then "b".
            return sqlCommands.Substring(nStart, nPos - nStart);
        }
        //---------------------------------------------------
        // Method to execute an SQL command 
        //---------------------------------------------------
        public string ExecuteSQL(string sqlCommands)
        {
            int i;
            string sStatement;
            string sTotal;
            sTotal = "";
            i = 0;
            // i carries the scan position between calls, so each GetNextStatement call resumes
            // just after the previous statement.
            sStatement = GetNextStatement(sqlCommands, ref i);

            // Stops at the first empty or blank statement, which only happens at end of input
            // because leading semicolons are consumed.
            while (!string.IsNullOrWhiteSpace(sStatement))
            {
                try
                {
                    if (m_bPrepOn)
                    {
                        sStatement = Preprocess(sStatement);
                    }
                    
                    // Extended forms are tried only when AllowExtended is set. Everything else,
                    // including CREATE and ALTER of TABLE or VIEW, goes to the reader path for the
                    // active connection type.
                    if (m_bAllowExtended && IsExtendedSQL(sStatement))
                    {
                        // Forms that DoExtendedSQL cannot parse raise ConstraintException, which
                        // the catch below rewraps like any other error.
                        DoExtendedSQL(sStatement);
                    }
                    else if (UseOdbc)
                    {
                        ExecuteOdbcSQL(sStatement);
                    }
                    else
                    {
                        ExecuteOleDbSQL(sStatement);
                    }
                }
                catch (System.Exception E)
                {
                    // Any failure stops the batch, and the message carries the statement after
                    // preprocessing and the exception type. Statements before it have already run,
                    // but the text collected for them is not returned because the exception
                    // replaces the return value.
                    var sMsg = "Could not execute command '" + sStatement + "': error " + E.GetType().ToString() + " - " + E.Message;
                    throw new ApplicationException(sMsg);
                }
                // Flush runs after the statement has filled m_ResultBuffer. It only cycles the
                // connections and leaves the buffer untouched.
                if (m_bAutoFlush)
                {
                    Flush();
                }
                if (string.IsNullOrEmpty(m_sOutputFile))
                {
                    sTotal += m_ResultBuffer;
                }
                else
                {
                    // The first statement written to a file overwrites it; later ones are
                    // appended, so the file holds every statement's result.
                    StreamWriter w = new StreamWriter(m_sOutputFile, m_sOutputFile == m_sOutputFileWritten, System.Text.Encoding.GetEncoding(m_sOutputEncoding));
                    w.Write(m_ResultBuffer);
                    w.Close();
                    // The last file written is remembered across ExecuteSQL calls on this
                    // instance. Writing to A, then B, then A again therefore overwrites A on the
                    // third write, because only the most recent path is compared.
                    m_sOutputFileWritten = m_sOutputFile;
                    // Each statement adds its own count message, and the messages are concatenated
                    // with no separator between them.
                    sTotal = sTotal + m_ResultBuffer.Length.ToString() + " characters written to file '" + m_sOutputFile + "'";
                }
                sStatement = GetNextStatement(sqlCommands, ref i);
            }
            return sTotal;
        }
        private void ExecuteOleDbSQL(string sql)
        {
            // start by clearing results buffer
            ClearResultsBuffer();
            var cmd = new OleDbCommand(sql, m_conOleDb);
            // using disposes the reader when the method exits, even if a later step throws.
            using var reader = cmd.ExecuteReader();
            int i;
            // HasRows is false both for statements that return no rows, such as INSERT, and for
            // queries with an empty result. With EmitEmptyTable, both still get a header and
            // wrapper; otherwise both get the records-affected line, where ADO.NET reports -1 for
            // a SELECT.
            if (reader.HasRows || m_bEmitEmptyTable)
            {
                InitResultsBuffer(reader.FieldCount);

                // We need to output a new header for each individual command
                if (!m_bNoHeader)
                {
                    for (i = 0; i < reader.FieldCount; i++)
                    {
                        AddResultField("column", i, reader.GetName(i));
                        // Separators go only between fields, so a row with n fields gets n-1
                        // separators.
                        if (i < reader.FieldCount - 1)
                        {
                            AddResultSeparator();
                        }
                    }
                    EndResultLine();
                }

                int nRow = 0;
                while (reader.Read())
                {
                    StartResultRow();
                    for (i = 0; i < reader.FieldCount; i++)
                    {
                        var item = "";
                        // A NULL value stays an empty string, so it is output the same way as
                        // empty text.
                        if (!reader.IsDBNull(i))
                        {
                            // Matches the type name strings reported by the provider. Any type not
                            // listed is converted with ToString, which formats numbers using the
                            // current culture.
                            switch (reader.GetDataTypeName(i))
                            {
                                case "DBTYPE_DATE":
                                    item = reader.GetDateTime(i).ToString(m_sDateFormat);
                                    break;
                                case "DBTYPE_BOOL":
                                    item = reader.GetBoolean(i) ? m_sTrueString : m_sFalseString;
                                    break;
                                case "DBTYPE_LONGVARBINARY":
                                    {
                                        // Reads the whole binary field, sized by its length.
                                        var data = new byte[reader.GetBytes(i, 0, null, 0, 0)];
                                        long nBytes;
                                        nBytes = reader.GetBytes(i, 0, data, 0, data.Length);
                                        // The output shows the generated file name for this field,
                                        // not its bytes.
                                        item = m_sBinPrefix + "[" + nRow.ToString() + "]" + reader.GetName(i) + "." + m_sBinType;
                                        // File.Create overwrites an existing file. The row index
                                        // in the name keeps rows apart within one statement, but
                                        // the same row and column in a later statement reuse the
                                        // name. The path is relative unless BinPrefix holds a
                                        // directory.
                                        var f = File.Create(item);
                                        var w = new BinaryWriter(f);
                                        // Skips the first BinOffset (default 78) bytes; a value
                                        // no longer than the offset gives an empty file.
                                        if (nBytes > m_nBinOffset)
                                        {
                                            // For example, with the default offset a 1,078-byte
                                            // value writes bytes 78 to 1,077, which is 1,000 bytes
                                            // in all.
                                            w.Write(data, m_nBinOffset, (int)(nBytes - m_nBinOffset));
                                        }
                                        w.Close();
                                        f.Close();
                                        break;
                                    }
                                default:
                                    item = reader.GetValue(i).ToString();
                                    break;
                            }
                        }
                        AddResultField("item", i, item);
                        if (i < reader.FieldCount - 1)
                        {
                            AddResultSeparator();
                        }
                    }
                    EndResultRow();
                    // nRow counts data rows from 0; it numbers the binary files and gives the
                    // count in the trailer.
                    nRow += 1;
                }
                if (!m_bSilent)
                {
                    // Ends with \n alone, while rows end with \r\n, and it counts only the rows
                    // read for this statement.
                    AddResultString("[" + nRow + " row(s)]\n");
                }
                EndResultsBuffer();
            }
            else if (!m_bSilent)
            {
                AddResultString("[" + reader.RecordsAffected + " record(s) affected]\n");
            }
            reader.Close();
        }
        /// <summary>
        /// Follows ExecuteOleDbSQL step for step; only the connection, the command and reader
        /// types, and the type names tested differ.
        /// </summary>
        private void ExecuteOdbcSQL(string sql)
        {
            // start by clearing results buffer
            ClearResultsBuffer();
            var cmd = new OdbcCommand(sql, m_conOdbc);
            using var reader = cmd.ExecuteReader();
            int i;
            if (reader.HasRows || m_bEmitEmptyTable)
            {
                InitResultsBuffer(reader.FieldCount);

                // We need to output a new header for each individual command
                if (!m_bNoHeader)
                {
                    for (i = 0; i < reader.FieldCount; i++)
                    {
                        AddResultField("column", i, reader.GetName(i));
                        if (i < reader.FieldCount - 1)
                        {
                            AddResultSeparator();
                        }
                    }
                    EndResultLine();
                }

                int nRow = 0;
                while (reader.Read())
                {
                    StartResultRow();
                    for (i = 0; i < reader.FieldCount; i++)
                    {
                        var item = "";
                        if (!reader.IsDBNull(i))
                        {
                            // These are the type names the ODBC driver reports (DATETIME, BIT,
                            // LONGBINARY) rather than the DBTYPE_ names that OLE DB reports, and
                            // they map to the same date, boolean and binary-file handling.
                            switch (reader.GetDataTypeName(i))
                            {
                                case "DATETIME":
                                    item = reader.GetDateTime(i).ToString(m_sDateFormat);
                                    break;
                                case "BIT":
                                    item = reader.GetBoolean(i) ? m_sTrueString : m_sFalseString;
                                    break;
                                case "LONGBINARY":
                                    {
                                        var data = new byte[reader.GetBytes(i, 0, null, 0, 0)];
                                        long nBytes;
                                        nBytes = reader.GetBytes(i, 0, data, 0, data.Length);
                                        item = m_sBinPrefix + "[" + nRow.ToString() + "]" + reader.GetName(i) + "." + m_sBinType;
                                        var f = File.Create(item);
                                        var w = new BinaryWriter(f);
                                        if (nBytes > m_nBinOffset)
                                        {
                                            w.Write(data, m_nBinOffset, (int)(nBytes - m_nBinOffset));
                                        }
                                        w.Close();
                                        f.Close();
                                        break;
                                    }
                                default:
                                    item = reader.GetValue(i).ToString();
                                    break;
                            }
                        }
                        AddResultField("item", i, item);
                        if (i < reader.FieldCount - 1)
                        {
                            AddResultSeparator();
                        }
                    }
                    EndResultRow();
                    nRow += 1;
                }
                if (!m_bSilent)
                {
                    AddResultString("[" + nRow + " row(s)]\n");
                }
                EndResultsBuffer();
            }
            else if (!m_bSilent)
            {
                AddResultString("[" + reader.RecordsAffected + " record(s) affected]\n");
            }
            reader.Close();
        }
        //---------------------------------------------------
        // Method to close database (Access) or workbook (Excel) 
        //---------------------------------------------------
        public string Close()
        {
            try
            {
                // Closes whichever connection UseOdbc selects now, so the flag must hold the value
                // it had at Open. The fields are set to null so that a later Open starts fresh.
                if (UseOdbc)
                {
                    m_conOdbc.Close();
                    m_conOdbc = null;
                }
                else
                {
                    m_conOleDb.Close();
                    m_conOleDb = null;
                }
                if (AllowExtended)
                {
                    m_conAdoDb.Close();
                    m_conAdoDb = null;
                }
            }
            catch (System.Exception E)
            {
                throw new ApplicationException("Could not close connection: " + E.Message);
            }
            return "Connection closed\n";
        }
        //---------------------------------------------------
        // Method to make database/workbook update their disk file 
        //---------------------------------------------------
        public string Flush()
        {
            try
            {
                // Each connection is closed and immediately reopened with its existing settings,
                // so the following statements in the batch run on the reopened connections.
                if (UseOdbc)
                {
                    m_conOdbc.Close();
                    m_conOdbc.Open();
                }
                else
                {
                    m_conOleDb.Close();
                    m_conOleDb.Open();
                }
                if (AllowExtended)
                {
                    m_conAdoDb.Close();
                    // With an empty connection string, ADODB reopens the connection using the
                    // string already stored on the Connection object.
                    m_conAdoDb.Open("", "", "", -1);
                }
            }
            catch (System.Exception E)
            {
                throw new ApplicationException("Could not flush connection: " + E.Message);
            }
            return "Connection flushed\n";
        }
        //---------------------------------------------------
        // Method to preprocess an SQL command before sending it to the database
        //---------------------------------------------------
        private string Preprocess(string sql)
        {
            // Returns the statement unchanged, so turning PrepOn on leaves statement text as it
            // is.
            return sql;
        }
        private static string ReadFileText(string sFile)
        {
            string sText;
            sText = "";
            // Reads the whole file as text with StreamReader's default encoding detection, which
            // is UTF-8 unless a byte-order mark says otherwise. The using block closes the file
            // before the method returns.
            using (var r = new StreamReader(sFile))
            {
                sText = r.ReadToEnd();
            }
            return sText;
        }
        /// <summary>
        /// CSV output uses Sep and Quote. XML output uses the XmlRoot, XmlRow and XmlItem names and
        /// follows XmlStyle.
        /// </summary>
        public enum E_OutputMode : int
        {
            OutputXML,
            OutputCSV,
            OutputTSV
        }
        /// <summary>
        /// TSV is the default output mode until OutputMode is set.
        /// </summary>
        private E_OutputMode m_OutputMode = E_OutputMode.OutputTSV;
        private string m_sDateFormat = "yyyy-MM-dd hh:mm:ss tt";
        private string m_sFalseString = "0";
        private string m_sTrueString = "1";
        private string m_sQuote = "\"";
        private string m_sSep = ",";
        private string m_sBinPrefix = "BinData";
        private string m_sBinType = "gif";
        private int m_nBinOffset = 78;
        /// <summary>
        /// Set by Open and reused there for the ADODB connection.
        /// </summary>
        private string m_sConnString;
        private bool m_bUseOdbc;
        private OleDbConnection m_conOleDb;
        private System.Data.Odbc.OdbcConnection m_conOdbc;
        private ADODB.Connection m_conAdoDb;
        private bool m_bSilent;
        private bool m_bEmitEmptyTable;
        private bool m_bAllowExtended;
        /// <summary>
        /// Holds only the current statement's output. Every execution path clears it first, and
        /// ExecuteSQL collects it after each statement.
        /// </summary>
        private string m_ResultBuffer = "";
        private bool m_bNoHeader;
        private bool m_bPrepOn;
        private bool m_bAutoFlush;
        private int m_nXmlStyle = 1; // 1 = regular, 2 = 'html'-specific convert into Qname
        private string m_sOutputEncoding = "utf-8";
        private string m_sXmlRoot = "oledbcmdOutput";
        private string m_sXmlRow = "row";
        private string m_sXmlItem = "item";
        private string m_sOutputFile = "";
        /// <summary>
        /// Path of the last file ExecuteSQL wrote. It is null until the first write, so the first
        /// write to any file overwrites that file.
        /// </summary>
        private string m_sOutputFileWritten;

    }
}
