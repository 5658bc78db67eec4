/*
 * Enlarged viewer for a thumbnail taken from a FlowLayoutPanel. The viewer keeps the position of
 * the current picture in the panel's control list, and the Previous and Next buttons move that
 * position by one and show that control's image.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CoursePlayer
{
    /// <summary>
    /// 放大显示缩略图列表中点击的图片，可切换到上一张、下一张
    /// </summary>
    public class ShowPicForm : Form
    {
        private readonly PictureBox pictureBox = new PictureBox();
        private readonly FlowLayoutPanel picPanel;
        private int index;

        public ShowPicForm(Image image, PictureBox clickedBox, FlowLayoutPanel panel)
        {
            picPanel = panel;
            // IndexOf returns -1 if clickedBox is not in the panel. Next then shows item 0, and
            // Previous does nothing.
            index = panel.Controls.IndexOf(clickedBox);
            pictureBox.Dock = DockStyle.Fill;
            pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            pictureBox.Image = image;
            Button btnPrevious = new Button { Text = GlobalResource.GetString("上一张"), Dock = DockStyle.Left, Width = 80 };
            btnPrevious.Click += (s, e) => ShowPicture(index - 1);
            Button btnNext = new Button { Text = GlobalResource.GetString("下一张"), Dock = DockStyle.Right, Width = 80 };
            btnNext.Click += (s, e) => ShowPicture(index + 1);
            Controls.AddRange(new Control[] { pictureBox, btnPrevious, btnNext });
            Text = GlobalResource.GetString("蜂堡课程平台");
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(900, 650);
        }

        private void ShowPicture(int newIndex)
        {
            // Out-of-range requests are ignored, so the buttons stop at the first and last picture
            // instead of wrapping around.
            if (newIndex < 0 || newIndex >= picPanel.Controls.Count)
            {
                return;
            }
            index = newIndex;
            // Each control in the panel must be a PictureBox for this cast to succeed.
            pictureBox.Image = ((PictureBox)picPanel.Controls[index]).Image;
        }
    }
}
