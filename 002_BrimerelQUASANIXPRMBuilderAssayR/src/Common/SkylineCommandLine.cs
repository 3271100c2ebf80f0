/*
 * Runs the host's command-line runner on a batch of commands: the commands are written to a batch
 * file and the runner is started on it, with its output handed to a callback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Brimerel.QUASANIX.PRMBuilder.Common
{
    public class SkylineCommandLineArgs
    {
        public List<string> BatchCommands { get; set; } = new List<string>();
        public string BatchFilePath { get; set; }
        public string LogFilePath { get; set; }
        public string SkylineRunnerPath { get; set; }
        public DataReceivedEventHandler OutputCallBackFunc { get; set; }
    }

    public static class SkylineCommandLine
    {
        /// <summary>One batch line per command group, its arguments joined by spaces.</summary>
        public static List<string> ComposeCommands(List<List<string>> command_groups)
        {
            return command_groups.Select(group => string.Join(" ", group)).ToList();
        }

        public static Process Run(SkylineCommandLineArgs args)
        {
            File.WriteAllLines(args.BatchFilePath, args.BatchCommands);
            string arguments = $"--batch-commands=\"{args.BatchFilePath}\"";
            if (!string.IsNullOrEmpty(args.LogFilePath))
            {
                arguments += $" --log-file=\"{args.LogFilePath}\"";
            }
            var process = new Process
            {
                StartInfo = new ProcessStartInfo(args.SkylineRunnerPath, arguments)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = args.OutputCallBackFunc != null,
                    RedirectStandardError = args.OutputCallBackFunc != null,
                }
            };
            if (args.OutputCallBackFunc != null)
            {
                process.OutputDataReceived += args.OutputCallBackFunc;
                process.ErrorDataReceived += args.OutputCallBackFunc;
            }
            process.Start();
            if (args.OutputCallBackFunc != null)
            {
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }
            return process;
        }

        /// <summary>
        /// Replaces the extension of a path with the given ending: "run.sky" with "_log.txt" gives
        /// "run_log.txt", and "run" with ".sky" gives "run.sky".
        /// </summary>
        public static string AppendToFileName(this string path, string ending)
        {
            return Path.Combine(Path.GetDirectoryName(path) ?? string.Empty, Path.GetFileNameWithoutExtension(path) + ending);
        }
    }
}
