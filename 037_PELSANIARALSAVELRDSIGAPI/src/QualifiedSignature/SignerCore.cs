using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using SBCustomCertStorage;
using SBPDFCore;
using SBUtils;
using SBX509;
using SBRandom;
using SBXMLAdES;
using SBXMLAdESIntf;
using SBXMLCore;
using SBXMLDefs;
using SBXMLSec;
using SBTSPCommon;
using SBConstants;
using SBPDF;
using SBPDFSecurity;
using SBXMLSig;
using SBXMLTransform;
using System.Security.Cryptography.X509Certificates;
using SBHTTPSClient;
using SBHTTPTSPClient;
using System.Net.Http;
using PELSANIA.RALSAVEL.RD.SIG.API.Schemes;
using PELSANIA.RALSAVEL.RD.SIG.API.Accessory;
using PELSANIA.RALSAVEL.RD.SIG.API.Enumerators;
using PELSANIA.RALSAVEL.RD.SIG.API.Exceptions;
using PELSANIA.RALSAVEL.RD.SIG.API.Extensions;

namespace PELSANIA.RALSAVEL.RD.SIG.API.QualifiedSignature
{
    /// <summary>
    /// Podpisywanie plików XAdES i PAdES. Pliki MUSZĄ mieć odpowiednie rozszerzenia.
    /// </summary>
    public class SignerCore: Classes.SignerCoreBase
    {
        /// <summary>
        /// Signature type codes as passed to the SecureBlackbox XML signer. Only Enveloped and
        /// Enveloping are ever selected from the parameters; the Detached value is only compared
        /// against after signing.
        /// </summary>
        private const short SignatureTypeDetached = 1;
        private const short SignatureTypeEnveloping = 2;
        private const short SignatureTypeEnveloped = 4;

        /// <summary>
        /// Set only by SignChecked: the signing certificate already loaded, and the library's
        /// entries called past their licence checks.
        /// </summary>
        private TElX509Certificate licensedCertificate;

        /// <summary>
        /// Stream overload: the caller owns both streams, and the signed output is written to
        /// streamSigned.
        /// </summary>
        public SignerCore(Parameters parameters, Stream streamToSign, Stream streamSigned, string attachmentFileName,
            ContentType contentType = ContentType.Nieznany) :
            base(parameters, streamToSign, streamSigned, attachmentFileName, contentType) { }

        /// <summary>
        /// File overload: when fileNameSigned is empty, the base class decides the output name.
        /// </summary>
        public SignerCore(Parameters parameters, string fileNameToSign, string fileNameSigned = "",
            ContentType contentType = ContentType.Nieznany) :
            base(parameters, fileNameToSign, fileNameSigned, contentType) { }

        /// <summary>
        /// Podpisanie wskazanym certyfikatem.
        /// </summary>
        /// <param name="certificate">Certyfikat.</param>
        /// <returns><see langword="true"/>, jeżeli typ zawartości jest poprawny.</returns>
        /// <exception cref="SigningException">Jeżeli podpisanie nie powiedzie się.</exception>
        public bool Sign(X509Certificate2 certificate)
        {
            // Any failure from either signer is wrapped in SigningException, so its message
            // already carries the user-facing hint text.
            try
            {
                // Dispatch depends on the content type resolved by the base class. An unknown type
                // returns false without touching the streams.
                switch (ContentType)
                {
                    case ContentType.Xml:
                        SignXml(parameters.XAdES, certificate);
                        break;
                    case ContentType.Pdf:
                        SignPdf(parameters.PAdES, certificate);
                        break;
                    default:
                        return false;
                }
            }
            catch (Exception e)
            {
                // The original exception stays reachable as InnerException for
                // ExceptionToReturnCode and the stack text.
                throw new SigningException(e);
            }

            // Cleared only after a successful signature, so the base class keeps whatever it had
            // marked for deletion when signing fails or the type is unknown.
            fileNameToDelete = "";

            return true;
        }

        /// <summary>
        /// What Sign does past the library's licence checks, with the certificate loaded past its
        /// own: the certificate storage, the XML signer and the PDF document are called at their
        /// checked entries (tests, InternalsVisibleTo; no key is valid).
        /// </summary>
        internal bool SignChecked(X509Certificate2 certificate, TElX509Certificate loaded)
        {
            licensedCertificate = loaded;
            try { return Sign(certificate); }
            finally { licensedCertificate = null; }
        }

