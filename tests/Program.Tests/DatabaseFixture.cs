/*
 * Sets up one shared database for every test class in the "Database" collection. The constructor
 * points the dump tool at the repository's stubs folder and clears the password variable. As MySQL
 * root it drops the dev database and the application account, and removes the provisioning marker.
 * It then runs the program's own provisioning and first-administrator steps. Tests reach the data
 * as root through RunAsMySqlAdministrator, or through the application's connection through Scalar.
 * They sign in with SignIn, which fills UserSession from a validated login.
 */
using DalleTra;
using DalleTra.Data;
using MySqlConnector;

namespace Program.Tests;

/// <summary>
/// One SERVER for the whole run: the MariaDB stand-in is emptied, then set up by the program's own
/// first-run steps (provisioning and the first administrator).
/// </summary>
public sealed class DatabaseFixture
{
    public const string AdminUsername = "admin";
    public const string AdminPassword = "secret123";
    /// <summary>
    /// Read once per process; without the environment variable the fallback value is used, so root
    /// must accept whichever password results for both RunAsMySqlAdministrator and ProvisionServer
    /// to connect.
    /// </summary>
    public static readonly string MySqlAdministratorPassword =
        Environment.GetEnvironmentVariable("DALLETRA_MYSQL_ADMIN_PASSWORD") ?? "standin-admin";
    public static readonly string RepositoryRoot = FindRepositoryRoot();
    public static readonly string LanRoot = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DalleTraLAN_DEV_MYSQL");

    public DatabaseFixture()
    {
        Environment.SetEnvironmentVariable("GICHOSQUARE_LAN_MYSQLDUMP_PATH",
            Path.Combine(RepositoryRoot, "stubs", "mysqldump"));
        Environment.SetEnvironmentVariable(DalleTra.Program.PasswordVariable, null);
        // The database and the application account are dropped before provisioning, so each run
        // starts from the first-run state rather than from a previous run's data.
        RunAsMySqlAdministrator("DROP DATABASE IF EXISTS dalletra_lan_dev; DROP USER IF EXISTS 'gichosquare_lan'@'%';");
        // Removing the marker lets ProvisionServer go through its first-run steps again;
        // File.Delete does not throw when the file is already absent, as long as its folder
        // exists.
        File.Delete(Path.Combine(LanRoot, "provisioning.complete"));
        DalleTra.Program.ProvisionServer("root", MySqlAdministratorPassword);
        DalleTra.Program.CreateAdministrator(AdminUsername, "Mary Wanjiku", AdminPassword, AdminPassword);
    }

    public static void RunAsMySqlAdministrator(string sql)
    {
        // The constructor passes two statements in one string, and AllowUserVariables lets the SQL
        // use @variables.
        using var connection = new MySqlConnection(new MySqlConnectionStringBuilder
        {
            Server = "127.0.0.1", Port = 3306, UserID = "root", Password = MySqlAdministratorPassword,
            SslMode = MySqlSslMode.None, AllowUserVariables = true
        }.ConnectionString);
        connection.Open();
        using var command = new MySqlCommand(sql, connection);
        command.ExecuteNonQuery();
    }

    public static object? Scalar(string sql)
    {
        using var connection = DatabaseHelper.GetConnection();
        connection.Open();
        using var command = new MySqlCommand(sql, connection);
        return command.ExecuteScalar();
    }

    /// <summary>Signs in the way LoginForm does: the checked user fills UserSession.</summary>
    public static void SignIn(string username, string password)
    {
        Assert.True(DatabaseHelper.ValidateLogin(username, password, out int id, out string name,
            out string fullName, out string role));
        UserSession.CurrentUserId = id;
        UserSession.CurrentUsername = name;
        UserSession.CurrentFullName = fullName;
        UserSession.CurrentRole = role;
    }

    public static void SignInAdmin() => SignIn(AdminUsername, AdminPassword);

    /// <summary>A fresh suffix for names that must not clash between tests.</summary>
    public static string Unique() => Guid.NewGuid().ToString("N").Substring(0, 10);

    private static string FindRepositoryRoot()
    {
        var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        // Walks up from the test binaries' folder to the first ancestor holding a stubs folder;
        // passing the file-system root without finding one throws.
        while (directory != null && !Directory.Exists(Path.Combine(directory.FullName, "stubs")))
        {
            directory = directory.Parent;
        }
        return directory?.FullName ?? throw new InvalidOperationException("The repository root was not found.");
    }
}

/// <summary>
/// Test classes marked [Collection("Database")] share one DatabaseFixture, so its constructor runs
/// once per run and xUnit does not run those classes in parallel with each other.
/// </summary>
[CollectionDefinition("Database")]
public sealed class DatabaseCollection : ICollectionFixture<DatabaseFixture>
{
}
