/*
 * Starts the host as its own process under mono with the plug-in assembly, feeds it a fixed
 * command script on standard input, and checks its exit code and captured output.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace TorreMex.Tests
{
    public class StartTests
    {
        /// <summary>
        /// The README's start: the host loads the plug-in, runs the typed commands and unloads it on QUIT.
        /// </summary>
        [Fact]
        public void HostLoadsThePluginRunsCommandsAndQuits()
        {
            string dir = Path.GetDirectoryName(typeof(Commands).Assembly.Location);
            var start = new ProcessStartInfo("mono", "Bricscad.exe TorreMex.dll")
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (Process host = Process.Start(start))
            {
                // Standard input is closed after the script, so the host reaches end of input
                // after QUIT.
                host.StandardInput.Write("EGSerialize\nNEW\nDOC 1\nQUIT\n");
                host.StandardInput.Close();
                // All output is read before waiting, so the host cannot block on a full pipe; the
                // wait gives up after 60 seconds.
                string output = host.StandardOutput.ReadToEnd();
                Assert.True(host.WaitForExit(60000));
                Assert.Equal(0, host.ExitCode);
                Assert.Contains("trial mode", output);
                Assert.Contains("No Current SolarDocument", output);
                Assert.Contains("Drawing1 is current.", output);
            }
        }
    }
}
