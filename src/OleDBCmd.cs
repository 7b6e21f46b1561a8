using System;
using System.Text;
using System.Data.OleDb;
using System.IO;
using System.Reflection;
using System.Diagnostics;


/// <summary>
/// The Main OleDBCmd class
/// </summary>
class MainCls {

  /// <summary>
  /// Displays program usage
  /// </summary>
  private static void Usage() {
    Console.Error.WriteLine(OleDBCmd.OleDbCmd.Usage.Replace("%1", Process.GetCurrentProcess().ProcessName));
  }


  /// <summary>
  /// Displays program version
  /// </summary>
  private static void Version() {
    String sVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName + " v" + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
    Console.WriteLine("*** " + sVersion + " by Jane Doe - see http://www.author.example. ***" + "\n\nExtended by John Roe - see http://extender.example. \n" + "Command line processing uses YACLAP by Sam Smith - see http://www.codeproject.com/csharp/YACLAP.asp \n\n" + OleDBCmd.OleDbCmd.License);
  }


  /// <summary>
  /// Executes a script file
  /// </summary>
  /// <param name="engine">The OleDbTextEngine to use</param>
  /// <param name="batchFileName">The script file to execute</param>
  private static void ExecBatch(ref OleDbTextEngine engine, string batchFileName, bool bSilent, bool bCSV, bool bNoHead, bool bStarComments) {
    String prompt = "", sLine = "", sCmd = "", sResult = "";

    if (!bSilent)
    {
        Console.WriteLine("Opening script file " + batchFileName);
    }
    using (StreamReader reader = new StreamReader(batchFileName, System.Text.Encoding.Default)) {
      sCmd = ""; if (!bSilent) prompt = "> ";
      while ((sLine = reader.ReadLine()) != null) {
        if (!bSilent) {
          Console.WriteLine(prompt + sLine);
          prompt = ".. ";
        }
        // Blank lines and lines starting with "--" are skipped entirely, so a "--" comment never
        // ends a statement even if it ends with a semicolon.
        if (!sLine.TrimStart(null).StartsWith("--") && sLine.Length > 0) {
          // Lines are joined with a space, so a statement may span many lines and runs once the
          // accumulated text ends with ";". A trailing statement without ";" at end of file is
          // never executed.
          sCmd = sCmd + " " + sLine.Trim();
          if (sCmd.EndsWith(";")) {
            if (bStarComments)
            {
              System.Text.RegularExpressions.Regex strip = new System.Text.RegularExpressions.Regex(@"(?s)/\*.*?\*/");
              sCmd = strip.Replace(sCmd,"");
            }
            // An exception here is not caught, so one failing statement aborts the rest of the
            // script and reaches Main, which returns 2.
            sResult = engine.ExecuteSQL(sCmd, bSilent,bCSV,bNoHead);
            Console.WriteLine(sResult);
            sCmd = ""; if (!bSilent) prompt = "> ";
          }
        }
      }
      if (!bSilent)
      {
          Console.WriteLine("Closing script file");
      }
    }
  }


  /// <summary>
  /// Executes the program in interactive mode
  /// </summary>
  /// <param name="engine">The OleDbTextEngine to use</param>
  private static void ExecInteractive(ref OleDbTextEngine engine) {
    String prompt="", sCmd="", sResult="";
    Console.WriteLine("Enter commands terminated with semi-colons. Enter BYE, QUIT or EXIT to quit program.");
    while (true) {
      prompt = "> "; sCmd = "";
      do {
        // Input is prefixed with a space, so sCmd is never empty after the first read; QUIT, BYE
        // or EXIT are recognised only when typed as the first line of a statement, since later
        // lines are appended to earlier ones.
        Console.Write(prompt); String sLine = Console.ReadLine(); if (sLine == null) return;
        sCmd = sCmd + " " + sLine.Trim();
        if (sCmd.Trim().ToUpper() == "QUIT" || sCmd.Trim().ToUpper() == "BYE" || sCmd.Trim().ToUpper() == "EXIT") {
          return;
        }
        prompt = ".. ";
      } while (sCmd.Length == 0 || !sCmd.EndsWith(";"));      
      try {
        sResult = engine.ExecuteSQL(sCmd.Trim(), false,false,false);
        Console.WriteLine(sResult);
      }
      catch (Exception e) {
        Console.Error.WriteLine(e.Message);
      } 
    }
  }
  

