/*
 * Shows a small borderless white window with a bold message at the top, a marquee progress bar in
 * the middle and a "Please wait..." line at the bottom. InitializeComponent runs first and sets an
 * 800x450 client size, which the constructor then replaces.
 */
using System.ComponentModel;

namespace DalleTra
{
    public class LoadingForm : Form
    {
        private readonly Label lblLoadingMessage;
        private readonly ProgressBar progressLoading;
        private IContainer components;

        public LoadingForm(string message = "Loading...")
        {
            InitializeComponent();

            // Configure form appearance
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            // With no border the whole 320x145 is client area; this assignment overrides the size
            // set in InitializeComponent.
            Size = new Size(320, 145);
            BackColor = Color.White;

            Padding = new Padding(1);

            // Create loading message label
            lblLoadingMessage = new Label
            {
                Text = message,
                Dock = DockStyle.Top,
                Height = 65,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font("Segoe UI", 11F, FontStyle.Bold),
                ForeColor = Color.FromArgb(24, 69, 90)
            };

            // Create progress bar with animation
            progressLoading = new ProgressBar
            {
                Style = ProgressBarStyle.Marquee,
                MarqueeAnimationSpeed = 25,
                Width = 250,
                Height = 16,
                Left = 35,
                Top = 75
            };

            // Add subtitle
            var lblSubtitle = new Label
            {
                Text = "Please wait...",
                Dock = DockStyle.Bottom,
                Height = 40,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font("Segoe UI", 9F),
                ForeColor = Color.Gray
            };

            // Add controls
            Controls.Add(lblLoadingMessage);
            // The bar is not docked but placed absolutely. Left 35 centres its 250-pixel width in
            // the 320-pixel form ((320 - 250) / 2), and Top 75 puts it just below the 65-pixel
            // label.
            Controls.Add(progressLoading);
            Controls.Add(lblSubtitle);
        }

        /// <summary>
        /// components holds only the container made in InitializeComponent; base.Dispose disposes
        /// the child controls added to Controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();

            // LoadingForm
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 450);
            Text = "LoadingForm";
        }
    }
}
