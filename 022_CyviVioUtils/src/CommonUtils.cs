using System;
using System.Diagnostics;

namespace CyviVio.Utils
{
    public class CommonUtils
    {
        /// <summary>
        /// Starts the shell in the working directory, types the command into it and waits for the
        /// shell to end. False when the shell can't be started.
        /// </summary>
        public static bool ExecuteCommand(string shell, string command, string workingDirectory)
        {
            try
            {
                var info = new ProcessStartInfo(shell)
                {
                    WorkingDirectory = workingDirectory,
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };
                using (var process = Process.Start(info))
                {
                    process.StandardInput.WriteLine(command);
                    process.StandardInput.WriteLine("exit");
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
