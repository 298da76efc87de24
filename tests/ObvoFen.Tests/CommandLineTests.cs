/*
 * Checks how the program reads its launch. Protocol URLs go straight to
 * CommandLineParser.ParseCommandLine, while switches are read from a separate process's own
 * command line and compared through that process's standard output. CommandLineParser keeps what
 * it parsed in static members, so the constructor clears them before every test.
 */
using System.Diagnostics;
using System.IO;
using ObvoFen.Models;
using Xunit;

namespace ObvoFen.Tests
{
    public class CommandLineTests
    {
        /// <summary>
        /// When the tests already run under the dotnet executable, its full path is reused.
        /// Otherwise "dotnet" must be found on the PATH.
        /// </summary>
        private static readonly string DotnetHost =
            Path.GetFileNameWithoutExtension(System.Environment.ProcessPath) == "dotnet" ? System.Environment.ProcessPath : "dotnet";

        /// <summary>
        /// xUnit builds a new instance for every test, so this reset runs before each one.
        /// </summary>
        public CommandLineTests()
        {
            // Each start of the program begins with nothing parsed.
            CommandLineParser.LaunchPoint = null;
            CommandLineParser.IsStateDataEnabled = false;
            CommandLineParser.SessionId = CommandLineParser.Source = CommandLineParser.Context = null;
        }

        [Fact]
        public void ProtocolUrlSetsTheLaunchParameters()
        {
            bool parsed = CommandLineParser.ParseCommandLine(new[] { "ObvoFen.exe",
                "obvofen://?launchpoint=12&sessionid=S-1&silentmode=true&enablestatedata=true&source=src&context=ctx&serialnumber=th12ab34cd" });

            Assert.True(parsed);
            Assert.Equal("12", CommandLineParser.LaunchPoint);
            Assert.Equal("S-1", CommandLineParser.SessionId);
            Assert.True(CommandLineParser.IsSilentMode);
            Assert.True(CommandLineParser.IsStateDataEnabled);
            // The serial number is given in lower case in the URL and is read back in upper case.
            Assert.Equal("TH12AB34CD", CommandLineParser.PrinterSerialNumber);
        }

        /// <summary>
        /// Each case differs from the accepted URL above. An empty argument, a URL without "?", a
        /// non-numeric launchpoint, and state data enabled without the context and serial number
        /// are all refused.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("obvofen://launchpoint=1")]
        [InlineData("obvofen://?launchpoint=one&serialnumber=TH12AB34CD")]
        [InlineData("obvofen://?launchpoint=1&enablestatedata=true&sessionid=S-1&source=src")]
        public void MalformedLaunchIsRefused(string argument)
        {
            Assert.False(CommandLineParser.ParseCommandLine(new[] { "ObvoFen.exe", argument }));
        }

        [Fact]
        public void EmptyCommandLineIsRefused()
        {
            Assert.False(CommandLineParser.ParseCommandLine(new string[0]));
        }

        /// <summary>
        /// The switches are read from the process's own command line, so the program's start is run in a
        /// process of its own: this test assembly's entry point (Program.cs).
        /// </summary>
        [Theory]
        [InlineData("/p 7 /serialnumber cn12ab34cd", "True|7|cn12ab34cd|False|False")]
        [InlineData("/p x /serialnumber /p", "True|0||False|False")]
        [InlineData("/register /unregister", "False|||True|True")]
        public void ProgramSwitchesAreParsed(string arguments, string parsed)
        {
            // Standard output is redirected so that the child's printed result can be compared.
            var start = new ProcessStartInfo(DotnetHost) { RedirectStandardOutput = true };
            // The test assembly's path is given to the dotnet host, which runs it as a program.
            start.ArgumentList.Add(typeof(Program).Assembly.Location);
            // Splitting on single spaces makes each token its own argument. For example, "/p x
            // /serialnumber /p" prints a launch point of 0 and an empty serial number.
            foreach (string argument in arguments.Split(' '))
            {
                start.ArgumentList.Add(argument);
            }

            using (Process program = Process.Start(start))
            {
                // The whole output is read before WaitForExit, so a full pipe cannot block the
                // child while the test waits for it.
                Assert.Equal(parsed, program.StandardOutput.ReadToEnd());
                program.WaitForExit();
            }
        }
    }
}
