/*
 * Rewrites language.xml in the program folder before checks and reads back what GlobalResource
 * returns for it, then how the main window looks and signs in. The constructor resets state
 * through App.Clean. Dispose copies the shipped language.xml back, so one test's settings never
 * reach the next test or class. Settings always writes all three elements together.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CoursePlayer.Tests
{
    // language.xml sets the edition, the UI language and the sign-in method.
    public class LanguageTests : IDisposable
    {
        public LanguageTests()
        {
            App.Clean();
        }

        /// <summary>
        /// xUnit calls this after each test. Overwriting with the build output's copy restores the
        /// settings the other test classes start from.
        /// </summary>
        public void Dispose()
        {
            File.Copy(Path.Combine(App.Bin, "language.xml"), Path.Combine(App.Dir, "language.xml"), true);
        }

        private static void Settings(string global, string language, string verification)
        {
            File.WriteAllText(Path.Combine(App.Dir, "language.xml"), "<LangSettings><IsGlobalVersion>" + global + "</IsGlobalVersion><CurrentLanguage>"
                + language + "</CurrentLanguage><Verification>" + verification + "</Verification></LangSettings>");
        }

        [Fact]
        public void ChineseEdition_ShowsChineseAndSignsInAsItsSettingsSay()
        {
            // The non-global edition ignores the configured English: it reports Chinese, returns a
            // Chinese key unchanged, and gives the verification value in lower case.
            Settings("No", "English", "CMS");
            Assert.False(GlobalResource.IsGlobalVersion());
            Assert.Equal("Chinese", GlobalResource.GetLanguage());
            Assert.Equal("退出", GlobalResource.GetString("退出"));
            Assert.Equal("cms", GlobalResource.GetVerificationMethod());
            Ui.Run(() =>
            {
                App.ChooseSeries("思维启蒙系列");
                // The handler tries the COS sample account first. Under cms verification it is
                // refused with an error message, and the CMS account then signs in and sets COSNUM
                // to 9001.
                MainForm main = App.Start(f =>
                {
                    App.SignIn(f, "teacher", "teacher123");
                    App.SignIn(f, "cms@example.com", "cms123");
                });
                Assert.True(Ui.Saw("账号或密码错误"));
                Assert.Equal("9001", MainForm.COSNUM);
                App.Close(main);
            });
        }

        [Fact]
        public void GlobalEdition_ShowsEnglishOrJapanese_SignsInByCms_AndHasNoLectureHallTabs()
        {
            Settings("Yes", "Japanese", "COS");
            // Settings are still found after the working directory moves, because App points the
            // application base at the program folder. The next test's Clean moves the directory
            // back.
            Directory.SetCurrentDirectory(App.NewTempDir("cp-elsewhere"));   // started from another folder
            Assert.Equal("終了", GlobalResource.GetString("退出"));
            // Even with COS written, the global edition reports cms as its sign-in method.
            Settings("Yes", "English", "COS");
            Assert.Equal("cms", GlobalResource.GetVerificationMethod());
            Ui.Run(() =>
            {
                App.ChooseSeries("科学探索系列");
                MainForm main = App.Start(f =>
                {
                    Assert.Contains("Sign In", f.Text);
                    App.SignIn(f, "cms@example.com", "cms123");
                });
                Assert.Equal("9001", MainForm.COSNUM);
                Assert.Equal("File", Ui.Field<ToolStripMenuItem>(main, "文件ToolStripMenuItem").Text);
                Assert.Equal("Beehive Course Platform - 科学探索系列", main.Text);
                // The chosen series shows three course nodes in tab 1, and only one tab page is
                // left: the lecture-hall tabs are gone.
                Assert.Equal(3, Ui.Field<TreeView>(main, "treeView1").Nodes.Count);
                Assert.Single(Ui.Field<TabControl>(main, "tabControl1").TabPages);
                App.Close(main);
            });
        }
    }
}
