// Stand-in for CefSharp and CefSharp.WinForms (the Chromium browser control, not served here). It renders
// no page: it fetches the address it is told to load, shows that address, keeps the history for Back and
// Forward, raises the browser's events, and hands a response that is not a web page to its DownloadHandler:
// the download is written only where the handler continues it, and a file that can't be written ends it as
// interrupted.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CefSharp
{
    public interface IWebBrowser
    {
        void Load(string url);
    }

    public interface IBrowser
    {
    }

    public interface IFrame
    {
        bool IsMain { get; }
    }

    public interface IBeforeDownloadCallback
    {
        void Continue(string downloadPath, bool showDialog);
    }

    public interface IDownloadItemCallback : IDisposable
    {
    }

    public interface IDownloadHandler
    {
        bool CanDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, string url, string requestMethod);
        void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback);
        void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback);
    }

    public class DownloadItem
    {
        public string SuggestedFileName { get; set; }
        public string OriginalUrl { get; set; }
        public bool IsInProgress { get; set; }
        public bool IsComplete { get; set; }
        public bool IsInterrupted { get; set; }
        public int PercentComplete { get; set; }
    }

    public class AddressChangedEventArgs : EventArgs
    {
        public AddressChangedEventArgs(string address)
        {
            Address = address;
        }

        public string Address { get; }
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(IFrame frame)
        {
            Frame = frame;
        }

        public IFrame Frame { get; }
    }

    public static class WebBrowserExtensions
    {
        public static void Back(this IWebBrowser browser)
        {
            ((WinForms.ChromiumWebBrowser)browser).Go(-1);
        }

        public static void Forward(this IWebBrowser browser)
        {
            ((WinForms.ChromiumWebBrowser)browser).Go(1);
        }
    }
}

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser, IBrowser, IFrame, IBeforeDownloadCallback
    {
        private readonly List<string> history = new List<string>();
        private int current = -1;
        private string downloadPath;

        public ChromiumWebBrowser(string address)
        {
            BackColor = Color.White;
            if (!string.IsNullOrEmpty(address)) Load(address);
        }

        public event EventHandler<AddressChangedEventArgs> AddressChanged;
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public IDownloadHandler DownloadHandler { get; set; }

        public string Address { get; private set; } = "";

        /// <summary>
        /// Every FrameLoadEnd here reports the main frame; CefSharp raises it once per frame, with
        /// IsMain false for subframes.
        /// </summary>
        public bool IsMain => true;

        public void Load(string url)
        {
            history.RemoveRange(current + 1, history.Count - current - 1);
            history.Add(url);
            current = history.Count - 1;
            Navigate(url);
        }

        internal void Go(int step)
        {
            if (current + step < 0 || current + step >= history.Count) return;
            current += step;
            Navigate(history[current]);
        }

        private void Navigate(string url)
        {
            Address = url;
            Text = url;
            Invalidate();
            AddressChanged?.Invoke(this, new AddressChangedEventArgs(url));
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs());
            Task.Run(() => Fetch(url));
        }

        private void Fetch(string url)
        {
            try
            {
                WebRequest request = WebRequest.Create(url);
                using (WebResponse response = request.GetResponse())
                {
                    string type = response.ContentType ?? "";
                    // Any response whose Content-Type lacks "html" goes to the DownloadHandler, so
                    // images and plain text are offered as downloads here, where Chromium would
                    // show them in the page.
                    if (DownloadHandler != null && type.IndexOf("html", StringComparison.OrdinalIgnoreCase) == -1
                        && DownloadHandler.CanDownload(this, this, url, "GET"))
                    {
                        Download(url, response);
                    }
                }
            }
            catch (Exception)
            {
                // an address that does not answer shows an empty page, as a browser does
            }
            OnUiThread(() =>
            {
                LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs());
                FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs(this));
            });
        }

        private void Download(string url, WebResponse response)
        {
            DownloadItem item = new DownloadItem { OriginalUrl = url, SuggestedFileName = Path.GetFileName(new Uri(url).LocalPath) };
            downloadPath = null;
            OnUiThread(() => DownloadHandler.OnBeforeDownload(this, this, item, this));
            // Only a Continue made during OnBeforeDownload counts here, and a later one has no
            // effect, while CEF also accepts a callback run after OnBeforeDownload returns.
            if (downloadPath == null) return;   // not continued: the download is dropped
            long length = response.ContentLength, read = 0;
            byte[] buffer = new byte[8192];
            try
            {
                using (Stream body = response.GetResponseStream())
                using (FileStream file = File.Create(downloadPath))
                {
                    for (int n; (n = body.Read(buffer, 0, buffer.Length)) > 0;)
                    {
                        file.Write(buffer, 0, n);
                        read += n;
                        item.IsInProgress = true;
                        item.PercentComplete = length > 0 ? (int)(read * 100 / length) : 0;
                        DownloadHandler.OnDownloadUpdated(this, this, item, new Callback());
                    }
                }
            }
            catch (Exception)
            {
                item.IsInProgress = false;
                item.IsInterrupted = true;
                DownloadHandler.OnDownloadUpdated(this, this, item, new Callback());
                return;
            }
            item.IsInProgress = false;
            item.IsComplete = true;
            item.PercentComplete = 100;
            DownloadHandler.OnDownloadUpdated(this, this, item, new Callback());
        }

        /// <summary>
        /// showDialog is ignored here, so no Save As dialog opens, whereas CefSharp shows one when
        /// it is true.
        /// </summary>
        public void Continue(string downloadPath, bool showDialog)
        {
            this.downloadPath = downloadPath;
        }

        private void OnUiThread(Action action)
        {
            if (IsHandleCreated) Invoke(action);
            else action();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, Address, Font, ClientRectangle, ForeColor, TextFormatFlags.WordBreak);
        }

        private class Callback : IDownloadItemCallback
        {
            public void Dispose()
            {
            }
        }
    }
}
