using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Program.Tests.Start
{
    // The start program as a user runs it: `dotnet Player.dll <args>` with the given standard
    // input, in its own empty persistent-data folder. Gives its output and exit code.
    public static class PlayerProcess
    {
        public static (int exitCode, string output) Run(string args, string input, int timeoutSeconds,
            IDictionary<string, string> environment = null)
        {
            var folder = Path.Combine(Path.GetTempPath(), "woh-player-" + Guid.NewGuid().ToString("N"));
            var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Player.dll") + "\" " + args)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            start.Environment["UNITY_PERSISTENT_DATA_PATH"] = folder;
            if (environment != null)
                foreach (var pair in environment)
                    start.Environment[pair.Key] = pair.Value;
            var output = new StringBuilder();
            try
            {
                using var process = new Process { StartInfo = start };
                process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                process.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                if (!process.WaitForExit(timeoutSeconds * 1000))
                {
                    process.Kill(true);
                    process.WaitForExit();
                    lock (output) return (-1, output + "\n(timed out)");
                }
                process.WaitForExit();
                lock (output) return (process.ExitCode, output.ToString());
            }
            finally
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
    }
}
