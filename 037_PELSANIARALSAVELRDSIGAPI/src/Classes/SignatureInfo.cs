/*
 * Turns one signature object into display data: the signer's name, subject identifier, signature
 * kind, signing time and embedded certificates. The constructor stores the object and dispatches
 * on its runtime type to a family of ExtractInfo overloads. These cover an XAdES XML signature,
 * authorizing data, or a PDF signature. The overloads walk nested structures and feed the results
 * into the two Assign methods. Those methods keep the first accepted values, so the order in which
 * the overloads run decides which source wins. Certificates met along the way are collected into a
 * private list exposed read-only through Certificates.
 */
using PELSANIA.RALSAVEL.RD.Base;
using PELSANIA.RALSAVEL.RD.Entity;
using PELSANIA.RALSAVEL.RD.SIG.API.AuthorizingData.Schemes;
using PELSANIA.RALSAVEL.RD.SIG.API.Enumerators;
using PELSANIA.RALSAVEL.RD.SIG.API.Schemes.PZ;
using PELSANIA.RALSAVEL.RD.SIG.API.Schemes.XAdES;
using PELSANIA.RALSAVEL.RD.SIG.API.Utilities;
using SBCMS;
using SBCustomCertStorage;
using SBPAdES;
using SBPDF;
using SBPDFSecurity;
using SBX509;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Xml;
using ItemsChoiceType = PELSANIA.RALSAVEL.RD.SIG.API.Schemes.XAdES.ItemsChoiceType;

namespace PELSANIA.RALSAVEL.RD.SIG.API.Classes
{
    /// <summary>
    /// Informacje na temat podpisu
    /// </summary>
    public class SignatureInfo
    {
        /// <summary>
        /// Backing list for Certificates. Every certificate passed to ExtractInfo(X509Certificate2)
        /// is appended here, and it shows up through the read-only wrapper.
        /// </summary>
        private List<X509Certificate2> certificates;

        /// <summary>
        /// Nazwa podmiotu.
        /// </summary>
        [Display(Name = "Podmiot")]
        public string Subject { get; private set; }

        /// <summary>
        /// Rodzaj ID podmiotu.
        /// </summary>
        [Display(Name = "Rodzaj ID")]
        public string IdType
        {
            get
            {
                // Read once into a local, so the null check and the Description call use the same
                // object.
                SubjectId subjectId = SubjectId;
                if (subjectId == null)
                {
                    return null;
                }

                return subjectId.Type.Description();
            }
        }

        /// <summary>
        /// Pełny podmiotu wraz z kodem kraju.
        /// </summary>
        [Display(Name = "ID")]
        public string IdFull { get => SubjectId?.GetIdFull(); }

        /// <summary>
        /// Rodzaj podpisu.
        /// </summary>
        [Display(AutoGenerateField = false), Browsable(false)]
        public SignType Type { get; private set; }

        /// <summary>
        /// Rodzaj podpisu.
        /// </summary>
        [Display(Name = "Typ podpisu")]
        public string TypeText { get => Type.Description(); }

        /// <summary>
        /// Data i czas podpisania.
        /// </summary>
        [Display(Name = "Czas podpisania")]
        public DateTime? SigningTime { get; private set; }

        /// <summary>
        /// Identyfikator podmiotu.
        /// </summary>
        [Display(AutoGenerateField = false), Browsable(false)]
        public SubjectId SubjectId { get; private set; }

        /// <summary>
        /// Obecny podpis.
        /// </summary>
        [Browsable(false), Display(AutoGenerateField = false)]
        public Object Signature { get; private set; }

        /// <summary>
        /// Certyfikaty osadzone w podpisie.
        /// </summary>
        [Display(AutoGenerateField = false), Browsable(false)]
        public System.Collections.ObjectModel.ReadOnlyCollection<X509Certificate2> Certificates { get; private set; }

        /// <summary>
        /// Tworzy nowy obiekt informacji o podpisie.
        /// </summary>
        /// <param name="signature">Obiekt podpisu.</param>
        internal SignatureInfo(Object signature)
        {
            // The list and its wrapper must exist before ExtractInfo runs, because certificate
            // extraction appends to the list during construction.
            Signature = signature;
            certificates = new List<X509Certificate2>();
            Certificates = new System.Collections.ObjectModel.ReadOnlyCollection<X509Certificate2>(certificates);

            ExtractInfo();
        }