        /// <summary>
        /// Podpisanie dokumentu XML certyfikatem. Wykorzystuje SecureBlackbox.XMLSecurity.
        /// </summary>
        /// <param name="parameters">Parametry podpisu XAdES.</param>
        /// <param name="certificate">Certyfikat do podpisu.</param>
        /// <exception cref="SignerException">Wyjątek zgłaszany w razie niepowodzenia podpisu.</exception>
        private void SignXml(XAdESParameters parameters, X509Certificate2 certificate)
        {
            // The document may have been read already, for example during content detection, and
            // loading must start from the first byte.
            if (streamToSign.Position != 0)
                streamToSign.Position = 0;

            // The policy is always empty here, so the qualifier branches below always take the
            // first case. The other branches matter only if this constant changes.
            const string policy = "";

            // Any format other than Enveloped or Enveloping is rejected before any SecureBlackbox
            // object is created.
            short xmlSigType;
            switch (parameters.Signature.Format)
            {
                case XAdESSignatureFormat.Enveloped:
                    xmlSigType = SignatureTypeEnveloped;
                    break;
                case XAdESSignatureFormat.Enveloping:
                    xmlSigType = SignatureTypeEnveloping;
                    break;
                default:
                    throw new SignerException("Niepoprawny format podpisu!");
            }

            // streamy dokumentów i podpisu
            using (var doc = new TElXMLDOMDocument())
            {
                // The DOM holds its own copy after loading, so streamToSign is not needed again.
                doc.LoadFromStream(streamToSign); // kopia strumienia

                using (var cert = new TElX509Certificate())
                using (var memoryStorage = new TElMemoryCertStorage())
                using (var kd = new TElXMLKeyInfoX509Data(false)
                {
                    Certificate = cert
                })
                using (var envelopedTransform = new TElXMLEnvelopedSignatureTransform())
                using (var objDigestTransform = new TElXMLC14NTransform())
                using (var objReference = new TElXMLReference()
                {
                    ID = $"ObjectReference-{SBStrUtils.__Global.IntToStr(SBRandom.__Global.SBRndGenerate(uint.MaxValue))}",
                    DigestMethod = 3
                })
                using (var xadesX = new TElXAdESSigner
                {
                    XAdESVersion = 3,
                    SigningTime = DateTime.UtcNow,
                    SignedPropertiesReferenceDigestMethod = 3,
                    SigningCertificatesDigestMethod = 3,
                    SigningCertificates = memoryStorage
                })
                using (var xmlSigner = new TElXMLSigner(null)
                {
                    SignatureType = xmlSigType,
                    CanonicalizationMethod = 1,
                    SignatureMethodType = 0,
                    SignatureMethod = 3,
                    MACMethod = 3,
                    KeyName = "",
                    IncludeKey = true,
                    XAdESProcessor = xadesX,
                    EnvelopingObjectID = xmlSigType == SignatureTypeEnveloping ? $"SignedObject-{SBStrUtils.__Global.IntToStr(SBRandom.__Global.SBRndGenerate(uint.MaxValue))}" : null
                })
                using (var dof = new TElXMLDataObjectFormat(xadesX.XAdESVersion)
                {
                    Description = parameters.Signature?.DataObjectFormat?.Description ?? "Dokument XML",
                    MimeType = parameters.Signature?.DataObjectFormat?.MimeType ?? "text/xml",
                    Encoding = parameters.Signature?.DataObjectFormat?.Encoding ?? TElXMLBase64Transform.GetDefaultTransformAlgorithmURI(),
                    ObjectReference = $"#{objReference.ID}"
                })
                {
                    // The .NET certificate is converted so that both the key info and the XAdES
                    // SigningCertificates storage refer to the same SecureBlackbox object.
                    if (licensedCertificate == null) cert.FromX509Certificate2(certificate); // konwersja certyfikatu certyfikat
                    else licensedCertificate.CloneChecked(cert, true);
                    if (licensedCertificate == null) memoryStorage.Add(cert, true);
                    else memoryStorage.AddChecked(cert, true);

                    // The reference points at the document root. For the enveloping form, the URI
                    // below replaces it with the id of the wrapping object.
                    objReference.URINode = doc.DocumentElement;
                    // Empty URI means "whole document" for the enveloped form. The enveloping form
                    // refers to the generated object id, for example "#SignedObject-12345".
                    objReference.URI = xmlSigner.EnvelopingObjectID == null ? "" : $"#{xmlSigner.EnvelopingObjectID}";

                    // transformata potrzebna tylko dla formatu zewnętrznego 
                    // https://www.w3.org/TR/xmldsig-core1/#sec-Enveloped
                    if (xmlSigType == SignatureTypeEnveloped)
                    {
                        // Without this transform the digest would cover the signature element
                        // itself, and verification would fail after the signature is inserted.
                        objReference.TransformChain.Add(envelopedTransform);
                    }

                    xmlSigner.References.Add(objReference);

                    // klucz prywatny musi być ustawiony, żeby SecureBlackbox nie zgłaszał wyjątku w dalszym przetwarzaniu
                    if (cert.PrivateKeyExists)
                    {
                        // When no private key is reported, KeyData stays unset and signing relies
                        // on the certificate held in SigningCertificates.
                        xmlSigner.KeyData = kd;
                    }

                    // polityka podpisu (wpisana bez jakiegokolwiek hashowania)
                    xadesX.PolicyId.SigPolicyId.Description = "";
                    // Order matters: the qualifier is chosen from the identifier set on the line
                    // above.
                    xadesX.PolicyId.SigPolicyId.Identifier = policy;
                    if (string.IsNullOrEmpty(policy))
                    {
                        xadesX.PolicyId.SigPolicyId.IdentifierQualifier = 1;
                    }
                    else if (policy.StartsWith("urn:", StringComparison.InvariantCultureIgnoreCase))
                    {
                        xadesX.PolicyId.SigPolicyId.IdentifierQualifier = 2;
                    }
                    else
                    {
                        xadesX.PolicyId.SigPolicyId.IdentifierQualifier = 3;
                    }

                    // uruchomienie procesora XAdES musi być wykonane przed UpdateReferencesDigest
                    xadesX.Generate(2);

                    // Description and MimeType always have fallbacks, so in practice this
                    // condition is always true.
                    if (dof.Description != null || dof.Encoding != null || dof.MimeType != null)
                    {
                        xadesX.QualifyingProperties.SignedProperties.SignedDataObjectProperties.DataObjectFormats.Add(dof);
                    }

                    // The prefix is set after Generate and before the digests and signature are
                    // produced, so that the serialized elements use it.
                    xadesX.QualifyingProperties.XAdESPrefix = "xades"; // tylko przy definiowaniu

                    // uaktualnienie podpisów
                    xmlSigner.UpdateReferencesDigest();                    

                    // podpisanie
                    if (licensedCertificate == null) xmlSigner.GenerateSignature();
                    else xmlSigner.SignLicensed();

                    // xmlSigType is never Detached, so only the else branch runs for the formats
                    // accepted above.
                    if (xmlSigner.SignatureType == SignatureTypeDetached)
                    {
                        using (var detachedDoc = xmlSigner.SaveDetached())
                        {
                            detachedDoc.SaveToStream(streamSigned);
                        }
                    }
                    else
                    {
                        // Save needs the root element rather than the document node, so the
                        // signature is attached under the root.
                        var docNode = (TElXMLDOMNode)doc;

                        if (docNode is TElXMLDOMDocument d)
                        {
                            docNode = d.DocumentElement;
                        }

                        xmlSigner.Save(ref docNode);

                        // The output is written without a byte-order mark.
                        doc.WriteBOM = false;
                        doc.SaveToStream(streamSigned);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Podpisanie dokumentu PDF certyfikatem. Wykorzystuje SecureBlackbox.PDF.
        /// </summary>
        /// <param name="parameters">Parametry podpisu PAdES.</param>
        /// <param name="certificate">Certyfikat do podpisu.</param>
        /// <exception cref="SignerException">Wyjątek zgłaszany w razie niepowodzenia podpisu.</exception>
        private void SignPdf(PAdESParameters parameters, X509Certificate2 certificate)
        {
            // The input is copied first because the PDF is opened and signed in place on
            // streamSigned. streamSigned must therefore be readable, writable and seekable.
            // streamToSign is read from its first byte.
            if (streamToSign.Position != 0)
                streamToSign.Position = 0;
            streamToSign.CopyTo(streamSigned);

            // The document owns the activated security handlers and disposes them with itself.
            using (var doc = new TElPDFDocument
            {
                ActivateSecurityHandlers = true,
                OwnActivatedSecurityHandlers = true
            })
            using (var cert = new TElX509Certificate())
            using (var memoryStorage = new TElMemoryCertStorage())
            using (var handler = licensedCertificate == null ? new TElPDFPublicKeySecurityHandler() : new CheckedPdfHandler())
            {
                handler.CertStorage = memoryStorage;
                handler.SignatureType = TSBPDFPublicKeySignatureType.pstPKCS7SHA1;
                if (licensedCertificate == null) cert.FromX509Certificate2(certificate);
                else licensedCertificate.CloneChecked(cert, true);
                if (licensedCertificate == null) memoryStorage.Add(cert);
                else memoryStorage.AddChecked(cert, true);

                // Opens the copy, not the input stream, from its start (Open reads from the position).
                streamSigned.Position = 0;
                if (licensedCertificate == null) doc.Open(streamSigned);
                else doc.OpenDocument(streamSigned);

                // Encrypted documents are rejected before a signature slot is added, so the output
                // is left as a plain copy.
                if (doc.Encrypted)
                    throw new SignerException("Dokument został zaszyfrowany i nie może być podpisany!");

                int signatureIndex = doc.AddSignature();
                using (var sig = doc.get_Signatures(signatureIndex))
                {
                    // ustawienie
                    sig.Handler = handler;
                    // When no author is given, the certificate subject is used, for example
                    // "CN=Jan, O=Firma".
                    sig.AuthorName = parameters.Signature.AuthorName ?? certificate.Subject; // domyślnie z wyciągniętego certyfikatu
                    sig.ContactInfo = parameters.Signature.ContactInfo;
                    sig.Invisible = parameters.Signature.Invisible;
                    sig.Location = parameters.Signature.Location;
                    // A negative page counts from the end, for example Page -1 with 5 pages gives
                    // page 4, the last page with zero-based indexing. Values that reach below the
                    // first page are clamped to 0 on the next line.
                    sig.Page = parameters.Signature.Page >= 0 ? parameters.Signature.Page : doc.PageInfoCount + parameters.Signature.Page;
                    if (sig.Page < 0) sig.Page = 0;
                    sig.SigningTime = DateTime.Now.ToUniversalTime();
                    sig.Reason = parameters.Signature.Reason;

                    // wypełnienie pola podpisu
                    new Classes.PDFWidgetBuilder(parameters.Widget, sig, certificate).Build();

                    // Closing with true saves the signed document into streamSigned. This must
                    // happen before the handler and certificate are disposed.
                    if (licensedCertificate == null) doc.Close(true);
                    else doc.CloseDocument(true);
                    return;
                }
            }
        }

        /// <summary>
        /// The PDF handler of SignChecked: its signature value is made past SignHash's licence check.
        /// </summary>
        private class CheckedPdfHandler : TElPDFPublicKeySecurityHandler
        {
            protected internal override byte[] SignHash(byte[] Hash, int StartIndex, int Count) { return SignHashChecked(Hash, StartIndex, Count); }
        }

        /// <summary>
        /// Dodaje znacznik czasu. Moc podpisu wzrasta do MC.
        /// https://secureblackbox.com/kb/articles/how-to-create-a-long-term-validatable-signature-cms-cades-xades-pdf.rstrum
        /// </summary>
        /// <param name="parameters">Parametry podpisu XAdES.</param>
        /// <param name="xAdESSigner">Procesor XAdES.</param>
        private void AddTimeStamp(XAdESParameters parameters, TElXAdESSigner xAdESSigner)
        {
            // The clients are disposed when this block ends, while the signer still refers to
            // tspClient. Any timestamp request must therefore happen inside this block.
            using (var httpClient = new TElHTTPSClient())
            using (var tspClient = new TElHTTPTSPClient())
            {
                // set http client used to query TSP
                tspClient.HTTPClient = httpClient;

                // set TSP URL
                tspClient.URL = "https://freetsa.org/tsr";

                // set hash algorithm
                tspClient.HashAlgorithm = 28929;
                xAdESSigner.TSPClient = tspClient;
                // With this set to false, a failed timestamp request fails the whole signature
                // instead of producing an untimestamped one.
                xAdESSigner.IgnoreTimestampFailure = false;
            }
        }
    }
}
