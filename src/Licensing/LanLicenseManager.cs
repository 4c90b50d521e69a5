using DalleTra.Data;

namespace DalleTra.Licensing
{
    /// <summary>
    /// Whether this computer is the licensed LAN SERVER.
    /// </summary>
    public static class LanLicenseManager
    {
        private const string ServerMachineIdKey = "DalleTraLAN.Licence.ServerMachineId.v1";

        /// <summary>
        /// True only on the LAN SERVER (DatabaseHelper.IsLanServer) whose ApplicationSettings hold a
        /// non-blank SERVER licence identity (the ServerMachineId row that restore also requires).
        /// Nothing in these sources records that row.
        /// </summary>
        public static bool IsServer =>
            DatabaseHelper.IsLanServer &&
            !string.IsNullOrWhiteSpace(DatabaseHelper.GetSetting(ServerMachineIdKey));
    }
}
