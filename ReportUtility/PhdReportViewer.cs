using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace PRIVARA.ReportUtility
{
    /// <summary>
    /// Opens an exported report with the program associated with its file type.
    /// </summary>
    public class PhdReportViewer
    {
        readonly string path;

        public PhdReportViewer(string path)
        {
            this.path = path;
        }

        /// <returns>0 when opened, 1 when there is no such file, 2 when no program is associated.</returns>
        public int startView()
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                return 1;
            try
            {
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
                return 0;
            }
            catch (Win32Exception)
            {
                return 2;
            }
        }
    }
}
