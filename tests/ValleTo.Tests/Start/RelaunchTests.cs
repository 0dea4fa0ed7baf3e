using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using ValleTo.Backend;
using ValleTo.Device;
using Xunit;

namespace ValleTo.Tests.Start
{
    /// <summary>
    /// The phone keeps the permissions given to the app with the app's data, so the location notice of
    /// the first launch does not come back when the app is started again, in a new process, on the same data.
    /// </summary>
    public class RelaunchTests
    {
        /// <summary>
        /// Starts the device stand-in's program as start.sh does, runs the commands and returns what it printed. It
        /// runs on this project's dependencies: here the SignalR assemblies come with the backend's ASP.NET framework.
        /// </summary>
        static string Launch(string data, string url, string commands)
        {
            var start = new ProcessStartInfo("dotnet", "exec --runtimeconfig ValleTo.Tests.runtimeconfig.json --depsfile ValleTo.Tests.deps.json ValleTo.Device.dll")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            start.Environment["VALLETO_DATA_DIR"] = data;
            start.Environment["VALLETO_API_URL"] = url;
            using (var device = Process.Start(start))
            {
                device.StandardInput.Write(commands + "quit\n");
                device.StandardInput.Close();
                string output = device.StandardOutput.ReadToEnd();
                device.WaitForExit();
                return output;
            }
        }

        [Fact]
        public async Task The_location_granted_at_the_first_launch_is_not_asked_again()
        {
            await using (var server = Server.Build(new[] { "--urls", "http://127.0.0.1:0" }))
            {
                await server.StartAsync();
                string data = Phone.NewDataFolder();
                Assert.Contains("popup PopUpLocationMessage", Launch(data, server.Urls.First(), "tap 2\nwait 1\n"));
                string relaunch = Launch(data, server.Urls.First(), "wait 3\n");
                Assert.Contains("=== Login ===", relaunch);
                Assert.DoesNotContain("PopUpLocationMessage", relaunch);
            }
        }
    }
}
