/*
 * Downloads course files for a selected tree node or a whole course, and handles the main menu and
 * toolbar commands around them, including update checks and installer downloads. A download
 * handler collects remote URLs and the matching tree nodes, deletes any cached decrypted copy of
 * each target, greys the nodes, then starts one WebClient per URL on the thread pool with the node
 * as user state. DownloadProgressCallback and DownloadCompletedCallback marshal back to the UI
 * thread to update lblProgress and turn finished nodes black. The text of lblProgress doubles as
 * the busy flag: while it shows the progress or downloading marker, new downloads and the course
 * center are refused and exiting asks first. IsInsideCoursesFolder checks each local file path
 * before its download starts, and GetTempFileFullPath maps a course file to its hashed
 * decrypted-cache name in AppTempFolder.
 */
using AxWMPLib;
using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PdfiumViewer;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.Contracts;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices.ComTypes;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ZXing;


namespace CoursePlayer
{
    public partial class MainForm : Form
    {
        #region 下载
        /// <summary>
        /// Downloads every courseware file under the selected node, walking one optional category
        /// level, into the Courses folder next to the executable.
        /// </summary>
        private void miDownloadFolder_Click(object sender, EventArgs e)
        {
            TreeNode this_tn = treeView1.SelectedNode;
            string curriculumId = "";
            // A node with no parent is the course root and carries CourseNodeData; any deeper
            // selection takes the course id from its parent, while the loop below still walks the
            // selected node's own children.
            if (this_tn.Parent == null)
            {
                curriculumId = (this_tn.Tag as CourseNodeData).CourseId;
            }
            else
            {
                curriculumId = (this_tn.Parent.Tag as CourseNodeData).CourseId;
            }

            #region 判断进度
            // Busy check: lblProgress is rewritten by the progress and completion callbacks, so
            // its text containing the progress or downloading marker means a download started
            // earlier has not yet reported completion.
            if (lblProgress.Text.IndexOf(GlobalResource.GetString("下载进度")) != -1 ||
                    (lblProgress.Text.IndexOf(GlobalResource.GetString("正在下载...")) != -1))
            {
                MessageBox.Show(GlobalResource.GetString("请等待文件下载完成后再操作！"),
                                GlobalResource.GetString("提示"));
                return;
            }
            #endregion

            #region 询问是否继续
            // Light grey marks nodes queued for download and not yet finished, so the confirmation
            // is only asked for nodes that are not grey, where existing content would be fetched
            // again.
            if (this_tn.ForeColor != Color.LightGray)
            {
                if (MessageBox.Show(GlobalResource.GetString("确定要执行该操作吗？"), GlobalResource.GetString("提示"),
                        MessageBoxButtons.OKCancel) != DialogResult.OK)
                {
                    return;
                }
            }
            #endregion


            // Path.GetDirectoryName drops the trailing separator of BaseDirectory, so a base of
            // C:\App\ and course id 7 gives C:\App\Courses\7\.
            var localDirPath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) +
                               @"\Courses\" + curriculumId + @"\";

