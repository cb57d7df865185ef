/*
 * Signs PDF documents through a remote signing callback. The Sign and SignAsync overloads read a
 * file or byte array, resolve a service certificate and a signature appearance, and all end in the
 * stream-based Sign. That method re-encrypts the document with the instance owner password and the
 * chosen permissions, then reopens and decrypts it. It then adds a signature whose visible widget
 * is built by ApplyAppearance and closes the document, during which the handler asks OnRemoteSign
 * for the signature value. Signing certificates are cached per label in storage shared by all
 * calls, and SetTimestampServer switches every later signature to the timestamped,
 * revocation-collecting branch.
 */
namespace OblaTec.PDF.SBB;

using iText.IO.Font;
using OblaTec.Signer;
using OblaTec.Signer.OblaTecService;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.X509;
using SBCertValidator;
using SBCRLStorage;
using SBCustomCertStorage;
using SBHTTPSClient;
using SBHTTPTSPClient;
using SBPAdES;
using SBPDF;
using SBPDFSecurity;
using SBX509;
using SBX509Ext;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Instance state such as cached certificates, permissions, timestamp settings and the external
/// signer is shared by every call, including the parallel tasks started by SignDirectory.
/// </summary>
public class PdfSigner : SignerBase
{
    /// <summary>
    /// Replaced in the display text by the signature's author name, which Sign sets to the signing
    /// certificate's common name.
    /// </summary>
    private const string SignatureTextSubjectPlaceholder = "{subject}";

    /// <summary>
    /// Set once in the constructor and used both to re-encrypt every document and to decrypt it
    /// again before the signature is added.
    /// </summary>
    private readonly string OwnerPassword;
    /// <summary>
    /// Serializes adding a certificate to localCertStorage with reading its index, so the stored
    /// index belongs to the certificate just added.
    /// </summary>
    private readonly object certLabelIndexLock = new object();
    /// <summary>
    /// Flags read by SetPermission when a document is re-encrypted; a new instance starts from
    /// DefaultSign.
    /// </summary>
    public PdfPermission PdfPermissions { get; private set; } = PdfPermission.DefaultSign;
    /// <summary>
    /// Cache of signing certificates reused across calls and disposed in Dispose.
    /// </summary>
    private readonly TElMemoryCertStorage localCertStorage;
    /// <summary>
    /// Maps a certificate label to its position in localCertStorage. The key is the label alone, so
    /// a label requested later with another partition number returns the certificate cached first.
    /// </summary>
    private readonly ConcurrentDictionary<string, int> certLabelIndex;
    /// <summary>
    /// When set, its OnRemoteSign handler replaces SigHandler_OnRemoteSign for documents signed
    /// afterwards.
    /// </summary>
    private IExternalSigner externalSignInstance;

    /// <summary>
    /// Both this and TimestampServiceEnable are set only by SetTimestampServer.
    /// </summary>
    private string TimestampServiceUrl { get; set; }
    private bool TimestampServiceEnable { get; set; }

    /// <summary>
    /// When true and a password is supplied, a document whose catalog has a Metadata entry is
    /// encrypted instead of being rejected.
    /// </summary>
    public bool IgnorePdfAEncryptionStandard { get; set; }

    /// <summary>
    /// Each public-key security handler is unregistered and then registered again; a failing
    /// registration is ignored.
    /// </summary>
    public PdfSigner(string ownerPassword = "PDF@dmin", string serviceEndpoint = null) : base(serviceEndpoint)
    {
        this.OwnerPassword = ownerPassword;

        // load managed object model
        SBPDF.__Global.Initialize();
        SBPAdES.__Global.Initialize();
        SBPDFSecurity.__Global.Initialize();
        SBHTTPCRL.__Global.RegisterHTTPCRLRetrieverFactory();
        SBHTTPOCSPClient.__Global.RegisterHTTPOCSPClientFactory();
        SBHTTPCertRetriever.__Global.RegisterHTTPCertificateRetrieverFactory();

        SBPDF.__Global.UnregisterSecurityHandler(TElPDFPublicKeySecurityHandler.MetaClass.Instance);
        SBPDF.__Global.UnregisterSecurityHandler(TElPDFAdvancedPublicKeySecurityHandler.MetaClass.Instance);
        try
        {
            SBPDF.__Global.RegisterSecurityHandler(TElPDFPublicKeySecurityHandler.MetaClass.Instance);
        }
        catch { }
        try
        {
            SBPDF.__Global.RegisterSecurityHandler(TElPDFAdvancedPublicKeySecurityHandler.MetaClass.Instance);
        }
        catch { }
        try
        {
            // The instance is discarded at once, and any exception while creating it is ignored.
            var cache = new FontCache();
        }
        catch
        {
        }

        // The certificate cache starts empty and fills as labels are first requested.
        localCertStorage = new TElMemoryCertStorage();
        certLabelIndex = new ConcurrentDictionary<string, int>();
    }
    public void AddPdfPermission(PdfPermission pdfPermission)
    {
        // OR-ing keeps existing flags, so DefaultSign plus AllowModify leaves both set.
        if (PdfPermissions.HasFlag(pdfPermission)) return;
        PdfPermissions |= pdfPermission;
    }
    public void SetPdfPermission(PdfPermission pdfPermission)
    {
        // Replaces every flag, DefaultSign included.
        PdfPermissions = pdfPermission;
    }

