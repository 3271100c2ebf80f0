/*
 * Plain stand-in for the host's command-line runner (SkylineRunner.exe). The host program is not
 * rebuilt: given --batch-commands=<file>, it reads the file and reports each command line on its
 * output, and with --log-file=<file> it writes the same report there.
 */
using System;
using System.IO;
using System.Linq;

string Option(string name) => args.Where(a => a.StartsWith(name + "=")).Select(a => a.Substring(name.Length + 1).Trim('"')).FirstOrDefault();

string batch_file = Option("--batch-commands");
if (batch_file == null || !File.Exists(batch_file))
{
    Console.Error.WriteLine($"No batch file {batch_file}");
    return 2;
}
var report = File.ReadAllLines(batch_file).Where(line => line.Trim().Length > 0).Select(line => $"Running: {line}").ToList();
report.ForEach(Console.WriteLine);
string log_file = Option("--log-file");
if (log_file != null)
{
    File.WriteAllLines(log_file, report);
}
return 0;
