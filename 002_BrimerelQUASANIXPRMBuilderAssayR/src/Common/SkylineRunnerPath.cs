/*
 * The path of the host's command-line runner, which is found beside the running host program.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Brimerel.QUASANIX.PRMBuilder.AssayRefinement;

namespace Brimerel.QUASANIX.PRMBuilder.Common
{
    public class SkylineRunnerPath : UIFileName
    {
        public const string RunnerFileName = "SkylineRunner.exe";

        public SkylineRunnerPath(string file_filter, Action settings_saver, Func<string> getter, Action<string> setter)
            : base(file_filter, settings_saver, getter, setter)
        {
        }

        /// <summary>
        /// Looks for the runner in the folder of the client's host process and keeps its path
        /// when it is there; otherwise the saved path stays.
        /// </summary>
        public bool CheckAroundProcessAndSet(SkylineTool.SkylineToolClient client)
        {
            Process host = Process.GetProcesses().FirstOrDefault(x => x.Id == client.GetProcessId());
            string host_file = host?.MainModule?.FileName;
            string runner = host_file == null ? null : Path.Combine(Path.GetDirectoryName(host_file), RunnerFileName);
            if (runner != null && File.Exists(runner))
            {
                SetPath(runner);
                return true;
            }
            return false;
        }
    }
}
