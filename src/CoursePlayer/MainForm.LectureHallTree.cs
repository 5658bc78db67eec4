/*
 * Handles clicks in the courseware tree of the lecture-hall tab, launches two companion entry
 * points, and sets up that tab's visibility and course list. A left click opens the clicked
 * courseware in one viewer panel, chosen by the node's icon index. A right click builds a download
 * menu for that node, and its handler later reads the node back from treeView2.SelectedNode, so
 * the MouseDown handler must run first. Downloaded files are cached in MyBeeclassCourseFolder
 * under the MD5 of their remote path, and they move through three states: plain ".tmp", converted
 * "_encrypt.tmp", and a derived temp copy that the viewers open. lblProgress serves both as the
 * status line and as the busy flag that the download handler checks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Net;
using AxWMPLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Diagnostics;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using ZXing;
using ZXing.Common;
using ZXing.Rendering;
using ZXing.QrCode.Internal;
using ZXing.QrCode;
using PdfiumViewer;
using Microsoft.Win32;
using System.Net.Http;
using System.Xml.Linq;

namespace CoursePlayer
{
    public partial class MainForm : Form
    {
        #region 处理TreeView2的点击和右键事件
        /// <summary>
        /// TreeView2鼠标点击事件
        /// </summary>
        private void treeView2_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Left click: open the clicked node's courseware. The branch is picked by ImageIndex,
            // and each branch first shows the one viewer panel it needs through InitializeDesktop.
            if (e.Button == MouseButtons.Left)
            {
                // Resetting the status line here clears any earlier hint, such as the right-click
                // download hint set further down.
                lblProgress.Text = GlobalResource.GetString("蜂堡课程平台");
                TreeNode selNode = treeView2.GetNodeAt(e.X, e.Y);
                // Empty space, root nodes and category nodes (whose Tag is the string "category")
                // open nothing.
                if (selNode == null) return;
                if (selNode.Parent == null) return;
                if (selNode.Tag != null && selNode.Tag.ToString() == "category") return;
                // This node is matched by its displayed text, not its icon. Its Tag is NodeData
                // rather than CoursewareNodeData, and it shows a QR code instead of a file.
                if (selNode.Text == GlobalResource.GetString("ADT观察记录"))
                {
                    if (selNode.Tag is NodeData)
                    {
                        NodeData clickNd = (NodeData)selNode.Tag;
                        // The course name and staff name go into the query string through
                        // Uri.EscapeDataString, so spaces or '&' in them do not split the
                        // parameters.
                        string url = @"http://www.coursehub.example/#/activityManagementRateH5?courseId=" + clickNd.CourseId + "&calendarId=" + clickNd.CalendarId + "&cosNum=" + COSNUM + "&staffID=" + STAFFNAME + "&staffName=" + System.Uri.EscapeDataString(STAFFNAME) + "&courseName=" + System.Uri.EscapeDataString(clickNd.CourseName);
                        ShowQRCode(url);
                    }
                    return;
                }

                // The node is selected before anything else, because miDownloadFileTreeView2_Click
                // works on treeView2.SelectedNode rather than on the clicked point.
                treeView2.SelectedNode = selNode;
                CoursewareNodeData nodeData = selNode.Tag as CoursewareNodeData;
                // Video branch. The same cache logic repeats in each file branch: the plain ".tmp"
                // is the fresh download, "_encrypt.tmp" is the converted copy kept in the cache,
                // and decFilePath is the copy the viewer opens.
                if (selNode.ImageIndex == CommonConst.ICON_VIDEO)
                {
                    // Each branch passes InitializeDesktop a different set of six flags. This set
                    // is the one used before loading the media player.
                    InitializeDesktop(true, false, false, false, false, false);
                    // Hashing the remote path gives every courseware a fixed cache name. The
                    // download handler computes the same hash, so both sides find the same files.
                    string md5 = ToolFunctions.CalculateMD5(nodeData.File);
                    string FilePath = Path.Combine(MyBeeclassCourseFolder, md5 + ".tmp");
                    string encFilePath = Path.Combine(MyBeeclassCourseFolder, md5 + "_encrypt.tmp");
                    // The path that gets opened is derived from the encrypted cache path by
                    // GetTempFileFullPath. The cache files themselves are never handed to a
                    // viewer.
                    string decFilePath = GetTempFileFullPath(encFilePath);
                    // Only the extension is changed, so the media player is given a file ending in
                    // ".mp4".
                    decFilePath = Path.ChangeExtension(decFilePath, ".mp4");
                    // A light-gray node, or one with neither cache file present, is treated as not
                    // downloaded. The hint to right-click is shown only when online, because
                    // offline mode never gets the download menu.
                    if (selNode.ForeColor == Color.LightGray || (!File.Exists(FilePath) && !File.Exists(encFilePath)))
                    {
                        if (!IsOffline)
                        {
                            lblProgress.Text = GlobalResource.GetString("点击鼠标右键可下载");
                        }
                        return;
                    }

                    // First open after a download: only the plain ".tmp" exists. It is passed
                    // through XorCurrentFile and then renamed, so after this call the plain file
                    // is gone and later clicks go down the other two branches.
                    if (!File.Exists(encFilePath))
                    {
                        string errMsg = "";
                        FileEncryption3.XorCurrentFile(FilePath, out errMsg);
                        // File.Move throws if encFilePath already exists. The enclosing check
                        // rules that out, because this branch runs only when it is absent.
                        File.Move(FilePath, encFilePath);
                        if (!File.Exists(decFilePath))
                        {
                            FileEncryption3.XorFile(encFilePath, decFilePath, out errMsg);
                        }

                        axWindowsMediaPlayer1.URL = decFilePath;

                        return;
                    }
                    else if (!File.Exists(decFilePath))
                    {
                        // The cache is present but the openable copy is missing, for example after
                        // the temp copy was removed. It is rebuilt from "_encrypt.tmp" without
                        // touching the cache.
                        string errMsg = "";
                        FileEncryption3.XorFile(encFilePath, decFilePath, out errMsg);

                        axWindowsMediaPlayer1.URL = decFilePath;
                        return;
                    }
                    else
                    {
                        // Both the cache file and the openable copy already exist, so the existing
                        // copy is reused without any conversion.
                        axWindowsMediaPlayer1.URL = decFilePath;
                        return;
                    }

                }
                else if (selNode.ImageIndex == CommonConst.ICON_PDF)
                {
                    // PDF branch. The same three cache states as the video branch apply, without
                    // the extension change.
                    InitializeDesktop(false, true, false, false, false, false);
                    bool willDisplayLeftButton = true;
                    bool willDisplayRightButton = true;
                    // Both page buttons of the PDF viewer are switched on before any document is
                    // loaded.
                    pdfViewer1.RefreshButtonStatus(willDisplayLeftButton, willDisplayRightButton);

                    string md5 = ToolFunctions.CalculateMD5(nodeData.File);
                    string FilePath = Path.Combine(MyBeeclassCourseFolder, md5 + ".tmp");
                    string encFilePath = Path.Combine(MyBeeclassCourseFolder, md5 + "_encrypt.tmp");
                    string decFilePath = GetTempFileFullPath(encFilePath);
                    if (selNode.ForeColor == Color.LightGray || (!File.Exists(FilePath) && !File.Exists(encFilePath)))
                    {
                        if (!IsOffline)
                        {
                            lblProgress.Text = GlobalResource.GetString("点击鼠标右键可下载");
                        }
                        return;
                    }

                    if (!File.Exists(encFilePath))
                    {
                        string errMsg = "";
                        FileEncryption3.XorCurrentFile(FilePath, out errMsg);
                        File.Move(FilePath, encFilePath);
                        if (!File.Exists(decFilePath))
                        {
                            FileEncryption3.XorFile(encFilePath, decFilePath, out errMsg);
                        }
                        // Each of the three cache states ends by loading decFilePath into the PDF
                        // viewer through OpenPdfDocument.
                        OpenPdfDocument(decFilePath);

                        return;
                    }
                    else if (!File.Exists(decFilePath))
                    {
                        string errMsg = "";
                        FileEncryption3.XorFile(encFilePath, decFilePath, out errMsg);
                        OpenPdfDocument(decFilePath);
                        return;
                    }
                    else
                    {
                        OpenPdfDocument(decFilePath);
                        return;
                    }
                }
                else if (selNode.ImageIndex == CommonConst.ICON_PICLIST)
                {
                    // Picture-list branch. Every image listed for the node becomes a 200x200
                    // thumbnail box in flowLayoutPanel1. Any exception, such as an unreadable
                    // image, is shown in a message box instead of escaping the mouse handler.
                    try
                    {
                        InitializeDesktop(false, false, true, false, false, false);
                        // Clearing the panel first means thumbnails from a previous list are not
                        // mixed with this one.
                        flowLayoutPanel1.Controls.Clear();

                        string picListFiles = nodeData.PicListFiles;
                        // PicListFiles holds the remote paths joined by '|'. Each part is hashed
                        // and cached on its own, just like a single file.
                        string[] items = picListFiles.Split('|');
                        Item[] itms = new Item[items.Length];
                        for (int i = 0; i < items.Length; i++)
                        {
                            itms[i] = new Item();
                            itms[i].FilePath = items[i];
                        }

                        foreach (Item item in itms)
                        {
                            string md5 = ToolFunctions.CalculateMD5(item.FilePath);
                            string FilePath = Path.Combine(MyBeeclassCourseFolder, md5 + ".tmp");
                            string encFilePath = Path.Combine(MyBeeclassCourseFolder, md5 + "_encrypt.tmp");
                            string decFilePath = GetTempFileFullPath(encFilePath);
                            // The availability check runs per image. The first image missing from
                            // the cache returns at once, leaving the thumbnails already added for
                            // earlier images on screen.
                            if (selNode.ForeColor == Color.LightGray || (!File.Exists(FilePath) && !File.Exists(encFilePath)))
                            {
                                if (!IsOffline)
                                {
                                    lblProgress.Text = GlobalResource.GetString("点击鼠标右键可下载");
                                }
                                return;
                            }

                            if (!File.Exists(encFilePath))
                            {
                                string errMsg = "";
                                FileEncryption3.XorCurrentFile(FilePath, out errMsg);
                                File.Move(FilePath, encFilePath);
                                if (!File.Exists(decFilePath))
                                {
                                    FileEncryption3.XorFile(encFilePath, decFilePath, out errMsg);
                                }
                            }
                            else if (!File.Exists(decFilePath))
                            {
                                string errMsg = "";
                                FileEncryption3.XorFile(encFilePath, decFilePath, out errMsg);
                            }

                            // This works for every state: whichever branch above ran, decFilePath
                            // exists by this point.
                            Image originalImage = Image.FromFile(decFilePath);
                            int width = originalImage.Width;
                            int height = originalImage.Height;

                            // 计算缩放后的宽度和高度
                            int smallLength = Math.Min(width, height);
                            // The shorter side becomes the length of the longer side, and the
                            // aspect ratio is kept. Example: 1600x900 gives 900 and
                            // (int)(900*900/1600)=506, so 900x506. 900x1600 gives 506x900. A
                            // square 800x800 falls to the else branch and stays 800x800.
                            int newWidth, newHeight;
                            if (width > height)
                            {
                                newWidth = smallLength;
                                newHeight = (int)(height * ((double)smallLength / width));
                            }
                            else
                            {
                                newHeight = smallLength;
                                newWidth = (int)(width * ((double)smallLength / height));
                            }

                            // 生成缩略图
                            Image thumbnail = originalImage.GetThumbnailImage(newWidth, newHeight, null, IntPtr.Zero);
                            // Image.FromFile keeps its file open until disposed. Disposing the
                            // original right after the thumbnail is made releases decFilePath, so
                            // a later re-download can delete it.
                            originalImage.Dispose();

                            PictureBox pictureBox = new PictureBox();
                            pictureBox.BorderStyle = BorderStyle.FixedSingle;
                            pictureBox.Image = thumbnail;
                            // Zoom fits the thumbnail inside the fixed 200x200 box whatever its
                            // shape.
                            pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
                            pictureBox.Width = 200;
                            pictureBox.Height = 200;
                            // Each thumbnail gets PictureBox_Click, which is defined outside this
                            // section.
                            pictureBox.Click += new System.EventHandler(this.PictureBox_Click);
                            flowLayoutPanel1.Controls.Add(pictureBox);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }

                }
                else if (selNode.ImageIndex == CommonConst.ICON_PIC)
                {
                    // Single-picture branch. nodeData.File may hold more than a bare address, so
                    // the first http or https URL in it is extracted and used as the cache key.
                    InitializeDesktop(false, false, false, true, false, false);
                    string pattern = "(http[s]?://[^\\s\\\"]+)";
                    Match match = Regex.Match(nodeData.File, pattern);
                    // If no URL is found, nothing is loaded and the picture panel is left as
                    // InitializeDesktop set it.
                    if (match.Success)
                    {
                        string md5 = ToolFunctions.CalculateMD5(match.Value);
                        string FilePath = Path.Combine(MyBeeclassCourseFolder, md5 + ".tmp");
                        string encFilePath = Path.Combine(MyBeeclassCourseFolder, md5 + "_encrypt.tmp");
                        string decFilePath = GetTempFileFullPath(encFilePath);
                        // The hash is taken from the extracted URL. The right-click menu and the
                        // download handler use the same URL, so all three agree on file names.
                        if (selNode.ForeColor == Color.LightGray || (!File.Exists(FilePath) && !File.Exists(encFilePath)))
                        {
                            if (!IsOffline)
                            {
                                lblProgress.Text = GlobalResource.GetString("点击鼠标右键可下载");
                            }
                            return;
                        }

                        if (!File.Exists(encFilePath))
                        {
                            string errMsg = "";
                            FileEncryption3.XorCurrentFile(FilePath, out errMsg);
                            File.Move(FilePath, encFilePath);
                            if (!File.Exists(decFilePath))
                            {
                                FileEncryption3.XorFile(encFilePath, decFilePath, out errMsg);
                            }
                        }
                        else if (!File.Exists(decFilePath))
                        {
                            string errMsg = "";
                            FileEncryption3.XorFile(encFilePath, decFilePath, out errMsg);
                        }

                        // This image is not disposed, so it keeps decFilePath open while shown.
                        // The download handler disposes pictureBox1.Image before deleting the
                        // cache for this reason.
                        Image img=Image.FromFile(decFilePath);
                        // Images larger than the box in either dimension are scaled down to fit.
                        // Smaller ones are shown at their own size, centred.
                        if (img.Width > pictureBox1.Width || img.Height > pictureBox1.Height)
                        {
                            pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
                        }
                        else
                        {
                            pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;
                        }
                        pictureBox1.Image = img;
                        return;
                    }
                }
                else if (selNode.ImageIndex == CommonConst.ICON_WORD)
                {
                    // Word branch. The PowerPoint and Excel branches below are identical to it:
                    // the openable copy is duplicated under the remote file's extension and shown
                    // in webBrowser1.
                    InitializeDesktop(false, false, false, false, false, true);
                    string fileUrl = nodeData.File;
                    var md5 = ToolFunctions.CalculateMD5(fileUrl);
                    // The extension comes from the remote path, for example ".docx" from a URL
                    // ending in "/notes.docx".
                    var formatName = Path.GetExtension(fileUrl);
                    string FilePath = Path.Combine(MyBeeclassCourseFolder, md5 + ".tmp");
                    string encFilePath = Path.Combine(MyBeeclassCourseFolder, md5 + "_encrypt.tmp");
                    string decFilePath = GetTempFileFullPath(encFilePath);
                    // destPath keeps the folder and base name of decFilePath but takes the remote
                    // extension. A decFilePath of "<dir>\abc.tmp" with formatName ".docx" becomes
                    // "<dir>\abc.docx".
                    string destPath = Path.Combine(Path.GetDirectoryName(decFilePath), Path.GetFileNameWithoutExtension(decFilePath) + formatName);

                    if (selNode.ForeColor == Color.LightGray || (!File.Exists(FilePath) && !File.Exists(encFilePath)))
                    {
                        if (!IsOffline)
                        {
                            lblProgress.Text = GlobalResource.GetString("点击鼠标右键可下载");
                        }
                        return;
                    }

                    if (!File.Exists(encFilePath))
                    {
                        string errMsg = "";
                        FileEncryption3.XorCurrentFile(FilePath, out errMsg);
                        File.Move(FilePath, encFilePath);
                        if (!File.Exists(decFilePath))
                        {
                            FileEncryption3.XorFile(encFilePath, decFilePath, out errMsg);
                        }
                        // The copy overwrites any earlier copy, so destPath always reflects the
                        // current decrypted content before the browser navigates to it.
                        File.Copy(decFilePath, destPath, true);
                        webBrowser1.Navigate(destPath);
                    }
                    else if (!File.Exists(decFilePath))
                    {
                        string errMsg = "";
                        FileEncryption3.XorFile(encFilePath, decFilePath, out errMsg);
                        File.Copy(decFilePath, destPath, true);
                        webBrowser1.Navigate(destPath);
                    }
                    else 
                    {
                        File.Copy(decFilePath, destPath, true);
                        webBrowser1.Navigate(destPath);
                    }
                }
                else if (selNode.ImageIndex == CommonConst.ICON_PPT)
                {
                    // PowerPoint branch. It follows the Word branch step for step, changing only
                    // which node icon leads here.
                    InitializeDesktop(false, false, false, false, false, true);
                    string fileUrl = nodeData.File;
                    var md5 = ToolFunctions.CalculateMD5(fileUrl);
                    var formatName = Path.GetExtension(fileUrl);
                    string FilePath = Path.Combine(MyBeeclassCourseFolder, md5 + ".tmp");
                    string encFilePath = Path.Combine(MyBeeclassCourseFolder, md5 + "_encrypt.tmp");
                    string decFilePath = GetTempFileFullPath(encFilePath);
                    string destPath = Path.Combine(Path.GetDirectoryName(decFilePath), Path.GetFileNameWithoutExtension(decFilePath) + formatName);

                    if (selNode.ForeColor == Color.LightGray || (!File.Exists(FilePath) && !File.Exists(encFilePath)))
                    {
                        if (!IsOffline)
                        {
                            lblProgress.Text = GlobalResource.GetString("点击鼠标右键可下载");
                        }
                        return;
                    }

                    if (!File.Exists(encFilePath))
                    {
                        string errMsg = "";
                        FileEncryption3.XorCurrentFile(FilePath, out errMsg);
                        File.Move(FilePath, encFilePath);
                        if (!File.Exists(decFilePath))
                        {
                            FileEncryption3.XorFile(encFilePath, decFilePath, out errMsg);
                        }
                        File.Copy(decFilePath, destPath, true);
                        webBrowser1.Navigate(destPath);
                    }
                    else if (!File.Exists(decFilePath))
                    {
                        string errMsg = "";
                        FileEncryption3.XorFile(encFilePath, decFilePath, out errMsg);
                        File.Copy(decFilePath, destPath, true);
                        webBrowser1.Navigate(destPath);
                    }
                    else
                    {
                        File.Copy(decFilePath, destPath, true);
                        webBrowser1.Navigate(destPath);
                    }
                }
                else if (selNode.ImageIndex == CommonConst.ICON_EXCEL)
                {
                    // Excel branch. It also follows the Word branch, using the remote extension to
                    // name the copy that is opened.
                    InitializeDesktop(false, false, false, false, false, true);
                    string fileUrl = nodeData.File;
                    var md5 = ToolFunctions.CalculateMD5(fileUrl);
                    var formatName = Path.GetExtension(fileUrl);
                    string FilePath = Path.Combine(MyBeeclassCourseFolder, md5 + ".tmp");
                    string encFilePath = Path.Combine(MyBeeclassCourseFolder, md5 + "_encrypt.tmp");
                    string decFilePath = GetTempFileFullPath(encFilePath);
                    string destPath = Path.Combine(Path.GetDirectoryName(decFilePath), Path.GetFileNameWithoutExtension(decFilePath) + formatName);

                    if (selNode.ForeColor == Color.LightGray || (!File.Exists(FilePath) && !File.Exists(encFilePath)))
                    {
                        if (!IsOffline)
                        {
                            lblProgress.Text = GlobalResource.GetString("点击鼠标右键可下载");
                        }
                        return;
                    }

                    if (!File.Exists(encFilePath))
                    {
                        string errMsg = "";
                        FileEncryption3.XorCurrentFile(FilePath, out errMsg);
                        File.Move(FilePath, encFilePath);
                        if (!File.Exists(decFilePath))
                        {
                            FileEncryption3.XorFile(encFilePath, decFilePath, out errMsg);
                        }
                        File.Copy(decFilePath, destPath, true);
                        webBrowser1.Navigate(destPath);
                    }
                    else if (!File.Exists(decFilePath))
                    {
                        string errMsg = "";
                        FileEncryption3.XorFile(encFilePath, decFilePath, out errMsg);
                        File.Copy(decFilePath, destPath, true);
                        webBrowser1.Navigate(destPath);
                    }
                    else
                    {
                        File.Copy(decFilePath, destPath, true);
                        webBrowser1.Navigate(destPath);
                    }
                }
                else if (selNode.ImageIndex == CommonConst.ICON_TXT)
                {
                    // Text branch. It uses no cache: the text is fetched straight from
                    // nodeData.File on every click, which is also why the right-click menu skips
                    // text nodes.
                    InitializeDesktop(false, false, false, false, true, false);
                    
                    string url = nodeData.File;
                    try
                    {
                        // DownloadString blocks the UI thread until the text arrives or the
                        // request fails.
                        using (WebClient client = new WebClient())
                        {
                            textBox1.Text =client.DownloadString(url);
                        }
                    }
                    catch (System.Exception)
                    {
                        // Any download failure, including being offline, shows a fixed error text
                        // in the box instead of an exception.
                        textBox1.Text = GlobalResource.GetString("文件读取错误");
                    }
                }
                else if (selNode.ImageIndex == CommonConst.ICON_URL)
                {
                    // Link nodes are opened outside the application in the system browser.
                    ShowPageInSystemWebBrowser(nodeData.File);
                }
                else
                {
                    // Icons not handled above only produce an unsupported-type message.
                    MessageBox.Show(GlobalResource.GetString("该文件类型尚不支持显示！"), GlobalResource.GetString("提示"));
                    return;
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                // Right click: build a one-item download menu for the node, or none at all.
                TreeNode selNode = treeView2.GetNodeAt(e.X, e.Y);
                // The menu is cleared first, so a node that returns early below never shows a menu
                // left over from an earlier right-click.
                treeView2.ContextMenu = null;
                if (selNode == null) return;
                if (selNode.Parent == null) return;
                if (selNode.Tag.ToString() == "category") return;
                // QR-code and text nodes have no file to cache, so they get no menu.
                if (selNode.SelectedImageIndex == CommonConst.ICON_ADTQRCODE) return; //无课件文件，右键无菜单提示
                if (selNode.SelectedImageIndex == CommonConst.ICON_TXT) return; //无课件文件，右键无菜单提示

                treeView2.SelectedNode = selNode;
                // Unlike the left-click branches, which test ImageIndex, these tests read
                // SelectedImageIndex.
                CoursewareNodeData nodeData = selNode.Tag as CoursewareNodeData;
                ContextMenu contextMenu1 = new ContextMenu();
                MenuItem miDownloadFile = new MenuItem();
                bool fileExist = false;
                // For a picture list, one cached image is enough to count the whole list as
                // downloaded, and the loop stops at the first hit.
                if (selNode.SelectedImageIndex == CommonConst.ICON_PICLIST)
                {
                    string picListFiles = nodeData.PicListFiles;
                    string[] items = picListFiles.Split('|');
                    Item[] itms = new Item[items.Length];
                    for (int i = 0; i < items.Length; i++)
                    {
                        itms[i] = new Item();
                        itms[i].FilePath = items[i];
                        string md5 = ToolFunctions.CalculateMD5(itms[i].FilePath);
                        if (File.Exists(Path.Combine(MyBeeclassCourseFolder, md5 + ".tmp")) || File.Exists(Path.Combine(MyBeeclassCourseFolder, md5 + "_encrypt.tmp")))
                        {
                            fileExist = true;
                            break;
                        }
                    }
                }
                else if (selNode.SelectedImageIndex == CommonConst.ICON_PIC)
                {
                    string pattern = "(http[s]?://[^\\s\\\"]+)";
                    Match match = Regex.Match(nodeData.File, pattern);
                    // Without a URL match the whole File string is hashed. When a match exists,
                    // this gives the same key the left-click picture branch uses.
                    string md5 = ToolFunctions.CalculateMD5(match.Success ? match.Value : nodeData.File);
                    if (File.Exists(Path.Combine(MyBeeclassCourseFolder, md5 + ".tmp")) || File.Exists(Path.Combine(MyBeeclassCourseFolder, md5 + "_encrypt.tmp")))
                    {
                        fileExist = true;
                    }
                }
                else
                {
                    string md5 = ToolFunctions.CalculateMD5(nodeData.File);
                    if (File.Exists(Path.Combine(MyBeeclassCourseFolder, md5 + ".tmp")) || File.Exists(Path.Combine(MyBeeclassCourseFolder, md5 + "_encrypt.tmp")))
                    {
                        fileExist = true;
                    }
                }
                // The menu text is the only difference between downloading and re-downloading. The
                // click handler tells them apart by this text.
                if (!fileExist)
                {
                    miDownloadFile.Text = GlobalResource.GetString("下载该课件");
                }
                else
                {
                    miDownloadFile.Text = GlobalResource.GetString("重新下载该课件"); 
                }
                miDownloadFile.Click += new System.EventHandler(this.miDownloadFileTreeView2_Click);
                // Link-type nodes still get a menu object, but it is empty.
                if ((selNode.Tag as CoursewareNodeData).Type != "url")
                {
                    contextMenu1.MenuItems.Add(miDownloadFile);
                }

                // In offline mode the menu is built but never attached, so nothing appears.
                if (!IsOffline)
                {
                    treeView2.ContextMenu = contextMenu1;
                }
            }
        }

        /// <summary>
        /// Runs the download chosen from the right-click menu for the node that MouseDown selected.
        /// Single files download asynchronously into the plain ".tmp" path. Picture lists download
        /// one after another, blocking the UI.
        /// </summary>
        private void miDownloadFileTreeView2_Click(object sender, EventArgs e)
        {
            // SelectedNode is the node set during MouseDown, since the menu was built for it.
            TreeNode selNode = treeView2.SelectedNode;
            string filePath;
            CoursewareNodeData nodeData = selNode.Tag as CoursewareNodeData;
            // The status text acts as the busy flag. While it contains the progress text or the
            // downloading text, a second download is refused.
            if (lblProgress.Text.IndexOf(GlobalResource.GetString("下载进度")) != -1 || lblProgress.Text.IndexOf(GlobalResource.GetString("正在下载...")) != -1)
            {
                MessageBox.Show(GlobalResource.GetString("请等待文件下载完成后再操作！"), GlobalResource.GetString("提示"));
                return;
            }

            // MenuItem.ToString includes the item's text, so this finds the re-download item. Only
            // a re-download, which deletes files, asks for confirmation.
            if(sender.ToString().IndexOf(GlobalResource.GetString("重新下载该课件"))!=-1)
            {
                if (MessageBox.Show(GlobalResource.GetString("确定要执行该操作吗？"), GlobalResource.GetString("提示"), MessageBoxButtons.OKCancel) != DialogResult.OK)
                {
                    return;
                }
            }

            InitializeDesktop();
            // Every type except picture lists goes through the single-file path.
            if (nodeData.Type != "piclist")
            {
                string remoteFile = nodeData.File;
                // The same URL extraction as the left-click picture branch, so the file deleted
                // and re-downloaded is the one that branch looks for.
                if (selNode.SelectedImageIndex == CommonConst.ICON_PIC)
                {
                    string pattern = "(http[s]?://[^\\s\\\"]+)";
                    Match match = Regex.Match(nodeData.File, pattern);
                    if (match.Success)
                    {
                        remoteFile = match.Value;
                    }
                }
                string md5 = ToolFunctions.CalculateMD5(remoteFile);
                filePath = Path.Combine(MyBeeclassCourseFolder, md5 + ".tmp");
                string encFilePath = Path.Combine(MyBeeclassCourseFolder, md5 + "_encrypt.tmp");
                // Old cache files are removed first, so after the download only the plain ".tmp"
                // exists and the next left click converts it again.
                if (File.Exists(filePath) || File.Exists(encFilePath))
                {
                    try
                    {
                        // Viewers that keep the file open are released before deletion. Otherwise
                        // File.Delete would fail because the file is in use.
                        if(selNode.SelectedImageIndex == CommonConst.ICON_PIC)
                        {
                            if (pictureBox1.Image != null)
                            {
                                pictureBox1.Image.Dispose();
                                pictureBox1.Image = null;
                            }
                        }
                        if (selNode.SelectedImageIndex == CommonConst.ICON_PDF)
                        {
                            if (pdfViewer1.Document != null)
                            {
                                pdfViewer1.Document.Dispose();
                                pdfViewer1.Document = null;
                                // After the PDF is unloaded, the viewer is given the placeholder
                                // emptypdf.pdf from the application folder, so it is not left
                                // without a document.
                                string emptyPdfFilePath = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), "emptypdf.pdf");
                                pdfViewer1.Document = PdfDocument.Load(this, emptyPdfFilePath);
                            }
                        }
                        // File.Delete does not throw for a missing file, so this is fine when only
                        // "_encrypt.tmp" was present.
                        File.Delete(filePath);
                        DeleteEncryptedTempFiles(encFilePath);
                    }
                    catch (System.Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }

                try
                {
                    // The download starts asynchronously into the plain ".tmp" path. Progress and
                    // completion are reported outside this method.
                    webClientDownloadFileAsync(remoteFile, filePath);
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else
            {
                // Picture-list path: every image in the list is deleted and fetched again.
                string picListFiles = nodeData.PicListFiles;
                string[] items = picListFiles.Split('|');
                Item[] itms = new Item[items.Length];

                try
                {

                    // This status text also arms the busy check above until the loop ends.
                    lblProgress.Text = GlobalResource.GetString("正在下载...");
                    // The controls added by the picture-list view are PictureBoxes. Their
                    // thumbnails are disposed before the panel is cleared.
                    for (int i = 0; i < flowLayoutPanel1.Controls.Count; i++)
                    {
                        PictureBox pictureBox = (PictureBox)flowLayoutPanel1.Controls[i];
                        if (pictureBox.Image != null)
                        {
                            pictureBox.Image.Dispose();
                            pictureBox.Image = null;
                        }
                    }

                    flowLayoutPanel1.Controls.Clear();
                    // Collecting and waiting for finalizers lets images that were not disposed
                    // release their file handles before the deletes below.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    for (int i = 0; i < items.Length; i++)
                    {
                        itms[i] = new Item();
                        itms[i].FilePath = items[i];

                        string remoteFile = itms[i].FilePath;
                        string md5 = ToolFunctions.CalculateMD5(remoteFile);
                        string path = Path.Combine(MyBeeclassCourseFolder, md5 + ".tmp");
                        string encPath = Path.Combine(MyBeeclassCourseFolder, md5 + "_encrypt.tmp");
                        // Deletion and download go image by image. An exception in one image stops
                        // the rest and jumps to the catch block, leaving later images untouched.
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }
                        DeleteEncryptedTempFiles(encPath);
                        // This download is synchronous, unlike the single-file path, so each image
                        // is on disk before the next one starts.
                        webClientDownloadFile(remoteFile, path);
                    }

                    // Putting the normal status back clears the busy flag.
                    lblProgress.Text = GlobalResource.GetString("蜂堡课程平台");
                }
                catch (System.Exception ex)
                {
                    lblProgress.Text = GlobalResource.GetString("蜂堡课程平台");
                    MessageBox.Show(ex.Message);
                }

            }
        }

        #endregion

        private void btnStartCloudDisk_Click(object sender, EventArgs e)
        {
            startCloudDiskSystem();
        }

        /// <summary>
        /// Finds the cloud-disk program's install folder in HKCU and starts it with account,
        /// password and course number as three separate quoted arguments. It shows a message if the
        /// program is not found or fails to start.
        /// </summary>
        private void startCloudDiskSystem()
        {
            string executeFilePath = "";
            bool isCDInstall = false;
            try
            {
                RegistryKey regKey;
                // OpenSubKey returns null when the key is absent, which leaves isCDInstall false
                // and leads to the not-found message.
                regKey = Registry.CurrentUser.OpenSubKey(CommonConst.REGISTRY_KEY_CLOUDDISK);
                if (regKey != null)
                {
                    string installDirectory = (string)regKey.GetValue("InstallDirectory");
                    regKey.Close();
                    if (installDirectory != null &&
                        !installDirectory.Equals(""))
                    {
                        // Installation counts only if the install folder value is non-empty and
                        // the executable file actually exists in it.
                        executeFilePath = Path.Combine(installDirectory, CommonConst.APP_NAME_CLOUDDISK);
                        if (System.IO.File.Exists(executeFilePath) == true)
                        {
                            isCDInstall = true;
                        }
                    }
                }

                if (isCDInstall == true)
                {
                    // Each value is quoted, so spaces, quotes or backslashes in the credentials
                    // cannot split or shift the three arguments.
                    string strCommand = string.Format("{0} {1} {2}", QuoteArgument(ACCOUNT), QuoteArgument(PASSWORD), QuoteArgument(COSNUM));
                    // With UseShellExecute false, the executable is started directly and receives
                    // the argument string exactly as built.
                    ProcessStartInfo startInfo = new ProcessStartInfo
                    {
                        FileName = executeFilePath,
                        Arguments = strCommand,
                        UseShellExecute = false,
                    };


                    Process.Start(startInfo);
                }
                else
                {
                    MessageBox.Show(GlobalResource.GetString("未找到蜂堡云盘启动文件！"), GlobalResource.GetString("提示"));
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("蜂堡云盘启动失败: " + ex.Message);
            }
        }

        /// <summary>
        /// Quotes one value so that the standard Windows command-line parsing returns exactly that
        /// value. Backslashes stay literal unless they come right before a quote.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // Null or empty becomes "", which still takes up one argument position.
            if (string.IsNullOrEmpty(value)) return "\"\"";
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            // Backslashes are counted instead of copied, because how many to write depends on the
            // next character.
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Before a quote, n backslashes become 2n+1, escaping each backslash and the quote
                // itself. Before any other character they stay n. Example: a\"b becomes "a\\\"b".
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            // Trailing backslashes are doubled, so the closing quote is not escaped. Example:
            // C:\dir\ becomes "C:\dir\\".
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        private void btnStartBeeClass_Click(object sender, EventArgs e)
        {
            startBeeClassSystem();
        }

        /// <summary>
        /// Opens the login page in the default browser, with the course number and credentials as
        /// URL-escaped query parameters. Null values are sent as empty strings.
        /// </summary>
        private void startBeeClassSystem()
        {
            try
            {
                string baseUrl = @"http://www.coursehub.example/#/loginfbwl";
                // Passing a URL to Process.Start opens it with the system's default handler. Any
                // failure produces only a generic message.
                Process.Start(baseUrl + "?&cosNum=" + Uri.EscapeDataString(COSNUM ?? "") + "&userName=" + Uri.EscapeDataString(ACCOUNT ?? "") + "&password=" + Uri.EscapeDataString(PASSWORD ?? ""));
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(GlobalResource.GetString("无法在系统默认浏览器打开网页！"), GlobalResource.GetString("提示"));
            }
        }


        /// <summary>
        /// 根据年级码表判断是否显示“我的讲堂”按钮
        /// </summary>
        private void setBeeclassVisibleStatus()
        {
            // The lecture-hall features are hidden in the global version and in trial builds.
            // Otherwise they are shown only when CourseNumList contains the course number with the
            // "BEECLASS" prefix.
            bool beeclass_visible_status = true;
            if (GlobalResource.IsGlobalVersion())
            {
                beeclass_visible_status = false;
            }
            else if (CommonConst.IS_TRIAL)
            {
                beeclass_visible_status = false;
            }
            else
            {
                // Example: a COSNUM of 123 is matched against the entry "BEECLASS123" by exact,
                // case-sensitive comparison.
                string compareCourseNum = "BEECLASS" + COSNUM.ToString();
                bool matchFound = false;

                for (int i = 0; i < CourseNumList.Count; i++)
                {
                    if (CourseNumList[i].Equals(compareCourseNum) == true)
                    {
                        matchFound = true;
                        break;
                    }
                }
                beeclass_visible_status = matchFound;
            }
            if (beeclass_visible_status == true)
            {
                // With nothing chosen in comboBox1, the activity button is highlighted and the
                // course button left plain.
                if (comboBox1.Text.Equals(""))
                {
                    btnCourse.BackColor = SystemColors.Control;
                    btnActivity.BackColor = Color.LightBlue;
                }
                toolTip1.SetToolTip(btnCourse, GlobalResource.GetString("显示讲堂里的课程"));
                toolTip1.SetToolTip(btnActivity, GlobalResource.GetString("显示讲堂里的活动"));
                toolTip1.SetToolTip(comboBox3, GlobalResource.GetString("选择年份"));
                toolTip1.SetToolTip(comboBox2, GlobalResource.GetString("选择分区"));
                // Tab indexes 0 and 1 show one menu item, and index 2 shows the other. Any other
                // index leaves both menu items as they were.
                if (tabControl1.SelectedIndex == 0 || tabControl1.SelectedIndex == 1)
                {
                    未来思维ToolStripMenuItem.Visible = true;
                    我的讲堂ToolStripMenuItem.Visible = false;
                }
                else if (tabControl1.SelectedIndex == 2)
                {
                    未来思维ToolStripMenuItem.Visible = false;
                    我的讲堂ToolStripMenuItem.Visible = true;
                }
                // Toolbar items 2 to 4 belong to tab 0 and items 5 to 7 to the other tabs, so
                // exactly one of the two groups is visible.
                toolStripMainWnd.Items[2].Visible = tabControl1.SelectedIndex == 0;
                toolStripMainWnd.Items[3].Visible = tabControl1.SelectedIndex == 0;
                toolStripMainWnd.Items[4].Visible = tabControl1.SelectedIndex == 0;
                toolStripMainWnd.Items[5].Visible = tabControl1.SelectedIndex != 0;
                toolStripMainWnd.Items[6].Visible = tabControl1.SelectedIndex != 0;
                toolStripMainWnd.Items[7].Visible = tabControl1.SelectedIndex != 0;

            }
            else
            {
                // When the feature is off, the lecture-hall tab is removed entirely and its menu
                // item and toolbar items 5 to 7 are hidden.
                tabControl1.TabPages.Remove(tabPage2);
                我的讲堂ToolStripMenuItem.Visible = false;

                toolStripMainWnd.Items[5].Visible = false;
                toolStripMainWnd.Items[6].Visible = false;
                toolStripMainWnd.Items[7].Visible = false;
            }
        }

        /// <summary>
        /// Fetches the platform course list for COSNUM and binds it to comboBox1_P3. It then loads
        /// either curriculum or activities, depending on CA. When the request returns nothing or
        /// the list is empty, the P3 filter controls are hidden instead.
        /// </summary>
        private void getBeeclassList_P3()
        {
            LoadingProgress loadingForm = new LoadingProgress(GlobalResource.GetString("正在刷新列表，请稍候..."));
            loadingForm.StartPosition = FormStartPosition.Manual;
            // The loading box is centred over the webBrowser1 area.
            loadingForm.Location = new Point(this.webBrowser1.Left + (this.webBrowser1.Width - loadingForm.Width) / 2, this.webBrowser1.Top + (this.webBrowser1.Height - loadingForm.Height) / 2);
            loadingForm.TopMost = true;
            loadingForm.ShowInTaskbar = false;
            loadingForm.Show();
            // Refresh paints the loading box now, because the synchronous request below blocks the
            // UI thread until it returns.
            loadingForm.Refresh();

            string api_url = "http://www.coursehub.example/COSCLASS/BeeClassRoom/CosClass.aspx?method=getPlatformCourse&cosNum=" + COSNUM;
            // The request runs on the UI thread, and the loading box is closed as soon as it
            // returns, whatever the outcome.
            string result = ToolFunctions.CreateGetHttpResponse(api_url);
            loadingForm.Close();
            // An empty response, which the check here treats as failure, hides the buttons and
            // combo boxes rather than showing an error.
            if (result == String.Empty)
            {
                btnActivity_P3.Visible = false;
                btnCourse_P3.Visible = false;
                comboBox2_P3.Visible = false;
                comboBox3_P3.Visible = false;
                return;
            }
            JObject jsonObj = JObject.Parse(result);
            // The "data" array must be present. An empty array is handled the same way as a failed
            // request.
            if (jsonObj["data"].Count() == 0)
            {
                btnActivity_P3.Visible = false;
                btnCourse_P3.Visible = false;
                comboBox2_P3.Visible = false;
                comboBox3_P3.Visible = false;
                return;
            }

            List<CourseInfo> list = new List<CourseInfo>();
            for (int i = 0; i < jsonObj["data"].Count(); i++)
            {
                // Each element is parsed again as its own object, and its ID, CourseName and
                // CourseNum are read as strings.
                JObject jsonObj_2 = JObject.Parse(jsonObj["data"][i].ToString());
                CourseInfo course = new CourseInfo
                {
                    ID = jsonObj_2["ID"].ToString(),
                    CourseName = jsonObj_2["CourseName"].ToString(),
                    CourseNum = jsonObj_2["CourseNum"].ToString()
                };

                list.Add(course);
            }

            // The combo shows CourseName but gives ID as its selected value, for the loaders
            // called below.
            comboBox1_P3.DataSource = list;
            comboBox1_P3.DisplayMember = "CourseName";
            comboBox1_P3.ValueMember = "ID";
            // CA "0" loads curriculum and CA "1" loads activities, both after the year combo and
            // categories are set up. Any other CA value leaves just the bound course list.
            if (CA == "0")
            {
                initComboBox3_P3();
                getCategory_P3();
                getCurriculum_P3();
            }
            else if (CA == "1")
            {
                initComboBox3_P3();
                getCategory_P3();
                getActivity_P3();
            }
        }
    }
}
