using OblaTec.PDF.SBB.Abstraction;
using SBPDF;
using SBPDFSecurity;
using System;
using System.IO;

namespace OblaTec.PDF.SBB
{
    /// <summary>
    /// Represents encrypter for PDF file
    /// </summary>
    public class PdfEncrypter : PdfHandler
    {
        /// <summary>
        /// Defines type of algorythm for encryption
        /// </summary>
        public enum EncryptAlgorithm : int
        {
            /// <summary>
            /// These values are cast to short and passed on as the SecureBlackbox algorithm
            /// identifiers.
            /// </summary>
            ALGORITHM_AES128 = 28677,
            ALGORITHM_AES192 = 28678,
            ALGORITHM_AES256 = 28679,
        }

        /// <summary>
        /// Permissions defining possible actions with document after decryption
        /// </summary>
        public readonly PdfPermission Permissions;
        /// <summary>
        /// Defines encryption algorythm
        /// </summary>
        public readonly EncryptAlgorithm Algorithm;

        /// <summary>
        /// Creates new instance of the <see cref="PdfEncrypter"/> based on existent one.
        /// </summary>
        /// <param name="algorithm">The encryption algorithm that will be used by this security handler (one of the ALGORITHM_XXX constants).</param>
        /// <param name="permissions">Document security permissions. Only 40-bit RC4 encryption supports this.</param>
        public PdfEncrypter(
            EncryptAlgorithm algorithm,
            PdfPermission permissions = PdfPermission.EnableAll)
        {
            Algorithm = algorithm;
            Permissions = permissions;
        }
        /// <summary>
        /// Encrypts provided <see cref="MemoryStream"/> using <paramref name="password"/> and <paramref name="ownerPassword"/> if provided.<br/>
        /// If ownerPassword not provided owner password will be equal to user password.
        /// </summary>
        /// <param name="io"><see cref="MemoryStream"/> to encrypt</param>
        /// <param name="password">User password of the <see cref="PdfDocument"/></param>
        /// <param name="ownerPassword">Owner password of the <see cref="PdfDocument"/></param>
        protected void Encrypt(MemoryStream io, string password, string ownerPassword = null)
        {
            // Encrypts io in place: the document opens it and Close(true) writes the encrypted PDF
            // back into the same stream.
            using (TElPDFDocument pdfDocument = new TElPDFDocument())
            {
                pdfDocument.Open(io);
                using (TElPDFPasswordSecurityHandler pdfHandler = new TElPDFPasswordSecurityHandler())
                {
                    pdfDocument.EncryptionHandler = pdfHandler;
                    // A null owner password falls back to the user password.
                    pdfHandler.OwnerPassword = ownerPassword ?? password;
                    pdfHandler.UserPassword = password;
                    pdfHandler.StreamEncryptionAlgorithm = (short)Algorithm;
                    pdfHandler.StringEncryptionAlgorithm = (short)Algorithm;
                    // Zero key bits is left to the library, which takes the key length from the
                    // AES algorithm chosen.
                    pdfHandler.StreamEncryptionKeyBits = 0;
                    pdfHandler.StringEncryptionKeyBits = 0;
                    
                    // EnableAll wins over any other flags; otherwise everything is disabled and
                    // each allowed flag is turned back on.
                    if(Permissions.HasFlag(PdfPermission.EnableAll))
                    {
                        pdfHandler.Permissions.EnableAll();
                    }
                    else
                    {
                        pdfHandler.Permissions.DisableAll();

                        pdfHandler.Permissions.Modify = Permissions.HasFlag(PdfPermission.AllowModify);
                        pdfHandler.Permissions.Extract = Permissions.HasFlag(PdfPermission.AllowExtract);
                        pdfHandler.Permissions.Annotations = Permissions.HasFlag(PdfPermission.AllowAnnotations);
                        pdfHandler.Permissions.FillInForms = Permissions.HasFlag(PdfPermission.AllowFillInForms);
                        pdfHandler.Permissions.ExtractAcc = Permissions.HasFlag(PdfPermission.AllowExtractAcc);
                        pdfHandler.Permissions.Assemble = Permissions.HasFlag(PdfPermission.AllowAssemble);
                        // Print allows both high and low quality printing.
                        pdfHandler.Permissions.HighQualityPrint = Permissions.HasFlag(PdfPermission.Print) || Permissions.HasFlag(PdfPermission.AllowHighQualityPrint);
                        pdfHandler.Permissions.LowQualityPrint = Permissions.HasFlag(PdfPermission.Print) || Permissions.HasFlag(PdfPermission.AllowLowQualityPrint);
                    }

                    pdfDocument.Encrypt();
                    pdfDocument.Close(true);
                }
            }
        }

        /// <summary>
        /// Encrypts provided <see cref="byte"/> array using <paramref name="password"/> and <paramref name="ownerPassword"/> if provided.<br/>
        /// If ownerPassword not provided owner password will be equal to user password.
        /// </summary>
        /// <param name="bytes">PDF <see cref="byte"/> array to encrypt</param>
        /// <param name="password">User password of the <see cref="PdfDocument"/></param>
        /// <param name="ownerPassword">Owner password of the <see cref="PdfDocument"/></param>
        /// <returns>Encrypted <see cref="byte"/> array</returns>
        public byte[] Encrypt(byte[] bytes, string password, string ownerPassword = null)
        {
            // The bytes are written to the stream without rewinding it; Open is given the stream
            // with Position at its end.
            using (var io = new MemoryStream())
            {
                io.Write(bytes, 0, bytes.Length);
                Encrypt(io, password, ownerPassword);
                return io.ToArray();
            }
        }

        /// <summary>
        /// Encrypts provided <see cref="Stream"/> using <paramref name="password"/> and <paramref name="ownerPassword"/> if provided.<br/>
        /// If ownerPassword not provided owner password will be equal to user password.
        /// </summary>
        /// <param name="input"><see cref="Stream"/> to encrypt</param>
        /// <param name="password">User password of the <see cref="PdfDocument"/></param>
        /// <param name="ownerPassword">Owner password of the <see cref="PdfDocument"/></param>
        /// <returns>Encrypted as <see cref="byte"/> array PDF</returns>
        public byte[] Encrypt(Stream input, string password, string ownerPassword = null)
        {
            using (var io = new MemoryStream())
            {
                // A non-seekable input is copied from its current position; the input is not
                // disposed.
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
        /// Encrypts provided file using <paramref name="password"/> and <paramref name="ownerPassword"/> if provided.<br/>
        /// If ownerPassword not provided owner password will be equal to user password.
        /// </summary>
        /// <param name="inputFile">File to encrypt</param>
        /// <param name="password">User password of the <see cref="PdfDocument"/></param>
        /// <param name="ownerPassword">Owner password of the <see cref="PdfDocument"/></param>
        /// <returns></returns>
        public byte[] Encrypt(string inputFile, string password, string ownerPassword = null)
        {
            using (var io = new MemoryStream())
            {
                using (var file = new FileStream(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    file.CopyTo(io);

                Encrypt(io, password, ownerPassword);
                return io.ToArray();
            }
        }
    }
}