        /// <summary>
        /// Zapisuje dane podmiotu i typ podpisu do obiektu. Zapis jest możliwy tylko, gdy typ jest nieustawiony!
        /// </summary>
        /// <param name="subject">Nazwa podmiotu.</param>
        /// <param name="type">Typ podpisu.</param>
        /// <param name="subjectId">Nr identyfikacyjny podmiotu.</param>
        private void Assign(String subject, SignType type, SubjectId subjectId = null)
        {
            // A call wins in two cases: it brings a real type while Type is still Brak, or it
            // brings an identifier while none is stored. In the second case Type and Subject are
            // overwritten too. So a later source carrying an identifier can replace an earlier one
            // that had none.
            if ((type != SignType.Brak && Type == SignType.Brak) || (subjectId != null && SubjectId == null))
            {
                Type = type;
                Subject = subject;
                if (subjectId != null && SubjectId == null)
                {
                    SubjectId = subjectId;
                }
            }
        }

        /// <summary>
        /// Zapisuje informację o czasie podpisania do obiektu. Zapis jest możliwy tylko, gdy czas nie jest ustawiony!
        /// </summary>
        /// <param name="signingTime">Czas podpisania.</param>
        private void Assign(DateTime signingTime)
        {
            // The first signing time wins. For PDFs the PDF-level time is assigned before the CMS
            // signer's time, so the CMS time is then ignored.
            if (SigningTime == null)
            {
                SigningTime = signingTime;
            }
        }

        /// <summary>
        /// Dekoduje numer seryjny i zwraca numer identyfikacyjny.
        /// </summary>
        /// <param name="serialNumber">Numer seryjny certyfikatu.</param>
        /// <returns>Lista identyfikatorów podmiotu.</returns>
        public static List<SubjectId> DecodeSerialNumber(String serialNumber)
        {
            List<SubjectId> identifiers = new List<SubjectId>();

            // Null, empty or whitespace input gives an empty list, not an exception.
            if (String.IsNullOrWhiteSpace(serialNumber))
            {
                return identifiers;
            }

            // A serial number may hold several space-separated tokens, and each one is decoded on
            // its own.
            foreach (String value in serialNumber.Split(' '))
            {
                // Only tokens of five uppercase letters, a hyphen and an uppercase alphanumeric
                // tail qualify. The first three letters select the type and the next two are the
                // country code.
                if (Regex.Match(value, @"^[A-Z]{5}\-[A-Z0-9]+$").Success)
                {
                    SubjectIdType type = SubjectIdType.Brak;

                    if (value.StartsWith("PNO"))
                    {
                        type = SubjectIdType.PESEL;
                    }
                    else if (value.StartsWith("IDC"))
                    {
                        type = SubjectIdType.DowodOsobisty;
                    }
                    else if (value.StartsWith("PAS"))
                    {
                        type = SubjectIdType.Paszport;
                    }
                    else if (value.StartsWith("TIN"))
                    {
                        type = SubjectIdType.NIP;
                    }

                    // Tokens whose prefix is not one of the four known ones are dropped silently.
                    if (type != SubjectIdType.Brak)
                    {
                        // For "IDCPL-ABC123", Substring(3, 2) gives "PL" and Substring(6) skips
                        // the hyphen to give "ABC123". The result has type DowodOsobisty.
                        identifiers.Add(new SubjectId(type, value.Substring(3, 2).Trim(), value.Substring(6).Trim()));
                    }
                }
            }

            return identifiers;
        }