  /// <summary>
  /// The actual program logic starts here
  /// </summary>
  /// <param name="args">The command line arguments</param>
  /// <returns>0, if ok, 1, if wrong usage, 2, if an exception occurred</returns>
  [STAThread]
  static int Main(string[] args) {

    int iResult = 0;

    try 
    {


      // No args?
      if (args.Length<1) 
      {
        // With no arguments both version and usage are shown and the exit code is 1.
        Version();
        Usage();
        
        iResult=1;
      }
      else
      {

        // Get args
        using (YACLAP.ArgParser ap = new YACLAP.ArgParser(args,'/','=')) 
        {

            // Show Version?
            if (ap.Exists("ver"))
                Version();

            // Show Usage?
            if (ap.Exists("help"))
                Usage();

            // Need to connect
            if (ap.Exists("connect") || ap.Exists("file"))
            {

                string sConnect; // Temp variable that will hold the connection string

                // Get connect string from command line if it exists
                if (ap.Exists("connect"))
                {
                    // /connect takes precedence over /file when both are given.
                    sConnect = ap["connect"].Value;
                }
                else  // Build connect string otherwise
                {
                    OleDbConnectionStringBuilder sb = new OleDbConnectionStringBuilder();
                    // The file name is parsed as a connection string fragment before the provider
                    // is added; the Jet provider is always used for /file.
                    sb.ConnectionString="Data Source=" + ap["file"].Value;
                    sb.Add("Provider","Microsoft.Jet.Oledb.4.0");


                    // Only an ".xls" suffix, compared case-insensitively, switches Jet to the
                    // Excel format; any other extension is opened as an Access database.
                    if (ap["file"].Value.ToUpper().EndsWith(".XLS"))
                        sb.Add("Extended Properties", "Excel 5.0");

                    sConnect = sb.ConnectionString;


                }

                // Open database
                OleDbTextEngine engine = new OleDbTextEngine();
                // With /create the database is built through ADOX from the same connection string
                // before the connection is opened.
                engine.Open(sConnect, ap.Exists("create"));

                // Execute SQL
                if (ap.Exists("script"))
                    ExecBatch(ref engine, ap["script"].Value, ap.Exists("quiet"),ap.Exists("CSV"),ap.Exists("nohead"),ap.Exists("starComments"));
                else if (ap.Exists("cmd"))
                    Console.WriteLine(engine.ExecuteSQL(ap["cmd"].Value.Trim(),ap.Exists("quiet"),ap.Exists("CSV"),ap.Exists("nohead")));
                else
                    ExecInteractive(ref engine);

                // Close database
                engine.Close();
            }
        }
      }

    } 
    catch (Exception e)
    {
      Console.Error.WriteLine(e.Message);
      iResult = 2;
    }

    return iResult;
  }
}




/// <summary>
/// Holds one OleDbConnection across calls; Open must succeed before ExecuteSQL or Close is used.
/// </summary>
public class OleDbTextEngine {


  /// <summary>
  /// ADOX Create Database via ADOX query
  /// </summary>
  public String NewDB(String connectStr)
  {
    string result = "";

    try
    {
        ADOX.CatalogClass cat = new ADOX.CatalogClass();
        cat.Create(connectStr); 
        result = "Database " + connectStr + " Created Successfully";
        cat = null;
    }   
    catch (Exception e)
    {
      throw new ApplicationException("Database " + connectStr + " could not be created " + e.Message);
    }

    return result;
   }
    
    

