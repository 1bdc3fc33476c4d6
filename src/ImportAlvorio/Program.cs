/*
 * Starts the WinForms application on an STA thread with visual styles and runs FrmImport as the
 * main form, while LicenseStatus simply exposes ClsCommon.g_StrSuoHao.
 */
using System;
using System.Windows.Forms;
using ImportAlvorio;

namespace Launcher
{
    /// <summary>
    /// 程序入口
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// 软件的锁号
        /// </summary>
        public static string LicenseStatus
        {
            get { return ClsCommon.g_StrSuoHao; }
        }

        /// <summary>
        /// 应用程序的主入口点
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FrmImport());
        }
    }
}
