/*
 * Tests first-run setup and sign-in against the shared database fixture. They cover the
 * provisioning marker, the application account and its TLS requirement, refusal to re-provision,
 * the first administrator and recovery code, the login form, the logout backup, the navigation
 * views for each role, and title casing. The tests read state prepared by DatabaseFixture, and
 * each test that signs in clears UserSession before it ends.
 */
using DalleTra;
using DalleTra.Data;
using DalleTra.Helpers;
using DalleTra.Views;
using static Program.Tests.FormsTesting;

namespace Program.Tests;

[Collection("Database")]
public sealed class StartTests
{
    [Fact]
    public void FirstRunProvisioningCreatesTheFullServerForTheApplicationAccount()
    {
        // Provisioning leaves this marker file under the LAN root.
        Assert.True(File.Exists(Path.Combine(DatabaseFixture.LanRoot, "provisioning.complete")));
        Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable(DalleTra.Program.PasswordVariable)));
        // The application account connects over TLS and sees every table the jobs use.
        Assert.Equal(27L, Convert.ToInt64(DatabaseFixture.Scalar(
            "SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE()")));
        // USER() returns user@host, and SUBSTRING_INDEX keeps only the part before the first '@'.
        Assert.Equal("gichosquare_lan", Convert.ToString(DatabaseFixture.Scalar("SELECT SUBSTRING_INDEX(USER(), '@', 1)")));
        // Ssl_cipher is empty on an unencrypted session, so a non-empty value shows the current
        // connection uses TLS.
        Assert.NotEqual("", Convert.ToString(DatabaseFixture.Scalar("SELECT VARIABLE_VALUE FROM information_schema.SESSION_STATUS WHERE VARIABLE_NAME = 'Ssl_cipher'")));
        // Without TLS the account is refused.
        using var plain = new MySqlConnector.MySqlConnection(new MySqlConnector.MySqlConnectionStringBuilder(
            DatabaseHelper.GetConnection().ConnectionString) { SslMode = MySqlConnector.MySqlSslMode.None }.ConnectionString);
        // The same connection string with SslMode set to None must fail to open.
        Assert.Throws<MySqlConnector.MySqlException>(() => plain.Open());
    }

    [Fact]
    public void ProvisioningRefusesAnExistingInstallation()
    {
        string password = Environment.GetEnvironmentVariable(DalleTra.Program.PasswordVariable)!;
        // Provisioning again with the root credentials must throw and leave the stored application
        // password unchanged.
        var error = Assert.Throws<InvalidOperationException>(() =>
            DalleTra.Program.ProvisionServer("root", DatabaseFixture.MySqlAdministratorPassword));
        Assert.Contains("already exists", error.Message);
        Assert.Equal(password, Environment.GetEnvironmentVariable(DalleTra.Program.PasswordVariable));
    }

    [Fact]
    public void FirstAdministratorIsAnAdminWhoSetsTheRecoveryCode()
    {
        Assert.True(DatabaseHelper.HasAnyUsers());
        // The passwords differ and users already exist, so the call must throw ArgumentException.
        Assert.Throws<ArgumentException>(() =>
            DalleTra.Program.CreateAdministrator("second", "Second Admin", "secret123", "secret124"));
        DatabaseFixture.SignInAdmin();
        Assert.True(UserSession.IsAdmin);
        DatabaseHelper.SaveAdminRecoveryCode("recover-2026");
        Assert.True(DatabaseHelper.HasAdminRecoveryCode());
        Assert.True(DatabaseHelper.VerifyAdminRecoveryCode("recover-2026"));
        UserSession.Clear();
    }

    [Fact]
    public void SignInAcceptsTheRightPasswordOnlyAndLogoutEmptiesTheSession()
    {
        Assert.False(DatabaseHelper.ValidateLogin(DatabaseFixture.AdminUsername, "wrong-password",
            out _, out _, out _, out _));
        using var login = new LoginForm();
        login.Show();
        // The username and password boxes are taken by their order in the control tree.
        var boxes = All(login).OfType<TextBox>().ToArray();
        boxes[0].Text = DatabaseFixture.AdminUsername;
        boxes[1].Text = DatabaseFixture.AdminPassword;
        Find<Button>(login, "Login").PerformClick();
        // A successful login closes the form with DialogResult.OK.
        Assert.Equal(DialogResult.OK, login.DialogResult);
        Assert.True(UserSession.IsLoggedIn && UserSession.IsAdmin);
        UserSession.Clear();
        Assert.False(UserSession.IsLoggedIn);
    }

    [Fact]
    public void LogoutTakesAVerifiedBackupAndEndsTheSession()
    {
        DatabaseFixture.SignInAdmin();
        using var main = new MainForm();
        main.Show();
        // One second is subtracted to allow for file timestamp resolution when comparing with the
        // backup's write time.
        DateTime before = DateTime.UtcNow.AddSeconds(-1);
        main.Logout();
        Assert.True(main.LoggedOut);
        Assert.False(UserSession.IsLoggedIn);
        DatabaseHelper.GetDatabaseInformation(out _, out _, out _, out string folder, out int logoutBackups, out _);
        // The newest logout backup by write time is the one this logout just produced.
        string newest = Directory.GetFiles(folder, "DalleTraLAN_MySQL_BeforeLogout_*.sql")
            .OrderByDescending(File.GetLastWriteTimeUtc).First();
        Assert.True(logoutBackups > 0 && File.GetLastWriteTimeUtc(newest) >= before);
        // The validation message becomes the failure text if the backup does not verify.
        Assert.True(DatabaseHelper.ValidateBackupDatabase(newest, out string message), message);
    }

    [Theory]
    [InlineData("Admin")]
    [InlineData("User")]
    public void EveryViewOpensInTheMainWindow(string role)
    {
        // The cashier account is created only when it cannot already sign in, so repeated runs
        // reuse it.
        if (role == "User" && !DatabaseHelper.ValidateLogin("cashier", "cashier1", out _, out _, out _, out _))
        {
            DatabaseHelper.CreateUser("cashier", "Peter Otieno", "cashier1", "User");
        }
        DatabaseFixture.SignIn(role == "Admin" ? DatabaseFixture.AdminUsername : "cashier",
            role == "Admin" ? DatabaseFixture.AdminPassword : "cashier1");
        using var main = new MainForm();
        main.Show();
        var navigation = Find<ListBox>(main);
        var expected = new Dictionary<string, Type>
        {
            ["Dashboard"] = typeof(DashboardView),
            ["Sales"] = typeof(SalesView),
            ["Sales History"] = typeof(SalesHistoryView),
            ["Reports"] = typeof(ReportsView),
            ["Expenses"] = typeof(ExpensesView),
            ["Other Income"] = typeof(OtherIncomeView),
            ["Products"] = typeof(ProductsView),
            ["Inventory"] = typeof(InventoryView)
        };
        foreach (var page in expected)
        {
            navigation.SelectedItem = page.Key;
            // Selecting an item must leave exactly one visible control of the matching view type.
            Assert.Single(All(main), control => control.Visible && control.GetType() == page.Value);
        }
        UserSession.Clear();
    }

    [Fact]
    public void TitleCaseKeepsLengthAndSpacingAndIsStable()
    {
        string once = TitleCaseHelper.Format("  jOHN o'neil 2nd-floor ");
        // Words starting after a space or a hyphen get an upper first letter and lower rest. The
        // letter after the apostrophe stays lower. "2nd" is unchanged because it starts with a
        // digit. Leading and trailing spaces are kept.
        Assert.Equal("  John O'neil 2nd-Floor ", once);
        // Formatting an already formatted string must return it unchanged.
        Assert.Equal(once, TitleCaseHelper.Format(once));
    }
}
