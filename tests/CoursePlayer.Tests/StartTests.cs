/*
 * Starts the program in trial, offline and signed-in modes and checks the title, the course tree
 * and which menus, toolbar items and tabs remain. App.Start takes a callback that presses a
 * login-form button, while App.StartSignedIn goes through a full sign-in. Offline use depends on a
 * saved sign-in: one test signs in and closes first, and the other finds none after App.Clean and
 * is refused. Texts flattens a node collection into its labels for sequence comparisons.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CoursePlayer.Tests
{
    // Trial, offline and the course tree.
    public class StartTests
    {
        public StartTests()
        {
            App.Clean();
        }

        private static string[] Texts(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        }

        [Fact]
        public void Trial_ShowsTheTrialCoursesUnderTheTrialTitleWithTheRestrictedMenusHidden()
        {
            Ui.Run(() =>
            {
                // The trial tree below must still fill while the working directory points at this
                // empty folder.
                Directory.SetCurrentDirectory(App.NewTempDir("cp-elsewhere"));   // started from another folder
                MainForm main = App.Start(f => App.Press(f, "试用"));
                Assert.True(CommonConst.IS_TRIAL);
                Assert.Equal(new[] { "T001 试用课：小小建筑师", "T002 试用课：小小音乐家" }, Texts(Ui.Field<TreeView>(main, "treeView1").Nodes));
                Assert.Equal("蜂堡课程平台 - 未来思维试用版系列", main.Text);
                // The curriculum menu stays present but disabled, while the thinking menu and
                // toolbar items 2, 3, 4 and 8 are hidden through Available.
                Assert.False(Ui.Field<ToolStripMenuItem>(main, "课程管理中心ToolStripMenuItem").Enabled);
                Assert.False(Ui.Field<ToolStripMenuItem>(main, "未来思维ToolStripMenuItem").Available);
                ToolStrip bar = Ui.Field<ToolStrip>(main, "toolStripMainWnd");
                Assert.All(new[] { 2, 3, 4, 8 }, i => Assert.False(bar.Items[i].Available));
                Assert.Single(Ui.Field<TabControl>(main, "tabControl1").TabPages);
                App.Close(main);
            });
        }

        [Fact]
        public void Offline_UsesTheLastSignInWithoutDownloadsAndWithoutTheLectureHallTabs()
        {
            Ui.Run(() =>
            {
                // Signing in and closing once leaves the record that offline start reads back,
                // including cosNum 8001.
                App.Close(App.StartSignedIn());
                MainForm main = App.Start(f => App.Press(f, "离线使用"));
                Assert.True(MainForm.IsOffline);
                Assert.Equal("8001", MainForm.COSNUM);
                Assert.Equal("蜂堡课程平台 - 思维启蒙系列（离线模式）", main.Text);
                Assert.Single(Ui.Field<TabControl>(main, "tabControl1").TabPages);
                TreeView tree = Ui.Field<TreeView>(main, "treeView1");
                Assert.Equal(3, tree.Nodes.Count);
                // A right-click on a course leaves ContextMenu null offline, so no course pages
                // can be opened.
                Ui.MouseDown(tree, tree.Nodes[1], MouseButtons.Right);
                Assert.Null(tree.ContextMenu);
                App.Close(main);
            });
        }

        [Fact]
        public void Offline_IsRefusedWhenNoSignInWasSaved()
        {
            Ui.Run(() =>
            {
                // IsAccess is static and is reset here because the form is shown directly, without
                // App.Start.
                MainForm.IsAccess = false;
                LoginForm form = new LoginForm();
                form.Show();
                App.Press(form, "离线使用");
                Assert.True(Ui.Saw("没有找到登录记录"));
                Assert.False(MainForm.IsAccess);
                Assert.True(form.Visible);
                form.Close();
            });
        }

        [Fact]
        public void Tree_ShowsTheLicensedCoursesWithCategoriesAnIconPerTypeAndGreyForNotDownloaded()
        {
            Ui.Run(() =>
            {
                MainForm main = App.StartSignedIn();
                TreeView tree = Ui.Field<TreeView>(main, "treeView1");
                Assert.Equal(new[] { "C001 颜色与形状", "C002 数一数", "C003 有趣的声音" }, Texts(tree.Nodes));
                TreeNode c001 = tree.Nodes[0];
                Assert.Equal(new[] { "第一单元 观察", "第二单元 表达" }, Texts(c001.Nodes));
                // Category nodes take ICON_FOLDER, while leaves take an icon chosen by resource
                // type, as the next two checks show.
                Assert.All(c001.Nodes.Cast<TreeNode>(), n => Assert.Equal(CommonConst.ICON_FOLDER, n.ImageIndex));
                Assert.Equal(new[] { "课程介绍视频", "教师讲义", "观察图片组", "教案文档" }, Texts(c001.Nodes[0].Nodes));
                Assert.Equal(new[] { CommonConst.ICON_VIDEO, CommonConst.ICON_PDF, CommonConst.ICON_PICLIST, CommonConst.ICON_WORD },
                    c001.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.ImageIndex));
                Assert.Equal(new[] { CommonConst.ICON_PIC, CommonConst.ICON_PIC, CommonConst.ICON_TXT, CommonConst.ICON_URL },
                    c001.Nodes[1].Nodes.Cast<TreeNode>().Select(n => n.ImageIndex));

                // nothing is downloaded: all grey but the web page, whose category and course show black
                Assert.All(c001.Nodes[0].Nodes.Cast<TreeNode>(), n => Assert.Equal(Color.LightGray, n.ForeColor));
                Assert.Equal(Color.LightGray, c001.Nodes[0].ForeColor);
                Assert.Equal(Color.Black, Ui.Node(tree, "C001 颜色与形状", "第二单元 表达", "在线资源").ForeColor);
                Assert.Equal(Color.Black, c001.Nodes[1].ForeColor);
                Assert.Equal(Color.Black, c001.ForeColor);
                // The second course is grey throughout, yet its first child still shows the video
                // icon, so the icon follows the type and not the download state.
                Assert.Equal(Color.LightGray, tree.Nodes[1].ForeColor);
                Assert.Equal(CommonConst.ICON_VIDEO, tree.Nodes[1].Nodes[0].ImageIndex);
                App.Close(main);
            });
        }
    }
}
