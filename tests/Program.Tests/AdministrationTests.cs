/*
 * Drives the user-administration windows through their controls and checks the results against the
 * database through DatabaseHelper's login, reset and recovery-code calls. Each test starts as the
 * administrator, either through AddUserAsAdmin or SignInAdmin, and creates a clerk with a
 * GUID-derived name so repeated runs never clash. The clerk is then changed through Select,
 * Deactivate and ResetPassword, which find controls by their order on the form. Every test ends
 * with UserSession.Clear, so the next test starts signed out.
 */
using DalleTra;
using DalleTra.Data;
using DalleTra.Licensing;
using static Program.Tests.FormsTesting;

namespace Program.Tests;

/// <summary>
/// Tests in the same xUnit collection never run in parallel with each other, which matters because
/// they share one database and the static UserSession.
/// </summary>
[Collection("Database")]
public sealed class AdministrationTests
{
    /// <summary>
    /// The environment variable is set to another host by the maintenance test to turn IsLanServer
    /// false. That test then restores the saved value.
    /// </summary>
    private const string HostVariable = "GICHOSQUARE_LAN_MYSQL_HOST";

    /// <summary>Adds a "User" account in User Management the way the administrator does.</summary>
    private static (UserManagementForm Form, string Username, int UserId) AddUserAsAdmin(string password)
    {
        DatabaseFixture.SignInAdmin();
        // The "N" format gives 32 hex digits with no hyphens; the first 8 make names such as
        // "clerk3f9a1c0b".
        string username = "clerk" + Guid.NewGuid().ToString("N").Substring(0, 8);
        var form = new UserManagementForm();
        form.Show();
        // The text boxes are taken in the order All returns them: 0 is the username, 1 the full
        // name, and 2 and 3 the password and its confirmation. ResetPassword uses 4 and 5. Adding
        // or moving a text box on the form shifts these indexes.
        var boxes = All(form).OfType<TextBox>().ToArray();
        boxes[0].Text = username;
        boxes[1].Text = "Jane Muthoni";
        boxes[2].Text = boxes[3].Text = password;
        Find<ComboBox>(form).SelectedItem = "User";
        Find<Button>(form, "Add User").PerformClick();
        // The Id is read back from Users because clicking the button returns nothing. The audit
        // test matches it against RecordId.
        int userId = Convert.ToInt32(DatabaseFixture.Scalar($"SELECT Id FROM Users WHERE Username = '{username}'"));
        return (form, username, userId);
    }

    private static void Select(UserManagementForm form, string username)
    {
        var grid = Find<DataGridView>(form);
        // Single throws unless exactly one grid row has this username. Setting CurrentCell picks
        // the row that the next button click works on.
        grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>()
            .Single(row => (string)row.Cells["Username"].Value == username).Cells["Username"];
    }

    private static void Deactivate(UserManagementForm form, string username)
    {
        Select(form, username);
        Find<Button>(form, "Deactivate User").PerformClick();
    }

    private static void ResetPassword(UserManagementForm form, string username, string password)
    {
        Select(form, username);
        var boxes = All(form).OfType<TextBox>().ToArray();
        boxes[4].Text = boxes[5].Text = password;
        Find<Button>(form, "Reset Password").PerformClick();
    }

    [Fact]
    public void AUserChangesTheirOwnPasswordFromTheAdministrativeTools()
    {
        var (form, username, _) = AddUserAsAdmin("till-123");
        form.Dispose();
        DatabaseFixture.SignIn(username, "till-123");
        using var userWindow = new MainForm();
        userWindow.Show();
        // Null means the Administrative Tools window has not been seen yet.
        bool? manageUsersEnabled = null;
        var messages = new List<string>();
        // Administrative Tools -> Change My Password -> type -> Change Password -> OK -> close.
        using (EveryOpenWindow(window =>
        {
            // Message boxes are handled first, so their text is recorded before any other branch
            // can match.
            if (MessageBoxText(window) is string message)
            {
                messages.Add(message);
                Find<Button>(window, "OK").PerformClick();
            }
            else if (window is ChangePasswordForm change && All(change).OfType<TextBox>().All(box => box.Text == ""))
            {
                var boxes = All(change).OfType<TextBox>().ToArray();
                boxes[0].Text = "till-123";
                boxes[1].Text = boxes[2].Text = "till-456";
                // The click is queued on the message loop with BeginInvoke instead of running
                // inside the handler.
                change.BeginInvoke(new Action(Find<Button>(change, "Change Password").PerformClick));
            }
            else if (window is AdministrativeToolsForm tools && manageUsersEnabled == null)
            {
                manageUsersEnabled = Find<Button>(tools, "Manage Users  —  Admin Only").Enabled;
                tools.BeginInvoke(new Action(Find<Button>(tools, "Change My Password").PerformClick));
            }
            else if (window is AdministrativeToolsForm done && messages.Count > 0 &&
                !Application.OpenForms.OfType<ChangePasswordForm>().Any())
            {
                done.Close();
            }
        }))
        {
            Find<Button>(userWindow, "Administrative Tools").PerformClick();
        }
        // An account with the "User" role sees the admin-only button disabled.
        Assert.False(manageUsersEnabled);
        Assert.Equal(new[] { "Your password was changed successfully." }, messages);
        Assert.False(DatabaseHelper.ValidateLogin(username, "till-123", out _, out _, out _, out _));
        DatabaseFixture.SignIn(username, "till-456");
        UserSession.Clear();
    }