    /// <summary>
    /// Only the first page display is used. With no appearance or no page displays the signature is
    /// made invisible and nothing else is set.
    /// </summary>
    private static void ApplyAppearance(TElPDFSignature sig, SignatureAppearance sap)
    {
        if (sap is null || sap.PageDisplays?.Any() != true)
        {
            sig.Invisible = true;
            return;
        }

        sig.WidgetProps.AutoAdjustEncoding = true;
        var pageDisplay = sap.PageDisplays[0];
        // Page 0 shows the widget on all pages and page 1 keeps the default. A higher page clears
        // the first page and sets the zero-based index, so Page 3 sets index 2.
        if (pageDisplay.Page == 0)
        {
            sig.WidgetProps.ShowOnAllPages = true;
        }
        else if (pageDisplay.Page > 1)
        {
            sig.WidgetProps[0] = false;
            sig.WidgetProps[pageDisplay.Page - 1] = true;
        }
        sig.WidgetProps.OffsetX = (int)pageDisplay.PosX;
        sig.WidgetProps.OffsetY = (int)pageDisplay.PosY;
        // Width and Height act as far-edge coordinates here; PosX 100 with Width 300 gives a
        // widget 200 wide.
        sig.WidgetProps.Width = (int)pageDisplay.Width - (int)pageDisplay.PosX;
        sig.WidgetProps.Height = (int)pageDisplay.Height - (int)pageDisplay.PosY;
        sig.WidgetProps.SaveStringsInUnicodeEncoding = true;
        // Overwrites the time Sign set a moment earlier; the timestamp text below is formatted
        // from this value.
        sig.SigningTime = DateTime.UtcNow;
        var fontSize = sap.FontSize ?? 10;
        // check image displayed
        var leftMargin = 2;
        // Without a display format the author name alone is shown. A literal
        // backslash-r-backslash-n sequence in the format becomes a real line break.
        var signatureText = (pageDisplay.DisplayTextFormat ?? sig.AuthorName)
            .Replace(SignatureTextSubjectPlaceholder, sig.AuthorName)
            .Replace("\\r\\n", Environment.NewLine);
        // handle timestamp
        var matchTimestampFormat = timestampFormat.Match(signatureText);
        if (matchTimestampFormat.Success)
        {
            // These match results are used only when the display text contains a timestamp token.
            var timestampFormatStr = matchTimestampFormat.Result("$1");
            var timestampCulture = matchTimestampFormat.Result("$2").Trim();
            System.Globalization.CultureInfo timestampCultureInfo = null;
            if (!string.IsNullOrWhiteSpace(timestampCulture))
            {
                // Strips the parentheses, turning "(th-TH)" into "th-TH". With no culture the info
                // stays null, and ToString then uses the current culture.
                timestampCulture = timestampCulture.Substring(1, timestampCulture.Length - 2);
                timestampCultureInfo = System.Globalization.CultureInfo.GetCultureInfo(timestampCulture);
            }
            int hoursOffset = 0;
            //convert timezone
            switch (pageDisplay.TimeZone)
            {
                #region case of timezone
                // Only "ICT" shifts the UTC signing time, by +7 hours; any other or null zone
                // leaves it at UTC.
                case "ICT":
                    {
                        hoursOffset = +7;
                        break;
                    }
                default:
                    {
                        hoursOffset = 0;
                        break;
                    }
                #endregion
            }
            var timestampText = sig.SigningTime.AddHours(hoursOffset).ToString(timestampFormatStr, timestampCultureInfo);
            // Every match in the text is replaced with the same formatted time.
            signatureText = timestampFormat.Replace(signatureText, timestampText);
        }

        if (pageDisplay.Picture?.Any() == true)
        {
            // The image is a square of widget height minus 6, drawn at (2, 2). Text then starts at
            // the widget height, so a 60-high widget gets a 54 by 54 image with text at x = 60.
            var imgSize = sig.WidgetProps.Height - 6;
            var img = new TElPDFImage();
            using (var imageStream = new MemoryStream(pageDisplay.Picture))
            using (var imageWithStyle = System.Drawing.Image.FromStream(imageStream))
            {
                img.Width = imageWithStyle.Width;
                img.Height = imageWithStyle.Height;
                using (var imgData = new MemoryStream())
                {
                    // The picture is re-encoded as JPEG whatever its source format; data that
                    // Image.FromStream cannot read throws before anything is added.
                    imageWithStyle.Save(imgData, ImageFormat.Jpeg);
                    img.Data = imgData.ToArray();
                }
            }
            img.ImageType = TSBPDFImageType.pitJPEG;
            sig.WidgetProps.AddImage(img, 2, 2, imgSize, imgSize);
            leftMargin = sig.WidgetProps.Height;
        }

        // Lines are reversed because Y below grows with the loop index, so the first written line
        // gets the largest Y.
        var lines = signatureText
            .Split(new[] { Environment.NewLine }, StringSplitOptions.None)
            .AsEnumerable().Reverse().ToArray();
        var numText = lines.Length;
        // Centers the text block vertically. Height 60, font 10 and 3 lines give a margin of (60 -
        // 30) / 2 = 15 and Y values 15, 25 and 35, with the first line at 35.
        var textMargin = (sig.WidgetProps.Height - (int)(fontSize * numText)) / 2;
        for (int i = 0; i < numText; i++)
        {
            sig.WidgetProps.CustomText.Add(
                Text: lines[i]
                , X: leftMargin
                , Y: (i * fontSize) + textMargin
                , FontSize: fontSize
            );
        }

        // The font defaults to "angsau" and is given the displayed characters without line breaks.
        sig.WidgetProps.AddTrueTypeFont(
            fontName: sap.FontName ?? "angsau"
            , text: signatureText.Replace(Environment.NewLine, "")
        );
    }

