/*
 * Connects to one MySQL schema on a loopback or private-network IPv4 host, takes verified
 * mysqldump backups there, and can empty the business tables. The host, port and password come
 * from environment variables, read from the process first and then from the Windows user.
 * CreateBackup runs mysqldump, checks the dump's header and trailer, writes a four-line SHA-256
 * sidecar that ValidateBackupDatabase later checks again, and then prunes old backups. Pruning and
 * MasterResetBusinessData both take the same named MySQL lock and use the server's read_only flag
 * as a gate: reset needs it on, pruning needs it off. Outcomes are reported through out strings
 * and the static LastBackupError and LastBackupSkippedOnClient properties.
 */
using MySqlConnector;
using System;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Text;
using System.IO;

namespace DalleTra.Data;

/// <summary>
/// Runtime MySQL access for the private LAN build.
/// </summary>
public static partial class DatabaseHelper
{
    private const int PasswordIterations = 100_000;
    private const int SaltSize = 16;
    private const int HashSize = 32;
    // A credit repayment's group id is a Guid in "N" format, 32 hexadecimal digits.
    private const int GroupIdLength = 32;
    private const int MaximumRepaymentAllocations = 32;
    private const string HashPrefix = "PBKDF2";
    /// <summary>
    /// Every connection string, mysqldump call and checksum sidecar is tied to this schema name,
    /// and DeleteOldLanBackups and ValidateBackupDatabase reject anything that names a different
    /// one.
    /// </summary>
    private const string DevSchema = "dalletra_lan_dev";
    private const string DevUser = "gichosquare_lan";
    /// <summary>
    /// Concatenates to "DalleTraLAN Backup", the subfolder GetLanMySqlBackupDirectory adds under a
    /// synced root folder.
    /// </summary>
    private const string BackupFolderName = "DalleTra" + "LAN Backup";
    /// <summary>
    /// Applied separately to each of the three pruned backup types, so up to ten of each are kept.
    /// </summary>
    private const int MaximumBackupsPerType = 10;

    /// <summary>
    /// Returns the validated host, port and whether the host is exactly 127.0.0.1. It throws
    /// InvalidOperationException instead of falling back when the settings are malformed or point
    /// outside the allowed ranges.
    /// </summary>
    private static (string Host, uint Port, bool IsLoopback) GetLanServerSettings()
    {
        string? hostText = Environment.GetEnvironmentVariable("GICHOSQUARE_LAN_MYSQL_HOST", EnvironmentVariableTarget.Process);
        if (string.IsNullOrWhiteSpace(hostText))
        {
            hostText = Environment.GetEnvironmentVariable("GICHOSQUARE_LAN_MYSQL_HOST", EnvironmentVariableTarget.User);
        }
        // An unset or blank host falls back to loopback, and surrounding whitespace is trimmed
        // before parsing.
        hostText = string.IsNullOrWhiteSpace(hostText) ? "127.0.0.1" : hostText.Trim();
        // Only IPv4 is accepted, so an IPv6 literal such as ::1 is rejected here even though it is
        // a loopback address.
        if (!System.Net.IPAddress.TryParse(hostText, out var address)
            || address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
        {
            throw new InvalidOperationException("The LAN MySQL server address must be a local IPv4 address such as 127.0.0.1 or 192.168.1.10. Set GICHOSQUARE_LAN_MYSQL_HOST for this Windows user.");
        }
        var bytes = address.GetAddressBytes();
        bool isLoopback = address.Equals(System.Net.IPAddress.Loopback);
        bool isPrivate = bytes[0] == 10
            || (bytes[0] == 172 && bytes[1] >= 16 && bytes[1] <= 31)
            || (bytes[0] == 192 && bytes[1] == 168);
        if (!isLoopback && !isPrivate)
        {
            throw new InvalidOperationException("LAN MySQL connections are allowed only to 127.0.0.1 or a private network IPv4 address. No Internet/Truehost server is permitted.");
        }
        string? portText = Environment.GetEnvironmentVariable("GICHOSQUARE_LAN_MYSQL_PORT", EnvironmentVariableTarget.Process);
        if (string.IsNullOrWhiteSpace(portText))
        {
            portText = Environment.GetEnvironmentVariable("GICHOSQUARE_LAN_MYSQL_PORT", EnvironmentVariableTarget.User);
        }
        portText = string.IsNullOrWhiteSpace(portText) ? "3306" : portText.Trim();
        // NumberStyles.None rejects signs, spaces and thousands separators. ushort parsing rejects
        // values above 65535, such as 70000, and port 0 is refused separately, which leaves
        // 1–65535.
        if (!ushort.TryParse(portText, NumberStyles.None, CultureInfo.InvariantCulture, out ushort port)
            || port == 0)
        {
            throw new InvalidOperationException("GICHOSQUARE_LAN_MYSQL_PORT must be a valid TCP port (1-65535).");
        }
        return (address.ToString(), port, isLoopback);
    }

    /// <summary>
    /// Rebuilt on every read, so changes to the environment variables or the provisioning marker
    /// take effect on the next connection or backup.
    /// </summary>
    private static string DevConnectionString
    {
        get
        {
            string? password = Environment.GetEnvironmentVariable("GICHOSQUARE_LAN_MYSQL_PASSWORD", EnvironmentVariableTarget.Process);
            // Only an empty or unset value counts as missing, so a whitespace-only password is
            // passed on as is.
            if (string.IsNullOrEmpty(password))
            {
                password = Environment.GetEnvironmentVariable("GICHOSQUARE_LAN_MYSQL_PASSWORD", EnvironmentVariableTarget.User);
            }
            if (string.IsNullOrEmpty(password))
            {
                throw new InvalidOperationException("LAN MySQL password is not configured. Set GICHOSQUARE_LAN_MYSQL_PASSWORD in the process environment.");
            }
            var server = GetLanServerSettings();
            string provisioningMarker = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "DalleTraLAN_DEV_MYSQL",
                "provisioning.complete");
            // SSL is required for any non-loopback host. On loopback it is required only once the
            // provisioning marker exists, so a loopback setup without the marker connects
            // unencrypted.
            return new MySqlConnectionStringBuilder
            {
                Server = server.Host,
                Port = server.Port,
                UserID = DevUser,
                Password = password,
                Database = DevSchema,
                SslMode = !server.IsLoopback || File.Exists(provisioningMarker)
                    ? MySqlSslMode.Required : MySqlSslMode.Disabled,
                AllowUserVariables = false
            }.ConnectionString;
        }
    }

