using System;
using System.IO;
using Xunit;

// Main writes to Console and disposes Console.Error on an error: tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OleDbCmd.Tests
{
    // Runs the program's own entry point with the arguments a user types, in a temporary folder
    // that holds the databases and files of one test.
    public abstract class ProgramRun : IDisposable
    {
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "oledbcmd-" + Guid.NewGuid().ToString("N"));
        protected string Output;
        protected string Error;

        protected ProgramRun()
        {
            Directory.CreateDirectory(Dir);
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }

        protected string PathOf(string name)
        {
            return Path.Combine(Dir, name);
        }

        // Runs with this text at standard input.
        protected int RunTyping(string input, params string[] args)
        {
            var output = new StringWriter();
            var error = new StringWriter();
            Console.SetOut(output);
            Console.SetError(error);
            Console.SetIn(new StringReader(input));
            int code = (int)typeof(OleDbTextEngine).Assembly.EntryPoint.Invoke(null, new object[] { args });
            Output = output.ToString().Replace("\r\n", "\n");
            Error = error.ToString().Replace("\r\n", "\n");
            return code;
        }

        protected int Run(params string[] args)
        {
            return RunTyping("", args);
        }

        // A database made with /create, holding table t.
        protected string MakeDb()
        {
            string db = PathOf("test.mdb");
            Assert.Equal(0, Run("/file=" + db, "/create", "/cmd=CREATE TABLE t (id INTEGER, name TEXT, born DATETIME, ok BIT, pic LONGBINARY);"
                + "INSERT INTO t (id, name, born, ok) VALUES (1, 'a;b', '2024-01-05 15:04:05', 1);"
                + "INSERT INTO t (id, name, ok) VALUES (2, 'x,\"y\"', 0)"));
            return db;
        }
    }
}
