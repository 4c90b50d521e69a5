using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using DalleTra.Data;

namespace DalleTra.Views
{
    /// <summary>
    /// The pending-jobs list the dashboard shortcut opens: record a job, add a progress note,
    /// complete a job, and (administrators only) delete one with a reason. The list is reloaded
    /// and the changed callback runs after each action, so the dashboard counter follows.
    /// </summary>
    public class PendingJobsForm : Form
    {
        private readonly Action _changed;
        private readonly DataGridView _jobs = new()
        {
            Location = new Point(20, 60),
            Size = new Size(940, 270),
            Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
            ReadOnly = true,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            MultiSelect = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            RowHeadersVisible = false,
            BackgroundColor = Color.White,
            BorderStyle = BorderStyle.FixedSingle
        };
        // The selected job's description and every note in full; a grid row shows one line.
        private readonly TextBox _details = new()
        {
            Location = new Point(20, 340),
            Size = new Size(940, 120),
            Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
            Multiline = true,
            ReadOnly = true,
            ScrollBars = ScrollBars.Vertical,
            BackColor = Color.White
        };

        public PendingJobsForm(Action changed)
        {
            _changed = changed;
            Text = "Pending Jobs";
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(1000, 580);
            MinimumSize = new Size(700, 400);
            BackColor = Color.White;
            Font = new Font("Segoe UI", 9);
            ShowIcon = false;
            ShowInTaskbar = false;
            _jobs.SelectionChanged += (_, _) => _details.Text =
                _jobs.SelectedRows.Count == 1 && _jobs.SelectedRows[0].DataBoundItem is DataRowView view
                    ? view.Row["Description"] + Environment.NewLine + Environment.NewLine + "Notes:"
                      + Environment.NewLine + view.Row["Notes"]
                    : "";

            Controls.Add(new Label
            {
                Text = "Pending Jobs",
                Font = new Font("Segoe UI", 15, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(20, 18)
            });
            Controls.Add(_jobs);
            Controls.Add(_details);

            int x = 20;
            Button AddButton(string text, Action click)
            {
                var button = new Button
                {
                    Text = text,
                    Location = new Point(x, 475),
                    Size = new Size(120, 35),
                    Anchor = AnchorStyles.Left | AnchorStyles.Bottom
                };
                button.Click += (_, _) => click();
                Controls.Add(button);
                x += 130;
                return button;
            }

            AddButton("Record Job", RecordJob);
            AddButton("Add Note", AddNote);
            AddButton("Complete", CompleteJob);
            // DeletePendingJob refuses anyone but an administrator, so only they get the button.
            AddButton("Delete", DeleteJob).Visible = UserSession.IsAdmin;
            var close = AddButton("Close", Close);
            close.Location = new Point(840, 475);
            close.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;

            // Loaded once the grid is on screen: columns bound before that are generated again, and
            // the columns removed and headers set here would come back.
            Load += (_, _) => LoadJobs();
        }

        private void LoadJobs()
        {
            try
            {
                DataTable jobs = DatabaseHelper.GetPendingJobs();
                jobs.Columns.Add("Notes", typeof(string));
                foreach (DataRow row in jobs.Rows)
                {
                    row["Notes"] = FormatNotes(Convert.ToString(row["NotesJson"]) ?? "[]");
                }

                _jobs.DataSource = jobs;
                _jobs.Columns["Notes"].FillWeight = 250;
                // Id and NotesJson stay in the rows for the actions; their grid columns are
                // removed rather than hidden, because Mono fills the width again only on removal.
                _jobs.Columns.Remove("Id");
                _jobs.Columns.Remove("NotesJson");
                _jobs.Columns["CreatedAt"].HeaderText = "Recorded At";
                _jobs.Columns["RecordedBy"].HeaderText = "Recorded By";
                // With no row selected after a reload, the actions ask for a selection instead of
                // acting on a stale row.
                _jobs.ClearSelection();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Unable to load pending jobs.\n\n" + ex.Message, "Pending Jobs",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// One line per progress note, oldest first: local time, who wrote it, and the text.
        /// AddPendingJobNote stores each note with its time in UTC.
        /// </summary>
        private static string FormatNotes(string notesJson)
        {
            using var notes = JsonDocument.Parse(notesJson);
            return string.Join(Environment.NewLine, notes.RootElement.EnumerateArray().Select(note =>
                DateTime.Parse(note.GetProperty("AtUtc").GetString()!, CultureInfo.InvariantCulture,
                    DateTimeStyles.RoundtripKind).ToLocalTime().ToString("g")
                + " " + note.GetProperty("Employee").GetString()
                + ": " + note.GetProperty("Text").GetString()));
        }

        private void Reload()
        {
            LoadJobs();
            _changed();
        }

        private int SelectedJobId()
        {
            if (_jobs.SelectedRows.Count == 1 && _jobs.SelectedRows[0].DataBoundItem is DataRowView view)
            {
                return Convert.ToInt32(view.Row["Id"]);
            }
            MessageBox.Show(this, "Select a pending job first.", "Pending Jobs",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            return 0;
        }

        private void RecordJob()
        {
            var title = new TextBox { MaxLength = 200 };
            var description = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, MaxLength = 10000 };
            var priority = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            priority.Items.AddRange(new object[] { "High", "Normal", "Low" });
            priority.SelectedItem = "Normal";
            ShowEntryDialog("Record Pending Job", "Record Job",
                () => DatabaseHelper.RecordPendingJob(title.Text, description.Text, Convert.ToString(priority.SelectedItem) ?? ""),
                ("Title", title), ("Description", description), ("Priority", priority));
        }

        private void AddNote()
        {
            int jobId = SelectedJobId();
            if (jobId == 0) return;
            var note = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, MaxLength = 10000 };
            ShowEntryDialog("Add Progress Note", "Add Note",
                () => DatabaseHelper.AddPendingJobNote(jobId, note.Text), ("Progress note", note));
        }

        private void CompleteJob()
        {
            int jobId = SelectedJobId();
            if (jobId == 0) return;
            if (MessageBox.Show(this, "Mark this job as completed? It leaves the list together with its notes.",
                    "Complete Pending Job", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }
            try
            {
                DatabaseHelper.CompletePendingJob(jobId);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Pending Jobs", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            Reload();
        }

        private void DeleteJob()
        {
            int jobId = SelectedJobId();
            if (jobId == 0) return;
            var reason = new TextBox { Multiline = true, MaxLength = 500 };
            ShowEntryDialog("Delete Pending Job", "Delete Job",
                () => DatabaseHelper.DeletePendingJob(jobId, reason.Text), ("Reason for deleting (required)", reason));
        }

        /// <summary>
        /// A small dialog of captioned fields. The data call runs on the button; when it refuses,
        /// its message is shown and the dialog stays open with what was typed.
        /// </summary>
        private void ShowEntryDialog(string title, string buttonText, Action save,
            params (string Caption, Control Input)[] fields)
        {
            using var dialog = new Form
            {
                Text = title, StartPosition = FormStartPosition.CenterParent,
                FormBorderStyle = FormBorderStyle.FixedDialog, ShowIcon = false, MaximizeBox = false,
                MinimizeBox = false, ShowInTaskbar = false, Font = Font, BackColor = Color.White
            };
            int y = 15;
            foreach (var (caption, input) in fields)
            {
                dialog.Controls.Add(new Label { Text = caption, Location = new Point(15, y), AutoSize = true });
                input.SetBounds(15, y + 22, 450, input is TextBox { Multiline: true } ? 90 : 25);
                dialog.Controls.Add(input);
                y += input.Height + 32;
            }
            var ok = new Button { Text = buttonText, Location = new Point(235, y), Size = new Size(110, 32) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(355, y), Size = new Size(110, 32) };
            ok.Click += (_, _) =>
            {
                try
                {
                    save();
                    dialog.DialogResult = DialogResult.OK;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(dialog, ex.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            };
            dialog.Controls.Add(ok);
            dialog.Controls.Add(cancel);
            dialog.CancelButton = cancel;
            dialog.ClientSize = new Size(480, y + 47);
            // The list is reloaded even after Cancel, since a refusal may mean the job is gone.
            dialog.ShowDialog(this);
            Reload();
        }
    }
}
