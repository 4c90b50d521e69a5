namespace DalleTra
{
    /// <summary>
    /// The signed-in user. LoginForm fills it before returning OK; logout empties it.
    /// </summary>
    public static class UserSession
    {
        public static int CurrentUserId { get; set; }
        public static string CurrentUsername { get; set; } = string.Empty;
        public static string CurrentFullName { get; set; } = string.Empty;
        public static string CurrentRole { get; set; } = string.Empty;

        // "Admin" is the exact role DatabaseHelper.CreateUser stores for administrators.
        public static bool IsAdmin => CurrentRole == "Admin";

        public static bool IsLoggedIn => CurrentUserId > 0;

        public static void Clear()
        {
            CurrentUserId = 0;
            CurrentUsername = string.Empty;
            CurrentFullName = string.Empty;
            CurrentRole = string.Empty;
        }
    }
}
