// Stand-in for Rhino (RhinoCommon): the host CAD program can't be had here.
using System;

namespace Rhino
{
    /// <summary>Rhino's command line: here, standard output.</summary>
    public static class RhinoApp
    {
        private static readonly object gate = new object();

        public static void WriteLine(string message)
        {
            lock (gate) Console.WriteLine(message);
        }

        public static void WriteLine(string format, params object[] args)
        {
            lock (gate) Console.WriteLine(format, args);
        }
    }
}