  /// <summary>
  /// Opens the shared OleDbConnection, optionally creating the database first
  /// </summary>
  /// <param name="connectStr">The OleDbConnection connection string</param>
  /// <returns>A status message if successful, or an exception is thrown if not</returns>
	public string Open (string connectStr, bool createBool) {
    
    String result = "";
    try {
      if (createBool) {         
          // Any ADOX failure is wrapped twice, once by NewDB and once here, so the message carries
          // both prefixes.
          result = NewDB(connectStr);
      } else {
          result = "Using Existing Database " + connectStr;
      }
      con = new OleDbConnection(connectStr);
      con.Open();
		} catch (Exception e) {
			throw new ApplicationException("Could not open connection to '" + connectStr + "': " + e.Message);
		}

    return result;
	}



  /// <summary>
  /// Executes a SQL statement on the shared OleDbConnection
  /// </summary>
  /// <param name="sql">The SQL statement to execute</param>
  /// <param name="bSilent">Should we remain silent</param>
  /// <param name="bCSV">Should we produce CSV output</param>
  /// <param name="bNoHead">Should we show column headers</param>
  /// <returns>"[n rows(s)]" if successful, or an exception is thrown if not</returns>
  public string ExecuteSQL (string sql, bool bSilent, bool bCSV, bool bNoHead) {

    String result = "";
    
    try {
      int i=0;

      OleDbCommand cmd = new OleDbCommand(sql,con);
      using OleDbDataReader dataReader = cmd.ExecuteReader();


      // Did it return rows?
      if (dataReader.HasRows) {

        // Start by outputting the column headers (unless disabled)
        if (!bNoHead) {
          for (i=0;i<dataReader.FieldCount;i++) {
            result = result + dataReader.GetName(i);
            if (i<dataReader.FieldCount-1)
                if (bCSV)
                    result=result + ",";
                else
                    result=result+"\t";    
          }
          result=result+"\r\n";
        }

        // Loop thru record set
        int rowCount = 0;
        while (dataReader.Read()) {

          // Loop thru fields
          for (i=0;i<dataReader.FieldCount;i++) {
            // A database null converts to an empty string, indistinguishable from an empty text
            // value.
            string myVal = dataReader.GetValue(i).ToString();


            if (bCSV) {
                // Embedded quotes are doubled first, and the value is wrapped in quotes if it
                // contains a comma, a quote or a line break. For example, a"b becomes "a""b", and
                // a,"b becomes "a,""b".
                if (myVal.Contains("\""))
                    myVal = myVal.Replace("\"","\"\"");
                 if (myVal.Contains(",") || myVal.Contains("\"") || myVal.Contains("\r") || myVal.Contains("\n"))
                    myVal = "\"" + myVal + "\"";
            }

            result = result + myVal;

            // The separator goes between fields only, never after the last one.
            if (i < dataReader.FieldCount-1)
               if (bCSV)
                    result = result + ",";
               else
                    result = result + "\t";
          }
          
          result=result+"\r\n";
          rowCount++;
        }

        // Silent mode drops the row count but still returns the data rows.
        if (!bSilent)
            result = result + "[" + rowCount + " row(s)]\n";

      } 
      else 
      {
        if (!bSilent)
            result = result + "[" + dataReader.RecordsAffected + " record(s) affected]\n";
      }

      // The reader is closed here, or by its using declaration when an exception leaves the block.
      dataReader.Close();

    }
    catch (Exception e)
    {
      throw new ApplicationException("Could not execute command '" + sql + "': " + e.Message);
    } 

    return result;
  }



  /// <summary>
  /// Closes the shared OleDbConnection
  /// </summary>
  /// <returns>"Connection closed" if successful, or an exception is thrown if not</returns>
  public string Close () {
    try {
      con.Close();
			con = null;
    }
    catch (Exception e) {
      throw new ApplicationException("Could not close connection: " + e.Message);
    }
    return "Connection closed\n";
  }
	

  private OleDbConnection con;

}
