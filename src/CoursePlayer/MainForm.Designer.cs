namespace CoursePlayer
{
    partial class MainForm
    {
        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.文件ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.课程管理中心ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuSeparator_File_1 = new System.Windows.Forms.ToolStripSeparator();
            this.退出ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.未来思维ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.学习卡管理ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.评测管理ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuSeparator_Weilai_1 = new System.Windows.Forms.ToolStripSeparator();
            this.下载蜂堡未来思维互动平台ToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.我的讲堂ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.启动蜜小蜂讲堂ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.启动蜂堡云盘ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuSeparator_Beeclass_1 = new System.Windows.Forms.ToolStripSeparator();
            this.下载蜂堡云盘ToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.工具ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.因材施教管理ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuSeparator_Tool_1 = new System.Windows.Forms.ToolStripSeparator();
            this.选项ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.帮助ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.关于蜂堡课程平台ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.关于本电脑ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuSeperator_Help_1 = new System.Windows.Forms.ToolStripSeparator();
            this.检测是否有新版本ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMainWnd = new System.Windows.Forms.ToolStrip();
            this.imageListMainWnd = new System.Windows.Forms.ImageList(this.components);
            this.toolStripBtnCurriculumCenter = new System.Windows.Forms.ToolStripButton();
            this.separator_Toolbar_1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripBtnCardManage = new System.Windows.Forms.ToolStripButton();
            this.toolStripBtnEvaluateManage = new System.Windows.Forms.ToolStripButton();
            this.separator_Toolbar_2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripBtnBeeclass = new System.Windows.Forms.ToolStripButton();
            this.toolStripBtnCloudDisk = new System.Windows.Forms.ToolStripButton();
            this.separator_Toolbar_3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripBtnCMS = new System.Windows.Forms.ToolStripButton();
            this.toolStripBtnOption = new System.Windows.Forms.ToolStripButton();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.groupBoxDownload = new System.Windows.Forms.GroupBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.button1 = new System.Windows.Forms.Button();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.btnBeeclassInfo = new System.Windows.Forms.Button();
            this.btnCourse = new System.Windows.Forms.Button();
            this.btnActivity = new System.Windows.Forms.Button();
            this.comboBox3 = new System.Windows.Forms.ComboBox();
            this.comboBox2 = new System.Windows.Forms.ComboBox();
            this.btnStartBeeClass = new System.Windows.Forms.Button();
            this.btnStartCloudDisk = new System.Windows.Forms.Button();
            this.treeView2 = new System.Windows.Forms.TreeView();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.comboBox1_P3 = new System.Windows.Forms.ComboBox();
            this.btnBeeclassInfo_P3 = new System.Windows.Forms.Button();
            this.btnCourse_P3 = new System.Windows.Forms.Button();
            this.btnActivity_P3 = new System.Windows.Forms.Button();
            this.comboBox3_P3 = new System.Windows.Forms.ComboBox();
            this.comboBox2_P3 = new System.Windows.Forms.ComboBox();
            this.treeView2_P3 = new System.Windows.Forms.TreeView();
            this.panel1 = new System.Windows.Forms.Panel();
            this.axWindowsMediaPlayer1 = new AxWMPLib.AxWindowsMediaPlayer();
            this.pdfViewer1 = new PdfiumViewer.PdfViewer();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripBtnBack = new System.Windows.Forms.ToolStripButton();
            this.toolStripBtnForward = new System.Windows.Forms.ToolStripButton();
            this.toolStripBtnNewWindow = new System.Windows.Forms.ToolStripButton();
            this.toolStripBtnZoomin = new System.Windows.Forms.ToolStripButton();
            this.toolStripBtnZoomout = new System.Windows.Forms.ToolStripButton();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lblProgress = new System.Windows.Forms.Label();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            CefSharp.WinForms.ChromiumWebBrowser browser = new CefSharp.WinForms.ChromiumWebBrowser("");
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.文件ToolStripMenuItem,
            this.未来思维ToolStripMenuItem,
            this.我的讲堂ToolStripMenuItem,
            this.工具ToolStripMenuItem,
            this.帮助ToolStripMenuItem});
            this.menuStrip1.Name = "menuStrip1";
            // 
            // 文件ToolStripMenuItem
            // 
            this.文件ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.课程管理中心ToolStripMenuItem,
            this.menuSeparator_File_1,
            this.退出ToolStripMenuItem});
            this.文件ToolStripMenuItem.Text = GlobalResource.GetString("文件");
            this.课程管理中心ToolStripMenuItem.Text = GlobalResource.GetString("课程管理中心");
            this.课程管理中心ToolStripMenuItem.Click += new System.EventHandler(this.课程管理中心ToolStripMenuItem_Click);
            this.退出ToolStripMenuItem.Text = GlobalResource.GetString("退出");
            this.退出ToolStripMenuItem.Click += new System.EventHandler(this.退出ToolStripMenuItem_Click);
            // 
            // 未来思维ToolStripMenuItem
            // 
            this.未来思维ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.学习卡管理ToolStripMenuItem,
            this.评测管理ToolStripMenuItem,
            this.menuSeparator_Weilai_1,
            this.下载蜂堡未来思维互动平台ToolStripMenuItem1});
            this.未来思维ToolStripMenuItem.Text = GlobalResource.GetString("未来思维");
            this.学习卡管理ToolStripMenuItem.Text = GlobalResource.GetString("学习卡管理");
            this.学习卡管理ToolStripMenuItem.Click += new System.EventHandler(this.学习卡管理ToolStripMenuItem_Click);
            this.评测管理ToolStripMenuItem.Text = GlobalResource.GetString("幼儿评测管理");
            this.评测管理ToolStripMenuItem.Click += new System.EventHandler(this.评测管理ToolStripMenuItem_Click);
            this.下载蜂堡未来思维互动平台ToolStripMenuItem1.Text = GlobalResource.GetString("下载蜂堡未来思维互动平台");
            this.下载蜂堡未来思维互动平台ToolStripMenuItem1.Click += new System.EventHandler(this.下载蜂堡未来思维互动平台ToolStripMenuItem1_Click);
            // 
            // 我的讲堂ToolStripMenuItem
            // 
            this.我的讲堂ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.启动蜜小蜂讲堂ToolStripMenuItem,
            this.启动蜂堡云盘ToolStripMenuItem,
            this.menuSeparator_Beeclass_1,
            this.下载蜂堡云盘ToolStripMenuItem1});
            this.我的讲堂ToolStripMenuItem.Text = GlobalResource.GetString("我的讲堂");
            this.我的讲堂ToolStripMenuItem.Visible = false;
            this.启动蜜小蜂讲堂ToolStripMenuItem.Text = GlobalResource.GetString("启动蜜小蜂讲堂");
            this.启动蜜小蜂讲堂ToolStripMenuItem.Click += new System.EventHandler(this.启动蜜小蜂讲堂ToolStripMenuItem_Click);
            this.启动蜂堡云盘ToolStripMenuItem.Text = GlobalResource.GetString("启动蜂堡云盘");
            this.启动蜂堡云盘ToolStripMenuItem.Click += new System.EventHandler(this.启动蜂堡云盘ToolStripMenuItem_Click);
            this.下载蜂堡云盘ToolStripMenuItem1.Text = GlobalResource.GetString("下载蜂堡云盘");
            this.下载蜂堡云盘ToolStripMenuItem1.Click += new System.EventHandler(this.下载蜂堡云盘ToolStripMenuItem1_Click);
            // 
            // 工具ToolStripMenuItem
            // 
            this.工具ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.因材施教管理ToolStripMenuItem,
            this.menuSeparator_Tool_1,
            this.选项ToolStripMenuItem});
            this.工具ToolStripMenuItem.Text = GlobalResource.GetString("工具");
            this.因材施教管理ToolStripMenuItem.Text = GlobalResource.GetString("因材施教管理");
            this.因材施教管理ToolStripMenuItem.Click += new System.EventHandler(this.因材施教管理ToolStripMenuItem_Click);
            this.选项ToolStripMenuItem.Text = GlobalResource.GetString("选项");
            this.选项ToolStripMenuItem.Click += new System.EventHandler(this.选项ToolStripMenuItem_Click);
            // 
            // 帮助ToolStripMenuItem
            // 
            this.帮助ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.关于蜂堡课程平台ToolStripMenuItem,
            this.关于本电脑ToolStripMenuItem,
            this.menuSeperator_Help_1,
            this.检测是否有新版本ToolStripMenuItem});
            this.帮助ToolStripMenuItem.Text = GlobalResource.GetString("帮助");
            this.关于蜂堡课程平台ToolStripMenuItem.Text = GlobalResource.GetString("关于蜂堡课程平台");
            this.关于蜂堡课程平台ToolStripMenuItem.Click += new System.EventHandler(this.关于蜂堡课程平台ToolStripMenuItem_Click);
            this.关于本电脑ToolStripMenuItem.Text = GlobalResource.GetString("关于本电脑");
            this.关于本电脑ToolStripMenuItem.Click += new System.EventHandler(this.关于本电脑ToolStripMenuItem_Click);
            this.检测是否有新版本ToolStripMenuItem.Text = GlobalResource.GetString("检测是否有新版本");
            this.检测是否有新版本ToolStripMenuItem.Click += new System.EventHandler(this.检测是否有新版本ToolStripMenuItem_Click);
            // 
            // imageListMainWnd
            // 
            this.imageListMainWnd.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageListMainWnd.ImageSize = new System.Drawing.Size(24, 24);
            for (int i = CommonConst.ICON_FILE_PLATFORM; i <= CommonConst.ICON_TOOL_OPTION; i++)
            {
                this.imageListMainWnd.Images.Add(Properties.Resources._16_kaeru);
            }
            // 
            // toolStripMainWnd
            // 
            this.toolStripMainWnd.ImageList = this.imageListMainWnd;
            this.toolStripMainWnd.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.toolStripMainWnd.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripBtnCurriculumCenter,
            this.separator_Toolbar_1,
            this.toolStripBtnCardManage,
            this.toolStripBtnEvaluateManage,
            this.separator_Toolbar_2,
            this.toolStripBtnBeeclass,
            this.toolStripBtnCloudDisk,
            this.separator_Toolbar_3,
            this.toolStripBtnCMS,
            this.toolStripBtnOption});
            this.toolStripMainWnd.Name = "toolStripMainWnd";
            this.toolStripBtnCurriculumCenter.ImageIndex = CommonConst.ICON_FILE_PLATFORM;
            this.toolStripBtnCurriculumCenter.Text = GlobalResource.GetString("课程管理中心");
            this.toolStripBtnCurriculumCenter.Click += new System.EventHandler(this.toolStripBtnCurriculumCenter_Click);
            this.toolStripBtnCardManage.ImageIndex = CommonConst.ICON_WLSW_CARD;
            this.toolStripBtnCardManage.Text = GlobalResource.GetString("学习卡管理");
            this.toolStripBtnCardManage.Click += new System.EventHandler(this.toolStripBtnCardManage_Click);
            this.toolStripBtnEvaluateManage.ImageIndex = CommonConst.ICON_WLSW_CES;
            this.toolStripBtnEvaluateManage.Text = GlobalResource.GetString("幼儿评测管理");
            this.toolStripBtnEvaluateManage.Click += new System.EventHandler(this.toolStripBtnEvaluateManage_Click);
            this.toolStripBtnBeeclass.ImageIndex = CommonConst.ICON_BEECLASS_START_BEECLASS;
            this.toolStripBtnBeeclass.Text = GlobalResource.GetString("启动蜜小蜂讲堂");
            this.toolStripBtnBeeclass.Click += new System.EventHandler(this.btnStartBeeClass_Click);
            this.toolStripBtnCloudDisk.ImageIndex = CommonConst.ICON_BEECLASS_START_CLOUDDISK;
            this.toolStripBtnCloudDisk.Text = GlobalResource.GetString("启动蜂堡云盘");
            this.toolStripBtnCloudDisk.Click += new System.EventHandler(this.btnStartCloudDisk_Click);
            this.toolStripBtnCMS.ImageIndex = CommonConst.ICON_TOOL_CMS;
            this.toolStripBtnCMS.Text = GlobalResource.GetString("因材施教管理");
            this.toolStripBtnCMS.Click += new System.EventHandler(this.toolStripBtnCMS_Click);
            this.toolStripBtnOption.ImageIndex = CommonConst.ICON_TOOL_OPTION;
            this.toolStripBtnOption.Text = GlobalResource.GetString("选项");
            this.toolStripBtnOption.Click += new System.EventHandler(this.toolStripBtnOption_Click);
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            for (int i = CommonConst.ICON_FROG; i <= CommonConst.ICON_EXCLAMATION; i++)
            {
                this.imageList1.Images.Add(Properties.Resources._16_kaeru);
            }
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Left;
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.Width = 300;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.treeView1);
            this.tabPage1.Controls.Add(this.groupBoxDownload);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Text = GlobalResource.GetString("我的课程");
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView1.ImageList = this.imageList1;
            this.treeView1.Name = "treeView1";
            this.treeView1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeView1_MouseDown);
            // 
            // groupBoxDownload
            // 
            this.groupBoxDownload.Controls.Add(this.progressBar1);
            this.groupBoxDownload.Controls.Add(this.button1);
            this.groupBoxDownload.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxDownload.Height = 90;
            this.groupBoxDownload.Name = "groupBoxDownload";
            this.groupBoxDownload.Visible = false;
            this.progressBar1.SetBounds(10, 22, 270, 23);
            this.progressBar1.Name = "progressBar1";
            this.button1.SetBounds(190, 55, 90, 25);
            this.button1.Name = "button1";
            this.button1.Text = GlobalResource.GetString("取消下载");
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.treeView2);
            this.tabPage2.Controls.Add(this.comboBox1);
            this.tabPage2.Controls.Add(this.btnBeeclassInfo);
            this.tabPage2.Controls.Add(this.btnCourse);
            this.tabPage2.Controls.Add(this.btnActivity);
            this.tabPage2.Controls.Add(this.comboBox3);
            this.tabPage2.Controls.Add(this.comboBox2);
            this.tabPage2.Controls.Add(this.btnStartBeeClass);
            this.tabPage2.Controls.Add(this.btnStartCloudDisk);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Text = GlobalResource.GetString("我的讲堂");
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.SetBounds(5, 5, 240, 21);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
            this.btnBeeclassInfo.SetBounds(250, 4, 38, 25);
            this.btnBeeclassInfo.Name = "btnBeeclassInfo";
            this.btnBeeclassInfo.Text = "ID";
            this.btnBeeclassInfo.Click += new System.EventHandler(this.btnNormeroInfo_Click);
            this.btnCourse.SetBounds(5, 32, 55, 25);
            this.btnCourse.Name = "btnCourse";
            this.btnCourse.Text = GlobalResource.GetString("课程");
            this.btnCourse.Click += new System.EventHandler(this.btnCourse_Click);
            this.btnActivity.SetBounds(62, 32, 55, 25);
            this.btnActivity.Name = "btnActivity";
            this.btnActivity.Text = GlobalResource.GetString("活动");
            this.btnActivity.Click += new System.EventHandler(this.btnActivity_Click);
            this.comboBox3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox3.SetBounds(120, 33, 85, 21);
            this.comboBox3.Name = "comboBox3";
            this.comboBox3.SelectedIndexChanged += new System.EventHandler(this.comboBox3_SelectedIndexChanged);
            this.comboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox2.SetBounds(208, 33, 80, 21);
            this.comboBox2.Name = "comboBox2";
            this.comboBox2.SelectedIndexChanged += new System.EventHandler(this.comboBox2_SelectedIndexChanged);
            this.btnStartBeeClass.SetBounds(5, 60, 140, 25);
            this.btnStartBeeClass.Name = "btnStartBeeClass";
            this.btnStartBeeClass.Text = GlobalResource.GetString("启动蜜小蜂讲堂");
            this.btnStartBeeClass.Click += new System.EventHandler(this.btnStartBeeClass_Click);
            this.btnStartCloudDisk.SetBounds(148, 60, 140, 25);
            this.btnStartCloudDisk.Name = "btnStartCloudDisk";
            this.btnStartCloudDisk.Text = GlobalResource.GetString("启动蜂堡云盘");
            this.btnStartCloudDisk.Click += new System.EventHandler(this.btnStartCloudDisk_Click);
            this.treeView2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.treeView2.SetBounds(0, 90, 292, 500);
            this.treeView2.ImageList = this.imageList1;
            this.treeView2.Name = "treeView2";
            this.treeView2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeView2_MouseDown);
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.treeView2_P3);
            this.tabPage3.Controls.Add(this.comboBox1_P3);
            this.tabPage3.Controls.Add(this.btnBeeclassInfo_P3);
            this.tabPage3.Controls.Add(this.btnCourse_P3);
            this.tabPage3.Controls.Add(this.btnActivity_P3);
            this.tabPage3.Controls.Add(this.comboBox3_P3);
            this.tabPage3.Controls.Add(this.comboBox2_P3);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Text = GlobalResource.GetString("平台课程");
            this.comboBox1_P3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1_P3.SetBounds(5, 5, 240, 21);
            this.comboBox1_P3.Name = "comboBox1_P3";
            this.comboBox1_P3.SelectedIndexChanged += new System.EventHandler(this.comboBox1_P3_SelectedIndexChanged);
            this.btnBeeclassInfo_P3.SetBounds(250, 4, 38, 25);
            this.btnBeeclassInfo_P3.Name = "btnBeeclassInfo_P3";
            this.btnBeeclassInfo_P3.Text = "ID";
            this.btnBeeclassInfo_P3.Click += new System.EventHandler(this.btnNormeroInfo_P3_Click);
            this.btnCourse_P3.SetBounds(5, 32, 55, 25);
            this.btnCourse_P3.Name = "btnCourse_P3";
            this.btnCourse_P3.Text = GlobalResource.GetString("课程");
            this.btnCourse_P3.Click += new System.EventHandler(this.btnCourse_P3_Click);
            this.btnActivity_P3.SetBounds(62, 32, 55, 25);
            this.btnActivity_P3.Name = "btnActivity_P3";
            this.btnActivity_P3.Text = GlobalResource.GetString("活动");
            this.btnActivity_P3.Click += new System.EventHandler(this.btnActivity_P3_Click);
            this.comboBox3_P3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox3_P3.SetBounds(120, 33, 85, 21);
            this.comboBox3_P3.Name = "comboBox3_P3";
            this.comboBox3_P3.SelectedIndexChanged += new System.EventHandler(this.comboBox3_P3_SelectedIndexChanged);
            this.comboBox2_P3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox2_P3.SetBounds(208, 33, 80, 21);
            this.comboBox2_P3.Name = "comboBox2_P3";
            this.comboBox2_P3.SelectedIndexChanged += new System.EventHandler(this.comboBox2_P3_SelectedIndexChanged);
            this.treeView2_P3.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.treeView2_P3.SetBounds(0, 60, 292, 530);
            this.treeView2_P3.ImageList = this.imageList1;
            this.treeView2_P3.Name = "treeView2_P3";
            this.treeView2_P3.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeView2_P3_MouseDown);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.axWindowsMediaPlayer1);
            this.panel1.Controls.Add(this.pdfViewer1);
            this.panel1.Controls.Add(this.flowLayoutPanel1);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Controls.Add(this.textBox1);
            this.panel1.Controls.Add(this.webBrowser1);
            this.panel1.Controls.Add(this.toolStrip1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Name = "panel1";
            this.axWindowsMediaPlayer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.axWindowsMediaPlayer1.Name = "axWindowsMediaPlayer1";
            this.axWindowsMediaPlayer1.MouseDownEvent += new AxWMPLib._WMPOCXEvents_MouseDownEventHandler(this.axWindowsMediaPlayer1_MouseDownEvent);
            this.axWindowsMediaPlayer1.DoubleClickEvent += new AxWMPLib._WMPOCXEvents_DoubleClickEventHandler(this.axWindowsMediaPlayer1_DoubleClickEvent);
            this.axWindowsMediaPlayer1.MediaError += new AxWMPLib._WMPOCXEvents_MediaErrorEventHandler(this.axWindowsMediaPlayer1_MediaError);
            this.pdfViewer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pdfViewer1.Name = "pdfViewer1";
            this.flowLayoutPanel1.AutoScroll = true;
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox1.Name = "pictureBox1";
            this.textBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.webBrowser1.Controls.Add(browser);
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.Name = "webBrowser1";
            browser.Dock = System.Windows.Forms.DockStyle.Fill;
            browser.AddressChanged += this.Browser_AddressChanged;
            browser.LoadingStateChanged += this.Browser_LoadingStateChanged;
            browser.DownloadHandler = new DownloadHandler(this);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripBtnBack,
            this.toolStripBtnForward,
            this.toolStripBtnNewWindow,
            this.toolStripBtnZoomin,
            this.toolStripBtnZoomout});
            this.toolStrip1.Name = "toolStrip1";
            this.toolStripBtnBack.Text = GlobalResource.GetString("后退");
            this.toolStripBtnBack.Click += new System.EventHandler(this.toolStripBtnBack_Click);
            this.toolStripBtnForward.Text = GlobalResource.GetString("前进");
            this.toolStripBtnForward.Click += new System.EventHandler(this.toolStripBtnForward_Click);
            this.toolStripBtnNewWindow.Text = GlobalResource.GetString("在系统浏览器中打开");
            this.toolStripBtnNewWindow.Click += new System.EventHandler(this.toolStripBtnNewWindow_Click);
            this.toolStripBtnZoomin.Text = GlobalResource.GetString("放大");
            this.toolStripBtnZoomin.Click += new System.EventHandler(this.toolStripBtnZoomin_Click);
            this.toolStripBtnZoomout.Text = GlobalResource.GetString("缩小");
            this.toolStripBtnZoomout.Click += new System.EventHandler(this.toolStripBtnZoomout_Click);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.lblProgress);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(220, 28);
            this.lblProgress.Location = new System.Drawing.Point(5, 4);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.Size = new System.Drawing.Size(400, 20);
            this.lblProgress.Text = GlobalResource.GetString("蜂堡课程平台");
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(1024, 700);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.toolStripMainWnd);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MainForm";
            this.Text = GlobalResource.GetString("蜂堡课程平台");
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
