using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AxWMPLib;
using PdfiumViewer;
using Xunit;

namespace CoursePlayer.Tests
{
    // My lecture hall (tab 2) and the platform courses (tab 3).
    public class LectureHallTests
    {
        /// <summary>
        /// Read once from the clock. Month nodes are named year-month, so node paths are built as
        /// Year + "-03".
        /// </summary>
        private static readonly string Year = DateTime.Now.Year.ToString();

        public LectureHallTests()
        {
            App.Clean();
        }

        /// <summary>
        /// Selects the named page on the tab control and returns the named tree. Both are looked up
        /// by field name, so a renamed control fails here rather than later.
        /// </summary>
        private static TreeView OpenTab(MainForm main, string page, string tree)
        {
            TabControl tabs = Ui.Field<TabControl>(main, "tabControl1");
            tabs.SelectedTab = Ui.Field<TabPage>(main, page);
            return Ui.Field<TreeView>(main, tree);
        }

        private static string[] Texts(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        }

        private static byte[] Upload(string name)
        {
            return File.ReadAllBytes(Path.Combine(App.DataDir, "uploads", name));
        }

        /// <summary>
        /// The cache name of an address is the hex MD5 of the full URL plus a suffix: .tmp right
        /// after download, and _encrypt.tmp once the file has been shown.
        /// </summary>
        private static string Cache(string url, string suffix)
        {
            return Path.Combine(MainForm.MyBeeclassCourseFolder, ToolFunctions.CalculateMD5(url) + suffix);
        }

        /// <summary>
        /// Unlike tab 1's helper, this waits only for the node's own color.
        /// </summary>
        private static void Download(TreeView tree, TreeNode node)
        {
            Ui.MouseDown(tree, node, MouseButtons.Right);
            Ui.ContextMenuClick(tree, "下载该课件");
            Ui.WaitFor(() => node.ForeColor == Color.Black, "the download of " + node.Text);
        }

        // the portal serves new content under the same address; the viewed file is downloaded again
        private static void Redownload(MainForm main, TreeView tree, TreeNode node, string name, string newContent)
        {
            // Overwriting the upload under its old name keeps the address, and so the cache name,
            // the same.
            File.Copy(Path.Combine(App.DataDir, "uploads", newContent), Path.Combine(App.DataDir, "uploads", name), true);
            // OK is queued before the click because the confirmation box opens inside the menu
            // handler.
            Ui.OnMessage("确定要执行该操作吗", DialogResult.OK);
            Ui.MouseDown(tree, node, MouseButtons.Right);
            Ui.ContextMenuClick(tree, "重新下载该课件");
            Label status = Ui.Field<Label>(main, "lblProgress");
            // Either the completion text or the platform title text ends the wait.
            Ui.WaitFor(() => status.Text == "下载完成！" || status.Text == "蜂堡课程平台", "the new download of " + node.Text);
            // Clicking the node again makes the viewer load the newly downloaded file.
            Ui.MouseDown(tree, node, MouseButtons.Left);
        }

        // the text of the QR code that the course info dialog shows on the screen
        private static string QRCodeOfInfo(Button info)
        {
            string qr = null;
            // Registered before the click because the info dialog is modal and shown inside it.
            // The 300 ms pump lets it paint before its client area is copied from the screen.
            Ui.OnDialog<NormeroInfo>(f =>
            {
                Ui.Pump(300);
                using (Bitmap shown = new Bitmap(f.ClientSize.Width, f.ClientSize.Height))
                {
                    using (Graphics g = Graphics.FromImage(shown))
                    {
                        g.CopyFromScreen(f.PointToScreen(Point.Empty), Point.Empty, shown.Size);
                    }
                    // ZXing's Decode returns null when no code is found, and the null-conditional
                    // turns that into a null result instead of an exception.
                    qr = new ZXing.BarcodeReader().Decode(shown)?.Text;
                }
                f.Close();
            });
            info.PerformClick();
            // qr is set only by the handler, which runs inside PerformClick, so it is ready here.
            return qr;
        }

