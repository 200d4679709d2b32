using System;
using System.Windows.Forms;

namespace NorriZo
{
    static class Program
    {
        /// <summary>
        /// Arguments: an optional .fxf file to open and "/factory" for factory mode.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            string path = null;
            bool factory = false;
            // Only "/factory" is taken as a switch, so an absolute path starting with '/' (Mono)
            // still opens.
            foreach (string arg in args)
            {
                if (string.Equals(arg, "/factory", StringComparison.OrdinalIgnoreCase))
                    factory = true;
                else if (path == null)
                    path = arg;
            }
            Application.Run(new MainForm(path, factory));
        }
    }
}
