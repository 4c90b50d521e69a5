/*
 * Shows one signed-in session as a sidebar list of pages beside a content panel that holds one
 * view at a time. Each page pairs a name with a factory and a refresh delegate. Selecting a list
 * entry creates that page's view on its first visit, keeps it by name, hides the previous view and
 * brings the new one forward. The Refresh button runs the current page's delegate, and synchronous
 * refreshes are wrapped as completed tasks. Changing page, logging out and closing the window all
 * first ask a Reports view whether it may be left. On a LAN server the window also starts a
 * pairing listener on load and disposes it with itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DalleTra.Data;
using DalleTra.Views;

namespace DalleTra
{
    /// <summary>
    /// The main window of a signed-in session: a navigation list on the left and one view at a
    /// time on the right. Views are created on first use after sign-in, because several read the
    /// role in their constructors, and are disposed with the window at logout.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Refresh receives the view as a plain Control and casts it back, so a page's Create and
        /// Refresh must use the same view type; a wrong cast throws inside RefreshCurrentAsync and
        /// is shown there as a message.
        /// </summary>
        private sealed record Page(string Name, Func<Control> Create, Func<Control, Task> Refresh);

        /// <summary>
        /// The list order fixes both the navigation items and the indexes used by _currentIndex, so
        /// item i of the list always stands for _pages[i].
        /// </summary>
        private readonly List<Page> _pages;
        /// <summary>
        /// Views are keyed by page name and reused for the rest of the window's life. The Sales
        /// callback looks up "Dashboard" here, so it refreshes the dashboard only once that page
        /// has been opened.
        /// </summary>
        private readonly Dictionary<string, Control> _views = new();
        private readonly ListBox _navigation;
        private readonly Panel _content;
        private Control? _current;
        /// <summary>
        /// -1 until the first page is shown, so selecting index 0 on Load counts as a change.
        /// </summary>
        private int _currentIndex = -1;
        /// <summary>
        /// Set while the selection is put back by code, because that assignment raises
        /// SelectedIndexChanged again and would otherwise ask Reports a second time.
        /// </summary>
        private bool _navigating;
        /// <summary>
        /// Set only on a SERVER at Load, and released in Dispose.
        /// </summary>
        private IDisposable? _pairing;

        /// <summary>True when the session ended with Logout rather than by closing the window.</summary>
        public bool LoggedOut { get; private set; }

        public MainForm()
        {
            // Dashboard, Sales and Reports refresh synchronously; Run wraps them so every Refresh
            // delegate returns a Task.
            _pages = new List<Page>
            {
                new("Dashboard", CreateDashboard,
                    view => Run(((DashboardView)view).RefreshDashboardGlobal)),
                // A completed sale refreshes the dashboard the window keeps.
                new("Sales", () => new SalesView(() => (_views.GetValueOrDefault("Dashboard") as DashboardView)?.RefreshDashboardGlobal()),
                    view => Run(((SalesView)view).RefreshSalesGlobal)),
                new("Sales History", () => new SalesHistoryView(),
                    view => ((SalesHistoryView)view).RefreshSalesHistoryGlobalAsync()),
                new("Reports", () => new ReportsView(),
                    view => Run(((ReportsView)view).RefreshReportsGlobal)),
                new("Expenses", () => new ExpensesView(),
                    view => ((ExpensesView)view).RefreshExpensesGlobal()),
                new("Other Income", () => new OtherIncomeView(),
                    view => ((OtherIncomeView)view).RefreshFromDatabaseAsync()),
                new("Products", () => new ProductsView(),
                    view => ((ProductsView)view).RefreshProductsGlobalAsync()),
                new("Inventory", () => new InventoryView(),
                    view => ((InventoryView)view).RefreshInventoryGlobalAsync()),
                new("Credit Accounts", () => new CreditAccountsView(),
                    view => ((CreditAccountsView)view).RefreshCreditAccountsGlobal()),
                // Deposit transactions stay disabled until the deposit upgrade is on the SERVER.
                new("Customer Deposits", () => new CustomerDepositsView(!CustomerDepositLedger.TablesInstalled()),
                    view => ((CustomerDepositsView)view).RefreshDepositsGlobal())
            };

            // The title reads UserSession when the window is built, so the window has to be
            // created after sign-in, as Program's session loop does.
            Text = "DalleTra — " + UserSession.CurrentFullName + " (" + UserSession.CurrentRole + ")";
            StartPosition = FormStartPosition.CenterScreen;
            // This size applies only when the window is restored, because it opens maximized.
            ClientSize = new Size(1500, 900);
            WindowState = FormWindowState.Maximized;
            BackColor = Color.FromArgb(244, 247, 250);
            Font = new Font("Segoe UI", 9F);

            // Owner-drawn with a fixed 36-pixel row; DrawNavigationItem paints each row.
            _navigation = new ListBox
            {
                Dock = DockStyle.Fill,
                BorderStyle = BorderStyle.None,
                BackColor = Color.FromArgb(24, 69, 90),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 11F),
                ItemHeight = 36,
                DrawMode = DrawMode.OwnerDrawFixed,
                IntegralHeight = false
            };
            _navigation.Items.AddRange(_pages.Select(page => (object)page.Name).ToArray());
            _navigation.DrawItem += DrawNavigationItem;
            // Every selection change goes through ShowSelectedPage, including the one made when a
            // page change is refused.
            _navigation.SelectedIndexChanged += (_, _) => ShowSelectedPage();

            // 156 pixels holds the three 40-pixel buttons stacked top-down together with their
            // margins and the padding.
            var commands = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                Height = 156,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                BackColor = Color.FromArgb(24, 69, 90),
                Padding = new Padding(8, 4, 8, 4)
            };
            var refresh = CreateFlatButton("Refresh", Color.Teal, new Size(182, 40));
            // Refresh errors are caught inside RefreshCurrentAsync, so this async handler does not
            // throw.
            refresh.Click += async (_, _) => await RefreshCurrentAsync();
            var logout = CreateFlatButton("Logout", Color.Firebrick, new Size(182, 40));
            logout.Click += (_, _) => Logout();
            var adminTools = CreateFlatButton("Administrative Tools", Color.FromArgb(30, 105, 170), new Size(182, 40));
            adminTools.Click += (_, _) =>
            {
                using var tools = new AdministrativeToolsForm();
                tools.ShowDialog(this);
            };
            commands.Controls.Add(adminTools);
            commands.Controls.Add(refresh);
            commands.Controls.Add(logout);

            // Docking is laid out from the last-added control back to the first, so the filling
            // list is added first and gets only the space the bottom commands and the top label
            // leave.
            var sidebar = new Panel { Dock = DockStyle.Left, Width = 200 };
            sidebar.Controls.Add(_navigation);
            sidebar.Controls.Add(commands);
            sidebar.Controls.Add(new Label
            {
                Dock = DockStyle.Top,
                Height = 60,
                Text = "DalleTra\n" + UserSession.CurrentFullName,
                TextAlign = ContentAlignment.MiddleCenter,
                BackColor = Color.FromArgb(18, 52, 68),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 10F, FontStyle.Bold)
            });

            // For the same reason the filling content panel is added before the left sidebar.
            _content = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            Controls.Add(_content);
            Controls.Add(sidebar);

            // Load handlers run in the order they were added, so the Dashboard is shown before a
            // SERVER starts pairing.
            Load += (_, _) => _navigation.SelectedIndex = 0;
            // A SERVER's window hands the application password to CLIENTs its user approves.
            if (DatabaseHelper.IsLanServer)
            {
                // A delegate is passed instead of the password value itself.
                Load += (_, _) => _pairing = LanClientPairing.StartServer(this, () => Program.ApplicationPassword);
            }
        }

        /// <summary>
        /// The dashboard's pending-jobs shortcut is shown when the database has the PendingJobs
        /// table. It opens the pending-jobs list, and each change there refreshes its counter.
        /// </summary>
        private DashboardView CreateDashboard()
        {
            var dashboard = new DashboardView();
            dashboard.ConfigurePendingJobsShortcut(DatabaseHelper.PendingJobsTableExists());
            dashboard.PendingJobsRequested += (_, _) =>
            {
                using var jobs = new PendingJobsForm(() => dashboard.ConfigurePendingJobsShortcut(true));
                jobs.ShowDialog(this);
            };
            return dashboard;
        }

        /// <summary>
        /// The refresh runs before the task is returned, so a failure is a throw from the delegate
        /// call; RefreshCurrentAsync still catches it because the call sits inside its try.
        /// </summary>
        private static Task Run(Action refresh)
        {
            refresh();
            return Task.CompletedTask;
        }

        /// <summary>
        /// A borderless flat button in one colour with white bold text, as the main window, the
        /// setup steps, User Management and the Audit Trail show them.
        /// </summary>
        internal static Button CreateFlatButton(string text, Color color, Size size, float fontSize = 9.5F)
        {
            var button = new Button
            {
                Text = text,
                Size = size,
                FlatStyle = FlatStyle.Flat,
                BackColor = color,
                ForeColor = Color.White,
                Font = new Font("Segoe UI", fontSize, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            button.FlatAppearance.BorderSize = 0;
            return button;
        }

        private void DrawNavigationItem(object? sender, DrawItemEventArgs e)
        {
            // Index is negative when there is no item to draw.
            if (e.Index < 0) return;
            bool selected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
            using (var back = new SolidBrush(selected ? Color.Teal : _navigation.BackColor))
            {
                e.Graphics.FillRectangle(back, e.Bounds);
            }
            // The text starts 14 pixels in, and the rectangle narrows by the same amount so it
            // ends at the row's right edge.
            TextRenderer.DrawText(e.Graphics, _navigation.Items[e.Index].ToString(), _navigation.Font,
                new Rectangle(e.Bounds.X + 14, e.Bounds.Y, e.Bounds.Width - 14, e.Bounds.Height),
                Color.White, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
        }

        private void ShowSelectedPage()
        {
            // Returns for a reset made by code, for no selection, and for the page already shown,
            // which also covers the put-back selection.
            if (_navigating || _navigation.SelectedIndex < 0) return;
            if (_navigation.SelectedIndex == _currentIndex) return;
            Page page = _pages[_navigation.SelectedIndex];
            // Leaving Reports is asked first, so unsaved opening amounts are saved, discarded or
            // kept on screen; staying puts the selection back without showing anything.
            if (!CanLeaveCurrentView())
            {
                _navigating = true;
                // _current is null only before the first page, where leaving is always allowed, so
                // _currentIndex here is a valid index.
                _navigation.SelectedIndex = _currentIndex;
                _navigating = false;
                return;
            }
            try
            {
                if (!_views.TryGetValue(page.Name, out Control? view))
                {
                    Cursor = Cursors.WaitCursor;
                    // If Create throws, nothing is stored and the previous view stays current, so
                    // the next visit tries to create it again.
                    view = page.Create();
                    view.Dock = DockStyle.Fill;
                    _views[page.Name] = view;
                    _content.Controls.Add(view);
                }
                // The previous view is only hidden and stays in the panel, so it keeps its state
                // until it is shown again.
                _current?.Hide();
                _current = view;
                _currentIndex = _navigation.SelectedIndex;
                view.Show();
                view.BringToFront();
            }
            catch (Exception ex)
            {
                MessageBox.Show("The " + page.Name + " screen could not be opened.\n\n" + ex.Message,
                    "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private bool CanLeaveCurrentView()
        {
            // Only a Reports view can refuse; any other view, or none, lets the window leave.
            return _current is not ReportsView reports || reports.ConfirmBeforeLeavingReports();
        }

        public async Task RefreshCurrentAsync()
        {
            // Null until the first page has been shown.
            if (_current == null) return;
            Page page = _pages[_currentIndex];
            try
            {
                // Awaiting inside the try reports both a synchronous throw and a faulted task in
                // the same message.
                await page.Refresh(_current);
            }
            catch (Exception ex)
            {
                MessageBox.Show("The " + page.Name + " screen could not be refreshed.\n\n" + ex.Message,
                    "DalleTra", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Ends the session: a backup of the LAN database is taken first (a LAN client skips it),
        /// then the session is emptied and the window closes back to sign-in.
        /// </summary>
        public void Logout()
        {
            if (!CanLeaveCurrentView()) return;
            Cursor = Cursors.WaitCursor;
            // On failure the person decides, using LastBackupError, whether to log out without a
            // backup.
            bool backedUp = DatabaseHelper.CreateBackup("BeforeLogout", out _);
            Cursor = Cursors.Default;
            if (!backedUp && MessageBox.Show(
                    "The logout backup could not be created.\n\n" + DatabaseHelper.LastBackupError
                    + "\n\nLog out anyway?",
                    "DalleTra", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                return;
            }
            UserSession.Clear();
            // Set before Close so OnFormClosing does not ask Reports again after the check above,
            // and so Program's loop returns to sign-in.
            LoggedOut = true;
            Close();
        }

        /// <summary>Logout and closing dispose the window, and with it the pairing listener.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cleared so a second Dispose call skips the listener.
                _pairing?.Dispose();
                _pairing = null;
            }
            base.Dispose(disposing);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Closing with the window's close button still asks Reports; after Logout that was
            // already asked.
            if (!LoggedOut && !CanLeaveCurrentView())
            {
                e.Cancel = true;
                return;
            }
            base.OnFormClosing(e);
        }
    }
}
