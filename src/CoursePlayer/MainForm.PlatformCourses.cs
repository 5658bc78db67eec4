/*
 * Builds the course-resource tree in treeView2_P3 for the course picked in comboBox1_P3, as
 * courseware when CA is "0" and as activities when CA is "1". getCategory_P3 first fills
 * comboBox2_P3 with type options, and getCurriculum_P3 or getActivity_P3 then reads that
 * selection, so the handlers at the bottom call them in that order. Each loader makes one
 * getCalendarByCourseID request per month of the year in comboBox3_P3, or a single undated
 * request, then one getCourseFiles request per calendar entry returned, adding file leaves under
 * it. A leaf is drawn light grey when neither cache file named from the MD5 of its path exists in
 * MyBeeclassCourseFolder. The string field CA is the shared mode switch: the two buttons set it
 * and the handlers read it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Media;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WMPLib;
using ZXing.QrCode.Internal;
using System.Text.RegularExpressions;

namespace CoursePlayer
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Rebuilds the courseware tree synchronously on the UI thread, blocking until every HTTP
        /// request returns. With a year selected, calendar entries are grouped under one root per
        /// month that has data. With the undated entry, calendar folders are the roots. Any
        /// exception, including a null SelectedValue, a non-numeric year or a missing JSON key,
        /// ends the rebuild in the catch below. Nodes added before the failure stay in the tree.
        /// </summary>
        private void getCurriculum_P3()
        {

            // 创建 LoadingForm 实例
            LoadingProgress loadingForm = new LoadingProgress(GlobalResource.GetString("正在刷新列表，请稍候..."));
            // Manual placement so the location computed next takes effect instead of a default
            // position.
            loadingForm.StartPosition = FormStartPosition.Manual;
            // Centres the loading form over webBrowser1. For example, Left 200, Width 800 and a
            // 300-wide form give x = 200 + (800 - 300) / 2 = 450.
            loadingForm.Location = new Point(webBrowser1.Left + (webBrowser1.Width - loadingForm.Width) / 2, webBrowser1.Top + (webBrowser1.Height - loadingForm.Height) / 2);

            // 设置窗体属性，使其始终位于顶部且不显示在任务栏
            loadingForm.TopMost = true;
            loadingForm.ShowInTaskbar = false;
            // 显示窗体并强制刷新
            loadingForm.Show();
            // The loader runs on the UI thread and keeps the message loop busy until it finishes,
            // so the form is painted here or it may stay blank.
            loadingForm.Refresh();

            try
            {
                // Clearing first makes every call a full replacement of the tree rather than an
                // append.
                treeView2_P3.Nodes.Clear();

                treeView2_P3.ShowNodeToolTips = true;

                // The ValueMember of comboBox1_P3 supplies the course id sent in every request
                // below.
                string selectedCourseId = comboBox1_P3.SelectedValue.ToString();
                // getCategory_P3 sets DataSource to null when the server returns no types, which
                // sends control to the "no course" node at the end.
                if (comboBox2_P3.DataSource != null)
                {
                    string selectedTypeId = comboBox2_P3.SelectedValue.ToString();
                    string dateFrom = ""; // 设置日期范围起始值
                    string dateTo = ""; // 设置日期范围结束值
                    string selectedYear = "";
                    // This stays true only if all twelve monthly requests return an empty data
                    // array.
                    bool noCourseList = true;

                    // The same localized lookup is the first item added by initComboBox3_P3, so
                    // this test detects that item. Any other text is treated as a year.
                    if (comboBox3_P3.Text != GlobalResource.GetString("日期不挂钩"))
                    {
                        selectedYear = comboBox3_P3.Text;
                        // Twelve requests, one per calendar month of the chosen year.
                        for (int i = 1; i <= 12; i++)
                        {
                            // Convert.ToInt32 throws on text that is not a number, which lands in
                            // the catch.
                            DateTime startDate = new DateTime(Convert.ToInt32(selectedYear), i, 1);
                            // Adding one month and subtracting one day gives the last day of the
                            // month whatever its length. For February of a leap year this is the
                            // 29th.
                            DateTime endDate = startDate.AddMonths(1).AddDays(-1);
                            dateFrom = startDate.ToString("yyyy-MM-dd");
                            dateTo = endDate.ToString("yyyy-MM-dd");
                            // Query values are inserted as they are, without URL encoding. type is
                            // empty for courseware, whereas getActivity_P3 sends ACTIVITY.
                            string url = $"http://api.courseportal.example/Service.aspx?method=getCalendarByCourseID&courseID={selectedCourseId}&dateFrom={dateFrom}&dateTo={dateTo}&courseMode=2&reviewStatus=1&type=&typeID={selectedTypeId}";

                            var responseBody = ToolFunctions.CreateGetHttpResponse(url);

                            // 在这里解析JSON数据并填充TreeView
                            JObject jsonData = JObject.Parse(responseBody);

                            // 检查 "data" 数组是否有数据
                            var dataArray = jsonData["data"];
                            // If the response has no "data" key, Count() is called on null and
                            // throws into the catch. An empty array skips the month, so months
                            // with no entries get no node.
                            if (dataArray.Count() > 0)
                            {
                                noCourseList = false;
                                // 创建父级节点
                                string parentNodeText = selectedYear + string.Format("-{0:D2}", i);
                                TreeNode parentNode = new TreeNode(parentNodeText);
                                // The string tag marks grouping nodes, while file leaves carry a
                                // CoursewareNodeData tag.
                                parentNode.Tag = "category";
                                parentNode.ImageIndex = CommonConst.ICON_COMPUTER;
                                parentNode.SelectedImageIndex = CommonConst.ICON_COMPUTER;

                                parentNode.ToolTipText = parentNodeText;
                                treeView2_P3.Nodes.Add(parentNode);

                                for (int j = 0; j < dataArray.Count(); j++)
                                {
                                    // Each element is re-parsed from its text into a JObject
                                    // before reading CalendarName and ID.
                                    JObject data = JObject.Parse(dataArray[j].ToString());
                                    string CalendarName = data["CalendarName"].ToString();
                                    string CalendarID = data["ID"].ToString();

                                    TreeNode childNode = new TreeNode(CalendarName);
                                    childNode.Tag = "category";
                                    childNode.ImageIndex = CommonConst.ICON_FOLDER;
                                    childNode.SelectedImageIndex = CommonConst.ICON_FOLDER;
                                    childNode.ToolTipText = CalendarName;
                                    parentNode.Nodes.Add(childNode);

                                    TreeNode childNode2 = null;

                                    // This is one extra request per calendar entry, so a year with
                                    // many entries costs the twelve monthly requests plus one per
                                    // entry.
                                    string url2 = $"http://api.courseportal.example/Service.aspx?method=getCourseFiles&courseID={selectedCourseId}&calendarID={CalendarID}";

                                    var responseBody2 = ToolFunctions.CreateGetHttpResponse(url2);

                                    // 在这里解析JSON数据并填充TreeView
                                    JObject jsonData2 = JObject.Parse(responseBody2);

                                    // jsonData2["data"] is looked up again on each pass. A missing
                                    // key throws into the catch, as above.
                                    for (int k = 0; k < jsonData2["data"].Count(); k++)
                                    {
                                        JObject data2 = JObject.Parse(jsonData2["data"][k].ToString());
                                        string name = data2["FileName"].ToString();
                                        string path = data2["Path"].ToString();
                                        string type = data2["Type"].ToString();

                                        childNode2 = new TreeNode(name);
                                        CoursewareNodeData courseData = new CoursewareNodeData
                                        {
                                            File = path,
                                            Type = type,
                                            PicListFiles = ""
                                        };
                                        // getPicListNodeData receives path and type by ref, so the
                                        // values used for the icon and cache checks below are
                                        // whatever it leaves in them, not necessarily the
                                        // server's. The undated branch does the equivalent work
                                        // inline.
                                        courseData = getPicListNodeData(courseData, ref path, ref type);
                                        childNode2.Tag = courseData;

                                        // For chapter files the icon comes from the text after the
                                        // last dot. "a/lesson.mp4" gives "mp4". A path with no dot
                                        // yields the whole path, and an empty path yields "".
                                        if (type == "ChapterFile")
                                        {
                                            string tmpFileExt = path.Split('.')[path.Split('.').Length - 1];
                                            childNode2.ImageIndex = getIconIndexByFileType(tmpFileExt);
                                            // getIconIndexByFileType is called twice with the same
                                            // argument so the node keeps its icon when selected.
                                            childNode2.SelectedImageIndex = getIconIndexByFileType(tmpFileExt);
                                        }
                                        else
                                        {
                                            childNode2.ImageIndex = getIconIndexByFileType(type);
                                            childNode2.SelectedImageIndex = getIconIndexByFileType(type);
                                        }

                                        // Text and link nodes skip the cache lookup, so they are
                                        // never greyed.
                                        if (childNode2.ImageIndex != CommonConst.ICON_TXT && childNode2.ImageIndex != CommonConst.ICON_URL)
                                        {
                                            string file = path;
                                            if (childNode2.ImageIndex == CommonConst.ICON_PICLIST)
                                            {
                                                // For picture lists the cache key is the first
                                                // '|'-separated entry. "x.jpg|y.jpg" is checked as
                                                // "x.jpg".
                                                file = courseData.PicListFiles.Split('|')[0];
                                            }
                                            else if (childNode2.ImageIndex == CommonConst.ICON_PIC)
                                            {
                                                // 匹配https或http链接的正则表达式
                                                string pattern = @"(http[s]?://[^\s\""]+)";
                                                // Picture paths may wrap a link in other text. The
                                                // first http or https run, up to whitespace or a
                                                // double quote, is used as the key. With no match
                                                // the raw path is hashed.
                                                Match m = Regex.Match(path, pattern);

                                                if (m.Success)
                                                {
                                                    file = m.Value;
                                                }
                                            }

                                            // The cache key is the value CalculateMD5 returns for
                                            // the chosen file string, so the same string always
                                            // maps to the same pair of names.
                                            var md5str = ToolFunctions.CalculateMD5(file);
                                            string localFilePath = Path.Combine(MyBeeclassCourseFolder, md5str + ".tmp");
                                            string localFilePath_Encrypt = Path.Combine(MyBeeclassCourseFolder, md5str + "_encrypt.tmp");
                                            // The node stays in its default colour if either the
                                            // plain or the _encrypt copy exists.
                                            if (!File.Exists(localFilePath) && !File.Exists(localFilePath_Encrypt))
                                            {
                                                childNode2.ForeColor = Color.LightGray;
                                            }
                                        }
                                        // The leaf is added even when greyed. Colour is the only
                                        // difference.
                                        childNode.Nodes.Add(childNode2);
                                    }
                                }
                            }


                        }

                        // Checked once after all twelve months, so at most one "no course" node is
                        // added.
                        if (noCourseList)
                        {
                            TreeNode childNode = new TreeNode(GlobalResource.GetString("没有课程"));
                            childNode.ImageIndex = CommonConst.ICON_EXCLAMATION;
                            childNode.SelectedImageIndex = CommonConst.ICON_EXCLAMATION;
                            treeView2_P3.Nodes.Add(childNode);
                        }

                    }
                    else
                    {
                        // The undated query sends empty dateFrom and dateTo and adds fromWF=1,
                        // which the dated query does not.
                        dateFrom = "";
                        dateTo = "";
                        string url = $"http://api.courseportal.example/Service.aspx?method=getCalendarByCourseID&courseID={selectedCourseId}&dateFrom={dateFrom}&dateTo={dateTo}&courseMode=2&reviewStatus=1&type=&typeID={selectedTypeId}&fromWF=1";

                        var responseBody = ToolFunctions.CreateGetHttpResponse(url);

                        // 在这里解析JSON数据并填充TreeView

                        // 解析 JSON
                        JObject jsonData = JObject.Parse(responseBody);

                        // 检查 "data" 数组是否有数据
                        var dataArray = jsonData["data"];
                        // An empty array here adds the "no course" node in the else branch below.
                        if (dataArray.Count() > 0)
                        {
                            for (int i = 0; i < dataArray.Count(); i++)
                            {
                                JObject data = JObject.Parse(dataArray[i].ToString());
                                string CalendarName = data["CalendarName"].ToString();
                                string CalendarID = data["ID"].ToString();

                                // 创建一级子节点
                                TreeNode childNode = new TreeNode(CalendarName);
                                childNode.ImageIndex = CommonConst.ICON_FOLDER;
                                childNode.SelectedImageIndex = CommonConst.ICON_FOLDER;

                                childNode.ToolTipText = CalendarName;
                                treeView2_P3.Nodes.Add(childNode);

                                TreeNode childNode2 = null;
                                string url2 = $"http://api.courseportal.example/Service.aspx?method=getCourseFiles&courseID={selectedCourseId}&calendarID={CalendarID}";
                                var responseBody2 = ToolFunctions.CreateGetHttpResponse(url2);

                                // 在这里解析JSON数据并填充TreeView
                                JObject jsonData2 = JObject.Parse(responseBody2);

                                for (int j = 0; j < jsonData2["data"].Count(); j++)
                                {
                                    JObject data2 = JObject.Parse(jsonData2["data"][j].ToString());
                                    string name = data2["FileName"].ToString();
                                    string path = data2["Path"].ToString();
                                    string type = data2["Type"].ToString();

                                    childNode2 = new TreeNode(name);
                                    CoursewareNodeData courseData = new CoursewareNodeData
                                    {
                                        File = path,
                                        Type = type,
                                        PicListFiles = ""
                                    };
                                    childNode2.Tag = courseData;

                                    // 检查path是否为JSON格式
                                    if (ToolFunctions.IsValidJson(path))
                                    {
                                        var files = JsonConvert.DeserializeObject<List<FilePath>>(courseData.File);

                                        // Allocated for every JSON path, but filled only on the
                                        // multi-entry branch.
                                        string[] paths = new string[files.Count];

                                        // 遍历解析后的对象
                                        if (files.Count > 1)
                                        {
                                            for (int k = 0; k < files.Count; k++)
                                            {
                                                paths[k] = files[k].Path;
                                            }
                                            // Clearing path and setting "piclist" changes the
                                            // inputs of the icon choice and cache checks that
                                            // follow. For ["a.jpg","b.jpg"] the list becomes
                                            // "a.jpg|b.jpg".
                                            path = "";
                                            type = "piclist";
                                            var piclistfiles = string.Join("|", paths); // 将paths数组转换为以"|"分隔的字符串
                                            courseData = new CoursewareNodeData
                                            {
                                                File = path,
                                                Type = type,
                                                PicListFiles = piclistfiles
                                            };
                                            // The Tag is replaced with the new object, so the node
                                            // carries the list rather than the raw JSON.
                                            childNode2.Tag = courseData;
                                        }
                                    }


                                    // Same icon choice as the dated branch, now using the possibly
                                    // rewritten type and path.
                                    if (type == "ChapterFile")
                                    {
                                        string tmpFileExt = path.Split('.')[path.Split('.').Length - 1];
                                        childNode2.ImageIndex = getIconIndexByFileType(tmpFileExt);
                                        childNode2.SelectedImageIndex = getIconIndexByFileType(tmpFileExt);
                                    }
                                    else
                                    {
                                        childNode2.ImageIndex = getIconIndexByFileType(type);
                                        childNode2.SelectedImageIndex = getIconIndexByFileType(type);
                                    }

                                    if (childNode2.ImageIndex != CommonConst.ICON_TXT && childNode2.ImageIndex != CommonConst.ICON_URL)
                                    {
                                        string file = path;
                                        if (childNode2.ImageIndex == CommonConst.ICON_PICLIST)
                                        {
                                            // After the conversion above, PicListFiles holds at
                                            // least two entries, so index 0 always exists on this
                                            // path.
                                            file = courseData.PicListFiles.Split('|')[0];
                                        }
                                        else if (childNode2.ImageIndex == CommonConst.ICON_PIC)
                                        {
                                            // 匹配https或http链接的正则表达式
                                            string pattern = @"(http[s]?://[^\s\""]+)";
                                            Match m = Regex.Match(path, pattern);

                                            if (m.Success)
                                            {
                                                file = m.Value;
                                            }
                                        }

                                        var md5str = ToolFunctions.CalculateMD5(file);
                                        string localFilePath = Path.Combine(MyBeeclassCourseFolder, md5str + ".tmp");
                                        string localFilePath_Encrypt = Path.Combine(MyBeeclassCourseFolder, md5str + "_encrypt.tmp");
                                        // Same cache naming rule as the dated branch: the MD5 of
                                        // the key plus ".tmp" or "_encrypt.tmp".
                                        if (!File.Exists(localFilePath) && !File.Exists(localFilePath_Encrypt))
                                        {
                                            childNode2.ForeColor = Color.LightGray;
                                        }
                                    }


                                    childNode.Nodes.Add(childNode2);
                                }
                            }
                        }
                        else
                        {
                            // Shown when the undated query returns an empty array.
                            TreeNode childNode = new TreeNode(GlobalResource.GetString("没有课程"));
                            childNode.ImageIndex = CommonConst.ICON_EXCLAMATION;
                            childNode.SelectedImageIndex = CommonConst.ICON_EXCLAMATION;
                            treeView2_P3.Nodes.Add(childNode);
                        }

                    }

                }
                else
                {
                    // Reached when comboBox2_P3 has no type list. No request is made at all.
                    TreeNode childNode = new TreeNode(GlobalResource.GetString("没有课程"));
                    childNode.ImageIndex = CommonConst.ICON_EXCLAMATION;
                    childNode.SelectedImageIndex = CommonConst.ICON_EXCLAMATION;
                    treeView2_P3.Nodes.Add(childNode);
                }

            }
            catch (Exception)
            {
                // Every exception gets the same connection message, including parse and format
                // errors, and the partly built tree is left as it is.
                MessageBox.Show(GlobalResource.GetString("无法连接服务器，请检查网络！"), GlobalResource.GetString("提示"));
            }
            // 关闭加载窗体
            loadingForm.Close();

            // Expands only when the first root looks like a year-month node, which only the dated
            // branch creates.
            if (treeView2_P3.Nodes.Count > 0 && IsValidYearMonth(treeView2_P3.Nodes[0].Text))
            {
                ExpandToSecondLevel_P3();
            }
        }
        /// <summary>
        /// Same request flow and tree shape as getCurriculum_P3, but it asks for type=ACTIVITY.
        /// After each calendar's files it appends a separate node, carrying a NodeData tag, when
        /// that calendar's TargetSettingNum is positive. Here the dated branch converts JSON
        /// picture lists inline, and the undated branch calls getPicListNodeData.
        /// </summary>
        private void getActivity_P3()
        {
            // 创建 LoadingForm 实例
            LoadingProgress loadingForm = new LoadingProgress(GlobalResource.GetString("正在刷新列表，请稍候..."));
            loadingForm.StartPosition = FormStartPosition.Manual;
            loadingForm.Location = new Point(webBrowser1.Left + (webBrowser1.Width - loadingForm.Width) / 2, webBrowser1.Top + (webBrowser1.Height - loadingForm.Height) / 2);

            // 设置窗体属性，使其始终位于顶部且不显示在任务栏
            loadingForm.TopMost = true;
            loadingForm.ShowInTaskbar = false;
            // 显示窗体并强制刷新
            loadingForm.Show();
            loadingForm.Refresh();

            try
            {
                treeView2_P3.Nodes.Clear();

                treeView2_P3.ShowNodeToolTips = true;

                string selectedCourseId = comboBox1_P3.SelectedValue.ToString();
                // The display text of the course is kept to build the CourseName of the extra
                // node.
                string selectedCourse = comboBox1_P3.Text;
                if (comboBox2_P3.DataSource != null)
                {
                    string selectedTypeId = comboBox2_P3.SelectedValue.ToString();
                    string dateFrom = ""; // 设置日期范围起始值
                    string dateTo = ""; // 设置日期范围结束值
                    string selectedYear = "";
                    // Stays true only if no month of the year returns activities.
                    bool noActivity = true;

                    if (comboBox3_P3.Text != GlobalResource.GetString("日期不挂钩"))
                    {
                        selectedYear = comboBox3_P3.Text;
                        for (int i = 1; i <= 12; i++)
                        {
                            DateTime startDate = new DateTime(Convert.ToInt32(selectedYear), i, 1);
                            DateTime endDate = startDate.AddMonths(1).AddDays(-1);
                            dateFrom = startDate.ToString("yyyy-MM-dd");
                            dateTo = endDate.ToString("yyyy-MM-dd");
                            // Differs from the courseware query only in type=ACTIVITY.
                            string url = $"http://api.courseportal.example/Service.aspx?method=getCalendarByCourseID&courseID={selectedCourseId}&dateFrom={dateFrom}&dateTo={dateTo}&courseMode=2&reviewStatus=1&type=ACTIVITY&typeID={selectedTypeId}";

                            var responseBody = ToolFunctions.CreateGetHttpResponse(url);

                            // 在这里解析JSON数据并填充TreeView
                            JObject jsonData = JObject.Parse(responseBody);

                            // 检查 "data" 数组是否有数据
                            var dataArray = jsonData["data"];
                            if (dataArray.Count() > 0)
                            {
                                // Set as soon as one month has data, which suppresses the "no
                                // activity" node.
                                noActivity = false;
                                // 创建父级节点
                                string parentNodeText = selectedYear + string.Format("-{0:D2}", i);
                                TreeNode parentNode = new TreeNode(parentNodeText);
                                parentNode.Tag = "category";
                                parentNode.ImageIndex = CommonConst.ICON_COMPUTER;
                                parentNode.SelectedImageIndex = CommonConst.ICON_COMPUTER;

                                parentNode.ToolTipText = parentNodeText;
                                treeView2_P3.Nodes.Add(parentNode);

                                for (int j = 0; j < dataArray.Count(); j++)
                                {
                                    JObject data = JObject.Parse(dataArray[j].ToString());
                                    string CalendarName = data["CalendarName"].ToString();
                                    string CalendarID = data["ID"].ToString();
                                    // A missing TargetSettingNum gives a null token, which
                                    // Convert.ToInt32 turns into 0, so no extra node is added.
                                    int TargetSetting = Convert.ToInt32(data["TargetSettingNum"]);

                                    TreeNode childNode = new TreeNode(CalendarName);
                                    childNode.Tag = "category";
                                    childNode.ImageIndex = CommonConst.ICON_FOLDER;
                                    childNode.SelectedImageIndex = CommonConst.ICON_FOLDER;

                                    childNode.ToolTipText = CalendarName;
                                    parentNode.Nodes.Add(childNode);

                                    // Looked up once per calendar entry and used as the extra
                                    // node's label.
                                    string subNode1Text = GlobalResource.GetString("ADT观察记录");

                                    TreeNode childNode1 = null;
                                    TreeNode childNode2 = null;

                                    string url2 = $"http://api.courseportal.example/Service.aspx?method=getCourseFiles&courseID={selectedCourseId}&calendarID={CalendarID}";
                                    var responseBody2 = ToolFunctions.CreateGetHttpResponse(url2);

                                    // 在这里解析JSON数据并填充TreeView
                                    JObject jsonData2 = JObject.Parse(responseBody2);

                                    for (int k = 0; k < jsonData2["data"].Count(); k++)
                                    {
                                        JObject data2 = JObject.Parse(jsonData2["data"][k].ToString());
                                        string name = data2["FileName"].ToString();
                                        string path = data2["Path"].ToString();
                                        string type = data2["Type"].ToString();

                                        childNode2 = new TreeNode(name);
                                        CoursewareNodeData courseData = new CoursewareNodeData
                                        {
                                            File = path,
                                            Type = type,
                                            PicListFiles = ""
                                        };
                                        childNode2.Tag = courseData;

                                        // 检查path是否为JSON格式
                                        if (ToolFunctions.IsValidJson(path))
                                        {
                                            var files = JsonConvert.DeserializeObject<List<FilePath>>(courseData.File);

                                            string[] paths = new string[files.Count];

                                            // 遍历解析后的对象
                                            if (files.Count > 1)
                                            {
                                                for (int l = 0; l < files.Count; l++)
                                                {
                                                    paths[l] = files[l].Path;
                                                }
                                                path = "";
                                                type = "piclist";
                                                var piclistfiles = string.Join("|", paths); // 将paths数组转换为以"|"分隔的字符串
                                                courseData = new CoursewareNodeData
                                                {
                                                    File = path,
                                                    Type = type,
                                                    PicListFiles = piclistfiles
                                                };
                                                childNode2.Tag = courseData;

                                            }
                                        }

                                        if (type == "ChapterFile")
                                        {
                                            // The extension is the text after the last dot, or the
                                            // whole path if it has none.
                                            string tmpFileExt = path.Split('.')[path.Split('.').Length - 1];
                                            childNode2.ImageIndex = getIconIndexByFileType(tmpFileExt);
                                            childNode2.SelectedImageIndex = getIconIndexByFileType(tmpFileExt);
                                        }
                                        else
                                        {
                                            childNode2.ImageIndex = getIconIndexByFileType(type);
                                            childNode2.SelectedImageIndex = getIconIndexByFileType(type);
                                        }


                                        if (childNode2.ImageIndex != CommonConst.ICON_TXT && childNode2.ImageIndex != CommonConst.ICON_URL)
                                        {
                                            string file = path;
                                            if (childNode2.ImageIndex == CommonConst.ICON_PICLIST)
                                            {
                                                // For picture lists, the first '|' entry is hashed
                                                // as the cache key.
                                                file = courseData.PicListFiles.Split('|')[0];
                                            }
                                            else if (childNode2.ImageIndex == CommonConst.ICON_PIC)
                                            {
                                                // 匹配https或http链接的正则表达式
                                                string pattern = @"(http[s]?://[^\s\""]+)";
                                                // Uses the first http or https substring as the
                                                // cache key when one is present.
                                                Match m = Regex.Match(path, pattern);

                                                if (m.Success)
                                                {
                                                    file = m.Value;
                                                }
                                            }

                                            var md5str = ToolFunctions.CalculateMD5(file);
                                            string localFilePath = Path.Combine(MyBeeclassCourseFolder, md5str + ".tmp");
                                            string localFilePath_Encrypt = Path.Combine(MyBeeclassCourseFolder, md5str + "_encrypt.tmp");
                                            // Either the plain or the encrypted cached copy is
                                            // enough to keep the default colour.
                                            if (!File.Exists(localFilePath) && !File.Exists(localFilePath_Encrypt))
                                            {
                                                childNode2.ForeColor = Color.LightGray;
                                            }
                                        }
                                        childNode.Nodes.Add(childNode2);
                                    }

                                    // The extra node is added after all file leaves, so it is
                                    // always the last child of its calendar folder.
                                    if (TargetSetting > 0)
                                    {
                                        childNode1 = new TreeNode(subNode1Text);
                                        // The tag carries the course id, the calendar id, and the
                                        // course and calendar names joined by "-", for example
                                        // "Math-Week 1".
                                        childNode1.Tag = new NodeData
                                        {
                                            CourseId = selectedCourseId,
                                            CalendarId = CalendarID,
                                            CourseName = selectedCourse + "-" + CalendarName
                                        };
                                        // This node has no CoursewareNodeData, and its icon index
                                        // differs from the file leaves.
                                        childNode1.ImageIndex = CommonConst.ICON_ADTQRCODE;
                                        childNode1.SelectedImageIndex = CommonConst.ICON_ADTQRCODE;
                                        childNode.Nodes.Add(childNode1);

                                    }
                                }
                            }
                        }
                        // Evaluated once after the twelve months.
                        if (noActivity)
                        {
                            TreeNode childNode = new TreeNode(GlobalResource.GetString("没有活动"));
                            childNode.ImageIndex = CommonConst.ICON_EXCLAMATION;
                            childNode.SelectedImageIndex = CommonConst.ICON_EXCLAMATION;
                            treeView2_P3.Nodes.Add(childNode);
                        }
                    }
                    else
                    {
                        dateFrom = "";
                        dateTo = "";
                        // The undated activity query sends empty dates with fromWF=1 and
                        // type=ACTIVITY.
                        string url = $"http://api.courseportal.example/Service.aspx?method=getCalendarByCourseID&courseID={selectedCourseId}&dateFrom={dateFrom}&dateTo={dateTo}&courseMode=2&reviewStatus=1&type=ACTIVITY&typeID={selectedTypeId}&fromWF=1";

                        var responseBody = ToolFunctions.CreateGetHttpResponse(url);

                        // 在这里解析JSON数据并填充TreeView

                        // 解析 JSON
                        JObject jsonData = JObject.Parse(responseBody);

                        // 检查 "data" 数组是否有数据
                        var dataArray = jsonData["data"];
                        if (dataArray.Count() > 0)
                        {
                            for (int i = 0; i < dataArray.Count(); i++)
                            {
                                JObject data = JObject.Parse(dataArray[i].ToString());
                                string CalendarName = data["CalendarName"].ToString();
                                string CalendarID = data["ID"].ToString();
                                // As in the dated branch, a missing TargetSettingNum counts as 0.
                                int TargetSetting = Convert.ToInt32(data["TargetSettingNum"]);

                                // 创建一级子节点
                                TreeNode childNode = new TreeNode(CalendarName);
                                childNode.ImageIndex = CommonConst.ICON_FOLDER;
                                childNode.SelectedImageIndex = CommonConst.ICON_FOLDER;

                                childNode.ToolTipText = CalendarName;
                                treeView2_P3.Nodes.Add(childNode);
                                string subNode1Text = GlobalResource.GetString("ADT观察记录");

                                TreeNode childNode1 = null;
                                TreeNode childNode2 = null;

                                string url2 = $"http://api.courseportal.example/Service.aspx?method=getCourseFiles&courseID={selectedCourseId}&calendarID={CalendarID}";
                                var responseBody2 = ToolFunctions.CreateGetHttpResponse(url2);

                                // 在这里解析JSON数据并填充TreeView
                                JObject jsonData2 = JObject.Parse(responseBody2);

                                for (int j = 0; j < jsonData2["data"].Count(); j++)
                                {
                                    JObject data2 = JObject.Parse(jsonData2["data"][j].ToString());
                                    string name = data2["FileName"].ToString();
                                    string path = data2["Path"].ToString();
                                    string type = data2["Type"].ToString();

                                    childNode2 = new TreeNode(name);
                                    CoursewareNodeData courseData = new CoursewareNodeData
                                    {
                                        File = path,
                                        Type = type,
                                        PicListFiles = ""
                                    };
                                    // Here the picture-list handling is delegated to
                                    // getPicListNodeData, which can rewrite path and type through
                                    // ref.
                                    courseData = getPicListNodeData(courseData, ref path, ref type);
                                    childNode2.Tag = courseData;

                                    if (type == "ChapterFile")
                                    {
                                        string tmpFileExt = path.Split('.')[path.Split('.').Length - 1];
                                        childNode2.ImageIndex = getIconIndexByFileType(tmpFileExt);
                                        childNode2.SelectedImageIndex = getIconIndexByFileType(tmpFileExt);
                                    }
                                    else
                                    {
                                        childNode2.ImageIndex = getIconIndexByFileType(type);
                                        childNode2.SelectedImageIndex = getIconIndexByFileType(type);
                                    }


                                    if (childNode2.ImageIndex != CommonConst.ICON_TXT && childNode2.ImageIndex != CommonConst.ICON_URL)
                                    {
                                        string file = path;
                                        if (childNode2.ImageIndex == CommonConst.ICON_PICLIST)
                                        {
                                            file = courseData.PicListFiles.Split('|')[0];
                                        }
                                        else if (childNode2.ImageIndex == CommonConst.ICON_PIC)
                                        {
                                            // 匹配https或http链接的正则表达式
                                            string pattern = @"(http[s]?://[^\s\""]+)";
                                            Match m = Regex.Match(path, pattern);

                                            if (m.Success)
                                            {
                                                file = m.Value;
                                            }
                                        }

                                        var md5str = ToolFunctions.CalculateMD5(file);
                                        string localFilePath = Path.Combine(MyBeeclassCourseFolder, md5str + ".tmp");
                                        string localFilePath_Encrypt = Path.Combine(MyBeeclassCourseFolder, md5str + "_encrypt.tmp");
                                        if (!File.Exists(localFilePath) && !File.Exists(localFilePath_Encrypt))
                                        {
                                            childNode2.ForeColor = Color.LightGray;
                                        }
                                    }

                                    childNode.Nodes.Add(childNode2);
                                }

                                // Appended after the files, as in the dated branch.
                                if (TargetSetting > 0)
                                {
                                    childNode1 = new TreeNode(subNode1Text);
                                    childNode1.Tag = new NodeData
                                    {
                                        CourseId = selectedCourseId,
                                        CalendarId = CalendarID,
                                        CourseName = selectedCourse + "-" + CalendarName
                                    };
                                    childNode1.ImageIndex = CommonConst.ICON_ADTQRCODE;
                                    childNode1.SelectedImageIndex = CommonConst.ICON_ADTQRCODE;
                                    childNode.Nodes.Add(childNode1);
                                }
                            }

                        }
                        else
                        {
                            // Shown when the undated activity query returns an empty array.
                            TreeNode childNode = new TreeNode(GlobalResource.GetString("没有活动"));
                            childNode.ImageIndex = CommonConst.ICON_EXCLAMATION;
                            childNode.SelectedImageIndex = CommonConst.ICON_EXCLAMATION;
                            treeView2_P3.Nodes.Add(childNode);
                        }
                    }

                }
                else
                {
                    // Reached when comboBox2_P3 has no type list.
                    TreeNode childNode = new TreeNode(GlobalResource.GetString("没有活动"));
                    childNode.ImageIndex = CommonConst.ICON_EXCLAMATION;
                    childNode.SelectedImageIndex = CommonConst.ICON_EXCLAMATION;
                    treeView2_P3.Nodes.Add(childNode);
                }
            }
            catch (Exception)
            {
                // Every exception gets the connection message, and partial nodes remain.
                MessageBox.Show(GlobalResource.GetString("无法连接服务器，请检查网络！"), GlobalResource.GetString("提示"));
            }
            // 关闭加载窗体
            loadingForm.Close();

            // Expands only for year-month roots, which only the dated branch produces.
            if (treeView2_P3.Nodes.Count > 0 && IsValidYearMonth(treeView2_P3.Nodes[0].Text))
            {
                ExpandToSecondLevel_P3();
            }

        }
        /// <summary>
        /// Fills comboBox3_P3 with the undated entry followed by five years, current year minus
        /// three up to plus one. For a current year Y the items are: undated, Y-3, Y-2, Y-1, Y,
        /// Y+1. Then it picks the default.
        /// </summary>
        private void initComboBox3_P3()
        {
            // This first item is the text both loaders and getCategory_P3 compare against to
            // choose the undated mode.
            comboBox3_P3.Items.Add(GlobalResource.GetString("日期不挂钩"));
            int currentYear = DateTime.Now.Year; // 获取当前年份   
            for (int i = 3; i >= 1; i--)
            {
                int year = currentYear - i; // 计算前 i 年的年份
                // "{0:D4}" pads to four digits, which matches ToString() for any four-digit year,
                // so the lookup in setComboBox3_P3DefaultValue finds these items.
                comboBox3_P3.Items.Add(String.Format("{0:D4}",year)); // 将年份添加到 comboBox3 中
            }

            // 添加当前年份和当前年份加 1 的选项
            comboBox3_P3.Items.Add(String.Format("{0:D4}", currentYear)); // 添加当前年份
            // The next year is offered so entries dated ahead can be browsed.
            comboBox3_P3.Items.Add(String.Format("{0:D4}", currentYear + 1)); // 添加当前年份加 1
            setComboBox3_P3DefaultValue();
        }
        /// <summary>
        /// 为 ComboBox3 设置默认值，根据是否存在当前年份
        /// </summary>
        private void setComboBox3_P3DefaultValue()
        {
            // 获取当前年份
            int currentYear = DateTime.Now.Year;

            // 如果 comboBox3 中包含当前年份，则选中当前年份
            if (comboBox3_P3.Items.Count > 0 && comboBox3_P3.Items.Contains(currentYear.ToString()))
            {
                // Changing the selection raises SelectedIndexChanged, so any handler attached to
                // this box runs during this call.
                comboBox3_P3.SelectedItem = currentYear.ToString();

                // If the current tree's first root is not year-month, which happens after an
                // undated load or a "no course" or "no activity" node, the box is switched back to
                // the undated entry at index 0.
                if (treeView2_P3.Nodes.Count > 0 && !IsValidYearMonth(treeView2_P3.Nodes[0].Text))
                {
                    comboBox3_P3.SelectedIndex = 0;
                }
            }
        }
        /// <summary>
        /// Chooses the type list for comboBox2_P3 from the mode and year selection. CA "0" asks for
        /// CalendarType, linked to dates unless the undated entry is chosen. Any other CA asks for
        /// ActivityType and always sends isLinkDate=0. Errors are only written to the console,
        /// leaving both combo boxes as they were.
        /// </summary>
        private void getCategory_P3()
        {
            string selectedCourseId = comboBox1_P3.SelectedValue.ToString();
            string date = comboBox3_P3.Text;
            string isRelateDate = "";
            if (date == GlobalResource.GetString("日期不挂钩"))
            {
                isRelateDate = "0";
            }
            else
            {
                isRelateDate = "1";
            }
            string type = "";
            if (CA == "0")
            {
                type = "CalendarType";
            }
            else
            {
                type = "ActivityType";
                // Activity types are always requested unlinked to dates, whatever the year box
                // shows.
                isRelateDate = "0";
            }

            // 创建HTTP请求
            // 课程指定日历分类列表
            try
            {
                var responseBody = ToolFunctions.CreateGetHttpResponse($"http://api.courseportal.example/Service.aspx?method=getCalendarType&cosNum=&createStaff=&type={type}&isLinkDate={isRelateDate}&courseID={selectedCourseId}");

                // An empty body returns early without touching comboBox2_P3, so its previous list
                // and visibility stay.
                if (string.IsNullOrEmpty(responseBody))
                {
                    return;
                }

                List<TypeInfo> typeList;
                // The body is expected to be a JSON array of TypeInfo. A body that does not match
                // throws into the catch.
                typeList = JsonConvert.DeserializeObject<List<TypeInfo>>(responseBody);
                if (typeList == null || typeList.Count == 0)
                {
                    // With no types the year box takes the type box's space, and the null
                    // DataSource makes the loaders show "no course" or "no activity".
                    comboBox3_P3.Width = 163;
                    comboBox2_P3.Visible = false;
                    comboBox2_P3.DataSource = null;
                    return;
                }
                // The year box is narrowed back to share the row with the visible type box.
                comboBox3_P3.Width = 85;
                comboBox2_P3.Visible = true;
                //创建DictionaryItem列表 填入下拉框
                List<KeyValuePair<string, string>> dictionaryItems = new List<KeyValuePair<string, string>>();
                foreach (TypeInfo data in typeList)
                {
                    // The key is the type id as text, which the loaders read through SelectedValue
                    // and send as typeID.
                    dictionaryItems.Add(new KeyValuePair<string, string>(data.TypeId.ToString(), data.TypeName));
                }
                // Assigning a new DataSource can change the selection and raise
                // SelectedIndexChanged on this box.
                comboBox2_P3.DataSource = dictionaryItems;
                comboBox2_P3.DisplayMember = "Value";
                comboBox2_P3.ValueMember = "Key";
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex.Message}");
            }

        }

        /// <summary>
        /// On a course change, the type list is rebuilt before the loader so the loader reads types
        /// for the new course. The year default is applied last because it depends on the shape of
        /// the new tree. If CA is neither "0" nor "1", only the desktop reset and the year default
        /// run.
        /// </summary>
        private void comboBox1_P3_SelectedIndexChanged(object sender, EventArgs e)
        {
            InitializeDesktop(false, false, false, false, false, false);

            if (CA == "0")
            {
                getCategory_P3();
                getCurriculum_P3();
            }
            else if (CA == "1")
            {
                getCategory_P3();
                getActivity_P3();
            }
            // Runs after the tree is built, because the method inspects the first root to choose
            // between a year and the undated entry.
            setComboBox3_P3DefaultValue();

        }
        /// <summary>
        /// Opens the course guide dialog. For a CourseInfo item it stores CourseNum and fetches the
        /// guide link from the "url" key of the response. If that request fails, the message is
        /// shown but the dialog still opens with an empty link. For other item types CourseNum
        /// keeps whatever value it had before.
        /// </summary>
        private void btnNormeroInfo_P3_Click(object sender, EventArgs e)
        {
            if (comboBox1_P3.SelectedItem == null)
            {
                return;
            }
            string myCourseUrl = "";
            if (comboBox1_P3.SelectedItem is CourseInfo)
            {
                CourseInfo myCourse = (CourseInfo)comboBox1_P3.SelectedItem;
                // CourseNum is a field, so this value stays after the dialog closes and is reused
                // if a later item is not a CourseInfo.
                CourseNum = myCourse.CourseNum;
                // 学习指南
                try
                {
                    var joCollection = JObject.Parse(ToolFunctions.CreateGetHttpResponse("https://qr.courseportal.example/QRCodeMessage/getQRURL?courseID=" + myCourse.ID));
                    myCourseUrl = joCollection["url"].ToString();
                }
                catch (Exception)
                {
                    MessageBox.Show(GlobalResource.GetString("无法连接服务器，请检查网络！"), GlobalResource.GetString("提示"));
                }
            }
            // Shown modally, so this handler waits until the user closes the dialog.
            NormeroInfo normeroInfo = new NormeroInfo(comboBox1_P3.Text, CourseNum, myCourseUrl);
            normeroInfo.StartPosition = FormStartPosition.CenterScreen;
            normeroInfo.ShowDialog();
        }

        /// <summary>
        /// Switches to courseware mode: it highlights the button, sets CA before the calls that
        /// read it, then reloads types and the tree and applies the year default.
        /// </summary>
        private void btnCourse_P3_Click(object sender, EventArgs e)
        {
            InitializeDesktop(false, false, false, false, false, false);
            btnCourse_P3.BackColor = Color.LightBlue;
            btnActivity_P3.BackColor = System.Drawing.SystemColors.Control;
            // Must be set before getCategory_P3, which picks CalendarType or ActivityType from CA.
            CA = "0";
            getCategory_P3();
            getCurriculum_P3();
            setComboBox3_P3DefaultValue();
        }

        /// <summary>
        /// Switches to activity mode in the same order as the courseware button, with CA "1".
        /// </summary>
        private void btnActivity_P3_Click(object sender, EventArgs e)
        {
            InitializeDesktop(false, false, false, false, false, false);
            btnCourse_P3.BackColor = System.Drawing.SystemColors.Control;
            btnActivity_P3.BackColor = Color.LightBlue;
            // Set before getCategory_P3 so ActivityType is requested.
            CA = "1";
            getCategory_P3();
            getActivity_P3();
            setComboBox3_P3DefaultValue();
        }

        /// <summary>
        /// The type list is refetched first because for courseware the isLinkDate value depends on
        /// whether the undated entry is selected. Any CA other than "0" loads activities.
        /// </summary>
        private void comboBox3_P3_SelectedIndexChanged(object sender, EventArgs e)
        {
            InitializeDesktop(false, false, false, false, false, false);
            // Runs before the loader so comboBox2_P3 has a list or is cleared before it is read.
            getCategory_P3();
            if (CA == "0")
            {
                getCurriculum_P3();
            }
            else
            {
                getActivity_P3();
            }
            
        }

        /// <summary>
        /// Reloads only the tree. getCategory_P3 is not called, so the type list and the user's
        /// choice in it stay in place.
        /// </summary>
        private void comboBox2_P3_SelectedIndexChanged(object sender, EventArgs e)
        {
            InitializeDesktop(false, false, false, false, false, false);
            // Any CA other than "0" loads activities, the same split as in the year handler.
            if (CA == "0")
            {
                getCurriculum_P3();
            }
            else
            {
                getActivity_P3();
            }
            
        }
    }
}
