/*
 * Starts the export window only when the program is launched with at least one command-line
 * argument; the argument values themselves are never read.
 */
using System;
using System.Windows.Forms;

namespace ServSklad
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length != 0)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MainFrame());
            }
            else
            {
                Application.Exit();
            }
        }
    }
}