    /// <summary>
    /// Null password and null appearance: no user password is set and the signature is invisible.
    /// </summary>
    public override Task<byte[]> SignAsync(int partitionNo, string certLabel, byte[] inputBinary)
    {
        return SignAsync(inputBinary, new Certificate() { CertificateLabel = certLabel, PartitionNo = partitionNo }, null, null);
    }

    public override Task<bool> SignAsync(int partitionNo, string certLabel, string inputPath, string outputPath)
    {
        return SignAsync(partitionNo, certLabel, inputPath, outputPath, null);
    }

    /// <summary>
    /// Appearance id 0 is replaced by the certificate's default, but this Certificate carries only
    /// partition and label, so id 0 is requested.
    /// </summary>
    public async Task<bool> SignAsync(int partitionNo, string certLabel, string inputPath, string outputPath, string password)
    {
        var bytes = File.ReadAllBytes(inputPath);
        var signed = await SignAsync(bytes, new OblaTec.Signer.OblaTecService.Certificate() { PartitionNo = partitionNo, CertificateLabel = certLabel }, password, 0);
        File.WriteAllBytes(outputPath, signed);
        return true;
    }

    /// <summary>
    /// Resolves the cached signing certificate, copies the input into a memory stream, signs that
    /// stream synchronously and returns its full contents.
    /// </summary>
    public async Task<byte[]> SignAsync(byte[] bytes, Certificate cert, string password, SignatureAppearance sap)
    {
        var signingCertificate = await GetSigningCertificateAsync(cert.PartitionNo, cert.CertificateLabel);

        using(var memStream = new MemoryStream())
        {
            memStream.Write(bytes, 0, bytes.Length);

            Sign(memStream, cert, signingCertificate, password, sap);
            return memStream.ToArray();
        }
    }

