/*
 * Holds the full set of extensions for one certificate. It keeps one object for each known
 * extension kind plus a growable list of custom extensions. Every known extension object is
 * created up front and is cleared in place by ClearExtensions rather than replaced. Some
 * properties have setters that swap in a different instance, while others are read-only. The
 * custom list is reached by index and resized through OtherCount, which appends blank entries or
 * drops entries from the end. FIncluded is a plain integer that ClearExtensions resets to zero and
 * that this class does not otherwise interpret.
 */
using System.Collections;

namespace SBX509Ext
{
    /// <summary>
    /// Aggregates every X.509 extension we know about plus arbitrary “other” ones.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto,
        CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElCertificateExtensions
    {
        /// <summary>
        /// Each known-extension field points to a live object from construction on. A setter may
        /// later replace it, and ClearExtensions calls Clear on whatever instance is current, so a
        /// value assigned through a setter must be non-null for that call to succeed.
        /// </summary>
        protected internal TElAuthorityKeyIdentifierExtension FAuthorityKeyIdentifier;
        protected internal TElSubjectKeyIdentifierExtension FSubjectKeyIdentifier;
        protected internal TElKeyUsageExtension FKeyUsage;
        protected internal TElPrivateKeyUsagePeriodExtension FPrivateKeyUsagePeriod;
        protected internal TElCertificatePoliciesExtension FCertificatePolicies;
        protected internal TElPolicyMappingsExtension FPolicyMappings;
        protected internal TElAlternativeNameExtension FSubjectAlternativeName;
        protected internal TElAlternativeNameExtension FIssuerAlternativeName;
        protected internal TElBasicConstraintsExtension FBasicConstraints;
        protected internal TElNameConstraintsExtension FNameConstraints;
        protected internal TElPolicyConstraintsExtension FPolicyConstraints;
        protected internal TElExtendedKeyUsageExtension FExtendedKeyUsage;
        protected internal TElCRLDistributionPointsExtension FCRLDistributionPoints;
        protected internal TElAuthorityInformationAccessExtension FAuthorityInformationAccess;
        protected internal TElNetscapeCertTypeExtension FNetscapeCertType;
        protected internal TElNetscapeComment FNetscapeComment;
        protected internal TElNetscapeCAPolicy FNetscapeCAPolicy;
        protected internal TElNetscapeCARevokeURL FNetscapeCARevokeURL;
        protected internal TElNetscapeRevokeURL FNetscapeRevokeURL;
        protected internal TElNetscapeServerName FNetscapeServerName;
        protected internal TElNetscapeBaseURL FNetscapeBaseURL;
        protected internal TElNetscapeRenewalURL FNetscapeRenewalURL;
        protected internal TElCommonName FCommonName;
        protected internal TElSubjectDirectoryAttributesExtension FSubjectDirectoryAttributes;

        /// <summary>
        /// Stored and returned as is. Its only handling here is being reset to 0 in
        /// ClearExtensions.
        /// </summary>
        protected internal int FIncluded;
        /// <summary>
        /// Extensions without a dedicated field, stored as TElCustomExtension in insertion order.
        /// </summary>
        protected internal ArrayList FOtherList;

        // -------------- internal helpers ----------------
        protected internal void ClearOtherList() => FOtherList.Clear();

        /// <summary>
        /// Out-of-range indexes throw from ArrayList, and a non-TElCustomExtension entry would come
        /// back as null through the as cast.
        /// </summary>
        protected internal TElCustomExtension GetOtherExtensions(int Index) =>
            FOtherList[Index] as TElCustomExtension;

        protected internal int GetOtherCount() => FOtherList.Count;

        /// <summary>
        /// Resizes the custom list to exactly Value entries. With 3 entries, Value 1 removes index
        /// 2 and then index 1, and Value 5 appends two new empty TElCustomExtension objects. An
        /// equal Value changes nothing.
        /// </summary>
        protected internal void SetOtherCount(int Value)
        {
            if (Value < FOtherList.Count)
                while (FOtherList.Count > Value)
                {
                    var elt = FOtherList[FOtherList.Count - 1] as TElCustomExtension;
                    FOtherList.RemoveAt(FOtherList.Count - 1);
                }
            else if (Value > FOtherList.Count)
                while (FOtherList.Count < Value)
                    FOtherList.Add(new TElCustomExtension());
        }

        // --------------- ctor  -------------------------
        public TElCertificateExtensions()
        {
            // Every known extension is built eagerly, so the getters never return null unless a
            // setter assigned one.
            FAuthorityKeyIdentifier = new TElAuthorityKeyIdentifierExtension();
            FSubjectKeyIdentifier = new TElSubjectKeyIdentifierExtension();
            FKeyUsage = new TElKeyUsageExtension();
            FPrivateKeyUsagePeriod = new TElPrivateKeyUsagePeriodExtension();
            // The subject and issuer alternative names share one type and differ only by this
            // constructor flag: false for subject, true for issuer.
            FSubjectAlternativeName = new TElAlternativeNameExtension(false);
            FIssuerAlternativeName = new TElAlternativeNameExtension(true);
            FBasicConstraints = new TElBasicConstraintsExtension();
            FExtendedKeyUsage = new TElExtendedKeyUsageExtension();
            FPolicyMappings = new TElPolicyMappingsExtension();
            FNameConstraints = new TElNameConstraintsExtension();
            FPolicyConstraints = new TElPolicyConstraintsExtension();
            FCertificatePolicies = new TElCertificatePoliciesExtension();
            FCRLDistributionPoints = new TElCRLDistributionPointsExtension();
            FAuthorityInformationAccess = new TElAuthorityInformationAccessExtension();
            FNetscapeCertType = new TElNetscapeCertTypeExtension();
            FNetscapeCAPolicy = new TElNetscapeCAPolicy();
            FNetscapeCARevokeURL = new TElNetscapeCARevokeURL();
            FNetscapeRevokeURL = new TElNetscapeRevokeURL();
            FNetscapeServerName = new TElNetscapeServerName();
            FNetscapeBaseURL = new TElNetscapeBaseURL();
            FNetscapeRenewalURL = new TElNetscapeRenewalURL();
            FNetscapeComment = new TElNetscapeComment();
            FCommonName = new TElCommonName();
            FSubjectDirectoryAttributes = new TElSubjectDirectoryAttributesExtension();

            FOtherList = new ArrayList();
        }

        // ------------- public methods --------------------
        public bool RemoveOther(int Index)
        {
            // Returns false when Index is at or past the end, leaving the list unchanged.
            // Otherwise it removes the entry and later entries shift down by one.
            if (Index < FOtherList.Count)
            {
                FOtherList.RemoveAt(Index);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Resets the collection without replacing objects, so references callers already hold to
        /// the known extensions stay attached to this collection. The custom list, by contrast, is
        /// emptied and its entries are dropped.
        /// </summary>
        public void ClearExtensions()
        {
            FAuthorityKeyIdentifier.Clear();
            FSubjectKeyIdentifier.Clear();
            FKeyUsage.Clear();
            FPrivateKeyUsagePeriod.Clear();
            FCertificatePolicies.Clear();
            FPolicyMappings.Clear();
            FSubjectAlternativeName.Clear();
            FIssuerAlternativeName.Clear();
            FBasicConstraints.Clear();
            FNameConstraints.Clear();
            FPolicyConstraints.Clear();
            FExtendedKeyUsage.Clear();
            FCRLDistributionPoints.Clear();
            FAuthorityInformationAccess.Clear();
            FNetscapeCertType.Clear();
            FNetscapeComment.Clear();
            FNetscapeCAPolicy.Clear();
            FNetscapeCARevokeURL.Clear();
            FNetscapeRevokeURL.Clear();
            FNetscapeServerName.Clear();
            FNetscapeBaseURL.Clear();
            FNetscapeRenewalURL.Clear();
            FCommonName.Clear();
            FSubjectDirectoryAttributes.Clear();
            ClearOtherList();

            // The included value is reset together with the extensions so that it does not outlive
            // the data it goes with.
            FIncluded = 0;
        }

        // ------------- property accessors -------------
        public TElAuthorityKeyIdentifierExtension AuthorityKeyIdentifier => FAuthorityKeyIdentifier;
        public TElSubjectKeyIdentifierExtension SubjectKeyIdentifier => FSubjectKeyIdentifier;
        /// <summary>
        /// Setting this replaces the stored extension object, and later ClearExtensions calls act
        /// on the new instance, not the old one.
        /// </summary>
        public TElKeyUsageExtension KeyUsage { get => FKeyUsage; set => FKeyUsage = value; }
        public TElPrivateKeyUsagePeriodExtension PrivateKeyUsagePeriod { get => FPrivateKeyUsagePeriod; set => FPrivateKeyUsagePeriod = value; }
        public TElCertificatePoliciesExtension CertificatePolicies => FCertificatePolicies;
        public TElPolicyMappingsExtension PolicyMappings { get => FPolicyMappings; set => FPolicyMappings = value; }
        public TElAlternativeNameExtension SubjectAlternativeName { get => FSubjectAlternativeName; set => FSubjectAlternativeName = value; }
        public TElAlternativeNameExtension IssuerAlternativeName { get => FIssuerAlternativeName; set => FIssuerAlternativeName = value; }
        public TElBasicConstraintsExtension BasicConstraints { get => FBasicConstraints; set => FBasicConstraints = value; }
        public TElNameConstraintsExtension NameConstraints => FNameConstraints;
        public TElPolicyConstraintsExtension PolicyConstraints { get => FPolicyConstraints; set => FPolicyConstraints = value; }
        public TElExtendedKeyUsageExtension ExtendedKeyUsage => FExtendedKeyUsage;
        public TElCRLDistributionPointsExtension CRLDistributionPoints => FCRLDistributionPoints;
        public TElAuthorityInformationAccessExtension AuthorityInformationAccess => FAuthorityInformationAccess;
        public TElNetscapeCertTypeExtension NetscapeCertType { get => FNetscapeCertType; set => FNetscapeCertType = value; }
        public TElNetscapeComment NetscapeComment { get => FNetscapeComment; set => FNetscapeComment = value; }
        public TElNetscapeBaseURL NetscapeBaseURL { get => FNetscapeBaseURL; set => FNetscapeBaseURL = value; }
        public TElNetscapeRevokeURL NetscapeRevokeURL { get => FNetscapeRevokeURL; set => FNetscapeRevokeURL = value; }
        public TElNetscapeCARevokeURL NetscapeCARevokeURL { get => FNetscapeCARevokeURL; set => FNetscapeCARevokeURL = value; }
        public TElNetscapeRenewalURL NetscapeRenewalURL { get => FNetscapeRenewalURL; set => FNetscapeRenewalURL = value; }
        public TElNetscapeCAPolicy NetscapeCAPolicy { get => FNetscapeCAPolicy; set => FNetscapeCAPolicy = value; }
        public TElNetscapeServerName NetscapeServerName { get => FNetscapeServerName; set => FNetscapeServerName = value; }
        public TElCommonName CommonName { get => FCommonName; set => FCommonName = value; }
        public TElSubjectDirectoryAttributesExtension SubjectDirectoryAttributes => FSubjectDirectoryAttributes;

        /// <summary>
        /// IndexerName gives the compiled indexer the name OtherExtensions. The indexer only reads
        /// the custom list and has no setter.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("OtherExtensions")]
        public TElCustomExtension this[int Index] => GetOtherExtensions(Index);
        /// <summary>
        /// Reading gives the custom list length. Writing grows or shrinks the list to that length
        /// through SetOtherCount.
        /// </summary>
        public int OtherCount { get => GetOtherCount(); set => SetOtherCount(value); }

        /// <summary>
        /// Plain storage with no validation, so any integer is accepted.
        /// </summary>
        public int Included { get => FIncluded; set => FIncluded = value; }
    }
}
