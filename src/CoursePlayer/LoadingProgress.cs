using System.Drawing;
using System.Windows.Forms;

namespace CoursePlayer
{
    /// <summary>
    /// “请稍候”提示框
    /// </summary>
    public class LoadingProgress : Form
    {
        private readonly Label lblMessage = new Label();

        public LoadingProgress() : this(GlobalResource.GetString("正在加载，请稍候..."))
        {
        }

        public LoadingProgress(string message)
        {
            lblMessage.Dock = DockStyle.Fill;
            lblMessage.TextAlign = ContentAlignment.MiddleCenter;
            lblMessage.Text = message;
            Controls.Add(lblMessage);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            ControlBox = false;
            BackColor = Color.White;
            ClientSize = new Size(240, 60);
        }
    }
}