        [Fact]
        public void MyLectureHall_ShowsActivitiesAndCourses_DownloadsAndShowsTheirFiles()
        {
            Ui.Run(() =>
            {
                MainForm main = App.StartSignedIn();
                TreeView tree = OpenTab(main, "tabPage2", "treeView2");
                Assert.Equal(new[] { "幼儿科学探索（大班）", "创意美术（中班）" }, Ui.Field<ComboBox>(main, "comboBox1").Items.Cast<CourseInfo>().Select(c => c.CourseName));

                // activity mode: this year's activities by month, with the observation-record QR code
                TreeNode record = Ui.Node(tree, Year + "-03", "春季科学小实验", "ADT观察记录");
                // No mode button is pressed first: the activity node is found at once, and showing
                // the record puts an image in the picture box.
                Assert.Equal(CommonConst.ICON_ADTQRCODE, record.ImageIndex);
                Ui.MouseDown(tree, record, MouseButtons.Left);
                Assert.True(Ui.Field<PictureBox>(main, "pictureBox1").Visible);
                Assert.NotNull(Ui.Field<PictureBox>(main, "pictureBox1").Image);

                // course mode: the video downloads as <md5>.tmp and is stored as <md5>_encrypt.tmp when first shown
                Ui.Field<Button>(main, "btnCourse").PerformClick();
                string url = "http://files.platform.example/uploads/magnets.mp4";
                TreeNode video = Ui.Node(tree, Year + "-03", "第1周 认识磁铁", "磁铁的秘密（视频）");
                Assert.Equal(CommonConst.ICON_VIDEO, video.ImageIndex);
                // Light grey marks courseware not yet on disk, and Download waits for it to turn
                // black.
                Assert.Equal(Color.LightGray, video.ForeColor);
                Download(tree, video);
                Assert.Equal(Upload("magnets.mp4"), File.ReadAllBytes(Cache(url, ".tmp")));
                Ui.MouseDown(tree, video, MouseButtons.Left);
                AxWindowsMediaPlayer player = Ui.Field<AxWindowsMediaPlayer>(main, "axWindowsMediaPlayer1");
                Assert.Equal(Upload("magnets.mp4"), File.ReadAllBytes(player.URL));
                // Viewing replaces the plain .tmp with an _encrypt.tmp copy whose first 2048 bytes
                // are XORed with 255, while the player still receives the plain bytes.
                Assert.False(File.Exists(Cache(url, ".tmp")));
                byte[] stored = File.ReadAllBytes(Cache(url, "_encrypt.tmp"));
                Assert.Equal(Upload("magnets.mp4").Select((b, i) => i < 2048 ? (byte)(b ^ 255) : b), stored);
                // New content under the same address must reach the player after the re-download.
                Redownload(main, tree, video, "magnets.mp4", "lab.mp4");
                Assert.Equal(Upload("lab.mp4"), File.ReadAllBytes(player.URL));

                TreeNode text = Ui.Node(tree, Year + "-03", "第1周 认识磁铁", "实验说明");
                Ui.MouseDown(tree, text, MouseButtons.Left);
                // Text courseware is shown without a download step; the node becomes selected and
                // the box holds the upload's text.
                Assert.Same(text, tree.SelectedNode);
                Assert.Equal(File.ReadAllText(Path.Combine(App.DataDir, "uploads", "magnets.txt")), Ui.Field<TextBox>(main, "textBox1").Text);

                // an Office file after the text: the page control, not the text box
                TreeNode plan = Ui.Node(tree, Year + "-03", "第2周 水的旅行", "水循环教案");
                // Unlike the text, the Office file must be downloaded before it can be shown.
                Download(tree, plan);
                Ui.MouseDown(tree, plan, MouseButtons.Left);
                Assert.False(Ui.Field<TextBox>(main, "textBox1").Visible);
                Assert.True(Ui.Field<WebBrowser>(main, "webBrowser1").Visible);

                App.ExpectPage("http://www.course-portal.example/pages/lab.html?skipPassword=true");
                Ui.MouseDown(tree, Ui.Node(tree, Year + "-03", "第2周 水的旅行", "水的旅行网页"), MouseButtons.Left);
                App.AssertOpened("http://www.course-portal.example/pages/lab.html?skipPassword=true");

                // The info dialog's QR code encodes the course guide address with this
                // lecture-hall course's ID and number.
                Assert.Equal("http://www.coursehub.example/pages/course_guide.html?courseID=LC101&courseNum=LH-101", QRCodeOfInfo(Ui.Field<Button>(main, "btnBeeclassInfo")));
                App.Close(main);
            });
        }

