using System;
using System.Drawing;
using System.Windows.Forms;

namespace CoursePlayer
{
    /// <summary>
    /// 关闭主窗口时选择：取消、最小化到系统托盘或退出程序
    /// </summary>
    public class CloseOptionForm : Form
    {
        public bool bCancel = true;
        public bool bMinimumToTray = false;

        private readonly RadioButton rbMinimumToTray = new RadioButton();
        private readonly RadioButton rbExit = new RadioButton();

        public CloseOptionForm()
        {
            Label lblTip = new Label { AutoSize = true, Location = new Point(20, 15), Text = GlobalResource.GetString("关闭主窗口时：") };
            rbMinimumToTray.SetBounds(30, 40, 250, 22);
            rbMinimumToTray.Text = GlobalResource.GetString("最小化到系统托盘");
            rbMinimumToTray.Checked = true;
            rbExit.SetBounds(30, 65, 250, 22);
            rbExit.Text = GlobalResource.GetString("退出程序");
            Button btnOK = new Button { Text = GlobalResource.GetString("确定"), Location = new Point(110, 100), Size = new Size(75, 25) };
            btnOK.Click += btnOK_Click;
            Button btnCancel = new Button { Text = GlobalResource.GetString("取消"), Location = new Point(195, 100), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { lblTip, rbMinimumToTray, rbExit, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            Text = GlobalResource.GetString("提示");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(290, 140);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            bCancel = false;
            bMinimumToTray = rbMinimumToTray.Checked;
            DialogResult = DialogResult.OK;
        }
    }
}
