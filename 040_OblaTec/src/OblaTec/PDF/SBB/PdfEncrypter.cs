/*
 * Password-encrypts a PDF and returns the encrypted bytes. Each public Encrypt overload copies its
 * input, whether a byte array, stream or file, into a new MemoryStream and passes it to the
 * protected Encrypt. That method opens the stream as a document and attaches a password security
 * handler set up from the algorithm and permissions fixed in the constructor. It then encrypts and
 * calls Close(true), after which the overload reads the stream's bytes back with ToArray.
 */
using OblaTec.PDF.SBB.Abstraction;
using SBPDF;
using SBPDFSecurity;
using System.IO;

namespace OblaTec.PDF.SBB
{
    public class PdfEncrypter : PdfHandler
    {
        public readonly PdfPermission Permissions;
        public readonly EncryptAlgorithm Algorithm;

        /// <param name="algorithm">Te algotrithm use for encryption.</param>
        /// <param name="permissions">One or more values from <see cref="PdfPermission"/></param>
        public PdfEncrypter(EncryptAlgorithm algorithm, PdfPermission permissions = PdfPermission.EnableAll)
        {
            // Both readonly fields are fixed per instance, so one encrypter applies the same
            // algorithm and permission set to every document it encrypts.
            Algorithm = algorithm;
            Permissions = permissions;
        }

        /// <summary>
        /// The io stream is both input and output: the document is opened from it and closed with
        /// Close(true), and the callers then read their result from the same stream. The caller
        /// owns io, and it is not disposed here.
        /// </summary>
        protected void Encrypt(MemoryStream io, string password, string ownerPassword = null)
        {
            using (var doc = new TElPDFDocument())
            {
                doc.Open(io);

                using (var pdfPasswordSecurityHandler = new TElPDFPasswordSecurityHandler())
                {
                    doc.EncryptionHandler = pdfPasswordSecurityHandler;

                    // Without an owner password the user password serves as both, e.g.
                    // Encrypt(bytes, "a") sets owner and user password to "a".
                    pdfPasswordSecurityHandler.OwnerPassword = ownerPassword ?? password;
                    pdfPasswordSecurityHandler.UserPassword = password;
                    // The enum values are cast straight to the handler's algorithm codes, so each
                    // member must keep the value the handler expects; streams and strings use the
                    // same algorithm.
                    pdfPasswordSecurityHandler.StreamEncryptionAlgorithm = (short)Algorithm;
                    pdfPasswordSecurityHandler.StringEncryptionAlgorithm = (short)Algorithm;
                    pdfPasswordSecurityHandler.StreamEncryptionKeyBits = 0;
                    pdfPasswordSecurityHandler.StringEncryptionKeyBits = 0;

                    // HasFlag is true only when every bit of EnableAll is present; in that case
                    // the individual flags below are not consulted at all.
                    if (Permissions.HasFlag(PdfPermission.EnableAll))
                    {
                        pdfPasswordSecurityHandler.Permissions.EnableAll();
                    }
                    else
                    {
                        // Everything is denied first, so only the flags requested in Permissions
                        // end up allowed.
                        pdfPasswordSecurityHandler.Permissions.DisableAll();
                        pdfPasswordSecurityHandler.Permissions.Modify = Permissions.HasFlag(PdfPermission.AllowModify);
                        pdfPasswordSecurityHandler.Permissions.Extract = Permissions.HasFlag(PdfPermission.AllowExtract);
                        pdfPasswordSecurityHandler.Permissions.Annotations = Permissions.HasFlag(PdfPermission.AllowAnnotations);
                        pdfPasswordSecurityHandler.Permissions.FillInForms = Permissions.HasFlag(PdfPermission.AllowFillInForms);
                        pdfPasswordSecurityHandler.Permissions.ExtractAcc = Permissions.HasFlag(PdfPermission.AllowExtractAcc);
                        pdfPasswordSecurityHandler.Permissions.Assemble = Permissions.HasFlag(PdfPermission.AllowAssemble);
                        // Print grants both print qualities: Print alone sets HighQualityPrint and
                        // LowQualityPrint to true, while AllowLowQualityPrint alone sets only
                        // LowQualityPrint.
                        pdfPasswordSecurityHandler.Permissions.HighQualityPrint = Permissions.HasFlag(PdfPermission.Print) ||
                            Permissions.HasFlag(PdfPermission.AllowHighQualityPrint);

                        pdfPasswordSecurityHandler.Permissions.LowQualityPrint = Permissions.HasFlag(PdfPermission.Print) ||
                            Permissions.HasFlag(PdfPermission.AllowLowQualityPrint);
                    }


                    doc.Encrypt();
                    doc.Close(true);
                }
            }
        }
        /// <summary>
        /// Encrypt bytes.
        /// </summary>
        public byte[] Encrypt(byte[] bytes, string password, string ownerPassword = null)
        {
            // The bytes go into a growable MemoryStream, so the encrypted document can be written
            // back into it even when it is larger than the input.
            using (var io = new MemoryStream())
            {
                io.Write(bytes, 0, bytes.Length);

                Encrypt(io, password, ownerPassword);

                return io.ToArray();
            }
        }
        /// <summary>
        /// Encrypts a <see cref="Stream"/>, you should pay attention that not every stream end supports seek, 
        /// you should <see cref="Stream.Seek(long, SeekOrigin)"/> to Zero Position if you need.
        /// </summary>
        public byte[] Encrypt(Stream input, string password, string ownerPassword = null)
        {
            using (var io = new MemoryStream())
            {
                // A non-seekable input is copied from wherever it currently stands, so a partly
                // read stream yields only its remaining bytes.
                if (input.CanSeek)
                {
                    input.Position = 0;
                }
                input.CopyTo(io);

                Encrypt(io, password, ownerPassword);

                return io.ToArray();
            }
        }
        /// <summary>
        /// Encrypts a PDF file in a given path.
        /// </summary>
        public byte[] Encrypt(string inputFile, string password, string ownerPassword = null)
        {
            using (var io = new MemoryStream())
            {
                // The file is only read and is closed before encryption starts, so just the
                // in-memory copy changes; FileShare.Read lets other readers keep it open.
                using (FileStream fs = new FileStream(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    fs.CopyTo(io);
                }

                Encrypt(io, password, ownerPassword);

                return io.ToArray();
            }
        }

        /// <summary>
        /// Member values are passed to the security handler unchanged through a short cast in the
        /// protected Encrypt.
        /// </summary>
        public enum EncryptAlgorithm
        {
            ALGORITHM_AES128 = 28677,
            ALGORITHM_AES192 = 28678,
            ALGORITHM_AES256 = 28679,
        }
    }
}
