/*
 * Opens course pages, options, management pages and the lecture hall and cloud disk from the main
 * window, and checks where each address goes. CoursePage right-clicks a top-level course in
 * treeView1 and picks a context-menu entry by its text. Addresses for the system browser are
 * registered with App.ExpectPage before the click and confirmed with App.AssertOpened after it.
 * Each fact starts with App.Clean and ends by closing its window.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CefSharp.WinForms;
using Microsoft.Win32;
using Xunit;

namespace CoursePlayer.Tests
{
    // Course pages, options, management pages, and the lecture hall and cloud disk.
    public class PagesTests
    {
        private const string Official = "http://www.course-portal.example/pages/official.html?skipPassword=true";
        private const string Teacher = "http://www.course-portal.example/pages/teacher.html?skipPassword=true";

        public PagesTests()
        {
            App.Clean();
        }

        private static void CoursePage(MainForm main, string course, string menu)
        {
            TreeView tree = Ui.Field<TreeView>(main, "treeView1");
            // First throws InvalidOperationException when no top-level node has exactly that text.
            Ui.MouseDown(tree, tree.Nodes.Cast<TreeNode>().First(n => n.Text == course), MouseButtons.Right);
            Ui.ContextMenuClick(tree, menu);
        }

        [Fact]
        public void CoursePages_OpenInTheEmbeddedBrowserWithBackForwardAndTheSystemBrowser()
        {
            Ui.Run(() =>
            {
                MainForm main = App.StartSignedIn();
                // The field is typed WebBrowser, but its first child control has to be a
                // ChromiumWebBrowser or the cast throws.
                ChromiumWebBrowser browser = (ChromiumWebBrowser)Ui.Field<WebBrowser>(main, "webBrowser1").Controls[0];
                Assert.IsType<MainForm.DownloadHandler>(browser.DownloadHandler);

                CoursePage(main, "C001 颜色与形状", "进入课程官网");
                Assert.True(Ui.Field<WebBrowser>(main, "webBrowser1").Visible);
                Assert.Equal(Official, browser.Address);
                // Waits until no LoadingProgress form is visible before the next navigation.
                Ui.WaitFor(() => !Application.OpenForms.OfType<LoadingProgress>().Any(f => f.Visible), "the page to load");
                CoursePage(main, "C001 颜色与形状", "进入教师学习中心");
                // The teacher page is checked through main.currentUrl rather than browser.Address,
                // and the same holds after Forward.
                Assert.Equal(Teacher, main.currentUrl);

                // Back returns the browser to the official page, and Forward returns currentUrl to
                // the teacher page.
                Ui.Field<ToolStripButton>(main, "toolStripBtnBack").PerformClick();
                Assert.Equal(Official, browser.Address);
                Ui.Field<ToolStripButton>(main, "toolStripBtnForward").PerformClick();
                Assert.Equal(Teacher, main.currentUrl);

                App.ExpectPage(Teacher);
                // The new-window button sends the current page, the teacher page, to the system
                // browser.
                Ui.Field<ToolStripButton>(main, "toolStripBtnNewWindow").PerformClick();
                App.AssertOpened(Teacher);
                App.Close(main);
            });
        }

        [Fact]
        public void CoursePages_HandADownloadToTheDownloadHandler()
        {
            Ui.Run(() =>
            {
                MainForm main = App.StartSignedIn();
                string saved = Path.Combine(App.NewTempDir("cp-save"), "teacher_kit.zip");
                Ui.SaveAs(saved);
                CoursePage(main, "C002 数一数", "进入教师学习中心");
                // Waits for three things together: the completion message, the file at the SaveAs
                // path, and a non-zero length.
                Ui.WaitFor(() => Ui.Saw("下载完毕") && File.Exists(saved) && new FileInfo(saved).Length > 0, "the download of the teacher page");

                Ui.SaveAs("/proc/teacher_kit.zip");   // a file that can't be written
                CoursePage(main, "C002 数一数", "进入教师学习中心");
                // The failure message carries the file name after the colon.
                Ui.WaitFor(() => Ui.Saw("下载出错：teacher_kit.zip"), "the failed download of the teacher page");
                App.Close(main);
            });
        }

        [Fact]
        public void Options_KeepTheSystemBrowserAndCoursePagesOpenThere()
        {
            Ui.Run(() =>
            {
                MainForm main = App.StartSignedIn();
                Ui.OnDialog<OptionForm>(f =>
                {
                    // Choosing the system-browser option saves "System Default Browser" as
                    // UrlOpenMethod under the current user's key. After that, a course page opens
                    // in the system browser instead of the embedded one.
                    Ui.All<RadioButton>(f).First(r => r.Text == "在系统默认浏览器打开网页").Checked = true;
                    App.Press(f, "确定");
                });
                Ui.Field<ToolStripMenuItem>(main, "选项ToolStripMenuItem").PerformClick();
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(CommonConst.REGISTRY_KEY))
                {
                    Assert.Equal("System Default Browser", key.GetValue("UrlOpenMethod"));
                }
                App.ExpectPage(Official);
                CoursePage(main, "C001 颜色与形状", "进入课程官网");
                App.AssertOpened(Official);
                App.Close(main);
            });
        }

        [Fact]
        public void ManagementPages_OpenWithTheEncryptedCosNumOrTheCmsSignIn()
        {
            Ui.Run(() =>
            {
                MainForm main = App.StartSignedIn();
                // Any '+' in the cipher text is escaped as %2B so it survives in a query string,
                // where '+' can be read as a space.
                string cosNum = EncryptStringHelper.Encrypt("8001", "YOUR_COURSE_NUMBER_KEY").Replace("+", "%2B");
                string[] pages =
                {
                    "http://www.courses.example/#/office/wlswCardPage?cosNum=" + cosNum,
                    "http://www.courses.example/#/wlswpcxt?cosNum=" + cosNum + "&l=C",
                    "http://203.0.113.10:97/#/login?email=teacher&password=" + ToolFunctions.CalculateMD5("teacher123") + "&cosNum=8001",
                };
                foreach (string page in pages) App.ExpectPage(page);
                Ui.Field<ToolStripMenuItem>(main, "学习卡管理ToolStripMenuItem").PerformClick();
                Ui.Field<ToolStripButton>(main, "toolStripBtnEvaluateManage").PerformClick();
                Ui.Field<ToolStripMenuItem>(main, "因材施教管理ToolStripMenuItem").PerformClick();
                // All three clicks must have sent their pages to the system browser.
                App.AssertOpened(pages);
                App.Close(main);
            });
        }

        [Fact]
        public void LectureHallAndCloudDisk_StartWithTheAccount()
        {
            Ui.Run(() =>
            {
                MainForm main = App.StartSignedIn();
                // The lecture hall address carries the account name and password as plain query
                // values.
                string hall = "http://www.coursehub.example/#/loginfbwl?&cosNum=8001&userName=teacher&password=teacher123";
                App.ExpectPage(hall);
                Ui.Field<ToolStripMenuItem>(main, "启动蜜小蜂讲堂ToolStripMenuItem").PerformClick();
                App.AssertOpened(hall);

                Ui.Field<ToolStripButton>(main, "toolStripBtnCloudDisk").PerformClick();
                // With no install folder registered yet, the cloud disk button reports that its
                // start file is missing.
                Assert.True(Ui.Saw("未找到蜂堡云盘启动文件"));

                // the cloud disk as its installer leaves it: a program in the folder registered as InstallDirectory
                string folder = App.NewTempDir("cp-disk");
                string started = Path.Combine(folder, "started.txt");
                // The script writes each argument it receives on its own line into started.txt;
                // chmod +x below makes it runnable.
                File.WriteAllText(Path.Combine(folder, "蜂堡云盘.exe"), "#!/bin/sh\nprintf '%s\\n' \"$@\" > '" + started + "'\n");
                App.Run("chmod", "+x " + Path.Combine(folder, "蜂堡云盘.exe"));
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(CommonConst.REGISTRY_KEY_CLOUDDISK))
                {
                    key.SetValue("InstallDirectory", folder);
                }
                Ui.Field<ToolStripMenuItem>(main, "启动蜂堡云盘ToolStripMenuItem").PerformClick();
                // Waits for all three lines, then expects the account, the password and the cosNum
                // in that order.
                Ui.WaitFor(() => File.Exists(started) && File.ReadAllLines(started).Length == 3, "the cloud disk");
                Assert.Equal(new[] { "teacher", "teacher123", "8001" }, File.ReadAllLines(started));
                App.Close(main);
            });
        }
    }
}
