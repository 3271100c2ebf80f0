/*
 * Shows the main window at startup. When launched with arguments, it parses them, checks that both
 * the report and the calling tool's document exist, and hands both paths and the connection to the
 * window to load. A missing file shows a message and leaves the empty window open.
 */
using System.IO;
using System.Windows;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            var main_window = new MainWindow(); //create a windows object

            main_window.Show(); //use show to open window

            if (e.Args.Length > 0) // in this case we are called by Skyline
            {
                var args = new ParseSkylineArgs().Parse(e.Args);

                if (!File.Exists(args.ReportPath))
                {
                    // We want to communicate why nothing has happened.
                    MessageBox.Show(string.Format("Report document {0} doesn't exist", args.ReportPath ?? string.Empty));
                    return;
                }
                if (!File.Exists(args.SkylinePath))
                {
                    // We want to communicate why nothing has happened.
                    MessageBox.Show(string.Format("Skyline document {0} doesn't exist", args.SkylinePath ?? string.Empty));
                    return;
                }

                // Loading comes last, once both files are known to exist.
                main_window.LoadReportExternally(args.ReportPath, args.SkylineConnection, args.SkylinePath);
            }
        }
    }
}