    public async Task<byte[]> SignAsync(byte[] bytes, string customerCode, string password, int signatureAppearanceId)
    {
        var cert = await GetCertificateAsync(customerCode);
        return await SignAsync(bytes, cert, password, signatureAppearanceId);
    }
    public async Task<byte[]> SignAsync(byte[] bytes, int certificateId, string password, int signatureAppearanceId)
    {
        var cert = await GetCertificateAsync(certificateId);
        return await SignAsync(bytes, cert, password, signatureAppearanceId);
    }
    /// <summary>
    /// Id 0 means the certificate's default appearance; if it has none, 0 is still passed on.
    /// </summary>
    public async Task<byte[]> SignAsync(byte[] bytes, Certificate cert, string password, int signatureAppearanceId)
    {
        if (signatureAppearanceId == 0)
        {
            signatureAppearanceId = cert.DefaultSignatureAppearanceId ?? 0;
        }

        var sap = await GetSignatureAppearanceAsync(signatureAppearanceId);
        return await SignAsync(bytes, cert, password, sap);
    }

    /// <summary>
    /// The certificate is looked up by customer code, and the appearance is its default one.
    /// </summary>
    public async Task<bool> SignAsync(string customerCode, string inputPath, string outputPath, string password)
    {
        var bytes = File.ReadAllBytes(inputPath);
        var signed = await SignAsync(bytes
            , await GetCertificateAsync(customerCode)
            , password
            , 0
        );
        File.WriteAllBytes(outputPath, signed);
        return true;
    }

    /// <summary>
    /// Synchronous counterpart of the byte-array overload above, with the same null password and
    /// null appearance.
    /// </summary>
    public override byte[] Sign(int partitionNo, string certLabel, byte[] inputBinary)
    {
        return Sign(inputBinary, new Certificate() { CertificateLabel = certLabel, PartitionNo = partitionNo }, null, null);
    }

    public override bool Sign(int partitionNo, string certLabel, string inputPath, string outputPath)
    {
        return Sign(partitionNo, certLabel, inputPath, outputPath, null, 0);
    }
    /// <summary>
    /// Same flow as the async file overload, but it also creates a missing output directory; an
    /// output path without a directory part skips that step.
    /// </summary>
    public bool Sign(int partitionNo, string certLabel, string inputPath, string outputPath, string password, int sapId = 0)
    {
        var bytes = File.ReadAllBytes(inputPath);
        var signed = Sign(bytes, new Certificate() { PartitionNo = partitionNo, CertificateLabel = certLabel }, password, sapId);
        if (!string.IsNullOrEmpty(Path.GetDirectoryName(outputPath)) && !Directory.Exists(Path.GetDirectoryName(outputPath)))
            Directory.CreateDirectory(Path.GetDirectoryName(outputPath));
        File.WriteAllBytes(outputPath, signed);
        return true;
    }

    public byte[] Sign(byte[] bytes, string customerCode, string password, int signatureAppearanceId)
    {
        var cert = GetCertificate(customerCode);
        return Sign(bytes, cert, password, signatureAppearanceId);
    }
    public byte[] Sign(byte[] bytes, int certificateId, string password, int signatureAppearanceId)
    {
        var cert = GetCertificate(certificateId);
        return Sign(bytes, cert, password, signatureAppearanceId);
    }
    public byte[] Sign(byte[] bytes, Certificate cert, string password, SignatureAppearance sap)
    {
        var signingCertificate = GetSigningCertificate(cert.PartitionNo, cert.CertificateLabel);

        using (var memStream = new MemoryStream())
        {
            memStream.Write(bytes, 0, bytes.Length);

            Sign(memStream, cert, signingCertificate, password, sap);
            return memStream.ToArray();
        }
    }

