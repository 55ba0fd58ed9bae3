using System;
using System.Windows.Forms;

namespace BellaRia
{
    /// <summary>
    /// Entry point: runs the main window on a single-threaded apartment UI thread.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// MainDialog.Instance is first touched here, on the UI thread, which the singleton
        /// requires.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(MainDialog.Instance);
        }
    }
}