        [Fact]
        public void MyLectureHall_FiltersCalendarsByYearOrUndated_AndShowsAPictureList()
        {
            Ui.Run(() =>
            {
                MainForm main = App.StartSignedIn();
                TreeView tree = OpenTab(main, "tabPage2", "treeView2");
                Ui.Field<Button>(main, "btnCourse").PerformClick();
                ComboBox year = Ui.Field<ComboBox>(main, "comboBox3");
                // The year box starts on the current year and shows only its months, 03 and 04.
                Assert.Equal(Year, year.Text);
                Assert.Equal(new[] { Year + "-03", Year + "-04" }, Texts(tree.Nodes));

                // Setting the selected item rebuilds the tree at once, with no button press. Last
                // year shows only its November node.
                year.SelectedItem = (DateTime.Now.Year - 1).ToString();
                Assert.Equal(new[] { (DateTime.Now.Year - 1) + "-11" }, Texts(tree.Nodes));

                // The undated entry shows only nodes that are tied to no date.
                year.SelectedItem = "日期不挂钩";
                Assert.Equal(new[] { "拓展资源包" }, Texts(tree.Nodes));
                TreeNode pictures = Ui.Node(tree, "拓展资源包", "拓展图片组");
                Assert.Equal(CommonConst.ICON_PICLIST, pictures.ImageIndex);
                Download(tree, pictures);
                Ui.MouseDown(tree, pictures, MouseButtons.Left);
                // The picture list shows one thumbnail for each picture, two here.
                Assert.Equal(2, Ui.Field<FlowLayoutPanel>(main, "flowLayoutPanel1").Controls.Count);

                Ui.Field<Button>(main, "btnActivity").PerformClick();
                // The year is chosen again after switching mode, and the activity tree then holds
                // an undated picture list as well.
                year.SelectedItem = "日期不挂钩";
                Assert.Equal(CommonConst.ICON_PICLIST, Ui.Node(tree, "学期末综合评价", "评价照片").ImageIndex);
                App.Close(main);
            });
        }

        [Fact]
        public void LectureHall_TellsWhatThePortalFailsToGive_AndStaysUsable()
        {
            Ui.Run(() =>
            {
                MainForm main = App.StartSignedIn();
                TreeView tree = OpenTab(main, "tabPage2", "treeView2");
                Ui.Field<Button>(main, "btnCourse").PerformClick();
                // The upload is moved away for a single click and moved straight back, so the
                // portal fails only that request. The text box must show the read-error text
                // instead of the program stopping.
                File.Move(Path.Combine(App.DataDir, "uploads", "magnets.txt"), Path.Combine(App.DataDir, "magnets.txt"));
                Ui.MouseDown(tree, Ui.Node(tree, Year + "-03", "第1周 认识磁铁", "实验说明"), MouseButtons.Left);
                File.Move(Path.Combine(App.DataDir, "magnets.txt"), Path.Combine(App.DataDir, "uploads", "magnets.txt"));
                Assert.Equal("文件读取错误", Ui.Field<TextBox>(main, "textBox1").Text);

                TreeView platform = OpenTab(main, "tabPage3", "treeView2_P3");
                // Tab 3 has its own year box, set to the undated entry to reach the guide node.
                Ui.Field<ComboBox>(main, "comboBox3_P3").SelectedItem = "日期不挂钩";
                File.Move(Path.Combine(App.DataDir, "uploads", "guide.txt"), Path.Combine(App.DataDir, "guide.txt"));
                Ui.MouseDown(platform, Ui.Node(platform, "绘本导读资料", "导读要点"), MouseButtons.Left);
                File.Move(Path.Combine(App.DataDir, "guide.txt"), Path.Combine(App.DataDir, "uploads", "guide.txt"));
                Assert.Equal("文件读取错误", Ui.Field<TextBox>(main, "textBox1").Text);

                // the lecture-hall service answers with an error: each list and the course info tell it
                OpenTab(main, "tabPage2", "treeView2");
                string lecture = Path.Combine(App.DataDir, "lecture.json");
                string saved = File.ReadAllText(lecture);
                // A body that cannot be parsed makes the lecture-hall service answer with an
                // error. The activity list, the course list and the info button must each show the
                // connection message once, three in all, and leave no loading box visible.
                File.WriteAllText(lecture, "{");
                Ui.Field<Button>(main, "btnActivity").PerformClick();
                Ui.Field<Button>(main, "btnCourse").PerformClick();
                Ui.OnDialog<NormeroInfo>(f => f.Close());
                Ui.Field<Button>(main, "btnBeeclassInfo").PerformClick();
                // The data is restored before the assertions, so a failing assertion does not
                // leave later tests with broken data.
                File.WriteAllText(lecture, saved);
                Assert.Equal(3, Ui.Shown.Count(s => s.Contains("无法连接服务器")));
                Assert.DoesNotContain(Application.OpenForms.OfType<LoadingProgress>(), f => f.Visible);
                App.Close(main);
            });
        }

