/*
 * Shows an always-on-top popup without a taskbar entry in the lower right of the primary screen's
 * working area. It paints itself with a vertical gradient, a bold title and the text. A caller
 * creates it, may set its size, colors and WaitTime, and then calls Notify, which places and shows
 * it and starts a timer that closes it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace QBWebConnector
{
    /// <summary>
    /// A popup in the lower right corner of the screen with a title and a text; it closes by
    /// itself after WaitTime milliseconds.
    /// </summary>
    public class Notification : Form
    {
        public enum BackgroundStyles { VerticalGradient }
        public enum ClockStates { None }

        private readonly string title;
        private readonly string text;
        /// <summary>
        /// A Windows Forms timer, so its Tick, and the Close it calls, run on the UI thread.
        /// </summary>
        private readonly Timer timer = new Timer();

        public Font TitleFont = new Font("Tahoma", 8F, FontStyle.Bold);
        public int WaitTime = 5000;
        public BackgroundStyles BackgroundStyle = BackgroundStyles.VerticalGradient;
        public ClockStates ClockState = ClockStates.None;
        public Color GradientColor = SystemColors.Highlight;
        public Color TitleColor = Color.Black;
        public Color TextColor = Color.Black;

        public Notification(string title, string text)
        {
            this.title = title;
            this.text = text;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            Text = "";
            ControlBox = false;
            // With user painting and double buffering, OnPaint draws the whole surface off-screen
            // first, which avoids flicker.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
            // The timer is stopped before closing so it cannot tick again for a closed form.
            timer.Tick += (s, e) => { timer.Stop(); Close(); };
        }

        public void SetDimensions(int width, int height)
        {
            Size = new Size(width, height);
        }

        /// <summary>
        /// Shows the popup and starts its countdown.
        /// </summary>
        public void Notify()
        {
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            // Uses the current Width and Height, so SetDimensions must come before Notify; the
            // form sits 4 pixels in from the right and bottom of the working area.
            Location = new Point(area.Right - Width - 4, area.Bottom - Height - 4);
            Show();
            // Timer.Interval rejects values below 1, so a WaitTime of 0 or less closes the popup
            // after about 1 ms.
            timer.Interval = Math.Max(1, WaitTime);
            timer.Start();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle r = ClientRectangle;
            // A gradient brush cannot be made for an empty rectangle, so a zero-size form skips
            // the background.
            if (r.Width > 0 && r.Height > 0)
            {
                using (LinearGradientBrush brush = new LinearGradientBrush(r, BackColor, GradientColor, LinearGradientMode.Vertical))
                    e.Graphics.FillRectangle(brush, r);
            }
            using (Brush titleBrush = new SolidBrush(TitleColor))
            using (Brush textBrush = new SolidBrush(TextColor))
            {
                e.Graphics.DrawString(title, TitleFont, titleBrush, new RectangleF(4, 4, r.Width - 8, 20));
                e.Graphics.DrawString(text, Font, textBrush, new RectangleF(4, 28, r.Width - 8, r.Height - 32));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
