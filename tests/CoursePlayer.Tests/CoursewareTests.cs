using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AxWMPLib;
using iTextSharp.text.pdf;
using PdfiumViewer;
using Xunit;

namespace CoursePlayer.Tests
{
    // Downloading courseware from the course storage and viewing it, in tab 1.
    public class CoursewareTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before each one and every test
        /// begins with no Courses folder, no settings and no browser log.
        /// </summary>
        public CoursewareTests()
        {
            App.Clean();
        }

        /// <summary>
        /// The local copy differs from the portal's file only in its first 2048 bytes, each XORed
        /// with 255. XOR with 255 is its own inverse, so the same flip turns the portal's bytes
        /// into the stored form. Example: bytes 0x00 and 0x41 become 0xFF and 0xBE, bytes from
        /// index 2048 on are unchanged, and a file shorter than 2048 bytes is flipped whole.
        /// </summary>
        private static byte[] AsStored(string file)
        {
            byte[] data = File.ReadAllBytes(Path.Combine(App.DataDir, "Courses", file));
            for (int i = 0; i < data.Length && i < 2048; i++) data[i] ^= 255;
            return data;
        }

        /// <summary>
        /// Both conditions must hold before the wait ends, so neither a stale status text nor one
        /// finished file ends it alone. The extra 300 ms pump lets messages posted after completion
        /// run before the caller reads the files.
        /// </summary>
        private static void Download(MainForm main, TreeNode node, string menu)
        {
            TreeView tree = Ui.Field<TreeView>(main, "treeView1");
            Ui.MouseDown(tree, node, MouseButtons.Right);
            Ui.ContextMenuClick(tree, menu);
            Label status = Ui.Field<Label>(main, "lblProgress");
            Ui.WaitFor(() => AllBlack(node) && status.Text == "下载完成！", "the download of " + node.Text);
            Ui.Pump(300);
        }

        /// <summary>
        /// Recursive: a leaf needs only its own color to be black, while a folder node also needs
        /// every descendant, so one grey file anywhere below keeps the result false.
        /// </summary>
        private static bool AllBlack(TreeNode node)
        {
            return node.ForeColor == Color.Black && node.Nodes.Cast<TreeNode>().All(AllBlack);
        }

        [Fact]
        public void Download_FetchesACourseAndACategoryIntoCourses_AndTheirNodesTurnBlack()
        {
            Ui.Run(() =>
            {
                MainForm main = App.StartSignedIn();
                TreeView tree = Ui.Field<TreeView>(main, "treeView1");
                TreeNode c002 = tree.Nodes[1];
                Download(main, c002, "下载该课程");
                Assert.Equal(AsStored("C002/numbers.mp4"), File.ReadAllBytes(Path.Combine(App.Dir, "Courses", "C002", "numbers.mp4")));
                Assert.Equal(AsStored("C002/cards/two.png"), File.ReadAllBytes(Path.Combine(App.Dir, "Courses", "C002", "cards", "two.png")));

                // A category node's download writes its files straight into the course folder,
                // C003/drum.jpg, not into a folder named after the category.
                TreeNode category = Ui.Node(tree, "C003 有趣的声音", "课堂资料");
                Download(main, category, "下载该目录");
                Assert.True(File.Exists(Path.Combine(App.Dir, "Courses", "C003", "drum.jpg")));

                // downloading again asks first
                Ui.OnMessage("确定要执行该操作吗", DialogResult.Cancel);
                Ui.MouseDown(tree, c002, MouseButtons.Right);
                Ui.ContextMenuClick(tree, "重新下载该课程");
                Assert.True(Ui.Saw("确定要执行该操作吗"));
                // Cancelling the confirmation leaves the earlier download in place, so the first
                // child stays black.
                Assert.Equal(Color.Black, c002.Nodes[0].ForeColor);
                App.Close(main);
            });
        }

