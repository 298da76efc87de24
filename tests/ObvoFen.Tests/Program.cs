using System;
using ObvoFen.Models;

namespace ObvoFen.Tests
{
    /// <summary>
    /// Run as "dotnet ObvoFen.Tests.dll &lt;arguments&gt;", it starts the program's command-line handling as
    /// the program does, on this process's own command line, and prints what it parsed.
    /// </summary>
    internal static class Program
    {
        internal static void Main()
        {
            var protocolManager = new CustomProtocolManager();
            Console.Write(string.Join("|", !protocolManager.ParsingError, CommandLineParser.LaunchPoint,
                CommandLineParser.PrinterSerialNumber, CommandLineParser.Register, CommandLineParser.Unregister));
        }
    }
}
