/*
 * A fixed-size dialog that shows a course name and number as labels. When a URL is given, the
 * dialog also renders that URL as a QR code picture.
 */
using System.Drawing;
using System.Windows.Forms;
using ZXing;
using ZXing.Common;

namespace CoursePlayer
{
    /// <summary>
    /// 课程信息：课程名、课程编号和课程网址的二维码
    /// </summary>
    public class NormeroInfo : Form
    {
        public NormeroInfo(string courseName, string courseNum, string url)
        {
            Label lblName = new Label { AutoSize = true, Location = new Point(20, 15), Text = GlobalResource.GetString("课程名称：") + courseName };
            Label lblNum = new Label { AutoSize = true, Location = new Point(20, 40), Text = GlobalResource.GetString("课程编号：") + courseNum };
            PictureBox pbQRCode = new PictureBox { Location = new Point(20, 70), Size = new Size(240, 240), SizeMode = PictureBoxSizeMode.Zoom };
            // A null or empty URL leaves the picture box without an image instead of encoding
            // nothing.
            if (!string.IsNullOrEmpty(url))
            {
                BarcodeWriter writer = new BarcodeWriter
                {
                    Format = BarcodeFormat.QR_CODE,
                    Options = new EncodingOptions { Width = 220, Height = 220 }
                };
                pbQRCode.Image = writer.Write(url);
            }
            Controls.AddRange(new Control[] { lblName, lblNum, pbQRCode });
            Text = GlobalResource.GetString("课程信息");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            // The box spans y = 70 to 70 + 240 = 310, which leaves a 20-pixel margin inside the
            // 330-pixel client height.
            ClientSize = new Size(280, 330);
        }
    }
}
