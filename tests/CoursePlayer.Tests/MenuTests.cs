/*
 * Drives the main window's menus and tray icon and asserts on the message boxes and dialogs they
 * raise. The constructor runs App.Clean, and then each fact runs inside Ui.Run. A fact starts a
 * window, clicks menu items looked up by field name, and either closes the window or checks that
 * it has exited. Replies to message boxes and dialogs are registered with Ui.OnMessage and
 * Ui.OnDialog before the click that shows them, and Ui.SaveAs is set before each download so the
 * file can be checked afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CoursePlayer.Tests
{
    // Installers, version checks, about, close and tray, exit.
    public class MenuTests
    {
        public MenuTests()
        {
            App.Clean();
        }

        private static void Click(MainForm main, string item)
        {
            // Menu items are MainForm fields reached by name, and PerformClick raises their Click
            // event as a user click would.
            Ui.Field<ToolStripMenuItem>(main, item).PerformClick();
        }

        [Fact]
        public void Installers_DownloadWithProgressAndTheMessageThatMatchesTheFile()
        {
            Ui.Run(() =>
            {
                MainForm main = App.StartSignedIn();
                GroupBox progress = Ui.Field<GroupBox>(main, "groupBoxDownload");
                Ui.SaveAs("/proc/thinking-app.zip");   // a file that can't be written
                Click(main, "下载蜂堡未来思维互动平台ToolStripMenuItem1");
                // The first attempt must fail: the error message appears, the progress box closes,
                // and no success message is shown.
                Ui.WaitFor(() => Ui.Saw("下载出错") && !progress.Visible, "the failed download");
                Assert.False(Ui.Saw("文件下载成功"));

                string dir = App.NewTempDir("cp-setup");
                Ui.SaveAs(Path.Combine(dir, "thinking-app.zip"));
                Click(main, "下载蜂堡未来思维互动平台ToolStripMenuItem1");
                // The progress box is already visible right after the click, and its closing is
                // only waited for later, so the download finishes after the click has returned.
                Assert.True(progress.Visible);
                Ui.WaitFor(() => Ui.Saw("解压缩之后无需安装"), "the download of the thinking app");
                Ui.WaitFor(() => !progress.Visible, "the progress to close");
                // After the progress box closes, the course tree is visible again.
                Assert.True(Ui.Field<TreeView>(main, "treeView1").Visible);
                // 'P' opens the PK signature of a zip archive, so the saved file starts like an
                // archive.
                Assert.Equal((byte)'P', File.ReadAllBytes(Path.Combine(dir, "thinking-app.zip"))[0]);

                Ui.SaveAs(Path.Combine(dir, "cloud_disk_setup.zip"));
                Click(main, "下载蜂堡云盘ToolStripMenuItem1");
                Ui.WaitFor(() => !progress.Visible && File.Exists(Path.Combine(dir, "cloud_disk_setup.zip")), "the download of the cloud disk");
                Assert.Equal((byte)'P', File.ReadAllBytes(Path.Combine(dir, "cloud_disk_setup.zip"))[0]);
                App.Close(main);
            });
        }

        [Fact]
        public void VersionCheck_TellsThatThereIsNoNewVersion_OrDownloadsTheUpdateAndCloses()
        {
            Ui.Run(() =>
            {
                MainForm main = App.StartSignedIn();
                Click(main, "检测是否有新版本ToolStripMenuItem");
                Assert.True(Ui.Saw("没有发现新版本"));

                App.SetVersions("3.3.0.0", "1.0.0");
                string setup = Path.Combine(App.NewTempDir("cp-setup"), "course_platform_installer_cn.zip");
                // Answering Yes starts the download; the test then expects the window to exit and
                // the setup file to be non-empty.
                Ui.OnMessage("发现新版本！是否立即下载并安装", DialogResult.Yes);
                Ui.SaveAs(setup);
                Click(main, "检测是否有新版本ToolStripMenuItem");
                Ui.WaitFor(() => Ui.Saw("解压缩后双击目录下的"), "the update");
                Assert.StartsWith("https://", Ui.Field<string>(main, "_serverFileToDownload"));
                App.Exited(main);
                Assert.True(new FileInfo(setup).Length > 0);
            });
        }

        [Fact]
        public void VersionCheck_ForcesANewMajorVersion_AndAsksForANewBuildOnlyWhenAsked()
        {
            Ui.Run(() =>
            {
                App.Close(App.StartSignedIn());
                App.SetVersions("3.2.1.0", "1.0.0");
                MainForm main = App.StartSignedIn();
                Assert.False(Ui.Saw("发现新版本"));
                Ui.OnMessage("发现新版本！是否立即下载并安装", DialogResult.No);
                Click(main, "检测是否有新版本ToolStripMenuItem");
                Assert.True(Ui.Saw("发现新版本！是否立即下载并安装"));
                Assert.False(main.IsDisposed);
                App.Close(main);

                App.SetVersions("4.0.0.0", "1.0.0");
                Ui.OnMessage("否则系统无法使用", DialogResult.No);
                Assert.Throws<ObjectDisposedException>(() => App.StartSignedIn());
                Assert.True(Ui.Saw("发现新版本！请下载并安装，否则系统无法使用"));
                Ui.Pump(500);
                // notifyIcon is static on MainForm and outlives the released window, so it is
                // disposed here by hand.
                MainForm.notifyIcon.Dispose();
            });
        }

        [Fact]
        public void CurriculumVersion_NewerOnThePortalOpensTheCurriculumCenterAtStart()
        {
            Ui.Run(() =>
            {
                App.Close(App.StartSignedIn());
                // Curriculum version 1.1.0 is above the 1.0.0 used elsewhere. With a series
                // chosen, start-up applies it: the title names that series and the tree shows its
                // 2 courses.
                App.SetVersions("3.2.0.0", "1.1.0");
                App.ChooseSeries("科学探索系列");
                MainForm main = App.StartSignedIn();
                Assert.Equal("蜂堡课程平台 - 科学探索系列", main.Text);
                Assert.Equal(2, Ui.Field<TreeView>(main, "treeView1").Nodes.Count);
                App.Close(main);
            });
        }

        [Fact]
        public void About_ShowsTheVersionAndThisComputer()
        {
            Ui.Run(() =>
            {
                MainForm main = App.StartSignedIn();
                string version = null;
                Ui.OnDialog<About>(f =>
                {
                    // The label texts are joined with spaces so Contains can find the version in
                    // any label.
                    version = string.Join(" ", Ui.All<Label>(f).Select(l => l.Text));
                    f.Close();
                });
                Click(main, "关于蜂堡课程平台ToolStripMenuItem");
                Assert.Contains("3.2.0.0", version);
                Click(main, "关于本电脑ToolStripMenuItem");
                // The expected text follows Environment.Is64BitOperatingSystem, so the assertion
                // holds on either kind of system.
                Assert.True(Ui.Saw("当前电脑为" + (Environment.Is64BitOperatingSystem ? "64" : "32") + "位系统，Windows "));
                App.Close(main);
            });
        }

        [Fact]
        public void Close_CancelsMinimizesToTheTrayOrExits_AndTheTrayRestores()
        {
            Ui.Run(() =>
            {
                MainForm main = App.StartSignedIn();
                Ui.OnDialog<CloseOptionForm>(f => App.Press(f, "取消"));
                main.Close();
                // Cancelling the close dialog keeps the window shown, while confirming with the
                // default choice only hides it.
                Assert.True(main.Visible);

                Ui.OnDialog<CloseOptionForm>(f => App.Press(f, "确定"));
                main.Close();
                Assert.False(main.Visible);
                // Ui.Call invokes the tray icon's OnMouseClick with a left click, which shows the
                // window again.
                Ui.Call(MainForm.notifyIcon, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                Assert.True(main.Visible);

                main.Hide();
                // Tray menu item 0 shows the window, and item 1 (used below) exits the program.
                MainForm.notifyIcon.ContextMenuStrip.Items[0].PerformClick();
                Assert.True(main.Visible);

                Ui.OnDialog<CloseOptionForm>(f =>
                {
                    // Choosing the exit option before confirming makes Close release the window.
                    Ui.All<RadioButton>(f).First(r => r.Text == "退出程序").Checked = true;
                    App.Press(f, "确定");
                });
                main.Close();
                Assert.True(main.IsDisposed);
                MainForm.notifyIcon.Dispose();

                main = App.StartSignedIn();
                MainForm.notifyIcon.ContextMenuStrip.Items[1].PerformClick();
                App.Exited(main);
            });
        }

        [Fact]
        public void Exit_AsksFirstWhileADownloadRuns()
        {
            Ui.Run(() =>
            {
                MainForm main = App.StartSignedIn();
                // A progress label that shows a percentage makes exit ask first; Cancel keeps the
                // window. With the label set back to the title text, exit goes ahead.
                Ui.Field<Label>(main, "lblProgress").Text = "下载进度：50%";
                Ui.OnMessage("有文件在下载中", DialogResult.Cancel);
                Click(main, "退出ToolStripMenuItem");
                Assert.True(Ui.Saw("有文件在下载中，继续退出将停止下载"));
                Assert.False(main.IsDisposed);

                Ui.Field<Label>(main, "lblProgress").Text = "蜂堡课程平台";
                Click(main, "退出ToolStripMenuItem");
                App.Exited(main);
            });
        }
    }
}