        [Fact]
        public void PlatformCourses_ShowCoursesAndActivities_DownloadAndShowTheirFiles()
        {
            Ui.Run(() =>
            {
                MainForm main = App.StartSignedIn();
                TreeView tree = OpenTab(main, "tabPage3", "treeView2_P3");
                // Tab 3's controls carry the _P3 suffix. Its combo box lists the platform's
                // CourseInfo items.
                Assert.Equal(new[] { "平台示范课：绘本阅读", "平台示范课：音乐律动" }, Ui.Field<ComboBox>(main, "comboBox1_P3").Items.Cast<CourseInfo>().Select(c => c.CourseName));

                // course mode: this year's calendars by month
                TreeNode pdf = Ui.Node(tree, Year + "-03", "绘本《好饿的毛毛虫》", "绘本讲解");
                Assert.Equal(CommonConst.ICON_PDF, pdf.ImageIndex);
                Download(tree, pdf);
                Ui.MouseDown(tree, pdf, MouseButtons.Left);
                // After download, the viewer's document file holds the upload's bytes unchanged.
                Assert.Equal(Upload("caterpillar.pdf"), File.ReadAllBytes(Ui.Field<PdfViewer>(main, "pdfViewer1").Document.FileName));
                Redownload(main, tree, pdf, "caterpillar.pdf", "scale.pdf");
                Assert.Equal(Upload("scale.pdf"), File.ReadAllBytes(Ui.Field<PdfViewer>(main, "pdfViewer1").Document.FileName));

                TreeNode picture = Ui.Node(tree, Year + "-03", "绘本《好饿的毛毛虫》", "绘本封面");
                Download(tree, picture);
                // Only a downloaded picture can be shown, so its image must be set after the
                // click.
                Ui.MouseDown(tree, picture, MouseButtons.Left);
                Assert.NotNull(Ui.Field<PictureBox>(main, "pictureBox1").Image);

                // a list of pictures is a picture list, and downloaded again it shows the new pictures
                TreeNode pictures = Ui.Node(tree, Year + "-03", "绘本《好饿的毛毛虫》", "绘本插图");
                // A node that lists several pictures gets the picture-list icon.
                Assert.Equal(CommonConst.ICON_PICLIST, pictures.ImageIndex);
                Download(tree, pictures);
                Ui.MouseDown(tree, pictures, MouseButtons.Left);
                Assert.Equal(2, Ui.Field<FlowLayoutPanel>(main, "flowLayoutPanel1").Controls.Count);
                // Only book_1.png is replaced. The temp file shown for its _encrypt.tmp cache
                // entry must then hold the new picture.
                Redownload(main, tree, pictures, "book_1.png", "book_cover.png");
                string shown = (string)Ui.Call(main, "GetTempFileFullPath", Cache("http://files.platform.example/uploads/book_1.png", "_encrypt.tmp"));
                Assert.Equal(Upload("book_cover.png"), File.ReadAllBytes(shown));

                // activity mode, not linked to dates: the observation record
                Ui.Field<Button>(main, "btnActivity_P3").PerformClick();
                Ui.Field<ComboBox>(main, "comboBox3_P3").SelectedItem = "日期不挂钩";
                // In activity mode on this tab, the undated entry also holds a picture list and an
                // observation record, and the record shows as an image.
                Assert.Equal(CommonConst.ICON_PICLIST, Ui.Node(tree, "阅读观察量表", "量表示例图").ImageIndex);
                TreeNode record = Ui.Node(tree, "阅读观察量表", "ADT观察记录");
                Ui.MouseDown(tree, record, MouseButtons.Left);
                Assert.NotNull(Ui.Field<PictureBox>(main, "pictureBox1").Image);

                // The platform course's QR code carries the same guide address with its own ID and
                // number.
                Assert.Equal("http://www.coursehub.example/pages/course_guide.html?courseID=PC201&courseNum=PF-201", QRCodeOfInfo(Ui.Field<Button>(main, "btnBeeclassInfo_P3")));
                App.Close(main);
            });
        }
    }
}
