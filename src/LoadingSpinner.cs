/*
 * Draws a 270-degree blue arc that turns 15 degrees every 50 ms, a full turn every 1.2 seconds.
 * The WinForms timer runs only while the control is visible.
 */
using System.Drawing.Drawing2D;

namespace DalleTra
{
    public class LoadingSpinner : Control
    {
        private readonly System.Windows.Forms.Timer animationTimer;
        private int rotationAngle;

        public LoadingSpinner()
        {
            Size = new Size(60, 60);
            // Double buffering keeps the repaint triggered every 50 ms from flickering.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer, true);

            animationTimer = new System.Windows.Forms.Timer { Interval = 50 };
            animationTimer.Tick += (s, e) =>
            {
                // The modulo keeps the angle within 0 to 345, advancing in 24 steps per turn.
                rotationAngle = (rotationAngle + 15) % 360;
                Invalidate();
            };

            // Start only when visible so a dashboard-owned spinner does not keep
            // a background timer alive after its screen has been closed.
            VisibleChanged += (s, e) =>
            {
                if (Visible) animationTimer.Start();
                else animationTimer.Stop();
            };
            // Covers a control that was already visible before its handle existed.
            HandleCreated += (s, e) =>
            {
                if (Visible) animationTimer.Start();
            };
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            // A 60x60 control gives a 48-pixel circle at (6,6), leaving room for the 5-pixel pen
            // and its round caps.
            int diameter = Math.Min(Width, Height) - 12;
            var rect = new Rectangle((Width - diameter) / 2, (Height - diameter) / 2, diameter, diameter);
            using var pen = new Pen(Color.RoyalBlue, 5);
            pen.StartCap = LineCap.Round;
            pen.EndCap = LineCap.Round;
            // The arc starts at the current angle and sweeps 270 degrees, leaving a 90-degree gap
            // that shows the rotation.
            e.Graphics.DrawArc(pen, rect, rotationAngle, 270);
        }

        protected override void Dispose(bool disposing)
        {
            // The timer is not in a components container, so it is disposed here explicitly.
            if (disposing) animationTimer.Dispose();
            base.Dispose(disposing);
        }
    }
}