        /// <summary>
        /// Dekoduje wnętrze pola Reason przechowywującego informacje o PZ w podpisie PDF(AdES).
        /// </summary>
        /// <param name="reason">Wnętrze pola Reason.</param>
        /// <returns>True, gdy znalazł informacje, w przeciwnym razie false.</returns>
        private Boolean DecodePZReason(String reason)
        {
            SubjectId subjectId = null;
            String subject = null;

            // The pattern needs text, then ": ", the subject, ", PESEL: " with digits and a comma,
            // then "PZ ID: " near the end. For "Podpis: A B, PESEL: 123, PZ ID: 7", SUBJECT is "A
            // B" and PESEL is "123". The greedy prefix backtracks to the first colon that lets the
            // rest match.
            Match m = Regex.Match(reason, @"^.*\:\s(?'SUBJECT'.+)\,\s(PESEL\:\s+(?'PESEL'\d*)\,).?(PZ\sID\:\s(?'PZID'.*)\b).?$");
            if (m.Success)
            {
                Group group = m.Groups["SUBJECT"];

                if (group.Success == true)
                {
                    subject = group.Value;
                }

                group = m.Groups["PESEL"];

                if (group.Success == true)
                {
                    subjectId = new SubjectId(SubjectIdType.PESEL, null, group.Value);
                }
            }

            // SUBJECT is always captured on a successful match, so this returns true exactly when
            // the reason text matched. The PESEL group may be empty, because \d* allows zero
            // digits.
            if (subject != null) // nie ma sprawdzenia subjectId, ponieważ nie trzeba w ogóle komentarza
            {
                Assign(subject, SignType.ProfilZaufany, subjectId);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rozpakowuje i zapisuje informację o podpisie.
        /// </summary>
        private void ExtractInfo()
        {
            if (Signature == null)
            {
                throw new NullReferenceException("Obiekt podpisu nie jest ustawiony!");
            }

            // Any other runtime type leaves every property unset without an error.
            if (Signature is SignatureType element)
            {
                ExtractInfo(element);
            }
            else if (Signature is DaneAutoryzujace authorizingData)
            {
                ExtractInfo(authorizingData);
            }
            else if (Signature is TElPDFSignature pdfSignature)
            {
                ExtractInfo(pdfSignature);
            }
        }

        private void ExtractInfo(SignatureType signature)
        {
            // Each XML node under each signature object is tried as XAdES qualifying properties.
            // Nodes that do not deserialize are skipped.
            foreach (ObjectType obj in signature?.Object ?? Enumerable.Empty<ObjectType>()) // dla każdego obiektu w podpisie
            {
                if (obj?.Any != null)
                {
                    foreach (XmlNode node in obj?.Any) // dla każdego podobiektu dla danych
                    {
                        ExtractInfo(node);
                    }
                }
            }

            // ItemsElementName and Items are parallel arrays, and the name at index i tells how to
            // read the item at the same index.
            for (int i = 0; i < signature?.KeyInfo?.Items.Length; i++) // Dla podległych obiektów informacji o kluczu
            {
                if (signature?.KeyInfo?.ItemsElementName[i] == ItemsChoiceType2.X509Data)
                {
                    X509DataType data = signature?.KeyInfo?.Items[i] as X509DataType;
                    for (int j = 0; j < data.Items.Length; j++) // dla podległych obiektów danych
                    {
                        switch (data.ItemsElementName[j])
                        {
                            case ItemsChoiceType.X509Certificate:
                                // A certificate met before a subject-name entry takes precedence,
                                // because Assign keeps the first typed result.
                                ExtractInfo(new X509Certificate2((Byte[])data.Items[j]));
                                break;

                            case ItemsChoiceType.X509SubjectName:
                                DistinguishedName name = new DistinguishedName((String)data.Items[j]);

                                // The string constructor of SubjectId decodes a prefixed serial
                                // number, or else tries to recognise the value as PESEL or NIP.
                                Assign(name.CommonName, SignType.PodpisKwalifikowany, new SubjectId(name.SerialNumber));
                                break;
                        }
                    }
                }
            }
        }

        private void ExtractInfo(DaneAutoryzujace signature)
        {
            // Any other choice of identifier keeps the type Brak, but the value is still stored.
            SubjectIdType type = SubjectIdType.Brak;
            switch (signature.ItemElementName)
            {
                case ItemChoiceType.NIP:
                    type = SubjectIdType.NIP;
                    break;

                case ItemChoiceType.PESEL:
                    type = SubjectIdType.PESEL;
                    break;
            }

            // First name and surname are joined with a single space to form the subject.
            Assign(signature.ImiePierwsze + " " + signature.Nazwisko, SignType.DaneAutoryzujace, new SubjectId(type, null, signature.Item));
        }

        private void ExtractInfo(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                return; // Castuje czasami na null!
            }

            // The certificate is recorded before Assign, so Certificates lists it even when Assign
            // keeps earlier data.
            certificates.Add(certificate);

            DistinguishedName distinguishedName = new DistinguishedName(certificate.Subject);

            // Identifiers encoded in the DN serial number come first and the organization
            // identifier is appended after them. So only the first decoded personal identifier
            // reaches Assign, or the organization identifier when nothing decoded.
            List<SubjectId> identifiers = DecodeSerialNumber(distinguishedName.SerialNumber);
            if (!String.IsNullOrEmpty(distinguishedName.OrganizationIdentifier))
            {
                identifiers.Add(new SubjectId(distinguishedName.OrganizationIdentifier));
            }

            Assign(distinguishedName.CommonName, SignType.PodpisKwalifikowany, identifiers.Count > 0 ? identifiers[0] : null);
        }

        private void ExtractInfo(XmlNode node)
        {
            // A null result means the node is not qualifying properties, and it is ignored.
            QualifyingPropertiesType element = Deserialize.Process<QualifyingPropertiesType>(node);
            if (element != null)
            {
                ExtractInfo(element);
            }
        }

        private void ExtractInfo(QualifyingPropertiesType properties)
        {
            if (properties?.SignedProperties?.SignedSignatureProperties != null)
            {
                SignedSignaturePropertiesType signedSignature = properties?.SignedProperties?.SignedSignatureProperties;

                if (signedSignature.SignerRole?.ClaimedRoles != null)
                {
                    // Claimed signer roles may carry Trusted Profile data, which is tried on every
                    // XML node in each role.
                    foreach (AnyType tree in signedSignature.SignerRole?.ClaimedRoles)
                    {
                        foreach (XmlNode node in tree.Any)
                        {
                            PodpisZPTyp element = Deserialize.Process<PodpisZPTyp>(node);
                            if (element != null)
                            {
                                ExtractInfo(element);
                            }
                        }
                    }
                }

                // The signing time is assigned after the role data, and Assign keeps the first
                // time stored.
                Assign(signedSignature.SigningTime);
            }
        }

        private void ExtractInfo(PodpisZPTyp podpisZP)
        {
            if (podpisZP?.DaneZP?.DaneZPOsobyFizycznej != null)
            {
                // The Trusted Profile PESEL is stored without a country code. The displayed name
                // is first name plus surname value.
                Assign(podpisZP.DaneZP.DaneZPOsobyFizycznej.Imie + " " + podpisZP.DaneZP.DaneZPOsobyFizycznej.Nazwisko.Value, SignType.ProfilZaufany, new SubjectId(SubjectIdType.PESEL, null, podpisZP.DaneZP.DaneZPOsobyFizycznej.PESEL));
            }
        }

        private void ExtractInfo(TElPDFSignature signature)
        {
            // The PDF-level time is stored first, so it takes priority over any time found later
            // in the CMS.
            Assign(signature.SigningTime);

            // A Trusted Profile reason ends extraction here, so no certificates are collected for
            // such PDFs.
            if (DecodePZReason(signature.Reason))
            {
                return;
            }

            // The advanced handler is checked first, and its CMS message is used exclusively when
            // present.
            if (signature.Handler is TElPDFAdvancedPublicKeySecurityHandler advancedPublicKey)
            {
                ExtractInfo(advancedPublicKey.CMS);
                return;
            }

            if (signature.Handler is TElPDFPublicKeySecurityHandler publicKey)
            {
                ExtractInfo(publicKey); // alternatywa, jeżeli nie ma w ES
            }
        }

        private void ExtractInfo(TElPDFPublicKeySecurityHandler publicKey)
        {
            // The storage and each native certificate wrapper are disposed. The X509Certificate2
            // is built from the raw certificate bytes before disposal.
            using (TElCustomCertStorage certificateStorage = publicKey.Certificates)
            {
                for (int i = 0; i < certificateStorage.Count; i++)
                {
                    using (TElX509Certificate x509Certificate = certificateStorage.get_Certificates(i))
                    {
                        X509Certificate2 certificate = new X509Certificate2(x509Certificate.CertificateBinary);

                        ExtractInfo(certificate);
                    }
                }
            }
        }

        private void ExtractInfo(TElSignedCMSMessage cMS)
        {
            Byte[] serialNumber = null;
            // Only the first signature in the signed state is used, and its signer serial number
            // identifies its certificate.
            for (int i = 0; i < cMS.SignatureCount; i++)
            {
                using (TElCMSSignature signature = cMS.get_Signatures(i))
                {
                    if (signature.State == TSBCMSSignatureState.cssSigned)
                    {
                        Assign(signature.SigningTime);
                        serialNumber = signature.Signer.SerialNumber;
                        break;
                    }
                }
            }

            if (serialNumber != null)
            {
                using (TElCustomCertStorage certStorage = cMS.Certificates)
                {
                    for (int i = 0; i < certStorage.Count; i++)
                    {
                        using (TElX509Certificate cert = certStorage.get_Certificates(i))
                        {
                            // The serial number bytes are compared exactly. The first matching
                            // certificate is extracted and the search stops.
                            if (cert.SerialNumber.SequenceEqual(serialNumber))
                            {
                                X509Certificate2 certificate = new X509Certificate2(cert.CertificateBinary);

                                ExtractInfo(certificate);

                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Zwraca tekstową reprezentację podmiotu.
        /// </summary>
        /// <returns>Opis podpisu.</returns>
        public override String ToString()
        {
            // The format is "subject, identifier, type", with ", time" appended only when a
            // signing time exists. The identifier part is left out when SubjectId is null.
            return Subject + (SubjectId != null ? ", " + SubjectId?.ToString() : "") + ", " + Type.Description() + (SigningTime.HasValue ? ", " + SigningTime.ToString() : "");
        }
    }
}