            if (!Directory.Exists(localDirPath))
            {
                try
                {
                    Directory.CreateDirectory(localDirPath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }

            // downloadUrls and downloadNodes are parallel lists: entry i of each belongs to the
            // same file, and the download loop below reads them by the same index.
            List<string> downloadUrls = new List<string>();//待下载的文件URL
            List<TreeNode> downloadNodes = new List<TreeNode>();



            // Children are either category nodes, whose Tag converts to the string "category" and
            // whose own children hold CoursewareNodeData, or courseware nodes placed directly
            // under the course.
            foreach (TreeNode tn_cat in this_tn.Nodes) /*category 级*/
            {
                if (tn_cat.Tag.ToString() == "category")
                {
                    foreach (TreeNode tn_file in tn_cat.Nodes)
                    {
                        CoursewareNodeData cwnd = tn_file.Tag as CoursewareNodeData;

                        // A piclist node stands for a folder named by File plus the picture names
                        // in PicListFiles; every other type is a single file fetched from the
                        // storage URL plus File.
                        if (cwnd.Type != "piclist")
                        {
                            var fileRemoteUrl = "http://course-storage.example/Courses/" +
                                            cwnd.File;
                            downloadUrls.Add(fileRemoteUrl);
                            downloadNodes.Add(tn_file);
                            var localPath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) +
                                                      "/Courses/" + cwnd.File;
                            // The cached decrypted copy is keyed by the full local path, so
                            // deleting it here keeps a cached decrypted copy of the previous file
                            // from remaining next to the new download.
                            var decryptLocal = GetTempFileFullPath(localPath);
                            if (File.Exists(decryptLocal))
                            {
                                try
                                {
                                    File.Delete(decryptLocal);
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show(ex.Message);
                                }
                            }

                        }
                        else
                        {
                            // PicListFiles is split on '|': File "c1/pics" with "1.jpg|2.jpg"
                            // yields the URLs .../Courses/c1/pics/1.jpg and
                            // .../Courses/c1/pics/2.jpg, each paired with the same tree node.
                            var tmpfiles = cwnd.PicListFiles.Split('|');
                            foreach (var fl in tmpfiles)
                            {
                                var fileRemoteUrl = "http://course-storage.example/Courses/" +
                                                cwnd.File;
                                downloadUrls.Add(fileRemoteUrl + "/" + fl);
                                downloadNodes.Add(tn_file);
                                var localPath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) +
                                                          "/Courses/" + cwnd.File + "/" + fl;
                                var decryptLocal = GetTempFileFullPath(localPath);
                                if (File.Exists(decryptLocal))
                                {
                                    try
                                    {
                                        File.Delete(decryptLocal);
                                    }
                                    catch (Exception ex)
                                    {
                                        MessageBox.Show(ex.Message);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Same handling as the category branch, for courseware that sits directly
                    // under the course node.
                    CoursewareNodeData cwnd = tn_cat.Tag as CoursewareNodeData;
                    var fileRemoteUrl = "http://course-storage.example/Courses/" +
                                        cwnd.File;
                    if (cwnd.Type != "piclist")
                    {
                        downloadUrls.Add(fileRemoteUrl);
                        downloadNodes.Add(tn_cat);
                        var localPath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) +
                                                       "/Courses/" + cwnd.File;

                        var decryptLocal = GetTempFileFullPath(localPath);
                        if (File.Exists(decryptLocal))
                        {
                            try
                            {
                                File.Delete(decryptLocal);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                        }

                    }
                    else
                    {
                        var tmpfiles = cwnd.PicListFiles.Split('|');
                        foreach (var fl in tmpfiles)
                        {
                            downloadUrls.Add(fileRemoteUrl + "/" + fl);
                            downloadNodes.Add(tn_cat);
                            var localPath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) +
                                                      "/Courses/" + cwnd.File + "/" + fl;
                            var decryptLocal = GetTempFileFullPath(localPath);
                            if (File.Exists(decryptLocal))
                            {
                                try
                                {
                                    File.Delete(decryptLocal);
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show(ex.Message);
                                }
                            }
                        }
                    }
                }
            }

            // Every queued node turns light grey except those of type url, compared
            // case-insensitively; a piclist node appears once per picture and is simply set again.
            foreach (TreeNode node in downloadNodes)
            {
                if ((node.Tag as CoursewareNodeData).Type.ToLower() != "url")
                {
                    node.ForeColor = Color.LightGray;
                }
            }



            // With nothing queued the label is reset to the platform title, which also clears any
            // busy marker.
            if (downloadUrls.Count > 0)
            {
                lblProgress.Text = GlobalResource.GetString("准备下载...");
                lblProgress.Visible = true;
                lblProgress.Refresh();

                

                // Each pair is rechecked here: the local path is rebuilt from File and skipped
                // when it resolves outside the Courses folder.
                for (int i = 0; i < downloadUrls.Count; i++)
                {
                    string url = downloadUrls[i];
                    TreeNode this_tn1 = downloadNodes[i];
                    CoursewareNodeData cwnd = this_tn1.Tag as CoursewareNodeData; 
                    string localFilePath = "";
                    if (cwnd.Type != "piclist")
                    {
                        localFilePath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) +
                                              "/Courses/" + cwnd.File;
                        if (!IsInsideCoursesFolder(localFilePath))
                        {
                            continue;
                        }
                    }

                    else
                    {
                        // For a piclist entry the file name comes from the end of the URL, and the
                        // File folder is created first so the picture has a place to land.
                        var fileName = Path.GetFileName(url);
                        localFilePath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) +
                                                          "/Courses/" + cwnd.File + "/" + fileName;
                        if (!IsInsideCoursesFolder(localFilePath))
                        {
                            continue;
                        }
                        var dirPath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) +
                                     "/Courses/" + cwnd.File;
                        if (!Directory.Exists(dirPath))
                        {
                            try
                            {
                                Directory.CreateDirectory(dirPath);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                        }
                    }

                    // Each file gets its own WebClient with no-cache headers so a cached server
                    // response is not reused; both callbacks are shared by all clients and the
                    // client is disposed in DownloadCompletedCallback.
                    WebClient webClient = new WebClient();
                    webClient.Headers.Add("Cache-Control", "no-cache");
                    webClient.Headers.Add("Pragma", "no-cache");
                    webClient.DownloadProgressChanged += DownloadProgressCallback;
                    webClient.DownloadFileCompleted += DownloadCompletedCallback;

                    try
                    {
                        // The download is started from a thread-pool task, and the tree node is
                        // passed as user state so the completion callback knows which node to
                        // recolor.
                        Task.Run(() => {
                            Thread.Yield();
                            webClient.DownloadFileAsync(new Uri(url), localFilePath, this_tn1); //this_tn1 会在DownloadCompletedCallback中，被解析为所需的TreeNode
                        });
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(GlobalResource.GetString("下载文件时出错：") + ex.Message);
                    }

                }
                // Returns at once after starting the downloads; progress and completion arrive
                // later through the callbacks.
                return;
            }
            else
            {
                lblProgress.Text = GlobalResource.GetString("蜂堡课程平台");
                MessageBox.Show(GlobalResource.GetString("没有需要下载的文件！"), GlobalResource.GetString("提示"));
            }
        }

        /// <summary>
        /// Downloads the single courseware node that is selected, or every picture of a piclist
        /// node, using the same busy check, confirmation and callbacks as the folder download.
        /// </summary>
        private void miDownloadFile_Click(object sender, EventArgs e)
        {

            var this_tn = treeView1.SelectedNode;
            var cwnd = this_tn.Tag as CoursewareNodeData;
            var fileName = cwnd.File;


            #region 判断是否有文件正在下载
            if (lblProgress.Text.IndexOf(GlobalResource.GetString("下载进度")) != -1 ||
                (lblProgress.Text.IndexOf(GlobalResource.GetString("正在下载...")) != -1))
            {
                MessageBox.Show(GlobalResource.GetString("请等待文件下载完成后再操作！"),
                                GlobalResource.GetString("提示"));
                return;
            }
            #endregion

            #region 询问是否继续
            // As in the folder download, grey nodes skip the confirmation because they are still
            // marked as not downloaded.
            if (this_tn.ForeColor != Color.LightGray)
            {
                if (MessageBox.Show(GlobalResource.GetString("确定要执行该操作吗？"), GlobalResource.GetString("提示"),
                        MessageBoxButtons.OKCancel) != DialogResult.OK)
                {
                    return;
                }
            }
            #endregion

            List<string> downloadUrls = new List<string>();
            // For a single file, the viewer that may be showing this content is released before
            // the cached decrypted copy is deleted, so the delete is not blocked if the viewer has
            // that file open.
            if (cwnd.Type != "piclist")
            {
                var fileRemoteUrl = "http://course-storage.example/Courses/" + fileName;
                downloadUrls.Add(fileRemoteUrl);
                var localPath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) +
                                                       "/Courses/" + cwnd.File;
                //删除该文件的decrypt缓存文件
                var decryptLocal = GetTempFileFullPath(localPath);
                if (File.Exists(decryptLocal))
                {
                    try
                    {
                        // The extension comparison is on the lowered extension, so .JPG and .jpg
                        // both release pictureBox1.
                        var extension = Path.GetExtension(localPath).ToLower();
                        if (extension.Equals(".jpg") || extension.Equals(".png") || extension.Equals(".gif") || extension.Equals(".bmp"))
                        {
                            if (pictureBox1.Image != null)
                            {
                                pictureBox1.Image.Dispose();
                                pictureBox1.Image = null;
                            }
                            
                        }
                        if (extension.Equals(".pdf"))
                        {
                            if (pdfViewer1.Document != null)
                            {
                                pdfViewer1.Document.Dispose();
                                pdfViewer1.Document = null;
                                // The viewer is given emptypdf.pdf from the application folder
                                // instead of staying empty after its document is disposed.
                                pdfViewer1.Document = PdfiumViewer.PdfDocument.Load(this, Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), "emptypdf.pdf"));
                            }

                        }
                        File.Delete(decryptLocal);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
            }
            else
            {
                // Each picture name in PicListFiles gets its own URL and its cached decrypted copy
                // removed, as in the folder download.
                var tmpfiles = cwnd.PicListFiles.Split('|');
                var fileRemoteUrl = "http://course-storage.example/Courses/" + fileName;
                for (int i = 0; i < tmpfiles.Length; i++)
                {
                    downloadUrls.Add(fileRemoteUrl + "/" + tmpfiles[i]);
                    var localPath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) +
                                                          "/Courses/" + cwnd.File + "/" + tmpfiles[i];
                    //删除该文件的decrypt缓存文件
                    var decryptLocal = GetTempFileFullPath(localPath);
                    if (File.Exists(decryptLocal))
                    {
                        try
                        {
                            File.Delete(decryptLocal);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                }
            }

            string localDir = "";

            if (cwnd.Type != "piclist")
            {
                // A single file's folder is the directory part of File: File "c1/v.mp4" gives
                // ...\Courses\c1, where v.mp4 is then saved.
                localDir = Path.GetDirectoryName(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + @"\Courses\" + fileName);
            }
            else
            {
                // A piclist's File is itself the folder, so File "c1/pics" gives
                // ...\Courses\c1/pics holding each picture.
                localDir = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + @"\Courses\" + fileName;
            }
            // The whole download is abandoned when the target folder resolves outside Courses,
            // before any folder is created.
            if (!IsInsideCoursesFolder(localDir))
            {
                return;
            }
            if (!Directory.Exists(localDir))
            {
                Directory.CreateDirectory(localDir);
            }

            foreach (var url in downloadUrls)
            {

                lblProgress.Text = GlobalResource.GetString("准备下载...");
                lblProgress.Visible = true;
                lblProgress.Refresh();
                //在非UI主线程里执行Webclient，可防止CefSharp在下载最后阶段时导致进程假死
                WebClient webClient = new WebClient();
                webClient.Headers.Add("Cache-Control", "no-cache");
                webClient.Headers.Add("Pragma", "no-cache");
                webClient.DownloadProgressChanged += DownloadProgressCallback;
                webClient.DownloadFileCompleted += DownloadCompletedCallback;
                // Path.GetFileName of the URL gives the last segment, the file or picture name,
                // appended to the folder computed above.
                string localFilePath = localDir + @"/" + Path.GetFileName(url);
                if (!IsInsideCoursesFolder(localFilePath))
                {
                    continue;
                }
                
                //异步下载文件
                try
                {
                    Task.Run(() =>
                    {
                        // Every URL passes the same selected node as user state, so a piclist node
                        // turns black when any one of its pictures finishes without error.
                        webClient.DownloadFileAsync(new Uri(url), localFilePath, this_tn);
                    });

                }
                catch (Exception ex)
                {
                    MessageBox.Show(GlobalResource.GetString("下载文件时出错：") + ex.Message);
                }
            }
        }
        /// <summary>
        /// Assumes the selected node's Tag is a CourseNodeData and opens its OfficialPage through
        /// ShowPageInRequiredWebBrowser; the teacher handler below does the same with TeacherPage.
        /// </summary>
        private void miOfficialPage_Click(object sender, EventArgs e)
        {
            var cdNode = treeView1.SelectedNode.Tag as CourseNodeData;

            ShowPageInRequiredWebBrowser(cdNode.OfficialPage);
        }

        private void miTeacherPage_Click(object sender, EventArgs e)
        {
            var cdNode = treeView1.SelectedNode.Tag as CourseNodeData;

            ShowPageInRequiredWebBrowser(cdNode.TeacherPage);
        }

        /// <summary>
        /// Shared by every WebClient started above; all running downloads write the same label, so
        /// it shows whichever client reported last.
        /// </summary>
        private void DownloadProgressCallback(object sender, DownloadProgressChangedEventArgs e)
        {
            string msgProgress = String.Format(GlobalResource.GetString("下载进度：") + "{0}%", e.ProgressPercentage);

            try
            {
                // Invoke runs the update on the UI thread, since clients started from thread-pool
                // tasks can raise their events off that thread.
                Invoke(new Action(() =>
                {
                    if (!((WebClient)sender).IsBusy) return; // 已下载完成的文件，其迟到的进度不再显示（否则状态栏一直显示下载中）
                    lblProgress.Text = msgProgress;
                    lblProgress.Refresh();
                }));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Disposes the client that finished, then on the UI thread reports the error message or
        /// completion text in lblProgress, which also removes the busy marker from the label.
        /// </summary>
        private void DownloadCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            ((WebClient)sender).Dispose();
            try
            {
                Invoke(new Action(() =>
                {
                    if (e.Error != null)
                    {
                        var msg = GlobalResource.GetString("下载出错：") + e.Error.Message;
                        lblProgress.Text = msg;
                        lblProgress.Refresh();
                    }
                    else
                    {
                        lblProgress.Text = GlobalResource.GetString("下载完成！");
                        lblProgress.Refresh();
                    }

                    var tn_this = (TreeNode) e.UserState;
                    // Only a successful download recolors: the node and up to two ancestors, such
                    // as the category and the course, turn black, so a failed file stays grey and
                    // is asked about without confirmation next time.
                    if (tn_this != null && e.Error == null)
                    {
                        tn_this.ForeColor = Color.Black;
                        if (tn_this.Parent != null)
                        {
                            tn_this.Parent.ForeColor = Color.Black;
                            if (tn_this.Parent.Parent != null)
                            {
                                tn_this.Parent.Parent.ForeColor = Color.Black;
                            }
                        }
                    }

                }));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Returns true only when the path, after full resolution, is the Courses folder beside the
        /// executable or lies beneath it; any resolution error returns false.
        /// </summary>
        private static bool IsInsideCoursesFolder(string path)
        {
            try
            {
                var sep = Path.DirectorySeparatorChar.ToString();
                // Both sides end with exactly one separator so a prefix match cannot cross a
                // folder boundary: with base C:\App, C:\App\Courses2\a becomes C:\App\Courses2\a\
                // and does not start with C:\App\Courses\.
                var coursesDir = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), "Courses"))
                                     .TrimEnd(Path.DirectorySeparatorChar) + sep;
                // GetFullPath collapses .. segments and mixed slashes, so C:\App/Courses/../x.mp4
                // becomes C:\App\x.mp4\ and is rejected.
                var fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar) + sep;
                // The comparison ignores case, matching how Windows treats folder names.
                return fullPath.StartsWith(coursesDir, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Invalid characters or similar failures in GetFullPath count as outside.
                return false;
            }
        }

        /// <summary>
        /// Maps a course file path to its decrypted cache file in AppTempFolder, named by the MD5
        /// of the normalized path with a _decrypt suffix.
        /// </summary>
        private string GetTempFileFullPath(string fileName)
        {
            // Slashes are normalized first so that .../Courses/a.mp4 and ...\Courses\a.mp4 hash to
            // the same cache name.
            fileName = fileName.Replace('/', Path.DirectorySeparatorChar);
            //生成本地缓存文件名
            var md5Str = ToolFunctions.CalculateMD5(fileName);
            // Only an exact lower-case .mp4 keeps its extension; a.MP4 or a.pdf both get .tmp.
            var fileExt = Path.GetExtension(fileName) == ".mp4" ? ".mp4" : ".tmp";
            return AppTempFolder + Path.DirectorySeparatorChar + md5Str + "_decrypt" + fileExt;
        }

        //删除已转换的缓存文件（_encrypt.tmp）及其在临时目录中的解密副本
        private void DeleteEncryptedTempFiles(string encryptFilePath)
        {
            File.Delete(encryptFilePath);
            // The wildcard is the MD5 and _decrypt part of the cache name plus .*, so both the
            // .mp4 and .tmp forms of the copy derived from this path are removed.
            ToolFunctions.DeleteFilesWithWildCards(AppTempFolder, Path.GetFileNameWithoutExtension(GetTempFileFullPath(encryptFilePath)) + ".*");
        }

        /// <summary>
        /// Same naming as GetTempFileFullPath, but placed in the folder named by the TEMP
        /// environment variable.
        /// </summary>
        private string GetTempFileFullPath1(string fileName)
        {
            fileName = fileName.Replace('/', Path.DirectorySeparatorChar);
            //生成本地缓存文件名
            var md5Str = ToolFunctions.CalculateMD5(fileName);
            var fileExt = Path.GetExtension(fileName) == ".mp4" ? ".mp4" : ".tmp";
            var tmp =Environment.GetEnvironmentVariable("TEMP");
            return tmp + @"\" + md5Str + "_decrypt" + fileExt;
        }

        /// <summary>
        /// Same naming again, placed in the Temp folder under the Windows folder.
        /// </summary>
        private string GetTempFileFullPath2(string fileName)
        {
            fileName = fileName.Replace('/', Path.DirectorySeparatorChar);
            //生成本地缓存文件名
            var md5Str = ToolFunctions.CalculateMD5(fileName);
            var fileExt = Path.GetExtension(fileName) == ".mp4" ? ".mp4" : ".tmp";
            var tmp = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Temp");
            return tmp + @"\" + md5Str + "_decrypt" + fileExt;
        }

        private void 课程管理中心ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartupCurriculumCenter(); //选择课程中心(显示取消按钮)
        }

        /// <summary>
        /// Opens the course center modally and, when it reports a successful download through its
        /// static flag, rebuilds the desktop and the course tree.
        /// </summary>
        private void StartupCurriculumCenter(bool ShowCancelButton = true) //显示或者隐不显示取消按钮
        {
            // Refused while lblProgress shows the busy marker, since the course center may change
            // the course data that running downloads write into.
            if (lblProgress.Text.IndexOf(GlobalResource.GetString("下载进度")) != -1 ||
                (lblProgress.Text.IndexOf(GlobalResource.GetString("正在下载...")) != -1))
            {
                MessageBox.Show(GlobalResource.GetString("请等待文件下载完成后再操作！"),
                                GlobalResource.GetString("提示"));
                return;
            }

            
            CurriculumCenterForm ccf = new CurriculumCenterForm(ShowCancelButton);
            ccf.ShowDialog();
            // downloadSucceeded is a static field read after the modal dialog closes, so it
            // reflects the dialog just shown.
            if (CurriculumCenterForm.downloadSucceeded)
            {
                InitializeDesktop();


                lblProgress.Text = GlobalResource.GetString("正在刷新课程列表...");
                // The tree is refreshed after InitializeDesktop, and the window title is then
                // built from the localized platform name and MainForm.CurriculumName.
                refreshTreeview();
                this.Text = GlobalResource.GetString("蜂堡课程平台") + " - " + MainForm.CurriculumName;
                lblProgress.Text = GlobalResource.GetString("蜂堡课程平台");

                // An empty tree after refreshing is reported in the status label as lacking
                // permission for the course series.
                if (treeView1.Nodes.Count == 0)
                {
                    lblProgress.Text = GlobalResource.GetString("您没有该系列课程权限");
                }
            }
        }



        /// <summary>
        /// Releases the picture and PDF viewers, deletes all decrypted cache files, then ends the
        /// UI thread, asking first when a download appears to be running.
        /// </summary>
        private void 退出ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (pictureBox1.Image != null)
                {
                    pictureBox1.Image.Dispose();
                    pictureBox1.Image = null;
                }
                if (pdfViewer1.Document != null)
                {

                    pdfViewer1.Document.Dispose();
                    pdfViewer1.Document = null;
                }
                // The *_decrypt* pattern matches every name produced by GetTempFileFullPath;
                // errors during this cleanup are ignored so exiting can continue.
                ToolFunctions.DeleteFilesWithWildCards(AppTempFolder, "*_decrypt*");
            }
            catch(Exception)
            {

            }
            // Cleanup has already run at this point, so cancelling the prompt keeps the
            // application open with the viewers released.
            if (lblProgress.Text.IndexOf(GlobalResource.GetString("下载进度")) != -1 ||
                (lblProgress.Text.IndexOf(GlobalResource.GetString("正在下载...")) != -1))
            {
                if (MessageBox.Show(GlobalResource.GetString("有文件在下载中，继续退出将停止下载。您确定要继续吗？"), GlobalResource.GetString("提示"),
                        MessageBoxButtons.OKCancel) == DialogResult.OK)
                {
                    Application.ExitThread();
                }
            }
            else
            {
                Application.ExitThread();
            }
        }

