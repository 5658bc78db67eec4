/*
 * Downloads files, switches between the three course tabs, shows QR codes and builds the
 * class-course tree from remote platform data. Worker_DoWork starts an asynchronous download held
 * in _webClient, which button1_Click can cancel. Its completion handlers marshal UI changes back
 * to the form with Invoke. Switching tabs sets CA, and getBeeclassList later reads CA to choose
 * which loaders run after the course combo box is filled. getCurriculum walks calendars and then
 * each calendar's course files, and greys out any file with no cached copy in
 * MyBeeclassCourseFolder. webClientDownloadFile and webClientDownloadFileAsync write into that
 * same folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Net;
using System.Text;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZXing;
using ZXing.Common;
using ZXing.QrCode.Internal;
using PdfiumViewer;
using System.IO.Compression;
using System.Drawing.Imaging;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using CefSharp.WinForms;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace CoursePlayer
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Runs as a DoWork handler: it only wires up events and starts the download, so it returns
        /// before the file arrives. The URL comes from _serverFileToDownload and the destination
        /// path from e.Argument.
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Destination path handed to DownloadFileAsync; the as-cast yields null when the
            // worker argument is not a string.
            string argument = e.Argument as string;

            // Stored in a field rather than a local so button1_Click can call CancelAsync on the
            // same instance; each run replaces the previous client.
            this._webClient = new System.Net.WebClient();
            //客户端连接成功完成文件下载动作后添加事件
            // Specify a progress notification handler.
            this._webClient.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(
            (s, args) => {
                //将下载的百分比赋值给进度条
                this.progressBar1.Invoke(
                    new Action(() => {
                        // ProgressPercentage runs from 0 to 100 and is applied through Invoke so
                        // the control is touched on its own thread.
                        this.progressBar1.Value = args.ProgressPercentage;
                    }));
            });
            // Two DownloadFileCompleted handlers are attached and both run on every completion:
            // this one acts only when the download was not cancelled, the next only when it was.
            this._webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(
                (s, args) => {
                    // A failed download also arrives here with Cancelled false, so the error
                    // branch below is reached through this handler.
                    if (args.Cancelled == false) {
                        try {
                            // The download panel is hidden and the tree restored before any
                            // message, so the UI is reset whether the download failed or
                            // succeeded.
                            this.Invoke(
                                new Action(() => {
                                    groupBoxDownload.Visible = false;
                                    this.progressBar1.Visible = false;
                                    this.button1.Visible = false;
                                    this.treeView1.Visible = true;
                                }));
                            // Error is checked before the URL comparisons, so a failure for any
                            // URL only reports the error text.
                            if (args.Error != null) {
                                MessageBox.Show(GlobalResource.GetString("下载出错：") + args.Error.Message, GlobalResource.GetString("提示"));
                            } else if (_serverFileToDownload.Equals("http://app-downloads.example/gameDownload/thinking-app.zip")) {
                                // Success message for the standalone application archive; no
                                // restart follows.
                                MessageBox.Show(GlobalResource.GetString("文件下载成功！解压缩之后无需安装，直接双击目录下的'蜂堡未来思维.exe'文件，即可运行。"), GlobalResource.GetString("下载完成"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            } else if (_serverFileToDownload.Equals("https://course-storage.example/course_platform_installer_cn.zip") ||
                                       _serverFileToDownload.Equals("https://course-storage.example/course_platform_installer_en.zip") ||
                                       _serverFileToDownload.Equals("https://course-storage.example/course_platform_installer_jp.zip")) {
                                // For any of the three language installer archives, the message is
                                // followed by Application.Exit once it is dismissed. A URL
                                // matching none of the branches completes with no message at all.
                                MessageBox.Show(GlobalResource.GetString("文件下载成功！解压缩后双击目录下的‘蜂堡课程平台安装程序.exe’文件即可完成安装！注意安装时请选择既有安装目录，否则已下载的课件将需要重新下载。"), GlobalResource.GetString("下载完成"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                Application.Exit();
                            }

                        } catch (System.Exception ex) {
                            // Catches exceptions from Invoke or MessageBox, for example if the
                            // form is already closing.
                            MessageBox.Show(ex.Message);
                        }
                    }
                });
            //允许用户中断下载，添加事件
            this._webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(
                    (s, args) => {
                        // Cancellation restores the same controls as a completed download but
                        // shows no message.
                        if (args.Cancelled == true) {
                            try {
                                // Same four visibility changes as the completion handler above,
                                // kept in step so both paths leave the UI identical.
                                this.Invoke(
                                    new Action(() => {
                                        groupBoxDownload.Visible = false;
                                        this.progressBar1.Visible = false;
                                        this.button1.Visible = false;
                                        this.treeView1.Visible = true;
                                    }));
                            } catch (System.Exception ex) {
                                MessageBox.Show(ex.Message);
                            }
                        }
                    });
            //文件异步下载并保存到本地
            this._webClient.DownloadFileAsync(new Uri(_serverFileToDownload), argument);
        }

        /// <summary>
        /// Cancels only after the user confirms; CancelAsync makes DownloadFileCompleted fire with
        /// Cancelled true, which the second handler in Worker_DoWork handles.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(GlobalResource.GetString("是否要取消下载？"), GlobalResource.GetString("取消下载"), MessageBoxButtons.YesNo) == DialogResult.Yes) {
                //取消文件下载
                _webClient.CancelAsync();
            }
        }

        /// <summary>
        /// Uses Uri.LocalPath so any query string is dropped: a path ending in /files/setup.zip
        /// with ?v=2 appended yields setup.zip. A relative or malformed string makes the Uri
        /// constructor throw.
        /// </summary>
        static string GetFileNameFromUrl(string url)
        {
            Uri uri = new Uri(url);
            return Path.GetFileName(uri.LocalPath);
        }

        /// <summary>
        /// Each tab change first calls InitializeDesktop with six false flags and the two status
        /// methods, then shows the one tree view that belongs to the selected tab.
        /// </summary>
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            InitializeDesktop(false, false, false, false, false, false);
            setBeeclassVisibleStatus();
            setBeeclassVisibleStatus_P3();

            if (tabControl1.SelectedTab.Name == "tabPage1") {
                this.treeView1.Visible = true;
                this.treeView2.Visible = false;
                this.treeView2_P3.Visible = false;

                // With no course chosen, the type combo box is unbound so it shows no stale
                // entries.
                if (comboBox1.Text.Equals("")) {
                    comboBox2.DataSource = null;
                }
            } else if (tabControl1.SelectedTab.Name == "tabPage2") {
                this.treeView1.Visible = false;
                this.treeView2.Visible = true;
                this.treeView2_P3.Visible = false;

                tabPage2.Refresh();
                // CA must be set before getBeeclassList runs, because that method branches on it:
                // "1" leads to getActivity.
                CA = "1";
                // The list is fetched only while comboBox1 is empty, i.e. on the first visit or
                // after an earlier load produced nothing.
                if (comboBox1.Text.Equals("")) {
                    getBeeclassList();
                }
            } else if (tabControl1.SelectedTab.Name == "tabPage3") {
                this.treeView1.Visible = false;
                this.treeView2.Visible = false;
                this.treeView2_P3.Visible = true;

                tabPage3.Refresh();
                // CA "0" is the value getBeeclassList maps to getCurriculum; this tab itself loads
                // through getBeeclassList_P3 and checks its own combo box.
                CA = "0";
                if (comboBox1_P3.Text.Equals("")) {
                    getBeeclassList_P3();
                }


            }

        }

        /// <summary>
        /// 学校版：从服务器下载指定路径的文件保存到本地临时文件
        /// </summary>
        /// <param name="remoteFilePath"></param>
        /// <param name="localTempFilePath"></param>
        private void webClientDownloadFile(String remoteFilePath, String localTempFilePath)
        {
            // Blocking download on the calling thread; the label text is swapped before and after
            // so the user sees progress text during the wait. Any failure, including folder
            // creation, is shown in a message box.
            try {
                using (WebClient webClient = new WebClient()) {
                    // Per-course cache folder under the application directory, e.g. COSNUM 12
                    // gives Courses\BEECLASS12. getCurriculum reads this same field when deciding
                    // whether a file is cached.
                    MyBeeclassCourseFolder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Courses",  "BEECLASS" + COSNUM.ToString());
                    if (!System.IO.Directory.Exists(MyBeeclassCourseFolder)) {
                        System.IO.Directory.CreateDirectory(MyBeeclassCourseFolder);
                    }
                    lblProgress.Text = GlobalResource.GetString("正在下载...");
                    webClient.DownloadFile(remoteFilePath, localTempFilePath);
                    lblProgress.Text = GlobalResource.GetString("蜂堡课程平台");
                    // Whichever tree view is visible decides whose selected node is updated.
                    TreeNode nd = this.treeView2.Visible ? this.treeView2.SelectedNode : this.treeView2_P3.SelectedNode;
                    if (nd != null) {
                        // Black marks the node as downloaded, undoing the LightGray that
                        // getCurriculum gives to files with no cached copy.
                        nd.ForeColor = Color.Black;
                    }
                }
            } catch (Exception ex) {
                MessageBox.Show(GlobalResource.GetString("下载出错：") + ex.Message, GlobalResource.GetString("提示"));
            }
        }

        /// <summary>
        /// Non-blocking variant: the label shows a preparing message, no-cache headers are sent,
        /// and DownloadProgressCallback and DownloadCompletedCallback receive the progress and
        /// completion events.
        /// </summary>
        private void webClientDownloadFileAsync(String remoteFilePath, String localTempFilePath)
        {
            lblProgress.Text = GlobalResource.GetString("准备下载...");
            lblProgress.Visible = true;
            // Refresh repaints the label immediately instead of waiting for the next message-loop
            // pass.
            lblProgress.Refresh();

            WebClient client = new WebClient();
            client.Headers.Add("Cache-Control", "no-cache");
            client.Headers.Add("Pragma", "no-cache");

            client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgressCallback);
            client.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadCompletedCallback);

            try {
                // Same folder computation as in webClientDownloadFile, so both variants write into
                // the same cache that getCurriculum checks.
                MyBeeclassCourseFolder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Courses", "BEECLASS" + COSNUM.ToString());
                if (!System.IO.Directory.Exists(MyBeeclassCourseFolder)) {
                    System.IO.Directory.CreateDirectory(MyBeeclassCourseFolder);
                }
                // The target node is captured here, on the UI thread, before the task starts.
                TreeNode nd = this.treeView2.Visible ? this.treeView2.SelectedNode : this.treeView2_P3.SelectedNode;
                Task.Run(() =>
                {
                    Thread.Yield();
                    // The node is passed as the user token, so the completion callback gets it
                    // back through the event's UserState. Exceptions thrown inside this lambda,
                    // such as a malformed URI, happen on the pool thread and are not caught by the
                    // surrounding try block.
                    client.DownloadFileAsync(new Uri(remoteFilePath), localTempFilePath, nd);
                });
            } catch (Exception ex) {
                MessageBox.Show(GlobalResource.GetString("下载文件时出错：") + ex.Message);
            }
        }

        /// <summary>
        /// InitializeDesktop is called with only its fourth flag true, then a 300 by 300 pixel QR
        /// code for the given text is encoded and shown in pictureBox1.
        /// </summary>
        private void ShowQRCode(string data)
        {
            InitializeDesktop(false, false, false, true, false, false);
            // 创建BarcodeWriter对象
            BarcodeWriter writer = new BarcodeWriter();

            // 设置条码的格式为QR_CODE
            writer.Format = BarcodeFormat.QR_CODE;
            writer.Options = new EncodingOptions
            {
                Width = 300,
                Height = 300
            };

            // 生成QR码图像
            Bitmap qrCodeImage = writer.Write(data);
            pictureBox1.Image = qrCodeImage;
        }
        /// <summary>
        /// 课件Path为多张图片的json时，返回piclist格式的课件数据（path置空，type为piclist）；否则原样返回
        /// </summary>
        private static CoursewareNodeData getPicListNodeData(CoursewareNodeData nodeData, ref string path, ref string type)
        {
            // Text that is not JSON leaves nodeData, path and type unchanged.
            if (!ToolFunctions.IsValidJson(path)) {
                return nodeData;
            }
            // Path is expected to be a JSON array of FilePath objects; a JSON object instead makes
            // deserialization throw, which getCurriculum's catch reports as a connection error.
            List<FilePath> filePaths = JsonConvert.DeserializeObject<List<FilePath>>(path);
            // A list with zero or one entry is treated as an ordinary single file and passed
            // through untouched.
            if (filePaths.Count <= 1) {
                return nodeData;
            }
            // The ref parameters are rewritten so the caller's icon and cache checks see the
            // piclist type. For entries a.png and b.png the result has an empty File, Type piclist
            // and PicListFiles "a.png|b.png".
            path = "";
            type = "piclist";
            return new CoursewareNodeData { File = path, Type = type, PicListFiles = String.Join("|", filePaths.Select(f => f.Path)) };
        }

        public static bool IsValidYearMonth(string input)
        {
            // Exactly four digits, a hyphen and a two-digit month from 01 to 12; a single-digit
            // month or 13 fails. The month nodes built by getCurriculum use this shape.
            string pattern = @"^\d{4}-(0[1-9]|1[0-2])$";
            return Regex.IsMatch(input, pattern);
        }
        /// <summary>
        /// Expands each root node so its direct children show; deeper levels keep their own
        /// expanded state.
        /// </summary>
        void ExpandToSecondLevel()
        {
            foreach (TreeNode node in treeView2.Nodes) {
                node.Expand();
            }
        }

        void ExpandToSecondLevel_P3()
        {
            foreach (TreeNode node in treeView2_P3.Nodes) {
                node.Expand();
            }
        }

        /// <summary>
        /// Fetches the teacher's live courses in one blocking request while a topmost loading
        /// window is shown; only the first page of 200 is requested.
        /// </summary>
        private void getBeeclassList()
        {
            LoadingProgress lp = new LoadingProgress(GlobalResource.GetString("正在刷新列表，请稍候..."));
            lp.StartPosition = FormStartPosition.Manual;
            // Centres the loading window on webBrowser1: with Left 100, Width 800 and a 300-wide
            // window, x is 100 + (800 - 300) / 2 = 350.
            lp.Location = new Point(this.webBrowser1.Left + (this.webBrowser1.Width - lp.Width) / 2, this.webBrowser1.Top + (this.webBrowser1.Height - lp.Height) / 2);
            lp.TopMost = true;
            lp.ShowInTaskbar = false;
            lp.Show();
            // Refresh paints the window before the blocking request starts.
            lp.Refresh();

            // COSNUM and STAFFID are concatenated into the query as they are.
            string result = ToolFunctions.CreateGetHttpResponse("http://platform.example/COSCLASS/ClassRoom/CosClass.aspx?method=getMyCreateClassCourse&cosNum=" + COSNUM + "&staffID=" + STAFFID + "&pageNo=1&pageSize=200&reviewStatus=OnLive");
            lp.Close();
            // An empty response hides the activity, course and filter controls and skips the combo
            // box fill entirely.
            if (result == string.Empty) {
                this.btnActivity.Visible = false;
                this.btnCourse.Visible = false;
                this.comboBox2.Visible = false;
                this.comboBox3.Visible = false;
                return;
            }

            // Parse errors are not caught here and propagate to the caller.
            JObject jsonResults = JObject.Parse(result);

            // An empty data array is handled like an empty response.
            if (jsonResults["data"].Count() == 0) {
                this.btnActivity.Visible = false;
                this.btnCourse.Visible = false;
                this.comboBox2.Visible = false;
                this.comboBox3.Visible = false;
                return;
            }

            List<CourseInfo> courses = new List<CourseInfo>();
            for (int i = 0; i < jsonResults["data"].Count(); ++i) {
                JObject o = JObject.Parse(jsonResults["data"][i].ToString());
                // Every item must carry ID, CourseName and CourseNum, otherwise the indexer
                // returns null and ToString throws.
                courses.Add(new CourseInfo { ID = o["ID"].ToString(), CourseName = o["CourseName"].ToString(), CourseNum = o["CourseNum"].ToString() });
            }
            // Binding shows CourseName while SelectedValue yields ID, which getCurriculum reads as
            // the course id.
            comboBox1.DataSource = courses;
            comboBox1.DisplayMember = "CourseName";
            comboBox1.ValueMember = "ID";

            // initComboBox3 and getCategory run first because getCurriculum reads comboBox2 and
            // comboBox3; any CA value other than "0" or "1" stops after filling comboBox1.
            if (CA == "0") {
                initComboBox3();
                getCategory();
                getCurriculum();
            } else if (CA == "1") {
                initComboBox3();
                getCategory();
                getActivity();
            }

        }
        /// <summary>
        /// Rebuilds treeView2. In year mode it makes up to twelve calendar requests, one per month,
        /// plus one file request per calendar found; in undated mode it makes a single calendar
        /// request. All requests are blocking, and any exception is reported as a network problem.
        /// </summary>
        private void getCurriculum()
        {
            LoadingProgress lp = new LoadingProgress(GlobalResource.GetString("正在刷新列表，请稍候..."));
            lp.StartPosition = FormStartPosition.Manual;
            lp.Location = new Point(this.webBrowser1.Left + (this.webBrowser1.Width - lp.Width) / 2, this.webBrowser1.Top + (this.webBrowser1.Height - lp.Height) / 2);
            lp.TopMost = true;
            lp.ShowInTaskbar = false;
            lp.Show();
            lp.Refresh();


            try {
                treeView2.Nodes.Clear();
                treeView2.ShowNodeToolTips = true;
                // A null SelectedValue throws here and lands in the catch below.
                string varCourseID = comboBox1.SelectedValue.ToString();
                if (comboBox2.DataSource != null) {
                    string varCourseType = comboBox2.SelectedValue.ToString();

                    string dateFrom = "";
                    string dateTo = "";
                    string selYear = "";
                    bool noCourseList = true;
                    // The not-date-bound entry selects undated mode; any other text must be a
                    // year, because Convert.ToInt32 throws on anything else.
                    if (this.comboBox3.Text != GlobalResource.GetString("日期不挂钩")) {
                        selYear = comboBox3.Text;
                        for (int i = 1; i <= 12; i++) {
                            DateTime first = new DateTime(Convert.ToInt32(selYear), i, 1);
                            // Adding a month and stepping back one day gives the month's last day,
                            // so month 4 spans the 1st to the 30th and February ends on the 28th
                            // or 29th.
                            DateTime last = first.AddMonths(1).AddDays(-1);
                            dateFrom = first.ToString("yyyy-MM-dd");
                            dateTo = last.ToString("yyyy-MM-dd");
                            JObject calendarJson = JObject.Parse(ToolFunctions.CreateGetHttpResponse("http://platform.example/COSCLASS/ClassRoom/CosClass.aspx?method="
                                          + String.Format("getCalendarByCourseID&courseID={0}&dateFrom={1}&dateTo={2}&courseMode=2&reviewStatus=1&type=&typeID={3}", varCourseID, dateFrom, dateTo, varCourseType)));
                            // Months with no calendars get no node, and noCourseList stays true
                            // only if all twelve months are empty.
                            if (calendarJson["data"].Count() > 0) {
                                noCourseList = false;
                                // D2 pads the month, so 3 becomes -03 and the node text passes
                                // IsValidYearMonth for the auto-expand at the end.
                                string month = selYear + string.Format("-{0:D2}", i);
                                TreeNode tr0 = new TreeNode(month);
                                // Month and calendar nodes carry the string tag category, while
                                // file leaves carry a CoursewareNodeData.
                                tr0.Tag = "category";
                                tr0.ImageIndex = CommonConst.ICON_COMPUTER;
                                tr0.SelectedImageIndex = CommonConst.ICON_COMPUTER;
                                tr0.ToolTipText = month;
                                treeView2.Nodes.Add(tr0);

                                for (int j = 0; j < calendarJson["data"].Count(); j++) {
                                    JObject singleCalendar = JObject.Parse(calendarJson["data"][j].ToString());
                                    string calendarName = singleCalendar["CalendarName"].ToString();
                                    string weekID = singleCalendar["ID"].ToString();

                                    TreeNode tr1 = new TreeNode(calendarName);
                                    tr1.Tag = "category";
                                    tr1.ImageIndex = CommonConst.ICON_FOLDER;
                                    tr1.SelectedImageIndex = CommonConst.ICON_FOLDER;
                                    tr1.ToolTipText = calendarName;
                                    tr0.Nodes.Add(tr1);

                                    TreeNode subTr1 = null;
                                    JObject courses = JObject.Parse(ToolFunctions.CreateGetHttpResponse("http://platform.example/COSCLASS/ClassRoom/CosClass.aspx?method="
                                                  + "getCourseFiles&courseID=" + varCourseID + "&calendarID=" + weekID));
                                    for (int k = 0; k < courses["data"].Count(); k++) {
                                        JObject course = JObject.Parse(courses["data"][k].ToString());
                                        string sfileName = course["FileName"].ToString();
                                        string scoursefile = course["Path"].ToString();
                                        string scourseType = course["Type"].ToString();
                                        subTr1 = new TreeNode(sfileName);
                                        CoursewareNodeData treeData = new CoursewareNodeData { File = scoursefile, Type = scourseType, PicListFiles = "" };
                                        // May replace treeData and rewrite scoursefile and
                                        // scourseType through ref, turning a multi-image JSON path
                                        // into a piclist entry.
                                        treeData = getPicListNodeData(treeData, ref scoursefile, ref scourseType);
                                        subTr1.Tag = treeData;
                                        //Align imgs with files
                                        if (scourseType == "ChapterFile") {
                                            // Takes the text after the last dot, so intro.mp4
                                            // gives mp4; a path with no dot yields the whole
                                            // string.
                                            string fileExt = scoursefile.Split('.')[scoursefile.Split('.').Length - 1];
                                            subTr1.ImageIndex = getIconIndexByFileType(fileExt);
                                            subTr1.SelectedImageIndex = getIconIndexByFileType(fileExt);
                                        } else {
                                            subTr1.ImageIndex = getIconIndexByFileType(scourseType);
                                            subTr1.SelectedImageIndex = getIconIndexByFileType(scourseType);
                                        }
                                        // Text and website entries skip the cache check below and
                                        // are never greyed.
                                        if ((subTr1.ImageIndex != CommonConst.ICON_TXT) && (subTr1.ImageIndex != CommonConst.ICON_URL)) //過濾掉網站課件，以及圖片專屬課件
                                        {
                                            string cachedFile = scoursefile;
                                            if (subTr1.ImageIndex == CommonConst.ICON_PICLIST)//piclist
                                            {
                                                // A piclist is cached under its first image path.
                                                cachedFile = treeData.PicListFiles.Split('|')[0];
                                            } else if (subTr1.ImageIndex == CommonConst.ICON_PIC) {
                                                // For picture entries the first http or https URL in
                                                // the path, ending at whitespace or a quote, becomes
                                                // the cache key; with no match the raw path is kept.
                                                string pattern = @"(http[s]?://[^\s\""]+)";
                                                Match m = System.Text.RegularExpressions.Regex.Match(scoursefile, pattern);
                                                if (m.Success) {
                                                    cachedFile = m.Value;
                                                }
                                            }

                                            // The cache file name comes from
                                            // ToolFunctions.CalculateMD5 of the key. Either the
                                            // plain .tmp or the _encrypt.tmp copy counts as
                                            // cached, and LightGray is applied only when both are
                                            // missing.
                                            string tmpMD5FileName = ToolFunctions.CalculateMD5(cachedFile);
                                            string localTempFilePath = System.IO.Path.Combine(MyBeeclassCourseFolder, tmpMD5FileName + ".tmp");
                                            string localTempFilePath2 = System.IO.Path.Combine(MyBeeclassCourseFolder, tmpMD5FileName + "_encrypt.tmp");
                                            if ((!System.IO.File.Exists(localTempFilePath)) && (!System.IO.File.Exists(localTempFilePath2))) {
                                                subTr1.ForeColor = Color.LightGray;
                                            }
                                        }
                                        tr1.Nodes.Add(subTr1);
                                    }
                                }
                            }
                        }
                        // Placeholder shown when none of the twelve months returned a calendar.
                        if (noCourseList) {
                            TreeNode tr0 = new TreeNode(GlobalResource.GetString("没有课程"));
                            tr0.ImageIndex = CommonConst.ICON_EXCLAMATION;
                            tr0.SelectedImageIndex = CommonConst.ICON_EXCLAMATION;
                            treeView2.Nodes.Add(tr0);
                        }
                    } else {
                        // Undated mode sends empty date bounds plus fromWF=1, and the calendars
                        // become root nodes with no month level and no category tag.
                        dateFrom = "";
                        dateTo = "";
                        JObject calendarJson = JObject.Parse(ToolFunctions.CreateGetHttpResponse("http://platform.example/COSCLASS/ClassRoom/CosClass.aspx?method="
                            + String.Format("getCalendarByCourseID&courseID={0}&dateFrom={1}&dateTo={2}&courseMode=2&reviewStatus=1&type=&typeID={3}&fromWF=1", varCourseID, dateFrom, dateTo, varCourseType)));
                        if (calendarJson["data"].Count() > 0) {
                            for (int j = 0; j < calendarJson["data"].Count(); j++) {
                                JObject singleCalendar = JObject.Parse(calendarJson["data"][j].ToString());
                                string calendarName = singleCalendar["CalendarName"].ToString();
                                string weekID = singleCalendar["ID"].ToString();

                                TreeNode tr1 = new TreeNode(calendarName);
                                tr1.ImageIndex = CommonConst.ICON_FOLDER;
                                tr1.SelectedImageIndex = CommonConst.ICON_FOLDER;
                                tr1.ToolTipText = calendarName;
                                treeView2.Nodes.Add(tr1);

                                TreeNode subTr1 = null;
                                JObject courses = JObject.Parse(ToolFunctions.CreateGetHttpResponse("http://platform.example/COSCLASS/ClassRoom/CosClass.aspx?method="
                                              + "getCourseFiles&courseID=" + varCourseID + "&calendarID=" + weekID));
                                for (int k = 0; k < courses["data"].Count(); k++) {
                                    JObject course = JObject.Parse(courses["data"][k].ToString());
                                    string sfileName = course["FileName"].ToString();
                                    string scoursefile = course["Path"].ToString();
                                    string scourseType = course["Type"].ToString();
                                    subTr1 = new TreeNode(sfileName);
                                    CoursewareNodeData treeData = new CoursewareNodeData { File = scoursefile, Type = scourseType, PicListFiles = "" };
                                    subTr1.Tag = treeData;
                                    // Inline equivalent of getPicListNodeData: a JSON path listing
                                    // more than one file becomes a piclist whose image paths are
                                    // joined with |.
                                    if (ToolFunctions.IsValidJson(scoursefile)) {
                                        List<FilePath> filePaths = JsonConvert.DeserializeObject<List<FilePath>>(treeData.File);
                                        string[] paths = new string[filePaths.Count];
                                        if (filePaths.Count > 1) {
                                            for (int p = 0; p < filePaths.Count; p++) {
                                                paths[p] = filePaths[p].Path;
                                            }
                                            scoursefile = "";
                                            scourseType = "piclist";
                                            string join = String.Join("|", paths);
                                            treeData = new CoursewareNodeData { File = scoursefile, Type = scourseType, PicListFiles = join };
                                            subTr1.Tag = treeData;
                                        }
                                    }
                                    //Align imgs with files
                                    if (scourseType == "ChapterFile") {
                                        // Same extension rule as the year branch: text after the
                                        // last dot.
                                        string fileExt = scoursefile.Split('.')[scoursefile.Split('.').Length - 1];
                                        subTr1.ImageIndex = getIconIndexByFileType(fileExt);
                                        subTr1.SelectedImageIndex = getIconIndexByFileType(fileExt);
                                    } else {
                                        subTr1.ImageIndex = getIconIndexByFileType(scourseType);
                                        subTr1.SelectedImageIndex = getIconIndexByFileType(scourseType);
                                    }
                                    if ((subTr1.ImageIndex != CommonConst.ICON_TXT) && (subTr1.ImageIndex != CommonConst.ICON_URL)) //過濾掉網站課件，以及圖片專屬課件
                                    {
                                        string cachedFile = scoursefile;
                                        if (subTr1.ImageIndex == CommonConst.ICON_PICLIST)//piclist
                                        {
                                            cachedFile = treeData.PicListFiles.Split('|')[0];
                                        } else if (subTr1.ImageIndex == CommonConst.ICON_PIC) {
                                            string pattern = @"(http[s]?://[^\s\""]+)";
                                            Match m = System.Text.RegularExpressions.Regex.Match(scoursefile, pattern);
                                            if (m.Success) {
                                                cachedFile = m.Value;
                                            }
                                        }

                                        // Same cache naming and greying rule as the year branch.
                                        string tmpMD5FileName = ToolFunctions.CalculateMD5(cachedFile);
                                        string localTempFilePath = System.IO.Path.Combine(MyBeeclassCourseFolder, tmpMD5FileName + ".tmp");
                                        string localTempFilePath2 = System.IO.Path.Combine(MyBeeclassCourseFolder, tmpMD5FileName + "_encrypt.tmp");
                                        if ((!System.IO.File.Exists(localTempFilePath)) && (!System.IO.File.Exists(localTempFilePath2))) {
                                            subTr1.ForeColor = Color.LightGray;
                                        }
                                    }
                                    tr1.Nodes.Add(subTr1);
                                }
                            }
                        } else {
                            // Placeholder when the undated request returns no calendars.
                            TreeNode tr0 = new TreeNode(GlobalResource.GetString("没有课程"));
                            tr0.ImageIndex = CommonConst.ICON_EXCLAMATION;
                            tr0.SelectedImageIndex = CommonConst.ICON_EXCLAMATION;
                            treeView2.Nodes.Add(tr0);
                        }
                    }
                } else {
                    // Placeholder when comboBox2 has no data source, so no course type can be
                    // chosen.
                    TreeNode tr0 = new TreeNode(GlobalResource.GetString("没有课程"));
                    tr0.ImageIndex = CommonConst.ICON_EXCLAMATION;
                    tr0.SelectedImageIndex = CommonConst.ICON_EXCLAMATION;
                    treeView2.Nodes.Add(tr0);
                }
            } catch (Exception) {
                // Parse failures, a bad year and missing fields all show this same message; nodes
                // added before the failure stay in the tree.
                MessageBox.Show(GlobalResource.GetString("无法连接服务器，请检查网络！"), GlobalResource.GetString("提示"));
            }
            // Closed after the try/catch, so the loading window also goes away on error.
            lp.Close();
            // Auto-expands only when the first root node is a year-month label, which only the
            // year branch produces.
            if (treeView2.Nodes.Count > 0 && IsValidYearMonth(treeView2.Nodes[0].Text)) {
                ExpandToSecondLevel();
            }
        }
    }
}