        [Fact]
        public void Download_IsRefusedWhileAnotherRuns()
        {
            Ui.Run(() =>
            {
                MainForm main = App.StartSignedIn();
                TreeView tree = Ui.Field<TreeView>(main, "treeView1");
                // Writing a progress text into the status label is enough for the program to treat
                // a download as running. Both the course download and the single-courseware
                // download below must then be refused, which gives two wait messages and no files.
                Ui.Field<Label>(main, "lblProgress").Text = "下载进度：40%";
                Ui.MouseDown(tree, tree.Nodes[2], MouseButtons.Right);
                Ui.ContextMenuClick(tree, "下载该课程");
                TreeNode pdf = Ui.Node(tree, "C002 数一数", "练习册");
                Ui.MouseDown(tree, pdf, MouseButtons.Right);
                Ui.ContextMenuClick(tree, "下载该课件");
                Assert.Equal(2, Ui.Shown.Count(s => s.Contains("请等待文件下载完成后再操作")));
                Assert.False(Directory.Exists(Path.Combine(App.Dir, "Courses", "C003")));
                Assert.False(File.Exists(Path.Combine(App.Dir, "Courses", "C002", "workbook.pdf")));

                // the progress of a file that has finished, arriving late, does not leave the program busy
                Ui.Field<Label>(main, "lblProgress").Text = "下载完成！";
                // DownloadProgressChangedEventArgs has no public constructor, so reflection builds
                // one. It carries 100 percent, no user state and 10 of 10 bytes, as a finished
                // file's last report would.
                object lateProgress = System.Activator.CreateInstance(typeof(System.Net.DownloadProgressChangedEventArgs),
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new object[] { 100, null, 10L, 10L }, null);
                // The handler must not write a progress text back over the completion text, or the
                // program would keep refusing downloads as in the first half of this test.
                Ui.Call(main, "DownloadProgressCallback", new System.Net.WebClient(), lateProgress);
                Assert.Equal("下载完成！", Ui.Field<Label>(main, "lblProgress").Text);
                App.Close(main);
            });
        }