    /// <summary>
    /// The index lookup is outside the lock and the remote fetch is awaited before the lock is
    /// taken, so only adding the certificate and reading its index are serialized.
    /// </summary>
    private async Task<TElX509Certificate> GetSigningCertificateAsync(int partitionNo, string certificateLabel)
    {
        if (certLabelIndex.ContainsKey(certificateLabel))
        {
            return localCertStorage[certLabelIndex[certificateLabel]];
        }
        var x509crt = await GetCertificateAsync(partitionNo, certificateLabel);
        lock (certLabelIndexLock)
        {
            // The label is stored on the certificate itself as well as being used as the index
            // key.
            var certificate = x509crt.ToTElX509Certificate();
            certificate.PKCS11Label = certificateLabel;
            localCertStorage.Add(certificate, true);
            // TryAdd keeps the first index recorded for a label.
            certLabelIndex.TryAdd(certificateLabel, localCertStorage.IndexOf(certificate));
            return certificate;
        }
    }
    /// <summary>
    /// Unlike the async variant, the certificate is fetched inside the lock, so concurrent cache
    /// misses wait for each other.
    /// </summary>
    private TElX509Certificate GetSigningCertificate(int partitionNo, string certificateLabel)
    {
        if (certLabelIndex.ContainsKey(certificateLabel))
        {
            return localCertStorage[certLabelIndex[certificateLabel]];
        }
        lock (certLabelIndexLock)
        {
            var certificate = GetCertificateBinary(partitionNo, certificateLabel).ToTElX509Certificate();
            certificate.PKCS11Label = certificateLabel;
            localCertStorage.Add(certificate, true);
            certLabelIndex.TryAdd(certificateLabel, localCertStorage.IndexOf(certificate));
            return certificate;
        }
    }

    /// <summary>
    /// Id 0 falls back to the certificate's default appearance id, then to 0.
    /// </summary>
    public byte[] Sign(byte[] bytes, Certificate cert, string password, int signatureAppearanceId)
    {
        if (signatureAppearanceId == 0)
        {
            signatureAppearanceId = cert.DefaultSignatureAppearanceId ?? 0;
        }

        var sap = GetSignatureAppearance(signatureAppearanceId);
        return Sign(bytes, cert, password, sap);
    }

    /// <summary>
    /// Unlike the other file overload, this one does not create a missing output directory.
    /// </summary>
    public bool Sign(string customerCode, string inputPath, string outputPath, string password)
    {
        var bytes = File.ReadAllBytes(inputPath);
        var signed = Sign(bytes
            , GetCertificate(customerCode)
            , password
            , 0
        );
        File.WriteAllBytes(outputPath, signed);
        return true;
    }

