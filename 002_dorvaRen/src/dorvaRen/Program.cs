using System;
using System.Windows.Forms;

namespace dorvaRen
{
    static class Program
    {
        /// <summary>
        /// Starts the window. An optional first argument is the web root to serve; without it the
        /// web root is the folder 001_part/src found beside or above the program's folder.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm(args.Length > 0 ? args[0] : null));
        }
    }
}
