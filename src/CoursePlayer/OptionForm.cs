/*
 * A modal options dialog that chooses how web pages open. On construction it reads the
 * "UrlOpenMethod" value from the current user's registry key named by CommonConst.REGISTRY_KEY and
 * checks the matching radio button. OK writes the choice back and closes the dialog. Cancel closes
 * it without writing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace CoursePlayer
{
    /// <summary>
    /// 选项：网页的打开方式（课件播放窗口或系统默认浏览器）
    /// </summary>
    public class OptionForm : Form
    {
        /// <summary>
        /// These fixed English strings are what is stored in the registry, so the stored value does
        /// not depend on the UI language chosen through GlobalResource.
        /// </summary>
        private const string PLAYER_WINDOW = "Courseware Player Window";
        private const string SYSTEM_BROWSER = "System Default Browser";

        private readonly RadioButton rbPlayerWindow = new RadioButton();
        private readonly RadioButton rbSystemBrowser = new RadioButton();

        public OptionForm()
        {
            GroupBox groupBox = new GroupBox { Text = GlobalResource.GetString("网页打开方式"), Location = new Point(15, 10), Size = new Size(300, 80) };
            rbPlayerWindow.SetBounds(15, 22, 270, 22);
            rbPlayerWindow.Text = GlobalResource.GetString("在课件播放窗口打开网页");
            rbSystemBrowser.SetBounds(15, 48, 270, 22);
            rbSystemBrowser.Text = GlobalResource.GetString("在系统默认浏览器打开网页");
            groupBox.Controls.AddRange(new Control[] { rbPlayerWindow, rbSystemBrowser });
            Button btnOK = new Button { Text = GlobalResource.GetString("确定"), Location = new Point(150, 100), Size = new Size(75, 25) };
            btnOK.Click += btnOK_Click;
            // Cancel carries DialogResult.Cancel, so it closes the modal dialog directly. OK has
            // no DialogResult, so its click handler can write the registry first and then set the
            // result itself.
            Button btnCancel = new Button { Text = GlobalResource.GetString("取消"), Location = new Point(235, 100), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { groupBox, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            Text = GlobalResource.GetString("选项");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(330, 140);

            string urlOpenMethod = null;
            // OpenSubKey returns null when the key has never been created, for example before the
            // first save. In that case urlOpenMethod stays null.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(CommonConst.REGISTRY_KEY))
            {
                if (key != null)
                {
                    urlOpenMethod = (string)key.GetValue("UrlOpenMethod");
                }
            }
            // Only the exact SYSTEM_BROWSER text selects the system browser. A missing value or
            // any other text selects the player window, so exactly one button is always checked.
            rbSystemBrowser.Checked = urlOpenMethod == SYSTEM_BROWSER;
            rbPlayerWindow.Checked = !rbSystemBrowser.Checked;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // CreateSubKey opens the key or creates it, so the first save works even when no key
            // exists yet.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(CommonConst.REGISTRY_KEY))
            {
                key.SetValue("UrlOpenMethod", rbPlayerWindow.Checked ? PLAYER_WINDOW : SYSTEM_BROWSER);
            }
            // Setting DialogResult on a modal form closes it, and ShowDialog then returns OK.
            DialogResult = DialogResult.OK;
        }
    }
}