    /// <summary>
    /// Order matters: the document is re-encrypted, saved and reopened, decrypted with the owner
    /// password, and only then signed. The result is written back into io when the document is
    /// closed at the end.
    /// </summary>
    public void Sign(Stream io, Certificate cert, TElX509Certificate signingCertificate, string password, SignatureAppearance sap)
    {
        bool hasMetadata = false;

        using TElMemoryCertStorage storage = new TElMemoryCertStorage();
        // Storage holding only the signing certificate, handed to the signature handler below.
        storage.Add(signingCertificate, true);

        using TElPDFDocument doc = new TElPDFDocument();
        doc.DecryptionMode = 0;
        doc.Open(io);
        doc.Compress = true;
        // A catalog Metadata entry is treated as marking a PDF/A document, which the exception
        // below says may not be encrypted. IgnorePdfAEncryptionStandard with a password overrides
        // that.
        if (doc.DocumentCatalog.GetItemByName("Metadata") == null 
            || (IgnorePdfAEncryptionStandard && !string.IsNullOrEmpty(password)))
        {
            // An already encrypted input is unlocked with the caller's password as owner password,
            // decrypted and saved, then reopened before re-encryption.
            if (doc.Encrypted)
            {
                (doc.EncryptionHandler as TElPDFPasswordSecurityHandler).OwnerPassword = password;
                doc.Decrypt();
                doc.Close(true);
                doc.DecryptionMode = 2;
                doc.Open(io);
            }

            // The new handler takes the instance owner password and the caller's password as user
            // password; permissions come from PdfPermissions.
            using (TElPDFPasswordSecurityHandler encHandler = new TElPDFPasswordSecurityHandler())
            {
                doc.EncryptionHandler = encHandler;
                encHandler.OwnerPassword = OwnerPassword;
                encHandler.UserPassword = password;
                encHandler.StreamEncryptionAlgorithm = 28677;
                encHandler.StringEncryptionAlgorithm = 28677;
                encHandler.StreamEncryptionKeyBits = 0;
                encHandler.StringEncryptionKeyBits = 0;

                SetPermission(encHandler);

                // Encrypting and closing writes the protected document into io. It is then
                // reopened and decrypted with the owner password so the signature is added to an
                // open document.
                doc.Encrypt();
                doc.Close(true);
                doc.DecryptionMode = 2;
            }

            doc.Open(io);
            (doc.EncryptionHandler as TElPDFPasswordSecurityHandler).OwnerPassword = OwnerPassword;
            doc.Decrypt();
            // The flag is true exactly when this branch ran, so the block below runs only for
            // Metadata documents without a password.
            hasMetadata = true;
        }
        else if (!string.IsNullOrEmpty(password))
        {
            // Thrown before anything is written, so io still holds the input.
            throw new InvalidOperationException("PDF/A standard does not allow Encryption");
        }

        // A Metadata document without a password is still encrypted with the owner password and
        // permissions, but without a user password.
        if (!hasMetadata)
        {
            using (TElPDFPasswordSecurityHandler encHandler = new TElPDFPasswordSecurityHandler())
            {
                doc.EncryptionHandler = encHandler;
                encHandler.OwnerPassword = OwnerPassword;
                encHandler.StreamEncryptionAlgorithm = 28677;
                encHandler.StringEncryptionAlgorithm = 28677;
                encHandler.StreamEncryptionKeyBits = 0;
                encHandler.StringEncryptionKeyBits = 0;
                SetPermission(encHandler);

                doc.Encrypt();
                doc.Close(true);
                doc.DecryptionMode = 2;
            }
            doc.Open(io);
            (doc.EncryptionHandler as TElPDFPasswordSecurityHandler).OwnerPassword = OwnerPassword;
            doc.Decrypt();
        }

        using (TElPDFAdvancedPublicKeySecurityHandler signaturehandler = new TElPDFAdvancedPublicKeySecurityHandler())
        {
            int signatureIndex = doc.AddSignature();
            TElPDFSignature sig = doc.GetSignatureEntry(signatureIndex);
            // Existing appearance is ignored and automatic properties are disabled, so
            // ApplyAppearance alone decides what the widget shows.
            sig.WidgetProps.IgnoreExistingAppearance = true;
            sig.SigningTime = DateTime.UtcNow;
            sig.WidgetProps.DisableAutoProperties();
            // ApplyAppearance reads this name for the default text and the subject placeholder, so
            // it must be set first.
            sig.AuthorName = signingCertificate.SubjectName.CommonName;
            ApplyAppearance(sig, sap);
            sig.Handler = signaturehandler;
            // The remote signing callback reads partition and label from this Tag; without a
            // Certificate here it throws.
            signaturehandler.Tag = cert; // attach certificate for remote sign
            signaturehandler.HashAlgorithm = 28934;
            signaturehandler.CertStorage = storage;
            // In remote signing mode the signature value comes from the OnRemoteSign handler
            // subscribed below.
            signaturehandler.RemoteSigningMode = true;

            // The handler is chosen per call, so SetExternalSigner affects only documents signed
            // after it.
            if (externalSignInstance == null)
            {
                signaturehandler.OnRemoteSign += SigHandler_OnRemoteSign;
            }
            else
            {
                signaturehandler.OnRemoteSign += externalSignInstance.SigHandler_OnRemoteSign;
            }
            signaturehandler.PAdESSignatureType = TSBPAdESSignatureType.pastEnhanced;
            
            if (TimestampServiceEnable)
            {
                // collect signature chain
                for (int i = 1; i < signingCertificate.Chain.Count; i++)
                {
                    signaturehandler.CustomRevocationInfo.Certificates.Add(signingCertificate.Chain[i], false);
                }
                signaturehandler.AutoCollectRevocationInfo = true;
                signaturehandler.ForceCompleteChainValidation = true;
                signaturehandler.IncludeRevocationInfoToAdbeAttribute = true;
                signaturehandler.CustomName = "Adobe.PPKLite";
                using (TElHTTPSClient client = new TElHTTPSClient())
                {
                    var tspClient = new TElHTTPTSPClient() { HTTPClient = client, URL = TimestampServiceUrl };
                    tspClient.HashAlgorithm = 28934;
                    tspClient.CMSSignHashAlgorithm = 28934;

                    // Close(true) runs while the TSP and HTTPS clients are still alive, before
                    // both using blocks dispose them.
                    using (var conv = tspClient)
                    {
                        signaturehandler.TSPClient = conv;
                        signaturehandler.OnCertValidatorPrepared += Handler_OnCertValidatorPrepared;
                        signaturehandler.ReuseCollectedRevocationInfo = true;
                        doc.Close(true);
                    }
                }
            }
            else
            {
                signaturehandler.IncludeRevocationInfoToAdbeAttribute = false;
                signaturehandler.AutoCollectRevocationInfo = false;
                // Without a timestamp server no revocation data is collected and chain validation
                // errors are ignored.
                signaturehandler.IgnoreChainValidationErrors = true;
                signaturehandler.CustomName = "Adobe.PPKMS";
                doc.Close(true);
            }
        }
    }

