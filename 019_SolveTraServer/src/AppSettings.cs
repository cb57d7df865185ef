/*
 * Holds static settings for a WebSocket server: its name, whether it runs secure, the URL scheme
 * derived from that, the candidate ports, the allowed origins, and a PKCS#12 certificate with its
 * password and hash. The operating system is detected once, and the three certificate properties
 * use the same version test, so they always pick the set that belongs together.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using OSVersionExtension;
using OperatingSystem = OSVersionExtension.OperatingSystem;

namespace SolveTra.Server
{
    internal static class AppSettings
    {
        public static readonly string UniqueName = "e-file [ID] - Asystent";
        public static readonly bool IsSecure = false;
        public static string Scheme => IsSecure ? "wss" : "ws";
        /// <summary>
        /// readonly fixes only the reference, so callers can still add or remove ports.
        /// </summary>
        public static readonly List<int> Ports = new List<int> { 10000, 10001, 10002, 10003 };
        public static readonly string[] Cors = new string[] { "https://online.dev.formsite.example", "https://www.formsite.example", "https://formsite.example", "https://www.formfill.example", "https://formfill.example" };
        /// <summary>
        /// Set once during static initialisation, so every certificate property sees the same value
        /// for the life of the process.
        /// </summary>
        private static readonly OperatingSystem OSType = OSVersion.GetOperatingSystem();

        #region sslCert
        private static readonly string _certBase64New = "<PKCS12_BASE64_PLACEHOLDER>";
        private static readonly string _certPasswordNew = "<CERT_PASSWORD_PLACEHOLDER>";
        private static readonly string _certHashNew = "f6665c19957dd8a54a0695e3abe0e6a4d5e0290c";

        private static readonly string _certBase64Legacy = "<PKCS12_BASE64_PLACEHOLDER>";
        private static readonly string _certPasswordLegacy = "<CERT_PASSWORD_PLACEHOLDER>";
        private static readonly string _certHashLegacy = "f6665c19957dd8a54a0695e3abe0e6a4d5e0290c";

        /// <summary>
        /// Vista, 7 and 8 get the legacy set; any other value, such as Windows 10, gets the new
        /// one.
        /// </summary>
        internal static string CertBase64
            => (OSType == OperatingSystem.WindowsVista
                   || OSType == OperatingSystem.Windows7
                   || OSType == OperatingSystem.Windows8
                  ? _certBase64Legacy
                  : _certBase64New);

        internal static string CertPassword
            => (OSType == OperatingSystem.WindowsVista
                   || OSType == OperatingSystem.Windows7
                   || OSType == OperatingSystem.Windows8
                  ? _certPasswordLegacy
                  : _certPasswordNew);

        public static string CertHash
            => (OSType == OperatingSystem.WindowsVista
                   || OSType == OperatingSystem.Windows7
                   || OSType == OperatingSystem.Windows8
                  ? _certHashLegacy
                  : _certHashNew);
        #endregion sslCert
    }
}
