/*
 * Manages user accounts: creating them, checking logins, listing them, switching them active or
 * inactive, and setting passwords by reset or by change with the current password. Each method
 * opens its own connection from GetConnection and runs its own commands without a transaction.
 * Passwords and the admin recovery code are stored only as values from HashPassword and checked
 * with VerifyPassword. The recovery code lives in settings under "AdminRecoveryCodeHash", not in
 * Users.
 */
using MySqlConnector;
using System;
using System.Data;

namespace DalleTra.Data
{
    public static partial class DatabaseHelper
    {
        /// <summary>
        /// Username, full name and role are trimmed before checking, but the password is not, so
        /// its length counts spaces. The role must match "Admin" or "User" exactly, case included.
        /// A null argument throws NullReferenceException from Trim or Length.
        /// </summary>
        public static int CreateUser(
            string username,
            string fullName,
            string password,
            string role)
        {
            username = username.Trim();
            fullName = fullName.Trim();
            role = role.Trim();

            if (username == "")
            {
                throw new ArgumentException("Username is required.");
            }

            if (fullName == "")
            {
                throw new ArgumentException("Full name is required.");
            }

            // The length is of the raw string, so six spaces pass this check.
            if (password.Length < 6)
            {
                throw new ArgumentException(
                    "Password must contain at least 6 characters.");
            }

            if (role != "Admin" && role != "User")
            {
                throw new ArgumentException("Invalid user role.");
            }

            string passwordHash = HashPassword(password);

            using var connection = GetConnection();
            connection.Open();

            using var command = connection.CreateCommand();

            // The same command inserts the row, marks it active and reads LAST_INSERT_ID(), so the
            // new id comes from this connection's insert.
            command.CommandText =
                @"INSERT INTO Users
(
    Username,
    FullName,
    PasswordHash,
    Role,
    IsActive
)
VALUES
(
    @Username,
    @FullName,
    @PasswordHash,
    @Role,
    1
);

SELECT LAST_INSERT_ID();";

            command.Parameters.AddWithValue("@Username", username);
            command.Parameters.AddWithValue("@FullName", fullName);
            command.Parameters.AddWithValue("@PasswordHash", passwordHash);
            command.Parameters.AddWithValue("@Role", role);

            // The scalar is widened to Int64 first, then narrowed, so an id above Int32.MaxValue
            // throws OverflowException instead of wrapping.
            return Convert.ToInt32(
                Convert.ToInt64(
                    command.ExecuteScalar()));
        }

        /// <summary>
        /// Every false return leaves the out values as 0 and empty strings, because they are filled
        /// only after the hash check passes. Only active accounts are found, and the password is
        /// used untrimmed.
        /// </summary>
        public static bool ValidateLogin(
            string username,
            string password,
            out int userId,
            out string dbUsername,
            out string fullName,
            out string role)
        {
            userId = 0;
            dbUsername = string.Empty;
            fullName = string.Empty;
            role = string.Empty;

            username = username.Trim();

            if (username == "" || string.IsNullOrEmpty(password))
            {
                return false;
            }

            using var connection = GetConnection();
            connection.Open();

            using var command = connection.CreateCommand();

            command.CommandText =
                @"SELECT
    Id,
    Username,
    FullName,
    PasswordHash,
    Role
FROM Users
WHERE Username = @Username
  AND IsActive = 1
LIMIT 1;";

            command.Parameters.AddWithValue("@Username", username);

            using var reader = command.ExecuteReader();

            // An unknown or inactive username gives the same false as a wrong password, so the
            // caller cannot tell the cases apart.
            if (!reader.Read())
            {
                return false;
            }

            int foundId = Convert.ToInt32(reader["Id"]);
            string foundUsername =
                reader["Username"]?.ToString() ?? string.Empty;

            string foundFullName =
                reader["FullName"]?.ToString() ?? string.Empty;

            string storedHash =
                reader["PasswordHash"]?.ToString() ?? string.Empty;

            string foundRole =
                reader["Role"]?.ToString() ?? string.Empty;

            // The stored hash is read before checking. A NULL column becomes an empty string and
            // is passed to VerifyPassword as is.
            if (!VerifyPassword(password, storedHash))
            {
                return false;
            }

            userId = foundId;
            dbUsername = foundUsername;
            fullName = foundFullName;
            role = foundRole;

            return true;
        }