    /// <summary>
    /// EnableAll short-circuits. Otherwise every permission starts disabled and is enabled by its
    /// flag, so Print with AllowModify turns on Modify and both print qualities only.
    /// </summary>
    private void SetPermission(TElPDFPasswordSecurityHandler encHandler)
    {
        if (PdfPermissions.HasFlag(PdfPermission.EnableAll))
        {
            encHandler.Permissions.EnableAll();
            return;
        }

        encHandler.Permissions.DisableAll();
        encHandler.Permissions.Modify = PdfPermissions.HasFlag(PdfPermission.AllowModify);
        encHandler.Permissions.Extract = PdfPermissions.HasFlag(PdfPermission.AllowExtract);
        encHandler.Permissions.Annotations = PdfPermissions.HasFlag(PdfPermission.AllowAnnotations);
        encHandler.Permissions.FillInForms = PdfPermissions.HasFlag(PdfPermission.AllowFillInForms);
        encHandler.Permissions.ExtractAcc = PdfPermissions.HasFlag(PdfPermission.AllowExtractAcc);
        encHandler.Permissions.Assemble = PdfPermissions.HasFlag(PdfPermission.AllowAssemble);
        encHandler.Permissions.HighQualityPrint = PdfPermissions.HasFlag(PdfPermission.Print)
            || PdfPermissions.HasFlag(PdfPermission.AllowHighQualityPrint);
        encHandler.Permissions.LowQualityPrint = PdfPermissions.HasFlag(PdfPermission.Print)
            || PdfPermissions.HasFlag(PdfPermission.AllowLowQualityPrint);
    }

    /// <summary>
    /// Both directories must exist. An optional password file in the source directory holds lines
    /// of file name, delimiter and password; a duplicate name throws in ToDictionary, and a line
    /// without the delimiter throws IndexOutOfRangeException.
    /// </summary>
    public bool SignDirectory(int partitionNo, string certLabel, string sourceDirectory, string outputDirectory, int sapId = 0, string passwordFilename = "password.txt", string passwordDelimiter = "|", int maxConcurrent = 16)
    {
        if (!Directory.Exists(sourceDirectory))
            throw new DirectoryNotFoundException(sourceDirectory);

        if (!Directory.Exists(outputDirectory))
            throw new DirectoryNotFoundException(outputDirectory);

        Dictionary<string, string> passwords = null;
        bool hasPassword = false;
        if (!string.IsNullOrEmpty(passwordFilename) && File.Exists(Path.Combine(sourceDirectory, passwordFilename)))
        {
            passwords = File.ReadAllLines(Path.Combine(sourceDirectory, passwordFilename))
                .Select(s => s.Split(new string[] { passwordDelimiter }, StringSplitOptions.None))
                .ToDictionary(k => k[0], v => v[1])
                ;
            hasPassword = true;
        }

        var isSuccess = true;
        using (SemaphoreSlim concurrencySemaphore = new SemaphoreSlim(maxConcurrent))
        {
            List<Task> tasks = new List<Task>();
            foreach (var file in Directory.GetFiles(sourceDirectory, "*.pdf"))
            {
                Console.WriteLine(file);
                // Blocks the loop while maxConcurrent tasks are running; each task releases its
                // slot in finally, even when signing throws.
                concurrencySemaphore.Wait();

                var task = Task.Factory.StartNew(() =>
                {
                    try
                    {
                        var filename = Path.GetFileName(file);
                        Console.WriteLine(filename);
                        var password = "";
                        // Without a password file every file gets an empty password; with one,
                        // unlisted files get null. Both mean no user password in Sign.
                        if (hasPassword && !passwords.TryGetValue(filename, out password))
                            password = null;

                        // The file overload returns true or throws, so this only keeps isSuccess
                        // true on success.
                        isSuccess &= Sign(partitionNo, certLabel, file, Path.Combine(outputDirectory, filename), password, sapId);
                    }
                    catch
                    {
                        isSuccess = false;
                        // Rethrown so that Task.WaitAll, after all tasks finish, reports the
                        // failure as an AggregateException.
                        throw;
                    }
                    finally
                    {
                        concurrencySemaphore.Release();
                    }
                });
                tasks.Add(task);
            }
            // Waiting inside the using block keeps the semaphore alive until every task has
            // released it.
            Task.WaitAll(tasks.ToArray());
        }

        return isSuccess;
    }

