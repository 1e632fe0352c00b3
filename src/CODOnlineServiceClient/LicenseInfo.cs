/*
 * Holds the current licence's data in static fields shared across the program; the strings start
 * empty, not null.
 */
using System;

namespace AcRemoveApplicationsAEC.CODOnlineServiceClient {
    /// <summary>
    /// Die Daten der aktuellen Lizenz.
    /// </summary>
    public static class LicenseInfo {
        public static string licenseID = "";
        public static int toolID;
        public static DateTime validTo;
        public static string licenseType = "";
        public static string key = "";
    }
}
