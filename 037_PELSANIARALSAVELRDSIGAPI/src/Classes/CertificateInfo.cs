using PELSANIA.RALSAVEL.RD.SIG.API.Enumerators;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace PELSANIA.RALSAVEL.RD.SIG.API.Classes
{
    /// <summary>
    /// Informacje o certyfikacie.
    /// </summary>
    public class CertificateInfo
    {
        /// <summary>
        /// Dla kogo został wystawiony certyfikat.
        /// </summary>
        [Display(Name = "Wystawiony dla")]
        public string ForWho { get => Certificate.GetNameInfo(X509NameType.SimpleName, false); }

        /// <summary>
        /// Przez kogo został wystawiony certyfikat.
        /// </summary>
        [Display(Name = "Wystawiony przez")]
        public string FromWho { get => Certificate.IssuerName.Name; }

        /// <summary>
        /// Określa datę, od kiedy jest ważny certyfikat.
        /// </summary>
        [Display(Name = "Ważny od")]
        public DateTime ValidFrom { get => Certificate.NotBefore; }

        /// <summary>
        /// Określa datę, do kiedy jest ważny certyfikat.
        /// </summary>
        [Display(Name = "Ważny do")]
        public DateTime ValidTo { get => Certificate.NotAfter; }

        /// <summary>
        /// Określa numer seryjny certyfikatu.
        /// </summary>
        [Display(Name = "Numer seryjny")]
        public string ID { get => Certificate.SerialNumber; }

        /// <summary>
        /// Zwraca Certyfikat Microsoft.
        /// </summary>
        [Display(AutoGenerateField = false), Browsable(false)]
        public X509Certificate2 Certificate { get; protected set; }

        /// <summary>
        /// Flagi określające status certyfikatu.
        /// </summary>
        [Display(AutoGenerateField = false), Browsable(false)]
        public CertificateFlags Flags { get; protected set; }

        /// <summary>
        /// Komentarz do podpisu.
        /// </summary>
        [Browsable(false), Display(AutoGenerateField = false)]
        public string Comment { get => GetComment(); }

        /// <summary>
        /// Tworzy nowy obiekt certyfikatu.
        /// </summary>
        /// <param name="certificate">Certyfikat Microsoft.</param>
        public CertificateInfo(X509Certificate2 certificate)
        {
            // A null certificate is rejected here because every property of this class reads
            // through Certificate.
            Certificate = certificate ?? throw new ArgumentNullException();

            // Expired also covers a certificate whose validity has not yet started; both bounds
            // are checked against local time.
            if (Certificate.NotBefore > DateTime.Now || Certificate.NotAfter < DateTime.Now)
            {
                Flags |= CertificateFlags.Expired;
            }

            // ExpireSoon is set only for a certificate that is currently valid, so the two flags
            // never appear together.
            if (!Flags.HasFlag(CertificateFlags.Expired)) // jeżeli nie jest przeterminowany
            {
                // The threshold is seven days from now: a certificate ending in three days gets
                // ExpireSoon, one ending in ten does not.
                if (Certificate.NotAfter < DateTime.Now.AddDays(7)) // i straci ważność w ciągu 7 dni
                {
                    Flags |= CertificateFlags.ExpireSoon;
                }
            }

            // ForSigning is set if any one of the listed extensions qualifies; a certificate with
            // neither extension stays without it.
            foreach (var extension in Certificate?.Extensions)
            {
                if (extension is X509KeyUsageExtension usage)
                {
                    // Either of the two key-usage bits is enough to mark the certificate for
                    // signing.
                    if (
                        usage.KeyUsages.HasFlag(X509KeyUsageFlags.DigitalSignature) || // Wspiera cyfrowe podpisy
                        usage.KeyUsages.HasFlag(X509KeyUsageFlags.NonRepudiation) // Niezaprzeczalność
                        )
                    {
                        Flags |= CertificateFlags.ForSigning;
                    }
                }
                else if (extension is X509EnhancedKeyUsageExtension enhancedUsage)
                {
                    foreach (var oid in enhancedUsage?.EnhancedKeyUsages)
                    {
                        // Only these two extended-usage identifiers count; any other purpose
                        // leaves the flag unchanged.
                        if (
                            oid.Value == "1.3.6.1.4.1.311.10.3.12" || // Signing of trust list
                            oid.Value == "1.3.6.1.5.5.7.3.3" // Code signing
                            )
                        {
                            Flags |= CertificateFlags.ForSigning;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a single sentence from all flags that apply, or an empty string when none do.
        /// </summary>
        private string GetComment()
        {
            List<String> reasons = new List<String>();
            if (Flags.HasFlag(CertificateFlags.ForSigning) == false)
            {
                reasons.Add("nie jest przeznaczony do podpisywania");
            }

            if (Flags.HasFlag(CertificateFlags.Expired) == true)
            {
                reasons.Add("jest przeterminowany");
            }

            if (Flags.HasFlag(CertificateFlags.ExpireSoon) == true)
            {
                reasons.Add("niedługo straci ważność");
            }

            if (reasons.Count > 0)
            {
                // Reasons are joined with ", " and end with a full stop, e.g. "Certyfikat jest
                // przeterminowany, nie jest przeznaczony...". The actual order follows the checks
                // above.
                return "Certyfikat " + reasons.Aggregate("", (all, next) => all += (all.Length == 0 ? "" : ", ") + next) + ".";
            }

            return "";
        }
    }
}
