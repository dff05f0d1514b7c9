/*
 * Starts the Windows Forms message loop with visual styles enabled, running imgform, which
 * performs its file jobs and closes itself.
 */
using System;
using System.Windows.Forms;

namespace imagesize
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new imgform());
        }
    }
}
