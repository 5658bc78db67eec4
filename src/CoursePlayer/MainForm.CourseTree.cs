/*
 * Builds and drives the main form's course tree. refreshTreeview reads the encrypted course list,
 * parses it with Json.NET and builds the tree. In the trial edition it first downloads the list
 * and encrypts it when online. Each node's Tag holds CourseNodeData for a course, the string
 * "category" for a folder, or CoursewareNodeData for an item. Node colour records whether content
 * is on disk: light gray means missing, and both click handlers branch on it. A left click on an
 * item decrypts it to a temp copy, adds any PDF watermark, then calls PlayCourseware, which picks
 * a viewer from the ImageIndex that getIconIndexByFileType set during the build. A right click
 * builds a download context menu for the clicked node, attached only when online.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Net;
using AxWMPLib;
using PdfiumViewer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CoursePlayer
{
    public partial class MainForm : Form
    {
        #region Private Members
        /// <summary>
        /// Rebuilds the whole tree from the course list JSON under the Courses folder next to the
        /// program. Errors from cleanup, download, trial list reading and parsing are each shown in
        /// a message box rather than thrown. Nodes added before a parse failure stay in the tree.
        /// </summary>
        private void refreshTreeview()
        {
            // Clearing first means a failure further down leaves an empty or partial tree instead
            // of a stale one.
            treeView1.Nodes.Clear();

            // Needed for the course description set as ToolTipText on each course node below.
            treeView1.ShowNodeToolTips = true;

            try
            {
                // 删除0字节的空文件（避免因异常文件而造成显示错误）
                ToolFunctions.DeleteEmptyFiles(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + "/Courses");
            }
            catch (Exception ex)
            {
                // A cleanup failure is only reported; loading continues with the list regardless.
                MessageBox.Show(ex.Message);
            }
            {
                // The full edition reads courses.json, which must already exist locally. The trial
                // edition fetches courses_trial.json from the server whenever it is online and
                // falls back to the copy on disk.
                if (!CommonConst.IS_TRIAL)
                {
                    String fileName = "courses.json";
                    // Path.GetDirectoryName on BaseDirectory, which ends with a separator, returns
                    // the program folder without that trailing separator, so the appended part
                    // supplies its own separator before Courses.
                    if (!File.Exists(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + "\\Courses\\" + fileName))
                    {
                        // Called with true when the list is missing. If courses.json still does
                        // not exist after it returns, the read further down throws and the
                        // parse-error message is shown instead of a tree.
                        StartupCurriculumCenter(true);
                    }
                }
                else
                {
                    String fileName = "courses_trial.json";
                    string strURL = "http://course-platform.example/Courses";
                    // Cutting at the last occurrence of "Courses" keeps everything before that
                    // segment, and the list file name is appended in its place.
                    int index = strURL.LastIndexOf("Courses");
                    strURL = strURL.Substring(0, index);
                    if (fileName != "")
                    {
                        strURL += "/" + fileName;
                    }
                    else
                    {
                        return;
                    }
                    // The trial list is stored next to courses.json in the Courses folder. That
                    // folder is created if absent, so the download has somewhere to write.
                    string TargetFile = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + "\\Courses\\" + fileName;
                    string dir = Path.GetDirectoryName(TargetFile);
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }

                    // Offline, no download is tried and whatever copy an earlier run left on disk
                    // is read below.
                    if (!IsOffline)
                    {
                        WebClient wc = new WebClient();
                        try
                        {
                            // These headers ask servers and proxies not to answer from cache, so
                            // each refresh gets the current list.
                            wc.Headers.Add("Cache-Control", "no-cache");
                            wc.Headers.Add("Pragma", "no-cache");
                            // The whole URL is lowercased first, so the server must serve the file
                            // under its lowercase path. DownloadFile replaces any existing
                            // TargetFile.
                            wc.DownloadFile(new Uri(strURL.ToLower()), TargetFile);

                            // The downloaded plain JSON is encrypted in place, so the trial file
                            // on disk has the same encrypted form as courses.json, which both
                            // reads below decrypt with the same password.
                            string encrypted = EncryptStringHelper.Encrypt(File.ReadAllText(TargetFile), "YOUR_ENCRYPTION_PASSWORD");
                            File.WriteAllText(TargetFile, encrypted);

                        }
                        catch (Exception)
                        {
                            // A failed download is only reported; reading continues with whatever
                            // file is on disk.
                            MessageBox.Show("'courses_trial.json'" + GlobalResource.GetString("文件获取失败！"), GlobalResource.GetString("提示"));
                        }
                    }
                    // In the trial edition CourseNumList receives every top-level key in file
                    // order. Later only courses whose key is in CourseNumList become nodes, so an
                    // unreadable trial list means no course passes that filter.
                    try
                    {
                        // 解密文件
                        string decrypted = EncryptStringHelper.Decrypt(File.ReadAllText(TargetFile), "YOUR_ENCRYPTION_PASSWORD");
                        JObject jObjectCourses = JObject.Parse(decrypted);

                        // 根据顺序进行加载
                        foreach (JProperty j in jObjectCourses.Properties())
                        {
                            String courseName = j.Name;
                            CourseNumList.Add(courseName);
                        }
                    }
                    catch (Exception)
                    {
                        // Covers a missing file, a decryption failure and malformed JSON alike.
                        MessageBox.Show("'courses_trial.json'" + GlobalResource.GetString("文件读取时发生了错误！"), GlobalResource.GetString("提示"));
                    }
                }

                // Second pass over the same file, for both editions. Each top-level property is
                // one course keyed by its number, and its object carries the fields read below.
                try
                {
                    string decrypted = EncryptStringHelper.Decrypt(
                        File.ReadAllText(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + "/Courses/" + (!CommonConst.IS_TRIAL ? "courses.json" : "courses_trial.json")), 
                        "YOUR_ENCRYPTION_PASSWORD");
                    JObject jObjectCourses = JObject.Parse(decrypted);
                    treeView1.Nodes.Clear();
                    // name, image, company, desc, author, date, attr (with a0 and a1) and media
                    // are read without a null check. A course missing any of them throws, and the
                    // catch at the end shows the parse error while earlier courses keep their
                    // nodes. The PDF flags default to "false" and the watermark and page links to
                    // empty when absent.
                    foreach (KeyValuePair<String, JToken> pair in jObjectCourses)
                    {
                        // 课程顺序
                        String courseNum = pair.Key;
                        // 课程类型
                        JToken courseToken = pair.Value;
                        // 课程名称
                        String courseName = courseToken["name"].Value<String>();
                        // 课程图片
                        String courseImage = courseToken["image"].Value<String>();
                        // 公司
                        String courseCompany = courseToken["company"].Value<String>();
                        // 课程简介
                        String courseDesc = courseToken["desc"].Value<String>();
                        // 课程作者
                        String courseAuthor = courseToken["author"].Value<String>();
                        // 课程日期
                        String courseDate = courseToken["date"].Value<String>();
                        // 是否允许下载
                        String coursePdfEnableSave = courseToken["pdf_enable_save"] != null ? courseToken["pdf_enable_save"].Value<String>() : "false";
                        // 是否允许打印
                        String coursePdfEnablePrint = courseToken["pdf_enable_print"] != null ? courseToken["pdf_enable_print"].Value<String>() : "false";
                        // 水印
                        String PdfWaterMark = courseToken["pdf_watermark"] != null ? courseToken["pdf_watermark"].Value<String>() : "";
                        // 官网
                        String courseOfficialPage = courseToken["official_page"] != null ? courseToken["official_page"].Value<String>() : "";
                        // 超级教师
                        String courseTeacherPage = courseToken["teacher_page"] != null ? courseToken["teacher_page"].Value<String>() : "";

                        // 课程属性（a0 视频、讲义；a1  评测、纸质课件、小组）
                        JObject attrObject = courseToken["attr"].Value<JObject>();
                        // a0 and a1 must be convertible to int; a value that is not throws just
                        // like a missing field.
                        int courseAttrA0 = attrObject["a0"].Value<int>();
                        int courseAttrA1 = attrObject["a1"].Value<int>();

                        // 课程分类
                        List<String> arrCate = new List<string>();
                        // arrCate holds the category ids (property names) and arrCate2 their
                        // display labels (property values), kept index-aligned. For
                        // {"1":"Videos"}, arrCate[0] is "1" and arrCate2[0] is "Videos"; only the
                        // labels are shown and only the ids are matched.
                        List<String> arrCate2 = new List<string>();
                        if (courseToken["category"] != null)
                        {
                            foreach (JProperty cate in courseToken["category"].Value<JObject>().Properties())
                            {
                                arrCate.Add(cate.Name);
                                arrCate2.Add(cate.Value.ToString());
                            }
                        }

                        // 课程媒体
                        List<Media> mediaList = new List<Media>();
                        // Each media entry becomes one Media object, in array order, which is also
                        // the order of the item nodes. Title, image, file and type are required.
                        foreach (var obj in courseToken["media"].Value<JArray>())
                        {
                            JObject mediaObject = (JObject)obj;
                            // 媒体标题
                            String mediaTitle = mediaObject["title"].Value<String>();
                            // 媒体图片
                            String mediaImage = mediaObject["image"].Value<String>();
                            // 媒体路径/URL
                            String mediaFile = mediaObject["file"].Value<String>();
                            // 媒体类型
                            String mediaType = mediaObject["type"].Value<String>();
                            // 媒体分类
                            String mediaCateogery = "";
                            // An explicit category wins. Otherwise the item falls into the first
                            // category id; with no categories it stays empty, which does not
                            // matter because the flat layout below ignores categories.
                            if (mediaObject["category"] != null)
                            {
                                mediaCateogery = mediaObject["category"].Value<String>();
                            }
                            else if (arrCate.Count != 0)
                            {
                                mediaCateogery = arrCate[0];
                            }
                            // 图片序列文件名
                            String mediaPicListFiles = "";
                            // piclistfiles is a '|' separated list of image names inside the media
                            // folder. Both the left-click handler and PlayCourseware split it;
                            // when absent it stays empty.
                            if (mediaObject["piclistfiles"] != null)
                            {
                                mediaPicListFiles = mediaObject["piclistfiles"].Value<String>();
                            } 
                            else if (arrCate.Count != 0)
                            {
                                mediaPicListFiles = "";
                            }

                            Media media = new Media(mediaTitle, mediaImage, mediaFile, mediaType, mediaCateogery, mediaPicListFiles);
                            mediaList.Add(media);
                        }


                        // The outer loop runs over the JSON properties, so courses appear in file
                        // order, not CourseNumList order. A key absent from CourseNumList is
                        // skipped, and a key listed twice is added twice.
                        for (int i = 0; i < CourseNumList.Count; i++)
                        {
                            if (CourseNumList[i].Equals(courseNum))
                            {
                                Course course =
                                    new Course(courseNum, courseName, courseImage, courseCompany, courseDesc, courseAuthor, courseDate, coursePdfEnableSave, coursePdfEnablePrint, PdfWaterMark, courseOfficialPage, courseTeacherPage, courseAttrA0, courseAttrA1, mediaList);
                                TreeNode tns = new TreeNode(course.Name);
                                // This CourseNodeData on the course node is where any descendant
                                // later looks up the PDF save, print and watermark settings and
                                // the two page links.
                                CourseNodeData courseNodeData = new CourseNodeData
                                {
                                    CourseId = course.CourseId,
                                    PdfEnableSave = course.PdfEnableSave,
                                    PdfEnablePrint = course.PdfEnablePrint,
                                    PdfWaterMark = course.PdfWaterMark,

                                    OfficialPage = course.OfficialPage,
                                    TeacherPage = course.TeacherPage
                                };
                                tns.Tag = courseNodeData;
                                tns.ToolTipText = courseDesc;
                                // The course whose name equals the localized "备课入口" text gets the
                                // frog icon. Both click handlers also recognise it by this name.
                                if (tns.Text == GlobalResource.GetString("备课入口"))
                                {
                                    tns.ImageIndex = CommonConst.ICON_FROG;
                                    tns.SelectedImageIndex = CommonConst.ICON_FROG;
                                }
                                treeView1.Nodes.Add(tns);

                                // 当谓课件包（文件夹）并没有下载下来时，将课件包浅色化
                                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "Courses\\" + course.CourseId))
                                {
                                    tns.ForeColor = Color.LightGray;
                                }

                                // Without categories, media items hang directly under the course
                                // node, giving two levels. Otherwise a folder level sits between
                                // course and item, which is why watermark and PDF lookups try
                                // Parent.Parent before Parent.
                                if (arrCate.Count == 0)
                                {
                                    for (int j = 0; j < mediaList.Count; j++)
                                    {
                                        Media media = mediaList[j];
                                        TreeNode tn = new TreeNode(media.Title.ToString());
                                        CoursewareNodeData cwNodeData = new CoursewareNodeData
                                        {
                                            File = media.File.ToString(),
                                            Type = media.Type.ToString(),
                                            PicListFiles = media.PicListFiles
                                        };
                                        tn.Tag = cwNodeData;

                                        // The icon index also serves as the type switch in
                                        // PlayCourseware, so it is computed from the same type
                                        // string stored in Tag.Type.
                                        tn.ImageIndex = getIconIndexByFileType(media.Type.ToString());
                                        tn.SelectedImageIndex = getIconIndexByFileType(media.Type.ToString());
                                        tns.Nodes.Add(tn);


                                        // Link items need no local file, so they are always black
                                        // and also turn the course node black even when its folder
                                        // is absent. A course made only of links can therefore
                                        // still be opened.
                                        if (cwNodeData.Type == "url")
                                        {
                                            tn.ForeColor = Color.Black;
                                            tn.Parent.ForeColor = Color.Black;
                                        }
                                        else if (cwNodeData.Type != "piclist")
                                        {
                                            // Items of type piclist are checked with
                                            // Directory.Exists because their File names a folder;
                                            // every other type names a single file.
                                            if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + "Courses\\" + media.File))
                                            {
                                                tn.ForeColor = Color.LightGray;
                                            }
                                        }
                                        else
                                        {
                                            if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "Courses\\" + media.File))
                                            {
                                                tn.ForeColor = Color.LightGray;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Every media item is tested against every category, but only
                                    // items whose Category equals this id are attached. An item
                                    // whose category matches no id is built and then dropped, so
                                    // it appears nowhere in the tree.
                                    for (int c = 0; c < arrCate.Count; c++)
                                    {
                                        TreeNode tnCategory = new TreeNode(arrCate2[c]);
                                        tnCategory.Tag = "category";
                                        tnCategory.ImageIndex = CommonConst.ICON_FOLDER;
                                        tnCategory.SelectedImageIndex = CommonConst.ICON_FOLDER;
                                        tns.Nodes.Add(tnCategory);

                                        // Starts true and is cleared by any item in this folder
                                        // that is a link or present on disk. A folder with no
                                        // matching items therefore also ends up gray.
                                        bool bIsAllGrey = true;
                                        for (int j = 0; j < mediaList.Count; j++)
                                        {
                                            Media media = mediaList[j];
                                            TreeNode tn = new TreeNode(media.Title.ToString());
                                            CoursewareNodeData cwNodeData = new CoursewareNodeData
                                            {
                                                File = media.File.ToString(),
                                                Type = media.Type.ToString(),
                                                PicListFiles = media.PicListFiles
                                            };
                                            tn.Tag = cwNodeData;

                                            tn.ImageIndex = getIconIndexByFileType(media.Type.ToString());
                                            tn.SelectedImageIndex = getIconIndexByFileType(media.Type.ToString());

                                            if (media.Category.ToString() == arrCate[c])
                                            {
                                                tnCategory.Nodes.Add(tn);

                                                if (cwNodeData.Type == "url")
                                                {
                                                    tn.ForeColor = Color.Black;
                                                    tn.Parent.ForeColor = Color.Black;
                                                    // A link two levels down blackens both its category
                                                    // folder and the course node above it.
                                                    tn.Parent.Parent.ForeColor = Color.Black;
                                                    bIsAllGrey = false;
                                                }
                                                else if (cwNodeData.Type !=  "piclist")
                                                {
                                                    if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + "Courses\\" + media.File))
                                                    {
                                                        tn.ForeColor = Color.LightGray;
                                                    }
                                                    else
                                                    {
                                                        bIsAllGrey = false;
                                                    }
                                                }
                                                else
                                                {
                                                    if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "Courses\\" + media.File))
                                                    {
                                                        tn.ForeColor = Color.LightGray;
                                                    }
                                                    else
                                                    {
                                                        bIsAllGrey = false;
                                                    }
                                                }
                                            }
                                        }

                                        // A folder is grayed only when none of its items can be
                                        // opened, which lets the click handlers offer a folder
                                        // download for it.
                                        if (bIsAllGrey)
                                        {
                                            tnCategory.ForeColor = Color.LightGray;
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Reached for an unreadable or undecryptable list, malformed JSON, or a course
                    // missing a required field.
                    MessageBox.Show(GlobalResource.GetString("Json文件解析错误，请在程序启动后从课程管理中心重新选择课程！"), GlobalResource.GetString("提示"));
                }
            }

        }
        /// <summary>
        /// Maps a media type string to an icon index, ignoring case. For example, "ChapterVideo"
        /// becomes "mp4" and returns ICON_VIDEO, and "JPG" returns ICON_PIC. Any unlisted type
        /// returns ICON_NONE, which PlayCourseware reports as unsupported. A null type throws on
        /// ToLower.
        /// </summary>
        private int getIconIndexByFileType(String type)
        {
            // The chapter aliases are first rewritten to a canonical type, so they fall into the
            // same branches as plain types below.
            if (type.ToLower().Equals("chaptervideo"))
            {
                type = "mp4";
            }
            else if (type.ToLower().Equals("chapterimg"))
            {
                type = "pic";
            }
            else if (type.ToLower().Equals("chapterlink"))
            {
                type = "url";
            }
            if (type.ToLower() == "mp4")
            { // 对应ImageIndex 3
                return CommonConst.ICON_VIDEO;
            }
            else if (type.ToLower() == "pdf")
            { // 对应ImageIndex 4
                return CommonConst.ICON_PDF;
            }
            else if (type.ToLower() == "piclist")
            { // 对应ImageIndex 5
                return CommonConst.ICON_PICLIST;
            }
            else if (type.ToLower() == "pic" || type.ToLower() == "png" || type.ToLower() == "jpg" || type.ToLower() == "gif" || type.ToLower() == "bmp")
            { // 对应ImageIndex 6
                return CommonConst.ICON_PIC;
            }
            else if (type.ToLower() == "word" || type.ToLower() == "docx" || type.ToLower() == "doc")
            { // 对应ImageIndex 7
                return CommonConst.ICON_WORD;
            }
            else if (type.ToLower() == "powerpoint" || type.ToLower() == "pptx" || type.ToLower() == "ppt")
            { // 对应ImageIndex 8
                return CommonConst.ICON_PPT;
            }
            else if (type.ToLower() == "excel" || type.ToLower() == "xlsx" || type.ToLower() == "xls")
            { // 对应ImageIndex 9
                return CommonConst.ICON_EXCEL;
            }
            else if (type.ToLower() == "text" || type.ToLower() == "txt")
            { // 对应ImageIndex 10
                return CommonConst.ICON_TXT;
            }
            else if(type.ToLower() == "url")
            {
                return CommonConst.ICON_URL;
            }
            else
            { // 对应ImageIndex 12
                return CommonConst.ICON_NONE;
            }
        }

        /// <summary>
        /// A left click opens content or prints a download hint; a right click builds a context
        /// menu for the node. The menu is assigned to treeView1.ContextMenu rather than shown here.
        /// </summary>
        private void treeView1_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // The status text is reset on every left click before any hint is written.
                lblProgress.Text = GlobalResource.GetString("蜂堡课程平台");
                TreeNode tn = treeView1.GetNodeAt(e.X, e.Y);
                if (tn == null)
                {
                    return;
                }

                // 课件包
                if (tn.Parent == null) //如果是课件包，则跳出
                {
                    // Course nodes never open content. A gray one is selected and the desktop
                    // reset so the download hint can show, while a click on a present course does
                    // nothing.
                    if (tn.ForeColor == Color.LightGray)
                    {
                        treeView1.SelectedNode = tn;
                        InitializeDesktop();
                        // No hint for the 备课入口 entry, which never gets a download menu, or when
                        // offline, where no menu is attached.
                        if (tn.Text != GlobalResource.GetString("备课入口") && !IsOffline)
                        {
                            lblProgress.Text = GlobalResource.GetString("点击鼠标右键可下载");
                        }
                        return;
                    }
                    else
                    {
                        return;
                    }
                }

                // 目录
                if (tn.Tag.ToString() == "category") //如果是目录，则跳出
                {
                    // Category folders behave like course nodes: only a gray folder is selected,
                    // with the download hint shown when online.
                    if (tn.ForeColor == Color.LightGray)
                    {
                        treeView1.SelectedNode = tn;
                        InitializeDesktop();
                        if (!IsOffline)
                        {
                            lblProgress.Text = GlobalResource.GetString("点击鼠标右键可下载");
                        }
                        return;
                    }
                    else
                    {
                        return;
                    }
                }

                // 课件
                InitializeDesktop();
                // Only courseware nodes reach this point, since course and category nodes returned
                // above, so the tag is CoursewareNodeData.
                CoursewareNodeData cwNodeData = tn.Tag as CoursewareNodeData;
                treeView1.SelectedNode = tn;

                // ForegroundColor 是浅色的才提示可下载
                if (tn.ForeColor == Color.LightGray)
                {
                    // A gray item is only selected and given the hint; nothing is decrypted or
                    // played.
                    if (!IsOffline)
                    {
                        lblProgress.Text = GlobalResource.GetString("点击鼠标右键可下载");
                    }
                    return;
                }

                else if (cwNodeData.Type == "url")
                {
                    // Links skip decryption and the Courses folder check because File holds a web
                    // address.
                    PlayCourseware(tn);
                    return;
                }
                else
                {
                    int iRet = 0;
                    string objFileString = cwNodeData.File;
                    string objFileFullName = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + "/Courses/" + objFileString;
                    // The resolved path is checked by IsInsideCoursesFolder before any file is
                    // touched. A rejected path gets the unsupported-type message.
                    if (!IsInsideCoursesFolder(objFileFullName))
                    {
                        MessageBox.Show(GlobalResource.GetString("该文件类型尚不支持显示！"), GlobalResource.GetString("提示"));
                        return;
                    }
                    // 组件会生成临时文件，这里生成临时文件
                    string tempFile = GetTempFileFullPath(objFileFullName);

                    if (cwNodeData.Type != "piclist")
                    {
                        // An existing temp copy is reused, so decryption and watermarking happen
                        // only the first time each file is opened.
                        if (!File.Exists(tempFile))
                        {
                            string strInfo = "";
                            // XorFile writes the decrypted content to tempFile. A return of -1
                            // signals failure, and strInfo carries the detail appended to the
                            // message.
                            iRet = FileEncryption3.XorFile(objFileFullName, tempFile, out strInfo);
                            if (iRet != -1)
                            {
                                // IndexOf looks for the lowercase text "pdf" anywhere in the
                                // extension as written, so ".pdf" is watermarked while ".PDF" is
                                // not.
                                if (Path.GetExtension(objFileFullName).IndexOf("pdf") != -1)
                                {
                                    // For an item under a category, the course node is two levels
                                    // up. Directly under the course, Parent.Parent is null and the
                                    // parent itself is the course node.
                                    TreeNode tempNode = tn.Parent.Parent;
                                    if (tempNode == null)
                                    {
                                        tempNode = tn.Parent;
                                    }
                                    String strTemp = (tempNode.Tag as CourseNodeData).PdfWaterMark;
                                    // An empty watermark setting, the default when the course JSON
                                    // has none, leaves the PDF unchanged.
                                    if (!strTemp.Equals(""))
                                    {
                                        ToolFunctions.AddWaterMarkToPDF(tempFile, strTemp);
                                    }
                                }
                            }
                            else
                            {
                                MessageBox.Show("FileEncryption3.XorFile()" + GlobalResource.GetString("调用失败！") + strInfo, GlobalResource.GetString("提示"));
                                return;
                            }
                        }
                    }
                    else
                    {
                        // For a piclist, File is the folder, and each '|' separated name in
                        // PicListFiles is decrypted to its own temp file. PlayCourseware then
                        // loads those files as thumbnails.
                        string dir = objFileFullName;
                        // 分割字符串
                        String[] picFilesArr = cwNodeData.PicListFiles.Split('|');
                        for (int i = 0; i < picFilesArr.Length; i++)
                        {
                            // PicList的子文件
                            string subFile = dir + "/" + picFilesArr[i];
                            // A name that fails the folder check is skipped quietly rather than
                            // aborting the rest of the list.
                            if (!IsInsideCoursesFolder(subFile))
                            {
                                continue;
                            }
                            // 组件会生成临时文件，这里生成临时文件
                            string subTempFile = GetTempFileFullPath(subFile);
                            if (!File.Exists(subTempFile))
                            {
                                string strInfo = "";
                                iRet = FileEncryption3.XorFile(subFile, subTempFile, out strInfo);
                                if (iRet != -1)
                                {
                                    if (Path.GetExtension(subFile).IndexOf("pdf") != -1)
                                    {
                                        TreeNode tempNode = tn.Parent.Parent;
                                        if (tempNode == null)
                                        {
                                            tempNode = tn.Parent;
                                        }
                                        String strTemp = (tempNode.Tag as CourseNodeData).PdfWaterMark;
                                        if (!strTemp.Equals(""))
                                        {
                                            ToolFunctions.AddWaterMarkToPDF(subTempFile, strTemp);
                                        }
                                    }
                                }
                                else
                                {
                                    MessageBox.Show("FileEncryption3.XorFile()" + GlobalResource.GetString("调用失败！") + strInfo, GlobalResource.GetString("提示"));
                                    // One failed image ends the handler before anything is
                                    // displayed; images already decrypted keep their temp copies
                                    // for the next click.
                                    return;
                                }
                            }
                        }
                    }
                    if (iRet != -1)
                    {
                        PlayCourseware(tn);
                    }
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                // The previous menu is dropped first, so a right click on empty space, on the 备课入口
                // entry, or on any node while offline leaves no menu attached.
                TreeNode tn = treeView1.GetNodeAt(e.X, e.Y);
                treeView1.ContextMenu = null;
                if (tn == null)
                {
                    return;
                }
                if (tn.Text == GlobalResource.GetString("备课入口"))
                {
                    return;
                }
                // 课件包
                else if (tn.Parent == null)
                {
                    treeView1.SelectedNode = tn;
                    ContextMenu miDownloadMenu = new ContextMenu();
                    MenuItem miDownload = new MenuItem();
                    MenuItem miOfficialPage = new MenuItem();
                    MenuItem miTeacherPage = new MenuItem();
                    CourseNodeData courseNodeData = tn.Tag as CourseNodeData;
                    // Gray means the course folder is absent, so the item offers a first download;
                    // otherwise it offers a re-download.
                    if (tn.ForeColor == Color.LightGray)
                    {
                        miDownload.Text = GlobalResource.GetString("下载该课程");
                    }
                    else
                    {
                        miDownload.Text = GlobalResource.GetString("重新下载该课程");
                    }
                    // A page item gets empty text when its link is empty, and empty-text items are
                    // never added. The separator below appears only if at least one link item
                    // follows.
                    miOfficialPage.Text = courseNodeData.OfficialPage != "" ? GlobalResource.GetString("进入课程官网") : "";
                    miTeacherPage.Text = courseNodeData.TeacherPage != "" ? GlobalResource.GetString("进入教师学习中心") : "";
                    // Course and category nodes share miDownloadFolder_Click, while courseware
                    // nodes use miDownloadFile_Click; each handler finds its target through the
                    // selected node set just above.
                    miDownload.Click += new System.EventHandler(miDownloadFolder_Click);
                    miDownloadMenu.MenuItems.Add(miDownload);
                    if (miOfficialPage.Text != "" || miTeacherPage.Text != "")
                    {
                        miDownloadMenu.MenuItems.Add("-");
                    }
                    if (miOfficialPage.Text != "")
                    {
                        miOfficialPage.Click += new System.EventHandler(miOfficialPage_Click);
                        miDownloadMenu.MenuItems.Add(miOfficialPage);
                    }
                    if (miTeacherPage.Text != "")
                    {
                        miTeacherPage.Click += new System.EventHandler(miTeacherPage_Click);
                        miDownloadMenu.MenuItems.Add(miTeacherPage);
                    }
                    // The menu is built in any case but only attached online, so offline the right
                    // click shows nothing.
                    if (IsOffline == false)
                    {
                        treeView1.ContextMenu = miDownloadMenu;
                    }
                }

                // 目录
                else if (tn.Tag.ToString() == "category")
                {
                    treeView1.SelectedNode = tn;
                    ContextMenu miDownloadMenu = new ContextMenu();
                    MenuItem miDownload = new MenuItem();
                    if (tn.ForeColor == Color.LightGray)
                    {
                        miDownload.Text = GlobalResource.GetString("下载该目录");
                    }
                    else
                    {
                        miDownload.Text = GlobalResource.GetString("重新下载该目录");
                    }
                    miDownload.Click += new System.EventHandler(miDownloadFolder_Click);
                    miDownloadMenu.MenuItems.Add(miDownload);
                    if (IsOffline == false)
                    {
                        treeView1.ContextMenu = miDownloadMenu;
                    }
                }

                // 课件
                else
                {
                    treeView1.SelectedNode = tn;
                    ContextMenu miDownloadMenu = new ContextMenu();
                    MenuItem miDownload = new MenuItem();
                    if (tn.ForeColor == Color.LightGray)
                    {
                        miDownload.Text = GlobalResource.GetString("下载该课件");
                    }
                    else
                    {
                        miDownload.Text = GlobalResource.GetString("重新下载该课件");
                    }
                    miDownload.Click += new System.EventHandler(miDownloadFile_Click);
                    // Link items have nothing to download, so their menu stays empty, though it is
                    // still attached when online.
                    if ((tn.Tag as CoursewareNodeData).Type != "url")
                        miDownloadMenu.MenuItems.Add(miDownload);

                    if (IsOffline == false)
                    {
                        treeView1.ContextMenu = miDownloadMenu;
                    }
                }
            }
        }
        /// <summary>
        /// Shows a courseware node in the viewer chosen by its ImageIndex. For file types it
        /// expects the decrypted temp copy from the left-click handler, located through
        /// GetTempFileFullPath on the same full path. Every branch resets the desktop first so only
        /// one viewer is active.
        /// </summary>
        private void PlayCourseware(TreeNode tn)
        {
            CoursewareNodeData cwNodeData = tn.Tag as CoursewareNodeData;
            string objFileString = cwNodeData.File;
            string objFileFullName = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + "/Courses/" + objFileString;

            // Link nodes skip the folder check because their File is a web address, not a path
            // under Courses.
            if (tn.ImageIndex != CommonConst.ICON_URL && !IsInsideCoursesFolder(objFileFullName))
            {
                MessageBox.Show(GlobalResource.GetString("该文件类型尚不支持显示！"), GlobalResource.GetString("提示"));
                return;
            }

            string tempFile = GetTempFileFullPath(objFileFullName);

            //视频文件
            if (tn.ImageIndex == CommonConst.ICON_VIDEO)
            {
                // Each viewer passes true in a different InitializeDesktop argument position. The
                // positions are, in order: first for video, second for PDF, third for the picture
                // list, fourth for a single image, fifth for text and sixth for the web browser
                // used by Office files.
                InitializeDesktop(true);
                axWindowsMediaPlayer1.URL = tempFile;
            }
            //P D F 文 件
            else if (tn.ImageIndex == CommonConst.ICON_PDF)
            {
                InitializeDesktop(false, true);

                TreeNode tempNode = tn.Parent.Parent;
                if (tempNode == null)
                {
                    tempNode = tn.Parent;
                }
                CourseNodeData courseNodeData = (tempNode.Tag as CourseNodeData);
                // Only the text "true", in any letter case, enables saving or printing; the
                // default "false" and any other value disable them.
                bool PdfEnableSave = courseNodeData.PdfEnableSave.ToUpper() == "TRUE";
                bool PdfEnablePrint = courseNodeData.PdfEnablePrint.ToUpper() == "TRUE";
                
                pdfViewer1.RefreshButtonStatus(PdfEnableSave, PdfEnablePrint);
                
                OpenPdfDocument(tempFile);
            }
            //图片序列或视频开始画面
            else if (tn.ImageIndex == CommonConst.ICON_PICLIST)
            {
                // 缩略图
                InitializeDesktop(false, false, true);
                // Same folder as objFileFullName; each listed image must already have a temp copy
                // made by the left-click handler, otherwise Image.FromFile fails for that image.
                string dir = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + "/Courses/" + objFileString;

                // 分割字符串
                String[] picFilesArr = cwNodeData.PicListFiles.Split('|');
                flowLayoutPanel1.Controls.Clear();
                for (int i = 0; i < picFilesArr.Length; i++)
                {
                    // PicList的子文件
                    string subFile = dir + "/" + picFilesArr[i];
                    if (!IsInsideCoursesFolder(subFile))
                    {
                        continue;
                    }
                    // 组件会生成临时文件，这里生成临时文件
                    string tmpFile = GetTempFileFullPath(subFile);

                    try
                    {
                        Image image = Image.FromFile(tmpFile);
                        int width = image.Width;
                        int height = image.Height;
                        // 计算缩略图的大小
                        int minWidth = Math.Min(width, height);
                        int newWidth, newHeight;
                        // The smaller side is kept and the other is scaled to keep the aspect
                        // ratio. For example, 800x600 gives minWidth 600 and a 600x450 thumbnail,
                        // 600x800 gives 450x600, and a square keeps its size. The 200x200 box then
                        // zooms it to fit.
                        if (width > height)
                        {
                            newWidth = minWidth;
                            newHeight = (int)(height * ((double)minWidth / width));
                        }
                        else
                        {
                            newHeight = minWidth;
                            newWidth = (int)(width * ((double)minWidth / height));
                        }

                        // 生成缩略图
                        Image thumbnail = image.GetThumbnailImage(newWidth, newHeight, null, IntPtr.Zero);

                        // 创建PictureBox并设置缩略图
                        PictureBox thumbnailBox = new PictureBox();
                        thumbnailBox.BorderStyle = BorderStyle.FixedSingle;
                        thumbnailBox.Image = thumbnail;
                        thumbnailBox.SizeMode = PictureBoxSizeMode.Zoom;
                        thumbnailBox.Width = 200;
                        thumbnailBox.Height = 200;
                        // 添加点击事件处理程序
                        thumbnailBox.Click += PictureBox_Click;
                        flowLayoutPanel1.Controls.Add(thumbnailBox);

                        // 释放资源
                        image.Dispose();
                    }
                    catch (Exception exc)
                    {
                        // A failure on one image is shown and the loop continues with the next, so
                        // one bad file does not empty the panel.
                        MessageBox.Show(exc.Message);
                    }
                }
            }
            //具体课件文件
            else if (tn.ImageIndex == CommonConst.ICON_PIC)
            {
                // 图像
                InitializeDesktop(false, false, false, true);

                Image img = Image.FromFile(tempFile);
                // An image larger than the box in either dimension is zoomed to fit; a smaller one
                // is shown at native size, centred.
                if (img.Width > pictureBox1.Width || img.Height > pictureBox1.Height)
                {
                    pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
                }
                else
                {
                    pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
                }

                pictureBox1.Image = img;
            }
            // Word
            else if (tn.ImageIndex == CommonConst.ICON_WORD)
            {
                InitializeDesktop(false, false, false, false, false, true);
                // The extension is taken from the original File name and must match the branch's
                // Office type. The temp copy is then copied to the same path with that extension,
                // overwriting any earlier copy, and the browser control opens that copy.
                string extension = Path.GetExtension(objFileString).ToLower();
                if(!extension.Equals(".docx") && !extension.Equals(".doc"))
                {
                    MessageBox.Show(GlobalResource.GetString("该文件类型尚不支持显示！"), GlobalResource.GetString("提示"));
                    return;
                }
                string htmlPath = Path.ChangeExtension(tempFile, extension);
                File.Copy(tempFile, htmlPath, true);
                webBrowser1.Navigate(htmlPath);
            }
            // PPT
            else if (tn.ImageIndex == CommonConst.ICON_PPT)
            {
                InitializeDesktop(false, false, false, false, false, true);
                // Same handling as Word, accepting only .pptx and .ppt.
                string extension = Path.GetExtension(objFileString).ToLower();
                if (!extension.Equals(".pptx") && !extension.Equals(".ppt"))
                {
                    MessageBox.Show(GlobalResource.GetString("该文件类型尚不支持显示！"), GlobalResource.GetString("提示"));
                    return;
                }
                string htmlPath = Path.ChangeExtension(tempFile, extension);
                File.Copy(tempFile, htmlPath, true);
                webBrowser1.Navigate(htmlPath);
            }
            // E x c e l
            else if (tn.ImageIndex == CommonConst.ICON_EXCEL)
            {
                InitializeDesktop(false, false, false, false, false, true);
                // Same handling as Word, accepting only .xlsx and .xls.
                string extension = Path.GetExtension(objFileString).ToLower();
                if (!extension.Equals(".xlsx") && !extension.Equals(".xls"))
                {
                    MessageBox.Show(GlobalResource.GetString("该文件类型尚不支持显示！"), GlobalResource.GetString("提示"));
                    return;
                }
                string htmlPath = Path.ChangeExtension(tempFile, extension);
                File.Copy(tempFile, htmlPath, true);
                webBrowser1.Navigate(htmlPath);
            }
            // T E X T
            else if (tn.ImageIndex == CommonConst.ICON_TXT)
            {
                InitializeDesktop(false, false, false, false, true);
                try
                {
                    // The temp copy is read as text in one call; any read failure shows a
                    // localized error text in the box instead of a message box.
                    String strTemp = File.ReadAllText(tempFile);
                    textBox1.Text = strTemp;
                }
                catch (Exception)
                {
                    textBox1.Text = GlobalResource.GetString("文件读取错误");
                }
            }
            else if(tn.ImageIndex == CommonConst.ICON_URL)
            {
                // The link in File is handed to ShowPageInSystemWebBrowser, so it opens outside
                // the form.
                ShowPageInSystemWebBrowser(cwNodeData.File);
            }
            else
            {
                // ICON_NONE and any index not matched above end here.
                MessageBox.Show(GlobalResource.GetString("该文件类型尚不支持显示！"), GlobalResource.GetString("提示"));
            }
        }

        #endregion
    }
}
