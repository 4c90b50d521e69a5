using MySqlConnector;

namespace DalleTra.Data
{
    public static partial class DatabaseHelper
    {
        // ============================================================
        // DATABASE BACKUP / RESTORE
        // ============================================================

        public static string LastBackupError { get; private set; } = string.Empty;
    }
}
