using System;

namespace PELSANIA.RALSAVEL.RD.SIG.API.Enumerators
{
    /// <summary>
    /// Użyteczne flagi certyfikatów.
    /// </summary>
    [Flags]
    public enum CertificateFlags
    {
        /// <summary>
        /// Certyfikat do podpisywania.
        /// </summary>
        ForSigning = 0x0001,

        /// <summary>
        /// Wygasł.
        /// </summary>
        Expired = 0x0002,

        /// <summary>
        /// Zaraz wygaśnie.
        /// </summary>
        ExpireSoon = 0x0004
    }
}
