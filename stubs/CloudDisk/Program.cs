// Stands in for the cloud disk program (蜂堡云盘.exe): it shows, and prints to stdout, the arguments it
// was started with, one per line. "蜂堡云盘.exe --install" records its own folder as InstallDirectory
// under HKCU\Software\Jallatra\CloudDisk, as the real installer does, and exits.
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

namespace CloudDisk
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length == 1 && args[0] == "--install")
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(Assembly.GetEntryAssembly().Location));
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Jallatra\CloudDisk"))
                {
                    key.SetValue("InstallDirectory", dir);
                    key.Flush();   // Mono writes registry values lazily: save them before the process ends
                }
                Console.WriteLine(@"HKCU\Software\Jallatra\CloudDisk InstallDirectory = " + dir);
                return 0;
            }
            foreach (string a in args) Console.WriteLine(a);
            Console.Out.Flush();
            var form = new Form { Text = "蜂堡云盘 (stand-in)", ClientSize = new Size(420, 240), StartPosition = FormStartPosition.CenterScreen };
            var box = new TextBox
            {
                Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both, WordWrap = false,
                Text = string.Join(Environment.NewLine, args)
            };
            form.Controls.Add(box);
            form.Shown += (s, e) => box.Select(0, 0);
            form.Controls.Add(new Label { Dock = DockStyle.Top, Height = 24, Text = $"Started with {args.Length} argument(s), one per line:" });
            Application.Run(form);
            return 0;
        }
    }
}
