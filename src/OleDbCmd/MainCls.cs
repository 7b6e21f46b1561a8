/*
 * Implements a console program that runs SQL through an OleDbTextEngine in one of three modes: a
 * single /cmd statement, a /script file, or an interactive prompt. Main checks the switches parsed
 * by YACLAP.ArgParser, rejects conflicting combinations, builds a connection string from /connect
 * or /file, and configures the engine. It then hands the engine to ExecBatch or ExecInteractive,
 * or runs the one command itself, and finally closes the engine. The help and version texts are
 * read from manifest resources by TextResource. The exit code is 1 with no arguments, 3 for
 * conflicting switches, 2 for any exception and 0 otherwise.
 */
using System;
using System.IO;

namespace OleDbCmd
{
	/// <summary>
	/// Command line front end of OleDbCmd.
	/// </summary>
	class MainCls
	{
		/// <summary>
		/// Looks up the embedded resource named assembly name + "." + sName + ".txt", for example
		/// "OleDbCmd.Usage.txt" for sName "Usage". Any failure, including a missing resource that
		/// leaves the stream null for the StreamReader constructor, is returned as error text
		/// instead of thrown.
		/// </summary>
		static String TextResource(String sName) 
		{
			String sTxt = "Error: could not get text resource ";
			System.Reflection.Assembly myAss = System.Reflection.Assembly.GetExecutingAssembly();
			if (myAss != null) {
				try 
				{
					using (StreamReader sr = new StreamReader(myAss.GetManifestResourceStream(myAss.GetName().Name + "."  + sName + ".txt"))) {
						sTxt = sr.ReadToEnd();
					}
				}
				catch(Exception ex) {
					sTxt = sTxt + "(" + myAss.GetName().Name + "." + sName + ".txt)\r\n" + ex.Message;
				}
			}
			return sTxt;
		}
						
		static void Usage(String sError)
		{
			// An empty sError prints only the usage text, whose %1 placeholder becomes the running
			// process name.
			if (sError != "")
				Console.Error.WriteLine( sError );
			Console.Error.WriteLine( TextResource("Usage").Replace("%1", System.Diagnostics.Process.GetCurrentProcess().ProcessName));
		}

		static void Version()
		{
			// Product name and file version come from the version resource of the executing
			// assembly's file.
			String sVer = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductName + " v" + System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
			Console.WriteLine("*** " + sVer + " by Jon Sample - see http://www.jonsample.example. ***\n\n" 
				+ "Extended by Pat Example - see http://extender.example. \n"
				+ "Command line processing uses YACLAP by Lee Example - see http://www.codeproject.com/csharp/YACLAP.asp \n\n" 
				+ TextResource("License")
			) ;
		}

		/// <summary>
		/// Script lines are joined with spaces until the joined text ends with sDelim, and then the
		/// statement is executed. Text after the last delimiter is never run. Exceptions from
		/// ExecuteSQL are not caught here, so they end the whole run through Main's handler.
		/// </summary>
		static void ExecBatch(ref OleDbTextEngine engine, string batchFileName, bool bStarComments, String sDelim)
		{
			string prompt = "";
			string line = "";
			String sCmd = "";
			String sResult = "";

			if (!engine.Silent)
				Console.WriteLine("Opening script file " + batchFileName);

			using (StreamReader reader = new StreamReader(batchFileName, System.Text.Encoding.Default))
			{
				sCmd = "";
				if (!engine.Silent)
					prompt ="> ";
				while ((line = reader.ReadLine()) != null) 
				{
					if (!engine.Silent)
					{
						Console.WriteLine(prompt+ line); 
						prompt =".. ";
	                }
					// Lines starting with "--" after indentation and truly empty lines are
					// skipped. A line that is only whitespace does not match, and it adds a space
					// to the statement.
					if (line.TrimStart().StartsWith("--") || line.Length == 0 ) 
					{
						// "--? message" prints the message and waits for a line on the console
						// before the script continues.
						if (line.TrimStart().StartsWith("--? ")) 
						{
							Console.WriteLine(line.TrimStart().Substring(4) + "\r\nPress any key to proceed");
							Console.ReadLine();	
						}
					}	
					else
					{
						sCmd += " " + line.Trim();
						if (sCmd.EndsWith(sDelim)) 
						{
							// TrimEnd strips every trailing character found in sDelim, so " SELECT
							// 1;" becomes " SELECT 1".
							sCmd = sCmd.TrimEnd(sDelim.ToCharArray());
							if (bStarComments) 
							{
								System.Text.RegularExpressions.Regex rx = new System.Text.RegularExpressions.Regex(@"(?s)\/\*.*?\*\/");
								sCmd = rx.Replace(sCmd,"");
							}
							sResult = engine.ExecuteSQL(sCmd);

							Console.WriteLine(sResult);
							sCmd = ""; 
							if (!engine.Silent)
								prompt ="> ";
						}
					}
				}
				if (!engine.Silent)
					Console.WriteLine("Closing script file");
			}
		}

