using PELSANIA.RALSAVEL.RD.SIG.API.AuthorizingData.Schemes;
using PELSANIA.RALSAVEL.RD.SIG.API.Enumerators;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace PELSANIA.RALSAVEL.RD.SIG.API.Classes
{
    /// <summary>
    /// Lista z informacją o podpisach.
    /// </summary>
    public class SignaturesInfo : ReadOnlyCollection<SignatureInfo>
    {
        /// <summary>
        /// Tworzy nową listę z informacjami o podpisie.
        /// </summary>
        /// <param name="signatureInfos">Zwracana lista.</param>
        public SignaturesInfo(IList<SignatureInfo> signatureInfos) : base(signatureInfos)
        {
        }

        /// <summary>
        /// Check if the collection contains at least one certificate with a given serial number & thumbprint
        /// </summary>
        /// <param name="certificate">Certificate to check.</param>
        /// <returns>True, if collection contains at least one signature with a given certificate.</returns>
        public bool Contains(X509Certificate2 certificate)
        {
            // Only qualified and trusted-profile signatures are searched. Both serial number and
            // thumbprint must match.
            return this.Where(s => s.Type == SignType.PodpisKwalifikowany || s.Type == SignType.ProfilZaufany).SelectMany(s => s.Certificates).Where(c => c.SerialNumber == certificate.SerialNumber && c.Thumbprint == certificate.Thumbprint).Any();
        }

        /// <summary>
        /// Check if the collection contains at least one signature with a given authorizing data.
        /// </summary>
        /// <param name="autchorizingData">Authorizing data to check.</param>
        /// <returns>True, if collection contains at least one signature with a given authorizing data.</returns>
        public bool Contains(DaneAutoryzujace autchorizingData)
        {
            // Names and identifier compare without regard to case. The identifier kind must match
            // exactly, and birth dates compare by day only.
            return this.Where(s => s.Type == SignType.DaneAutoryzujace).Select(s => s.Signature).Cast<DaneAutoryzujace>().Where(a => string.Compare(a.ImiePierwsze, autchorizingData.ImiePierwsze, true) == 0 && string.Compare(a.Nazwisko, autchorizingData.Nazwisko, true) == 0 && string.Compare(a.Item, autchorizingData.Item, true) == 0 && a.ItemElementName == autchorizingData.ItemElementName && a.DataUrodzenia.Date == autchorizingData.DataUrodzenia.Date).Any();
        }
    }
}