        private void 关于蜂堡课程平台ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            About About = new About();
            About.ShowDialog();
        }

        /// <summary>
        /// Shows the Windows version from ToolFunctions.GetWindowsVersion with a 32-bit or 64-bit
        /// message chosen by Environment.Is64BitOperatingSystem.
        /// </summary>
        private void 关于本电脑ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var winVer = ToolFunctions.GetWindowsVersion();
            if (Environment.Is64BitOperatingSystem)
            {
                MessageBox.Show(GlobalResource.GetString("当前电脑为64位系统") + "，Windows " + winVer ,
                    GlobalResource.GetString("关于本电脑"));
            }
            else
            {
                MessageBox.Show(GlobalResource.GetString("当前电脑为32位系统") + "，Windows " + winVer,
                    GlobalResource.GetString("关于本电脑"));
            }
        }

        private void 选项ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OptionForm of = new OptionForm();
            of.StartPosition = FormStartPosition.CenterScreen;
            of.ShowDialog();
        }

        /// <summary>
        /// Lets the user save an application archive: the URL goes into the shared
        /// _serverFileToDownload field and only the chosen destination path is passed to the
        /// worker.
        /// </summary>
        private void 下载蜂堡未来思维互动平台ToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            _serverFileToDownload = @"http://app-downloads.example/gameDownload/thinking-app.zip";
            string fileName = GetFileNameFromUrl(_serverFileToDownload);
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = fileName;
            sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // The dialog filter is set only for .zip or .rar names; any other extension leaves the
            // default filter.
            var fileExtension = Path.GetExtension(fileName).ToLower();
            if (fileExtension.Equals(".zip"))
            {
                sfd.Filter = GlobalResource.GetString("ZIP 压缩文件 (*.zip)|*.zip|所有文件 (*.*)|*.*");
            }
            else if (fileExtension.Equals(".rar"))
            {
                sfd.Filter = GlobalResource.GetString("RAR 压缩文件 (*.rar)|*.rar|所有文件 (*.*)|*.*");
            }
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                treeView1.Visible = false;
                // A new BackgroundWorker runs Worker_DoWork with the destination path as its
                // argument while the tree is hidden and the download group box, progress bar and
                // button1 are shown.
                _worker = new BackgroundWorker();
                _worker.DoWork += Worker_DoWork;
                _worker.RunWorkerAsync(sfd.FileName);
                groupBoxDownload.Text = GlobalResource.GetString("正在下载蜂堡未来思维互动平台");
                groupBoxDownload.Visible = true;
                progressBar1.Visible = true;
                button1.Visible = true;
            }
        }

        /// <summary>
        /// Same flow as the application download above, with a different archive URL and group box
        /// caption.
        /// </summary>
        private void 下载蜂堡云盘ToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            _serverFileToDownload =
                @"https://download-center.example/cloud_disk_setup.zip";
            string fileName = GetFileNameFromUrl(_serverFileToDownload);
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = fileName;
            sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            var fileExtension = Path.GetExtension(fileName).ToLower();
            if (fileExtension.Equals(".zip"))
            {
                sfd.Filter = GlobalResource.GetString("ZIP 压缩文件 (*.zip)|*.zip|所有文件 (*.*)|*.*");
            }
            else if (fileExtension.Equals(".rar"))
            {
                sfd.Filter = GlobalResource.GetString("RAR 压缩文件 (*.rar)|*.rar|所有文件 (*.*)|*.*");
            }
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                treeView1.Visible = false;
                _worker = new BackgroundWorker();
                _worker.DoWork += Worker_DoWork;
                _worker.RunWorkerAsync(sfd.FileName);
                groupBoxDownload.Text = GlobalResource.GetString("正在下载蜂堡云盘");
                groupBoxDownload.Visible = true;
                progressBar1.Visible = true;
                button1.Visible = true;
            }
        }

        /// <summary>
        /// This and the next two menu handlers pass a localized resource value for the page to open
        /// to ShowPageInRequiredWebBrowser; the toolbar buttons further down call the same pages.
        /// </summary>
        private void 学习卡管理ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowPageInRequiredWebBrowser(GlobalResource.GetString("学习卡管理"));
        }

        private void 评测管理ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowPageInRequiredWebBrowser(GlobalResource.GetString("幼儿评测管理"));
        }

        private void 因材施教管理ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowPageInRequiredWebBrowser(GlobalResource.GetString("因材施教管理"));
        }

        private void 启动蜜小蜂讲堂ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            startBeeClassSystem();
        }

        private void 启动蜂堡云盘ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            startCloudDiskSystem();
        }

        /// <summary>
        /// Manual update check: build-only differences are also offered, and the no-new-version
        /// message appears whenever no newer version was found, including when the check failed.
        /// </summary>
        private void 检测是否有新版本ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bool HasNewVersion = false;
            CheckPlatformNewVersion(out HasNewVersion, true);
            if (!HasNewVersion)
            {
                MessageBox.Show(GlobalResource.GetString("没有发现新版本！"), GlobalResource.GetString("更新提示"));
            }
        }

        private void toolStripBtnCurriculumCenter_Click(object sender, EventArgs e)
        {
            StartupCurriculumCenter();
        }

        private void toolStripBtnCardManage_Click(object sender, EventArgs e)
        {
            ShowPageInRequiredWebBrowser(GlobalResource.GetString("学习卡管理"));
        }

        private void toolStripBtnEvaluateManage_Click(object sender, EventArgs e)
        {
            ShowPageInRequiredWebBrowser(GlobalResource.GetString("幼儿评测管理"));
        }

        private void toolStripBtnCMS_Click(object sender, EventArgs e)
        {
            ShowPageInRequiredWebBrowser(GlobalResource.GetString("因材施教管理"));
        }

        private void toolStripBtnOption_Click(object sender, EventArgs e)
        {
            OptionForm of = new OptionForm();
            of.StartPosition = FormStartPosition.CenterScreen;
            of.ShowDialog();
        }

        /// <summary>
        /// Compares the curriculum version recorded in the local definition file with the server's
        /// and, when the server is newer, opens the course center without a cancel button; every
        /// failure is swallowed.
        /// </summary>
        public int CheckCurriculumNewVersion()
        {
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    //获取json配置文件对应课程的版本号
                    var jsonStr = System.IO.File.ReadAllText(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + "/Courses_Series_Definition/courses_series_definition.json");
                    // The definition file is stored encrypted and must be decrypted with
                    // EncryptStringHelper before it can be parsed as JSON.
                    string decryptedStr = EncryptStringHelper.Decrypt(jsonStr, "<encryption-password>");
                    var json = JObject.Parse(decryptedStr);
                    string curVer = "";
                    // Each top-level property overwrites curVer, so the last one wins:
                    // {"a":{"version":"1.2"},"b":{"version":"1.3"}} gives 1.3; an object with no
                    // properties leaves an empty string, and the Version constructor then throws
                    // into the catch.
                    foreach (var item_parent in json)
                    {
                        JToken parentTok = item_parent.Value;
                        curVer = parentTok["version"].Value<string>();
                    }
                    Version presetVersion = new Version(curVer);

                    //获取服务器上的版本号
                    string url = @"http://cc.course-platform.example/CosCenter.aspx?method=getCoursePlatformCurriculumVersion";
                    // Only the first entry of the response's Data list is used; an empty list
                    // throws and ends the check silently.
                    var respData = JsonConvert.DeserializeObject<ResponseData>(webClient.DownloadString(url));
                    var firstItem = respData.Data[0];
                    Version serverVersion = new Version(firstItem.VersionNum);

                    // System.Version compares part by part as numbers, so 1.10 is newer than 1.9.
                    if (serverVersion > presetVersion)
                    {
                        StartupCurriculumCenter(false); 
                    }
                }
            }
            catch (Exception)
            {

            }
            return -1;
        }

        /// <summary>
        /// Compares the running assembly version with the server's platform version and sets
        /// HasNewVersion; the prompt and its consequence depend on which version part is newer.
        /// </summary>
        public void CheckPlatformNewVersion(out bool HasNewVersion, bool bCheckVersion3rdBit)
        {
            // Set before the try, so any network, parse or empty-response failure leaves
            // HasNewVersion false.
            HasNewVersion = false;
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    Version curVersion = Assembly.GetExecutingAssembly().GetName().Version;
                    string url = @"http://cc.course-platform.example/CosCenter.aspx?method=getCoursePlatformVersion";
                    var respData = JsonConvert.DeserializeObject<ResponseData>(webClient.DownloadString(url));
                    var firstItem = respData.Data[0];
                    Version serverVersion = new Version(firstItem.VersionNum);
                    HasNewVersion = serverVersion > curVersion;
                    if (HasNewVersion)
                    {
                        var req_url = "";
                        // The installer URL is chosen by UI language; any language other than the
                        // three listed leaves req_url empty.
                        if (GlobalResource.GetLanguage() == "Chinese")
                        {
                            req_url = "https://course-storage.example/course_platform_installer_cn.zip";
                        }
                        else if (GlobalResource.GetLanguage() == "English")
                        {
                            req_url = "https://course-storage.example/course_platform_installer_en.zip";//download english version
                        }
                        else if (GlobalResource.GetLanguage() == "Japanese")
                        {
                            req_url = "https://course-storage.example/course_platform_installer_jp.zip";//download japanese version

                        }

                        // The differences are checked from major to build, and each lower part
                        // matters only when all higher parts are equal.
                        var majorDiff = serverVersion.Major - curVersion.Major;                    
                        var minorDiff = serverVersion.Minor - curVersion.Minor;
                        var buildDiff = serverVersion.Build - curVersion.Build;
                        // A newer major version is mandatory: the user either downloads with
                        // forceDownload set or the application exits.
                        if (majorDiff > 0)
                        {
                            if (MessageBox.Show(GlobalResource.GetString("发现新版本！请下载并安装，否则系统无法使用。现在立即开始下载吗？"), GlobalResource.GetString("更新提示"), MessageBoxButtons.YesNo) ==
                                DialogResult.Yes)
                            {
                                DownloadAndInstallUpdate(req_url, true);
                            }
                            else
                            {
                                Application.Exit();
                            }
                        }
                        else if (majorDiff == 0)
                        {
                            // A newer minor version with the same major is offered but may be
                            // declined without consequence.
                            if (minorDiff > 0)
                            {
                                if (MessageBox.Show(GlobalResource.GetString("发现新版本！是否立即下载并安装？"), GlobalResource.GetString("更新提示"), MessageBoxButtons.YesNo) ==
                                    DialogResult.Yes)
                                {
                                    DownloadAndInstallUpdate(req_url, false);
                                }
                            }
                            else if (minorDiff == 0)
                            {
                                if (buildDiff > 0)
                                {
                                    if (bCheckVersion3rdBit && MessageBox.Show(GlobalResource.GetString("发现新版本！是否立即下载并安装？"), GlobalResource.GetString("更新提示"), MessageBoxButtons.YesNo) ==
                                           DialogResult.Yes)
                                    {
                                        DownloadAndInstallUpdate(req_url, false);
                                    }
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Asks where to save the installer archive and starts the shared BackgroundWorker download
        /// to that path, in the same way as the menu archive downloads.
        /// </summary>
        private void DownloadAndInstallUpdate(string downloadUrl, bool forceDownload)
        {
            _serverFileToDownload = downloadUrl;
            string fileName = GetFileNameFromUrl(_serverFileToDownload);
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = fileName;
            sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            var fileExtension = Path.GetExtension(fileName).ToLower();
            if (fileExtension.Equals(".zip"))
            {
                sfd.Filter = GlobalResource.GetString("ZIP 压缩文件 (*.zip)|*.zip|所有文件 (*.*)|*.*");
            }
            else if (fileExtension.Equals(".rar"))
            {
                sfd.Filter = GlobalResource.GetString("RAR 压缩文件 (*.rar)|*.rar|所有文件 (*.*)|*.*");
            }
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                treeView1.Visible = false;
                _worker = new BackgroundWorker();
                _worker.DoWork += Worker_DoWork;
                _worker.RunWorkerAsync(sfd.FileName);
                groupBoxDownload.Text = GlobalResource.GetString("正在下载蜂堡课程平台");
                groupBoxDownload.Visible = true;
                progressBar1.Visible = true;
                button1.Visible = true;
            }
            else
            {
                // For a mandatory update, declining the save dialog shows a warning and exits the
                // application.
                if (forceDownload)
                {
                    MessageBox.Show(GlobalResource.GetString("在安装新版本之前，系统无法使用！"), GlobalResource.GetString("更新提示"));
                    Application.Exit();
                }
            }
        }

    }
}