		static void ExecInteractive(ref OleDbTextEngine engine, String sDelim)
		{
			string prompt = "";
			String sCmd = "";
			String sResult = "";

			Console.WriteLine("Enter commands terminated with semi-colons. Enter BYE, QUIT or EXIT to quit program.");
			while (true)
			{
				prompt ="> ";
				sCmd = "";
				do
				{
					Console.Write(prompt);
					// ReadLine returns null at end of input, which ends the program as QUIT does.
					String sLine = Console.ReadLine();
					if (sLine == null)
						return;
					sCmd += " " + sLine.Trim();
					// Quit words match only when they are the whole accumulated input with no
					// delimiter, so "QUIT;" is sent as SQL.
					if (sCmd.Trim().ToUpper() == "QUIT" || sCmd.Trim().ToUpper() == "BYE" || sCmd.Trim().ToUpper() == "EXIT") 
						return;
					prompt = ".. ";
				} while (sCmd.Length == 0 || !sCmd.EndsWith(sDelim));

				try
				{
					// Unlike batch mode, a failing statement only prints its message to stderr,
					// and the prompt loop keeps going.
					sResult = engine.ExecuteSQL(sCmd.Trim().TrimEnd(sDelim.ToCharArray()));
					Console.WriteLine(sResult);
				}
				catch(Exception ex)
				{
					Console.Error.WriteLine(ex.Message);
				}
			}
		}


		[STAThread]