        [Fact]
        public void View_ShowsEachTypeOfCoursewareInItsViewer()
        {
            Ui.Run(() =>
            {
                MainForm main = App.StartSignedIn();
                TreeView tree = Ui.Field<TreeView>(main, "treeView1");
                // All of C001 is fetched first, and the subtree wait makes every node clicked
                // below have its file on disk.
                Download(main, tree.Nodes[0], "重新下载该课程");

                Ui.MouseDown(tree, Ui.Node(tree, "C001 颜色与形状", "第一单元 观察", "课程介绍视频"), MouseButtons.Left);
                AxWindowsMediaPlayer player = Ui.Field<AxWindowsMediaPlayer>(main, "axWindowsMediaPlayer1");
                Assert.True(player.Visible);
                Assert.Equal(WMPLib.WMPPlayState.wmppsPlaying, player.playState);
                // The player is given the original bytes rather than the flipped local copy, so
                // the comparison is against the portal's file as it is.
                Assert.Equal(File.ReadAllBytes(Path.Combine(App.DataDir, "Courses", "C001", "intro.mp4")), File.ReadAllBytes(player.URL));

                Ui.MouseDown(tree, Ui.Node(tree, "C001 颜色与形状", "第一单元 观察", "教师讲义"), MouseButtons.Left);
                PdfViewer viewer = Ui.Field<PdfViewer>(main, "pdfViewer1");
                Assert.True(viewer.Visible);
                // Every item on the PDF viewer's toolbar is available for this course, the
                // opposite of C002's workbook in the last test.
                Assert.True(Ui.All<ToolStrip>(viewer).First().Items.Cast<ToolStripItem>().All(b => b.Available));
                // iTextSharp reads the shown file's first page resources, and one of its fonts
                // must have STSong-Light as its base font.
                PdfReader reader = new PdfReader(viewer.Document.FileName);
                PdfDictionary fonts = reader.GetPageN(1).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Font);
                Assert.Contains(fonts.Keys.Cast<PdfName>(), k => fonts.GetAsDict(k).GetAsName(PdfName.Basefont).ToString().Contains("STSong-Light"));
                reader.Close();

                Ui.MouseDown(tree, Ui.Node(tree, "C001 颜色与形状", "第一单元 观察", "观察图片组"), MouseButtons.Left);
                FlowLayoutPanel thumbnails = Ui.Field<FlowLayoutPanel>(main, "flowLayoutPanel1");
                Assert.Equal(3, thumbnails.Controls.Count);
                // The handler is registered before the thumbnail click because the picture dialog
                // is modal and opens inside it. Pressing next must show the very Image object of
                // the second thumbnail.
                Ui.OnDialog<ShowPicForm>(f =>
                {
                    App.Press(f, "下一张");
                    Assert.Same(((PictureBox)thumbnails.Controls[1]).Image, Ui.All<PictureBox>(f).First().Image);
                    f.Close();
                });
                Ui.Call(thumbnails.Controls[0], "OnClick", System.EventArgs.Empty);
                Assert.True(Ui.Saw("蜂堡课程平台"));

                Ui.MouseDown(tree, Ui.Node(tree, "C001 颜色与形状", "第二单元 表达", "主题海报"), MouseButtons.Left);
                PictureBox picture = Ui.Field<PictureBox>(main, "pictureBox1");
                Assert.True(picture.Visible);
                Assert.NotNull(picture.Image);

                Ui.MouseDown(tree, Ui.Node(tree, "C001 颜色与形状", "第二单元 表达", "儿歌文本"), MouseButtons.Left);
                TextBox text = Ui.Field<TextBox>(main, "textBox1");
                Assert.Equal(File.ReadAllText(Path.Combine(App.DataDir, "Courses", "C001", "song.txt")), text.Text);
                float size = text.Font.SizeInPoints;
                Ui.Field<ToolStripButton>(main, "toolStripBtnZoomin").PerformClick();
                // Zoom-in grows the text box font by exactly one point, for example 12 to 13.
                Assert.Equal(size + 1, text.Font.SizeInPoints);

                // The script for this exact address must exist before the click. Any other address
                // would find no program and be logged nowhere.
                App.ExpectPage("http://www.course-portal.example/pages/intro.html?skipPassword=true");
                Ui.MouseDown(tree, Ui.Node(tree, "C001 颜色与形状", "第二单元 表达", "在线资源"), MouseButtons.Left);
                App.AssertOpened("http://www.course-portal.example/pages/intro.html?skipPassword=true");

                // Clicking an Office file after a text file must hide the text box and show the
                // web browser control.
                Ui.MouseDown(tree, Ui.Node(tree, "C001 颜色与形状", "第一单元 观察", "教案文档"), MouseButtons.Left);
                Assert.False(text.Visible);
                Assert.True(Ui.Field<WebBrowser>(main, "webBrowser1").Visible);
                // handed to the web browser control as a .docx beside the other temporary files (a Windows viewer)
                string temp = (string)Ui.Call(main, "GetTempFileFullPath", App.Dir + "/Courses/C001/plan.docx");
                // The name GetTempFileFullPath returns, with a .docx extension, holds the decoded
                // document, byte for byte the portal's plan.docx.
                Assert.Equal(File.ReadAllBytes(Path.Combine(App.DataDir, "Courses", "C001", "plan.docx")), File.ReadAllBytes(Path.ChangeExtension(temp, ".docx")));
                App.Close(main);
            });
        }

        [Fact]
        public void View_ShowsThePdfSaveAndPrintButtonsAsTheCourseAllows()
        {
            Ui.Run(() =>
            {
                MainForm main = App.StartSignedIn();
                TreeView tree = Ui.Field<TreeView>(main, "treeView1");
                TreeNode pdf = Ui.Node(tree, "C002 数一数", "练习册");
                Ui.MouseDown(tree, pdf, MouseButtons.Right);
                Ui.ContextMenuClick(tree, "下载该课件");
                // Only the single courseware is downloaded, so waiting on its own node is enough.
                Ui.WaitFor(() => pdf.ForeColor == Color.Black, "the PDF");
                Ui.MouseDown(tree, pdf, MouseButtons.Left);
                PdfViewer viewer = Ui.Field<PdfViewer>(main, "pdfViewer1");
                Assert.NotNull(viewer.Document);
                // C002 allows neither saving nor printing, so none of the viewer's toolbar items
                // is available.
                Assert.True(Ui.All<ToolStrip>(viewer).First().Items.Cast<ToolStripItem>().All(b => !b.Available));
                App.Close(main);
            });
        }
    }
}