        /// <summary>
        /// Returns every user, active or not, with a computed Status text column and no password
        /// hash. The table is loaded before the reader and connection are disposed.
        /// </summary>
        public static DataTable GetUsers()
        {
            using var connection = GetConnection();
            connection.Open();

            using var command = connection.CreateCommand();

            command.CommandText =
                @"SELECT
    Id,
    Username,
    FullName,
    Role,
    CASE
        WHEN IsActive = 1 THEN 'Active'
        ELSE 'Inactive'
    END AS Status,
    CreatedAt
FROM Users
ORDER BY FullName, Username;";

            using var reader = command.ExecuteReader();

            var dt = new DataTable();
            dt.Load(reader);

            return dt;
        }

        public static void SetUserActiveStatus(int userId, bool isActive)
        {
            using var connection = GetConnection();
            connection.Open();

            using var command = connection.CreateCommand();

            command.CommandText =
                @"UPDATE Users
SET IsActive = @IsActive
WHERE Id = @UserId;";

            command.Parameters.AddWithValue(
                "@IsActive",
                isActive ? 1 : 0);

            command.Parameters.AddWithValue("@UserId", userId);

            int rows = command.ExecuteNonQuery();

            // Zero reported rows is treated as an unknown id.
            if (rows == 0)
            {
                throw new InvalidOperationException(
                    "The selected user could not be found.");
            }
        }

        /// <summary>
        /// Succeeds only for an active user whose role is exactly 'Admin'. Otherwise it returns
        /// false with userId 0 and an empty name.
        /// </summary>
        public static bool GetAdministratorForRecovery(
            string username,
            out int userId,
            out string fullName)
        {
            userId = 0;
            fullName = string.Empty;

            username = username.Trim();

            if (username == "")
            {
                return false;
            }

            using var connection = GetConnection();
            connection.Open();

            using var command = connection.CreateCommand();

            command.CommandText =
                @"SELECT
    Id,
    FullName
FROM Users
WHERE Username = @Username
  AND Role = 'Admin'
  AND IsActive = 1
LIMIT 1;";

            command.Parameters.AddWithValue("@Username", username);

            using var reader = command.ExecuteReader();

            if (!reader.Read())
            {
                return false;
            }

            userId = Convert.ToInt32(reader["Id"]);
            fullName =
                reader["FullName"]?.ToString() ?? string.Empty;

            return true;
        }

        /// <summary>
        /// The code is trimmed before the length check and hashing. "  abc1234  " therefore counts
        /// as 7 characters and is rejected. Because VerifyAdminRecoveryCode also trims, spaces
        /// around the code do not matter at either step.
        /// </summary>
        public static void SaveAdminRecoveryCode(string recoveryCode)
        {
            recoveryCode = recoveryCode.Trim();

            if (recoveryCode.Length < 8)
            {
                throw new ArgumentException(
                    "The recovery code must contain at least 8 characters.");
            }

            string recoveryCodeHash =
                HashPassword(recoveryCode);

            SaveSetting(
                "AdminRecoveryCodeHash",
                recoveryCodeHash);
        }

        /// <summary>
        /// A stored value that is empty or only whitespace counts as no code.
        /// </summary>
        public static bool HasAdminRecoveryCode()
        {
            string savedHash = GetSetting(
                "AdminRecoveryCodeHash",
                string.Empty);

            return !string.IsNullOrWhiteSpace(savedHash);
        }