    [Fact]
    public void ADeactivatedUserIsRefusedAtSignIn()
    {
        var (form, username, _) = AddUserAsAdmin("till-123");
        using (form)
        {
            Deactivate(form, username);
            // Deactivating relabels the button, so finding it by its new text proves the state
            // flipped.
            Assert.Equal("Activate User", Find<Button>(form, "Activate User").Text);
        }
        Assert.False(DatabaseHelper.ValidateLogin(username, "till-123", out _, out _, out _, out _));
        UserSession.Clear();
    }

    [Fact]
    public void AResetPasswordReplacesTheOldOne()
    {
        var (form, username, _) = AddUserAsAdmin("till-123");
        using (form) ResetPassword(form, username, "fresh-456");
        Assert.False(DatabaseHelper.ValidateLogin(username, "till-123", out _, out _, out _, out _));
        DatabaseFixture.SignIn(username, "fresh-456");
        UserSession.Clear();
    }

    [Fact]
    public void ChangingTheRecoveryCodeReplacesTheOldOne()
    {
        DatabaseFixture.SignInAdmin();
        DatabaseHelper.SaveAdminRecoveryCode("first-code-1");
        using (var tools = new AdministrativeToolsForm())
        {
            // This only looks the button up. The code itself is replaced by calling
            // SaveAdminRecoveryCode directly.
            Find<Button>(tools, "Change Admin Recovery Code");
        }
        DatabaseHelper.SaveAdminRecoveryCode("second-code-2");
        Assert.False(DatabaseHelper.VerifyAdminRecoveryCode("first-code-1"));
        Assert.True(DatabaseHelper.VerifyAdminRecoveryCode("second-code-2"));
        UserSession.Clear();
    }

    [Fact]
    public void TheAuditTrailListsUserManagementByItsFilters()
    {
        var (form, username, userId) = AddUserAsAdmin("till-123");
        using (form)
        {
            Deactivate(form, username);
            ResetPassword(form, username, "fresh-456");
        }
        using var view = new AuditTrailView();
        view.Show();
        var filters = All(view).OfType<ComboBox>().ToArray();
        // The combo boxes in order are user, module and action. Index 2 is used below to narrow by
        // action.
        filters[0].SelectedItem = DatabaseFixture.AdminUsername;
        filters[1].SelectedItem = "User Management";
        Find<Button>(view, "Search").PerformClick();
        var grid = Find<DataGridView>(view);
        var actions = grid.Rows.Cast<DataGridViewRow>()
            .Where(row => (string)row.Cells["RecordId"].Value == userId.ToString())
            .Select(row => (string)row.Cells["Action"].Value).ToArray();
        // Rows come newest first, so the creation is listed last.
        Assert.Equal(new[] { "Password Reset", "User Deactivated", "User Created" }, actions);

        filters[2].SelectedItem = "User Deactivated";
        Find<Button>(view, "Search").PerformClick();
        // Selecting the action cell fills the detail text boxes that are checked next.
        grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>()
            .Single(row => (string)row.Cells["RecordId"].Value == userId.ToString()).Cells["Action"];
        var details = All(view).OfType<TextBox>().ToArray();
        Assert.Equal(new[] { "Deactivated user: " + username, "Status: Active", "Status: Inactive" },
            details.Select(box => box.Text));

        // The first date picker is the start date. Setting it to tomorrow and checking it leaves
        // no matching rows.
        var from = All(view).OfType<DateTimePicker>().First();
        from.Value = DateTime.Today.AddDays(1);
        from.Checked = true;
        Find<Button>(view, "Search").PerformClick();
        Assert.Equal(0, grid.Rows.Count);
        UserSession.Clear();
    }

    [Fact]
    public void MaintenanceIsOfferedOnlyOnTheLicensedServer()
    {
        DatabaseFixture.SignInAdmin();
        // The test database counts as the LAN server, but the license does not, so both
        // maintenance buttons stay disabled.
        Assert.True(DatabaseHelper.IsLanServer);
        Assert.False(LanLicenseManager.IsServer);
        using (var tools = new AdministrativeToolsForm())
        {
            Assert.False(Find<Button>(tools, "Restore Database — SERVER Only").Enabled);
            Assert.False(Find<Button>(tools, "Master Reset Database — SERVER Only").Enabled);
        }
        // The original value is saved so the finally block can restore it even when an assertion
        // fails.
        string? host = Environment.GetEnvironmentVariable(HostVariable);
        try
        {
            // Pointing the host elsewhere makes IsLanServer false, and MasterResetBusinessData
            // refuses with this exact message.
            Environment.SetEnvironmentVariable(HostVariable, "192.168.1.10");
            Assert.False(DatabaseHelper.IsLanServer);
            Assert.False(DatabaseHelper.MasterResetBusinessData(out string message));
            Assert.Equal("Master Reset must run on the configured LAN SERVER.", message);
        }
        finally
        {
            Environment.SetEnvironmentVariable(HostVariable, host);
            UserSession.Clear();
        }
    }
}
