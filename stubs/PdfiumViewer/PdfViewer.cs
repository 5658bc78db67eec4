// Stand-in for PdfiumViewer (a PDF renderer over the native pdfium library, not served here). It renders
// no pages: the viewer shows the opened file and its page count, and its own Save and Print buttons
// do their work on the whole document. iTextSharp reads the file.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using iTextSharp.text.pdf;

namespace PdfiumViewer
{
    public class PdfDocument : IDisposable
    {
        private FileStream stream;

        private PdfDocument(string path, int pageCount)
        {
            FileName = path;
            PageCount = pageCount;
            stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public string FileName { get; }

        public int PageCount { get; }

        // Refuses a file that is not a PDF, as pdfium does.
        public static PdfDocument Load(IWin32Window owner, string path)
        {
            PdfReader reader = new PdfReader(File.ReadAllBytes(path));
            try
            {
                return new PdfDocument(path, reader.NumberOfPages);
            }
            finally
            {
                reader.Close();
            }
        }

        public void Dispose()
        {
            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }
        }
    }

    public class PdfViewer : UserControl
    {
        private readonly ToolStripButton saveButton = new ToolStripButton("Save");
        private readonly ToolStripButton printButton = new ToolStripButton("Print");
        private readonly Label page = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, BackColor = Color.White };
        private PdfDocument document;

        public PdfViewer()
        {
            ToolStrip toolStrip = new ToolStrip();
            toolStrip.Items.Add(saveButton);
            toolStrip.Items.Add(printButton);
            saveButton.Click += SaveButton_Click;
            printButton.Click += PrintButton_Click;
            Controls.Add(page);
            Controls.Add(toolStrip);
        }

        public PdfDocument Document
        {
            get { return document; }
            set
            {
                document = value;
                page.Text = value == null ? "" : Path.GetFileName(value.FileName) + "\n" + value.PageCount + " page(s)";
            }
        }

        public void RefreshButtonStatus(bool enableSave, bool enablePrint)
        {
            saveButton.Visible = enableSave;
            printButton.Visible = enablePrint;
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            if (document == null) return;
            SaveFileDialog dialog = new SaveFileDialog { Filter = "PDF (*.pdf)|*.pdf", FileName = "document.pdf" };
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                File.Copy(document.FileName, dialog.FileName, true);
            }
        }

        private void PrintButton_Click(object sender, EventArgs e)
        {
            if (document == null) return;
            // Only the dialog is shown here and nothing is printed, whereas PdfiumViewer's print
            // button sends the document to the printer.
            new PrintDialog { AllowSomePages = true }.ShowDialog(this);
        }
    }
}