    /// <summary>
    /// True on the configured LAN SERVER: the database host is this computer and provisioning
    /// completed here.
    /// </summary>
    public static bool IsLanServer => GetLanServerSettings().IsLoopback && File.Exists(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
        "DalleTraLAN_DEV_MYSQL", "provisioning.complete"));

    public static string CurrentDatabasePath => "LAN MySQL database: " + DevSchema;

    /// <summary>
    /// Callers in this class open the returned connection themselves and dispose it with using.
    /// </summary>
    public static MySqlConnection GetConnection()
    {
        return MySqlDatabaseInitializer.CreateConnection(DevConnectionString);
    }

    /// <summary>
    /// Reset to false at the start of each CreateBackup call. It is set true only when a
    /// BeforeLogout backup is skipped because this computer is not the database host, and that path
    /// still returns true.
    /// </summary>
    public static bool LastBackupSkippedOnClient { get; private set; }

    /// <summary>
    /// Returns true with the path of a dump and sidecar that passed validation, or false with
    /// LastBackupError set and any partly written files removed. The one exception is a skipped
    /// client-side BeforeLogout backup, which returns true with an empty path.
    /// </summary>
    public static bool CreateBackup(string backupType, out string createdBackupFile)
    {
        createdBackupFile = string.Empty;
        LastBackupError = string.Empty;
        LastBackupSkippedOnClient = false;
        string? newBackup = null;
        string? newChecksum = null;

        try
        {
            if (string.IsNullOrWhiteSpace(backupType))
            {
                throw new ArgumentException("The backup type is required.");
            }

            // Keeps only ASCII letters, digits, '-' and '_', capped at 40 characters, so the type
            // can be put into a file name. For example, " Before Logout! " becomes "BeforeLogout".
            string safeType = new(backupType.Trim().Where(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_').Take(40).ToArray());
            if (safeType.Length == 0)
            {
                throw new ArgumentException("The backup type is invalid.");
            }

            var lanServerForBackup = GetLanServerSettings();
            if (!lanServerForBackup.IsLoopback)
            {
                // A routine client logout operation must not fail merely
                // because this computer is not the database host.
                if (string.Equals(safeType, "BeforeLogout", StringComparison.OrdinalIgnoreCase))
                {
                    LastBackupSkippedOnClient = true;
                    return true;
                }
                throw new InvalidOperationException("MySQL backups must be created on the MySQL host computer. No backup file was created on this LAN client.");
            }

            string dumpExe = FindMySqlDumpExecutable()
                 ?? throw new FileNotFoundException("mysqldump.exe was not found. Install the MySQL Server client tools or set "
                    + "GICHOSQUARE_LAN_MYSQLDUMP_PATH to the full path of mysqldump.exe.");

            string backupFolder = GetLanMySqlBackupDirectory();
            Directory.CreateDirectory(backupFolder);
            // The name is the sanitized type, a UTC timestamp to the millisecond and 32 hex digits
            // from a new Guid. This is exactly the shape the pruning regex in
            // DeleteOldLanBackupsCore accepts, and it makes names sort chronologically within a
            // type.
            newBackup = Path.Combine(backupFolder,
                $"DalleTraLAN_MySQL_{safeType}_{DateTime.UtcNow:yyyyMMdd_HHmmss_fff}_{Guid.NewGuid():N}.sql");
            // The sidecar path is set before anything is written so the catch block can delete
            // both files on any failure.
            newChecksum = newBackup + ".sha256";

            // The connection string is parsed back and re-checked against the current settings, so
            // the dump can only target the configured server, port, user and schema.
            var csb = new MySqlConnectionStringBuilder(DevConnectionString);
            var lanServer = GetLanServerSettings();
            if (!string.Equals(csb.Database, DevSchema, StringComparison.Ordinal)
                || !string.Equals(csb.Server, lanServer.Host, StringComparison.Ordinal)
                || csb.Port != lanServer.Port
                || !string.Equals(csb.UserID, DevUser, StringComparison.Ordinal))
            {
                throw new InvalidOperationException("Backup blocked: the connection does not target the configured LAN database.");
            }

            var startInfo = new ProcessStartInfo
            {
                FileName = dumpExe,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardError = true
            };
            // Passing the password through the child's MYSQL_PWD environment variable keeps it out
            // of the command line that the argument list would otherwise expose.
            startInfo.Environment["MYSQL_PWD"] = csb.Password;
            // --no-defaults ignores local option files, and --single-transaction with
            // --skip-lock-tables takes a consistent snapshot without locking tables. --databases
            // emits the backtick-quoted schema name, and --dump-date emits the "Dump completed on"
            // trailer; HasMySqlDumpSignature requires both.
            foreach (var argument in new[]
            {
                "--no-defaults",
                "--protocol=TCP",
                $"--host={csb.Server}",
                $"--port={csb.Port.ToString(CultureInfo.InvariantCulture)}",
                $"--ssl-mode={(csb.SslMode == MySqlSslMode.Disabled ? "DISABLED" : "REQUIRED")}",
                "--user=" + DevUser,
                "--default-character-set=utf8mb4",
                "--single-transaction",
                "--quick",
                "--skip-lock-tables",
                "--no-tablespaces",
                "--set-gtid-purged=OFF",
                "--column-statistics=0",
                "--hex-blob",
                "--dump-date",
                "--triggers",
                "--result-file=" + newBackup,
                "--databases",
                DevSchema
            })
            {
                startInfo.ArgumentList.Add(argument);
            }

            using var process = new Process { StartInfo = startInfo };
            if (!process.Start())
            {
                throw new InvalidOperationException("Could not start mysqldump.exe.");
            }
            // Standard error is drained asynchronously before waiting, because a child blocked on
            // a full stderr pipe would never exit and WaitForExit would run into the timeout.
            Task<string> errorTask = process.StandardError.ReadToEndAsync();
            // The limit is 15 × 60 000 = 900 000 ms. On timeout the whole process tree is killed
            // and awaited, so the file is released before the catch block deletes it.
            if (!process.WaitForExit((int)TimeSpan.FromMinutes(15).TotalMilliseconds))
            {
                process.Kill(entireProcessTree: true);
                process.WaitForExit();
                throw new TimeoutException("MySQL backup exceeded the 15-minute time limit.");
            }
            string stderr = errorTask.GetAwaiter().GetResult();
            if (process.ExitCode != 0)
            {
                throw new InvalidOperationException($"mysqldump failed (exit code {process.ExitCode}). " + stderr.Trim());
            }
            // Files under 1024 bytes are treated as incomplete before the more expensive signature
            // check runs.
            if (!File.Exists(newBackup) || new FileInfo(newBackup).Length < 1024)
            {
                throw new InvalidOperationException("mysqldump did not produce a complete SQL file.");
            }

            // The logical dump must carry a genuine mysqldump header, the target
            // schema and a terminal completion marker.
            if (!HasMySqlDumpSignature(newBackup))
            {
                throw new InvalidOperationException("The exported file lacks the expected MySQL header, schema, or completion marker.");
            }

            long backupBytes = new FileInfo(newBackup).Length;
            string backupSha256 = ComputeFileSha256(newBackup);
            // The sidecar holds exactly four lines: format tag, schema, byte length and uppercase
            // SHA-256 hex, written without a BOM. ValidateBackupDatabase compares each line
            // literally, so the format must stay in step with it.
            File.WriteAllLines(
                newChecksum,
                new[]
                {
                    "DalleTraLAN-MySQL-Backup-v1",
                    "Schema=" + DevSchema,
                    "Bytes=" + backupBytes.ToString(CultureInfo.InvariantCulture),
                    "SHA256=" + backupSha256
                },
                new UTF8Encoding(false));
            // Re-reads the new dump and sidecar the same way any later validation would, so a
            // backup is only reported as created once that check passes.
            if (!ValidateBackupDatabase(newBackup, out string backupValidationMessage))
            {
                throw new InvalidOperationException(backupValidationMessage);
            }

            createdBackupFile = newBackup;

            // Backups taken before a schema upgrade do not trigger retention cleanup.
            if (!string.Equals(safeType, "BeforeSchemaUpgrade", StringComparison.OrdinalIgnoreCase))
            {
                DeleteOldLanBackups(backupFolder);
            }

            return true;
        }
        catch (Exception ex)
        {
            TryDeleteIncompleteNewBackup(newChecksum);
            TryDeleteIncompleteNewBackup(newBackup);
            LastBackupError = ex.Message;
            createdBackupFile = string.Empty;
            return false;
        }
    }

    /// <summary>
    /// Uses the first of three environment variables that names an existing folder, adding
    /// BackupFolderName under it. Otherwise it falls back to
    /// LocalApplicationData\DalleTraLAN\Backups. Without an explicit target, these variables are
    /// read from the process environment only.
    /// </summary>
    private static string GetLanMySqlBackupDirectory()
    {
        // Prefer an existing OneDrive root named by the documented environment
        // variables; otherwise fall back to local application data.
        foreach (string envName in new[] { "OneDrive", "OneDriveConsumer", "OneDriveCommercial" })
        {
            string? value = Environment.GetEnvironmentVariable(envName);
            if (!string.IsNullOrWhiteSpace(value) && Directory.Exists(value))
            {
                return Path.Combine(value, BackupFolderName);
            }
        }
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "DalleTraLAN", "Backups");
    }

    /// <summary>
    /// Searches in order: the GICHOSQUARE_LAN_MYSQLDUMP_PATH override, the tool under the
    /// provisioning root once provisioning is marked complete, then MySQL Server folders under both
    /// Program Files roots. It returns null if none has mysqldump.exe.
    /// </summary>
    private static string? FindMySqlDumpExecutable()
    {
        string? overridePath = Environment.GetEnvironmentVariable("GICHOSQUARE_LAN_MYSQLDUMP_PATH");
        if (!string.IsNullOrWhiteSpace(overridePath))
        {
            // Surrounding quotes are stripped so a pasted quoted path still works. If the file
            // does not exist, the search silently continues with the other locations.
            string candidate = overridePath.Trim().Trim('"');
            if (File.Exists(candidate))
            {
                return Path.GetFullPath(candidate);
            }
        }

        // Prefer the MySQL Server tool that was provisioned for this private database.
        string provisioningRoot = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "DalleTraLAN_DEV_MYSQL");
        string provisionedDump = Path.Combine(
            provisioningRoot,
            "mysql-8.0.46-winx64",
            "bin",
            "mysqldump.exe");
        if (File.Exists(Path.Combine(provisioningRoot, "provisioning.complete"))
            && File.Exists(provisionedDump))
        {
            return provisionedDump;
        }

        string?[] roots =
        {
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)
        };

        foreach (var root in roots)
        {
            if (string.IsNullOrWhiteSpace(root))
            {
                continue;
            }

            string mysqlRoot = Path.Combine(root, "MySQL");
            if (!Directory.Exists(mysqlRoot))
            {
                continue;
            }

            // Server folders are tried in descending name order, so "MySQL Server 8.0" is tried
            // before "MySQL Server 5.7". The first folder containing bin\mysqldump.exe wins.
            foreach (var serverDir in Directory
                .GetDirectories(mysqlRoot, "MySQL Server *")
                .OrderByDescending(s => s))
            {
                string candidate = Path.Combine(serverDir, "bin", "mysqldump.exe");
                if (File.Exists(candidate))
                {
                    return candidate;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns 64 uppercase hex characters. ValidateBackupDatabase compares this case-insensitively
    /// against the sidecar's SHA256 line.
    /// </summary>
    private static string ComputeFileSha256(string path)
    {
        using var stream = File.OpenRead(path);
        return Convert.ToHexString(SHA256.HashData(stream));
    }

    /// <summary>
    /// Three checks must all pass. The first line starts with the mysqldump banner, the
    /// backtick-quoted schema name appears within the next 120 lines, and the last 4 KB contain the
    /// completion trailer. A truncated dump lacks the trailer.
    /// </summary>
    private static bool HasMySqlDumpSignature(string filePath)
    {
        using (var reader = new StreamReader(filePath, Encoding.UTF8, detectEncodingFromByteOrderMarks: true))
        {
            string? first = reader.ReadLine();
            if (first is null || !first.StartsWith("-- MySQL dump", StringComparison.Ordinal))
            {
                return false;
            }
            bool foundSchema = false;
            // Reading stops at 120 lines after the first, so a schema name that only appears
            // deeper in the file does not count.
            for (int line = 0; line < 120 && !reader.EndOfStream; line++)
            {
                string? text = reader.ReadLine();
                if (text is not null && text.Contains("`" + DevSchema + "`",
                    StringComparison.Ordinal))
                {
                    foundSchema = true;
                    break;
                }
            }
            if (!foundSchema)
            {
                return false;
            }
        }

        using var tail = File.OpenRead(filePath);
        // Reads the last 4096 bytes, or the whole file when it is shorter. The value can never
        // exceed 4096, so the checked cast cannot overflow.
        int tailLength = checked((int)Math.Min(4096L, tail.Length));
        tail.Seek(-tailLength, SeekOrigin.End);
        var bytes = new byte[tailLength];
        int total = 0;
        // Read may return fewer bytes than requested, so the loop keeps reading until the tail is
        // full or the stream ends.
        while (total < tailLength)
        {
            int read = tail.Read(bytes, total, tailLength - total);
            if (read == 0)
            {
                break;
            }
            total += read;
        }
        // The seek may land mid-way through a multibyte character, which can garble only the first
        // decoded character. The ASCII trailer is still found.
        string tailText = Encoding.UTF8.GetString(bytes, 0, total);
        return tailText.Contains("-- Dump completed on", StringComparison.Ordinal);
    }

    /// <summary>
    /// Best-effort removal for the catch path of CreateBackup. A null or blank path, meaning the
    /// file was never named, is ignored.
    /// </summary>
    private static void TryDeleteIncompleteNewBackup(string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception)
        {
            // Keep the backup/restore error as the rollback feedback.
        }
    }

    /// <summary>
    /// Gatekeeper for pruning. It runs only on the host, only if the shared maintenance lock can be
    /// taken at once, and only while the server is not read_only. Any error is swallowed, so a
    /// backup that already succeeded still reports success.
    /// </summary>
    private static void DeleteOldLanBackups(string backupFolder)
    {
        try
        {
            if (!GetLanServerSettings().IsLoopback)
            {
                return;
            }
            using var connection = GetConnection();
            connection.Open();
            // GET_LOCK with timeout 0 returns 1 only when the lock is free.
            // MasterResetBusinessData uses the same name, so pruning is skipped rather than
            // waiting while a reset or another prune holds it.
            using var command = new MySqlCommand("SELECT GET_LOCK(@name, 0)", connection);
            command.Parameters.AddWithValue("@name", "DalleTraLAN.Development.MasterReset");
            if (Convert.ToInt32(command.ExecuteScalar()) != 1)
            {
                return;
            }
            try
            {
                // Shared backups are pruned only while the SERVER is not read_only.
                using var maintenanceMode = new MySqlCommand("SELECT @@GLOBAL.read_only", connection);
                if (Convert.ToInt32(maintenanceMode.ExecuteScalar()) != 0)
                {
                    return;
                }
                DeleteOldLanBackupsCore(backupFolder);
            }
            finally
            {
                // The lock belongs to this session, so it is released on the same connection that
                // took it, even when pruning returns early.
                using var release = new MySqlCommand("SELECT RELEASE_LOCK(@name)", connection);
                release.Parameters.AddWithValue("@name", "DalleTraLAN.Development.MasterReset");
                release.ExecuteScalar();
            }
        }
        catch (Exception)
        {
            // Cleanup failure must not hide a valid backup or database operation.
        }
    }

    /// <summary>
    /// Deletes older backups of three fixed types, keeping the newest ten of each. It refuses to
    /// act outside the expected backup directory or while a maintenance marker exists. The markers
    /// are checked again before every deletion.
    /// </summary>
    private static void DeleteOldLanBackupsCore(string backupFolder)
    {
        if (!Directory.Exists(backupFolder))
        {
            return;
        }

        // Both paths are normalized and compared case-insensitively, so a trailing separator or
        // different casing still matches. Any other folder is left untouched.
        string expectedDirectory = Path.GetFullPath(GetLanMySqlBackupDirectory())
            .TrimEnd(Path.DirectorySeparatorChar);
        string actualDirectory = Path.GetFullPath(backupFolder)
            .TrimEnd(Path.DirectorySeparatorChar);
        if (!string.Equals(expectedDirectory, actualDirectory, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        string provisioningRoot = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "DalleTraLAN_DEV_MYSQL");
        string incompleteMarker = Path.Combine(
            provisioningRoot,
            "lan-maintenance-incomplete.marker");
        string finalizationMarker = Path.Combine(
            provisioningRoot,
            "lan-maintenance-finalization-ready.marker");
        // No pruning while a maintenance marker is present.
        if (File.Exists(incompleteMarker) || File.Exists(finalizationMarker))
        {
            return;
        }
        foreach (var operationType in new[] { "BeforeLogout", "BeforeMasterReset", "BeforeRestore" })
        {
            string prefix = "DalleTraLAN_MySQL_" + operationType + "_";
            var dumpPaths = Directory.GetFiles(backupFolder, prefix + "*.sql", SearchOption.TopDirectoryOnly)
                .Where(path =>
                {
                    string name = Path.GetFileName(path);
                    if (!name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                    // Exactly the current type, UTC timestamp, millisecond
                    // timestamp and 32 case-insensitive hexadecimal digits used
                    // by CreateBackup. Look-alike or external .sql files
                    // are never pruned.
                    if (!System.Text.RegularExpressions.Regex.IsMatch(
                        name.Substring(prefix.Length),
                        @"\A\d{8}_\d{6}_\d{3}_[0-9a-fA-F]{32}\.sql\z"))
                    {
                        return false;
                    }
                    // SQL files without a checksum sidecar are left in place.
                    return File.Exists(path + ".sha256");
                })
                .OrderByDescending(path => Path.GetFileName(path), StringComparer.OrdinalIgnoreCase)
                .ToArray();

            // Keep the 10 latest backups of each type. Older valid backups are
            // removed only after all retained ones validate.
            if (dumpPaths.Length > MaximumBackupsPerType)
            {
                bool retainedSetIsComplete = true;
                for (int retained = 0; retained < MaximumBackupsPerType; retained++)
                {
                    if (!ValidateBackupDatabase(dumpPaths[retained], out _))
                    {
                        retainedSetIsComplete = false;
                        break;
                    }
                }
                if (retainedSetIsComplete)
                {
                    for (int oldIndex = MaximumBackupsPerType; oldIndex < dumpPaths.Length; oldIndex++)
                    {
                        // File names are controlled by backup creation.
                        // Delete only these mysqldump-native SQL files here.
                        if (File.Exists(incompleteMarker)
                            || File.Exists(finalizationMarker))
                        {
                            return;
                        }
                        string oldFilePath = dumpPaths[oldIndex];
                        string oldChecksumPath = oldFilePath + ".sha256";
                        try
                        {
                            if (!File.Exists(oldFilePath) || !File.Exists(oldChecksumPath))
                            {
                                continue;
                            }
                            // An old backup that fails validation is kept rather than deleted, so
                            // only files that check out are removed.
                            if (!ValidateBackupDatabase(oldFilePath, out _))
                            {
                                continue;
                            }
                            if (File.Exists(incompleteMarker)
                            || File.Exists(finalizationMarker))
                            {
                                return;
                            }
                            // The dump is deleted before its sidecar. If the second delete fails,
                            // the orphaned sidecar no longer matches any dump the pattern looks
                            // for.
                            File.Delete(oldFilePath);
                            File.Delete(oldChecksumPath);
                        }
                        catch (Exception)
                        {
                            // Ignore individual cleanup failure.
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Checks, in order: the file exists, its name and extension, that the sidecar exists, the
    /// sidecar's four literal lines, the byte length, the SHA-256 hash and the dump signature. Any
    /// exception becomes a false result with its message.
    /// </summary>
    public static bool ValidateBackupDatabase(string backupFile, out string validationMessage)
    {
        validationMessage = string.Empty;
        try
        {
            if (string.IsNullOrWhiteSpace(backupFile) || !File.Exists(backupFile))
            {
                validationMessage = "The selected MySQL backup file does not exist.";
                return false;
            }
            if (!string.Equals(Path.GetExtension(backupFile), ".sql", StringComparison.OrdinalIgnoreCase)
                || !Path.GetFileName(backupFile).StartsWith("DalleTraLAN_MySQL_",
                    StringComparison.OrdinalIgnoreCase))
            {
                validationMessage = "The file is not a DalleTraLAN MySQL SQL backup.";
                return false;
            }

            string checksumPath = backupFile + ".sha256";
            if (!File.Exists(checksumPath))
            {
                validationMessage = "The MySQL backup checksum file is missing.";
                return false;
            }

            string[] checksum = File.ReadAllLines(checksumPath);
            // WriteAllLines ends the last line with a newline, and ReadAllLines does not yield an
            // extra empty entry for it, so a valid sidecar reads back as exactly four lines. The
            // length 71 is "SHA256=" (7 characters) plus 64 hex digits.
            if (checksum.Length != 4
                || checksum[0] != "DalleTraLAN-MySQL-Backup-v1"
                || checksum[1] != "Schema=" + DevSchema
                || !checksum[2].StartsWith("Bytes=", StringComparison.Ordinal)
                || !long.TryParse(checksum[2][6..], NumberStyles.None,
                    CultureInfo.InvariantCulture, out long expectedBytes)
                || !checksum[3].StartsWith("SHA256=", StringComparison.Ordinal)
                || checksum[3].Length != 71)
            {
                validationMessage = "The MySQL backup checksum file is not valid.";
                return false;
            }

            var fileInfo = new FileInfo(backupFile);
            // The cheap length comparison runs first, so a truncated or grown file fails without
            // hashing the whole file.
            if (fileInfo.Length != expectedBytes
                || !string.Equals(ComputeFileSha256(backupFile), checksum[3][7..],
                    StringComparison.OrdinalIgnoreCase)
                || !HasMySqlDumpSignature(backupFile))
            {
                validationMessage = "MySQL backup verification failed: the file may be incomplete or changed.";
                return false;
            }

            validationMessage = "MySQL backup file and checksum verified. A separate test restore is still required before relying on it.";
            return true;
        }
        catch (Exception ex)
        {
            validationMessage = "MySQL backup validation failed: " + ex.Message;
            return false;
        }
    }

    public static bool RestoreBackup(string backupFile, out string restoreMessage)
    {
        // Restoring remains deliberately blocked even if a caller bypasses the UI.
        restoreMessage = "MySQL restore is deliberately disabled until a verified, isolated restore workflow is implemented. No database was changed.";
        return false;
    }

    /// <summary>
    /// Administrator-only maintenance. After a verified safety backup it permanently
    /// removes all rows of the business tables (sales, payments, credit, stock,
    /// purchases, expenses, customers, products, categories, inventory items,
    /// expense categories and daily openings) from the LAN database.
    /// </summary>
    public static bool MasterResetBusinessData(out string resetMessage)
    {
        resetMessage = string.Empty;
        string safetyBackup = string.Empty;
        try
        {
            if (!UserSession.IsLoggedIn || !UserSession.IsAdmin)
            {
                resetMessage = "Only a signed-in administrator can perform Master Reset.";
                return false;
            }
            if (!IsLanServer)
            {
                resetMessage = "Master Reset must run on the configured LAN SERVER.";
                return false;
            }
            using (var liveConnection = GetConnection())
            {
                liveConnection.Open();
                using var liveMode = new MySqlCommand("SELECT @@GLOBAL.read_only", liveConnection);
                // A value of 1 means the server's global read_only flag is on. This reverses
                // DeleteOldLanBackups, which prunes only while the flag is 0.
                if (Convert.ToInt32(liveMode.ExecuteScalar()) != 1)
                {
                    resetMessage = "Master Reset is blocked: SERVER maintenance mode has not been enabled. No business data was changed.";
                    return false;
                }
            }
            // The backup is validated a second time after CreateBackup. On failure,
            // LastBackupError carries the reason into the message.
            if (!CreateBackup("BeforeMasterReset", out safetyBackup)
                || string.IsNullOrWhiteSpace(safetyBackup)
                || !ValidateBackupDatabase(safetyBackup, out _))
            {
                resetMessage = "Master Reset cancelled: a verified safety backup could not be created. "
                    + LastBackupError;
                return false;
            }
            using var connection = GetConnection();
            connection.Open();
            // DATABASE() confirms the session's default schema is DevSchema before any DELETE
            // runs.
            using (var verifySchema = new MySqlCommand("SELECT DATABASE()", connection))
            {
                if (!string.Equals(Convert.ToString(verifySchema.ExecuteScalar()),
                    DevSchema, StringComparison.Ordinal))
                {
                    throw new InvalidOperationException("Unexpected database. Reset refused.");
                }
            }
            // Taken with timeout 0 on the same session that will run the transaction. The finally
            // block releases it on that session whether the transaction commits or fails.
            using var lockCommand = new MySqlCommand("SELECT GET_LOCK(@name, 0)", connection);
            lockCommand.Parameters.AddWithValue("@name",
                "DalleTraLAN.Development.MasterReset");
            if (Convert.ToInt32(lockCommand.ExecuteScalar()) != 1)
            {
                throw new InvalidOperationException(
                    "Another maintenance action is running.");
            }
            try
            {
                // Child tables are listed before their parents. Every table is
                // emptied and verified inside one serializable transaction.
                var tables = new[]
                {
                    "AuditLogs", "CreditPayments", "CreditSales", "SalePayments", "SaleItems",
                    "StockMovements", "ProductInventory", "InventoryPurchases", "Expenses",
                    "Sales", "Customers", "Products", "Categories", "InventoryItems",
                    "ExpenseCategories", "DailyCashOpening", "DailyNonCashOpening"
                };
                using var transaction = connection.BeginTransaction(IsolationLevel.Serializable);
                try
                {
                    foreach (var table in tables)
                    {
                        using var deleteCommand = new MySqlCommand(
                            "DELETE FROM `" + table + "`", connection, transaction);
                        deleteCommand.ExecuteNonQuery();
                    }
                    // Counts are read inside the same transaction, so a non-zero count throws
                    // before Commit and the rollback undoes every delete.
                    foreach (var table in tables)
                    {
                        using var countCommand = new MySqlCommand(
                            "SELECT COUNT(*) FROM `" + table + "`", connection, transaction);
                        if (Convert.ToInt64(countCommand.ExecuteScalar()) != 0)
                        {
                            throw new InvalidOperationException(
                                "Post-reset verification failed for " + table);
                        }
                    }
                    transaction.Commit();
                }
                catch
                {
                    // A rollback error is ignored so the original exception is rethrown and
                    // reported.
                    try { transaction.Rollback(); }
                    catch (Exception) { }
                    throw;
                }
            }
            finally
            {
                using var releaseLock = new MySqlCommand("SELECT RELEASE_LOCK(@name)", connection);
                releaseLock.Parameters.AddWithValue(
                    "@name", "DalleTraLAN.Development.MasterReset");
                try { releaseLock.ExecuteScalar(); }
                catch (Exception) { }
            }
            resetMessage = "Business data reset successfully.\n\n" +
                           "Safety backup:\n" + safetyBackup;
            return true;
        }
        catch (Exception ex)
        {
            resetMessage = "Master Reset failed: " + ex.Message +
                           (string.IsNullOrEmpty(safetyBackup) ? string.Empty :
                            "\n\nSafety backup:\n" + safetyBackup);
            return false;
        }
    }


    /// <summary>
    /// Fills the fixed schema label and the backup folder, and counts BeforeLogout and
    /// BeforeRestore dumps in that folder by name pattern alone. Files without a sidecar or that
    /// fail validation are counted too, unlike in pruning.
    /// </summary>
    public static bool GetDatabaseInformation(
        out string databasePath,
        out long databaseSizeBytes,
        out DateTime lastModified,
        out string backupFolder,
        out int beforeLogoutBackupCount,
        out int beforeRestoreBackupCount)
    {
        databasePath = CurrentDatabasePath;
        databaseSizeBytes = 0;
        lastModified = DateTime.MinValue;
        backupFolder = GetLanMySqlBackupDirectory();
        beforeLogoutBackupCount = 0;
        beforeRestoreBackupCount = 0;

        try
        {
            // Backup counts are read from the local backup directory only.
            if (Directory.Exists(backupFolder))
            {
                beforeLogoutBackupCount = Directory.GetFiles(backupFolder, "DalleTraLAN_MySQL_BeforeLogout_*.sql").Length;
                beforeRestoreBackupCount = Directory.GetFiles(backupFolder, "DalleTraLAN_MySQL_BeforeRestore_*.sql").Length;
            }
            // A missing backup folder is not an error; the counts stay 0 and the method still
            // returns true.
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
