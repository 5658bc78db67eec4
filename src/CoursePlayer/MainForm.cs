/*
 * This is the main window of a desktop courseware player. On load it prepares the application,
 * temp and course folders and their permissions, shows a login dialog, and reads and writes
 * per-user registry values. It then hides or disables menu and toolbar entries according to
 * edition, trial, language and offline state. Content appears in one shared area by switching
 * which viewer is visible (media player, PDF viewer, picture list, picture, text box or embedded
 * Chromium browser) through InitializeDesktop, which also releases the previous image or PDF and
 * stops playback. Web pages open in the embedded browser or the system browser depending on a
 * registry setting. A tray icon keeps the program reachable while the window is hidden, and files
 * matching "*_decrypt*" in the temp folder are deleted at startup, at exit and when the window
 * closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using AxWMPLib;
using System.IO;
using Newtonsoft.Json;
using Microsoft.Win32;
using System.Diagnostics;
using System.Net;
using PdfiumViewer;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Reflection;
using CefSharp;
using CefSharp.WinForms;
using iTextSharp.text.pdf;

namespace CoursePlayer
{
    public partial class MainForm : Form
    {
        System.Net.WebClient webClient;
        /// <summary>  
        /// 最小化托盘  
        /// </summary>  
        public static NotifyIcon notifyIcon;

        /// <summary>  
        /// 托盘菜单  
        /// </summary>  
        private ContextMenuStrip contextMenu = null;
        public string currentUrl;             //记录当前属性页

        public string currentFileName;

        private WebClient _webClient;
        private BackgroundWorker _worker;
        private string _serverFileToDownload;

        private System.ComponentModel.IContainer components;
        private AxWMPLib.AxWindowsMediaPlayer axWindowsMediaPlayer1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.Label lblProgress;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem 文件ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 退出ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 帮助ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 关于蜂堡课程平台ToolStripMenuItem;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.ToolStripMenuItem 课程管理中心ToolStripMenuItem;
        private System.Windows.Forms.ImageList imageList1;
        private PdfiumViewer.PdfViewer pdfViewer1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.WebBrowser webBrowser1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripBtnBack;
        private System.Windows.Forms.ToolStripButton toolStripBtnForward;
        private System.Windows.Forms.ToolStripButton toolStripBtnZoomin;
        private System.Windows.Forms.ToolStripButton toolStripBtnZoomout;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripSeparator menuSeparator_File_1;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.GroupBox groupBoxDownload;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.ToolStripMenuItem 工具ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 选项ToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator menuSeparator_Tool_1;
        private System.Windows.Forms.ToolStripButton toolStripBtnNewWindow;
        private System.Windows.Forms.ToolStripMenuItem 关于本电脑ToolStripMenuItem;
        private System.Windows.Forms.ToolStrip toolStripMainWnd;
        private System.Windows.Forms.ToolStripButton toolStripBtnCurriculumCenter;
        private System.Windows.Forms.ToolStripSeparator separator_Toolbar_1;
        private System.Windows.Forms.ToolStripButton toolStripBtnCardManage;
        private System.Windows.Forms.ToolStripButton toolStripBtnEvaluateManage;
        private System.Windows.Forms.ToolStripButton toolStripBtnOption;
        private System.Windows.Forms.ToolStripSeparator separator_Toolbar_2;
        private System.Windows.Forms.ImageList imageListMainWnd;
        private System.Windows.Forms.ToolStripSeparator menuSeperator_Help_1;
        private System.Windows.Forms.ToolStripMenuItem 检测是否有新版本ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 因材施教管理ToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton toolStripBtnCMS;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.TreeView treeView2;
        private System.Windows.Forms.Button btnActivity;
        private System.Windows.Forms.ComboBox comboBox3;
        private System.Windows.Forms.ComboBox comboBox2;
        private System.Windows.Forms.Button btnCourse;
        private System.Windows.Forms.ComboBox comboBox1_P3;
        private System.Windows.Forms.TreeView treeView2_P3;
        private System.Windows.Forms.Button btnActivity_P3;
        private System.Windows.Forms.ComboBox comboBox3_P3;
        private System.Windows.Forms.ComboBox comboBox2_P3;
        private System.Windows.Forms.Button btnCourse_P3;
        private System.Windows.Forms.Button btnStartBeeClass;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ToolStripMenuItem 未来思维ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 下载蜂堡未来思维互动平台ToolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator menuSeparator_Weilai_1;
        private System.Windows.Forms.ToolStripMenuItem 学习卡管理ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 评测管理ToolStripMenuItem;
        private System.Windows.Forms.Button btnBeeclassInfo;
        private System.Windows.Forms.Button btnBeeclassInfo_P3;
        private System.Windows.Forms.ToolStripButton toolStripBtnBeeclass;
        private System.Windows.Forms.Button btnStartCloudDisk;
        private System.Windows.Forms.ToolStripMenuItem 我的讲堂ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 启动蜜小蜂讲堂ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 启动蜂堡云盘ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 下载蜂堡云盘ToolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator menuSeparator_Beeclass_1;
        private System.Windows.Forms.ToolStripButton toolStripBtnCloudDisk;
        private System.Windows.Forms.ToolStripSeparator separator_Toolbar_3;

        /// <summary>
        /// Builds the designer controls, replaces their fonts with a localized font name, creates
        /// the tray icon and its two-item menu, and hooks FormClosing so the close-option dialog
        /// runs when the user closes the window.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();

            //设置字体，解决晚宋等微软字体不能显示加粗的问题
            lblProgress.Font = new Font(GlobalResource.GetString("宋体"), 9, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            // The text viewer starts at 30 points; the zoom buttons step up or down one point at a
            // time from this size.
            textBox1.Font = new Font(GlobalResource.GetString("宋体"), 30, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            treeView1.Font = new Font(GlobalResource.GetString("宋体"), 9, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134))); 
            // Japanese labels need a wider progress label and panel than the designer sizes.
            if (GlobalResource.GetLanguage() == "Japanese")
            {
                lblProgress.Size = new System.Drawing.Size(210, 16);
                panel2.Size = new System.Drawing.Size(220, 28);
            }

            /* 创建托盘及图标 */
            this.contextMenu = new ContextMenuStrip();
            this.contextMenu.Items.Add(GlobalResource.GetString("打开蜂堡课程平台"), null, OpenMenuItem_Click);
            this.contextMenu.Items.Add(GlobalResource.GetString("退出"), null, ExitMenuItem_Click);

            // The same embedded bitmap serves as the tray icon here and as the window icon in
            // MainForm_Load.
            Icon icon = Icon.FromHandle(Properties.Resources._16_kaeru.GetHicon());

            // The tray icon is static, so other code can reach it through MainForm.notifyIcon
            // without a form reference.
            notifyIcon = new NotifyIcon();
            notifyIcon.Icon = icon;
            notifyIcon.Visible = true;
            notifyIcon.Text = GlobalResource.GetString("蜂堡课程平台");
            notifyIcon.ContextMenuStrip = this.contextMenu;
            notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(NotifyIcon_MouseClick);                      //添加鼠标单击事件
            notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(NotifyIcon_MouseDoubleClick);          //添加鼠标双击事件

            // Routes every close of the window through MainForm_FormClosing, which decides between
            // cancel, tray and exit.
            FormClosing += MainForm_FormClosing;

            // The window starts maximized, and every tray action that restores it also maximizes
            // it.
            this.WindowState = FormWindowState.Maximized;
            this.AutoScaleMode = AutoScaleMode.Dpi;
        }

        /// <summary>
        /// Runs the startup sequence in order: folder setup, login, registry read and write,
        /// feature hiding, online version checks, temp cleanup, and finally the initial viewer
        /// state and course tree. If login fails, the sequence stops at the login step.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            string tipMessage0 = GlobalResource.GetString("SetFullControlForUsers()执行时发生了错误，首次启动时请请尝试从鼠标右键菜单选择以管理员身份运行！如果仍然不能解决问题，那么需要手动设置目录权限。");

            string appBaseFolder = System.AppDomain.CurrentDomain.BaseDirectory;
            // A return value of -1 means the permission change failed. Any other value counts as
            // success, so only -1 shows the hint to run as administrator.
            if (ToolFunctions.SetFullControlForUsers(appBaseFolder, true) == -1)
            {
                MessageBox.Show(tipMessage0);
            }

            // The temp folder name is the encrypted form of a fixed string rather than a readable
            // name. The "*_decrypt*" cleanup calls all work inside this folder.
            string tempFolderName = EncryptStringHelper.Encrypt("CoursePlayer", "YOUR_TEMP_FOLDER_KEY");
            AppTempFolder = Path.Combine(Path.GetTempPath(), tempFolderName);
            string CoursesFolder = Path.Combine(appBaseFolder, "Courses");
            string CoursesSeriesDefinitionFolder = Path.Combine(appBaseFolder, "Courses_Series_Definition");
            try
            {
                if (!Directory.Exists(AppTempFolder))
                {
                    Directory.CreateDirectory(AppTempFolder);
                }

                if (!Directory.Exists(CoursesFolder))
                {
                    Directory.CreateDirectory(CoursesFolder);
                }

                if (!Directory.Exists(CoursesSeriesDefinitionFolder))
                {
                    Directory.CreateDirectory(CoursesSeriesDefinitionFolder);
                }

                // The || short-circuits. If the Courses folder fails with -1, the other two
                // folders are not processed and the hint is shown once.
                if ((ToolFunctions.SetFullControlForUsers(CoursesFolder, false) == -1) || (ToolFunctions.SetFullControlForUsers(CoursesSeriesDefinitionFolder, false) == -1) || (ToolFunctions.SetFullControlForUsers(AppTempFolder, false) == -1))
                {
                    MessageBox.Show(tipMessage0);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            LoginForm loginForm = new LoginForm();
            // The login dialog is modal, and IsAccess is read only after it closes, so that dialog
            // must set it.
            loginForm.ShowDialog();
            if (!IsAccess)
            {
                // Application.Exit does not leave this handler by itself, so the return keeps the
                // rest of the setup from running for a user who did not log in.
                System.Windows.Forms.Application.Exit();
                return;
            }

            // Each course number gets its own subfolder; for example, COSNUM "12" gives
            // Courses\BEECLASS12 under the application folder.
            MyBeeclassCourseFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Courses", "BEECLASS" + COSNUM);
            try
            {
                if (!Directory.Exists(MyBeeclassCourseFolder))
                {
                    Directory.CreateDirectory(MyBeeclassCourseFolder);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            // The key is created here when missing, so the read-only open below and the writable
            // open for InstallDirectory both find it.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(CommonConst.REGISTRY_KEY);
            if (key == null)
            {
                key = Registry.CurrentUser.CreateSubKey(CommonConst.REGISTRY_KEY);
                key.Close();
            }

            key = Registry.CurrentUser.OpenSubKey(CommonConst.REGISTRY_KEY);
            if (key != null)
            {
                string curriculumName = (string)key.GetValue("CurriculumName");
                key.Close();
                // The title changes only for a non-empty stored curriculum name; null or "" keeps
                // the designer title.
                if (curriculumName != null)
                {
                    if (curriculumName != "")
                    {
                        this.Text = GlobalResource.GetString("蜂堡课程平台") + " - " + curriculumName;
                    }
                }
            }

            // The second argument opens the key writable, which SetValue requires.
            key = Registry.CurrentUser.OpenSubKey(CommonConst.REGISTRY_KEY, true);
            if (key != null)
            {
                // 获取本执行文件所在目录
                String startFolder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);

                //安装目录写入注册表
                key.SetValue("InstallDirectory", startFolder);
                key.Close();
            }

            Icon icon = Icon.FromHandle(Properties.Resources._16_kaeru.GetHicon());
            this.Icon = icon;

            setBeeclassVisibleStatus();
            setBeeclassVisibleStatus_P3();

            // Toolbar entries are hidden by position in toolStripMainWnd, so reordering the
            // toolbar items in the designer changes which buttons these indexes hit.
            if (GlobalResource.IsGlobalVersion())
            {
                this.学习卡管理ToolStripMenuItem.Visible = false;
                this.toolStripMainWnd.Items[2].Visible = false;
            }
            else
            {
                this.因材施教管理ToolStripMenuItem.Visible = false;
                this.menuSeparator_Tool_1.Visible = false;
                this.toolStripMainWnd.Items[8].Visible = false;
            }

            // Trial mode runs after the registry read, so its curriculum name and title replace
            // any stored name.
            if (CommonConst.IS_TRIAL)
            {
                this.课程管理中心ToolStripMenuItem.Enabled = false;
                this.未来思维ToolStripMenuItem.Visible = false;
                this.因材施教管理ToolStripMenuItem.Visible = false;
                this.toolStripMainWnd.Items[2].Visible = false;
                this.toolStripMainWnd.Items[3].Visible = false;
                this.toolStripMainWnd.Items[4].Visible = false;
                this.toolStripMainWnd.Items[8].Visible = false;
                CurriculumName = GlobalResource.GetString("未来思维试用版系列");
                this.Text = GlobalResource.GetString("蜂堡课程平台") + " - " + CurriculumName;

            }

            // The download entry and its separator are shown only when the language is exactly
            // "Chinese".
            if (!GlobalResource.GetLanguage().Equals("Chinese"))
            {
                this.下载蜂堡未来思维互动平台ToolStripMenuItem1.Visible = false;
                this.menuSeparator_Weilai_1.Visible = false;
            }

            // Offline mode disables toolbar item 0, hides items 1 through 9 and removes the second
            // and third tab pages, leaving only the first tab. The online branch runs both version
            // checks, with showUpdateWindow false.
            if (IsOffline)
            {
                this.课程管理中心ToolStripMenuItem.Enabled = false;
                this.工具ToolStripMenuItem.Visible = false;
                this.检测是否有新版本ToolStripMenuItem.Visible = false;
                this.toolStripMainWnd.Items[0].Enabled = false;
                this.toolStripMainWnd.Items[1].Visible = false;
                this.toolStripMainWnd.Items[2].Visible = false;
                this.toolStripMainWnd.Items[3].Visible = false;
                this.toolStripMainWnd.Items[4].Visible = false;
                this.toolStripMainWnd.Items[5].Visible = false;
                this.toolStripMainWnd.Items[6].Visible = false;
                this.toolStripMainWnd.Items[7].Visible = false;
                this.toolStripMainWnd.Items[8].Visible = false;
                this.toolStripMainWnd.Items[9].Visible = false;
                this.Text = this.Text + GlobalResource.GetString("（离线模式）");

                this.tabControl1.TabPages.Remove(tabPage2);
                this.tabControl1.TabPages.Remove(tabPage3);
            }
            else
            {
                CheckCurriculumNewVersion();
                bool bAPPHasNewVersion = false;
                bool showUpdateWindow = false;
                CheckPlatformNewVersion(out bAPPHasNewVersion, showUpdateWindow);
            }

            // Clears decrypted files left over from a previous run before any new content is
            // opened.
            ToolFunctions.DeleteFilesWithWildCards(AppTempFolder, "*_decrypt*");

            // The parameterless overload shows the media player and hides the other viewers but
            // does not touch toolStrip1, so the toolbar is hidden separately here.
            this.InitializeDesktop();
            toolStrip1.Visible = false;
            refreshTreeview();
            // An empty course tree after refresh is taken to mean the account has no rights to
            // this course series, and the status label says so.
            if (treeView1.Nodes.Count == 0)
            {
                lblProgress.Text = GlobalResource.GetString("您没有该系列课程的权限");
            }
        }

        /// <summary>
        /// Only CloseReason.UserClosing opens the dialog. Closes from Application.Exit, such as the
        /// tray Exit item, arrive with another reason and close directly.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    // Cancel is set first, so both early returns (dialog cancelled, minimize to
                    // tray) leave the window open.
                    e.Cancel = true;

                    CloseOptionForm form = new CloseOptionForm();
                    form.StartPosition = FormStartPosition.CenterScreen;
                    form.ShowDialog();

                    if (form.bCancel == true)
                    {
                        return;
                    }

                    if (form.bMinimumToTray == true)
                    {
                        WindowState = FormWindowState.Minimized;
                        Hide();
                        return;
                    }

                    // Only the exit choice reaches this point and lets the close proceed, after
                    // the current image and PDF are released and decrypted temp files are deleted.
                    e.Cancel = false;

                    //关闭进程前，释放当前占用的资源，以免反复打开程序后系统消耗大量资源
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

                    ToolFunctions.DeleteFilesWithWildCards(AppTempFolder, "*_decrypt*");
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Minimizing hides the window entirely, so the only way back is through the tray icon.
        /// </summary>
        private void MainForm_Resize(object sender, EventArgs e)
        {
            if (FormWindowState.Minimized == WindowState)
            {
                Hide();
            }
        }

        private void NotifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only the left button restores the window; a right click is left to the tray context
            // menu.
            if (e.Button == MouseButtons.Left)
            { //如果鼠标左键单击  
                Show();
                WindowState = FormWindowState.Maximized;
            }
        }

        private void NotifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            Show();
            WindowState = FormWindowState.Maximized;
        }

        /// <summary>
        /// Deletes decrypted temp files itself, because Application.Exit closes the form with a
        /// reason that skips the cleanup in MainForm_FormClosing.
        /// </summary>
        private void ExitMenuItem_Click(object sender, EventArgs e)
        {
            ToolFunctions.DeleteFilesWithWildCards(AppTempFolder, "*_decrypt*");
            System.Windows.Forms.Application.Exit();
        }

        private void OpenMenuItem_Click(object sender, EventArgs e)
        {
            Show();
            WindowState = FormWindowState.Maximized;
        }

        private void axWindowsMediaPlayer1_DoubleClickEvent(object sender, _WMPOCXEvents_DoubleClickEvent e)
        {
        }

        private void axWindowsMediaPlayer1_MouseDownEvent(object sender, _WMPOCXEvents_MouseDownEvent e)
        {
            // Button value 1 is the left button. A left click toggles between playing and paused,
            // and any other play state is left alone.
            if (e.nButton == 1)
            {
                if (axWindowsMediaPlayer1.playState == WMPLib.WMPPlayState.wmppsPlaying)
                {
                    axWindowsMediaPlayer1.Ctlcontrols.pause();
                }
                else if (axWindowsMediaPlayer1.playState == WMPLib.WMPPlayState.wmppsPaused)
                {
                    axWindowsMediaPlayer1.Ctlcontrols.play();
                }
            }
        }

        /// <summary>
        /// On a playback error, deletes the temp copy of the selected node's file so the next open
        /// fetches it again, and marks that node red. It relies on the selected tree node carrying
        /// a CoursewareNodeData tag.
        /// </summary>
        private void axWindowsMediaPlayer1_MediaError(object sender, _WMPOCXEvents_MediaErrorEvent e)
        {
            MessageBox.Show(GlobalResource.GetString("无法播放媒体文件！文件可能已损坏，请点击鼠标右键重新下载。"), GlobalResource.GetString("提示"));

            TreeNode tn = treeView1.SelectedNode;
            CoursewareNodeData data = tn.Tag as CoursewareNodeData;

            //删除临时文件
            string tempFile = System.IO.Path.GetDirectoryName(System.AppDomain.CurrentDomain.BaseDirectory) + "/Courses/" + data.File;
            string tempFilePath = GetTempFileFullPath(tempFile);
            if (File.Exists(tempFilePath))
            {
                try
                {
                    File.Delete(tempFilePath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }

            lblProgress.Text = GlobalResource.GetString("蜂堡课程平台"); 
            tn.ForeColor = Color.Red;
        }

        private void PictureBox_Click(object sender, EventArgs e)
        {
            PictureBox pb = (PictureBox)sender;
            // The enlarged-picture dialog receives the clicked image together with the clicked box
            // and the picture list panel.
            ShowPicForm form = new ShowPicForm(pb.Image, pb, flowLayoutPanel1);
            form.ShowDialog();
        }

        /// <summary>
        /// Order matters here. The parameterless InitializeDesktop resets visibility and clears the
        /// media URL, the new document is loaded, and only then does the overload run with showPdf
        /// true. With showPdf true the overload keeps the new document instead of swapping in the
        /// empty PDF.
        /// </summary>
        private void OpenPdfDocument(string fileName)
        {
            try
            {
                if (pdfViewer1.Document != null)
                {
                    pdfViewer1.Document.Dispose();
                }

                InitializeDesktop();

                pdfViewer1.Document = PdfiumViewer.PdfDocument.Load(this, fileName);

                InitializeDesktop(false, true, false, false, false, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(GlobalResource.GetString("文件无法正常打开，请重新下载！") + ex.Message, GlobalResource.GetString("提示"));
            }
        }

        private void toolStripBtnBack_Click(object sender, EventArgs e)
        {
            // The Chromium browser is taken as the first child control of webBrowser1; Back and
            // Forward act on its history.
            var browser = (ChromiumWebBrowser)webBrowser1.Controls[0];
            CefSharp.WebBrowserExtensions.Back(browser);
        }

        private void toolStripBtnForward_Click(object sender, EventArgs e)
        {
            var browser = (ChromiumWebBrowser)webBrowser1.Controls[0];
            CefSharp.WebBrowserExtensions.Forward(browser);
        }

        private void toolStripBtnNewWindow_Click(object sender, EventArgs e)
        {
            try
            {
                // currentUrl is kept current by Browser_AddressChanged, so this opens the page the
                // embedded browser is showing.
                System.Diagnostics.Process.Start(currentUrl);
            }
            catch (Exception)
            {
                MessageBox.Show(GlobalResource.GetString("无法在系统默认浏览器打开网页！"), GlobalResource.GetString("提示"));
            }
        }

        private void toolStripBtnZoomin_Click(object sender, EventArgs e)
        {
            // The size is rounded to whole points before adding one; for example, 30 gives 31. A
            // new Font is built each time because Font is immutable.
            int currentSize = Convert.ToInt32(this.textBox1.Font.SizeInPoints);
            this.textBox1.Font = new Font(this.textBox1.Font.FontFamily, currentSize + 1, this.textBox1.Font.Style);
        }

        private void toolStripBtnZoomout_Click(object sender, EventArgs e)
        {
            int currentSize = Convert.ToInt32(this.textBox1.Font.SizeInPoints);
            // Math.Max keeps the size at least 1 point: at 1 point, 1 - 1 = 0 is raised back to 1.
            this.textBox1.Font = new Font(this.textBox1.Font.FontFamily, Math.Max(currentSize - 1, 1), this.textBox1.Font.Style);
        }

        private void Browser_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
        }


        private void Browser_AddressChanged(object sender, AddressChangedEventArgs e)
        {
            currentUrl = e.Address;
        }

        /// <summary>
        /// Invoke runs the update on the UI thread, so this can be called from a background thread;
        /// the caller waits until the label is set.
        /// </summary>
        private void UpdateProgress(int progress)
        {
            this.Invoke(new Action(() =>
            {
                // A progress of 0 leaves the label unchanged, 1 to 99 shows the percentage (45
                // shows "... 45%"), and 100 or any other value restores the plain title text.
                if (progress != 0)
                {
                    if (progress > 0 && progress < 100)
                    {
                        lblProgress.Text = String.Format(GlobalResource.GetString("网站文件下载进度") + " {0}%", progress);
                    }
                    else
                    {
                        lblProgress.Text = GlobalResource.GetString("蜂堡课程平台");
                    }
                }
            }));
        }

        /// <summary>
        /// Appends the skipPassword query and switches to the HTML viewer. Pages whose URL contains
        /// one of three localized management labels go to fixed external addresses; any other URL
        /// opens where the UrlOpenMethod registry value says.
        /// </summary>
        private void ShowPageInRequiredWebBrowser(string url)
        {
            // The suffix is added unconditionally here, unlike in ShowPageInSystemWebBrowser,
            // which first checks for it.
            url = url + "?skipPassword=true";

            // The view switches to the browser before the routing below, so the embedded browser
            // area is shown even when the page opens externally.
            InitializeDesktop(false, false, false, false, false, true);
            // Only "+" and space are escaped in the encrypted course number before it goes into a
            // query string.
            string cipher_cosnum = EncryptStringHelper.Encrypt(COSNUM, "YOUR_COURSE_NUMBER_KEY").Replace("+", "%2B");
            cipher_cosnum = cipher_cosnum.Replace(" ", "%20");
            // Routing depends on the URL containing the localized label text, so these checks
            // follow the current language's strings.
            if (url.IndexOf(GlobalResource.GetString("学习卡管理")) != -1)
            {
                try
                {
                    System.Diagnostics.Process.Start("http://www.courses.example/#/office/wlswCardPage?cosNum=" + cipher_cosnum);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(GlobalResource.GetString("无法在系统默认浏览器打开网页！") + ex.Message, GlobalResource.GetString("提示"));
                }
            }
            else if (url.IndexOf(GlobalResource.GetString("幼儿评测管理")) != -1)
            {
                try
                {
                    string global = GlobalResource.IsGlobalVersion() ? "G" : "C";
                    System.Diagnostics.Process.Start("http://www.courses.example/#/wlswpcxt?cosNum=" + cipher_cosnum + "&l=" + global);
                }
                catch (Exception)
                {
                    MessageBox.Show(GlobalResource.GetString("无法在系统默认浏览器打开网页！"), GlobalResource.GetString("提示"));
                }
            }
            else if (url.IndexOf(GlobalResource.GetString("因材施教管理")) != -1)
            {
                try
                {
                    // Global and non-global editions use different ports on the same host for this
                    // management site.
                    string cmsUrl = GlobalResource.IsGlobalVersion() ? "http://203.0.113.10:9097/#/login" : "http://203.0.113.10:97/#/login";

                    // This site receives the account, the MD5 of the password and the plain course
                    // number as query parameters.
                    System.Diagnostics.Process.Start(cmsUrl + "?email=" + MainForm.ACCOUNT + "&password=" + ToolFunctions.CalculateMD5(MainForm.PASSWORD) + "&cosNum=" + COSNUM);
                }
                catch (Exception)
                {
                    MessageBox.Show(GlobalResource.GetString("无法在系统默认浏览器打开网页！"), GlobalResource.GetString("提示"));
                }
            }
            else
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(CommonConst.REGISTRY_KEY);
                if (key != null)
                {
                    string urlOpenMethod = (string)key.GetValue("UrlOpenMethod");
                    key.Close();
                    // A missing or empty value, or "Courseware Player Window", selects the
                    // embedded browser; any other value uses the system browser.
                    if (urlOpenMethod == null || urlOpenMethod.Equals("") || urlOpenMethod.Equals("Courseware Player Window"))
                    {
                        try
                        {
                            var browser = (ChromiumWebBrowser)webBrowser1.Controls[0];

                            LoadingProgress loadingProgress = new LoadingProgress();
                            loadingProgress.StartPosition = FormStartPosition.Manual;
                            // The loading dialog is centered on webBrowser1's bounds; for example,
                            // Left 200, Width 1000 and dialog width 300 give an x of 200 + (1000 -
                            // 300) / 2 = 550.
                            loadingProgress.Location = new Point(webBrowser1.Left + (webBrowser1.Width - loadingProgress.Width) / 2, webBrowser1.Top + (webBrowser1.Height - loadingProgress.Height) / 2);
                            loadingProgress.TopMost = true;
                            loadingProgress.ShowInTaskbar = false;
                            loadingProgress.Show();

                            //直到页面加载完成后，才关闭进度框
                            EventHandler<FrameLoadEndEventArgs> onFrameLoadEnd = null;
                            onFrameLoadEnd = (s, args) =>
                            {
                                // Subframes such as iframes also raise FrameLoadEnd; only the main
                                // frame's completion closes the dialog.
                                if (args.Frame.IsMain)
                                {
                                    browser.FrameLoadEnd -= onFrameLoadEnd;
                                    // Invoke is needed because the browser raises this event off
                                    // the UI thread, and the dialog must be closed on the thread
                                    // that owns it.
                                    this.Invoke(new Action(() =>
                                    {
                                        loadingProgress.Close();
                                    }));
                                }
                            };
                            // The handler is attached before Load, so a page that finishes quickly
                            // still closes the dialog.
                            browser.FrameLoadEnd += onFrameLoadEnd;
                            browser.Load(url);
                        }
                        catch (Exception)
                        {
                            MessageBox.Show(GlobalResource.GetString("无法在课件播放窗口打开网页，请从'工具-选项'菜单选择从系统默认浏览器打开网页！"), GlobalResource.GetString("提示"));
                        }
                    }
                    else
                    {
                        ShowPageInSystemWebBrowser(url);
                        return;
                    }
                }
                else
                {
                    // Without the registry key, neither opening method is chosen and only a
                    // message is shown.
                    MessageBox.Show(GlobalResource.GetString("未找到注册表信息！"), GlobalResource.GetString("提示"));
                }
            }
        }

        /// <summary>
        /// Opens a page in the system's default browser. The learning-card and evaluation labels
        /// map to fixed external addresses; any other URL is started as is.
        /// </summary>
        private void ShowPageInSystemWebBrowser(string url)
        {
            string cipher_cosnum = "";
            // Adds the suffix only when it is missing. A null url becomes just
            // "?skipPassword=true", because concatenating null with a string gives the string.
            if (url == null || !url.EndsWith("?skipPassword=true"))
            {
                url = url + "?skipPassword=true";
            }
            try
            {
                cipher_cosnum = EncryptStringHelper.Encrypt(COSNUM, "YOUR_COURSE_NUMBER_KEY").Replace("+", "%2B");
                cipher_cosnum = cipher_cosnum.Replace(" ", "%20");
                if (url.IndexOf(GlobalResource.GetString("学习卡管理")) != -1)
                {
                    System.Diagnostics.Process.Start("http://www.courses.example/#/office/wlswCardPage?cosNum=" + cipher_cosnum);
                }
                else if (url.IndexOf(GlobalResource.GetString("幼儿评测管理")) != -1)
                {
                    // The evaluation branch has its own try, so its failure shows the message
                    // without the exception text; failures in the other branches reach the outer
                    // catch.
                    try
                    {
                        string global = GlobalResource.IsGlobalVersion() ? "G" : "C";
                        System.Diagnostics.Process.Start("http://www.courses.example/#/wlswpcxt?cosNum=" + cipher_cosnum + "&l=" + global);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(GlobalResource.GetString("无法在系统默认浏览器打开网页！"), GlobalResource.GetString("提示"));
                    }
                }
                else
                {
                    System.Diagnostics.Process.Start(url);
                }
            }
            catch (Exception)
            {
                MessageBox.Show(GlobalResource.GetString("无法在系统默认浏览器打开网页！"), GlobalResource.GetString("提示"));
            }
        }

        /// <summary>
        /// Resets to the media-player-only state. Clearing the URL ends any loaded media. This
        /// overload neither releases the image or PDF nor changes toolStrip1.
        /// </summary>
        private void InitializeDesktop()
        {
            axWindowsMediaPlayer1.URL = "";
            axWindowsMediaPlayer1.Visible = true;
            pdfViewer1.Visible = false;
            flowLayoutPanel1.Visible = false;
            pictureBox1.Visible = false;
            textBox1.Visible = false;
            webBrowser1.Visible = false;
        }

        /// <summary>
        /// Shows exactly the viewers whose flags are true, always frees the picture box image,
        /// stops playback that is running, and sets the toolbar to match the visible viewer.
        /// </summary>
        private void InitializeDesktop(bool showVideo, bool showPdf = false, bool showPicList = false, bool showPic = false, bool showTextBox = false, bool showHtml = false)
        {
            if (pictureBox1.Image != null)
            {
                pictureBox1.Image.Dispose();
                pictureBox1.Image = null;
            }

            // When the PDF viewer is not wanted, its document is disposed and replaced by
            // emptypdf.pdf from the application folder, so the viewer never keeps a freed
            // document. With showPdf true the current document is kept.
            if (pdfViewer1.Document != null && showPdf == false)
            {
                pdfViewer1.Document.Dispose();
                pdfViewer1.Document = null;

                string emptyPdfFilePath = System.IO.Path.Combine(Path.GetDirectoryName(System.AppDomain.CurrentDomain.BaseDirectory), "emptypdf.pdf");
                pdfViewer1.Document = PdfiumViewer.PdfDocument.Load(this, emptyPdfFilePath);
            }

            axWindowsMediaPlayer1.Visible = showVideo;

            //如果播放器正在播放，则终止播放
            if (axWindowsMediaPlayer1.playState == WMPLib.WMPPlayState.wmppsPlaying)
            {
                axWindowsMediaPlayer1.Ctlcontrols.stop();
            }

            pdfViewer1.Visible = showPdf;
            flowLayoutPanel1.Visible = showPicList;
            pictureBox1.Visible = showPic;
            textBox1.Visible = showTextBox;
            webBrowser1.Visible = showHtml;

            // The browser check comes first, so with both showHtml and showTextBox true the
            // toolbar shows the navigation buttons and no zoom buttons.
            if (webBrowser1.Visible == true)
            {
                toolStrip1.Visible = true;
                toolStripBtnBack.Visible = true;
                toolStripBtnForward.Visible = true;
                toolStripBtnNewWindow.Visible = true;
                toolStripBtnZoomin.Visible = false;
                toolStripBtnZoomout.Visible = false;
            }
            else if (textBox1.Visible == true)
            {
                toolStrip1.Visible = true;
                toolStripBtnBack.Visible = false;
                toolStripBtnForward.Visible = false;
                toolStripBtnNewWindow.Visible = false;
                toolStripBtnZoomin.Visible = true;
                toolStripBtnZoomout.Visible = true;
            }
            else
            {
                toolStrip1.Visible = false;
            }
        }
    }
}
