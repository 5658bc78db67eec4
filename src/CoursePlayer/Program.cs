/*
 * Entry point: it enables visual styles and runs MainForm on an STA thread, ignoring an
 * ObjectDisposedException that escapes the message loop.
 */
using System;
using System.Windows.Forms;

namespace CoursePlayer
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
            try
            {
                Application.Run(new MainForm());
            }
            catch (ObjectDisposedException)
            {
                // 未登录就关闭登录窗口时，主窗口在Load中已被Application.Exit()释放
            }
        }
    }
}