    /// <summary>
    /// A ref parameter rules out an async handler, so the remote signature is awaited with .Result
    /// on the calling thread.
    /// </summary>
    private void SigHandler_OnRemoteSign(object Sender, byte[] Hash, ref byte[] SignedHash)
    {
        if (Sender as TElPDFAdvancedPublicKeySecurityHandler == null) throw new NotSupportedException();
        var certificate = ((TElPDFAdvancedPublicKeySecurityHandler)Sender).Tag as Certificate;
        if (certificate == null) throw new ArgumentNullException(nameof(Sender));
        // The library's hash is wrapped in a DigestInfo tagged with the SHA-512 OID before it is
        // sent to SignHashAsync.
        var digest = CreateDigestInfo(Hash, NistObjectIdentifiers.IdSha512.Id);
        SignedHash = SignHashAsync(certificate.PartitionNo, certificate.CertificateLabel, digest).Result;
    }
    public void SetExternalSigner(IExternalSigner signer)
    {
        externalSignInstance = signer;
    }
    protected virtual byte[] CreateDigestInfo(byte[] hash, string hashOid)
    {
        // DER encoding of a SEQUENCE holding an AlgorithmIdentifier (OID with NULL parameters) and
        // the hash as an OCTET STRING. Subclasses can override this to change the structure.
        return new DigestInfo(new AlgorithmIdentifier(new DerObjectIdentifier(hashOid), DerNull.Instance), hash).GetDerEncoded();
    }

    public void SetTimestampServer(string url)
    {
        // A null or empty URL throws. Once set, timestamping stays enabled for the instance.
        if (string.IsNullOrEmpty(url))
        {
            throw new ArgumentNullException(nameof(url));
        }
        this.TimestampServiceUrl = url;
        this.TimestampServiceEnable = true;
    }

    /// <summary>
    /// Self-signed roots are trusted implicitly and CRLs are fetched with SolrabexCrlRetriever while
    /// collecting revocation data for the timestamped signature.
    /// </summary>
    private static void Handler_OnCertValidatorPrepared(object Sender, ref TElX509CertificateValidator CertValidator,
        TElX509Certificate Cert)
    {
        // Runs for each validator the handler prepares, so every validation uses this CRL
        // retriever hook and trusts self-signed roots.
        CertValidator.OnBeforeCRLRetrieverUse += CertValidator_OnBeforeCRLRetrieverUse;
        CertValidator.ImplicitlyTrustSelfSignedCertificates = true;
    }

    private static void CertValidator_OnBeforeCRLRetrieverUse(object Sender, TElX509Certificate Certificate,
        TElX509Certificate CACertificate, TSBGeneralName NameType, string Location,
        ref TElCustomCRLRetriever Retriever)
    {

        // Every CRL fetch uses the shared retriever instance, whatever the location or name type.
        Retriever = SolrabexCrlRetriever.Instance;
    }

    protected override void Dispose(bool disposing)
    {
        // Disposes the certificate cache; certificates cached by label become unusable for this
        // instance.
        localCertStorage.Dispose();
        // Unregistration goes through the global library state, not through this instance.
        SBPDF.__Global.UnregisterSecurityHandler(TElPDFPublicKeySecurityHandler.MetaClass.Instance);
        SBPDF.__Global.UnregisterSecurityHandler(TElPDFAdvancedPublicKeySecurityHandler.MetaClass.Instance);
        base.Dispose(disposing);
    }

    // {timestamp:[dddd, dd MMMM yyyy HH:mm:ss zzz](en-US)}
    public static readonly Regex timestampFormat = new Regex(@"\{timestamp:\[([\s\S].+)\](\([a-zA-Z]{2}-[a-zA-Z]{2}\))?\}");
}
