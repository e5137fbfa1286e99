/*
 * Runs an external program without a window, logging each line of its standard output and standard
 * error at configurable levels. It polls for exit every 100 ms and checks for cancellation between
 * polls. A cancellation, or any other error while waiting, kills the process and rethrows. After a
 * full wait for exit, a nonzero exit code becomes an InvalidOperationException.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Privobex.Installer.Subtasks
{
    public class RunProcessSubtask : InstallationSubtask
    {
        public string FileName { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
        public LogLevel OutputLogLevel { get; set; }
        public LogLevel ErrorLogLevel { get; set; } = LogLevel.Error;
        /// <summary>
        /// When false, the launch log shows &lt;arguments hidden&gt; in place of the argument
        /// string.
        /// </summary>
        public bool LogArguments { get; set; } = true;

        protected override void Run()
        {
            this.LogDebug("Launching process \"" + this.FileName + "\" " + (this.LogArguments ? this.Arguments : "<arguments hidden>") + "...");
            using var process = new Process()
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = this.FileName,
                    Arguments = this.Arguments,
                    WorkingDirectory = this.WorkingDirectory,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }
            };
            // The final callback for each stream carries null Data, and that null is passed to Log
            // as is.
            process.OutputDataReceived += (s, e) => this.Log(this.OutputLogLevel, e.Data);
            process.ErrorDataReceived += (s, e) => this.Log(this.ErrorLogLevel, e.Data);
            process.Start();
            try
            {
                // Both streams are read asynchronously once the process has started, so a full
                // pipe buffer cannot block the child while this thread polls.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                while (!process.WaitForExit(100))
                    this.ThrowIfCancellationRequested();
            }
            catch
            {
                // Kill errors are swallowed, for example when the process has already exited, so
                // the original exception is the one rethrown.
                try { process.Kill(); } catch { }
                throw;
            }

            // Waits until the redirected output has been read, which WaitForExit(100) does not.
            process.WaitForExit();

            if (process.ExitCode != 0)
                throw new InvalidOperationException($"{this.FileName} returned exit code {process.ExitCode}");

            this.LogDebug("Process has exited with code 0.");
        }
    }
}
