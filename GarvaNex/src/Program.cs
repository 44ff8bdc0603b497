/*
 * Enables visual styles and runs the Windows Forms message loop on an STA thread with MainApp as
 * the main form.
 */
using System;
using System.Windows.Forms;

namespace GarvaNex
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainApp());
        }
    }
}
