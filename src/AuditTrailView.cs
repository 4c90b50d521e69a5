/*
 * Every change to what the list shows goes through ShowPage: Search, Clear, Previous, Next and the
 * form's first Load. ShowPage reads the filter controls, asks DatabaseHelper how many entries
 * match, keeps the requested page within the page count, binds that page to the grid and updates
 * the pager. The user, module and action lists are filled once on Load, before the first page is
 * shown. The three read-only boxes show the current grid row's Details, OldValues and NewValues,
 * and are refreshed when the selection changes and after each page loads.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DalleTra.Data;

namespace DalleTra
{
    /// <summary>
    /// The audit trail for administrators: entries newest first, a page at a time, filtered by
    /// dates, user, module and action, with the details and old and new values of the selected
    /// entry below the list.
    /// </summary>
    public class AuditTrailView : Form
    {
        private const int PageSize = 100;
        /// <summary>
        /// Item 0 of each filter list; Filter checks the index rather than this text, so the text
        /// is only a label.
        /// </summary>
        private const string AllValues = "All";

        private readonly DateTimePicker dtpFrom;
        private readonly DateTimePicker dtpTo;
        private readonly ComboBox cmbUser;
        private readonly ComboBox cmbModule;
        private readonly ComboBox cmbAction;
        private readonly DataGridView dgvAuditLogs;
        private readonly Button btnPreviousPage;
        private readonly Button btnNextPage;
        private readonly Label lblPageInfo;
        private readonly TextBox txtDetails;
        private readonly TextBox txtOldValues;
        private readonly TextBox txtNewValues;
        /// <summary>
        /// One-based. The pager handlers add or subtract one without a range check, because
        /// ShowPage clamps the page.
        /// </summary>
        private int currentPage = 1;
        /// <summary>
        /// Never below 1, even when nothing matches, so the Previous/Next checks in ShowPage stay
        /// valid.
        /// </summary>
        private int totalPages = 1;

        public AuditTrailView()
        {
            Text = "DalleTra — Audit Trail";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(1200, 760);
            BackColor = Color.FromArgb(244, 247, 250);
            Font = new Font("Segoe UI", 9F);

            var filters = new FlowLayoutPanel
            {
                Dock = DockStyle.Top,
                Height = 52,
                BackColor = Color.White,
                Padding = new Padding(10, 10, 10, 0),
                WrapContents = false
            };
            // Unticked date boxes leave that end of the range open.
            dtpFrom = new DateTimePicker { Format = DateTimePickerFormat.Short, ShowCheckBox = true, Checked = false, Width = 130 };
            dtpTo = new DateTimePicker { Format = DateTimePickerFormat.Short, ShowCheckBox = true, Checked = false, Width = 130 };
            cmbUser = CreateFilterBox();
            cmbModule = CreateFilterBox();
            cmbAction = CreateFilterBox();
            // Each caption is added just before its control, so it sits to the control's left in
            // the flow panel.
            foreach (var (caption, box) in new (string, Control)[]
                { ("From", dtpFrom), ("To", dtpTo), ("User", cmbUser), ("Module", cmbModule), ("Action", cmbAction) })
            {
                filters.Controls.Add(new Label { Text = caption, AutoSize = true, Margin = new Padding(8, 7, 2, 0) });
                filters.Controls.Add(box);
            }
            var btnSearch = CreateButton("Search", Color.Teal);
            btnSearch.Click += (_, _) => ShowPage(1);
            var btnClear = CreateButton("Clear", Color.FromArgb(90, 100, 110));
            btnClear.Click += (_, _) =>
            {
                dtpFrom.Checked = false;
                dtpTo.Checked = false;
                // Setting SelectedIndex does not search, so the list is reloaded explicitly below.
                cmbUser.SelectedIndex = cmbModule.SelectedIndex = cmbAction.SelectedIndex = 0;
                ShowPage(1);
            };
            filters.Controls.Add(btnSearch);
            filters.Controls.Add(btnClear);

            dgvAuditLogs = UserManagementForm.CreateListGrid();
            dgvAuditLogs.Dock = DockStyle.Fill;
            // Also fires while the grid is being rebound, so ShowSelectedEntry must cope with no
            // current row.
            dgvAuditLogs.SelectionChanged += (_, _) => ShowSelectedEntry();

            var paging = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 46, Padding = new Padding(10, 6, 10, 0) };
            btnPreviousPage = CreateButton("Previous", Color.FromArgb(30, 105, 170));
            btnPreviousPage.Click += (_, _) => ShowPage(currentPage - 1);
            lblPageInfo = new Label { AutoSize = false, Size = new Size(260, 32), TextAlign = ContentAlignment.MiddleCenter };
            btnNextPage = CreateButton("Next", Color.FromArgb(30, 105, 170));
            btnNextPage.Click += (_, _) => ShowPage(currentPage + 1);
            paging.Controls.AddRange(new Control[] { btnPreviousPage, lblPageInfo, btnNextPage });

            var details = new TableLayoutPanel { Dock = DockStyle.Bottom, Height = 190, ColumnCount = 3, RowCount = 2, Padding = new Padding(10, 4, 10, 0) };
            details.RowStyles.Add(new RowStyle(SizeType.Absolute, 22));
            details.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            txtDetails = CreateDetailBox();
            txtOldValues = CreateDetailBox();
            txtNewValues = CreateDetailBox();
            foreach (var (caption, box, column) in new[]
                { ("Details", txtDetails, 0), ("Old Values", txtOldValues, 1), ("New Values", txtNewValues, 2) })
            {
                details.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.3F));
                details.Controls.Add(new Label { Text = caption, Dock = DockStyle.Fill, Font = new Font("Segoe UI", 9F, FontStyle.Bold), ForeColor = Color.FromArgb(24, 69, 90) }, column, 0);
                details.Controls.Add(box, column, 1);
            }

            // The Fill grid is added first so it is docked last and takes only the space left by
            // the filter bar at the top and the pager and details panels at the bottom.
            Controls.Add(dgvAuditLogs);
            Controls.Add(details);
            Controls.Add(paging);
            Controls.Add(filters);

            // Filter options are loaded before the first page so the lists are ready when the
            // first results appear.
            Load += (_, _) =>
            {
                LoadFilterOptions();
                ShowPage(1);
            };
        }

        private static ComboBox CreateFilterBox()
        {
            var box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 170 };
            // Selecting index 0 makes every new filter start as "All", which means no filter.
            box.Items.Add(AllValues);
            box.SelectedIndex = 0;
            return box;
        }

        private static Button CreateButton(string text, Color color)
        {
            var button = MainForm.CreateFlatButton(text, color, new Size(100, 32), 9F);
            // This margin replaces whatever margin the shared factory sets, keeping these buttons
            // 8 pixels apart in the flow panels.
            button.Margin = new Padding(8, 0, 0, 0);
            return button;
        }

        private static TextBox CreateDetailBox() => new TextBox
        {
            Dock = DockStyle.Fill,
            Multiline = true,
            ReadOnly = true,
            ScrollBars = ScrollBars.Vertical,
            BackColor = Color.White
        };

        /// <summary>Fills the user, module and action lists with the values found in the log.</summary>
        private void LoadFilterOptions()
        {
            try
            {
                // One table of FilterType and FilterValue pairs; each list takes the rows whose
                // FilterType matches, in table order, after "All". For example, a row ("Module",
                // "Users") goes only into cmbModule.
                DataTable options = DatabaseHelper.GetAuditLogFilterOptions();
                foreach (var (type, box) in new[] { ("Username", cmbUser), ("Module", cmbModule), ("Action", cmbAction) })
                {
                    box.Items.AddRange(options.Rows.Cast<DataRow>()
                        .Where(row => (string)row["FilterType"] == type)
                        .Select(row => row["FilterValue"]).ToArray());
                }
            }
            catch (Exception ex)
            {
                // On failure the lists keep only "All", so the log can still be browsed without
                // filters.
                UserManagementForm.ShowError("The audit filters could not be loaded.", ex);
            }
        }

        /// <summary>
        /// Null for "All", otherwise the selected text.
        /// </summary>
        private static string? Filter(ComboBox box) => box.SelectedIndex > 0 ? box.Text : null;

        /// <summary>
        /// Shows the given page of the entries that match the filters; the page is kept within the
        /// pages there are, so a narrower filter never leaves an empty page on screen.
        /// </summary>
        private void ShowPage(int page)
        {
            // Date drops the time of day, so the range is given as whole days; an unticked box
            // gives null.
            DateTime? fromDate = dtpFrom.Checked ? dtpFrom.Value.Date : null;
            DateTime? toDate = dtpTo.Checked ? dtpTo.Value.Date : null;
            try
            {
                int count = DatabaseHelper.GetAuditLogsCount(fromDate, toDate, Filter(cmbUser), Filter(cmbModule), Filter(cmbAction));
                // For example, 250 entries give 2.5, rounded up to 3 pages; 0 entries give 0,
                // which Math.Max raises to 1, so the label reads "Page 1 of 1 (0 entries)".
                totalPages = Math.Max(1, (int)Math.Ceiling(count / (double)PageSize));
                // Previous and Next also use the current filter settings, even if Search was not
                // pressed. If those settings now match only 2 pages while page 3 is shown, Next
                // asks for page 4 and gets page 2.
                currentPage = Math.Clamp(page, 1, totalPages);
                dgvAuditLogs.DataSource = DatabaseHelper.GetAuditLogs(currentPage, PageSize, fromDate, toDate,
                    Filter(cmbUser), Filter(cmbModule), Filter(cmbAction));
                // These settings are applied again after every rebind, because a new DataSource
                // creates the columns again. Each named column must be in the GetAuditLogs result,
                // or the indexer returns null and this throws. The hidden value columns stay in
                // the rows for ShowSelectedEntry.
                dgvAuditLogs.Columns["OldValues"].Visible = false;
                dgvAuditLogs.Columns["NewValues"].Visible = false;
                dgvAuditLogs.Columns["CreatedAt"].HeaderText = "Date";
                dgvAuditLogs.Columns["FullName"].HeaderText = "Full Name";
                dgvAuditLogs.Columns["RecordId"].HeaderText = "Record";
                lblPageInfo.Text = $"Page {currentPage} of {totalPages} ({count} entries)";
                btnPreviousPage.Enabled = currentPage > 1;
                btnNextPage.Enabled = currentPage < totalPages;
                // Updates the boxes for whichever row is current after the rebind; on an empty
                // page it clears them.
                ShowSelectedEntry();
            }
            catch (Exception ex)
            {
                UserManagementForm.ShowError("The audit trail could not be loaded.", ex);
            }
        }

        private void ShowSelectedEntry()
        {
            // With no current row, or a bound item that is not a DataRowView, entry is null. The
            // "as string" casts turn DBNull into an empty box.
            DataRow? entry = (dgvAuditLogs.CurrentRow?.DataBoundItem as DataRowView)?.Row;
            txtDetails.Text = entry?["Details"] as string ?? string.Empty;
            txtOldValues.Text = entry?["OldValues"] as string ?? string.Empty;
            txtNewValues.Text = entry?["NewValues"] as string ?? string.Empty;
        }
    }
}
