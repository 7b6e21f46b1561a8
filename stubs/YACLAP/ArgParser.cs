// Stands in for YACLAP, the command-line parser the front ends use, which no registry serves.
// Written from its callers: new ArgParser(args, prefix, separator), Exists(name) and
// parser[name].Value, inside using.
using System;
using System.Collections.Generic;

namespace YACLAP
{
    public class Argument
    {
        public string Value { get; set; }
    }

    public class ArgParser : IDisposable
    {
        // Names match without regard to case.
        private readonly Dictionary<string, Argument> m_Arguments = new Dictionary<string, Argument>(StringComparer.OrdinalIgnoreCase);

        // An argument that starts with the prefix is an option; its name runs to the first
        // separator and its value is the rest ("" for a bare flag). Other arguments are ignored.
        public ArgParser(string[] args, char prefix, char separator)
        {
            foreach (string arg in args)
            {
                if (arg.Length < 2 || arg[0] != prefix)
                    continue;
                int nSep = arg.IndexOf(separator);
                if (nSep < 0)
                    m_Arguments[arg.Substring(1)] = new Argument { Value = "" };
                else
                    m_Arguments[arg.Substring(1, nSep - 1)] = new Argument { Value = arg.Substring(nSep + 1) };
            }
        }

        public bool Exists(string name)
        {
            return m_Arguments.ContainsKey(name);
        }

        public Argument this[string name]
        {
            get { return m_Arguments[name]; }
        }

        public void Dispose()
        {
            m_Arguments.Clear();
        }
    }
}
