// Stand-in for the Windows Media Player ActiveX control (AxWMPLib and WMPLib, COM interop), which
// exists only on Windows. It renders no video: it shows which file it was given and its play state,
// and raises MediaError when that file can't be opened.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using WMPLib;

namespace WMPLib
{
    /// <summary>
    /// The real WMPPlayState also has states such as buffering, media ended and ready. This stub
    /// has only these four, with the same values 0 to 3.
    /// </summary>
    public enum WMPPlayState
    {
        wmppsUndefined,
        wmppsStopped,
        wmppsPaused,
        wmppsPlaying
    }
}

namespace AxWMPLib
{
    public class _WMPOCXEvents_MouseDownEvent
    {
        public short nButton;

        public _WMPOCXEvents_MouseDownEvent(short button)
        {
            nButton = button;
        }
    }

    public class _WMPOCXEvents_DoubleClickEvent
    {
        public short nButton;

        public _WMPOCXEvents_DoubleClickEvent(short button)
        {
            nButton = button;
        }
    }

    public class _WMPOCXEvents_MediaErrorEvent
    {
        public object pMediaObject;

        public _WMPOCXEvents_MediaErrorEvent(object mediaObject)
        {
            pMediaObject = mediaObject;
        }
    }

    public delegate void _WMPOCXEvents_MouseDownEventHandler(object sender, _WMPOCXEvents_MouseDownEvent e);
    public delegate void _WMPOCXEvents_DoubleClickEventHandler(object sender, _WMPOCXEvents_DoubleClickEvent e);
    public delegate void _WMPOCXEvents_MediaErrorEventHandler(object sender, _WMPOCXEvents_MediaErrorEvent e);

    public class PlayerControls
    {
        private readonly AxWindowsMediaPlayer player;

        internal PlayerControls(AxWindowsMediaPlayer player)
        {
            this.player = player;
        }

        public void play()
        {
            if (player.URL != "") player.SetState(WMPPlayState.wmppsPlaying);
        }

        public void pause()
        {
            if (player.playState == WMPPlayState.wmppsPlaying) player.SetState(WMPPlayState.wmppsPaused);
        }

        public void stop()
        {
            player.SetState(WMPPlayState.wmppsStopped);
        }
    }

    public class AxWindowsMediaPlayer : Control
    {
        private string url = "";

        public AxWindowsMediaPlayer()
        {
            Ctlcontrols = new PlayerControls(this);
            BackColor = Color.Black;
            ForeColor = Color.White;
        }

        public event _WMPOCXEvents_MouseDownEventHandler MouseDownEvent;
        public event _WMPOCXEvents_DoubleClickEventHandler DoubleClickEvent;
        public event _WMPOCXEvents_MediaErrorEventHandler MediaError;

        public PlayerControls Ctlcontrols { get; }

        public WMPPlayState playState { get; private set; } = WMPPlayState.wmppsUndefined;

        // Setting a file starts it, as the control does; a file that can't be opened raises MediaError.
        public string URL
        {
            get { return url; }
            set
            {
                url = value ?? "";
                if (url == "")
                {
                    SetState(WMPPlayState.wmppsStopped);
                    return;
                }
                try
                {
                    // Here only a local path that can be opened counts. A web address raises
                    // MediaError, whereas the real control would try to stream it.
                    using (File.OpenRead(url)) { }
                    // The state is only marked as playing. Nothing advances, so the stub never
                    // moves on its own to the ended or stopped state that the real control reaches
                    // when a file finishes.
                    SetState(WMPPlayState.wmppsPlaying);
                }
                catch (Exception)
                {
                    SetState(WMPPlayState.wmppsStopped);
                    MediaError?.Invoke(this, new _WMPOCXEvents_MediaErrorEvent(url));
                }
            }
        }

        internal void SetState(WMPPlayState state)
        {
            playState = state;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, Path.GetFileName(url) + "\n" + playState, Font, ClientRectangle, ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            MouseDownEvent?.Invoke(this, new _WMPOCXEvents_MouseDownEvent(ButtonNumber(e.Button)));
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            DoubleClickEvent?.Invoke(this, new _WMPOCXEvents_DoubleClickEvent(ButtonNumber(e.Button)));
        }

        private static short ButtonNumber(MouseButtons button)
        {
            return (short)(button == MouseButtons.Left ? 1 : button == MouseButtons.Right ? 2 : 4);
        }
    }
}
