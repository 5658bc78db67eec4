/*
 * Signs in through the login form and checks the static account state on MainForm, the registry
 * values and the course file written afterwards. A good sign-in fills COSNUM, STAFFID, STAFFNAME
 * and CourseNumList. Bad attempts keep the form open with a message, and closing the form ends
 * start-up with an ObjectDisposedException. The curriculum test decrypts Courses/courses.json
 * under App.Dir and then switches series through the curriculum center menu.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace CoursePlayer.Tests
{
    // Sign-in and the curriculum center, against the portal stand-in.
    public class SignInTests
    {
        public SignInTests()
        {
            App.Clean();
        }

        [Fact]
        public void SignIn_SetsTheAccountAndItsLicencesAndOpensTheMainWindow()
        {
            Ui.Run(() =>
            {
                MainForm main = App.StartSignedIn();
                Assert.True(main.Visible);
                Assert.Equal("8001", MainForm.COSNUM);
                Assert.Equal("S01", MainForm.STAFFID);
                Assert.Equal("王老师", MainForm.STAFFNAME);
                // C103, which the other series' course file contains, must not be in this
                // account's list.
                Assert.Contains("BEECLASS8001", MainForm.CourseNumList.Cast<string>());
                Assert.DoesNotContain("C103", MainForm.CourseNumList.Cast<string>());
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(CommonConst.REGISTRY_KEY))
                {
                    // The account's cosNum is kept under CosNum in the current user's registry
                    // key.
                    Assert.Equal("8001", key.GetValue("CosNum"));
                }
                App.Close(main);
            });
        }

        [Fact]
        public void SignIn_TellsAWrongPasswordAndAnEmptyField_AndClosingItEndsTheProgram()
        {
            Ui.Run(() =>
            {
                bool ended = false;
                try
                {
                    App.Start(f =>
                    {
                        // A wrong password and then an empty password each leave the form open
                        // with its own message.
                        App.SignIn(f, "teacher", "wrong");
                        Assert.True(f.Visible);
                        App.SignIn(f, "teacher", "");
                        Assert.True(f.Visible);
                        f.Close();
                    });
                }
                catch (ObjectDisposedException)
                {
                    // as in Program.Main: Application.Exit() in Load has released the main window
                    ended = true;
                }
                Assert.True(Ui.Saw("账号或密码错误"));
                Assert.True(Ui.Saw("请输入账号和密码"));
                // IsAccess stays false after the failed attempts, and it is false for the whole
                // test.
                Assert.False(MainForm.IsAccess);
                Assert.True(ended);
                // No window went through App.Close, so messages are pumped and the static tray
                // icon is disposed here.
                Ui.Pump(500);
                MainForm.notifyIcon.Dispose();
            });
        }

        [Fact]
        public void CurriculumCenter_SavesTheChosenSeriesEncryptedAndRebuildsTheTree()
        {
            Ui.Run(() =>
            {
                MainForm main = App.StartSignedIn("科学探索系列");
                // The course file is stored encrypted, and decrypting it with the password yields
                // JSON that includes C103.
                string json = EncryptStringHelper.Decrypt(File.ReadAllText(Path.Combine(App.Dir, "Courses", "courses.json")), "YOUR_ENCRYPTION_PASSWORD");
                Assert.Contains("C103", json);
                Assert.Equal("蜂堡课程平台 - 科学探索系列", main.Text);
                TreeView tree = Ui.Field<TreeView>(main, "treeView1");
                // The tree lists only C101 and C102, although the JSON also names C103.
                Assert.Equal(new[] { "C101 水的旅行", "C102 植物的生长" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));

                // The series is chosen before the menu click, so the curriculum center picks it
                // up. The title, the tree (3 courses) and CurriculumName in the registry all
                // follow it.
                App.ChooseSeries("思维启蒙系列");
                Ui.Field<ToolStripMenuItem>(main, "课程管理中心ToolStripMenuItem").PerformClick();
                Assert.Equal("蜂堡课程平台 - 思维启蒙系列", main.Text);
                Assert.Equal(3, tree.Nodes.Count);
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(CommonConst.REGISTRY_KEY))
                {
                    Assert.Equal("思维启蒙系列", key.GetValue("CurriculumName"));
                }
                App.Close(main);
            });
        }
    }
}