		static int Main(string[] args)
		{
			// Makes code-page encodings such as Windows-1252 available, which .NET Core does not
			// provide by default.
			System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
			int nRet = 0;

			try
			{
				if (args.Length < 1)
					{
						Version();
						Usage("");
						nRet = 1;
					}
				else
				{
					using ( YACLAP.ArgParser parser = new YACLAP.ArgParser( args, '/', '=' ) )
					{ 
						// /ver and /help only print their text, and processing continues with the
						// remaining switches.
						if (parser.Exists(@"ver"))
							Version();
						if (parser.Exists(@"help"))
							Usage("");
						
						if (parser.Exists(@"ODBC") && parser.Exists(@"extendedSQL"))
						{
							Usage("Can not use ODBC and extendedSQL flags together!");
							return 3;
						}
						if (parser.Exists(@"connect") && parser.Exists(@"file"))
						{
							Usage("Can not use connect and file parameters together!");
							return 3;
						}
						if (parser.Exists(@"script") && parser.Exists(@"cmd"))
						{
							Usage("Can not use script and cmd parameters together!");
							return 3;
						}
						if (parser.Exists(@"CSV") && parser.Exists(@"XML"))
						{
							Usage("Can not use CSV and XML flags together!");
							return 3;
						}
						if (parser.Exists(@"xmlRoot") || parser.Exists(@"xmlRow") || parser.Exists(@"xmlItem"))
						{
							if (!parser.Exists(@"XML"))
							{
								Usage("xmlRoot, xmlRow and xmlItem parameters can only be used with the XML flags!");
								return 3;
							}
						}
					
						if (parser.Exists(@"connect") || parser.Exists(@"file"))
						{
							String sDelim = ";";
							if (parser.Exists(@"delim"))
								sDelim = parser[@"delim"].Value;

							String sConn;
							if (parser.Exists(@"connect")) 
								sConn = parser[@"connect"].Value;
							else
							{
								// Quotes are removed from the path before File2Connect builds a
								// connection string from it, using the ODBC form if /ODBC is
								// given.
								String file = parser[@"file"].Value.Replace("\"","");
								sConn = OleDbTextEngine.File2Connect (file, parser.Exists(@"ODBC"));
							}
							OleDbTextEngine engine = new OleDbTextEngine ();
							// These options are assigned before Open, while the date, bool and
							// binary settings below are assigned after it.
							engine.AllowExtended = parser.Exists(@"extendedSQL");
							engine.AutoFlush = parser.Exists(@"flush");
							engine.PrepOn = parser.Exists(@"prep");
							if (engine.PrepOn) 
								Console.WriteLine("Warning prep flag not yet implemented - ignored");
							engine.UseOdbc = parser.Exists(@"ODBC");
							engine.EmitEmptyTable = parser.Exists(@"emitEmpty");
							engine.Open(sConn, parser.Exists(@"create"));
							if (parser.Exists(@"dateFormat"))
								engine.DateFormat = parser[@"dateFormat"].Value;
							// "/boolText=Yes+No" sets TrueString "Yes" and FalseString "No". A
							// value without "+" leaves both unchanged, and parts after the second
							// are ignored.
							if (parser.Exists(@"boolText") && parser[@"boolText"].Value.IndexOf("+") >= 0)
							{
								string [] sText = parser[@"boolText"].Value.Split(new char[] {'+'});
								engine.TrueString = sText[0];
								engine.FalseString = sText[1];
							}
							if (parser.Exists(@"binOffset")) 
								engine.BinOffset = int.Parse(parser[@"binOffset"].Value);
							if (parser.Exists(@"binPrefix")) 
								engine.BinPrefix = parser[@"binPrefix"].Value;
							if (parser.Exists(@"binType")) 
								engine.BinType = parser[@"binType"].Value;

							if (parser.Exists(@"script") || parser.Exists(@"cmd"))
							{
								engine.Silent = parser.Exists(@"quiet");
								if (parser.Exists(@"CSV"))
									engine.OutputMode = OleDbTextEngine.E_OutputMode.OutputCSV;
								else if (parser.Exists(@"XML"))
								{
									engine.OutputMode = OleDbTextEngine.E_OutputMode.OutputXML;
									// A bare /XML gives an empty value and keeps the engine's
									// default style, while "/XML=2" selects style 2.
									if (parser[@"XML"].Value != "")
										engine.XmlStyle = int.Parse(parser[@"XML"].Value);
									if (parser.Exists(@"xmlRoot"))
										engine.XmlRoot = parser[@"xmlRoot"].Value;
									if (parser.Exists(@"xmlRow"))
										engine.XmlRow = parser[@"xmlRow"].Value;
									if (parser.Exists(@"xmlItem"))
										engine.XmlItem = parser[@"xmlItem"].Value;
								}

								// The encoding and output file are applied whatever the output
								// mode, not only for XML.
								if (parser.Exists(@"xmlEncoding"))
									engine.OutputEncoding = parser[@"xmlEncoding"].Value;
								if (parser.Exists(@"xmlFile"))
									engine.OutputFile = parser[@"xmlFile"].Value;

								engine.NoHeader = parser.Exists(@"nohead");
								if (parser.Exists(@"quote")) 
									engine.Quote = parser[@"quote"].Value;
								if (parser.Exists(@"sep")) 
									engine.Sep = parser[@"sep"].Value;
								if (parser.Exists(@"script"))
									ExecBatch(ref engine, parser[@"script"].Value, parser.Exists(@"starComments"), sDelim);
								else
									Console.WriteLine(engine.ExecuteSQL(parser[@"cmd"].Value.Trim()));
							}
							else
								ExecInteractive(ref engine, sDelim);

							engine.Close();
						}
					}
				}
			}
			catch ( Exception ex )
			{
				using ( TextWriter error = Console.Error )
				{
					error.WriteLine( ex.Message );
				}
				// Every exception, whether from parsing, connecting or executing, ends with exit
				// code 2 after its message is written to stderr.
				nRet = 2;
			}
			return nRet;
		}
	}
}
