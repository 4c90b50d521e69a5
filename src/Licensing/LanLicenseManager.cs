using DalleTra.Data;

namespace DalleTra.Licensing
{
    /// <summary>
    /// Which computer of the LAN this is. It holds no licence check.
    /// </summary>
    public static class LanLicenseManager
    {
        /// <summary>
        /// True on the LAN SERVER, by the data layer's own test (DatabaseHelper.IsLanServer).
        /// </summary>
        public static bool IsServer => DatabaseHelper.IsLanServer;
    }
}