        /// <summary>
        /// Empty input or a missing stored hash returns false before VerifyPassword is called.
        /// </summary>
        public static bool VerifyAdminRecoveryCode(
            string recoveryCode)
        {
            recoveryCode = recoveryCode.Trim();

            if (recoveryCode == "")
            {
                return false;
            }

            string savedHash = GetSetting(
                "AdminRecoveryCodeHash",
                string.Empty);

            if (string.IsNullOrWhiteSpace(savedHash))
            {
                return false;
            }

            return VerifyPassword(recoveryCode, savedHash);
        }

        /// <summary>
        /// Unlike ChangeUserPassword, this needs neither the current password nor an active
        /// account. It applies the same untrimmed six-character rule.
        /// </summary>
        public static void ResetUserPassword(
            int userId,
            string newPassword)
        {
            if (newPassword.Length < 6)
            {
                throw new ArgumentException(
                    "The password must contain at least 6 characters.");
            }

            string passwordHash = HashPassword(newPassword);

            using var connection = GetConnection();
            connection.Open();

            using var command = connection.CreateCommand();

            command.CommandText =
                @"UPDATE Users
SET PasswordHash = @PasswordHash
WHERE Id = @UserId;";

            command.Parameters.AddWithValue(
                "@PasswordHash",
                passwordHash);

            command.Parameters.AddWithValue("@UserId", userId);

            int rows = command.ExecuteNonQuery();

            if (rows == 0)
            {
                throw new InvalidOperationException(
                    "The selected user could not be found.");
            }
        }

        /// <summary>
        /// The checks run in order: id, current password, new password length. Then the stored hash
        /// of an active user is read and verified, and only then is the new hash written on the
        /// same connection. No transaction joins the read and the update.
        /// </summary>
        public static void ChangeUserPassword(
            int userId,
            string currentPassword,
            string newPassword)
        {
            if (userId <= 0)
            {
                throw new ArgumentException(
                    "A valid user is required.");
            }

            if (string.IsNullOrEmpty(currentPassword))
            {
                throw new ArgumentException(
                    "The current password is required.");
            }

            if (newPassword.Length < 6)
            {
                throw new ArgumentException(
                    "The new password must contain at least 6 characters.");
            }

            using var connection = GetConnection();
            connection.Open();

            using (var selectCommand = connection.CreateCommand())
            {
                selectCommand.CommandText =
                    @"SELECT PasswordHash
FROM Users
WHERE Id = @UserId
  AND IsActive = 1
LIMIT 1;";

                selectCommand.Parameters.AddWithValue(
                    "@UserId",
                    userId);

                object? result =
                    selectCommand.ExecuteScalar();

                // Null means there is no active row with this id, and DBNull means the hash column
                // is NULL. Both are reported as a missing account.
                if (result == null || result == DBNull.Value)
                {
                    throw new InvalidOperationException(
                        "The user account could not be found.");
                }

                string storedHash =
                    result.ToString() ?? string.Empty;

                if (!VerifyPassword(
                        currentPassword,
                        storedHash))
                {
                    // A wrong current password throws UnauthorizedAccessException, which is
                    // distinct from the InvalidOperationException thrown for a missing account.
                    throw new UnauthorizedAccessException(
                        "The current password is incorrect.");
                }
            }

            // The new hash is computed only after the current password has been verified.
            string newPasswordHash =
                HashPassword(newPassword);

            using (var updateCommand = connection.CreateCommand())
            {
                updateCommand.CommandText =
                    @"UPDATE Users
SET PasswordHash = @PasswordHash
WHERE Id = @UserId;";

                updateCommand.Parameters.AddWithValue(
                    "@PasswordHash",
                    newPasswordHash);

                updateCommand.Parameters.AddWithValue(
                    "@UserId",
                    userId);

                int rows =
                    updateCommand.ExecuteNonQuery();

                // The update matches by id alone, so it still succeeds if the account was made
                // inactive after the select.
                if (rows == 0)
                {
                    throw new InvalidOperationException(
                        "The password could not be changed.");
                }
            }
        }
    }
}
