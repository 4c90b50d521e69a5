/*
 * Builds a fixed dialog from parallel caption and secret arrays: one label and text box per
 * caption, stacked 70 pixels apart on a white card, followed by the action and Cancel buttons.
 * Apply passes all field texts, in caption order, to the supplied action. Success sets OK and
 * closes the dialog, while an exception is shown as a warning and the dialog stays open. AddButton
 * lets a caller place more buttons on the card, which makes the card and the window taller when a
 * button falls below them. Enter runs the action and Escape cancels.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DalleTra
{
    /// <summary>
    /// A first-run setup step: a title, a short description, labelled fields and one action. The
    /// action gets the field values; when it throws, its message is shown and the dialog stays
    /// open, so the step can be retried. OK is returned only after the action succeeded.
    /// </summary>
    public class SetupForm : Form
    {
        /// <summary>
        /// Kept in caption order, so values[i] in the action is always the text of captions[i].
        /// </summary>
        private readonly TextBox[] _fields;
        private readonly Action<string[]> _apply;
        private readonly Button _btnApply;
        private readonly Panel _card;

        /// <summary>
        /// secret is indexed once per caption, so it must have at least as many entries as
        /// captions.
        /// </summary>
        public SetupForm(string title, string description, string[] captions, bool[] secret,
            string actionText, Action<string[]> apply)
        {
            _apply = apply;
            Text = "DalleTra";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            BackColor = Color.FromArgb(244, 247, 250);
            Font = new Font("Segoe UI", 9F);

            _card = new Panel { BackColor = Color.White, Location = new Point(35, 30) };
            _card.Controls.Add(new Label
            {
                Text = title,
                Font = new Font("Segoe UI", 16F, FontStyle.Bold),
                ForeColor = Color.FromArgb(24, 69, 90),
                TextAlign = ContentAlignment.MiddleCenter,
                Location = new Point(25, 20),
                Size = new Size(400, 40)
            });
            _card.Controls.Add(new Label
            {
                Text = description,
                Font = new Font("Segoe UI", 9.5F),
                ForeColor = Color.FromArgb(95, 105, 115),
                TextAlign = ContentAlignment.TopCenter,
                Location = new Point(35, 65),
                Size = new Size(380, 60)
            });

            // Running layout offset. With two captions the fields sit at 130 and 200 and y ends at
            // 270, so the buttons go at 275, the card becomes 450 by 335 and the client area 520
            // by 395.
            int y = 130;
            _fields = captions.Select((caption, index) =>
            {
                _card.Controls.Add(new Label
                {
                    Text = caption,
                    Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                    ForeColor = Color.FromArgb(55, 65, 75),
                    AutoSize = true,
                    Location = new Point(45, y)
                });
                var box = new TextBox
                {
                    Font = new Font("Segoe UI", 11F),
                    UseSystemPasswordChar = secret[index],
                    Location = new Point(45, y + 23),
                    Size = new Size(360, 32)
                };
                _card.Controls.Add(box);
                y += 70;
                return box;
            }).ToArray();

            _btnApply = AddButton(actionText, Color.Teal, 45, y + 5, 225);
            _btnApply.Click += (_, _) => Apply();
            var btnCancel = AddButton("Cancel", Color.FromArgb(90, 100, 110), 280, y + 5, 125);
            // Cancel closes the dialog with Cancel without running the action.
            btnCancel.DialogResult = DialogResult.Cancel;

            _card.Size = new Size(450, y + 65);
            ClientSize = new Size(520, y + 125);
            Controls.Add(_card);
            AcceptButton = _btnApply;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// Adds a flat button to the card below the fields; the caller wires its Click. The card
        /// and the window grow to hold a button below the others.
        /// </summary>
        public Button AddButton(string text, Color color, int x, int y, int width)
        {
            var button = MainForm.CreateFlatButton(text, color, new Size(width, 40));
            button.Location = new Point(x, y);
            _card.Controls.Add(button);
            // The card grows only when a button would reach below it. On the two-field card above
            // (height 335), a button at y 325 needs 385, so the card becomes 385 high and the
            // client area 445.
            if (y + 60 > _card.Height)
            {
                _card.Height = y + 60;
                ClientSize = new Size(ClientSize.Width, y + 120);
            }
            return button;
        }

        private void Apply()
        {
            try
            {
                // Disabled while the action runs, including any dialog it shows, so Enter or a
                // second click cannot start it again.
                _btnApply.Enabled = false;
                Cursor = Cursors.WaitCursor;
                _apply(_fields.Select(field => field.Text).ToArray());
                // Reached only when the action returned without throwing.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                Cursor = Cursors.Default;
                // Re-enabled on both outcomes so a failed step can be retried.
                _btnApply.Enabled = true;
            }
        }
    }
}
