/*
 * Runs the classroom tab's courseware tree: a left click on a course node turns its cached file
 * into a playable temporary copy and shows it in the matching viewer (media player, PDF viewer,
 * thumbnail panel, picture box, embedded browser, text box or system browser), or shows a QR code
 * for an observation-record node. A right click builds a context menu for downloading or
 * re-downloading the node's file, and that menu's handler deletes the cached copy before fetching
 * it again, first releasing any viewer that holds it. Every path uses the same cache naming: the
 * MD5 of the file's URL inside MyBeeclassCourseFolder, with '.tmp' for a freshly downloaded file
 * and '_encrypt.tmp' for the converted, stored form. The text of lblProgress serves both as the
 * status line and as the busy flag for downloads.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Net.Http;
using Newtonsoft.Json;
using PdfiumViewer;
using CefSharp.WinForms;
using CefSharp;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using System.Drawing.Imaging;
using AxWMPLib;
using System.Net.NetworkInformation;
using System.IO.Compression;

namespace CoursePlayer
{
    public partial class MainForm : Form
    {
        // 第三個 TabPage 的滑鼠點選事件
        private void treeView2_P3_MouseDown(object sender, MouseEventArgs e)
        {
            // A left click opens the content of the node under the pointer. A right click, handled
            // further down, only prepares the context menu.
            if (e.Button == MouseButtons.Left)
            {
                // Resets the status line first, so a hint left by an earlier click, such as the
                // right-click download prompt, does not stay on screen.
                lblProgress.Text = GlobalResource.GetString("蜂堡课程平台");
                TreeNode node;
                // GetNodeAt uses the click coordinates. A click on empty space gives null and root
                // nodes have no Parent, so both are ignored and only child nodes open anything.
                node = treeView2_P3.GetNodeAt(e.X, e.Y);
                if (node == null)
                {
                    return;
                }
                if (node.Parent == null)
                {
                    return;
                }
                // Category nodes carry the plain string "category" as Tag instead of a data
                // object, so they act only as folders. The null check comes first so that an
                // untagged node does not throw here.
                if (node.Tag != null && node.Tag.ToString() == "category")
                {
                    // 這是一個 category 節/目錄點選後的動作
                    return;
                }

                // ADT观察记录按钮的动作 点击显示二维码  START  
                if (node.Text == GlobalResource.GetString("ADT观察记录"))
                {
                    // The pattern both tests and casts the Tag. If the observation node's Tag is
                    // not NodeData, the click does nothing.
                    if (node.Tag is NodeData data)
                    {
                        // The QR target carries the course id, the calendar id, COSNUM and the
                        // staff fields. Only staffName and courseName go through
                        // Uri.EscapeDataString, so a course name containing spaces or '&' stays a
                        // single parameter, while the other values are inserted as they are.
                        string url = "http://www.courseportal.example/#/activityManagementRateH5" +
                            $"?courseId={data.CourseId}" +
                            $"&calendarId={data.CalendarId}" +
                            $"&cosNum={COSNUM}" +
                            $"&staffID={STAFFNAME}" +
                            $"&staffName={Uri.EscapeDataString(STAFFNAME)}" +
                            $"&courseName={Uri.EscapeDataString(data.CourseName)}";
                        ShowQRCode(url);
                    }
                }
                else
                {
                    // 点击后选中节点
                    treeView2_P3.SelectedNode = node;
                    // The as-cast gives null when Tag is not a CoursewareNodeData. The branches
                    // below read nodeData without checking it, so every node with an ImageIndex
                    // from ICON_VIDEO to ICON_URL must carry a CoursewareNodeData.
                    CoursewareNodeData nodeData = node.Tag as CoursewareNodeData;
                    // 如果是视频文件
                    if (node.ImageIndex == CommonConst.ICON_VIDEO)
                    {
                        // 初始化桌面，为了能在右侧播放器中播放视频文件
                        InitializeDesktop(true, false, false, false, false, false);

                        // The cache key is the MD5 of the file URL, so one URL always maps to the
                        // same pair of names: '<md5>.tmp' as written by a download and
                        // '<md5>_encrypt.tmp' after the first viewing has converted it.
                        string fileName = ToolFunctions.CalculateMD5(nodeData.File);
                        string oldTmpFilePath = Path.Combine(MyBeeclassCourseFolder, fileName + ".tmp");
                        string newTmpFilePath = Path.Combine(MyBeeclassCourseFolder, fileName + "_encrypt.tmp");
                        // The playable copy's path is derived from the '_encrypt.tmp' path and
                        // then forced to an .mp4 extension, so the media player receives a file
                        // named as a video.
                        string notEncryptionTempFile = GetTempFileFullPath(newTmpFilePath);
                        notEncryptionTempFile = Path.ChangeExtension(notEncryptionTempFile, ".mp4");
                        // A node drawn in LightGray, or one with neither cache name on disk,
                        // counts as not downloaded. Online, the user is told to right-click to
                        // download it; offline, the click simply ends.
                        if (node.ForeColor == Color.LightGray || (!File.Exists(oldTmpFilePath) && !File.Exists(newTmpFilePath)))
                        {
                            if (!IsOffline)
                            {
                                lblProgress.Text = GlobalResource.GetString("点击鼠标右键可下载");
                            }
                            return;
                        }
                        else
                        {
                            // Only the '.tmp' name exists, either in the older cache format or
                            // straight from a download. XorCurrentFile converts it in place, and
                            // the rename to '_encrypt.tmp' sends later clicks down the else
                            // branch.
                            if (!File.Exists(newTmpFilePath))     // 旧的temp文件
                            {
                                string err;
                                FileEncryption3.XorCurrentFile(oldTmpFilePath, out err);
                                File.Move(oldTmpFilePath, newTmpFilePath);     //不同的磁盘分区内，是剪切。相同的磁盘分区内，才是重命名

                                if (!File.Exists(notEncryptionTempFile))
                                {
                                    // XorFile writes the playable copy from the stored
                                    // '_encrypt.tmp' file, and the media player is pointed at that
                                    // copy, never at the cache file itself.
                                    FileEncryption3.XorFile(newTmpFilePath, notEncryptionTempFile, out err);
                                }
                                // 显示视频文件
                                axWindowsMediaPlayer1.URL = notEncryptionTempFile;
                                return;
                            }
                            else  // 新的、加密后的temp文件
                            {
                                // The file is already in the stored form. An existing playable
                                // copy is reused, so repeated clicks skip the XorFile pass.
                                if (!File.Exists(notEncryptionTempFile))
                                {
                                    string err;
                                    FileEncryption3.XorFile(newTmpFilePath, notEncryptionTempFile, out err);
                                    // 显示视频文件
                                    axWindowsMediaPlayer1.URL = notEncryptionTempFile;
                                    return;
                                }
                                else
                                {
                                    // 显示视频文件
                                    axWindowsMediaPlayer1.URL = notEncryptionTempFile;
                                    return;
                                }
                            }
                        }
                    }
                    // 如果是PDF文件
                    else if (node.ImageIndex == CommonConst.ICON_PDF)
                    {
                        // 初始化桌面，为了能在右侧PDF预览器中预览PDF文件
                        InitializeDesktop(false, true, false, false, false, false);
                        // Both the Save and the Print button are shown unconditionally, before any
                        // document is opened.
                        bool bSaveEnable = true;
                        bool bPrintEnable = true;
                        // 显示保存、打印按钮
                        pdfViewer1.RefreshButtonStatus(bSaveEnable, bPrintEnable);

                        string fileName = ToolFunctions.CalculateMD5(nodeData.File);
                        string oldTmpFilePath = Path.Combine(MyBeeclassCourseFolder, fileName + ".tmp");
                        string newTmpFilePath = Path.Combine(MyBeeclassCourseFolder, fileName + "_encrypt.tmp");
                        // Unlike the video branch, the PDF copy keeps whatever extension
                        // GetTempFileFullPath gives it.
                        string pdfTempFile = GetTempFileFullPath(newTmpFilePath);
                        // Same download-state check as the video branch: a LightGray node or
                        // missing cache files stop here.
                        if (node.ForeColor == Color.LightGray || (!File.Exists(oldTmpFilePath) && !File.Exists(newTmpFilePath)))
                        {
                            if (!IsOffline)
                            {
                                lblProgress.Text = GlobalResource.GetString("点击鼠标右键可下载");
                            }
                            return;
                        }
                        else
                        {
                            // The same '.tmp' to '_encrypt.tmp' conversion as for video, followed
                            // by opening the decrypted copy in the PDF viewer.
                            if (!File.Exists(newTmpFilePath))     // 旧的temp文件
                            {
                                string err;
                                FileEncryption3.XorCurrentFile(oldTmpFilePath, out err);
                                File.Move(oldTmpFilePath, newTmpFilePath);     //不同的磁盘分区内，是剪切。相同的磁盘分区内，才是重命名

                                if (!File.Exists(pdfTempFile))
                                {
                                    FileEncryption3.XorFile(newTmpFilePath, pdfTempFile, out err);
                                }
                                OpenPdfDocument(pdfTempFile);
                                return;
                            }
                            else  // 新的、加密后的temp文件
                            {
                                // The PDF copy is written only when it is absent; otherwise the
                                // existing copy is opened again.
                                if (!File.Exists(pdfTempFile))
                                {
                                    string err;
                                    FileEncryption3.XorFile(newTmpFilePath, pdfTempFile, out err);
                                    OpenPdfDocument(pdfTempFile);
                                    return;
                                }
                                else
                                {
                                    OpenPdfDocument(pdfTempFile);
                                    return;
                                }
                            }
                        }
                    }
                    // 如果是PictureList图片文件列表
                    else if (node.ImageIndex == CommonConst.ICON_PICLIST)
                    {
                        // The try covers the whole picture list. An exception from any image, for
                        // example a missing or unreadable file, ends the loop with a message and
                        // keeps the thumbnails already added.
                        try
                        {
                            // 初始化桌面，为了能在右侧FlowLayoutPanel预览区预览图片文件
                            InitializeDesktop(false, false, true, false, false, false);

                            // 清除原有的PictureBox控件
                            flowLayoutPanel1.Controls.Clear();

                            // 图片文件列表的URL 示例(/uploads/course/time_320.png|/uploads/course/alone2_310.png|/uploads/course/apply_135.png)
                            string[] urlArray = nodeData.PicListFiles.Split('|');

                            // 为每张图片创建一个Item类的对象，存储图片的File
                            Item[] items = new Item[urlArray.Length];
                            // Each Item only wraps one path from the '|'-separated list, in list
                            // order, and that order is the order of the thumbnails in the panel.
                            for (int i = 0; i < urlArray.Length; i++)
                            {
                                items[i] = new Item()
                                {
                                    FilePath = urlArray[i]
                                };
                            }
                            foreach (Item item in items)
                            {
                                string fileName = ToolFunctions.CalculateMD5(item.FilePath);
                                string oldTmpFilePath = Path.Combine(MyBeeclassCourseFolder, fileName + ".tmp");
                                string newTmpFilePath = Path.Combine(MyBeeclassCourseFolder, fileName + "_encrypt.tmp");
                                string pngTempFile = GetTempFileFullPath(newTmpFilePath);
                                // This check runs per image. The first picture without a cache
                                // file returns from the whole handler, so the pictures after it in
                                // the list are not shown.
                                if (node.ForeColor == Color.LightGray || (!File.Exists(oldTmpFilePath) && !File.Exists(newTmpFilePath)))
                                {
                                    if (!IsOffline)
                                    {
                                        lblProgress.Text = GlobalResource.GetString("点击鼠标右键可下载");
                                    }
                                    return;
                                }
                                else
                                {
                                    // Each picture goes through the same conversion of '.tmp' to
                                    // '_encrypt.tmp' and the same one-time write of its decrypted
                                    // copy.
                                    if (!File.Exists(newTmpFilePath))     // 旧的temp文件
                                    {
                                        string err;
                                        FileEncryption3.XorCurrentFile(oldTmpFilePath, out err);
                                        File.Move(oldTmpFilePath, newTmpFilePath);     //不同的磁盘分区内，是剪切。相同的磁盘分区内，才是重命名

                                        if (!File.Exists(pngTempFile))
                                        {
                                            FileEncryption3.XorFile(newTmpFilePath, pngTempFile, out err);
                                        }
                                    }
                                    else  // 新的、加密后的temp文件
                                    {
                                        if (!File.Exists(pngTempFile))
                                        {
                                            string err;
                                            FileEncryption3.XorFile(newTmpFilePath, pngTempFile, out err);
                                        }
                                    }
                                }


                                // Image.FromFile keeps the file open while the Image is alive.
                                // Only the thumbnail is put on a control, so this full-size image
                                // is disposed as soon as the thumbnail is made.
                                Image originalImage = Image.FromFile(pngTempFile);
                                int originalWidth = originalImage.Width;
                                int originalHeight = originalImage.Height;

                                // The longer side is cut to the length of the shorter one and the
                                // shorter side is scaled by the same ratio. Example: 800x600 gives
                                // minSize 600, width 600 and height 600*600/800 = 450; a 300x500
                                // portrait gives height 300 and width 300*300/500 = 180.
                                int minSize = Math.Min(originalWidth, originalHeight);
                                int width, height;
                                if (originalWidth > originalHeight)
                                {
                                    width = minSize;
                                    height = (int)(originalHeight * ((double)minSize / originalWidth));
                                }
                                else
                                {
                                    height = minSize;
                                    width = (int)(originalWidth * ((double)minSize / originalHeight));
                                }

                                // The 200x200 box in Zoom mode then fits the thumbnail, so the
                                // on-screen size is set by the box rather than by the numbers
                                // computed above.
                                Image thumbnailImage = originalImage.GetThumbnailImage(width, height, null, IntPtr.Zero);
                                originalImage.Dispose();
                                PictureBox pictureBox = new PictureBox();
                                pictureBox.BorderStyle = BorderStyle.FixedSingle;
                                pictureBox.Image = thumbnailImage;
                                pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
                                pictureBox.Width = 200;
                                pictureBox.Height = 200;
                                // All thumbnails share the one PictureBox_Click handler. The
                                // panel's order follows the URL list.
                                pictureBox.Click += PictureBox_Click;
                                flowLayoutPanel1.Controls.Add(pictureBox);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                    // 如果是Picture图片文件
                    else if (node.ImageIndex == CommonConst.ICON_PIC)
                    {
                        // 初始化桌面，为了能在右侧PictureBox预览图片
                        InitializeDesktop(false, false, false, true, false, false);

                        // File may hold more than a bare address. The first http or https run up
                        // to whitespace or a quote is taken as the URL and hashed, matching the
                        // name the download handler computes with the same pattern. If there is no
                        // match, nothing is shown.
                        string pattern = @"(http[s]?://[^\s\""]+)"; // 更新后的正则表达式
                        Match match = Regex.Match(nodeData.File, pattern);
                        if (match.Success)
                        {
                            string fileName = ToolFunctions.CalculateMD5(match.Value);
                            string tempFileName = Path.Combine(MyBeeclassCourseFolder, fileName + ".tmp");
                            string newTmpFilePath = Path.Combine(MyBeeclassCourseFolder, fileName + "_encrypt.tmp");
                            string tempPictureBoxFile = GetTempFileFullPath(newTmpFilePath);
                            // Same download-state check as the other branches, applied to the
                            // cache names derived from the extracted URL.
                            if (node.ForeColor == Color.LightGray || (!File.Exists(tempFileName) && !File.Exists(newTmpFilePath)))
                            {
                                if (!IsOffline)
                                {
                                    lblProgress.Text = GlobalResource.GetString("点击鼠标右键可下载");
                                }
                                return;
                            }
                            else
                            {
                                if (!File.Exists(newTmpFilePath))     // 旧的temp文件
                                {
                                    string err;
                                    FileEncryption3.XorCurrentFile(tempFileName, out err);
                                    File.Move(tempFileName, newTmpFilePath);     //不同的磁盘分区内，是剪切。相同的磁盘分区内，才是重命名

                                    if (!File.Exists(tempPictureBoxFile))
                                    {
                                        FileEncryption3.XorFile(newTmpFilePath, tempPictureBoxFile, out err);
                                    }
                                }
                                else  // 新的、加密后的temp文件
                                {
                                    if (!File.Exists(tempPictureBoxFile))
                                    {
                                        string err;
                                        FileEncryption3.XorFile(newTmpFilePath, tempPictureBoxFile, out err);
                                    }
                                }
                            }

                            // 加载本地缓存的图片文件到pictureBox1
                            Image image = Image.FromFile(tempPictureBoxFile);
                            // An image larger than the box in either dimension is scaled down with
                            // Zoom; a smaller one is centred at its real size rather than
                            // enlarged. Example: a 1200x300 image in an 800x600 box takes Zoom.
                            if (image.Width > pictureBox1.Width || image.Height > pictureBox1.Height)
                            {
                                pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
                            }
                            else
                            {
                                pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;
                            }
                            pictureBox1.Image = image;
                        }
                    }
                    // 如果是HTML类型的文件
                    else if (node.ImageIndex == CommonConst.ICON_WORD)
                    {
                        // 初始化桌面，为了能使用右侧的webBrowser1预览HTML文件
                        InitializeDesktop(false, false, false, false, false, true);

                        // HTML文件的URL
                        string fileUrl = nodeData.File;

                        string fileName = ToolFunctions.CalculateMD5(fileUrl);
                        // The extension comes from the course URL, for example '.html'. The copy
                        // made below carries it, so webBrowser1 opens the file as that type
                        // instead of as '.tmp'.
                        string extension = Path.GetExtension(fileUrl);
                        string tempFileName = Path.Combine(MyBeeclassCourseFolder, fileName + ".tmp");
                        string newTmpFilePath = Path.Combine(MyBeeclassCourseFolder, fileName + "_encrypt.tmp");
                        string tempFileName2 = GetTempFileFullPath(newTmpFilePath);
                        // Keeps the directory and base name chosen by GetTempFileFullPath and only
                        // replaces the extension.
                        string tempFileName2_correctExtension = Path.Combine
                            (Path.GetDirectoryName(tempFileName2), Path.GetFileNameWithoutExtension(tempFileName2) + extension);
                        // Same download-state check as the other branches.
                        if (node.ForeColor == Color.LightGray || (!File.Exists(tempFileName) && !File.Exists(newTmpFilePath)))
                        {
                            if (!IsOffline)
                            {
                                lblProgress.Text = GlobalResource.GetString("点击鼠标右键可下载");
                            }
                            return;
                        }
                        else
                        {
                            if (!File.Exists(newTmpFilePath))     // 旧的temp文件
                            {
                                string err;

                                FileEncryption3.XorCurrentFile(tempFileName, out err);

                                File.Move(tempFileName, newTmpFilePath);     //不同的磁盘分区内，是剪切。相同的磁盘分区内，才是重命名

                                // The decrypted copy is written once. The copy with the correct
                                // extension is overwritten on every click (File.Copy with
                                // overwrite true), so it always matches the decrypted copy.
                                if (!File.Exists(tempFileName2))
                                {
                                    FileEncryption3.XorFile(newTmpFilePath, tempFileName2, out err);
                                }
                                File.Copy(tempFileName2, tempFileName2_correctExtension, true);
                                webBrowser1.Navigate(tempFileName2_correctExtension);       // in webBrowser1 open
                                return;
                            }
                            else  // 新的、加密后的temp文件
                            {
                                if (!File.Exists(tempFileName2))
                                {
                                    string err;
                                    FileEncryption3.XorFile(newTmpFilePath, tempFileName2, out err);
                                    File.Copy(tempFileName2, tempFileName2_correctExtension, true);
                                    webBrowser1.Navigate(tempFileName2_correctExtension);       // in webBrowser1 open
                                    return;
                                }
                                else
                                {
                                    File.Copy(tempFileName2, tempFileName2_correctExtension, true);
                                    webBrowser1.Navigate(tempFileName2_correctExtension);       // in webBrowser1 open
                                    return;
                                }
                            }
                        }
                    }
                    //如果是PPT文件
                    else if (node.ImageIndex == CommonConst.ICON_PPT)
                    {
                        // 初始化桌面，为了能使用右侧的webBrowser1预览HTML文件
                        InitializeDesktop(false, false, false, false, false, true);

                        // 课件的URL
                        string fileUrl = nodeData.File;

                        // PPT nodes use the same handling as HTML: decrypt, copy under the URL's
                        // own extension such as '.pptx', and navigate webBrowser1 to that copy.
                        string fileName = ToolFunctions.CalculateMD5(fileUrl);
                        string extension = Path.GetExtension(fileUrl);
                        string tempFileName = Path.Combine(MyBeeclassCourseFolder, fileName + ".tmp");
                        string newTmpFilePath = Path.Combine(MyBeeclassCourseFolder, fileName + "_encrypt.tmp");
                        string tempFileName2 = GetTempFileFullPath(newTmpFilePath);
                        string tempFileName2_correctExtension = Path.Combine
                            (Path.GetDirectoryName(tempFileName2), Path.GetFileNameWithoutExtension(tempFileName2) + extension);
                        if (node.ForeColor == Color.LightGray || (!File.Exists(tempFileName) && !File.Exists(newTmpFilePath)))
                        {
                            if (!IsOffline)
                            {
                                lblProgress.Text = GlobalResource.GetString("点击鼠标右键可下载");
                            }
                            return;
                        }
                        else
                        {
                            // Same conversion of the older '.tmp' format as in the HTML branch.
                            if (!File.Exists(newTmpFilePath))     // 旧的temp文件
                            {
                                string err;

                                FileEncryption3.XorCurrentFile(tempFileName, out err);

                                File.Move(tempFileName, newTmpFilePath);     //不同的磁盘分区内，是剪切。相同的磁盘分区内，才是重命名

                                if (!File.Exists(tempFileName2))
                                {
                                    FileEncryption3.XorFile(newTmpFilePath, tempFileName2, out err);
                                }
                                File.Copy(tempFileName2, tempFileName2_correctExtension, true);
                                webBrowser1.Navigate(tempFileName2_correctExtension);       // in webBrowser1 open
                                return;
                            }
                            else  // 新的、加密后的temp文件
                            {
                                if (!File.Exists(tempFileName2))
                                {
                                    string err;
                                    FileEncryption3.XorFile(newTmpFilePath, tempFileName2, out err);
                                    File.Copy(tempFileName2, tempFileName2_correctExtension, true);
                                    webBrowser1.Navigate(tempFileName2_correctExtension);       // in webBrowser1 open
                                    return;
                                }
                                else
                                {
                                    File.Copy(tempFileName2, tempFileName2_correctExtension, true);
                                    webBrowser1.Navigate(tempFileName2_correctExtension);       // in webBrowser1 open
                                    return;
                                }
                            }
                        }
                    }
                    //如果是DOC文件
                    else if (node.ImageIndex == CommonConst.ICON_EXCEL)
                    {
                        // 初始化桌面，为了能使用右侧的webBrowser1预览HTML文件
                        InitializeDesktop(false, false, false, false, false, true);

                        // DOC课件文件的URL
                        string fileUrl = nodeData.File;

                        // DOC nodes follow the same path as HTML and PPT, with the document's own
                        // extension taken from the URL.
                        string fileName = ToolFunctions.CalculateMD5(fileUrl);
                        string extension = Path.GetExtension(fileUrl);
                        string tempFileName = Path.Combine(MyBeeclassCourseFolder, fileName + ".tmp");
                        string newTmpFilePath = Path.Combine(MyBeeclassCourseFolder, fileName + "_encrypt.tmp");
                        string tempFileName2 = GetTempFileFullPath(newTmpFilePath);
                        string tempFileName2_correctExtension = Path.Combine
                            (Path.GetDirectoryName(tempFileName2), Path.GetFileNameWithoutExtension(tempFileName2) + extension);
                        if (node.ForeColor == Color.LightGray || (!File.Exists(tempFileName) && !File.Exists(newTmpFilePath)))
                        {
                            if (!IsOffline)
                            {
                                lblProgress.Text = GlobalResource.GetString("点击鼠标右键可下载");
                            }
                            return;
                        }
                        else
                        {
                            // Same conversion of the older '.tmp' format as in the HTML branch.
                            if (!File.Exists(newTmpFilePath))     // 旧的temp文件
                            {
                                string err;

                                FileEncryption3.XorCurrentFile(tempFileName, out err);

                                File.Move(tempFileName, newTmpFilePath);     //不同的磁盘分区内，是剪切。相同的磁盘分区内，才是重命名

                                if (!File.Exists(tempFileName2))
                                {
                                    FileEncryption3.XorFile(newTmpFilePath, tempFileName2, out err);
                                }
                                File.Copy(tempFileName2, tempFileName2_correctExtension, true);
                                webBrowser1.Navigate(tempFileName2_correctExtension);       // in webBrowser1 open
                                return;
                            }
                            else  // 新的、加密后的temp文件
                            {
                                if (!File.Exists(tempFileName2))
                                {
                                    string err;
                                    FileEncryption3.XorFile(newTmpFilePath, tempFileName2, out err);
                                    File.Copy(tempFileName2, tempFileName2_correctExtension, true);
                                    webBrowser1.Navigate(tempFileName2_correctExtension);       // in webBrowser1 open
                                    return;
                                }
                                else
                                {
                                    File.Copy(tempFileName2, tempFileName2_correctExtension, true);
                                    webBrowser1.Navigate(tempFileName2_correctExtension);       // in webBrowser1 open
                                    return;
                                }
                            }
                        }
                    }
                    //如果是链接(通常是指intro类型的文件)
                    else if (node.ImageIndex == CommonConst.ICON_TXT)
                    {
                        // 初始化桌面，为了能使用右侧的webBrowser1预览HTML文件
                        InitializeDesktop(false, false, false, false, true, false);

                        // 课件的URL
                        string introUrl = nodeData.File;

                        // The intro text is fetched straight from the URL, with no cache, and
                        // placed as raw text in textBox1. DownloadString blocks the UI thread
                        // until the reply arrives; a network error shows the read-error text.
                        try
                        {
                            using (WebClient webClient = new WebClient())
                            {
                                // 获取后台的返回值 
                                textBox1.Text = webClient.DownloadString(introUrl);
                            }
                        }
                        catch (Exception)
                        {
                            textBox1.Text = GlobalResource.GetString("文件读取错误");
                        }
                    }
                    //如果是超链接，就在系统浏览器中打开
                    else if (node.ImageIndex == CommonConst.ICON_URL)
                    {
                        // Hyperlink nodes are neither cached nor decrypted; the URL is handed to
                        // the system browser.
                        ShowPageInSystemWebBrowser(nodeData.File);
                    }
                    // 如果是其它后缀名的文件
                    else
                    {
                        // Any other icon index counts as an unsupported type, and the user gets a
                        // message box.
                        MessageBox.Show(GlobalResource.GetString("该文件类型尚不支持显示！"), GlobalResource.GetString("提示"));
                        return;
                    }
                }
            }
            // 鼠标右键
            else if (e.Button == MouseButtons.Right)
            {
                TreeNode node;
                node = treeView2_P3.GetNodeAt(e.X, e.Y);
                // The menu is cleared first, so a right click on empty space, a root, a category,
                // or a node with SelectedImageIndex ICON_ADTQRCODE or ICON_TXT shows no menu at all.
                treeView2_P3.ContextMenu = null; //默认不需要右键菜单
                if (node == null)
                {
                    return;
                }
                if (node.Parent == null)
                {
                    return;
                }
                if (node.Tag.ToString() == "category")
                {
                    // 這是一個 category 節/目錄點選後的動作
                    return;
                }
                if (node.SelectedImageIndex == CommonConst.ICON_ADTQRCODE)
                {
                    return;
                }
                // ICON_TXT is the icon the left-click branch uses for intro links, which have
                // nothing to download.
                if (node.SelectedImageIndex == CommonConst.ICON_TXT)
                {
                    return;
                }


                //选中节点
                treeView2_P3.SelectedNode = node;
                CoursewareNodeData nodeData = node.Tag as CoursewareNodeData;

                //ContextMenu
                ContextMenu cmsR = new ContextMenu();
                MenuItem miDlDoc = new MenuItem();

                // isExists only chooses the menu wording. The download handler later tells the two
                // wordings apart by text to decide whether to ask for confirmation.
                bool isExists = false;

                // For a picture list, the menu says re-download as soon as any one image has a
                // '.tmp' or '_encrypt.tmp' file; the loop stops at the first hit.
                if (node.SelectedImageIndex == CommonConst.ICON_PICLIST)
                {
                    string[] picList = nodeData.PicListFiles.Split('|');
                    Item[] items = new Item[picList.Length];
                    for (int i = 0; i < picList.Length; i++)
                    {
                        items[i] = new Item
                        {
                            FilePath = picList[i]
                        };
                        string fileName = ToolFunctions.CalculateMD5(items[i].FilePath);
                        if (File.Exists(Path.Combine(MyBeeclassCourseFolder, fileName + ".tmp")) || File.Exists(Path.Combine(MyBeeclassCourseFolder, fileName + "_encrypt.tmp")))
                        {
                            isExists = true;
                            break;
                        }
                    }
                }
                else if (node.SelectedImageIndex == CommonConst.ICON_PIC)
                {
                    string pattern = @"(http[s]?://[^\s\""]+)"; // 更新后的正则表达式
                    Match match = Regex.Match(nodeData.File, pattern);
                    // Uses the same URL extraction as the viewer, falling back to the whole File
                    // string when no URL is found, so the hashed name matches the one used at
                    // download time.
                    string fileName = ToolFunctions.CalculateMD5(match.Success ? match.Value : nodeData.File);
                    // The names checked are '<md5>.tmp', as downloaded, and '<md5>_encrypt.tmp',
                    // as stored after the first viewing.
                    if (File.Exists(Path.Combine(MyBeeclassCourseFolder, fileName + ".tmp")) || File.Exists(Path.Combine(MyBeeclassCourseFolder, fileName + "_encrypt.tmp")))
                    {
                        isExists = true;
                    }
                }
                else
                {
                    string fileName = ToolFunctions.CalculateMD5(nodeData.File);
                    if (File.Exists(Path.Combine(MyBeeclassCourseFolder, fileName + ".tmp")) || File.Exists(Path.Combine(MyBeeclassCourseFolder, fileName + "_encrypt.tmp")))
                    {
                        isExists = true;
                    }
                }

                if (!isExists)
                {
                    miDlDoc.Text = GlobalResource.GetString("下载该课件");
                }
                else
                {
                    miDlDoc.Text = GlobalResource.GetString("重新下载该课件");
                }
                // The handler reads treeView2_P3.SelectedNode, which is why the node was selected
                // above before the menu is built.
                miDlDoc.Click += new EventHandler(this.miDownloadFileTreeView2_P3_Click);

                // url类型的课件没有下载功能
                if ((node.Tag as CoursewareNodeData).Type != "url")
                {
                    // Nodes of Type "url" get an empty menu.
                    cmsR.MenuItems.Add(miDlDoc);
                }

                // Offline, the menu is never attached, so no download can start.
                if (!IsOffline)
                {
                    treeView2_P3.ContextMenu = cmsR;
                }
            }
        }

        //下载文件
        private void miDownloadFileTreeView2_P3_Click(object sender, EventArgs e)
        {
            TreeNode node;
            // SelectedNode is the node that the right-click handler selected before attaching this
            // menu.
            node = treeView2_P3.SelectedNode;
            CoursewareNodeData nodeData = node.Tag as CoursewareNodeData;

            // The status label doubles as the busy flag. While it shows either download-progress
            // text, a second request is refused, and the check clears only once the label is set
            // back to the platform title.
            if (lblProgress.Text.IndexOf(GlobalResource.GetString("下载进度")) != -1 || lblProgress.Text.IndexOf(GlobalResource.GetString("正在下载...")) != -1)
            {
                MessageBox.Show(GlobalResource.GetString("请等待文件下载完成后再操作！"), GlobalResource.GetString("提示"));
                return;
            }

            // MenuItem's string form includes its Text, so finding the re-download wording there
            // shows which menu entry was clicked. Only a re-download asks for confirmation, and
            // Cancel aborts before anything is deleted.
            if (sender.ToString().IndexOf(GlobalResource.GetString("重新下载该课件")) != -1 && MessageBox.Show(GlobalResource.GetString("确定要执行该操作吗？"), GlobalResource.GetString("提示"), MessageBoxButtons.OKCancel) != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            InitializeDesktop();

            List<String> downloadFileList = new List<String>();
            // Every type except "piclist" is a single file with one URL.
            if (nodeData.Type != "piclist")
            {
                string downloadUrl = nodeData.File;
                // Picture nodes apply the same URL extraction as the viewer, so the '.tmp' written
                // here has the name the left-click handler looks up.
                if (node.SelectedImageIndex == CommonConst.ICON_PIC)
                {
                    string pattern = @"(http[s]?://[^\s\""]+)"; // 更新后的正则表达式
                    Match match = Regex.Match(nodeData.File, pattern);
                    if (match.Success)
                    {
                        downloadUrl = match.Value;
                    }
                }
                string fileName = ToolFunctions.CalculateMD5(downloadUrl);
                // A download always writes the '.tmp' name. The left-click handler converts it
                // into '_encrypt.tmp' the first time the file is viewed.
                string tempFilePath = Path.Combine(MyBeeclassCourseFolder, fileName + ".tmp");
                string encryptFilePath = Path.Combine(MyBeeclassCourseFolder, fileName + "_encrypt.tmp");

                // 如果已存在该临时文件（或已转换的文件），则连同其解密副本一起删除
                if (File.Exists(tempFilePath) || File.Exists(encryptFilePath))
                {
                    try
                    {
                        // Viewers release what they have loaded before the delete. If the delete
                        // still fails, the error is shown but the download below runs anyway.
                        if (node.SelectedImageIndex == CommonConst.ICON_PIC && pictureBox1.Image != null)
                        {
                            pictureBox1.Image.Dispose();
                            pictureBox1.Image = null;
                        }
                        if (node.SelectedImageIndex == CommonConst.ICON_PDF && pdfViewer1.Document != null)
                        {
                            // 先尝试释放pdfiumViewer控件占用的文件
                            pdfViewer1.Document.Dispose();
                            pdfViewer1.Document = null;

                            // 显示空白（emptypdf.pdf）的文件，同样可以起到没有加载任何文件之前的界面效果
                            string emptyPdfFilePath = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), "emptypdf.pdf");
                            // Document对象释放之后，运行本代码会重建一个新的Document对象，释放之前的不影响本句代码执行
                            pdfViewer1.Document = PdfDocument.Load(this, emptyPdfFilePath);
                        }
                        File.Delete(tempFilePath);
                        DeleteEncryptedTempFiles(encryptFilePath);
                    }
                    catch (Exception err)
                    {
                        MessageBox.Show(err.Message);
                    }
                }


                // Only exceptions raised while starting the download reach this catch and its
                // message box.
                try
                {
                    // 执行文件下载操作
                    webClientDownloadFileAsync(downloadUrl, tempFilePath);
                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message);
                }
            }     //图片列表
            else
            {
                string[] downloadUrlArray = nodeData.PicListFiles.Split('|');

                Item[] downloadFiles = new Item[downloadUrlArray.Length];

                try
                {
                    // Setting the in-progress text also makes the busy check above refuse new
                    // requests until the loop finishes.
                    lblProgress.Text = GlobalResource.GetString("正在下载...");

                    //要先释放掉FlowLayoutPanel1中Controls使用到的文件，再删除文件（Delete），再重新下载（webClientDownloadFile）
                    //要再Controls删除前，先Image = null
                    for (int i = 0; i < flowLayoutPanel1.Controls.Count; i++)
                    {
                        // The cast holds because the left-click branch only ever adds PictureBox
                        // controls to this panel.
                        PictureBox pictureBox = (PictureBox)flowLayoutPanel1.Controls[i];
                        if (pictureBox.Image != null)
                        {
                            pictureBox.Image.Dispose();
                            pictureBox.Image = null;
                        }
                    }
                    flowLayoutPanel1.Controls.Clear();
                    // The thumbnails were disposed above. Collecting and waiting for finalizers
                    // releases any file handle still held, so that File.Delete below can succeed.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    for (int i = 0; i < downloadUrlArray.Length; i++)
                    {
                        // 创建新的Item类的对象
                        downloadFiles[i] = new Item()
                        {
                            FilePath = downloadUrlArray[i]
                        };

                        // 读取文件URL
                        string downloadUrl = downloadFiles[i].FilePath;

                        // Each image is deleted and fetched in turn. An exception on any image
                        // skips the rest and goes to the message box.
                        string fileName = ToolFunctions.CalculateMD5(downloadUrl);
                        string tempFileName = Path.Combine(MyBeeclassCourseFolder, fileName + ".tmp");
                        string encryptFileName = Path.Combine(MyBeeclassCourseFolder, fileName + "_encrypt.tmp");
                        if (File.Exists(tempFileName))
                        {
                            File.Delete(tempFileName);
                        }
                        DeleteEncryptedTempFiles(encryptFileName);

                        webClientDownloadFile(downloadUrl, tempFileName);
                    }

                    //下载完成后再赋值
                    lblProgress.Text = GlobalResource.GetString("蜂堡课程平台");
                }
                catch (Exception err)
                {
                    lblProgress.Text = GlobalResource.GetString("蜂堡课程平台");
                    MessageBox.Show(err.Message);
                }
            }
        }

        void setBeeclassVisibleStatus_P3()
        {
            // The classroom tab stays visible unless this is the global edition or a trial.
            bool bIsVisible = true;

            // 如果是国际化版本，TabPage3的所有内容都隐藏
            if (GlobalResource.IsGlobalVersion())
            {
                bIsVisible = false;
            }
            // 未更新版本或试用期版本，隐藏TabPage3相关内容
            else if (CommonConst.IS_TRIAL)
            {
                bIsVisible = false;
            }

            if (bIsVisible)
            {
                //Tooltip
                // 第一次进入讲堂时，默认设置背景色为“已被选中”
                if (comboBox1_P3.Text.Equals(""))
                {
                    btnCourse_P3.BackColor = Color.LightBlue;
                    btnActivity_P3.BackColor = System.Drawing.SystemColors.Control;
                }
                toolTip1.SetToolTip(btnCourse_P3, GlobalResource.GetString("显示讲堂里的课程"));
                toolTip1.SetToolTip(btnActivity_P3, GlobalResource.GetString("显示讲堂里的活动"));
                toolTip1.SetToolTip(comboBox3_P3, GlobalResource.GetString("选择年份"));
                toolTip1.SetToolTip(comboBox2_P3, GlobalResource.GetString("选择分区"));

                // 语言操作
                if (tabControl1.SelectedIndex == 0 || tabControl1.SelectedIndex == 1)
                {
                    未来思维ToolStripMenuItem.Visible = true;
                    我的讲堂ToolStripMenuItem.Visible = false;
                }
                //我的讲堂：可以操作英文版和中文版
                else if (tabControl1.SelectedIndex == 2)
                {
                    未来思维ToolStripMenuItem.Visible = false;
                    我的讲堂ToolStripMenuItem.Visible = true;
                }
            }
            else
            {
                // The page is removed from TabPages rather than hidden, so it no longer appears in
                // the tab strip at all.
                tabControl1.TabPages.Remove(tabPage3);
            }
        }

        /// <summary>
        /// The components container is disposed only on explicit disposal (disposing true), never
        /// from a finalizer, and the base Form then releases its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
