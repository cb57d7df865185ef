/*
 * Decrypts an XML Encryption EncryptedData structure into raw bytes and, for element or content
 * data, into DOM nodes. Load reads the structure, and InternalLoad turns its type and algorithm
 * URIs into numeric codes held in inherited fields. Decrypt then uses those codes in two stages.
 * First it recovers the content key, by RSA key transport or a symmetric key unwrap of the
 * EncryptedKey, or takes it straight from KeyData. Then it decrypts the cipher data with that key.
 * Load must come before Decrypt, and results stay in the decrypted fields until the next
 * decryption or disposal frees them.
 */
using System.ComponentModel;
using SBCryptoProv;
using SBPublicKeyCrypto;
using SBSymmetricCrypto;
using SBUtils;
using SBXMLCore;
using SBXMLDefs;
using SBXMLSec;

namespace SBXMLEnc
{
    [ToolboxItem(true)]
    public class TElXMLDecryptor : TElXMLEncProcessor
    {
        /// <summary>
        /// Guards Dispose so cleanup runs at most once.
        /// </summary>
        private bool FDisposed;
        // decrypted data import
        protected TElXMLDOMNode FDecryptedNode;
        protected TElXMLDOMNodeList FDecryptedNodeList;
        protected byte[] FDecryptedData;

        // properties
        protected bool FOwnKeyData;

        /// <summary>
        /// Frees the node and node list left by the previous decryption, including any assigned
        /// through the public setters, and empties the raw data, so each decryption starts with no
        /// leftover results.
        /// </summary>
        protected void ClearData()
        {
            object Obj = FDecryptedNode;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FDecryptedNode = Obj as TElXMLDOMNode;
            Obj = FDecryptedNodeList;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FDecryptedNodeList = Obj as TElXMLDOMNodeList;
            SBUtils.__Global.SetLength(ref FDecryptedData, 0);
        }

        /// <summary>
        /// Reports failure as a numeric code rather than an exception: exceptions from key recovery
        /// and data decryption are caught and turned into codes, and only SB_XML_ENC_ERROR_OK means
        /// the outputs were set. It relies on InternalLoad having filled the type and method
        /// fields.
        /// </summary>
        protected int InternalDecrypt(TElXMLDOMDocument OwnerDocument)
        {
            byte[] OutBlob = null;
            string DecryptedXML;
            TElXMLDOMElement Element;
            object Obj;
            int shashAlgCode;

            SBUtils.__Global.SetLength(ref OutBlob, 0);

            // Clearing first means a failed call never leaves results from an earlier call behind.
            ClearData();

            // Stays -1 when the digest URI is empty or the key is not OAEP-transported, and then
            // the RSA key material's hash algorithm is left as it was.
            shashAlgCode = -1;
            if (FEncryptedData == null)
                return 34049;

            // Only binary data (type 2) may be decrypted without a document, because element and
            // content results are parsed into nodes created by OwnerDocument.
            if ((FEncryptedDataType != 2) && (OwnerDocument == null))
                return 34056;

            // Method code 4 is arcfour in InternalLoad's mapping; it is refused unless
            // EncryptionMethod declares a positive KeySize, which the key-length check further
            // down then enforces.
            if ((FEncryptionMethod == 4) && (EncryptedData.EncryptionMethod.KeySize <= 0))
                return 34054;

            // key obtaining
            if (FEncryptKey && ((FKCKeyData != null) || (KeyData != null)))
            {
                // A digest URI is looked up only for RSA-OAEP transport; an unknown non-empty URI
                // is an error, while an empty one is accepted.
                if ((KeyEncryptionType == 0) && (KeyTransportMethod == 1))
                {
                    if (EncryptedData.EncryptedKey.EncryptionMethod.DigestMethod == "http://www.w3.org/2000/09/xmldsig#sha1")
                        shashAlgCode = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
                    else if (EncryptedData.EncryptedKey.EncryptionMethod.DigestMethod == "http://www.w3.org/2001/04/xmldsig-more#md5")
                        shashAlgCode = SBConstants.__Global.SB_ALGORITHM_DGST_MD5;
                    else if (EncryptedData.EncryptedKey.EncryptionMethod.DigestMethod == "http://www.w3.org/2001/04/xmldsig-more#sha224")
                        shashAlgCode = SBConstants.__Global.SB_ALGORITHM_DGST_SHA224;
                    else if (EncryptedData.EncryptedKey.EncryptionMethod.DigestMethod == "http://www.w3.org/2001/04/xmlenc#sha256")
                        shashAlgCode = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
                    else if (EncryptedData.EncryptedKey.EncryptionMethod.DigestMethod == "http://www.w3.org/2001/04/xmldsig-more#sha384")
                        shashAlgCode = SBConstants.__Global.SB_ALGORITHM_DGST_SHA384;
                    else if (EncryptedData.EncryptedKey.EncryptionMethod.DigestMethod == "http://www.w3.org/2001/04/xmlenc#sha512")
                        shashAlgCode = SBConstants.__Global.SB_ALGORITHM_DGST_SHA512;
                    else if (!string.IsNullOrEmpty(EncryptedData.EncryptedKey.EncryptionMethod.DigestMethod))
                        return 34053;
                }

                // Although the branch is also entered when only KeyData is set, the EncryptedKey
                // is only ever opened with FKCKeyData.
                if (FKCKeyData == null)
                    return 34130;

                if (FKeyEncryptionType == 0)
                {
                    // A null FRSAKeyMaterial after this update is reported as a key error before
                    // any RSA work starts.
                    UpdateRSAKeyMaterial(true);
                    if (FRSAKeyMaterial == null)
                        return 34131;

                    if (KeyTransportMethod == 1)
                    {
                        // Both adjustments apply only to OAEP: a matched digest becomes the RSA
                        // hash algorithm, and non-empty OAEPparams bytes are converted to a string
                        // and set as the OAEP label.
                        if (shashAlgCode > 0)
                            FRSAKeyMaterial.HashAlgorithm = shashAlgCode;

                        // Support for OAEPparams
                        if ((EncryptedData.EncryptedKey.EncryptionMethod.OAEPparams?.Length ?? 0) > 0)
                            FRSAKeyMaterial.StrLabel = SBUtils.__Global.StringOfBytes(EncryptedData.EncryptedKey.EncryptionMethod.OAEPparams);
                    }

                    // Any exception from RSA decryption is swallowed and reported as a single
                    // error code.
                    try
                    {
                        OutBlob = KeyTransportDecrypt(EncryptedData.EncryptedKey.CipherData.CipherValue, FRSAKeyMaterial, FKeyTransportMethod);
                    }
                    catch
                    {
                        return 34128;
                    }
                }
                else
                {
                    // The key-wrap path needs symmetric key data; its key bytes are the
                    // key-encryption key, and FKeyWrapMethod selects the unwrap algorithm.
                    if (!(FKCKeyData is TElXMLKeyInfoSymmetricData))
                        return 34131;

                    try
                    {
                        OutBlob = KeyWrapDecrypt(EncryptedData.EncryptedKey.CipherData.CipherValue, (FKCKeyData as TElXMLKeyInfoSymmetricData).Key.Key, FKeyWrapMethod);
                    }
                    catch
                    {
                        return 34128;
                    }
                }

                // The unwrapped key replaces KeyData. The old object is freed only if this class
                // created it; a caller-supplied object is dropped without being freed.
                if (FOwnKeyData)
                {
                    Obj = FKeyData;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    FKeyData = Obj as TElXMLKeyInfoData;
                }
                else
                    FKeyData = null;

                // Marking the new object as owned makes SetKeyData, a later decryption or Dispose
                // free it. FKCKeyData is left untouched, so calling Decrypt again unwraps the key
                // again.
                FOwnKeyData = true;
                FKeyData = new TElXMLKeyInfoSymmetricData(true, FCryptoProviderManager, (TElCustomCryptoProvider)null);
                (FKeyData as TElXMLKeyInfoSymmetricData).Key.Key = OutBlob;
            }
            else
            {
                // Without an EncryptedKey, KeyData must already hold symmetric key data carrying
                // the content key.
                if (FKeyData == null)
                    return 34098;

                if (!(FKeyData is TElXMLKeyInfoSymmetricData))
                    return 34099;
            }

            // When EncryptionMethod gives a KeySize, the content key's byte count must equal it
            // exactly; for example, a KeySize of 16 rejects a 24-byte key.
            if ((EncryptedData.EncryptionMethod.KeySize > 0) && (((FKeyData as TElXMLKeyInfoSymmetricData).Key.Key?.Length ?? 0) != EncryptedData.EncryptionMethod.KeySize))
                return 34055;

            // decryption
            try
            {
                // An empty inline CipherValue with a CipherReference present means the ciphertext
                // is taken from the reference's CipherValue instead.
                if (((EncryptedData.CipherData.CipherValue?.Length ?? 0) == 0) && (EncryptedData.CipherData.FCipherReference != null))
                    OutBlob = DecryptData(EncryptedData.CipherData.CipherReference.CipherValue, (FKeyData as TElXMLKeyInfoSymmetricData).Key, FEncryptionMethod);
                else
                    OutBlob = DecryptData(EncryptedData.CipherData.CipherValue, (FKeyData as TElXMLKeyInfoSymmetricData).Key, FEncryptionMethod);
            }
            catch
            {
                // Every decryption failure maps to one code, including the length and padding
                // checks thrown by DecryptData.
                return 34096;
            }

            // Assigned before parsing, so DecryptedData keeps the plaintext even when the parsing
            // below returns an error.
            FDecryptedData = OutBlob;

            // decrypted data import
            if (FEncryptedDataType != 2)
            {
                // The plaintext is read as UTF-8 and parsed by assigning it as the inner XML of a
                // temporary element named "none" from OwnerDocument, so Content data with several
                // sibling nodes parses under one parent.
                DecryptedXML = SBStrUtils.__Global.UTF8ToStr(OutBlob);

                Element = OwnerDocument.CreateElement("none");
                Element.InnerXML = DecryptedXML;

                // Nothing parsed: the temporary element is freed and an error returned.
                if (!Element.HasChildNodes())
                {
                    Obj = Element;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    Element = Obj as TElXMLDOMElement;
                    return 34050;
                }

                // Several top-level nodes are an error for Element data (type 0), which must
                // decrypt to exactly one node. Content data (type 1) keeps them as a node list
                // built over the temporary element, which is not freed here.
                if (Element.FirstChild.NextSibling != null)
                {
                    if (FEncryptedDataType == 0)
                    {
                        Obj = Element;
                        SBUtils.__Global.FreeAndNil(ref Obj);
                        Element = Obj as TElXMLDOMElement;
                        return 34050;
                    }

                    FDecryptedNodeList = new TElXMLDOMNodeList(Element, true);
                }
                else
                {
                    // A single top-level node is deep-cloned so the temporary wrapper can be
                    // freed. This also happens for Content with one node, so callers must check
                    // both DecryptedNode and DecryptedNodeList.
                    FDecryptedNode = Element.FirstChild.CloneNode(true);
                    Obj = Element;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                    Element = Obj as TElXMLDOMElement;
                }
            }

            return SBXMLEnc.__Global.SB_XML_ENC_ERROR_OK;
        }

        /// <summary>
        /// Maps EncryptedData's URIs onto codes. Data type is 0 for Element, 1 for Content, and 2
        /// for anything else including a missing type, in which case MimeType is kept. Encryption
        /// method is 0 for Triple DES, 1 for any AES size, 2 for any Camellia size, 3 for DES and 4
        /// for arcfour. Missing or unsupported parts throw instead of returning codes.
        /// </summary>
        protected void InternalLoad()
        {
            string Method;

            // These are reset on every load, but FKeyTransportMethod and FKeyWrapMethod are not;
            // only the one selected below is written, and the other keeps its previous value.
            FMIMEType = "";
            FKeyName = "";
            FEncryptKey = false;
            if (FEncryptedData == null)
                throw new EElXMLDecryptionError("EncryptedData not loaded");
            if (EncryptedData.EncryptionMethod.IsEmpty())
                throw new EElXMLEncryptedDataStructureError(string.Format("XML element '{0}' not found.", "EncryptionMethod"));
            if (EncryptedData.DataType == "http://www.w3.org/2001/04/xmlenc#Element")
                FEncryptedDataType = 0;
            else if (EncryptedData.DataType == "http://www.w3.org/2001/04/xmlenc#Content")
                FEncryptedDataType = 1;
            else
            {
                FMIMEType = EncryptedData.MimeType;
                FEncryptedDataType = 2;
            }
            Method = EncryptedData.EncryptionMethod.Algorithm;
            if (Method == "http://www.w3.org/2001/04/xmlenc#tripledes-cbc")
                FEncryptionMethod = 0;
            else if ((Method == "http://www.w3.org/2001/04/xmlenc#aes128-cbc") || (Method == "http://www.w3.org/2001/04/xmlenc#aes192-cbc") ||
                (Method == "http://www.w3.org/2001/04/xmlenc#aes256-cbc"))
                FEncryptionMethod = 1;
            else if (Method == "http://www.w3.org/2001/04/xmlenc#des-cbc")
                FEncryptionMethod = 3;
            else if ((Method == "http://www.w3.org/2001/04/xmldsig-more#camellia128-cbc") || (Method == "http://www.w3.org/2001/04/xmldsig-more#camellia192-cbc") || (Method == "http://www.w3.org/2001/04/xmldsig-more#camellia256-cbc"))
                FEncryptionMethod = 2;
            else if (Method == "http://www.w3.org/2001/04/xmldsig-more#arcfour")
                FEncryptionMethod = 4;
            else
                throw new EElXMLDecryptionError("Unsupported algorithm");
            // key encryption key
            if (EncryptedData.FEncryptedKey != null)
            {
                // The EncryptedKey's Type may be empty or the EncryptedKey URI; any other value is
                // rejected.
                if ((EncryptedData.EncryptedKey.DataType != "http://www.w3.org/2001/04/xmlenc#EncryptedKey") && !string.IsNullOrEmpty(EncryptedData.EncryptedKey.DataType))
                    throw new EElXMLDecryptionError("Invalid XML element.");

                FEncryptKey = true;
                if (EncryptedData.EncryptedKey.EncryptionMethod.IsEmpty())
                    throw new EElXMLEncryptedDataStructureError(string.Format("XML element '{0}' not found.", "EncryptedKey\\EncryptionMethod"));
                Method = EncryptedData.EncryptedKey.EncryptionMethod.Algorithm;

                // Defaults to 1 (key wrap). Only the two RSA URIs switch it to 0 (key transport),
                // with transport method 0 for PKCS#1 v1.5 and 1 for OAEP.
                FKeyEncryptionType = 1;

                if (Method == "http://www.w3.org/2001/04/xmlenc#rsa-1_5")
                {
                    FKeyEncryptionType = 0;
                    FKeyTransportMethod = 0;
                }
                else if (Method == "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p")
                {
                    FKeyEncryptionType = 0;
                    FKeyTransportMethod = 1;
                }
                else if (Method == "http://www.w3.org/2001/04/xmlenc#kw-tripledes") // no KW-IV Algorithms
                    FKeyWrapMethod = 0;
                else if (Method == "http://www.w3.org/2001/04/xmlenc#kw-aes128")
                    FKeyWrapMethod = 1;
                else if (Method == "http://www.w3.org/2001/04/xmlenc#kw-aes192")
                    FKeyWrapMethod = 2;
                else if (Method == "http://www.w3.org/2001/04/xmlenc#kw-aes256")
                    FKeyWrapMethod = 3;
                else
                    throw new EElXMLDecryptionError("Unsupported Key Encryption Key (KEK) algorithm");

                // KeyName comes from the EncryptedKey's KeyInfo when an EncryptedKey exists,
                // otherwise from EncryptedData's own KeyInfo.
                FKeyName = EncryptedData.EncryptedKey.KeyInfo.KeyName;
            }
            else
                FKeyName = EncryptedData.KeyInfo.KeyName;
        }

        /// <summary>
        /// Installs a caller's object as unowned key data: a previously owned object is freed
        /// first, and the new one is never freed by this class.
        /// </summary>
        protected void SetKeyData(TElXMLKeyInfoData Value)
        {
            if (FOwnKeyData)
            {
                object Obj = FKeyData;
                SBUtils.__Global.FreeAndNil(ref Obj);
                FKeyData = Obj as TElXMLKeyInfoData;
            }
            FOwnKeyData = false;
            FKeyData = Value;
        }

        /// <summary>
        /// Decrypts with the cipher chosen from the method code and key length and frees that
        /// cipher in the finally block. Stream ciphers take the whole buffer. Block ciphers expect
        /// an IV-prefixed CBC ciphertext with XML Encryption padding and throw on malformed lengths
        /// or padding.
        /// </summary>
        protected byte[] DecryptData(byte[] Buf, TElSymmetricKeyMaterial KeyMaterial, short AMethod)
        {
            TElSymmetricCrypto Crypto;
            byte[] IV = null;
            byte[] Output = null;
            int OutputLen;
            object Obj;

            SBUtils.__Global.SetLength(ref Output, 0);
            Crypto = GetSymmetricCrypto(AMethod, KeyMaterial.Key?.Length ?? 0);
            try
            {
                if (Crypto.IsStreamCipher)
                {
                    Crypto.KeyMaterial = KeyMaterial;
                    OutputLen = 0;
                    // The first call passes an empty output and zero length so OutputLen can be
                    // filled with the size needed; the buffer is then resized and the call
                    // repeated to fill it.
                    Crypto.Decrypt(Buf, 0, Buf?.Length ?? 0, ref Output, 0, ref OutputLen);
                    SBUtils.__Global.SetLength(ref Output, OutputLen);
                    Crypto.Decrypt(Buf, 0, Buf?.Length ?? 0, ref Output, 0, ref OutputLen);
                    SBUtils.__Global.SetLength(ref Output, OutputLen);
                }
                else
                {
                    // The first block is the IV, so the length must be whole blocks and more than
                    // one block. With 16-byte blocks, 48 bytes is accepted (16 IV plus 32 data),
                    // while 16 or 40 bytes is rejected.
                    if (((Buf?.Length ?? 0) % Crypto.BlockSize != 0) || ((Buf?.Length ?? 0) <= Crypto.BlockSize))
                        throw new EElXMLDecryptionError("The encrypted data is corrupted or Key is incorrect.");
                    SBUtils.__Global.SetLength(ref IV, Crypto.BlockSize);
                    SBUtils.__Global.Move(Buf, 0, IV, 0, Crypto.BlockSize);
                    // The IV is stored on the caller's key material and stays there after return.
                    KeyMaterial.IV = IV;
                    Crypto.KeyMaterial = KeyMaterial;
                    OutputLen = Buf.Length - Crypto.BlockSize;
                    SBUtils.__Global.SetLength(ref Output, OutputLen);
                    // XML Encryption pads with arbitrary bytes and a last byte giving their count
                    Crypto.Padding = TSBSymmetricCipherPadding.cpNone;
                    Crypto.Decrypt(Buf, Crypto.BlockSize, Buf.Length - Crypto.BlockSize, ref Output, 0, ref OutputLen);
                    // The count must be from 1 to BlockSize, and only the last byte is checked.
                    // For example, 32 decrypted bytes ending in 5 leave 27 bytes, while a last
                    // byte of 0, or 17 with 16-byte blocks, throws.
                    if ((Output[OutputLen - 1] == 0) || (Output[OutputLen - 1] > Crypto.BlockSize))
                        throw new EElXMLDecryptionError("The encrypted data is corrupted or Key is incorrect.");
                    SBUtils.__Global.SetLength(ref Output, OutputLen - Output[OutputLen - 1]);
                }
            }
            finally
            {
                Obj = Crypto;
                SBUtils.__Global.FreeAndNil(ref Obj);
                Crypto = Obj as TElSymmetricCrypto;
            }

            return Output;
        }

        /// <summary>
        /// Unwraps an AES-wrapped key. The key-encryption key must be 16, 24 or 32 bytes, and the
        /// wrapped input a multiple of 8 bytes with at least two 8-byte blocks. The result is 8
        /// bytes shorter than the input and is returned only if the recovered check block equals
        /// KeyWrap_AES_IV.
        /// </summary>
        protected byte[] AESKeyWrapDecrypt(byte[] EncryptedWrappedKey, byte[] KeyEncryptionKey)
        {
            TElAESSymmetricCrypto Crypto;
            TElSymmetricKeyMaterial KeyMaterial;

            int AESMethod, Size, IVLength, CryptedSize, i, j, k;
            byte[] A = null, B = null, R = null, DecryptResult = null, Result = null;
            object Obj;

            if ((KeyEncryptionKey?.Length ?? 0) == 16)
                AESMethod = 28677;
            else if ((KeyEncryptionKey?.Length ?? 0) == 24)
                AESMethod = 28678;
            else if ((KeyEncryptionKey?.Length ?? 0) == 32)
                AESMethod = 28679;
            else
                throw new EElXMLDecryptionError("The length of AES key is either 128, 192 or 256 bits.");

            Size = EncryptedWrappedKey?.Length ?? 0;
            // CryptedSize counts the 8-byte key blocks after the leading check block; 40 bytes
            // gives 4, and 8 bytes gives 0 and is rejected.
            CryptedSize = (Size >> 3) - 1;
            if (((Size & 7) != 0)
                || (CryptedSize <= 0))
                throw new EElXMLDecryptionError("The length of the encrypted data in Key Wrap must be 16, 24, 32 and etc. bytes.");

            Crypto = new TElAESSymmetricCrypto(AESMethod, TSBSymmetricCryptoMode.cmECB, FCryptoProviderManager, (TElCustomCryptoProvider)null);
            Crypto.Padding = TSBSymmetricCipherPadding.cpNone;
            KeyMaterial = new TElSymmetricKeyMaterial(FCryptoProviderManager, (TElCustomCryptoProvider)null);
            try
            {
                KeyMaterial.Key = KeyEncryptionKey;
                Crypto.KeyMaterial = KeyMaterial;
                IVLength = Crypto.BlockSize;

                SBUtils.__Global.SetLength(ref R, IVLength);
                // With one key block the 16-byte input is a single AES block: it is decrypted
                // once, its first half checked and its second half returned.
                if (CryptedSize == 1)
                {
                    Crypto.Decrypt(EncryptedWrappedKey, 0, IVLength, ref R, 0, ref IVLength);
                    for (i = 0; i <= 7; i++)
                    {
                        if (R[i] != __Global.KeyWrap_AES_IV[i])
                            throw new EElXMLDecryptionError("The encrypted data in Key Wrap is corrupted or Key Encryption Key (KEK) is incorrect.");
                    }

                    SBUtils.__Global.SetLength(ref Result, 8);
                    SBUtils.__Global.Move(R, 8, Result, 0, 8);
                }
                else
                {
                    SBUtils.__Global.SetLength(ref B, IVLength);
                    SBUtils.__Global.SetLength(ref A, __Global.KeyWrap_AES_IV?.Length ?? 0);
                    SBUtils.__Global.SetLength(ref DecryptResult, CryptedSize * 8);

                    // A starts as the first 8 bytes, and DecryptResult holds the remaining blocks,
                    // which are decrypted in place.
                    SBUtils.__Global.Move(EncryptedWrappedKey, 0, A, 0, __Global.KeyWrap_AES_IV?.Length ?? 0);
                    SBUtils.__Global.Move(EncryptedWrappedKey, 8, DecryptResult, 0, DecryptResult.Length);

                    Crypto.InitializeDecryption();
                    // Six rounds run from j = 5 down to 0, each over the blocks from last to
                    // first. Each step XORs A with the counter t = i + j * CryptedSize and appends
                    // block i to form B. It then AES-decrypts B, keeping the upper half as the new
                    // A and the lower half as the new block i.
                    for (j = 5; j >= 0; j--)
                    {
                        for (i = CryptedSize; i >= 1; i--)
                        {
                            for (k = 0; k <= 3; k++)
                                B[k] = A[k];
                            Size = i + j * CryptedSize;
                            for (k = 7; k >= 4; k--)
                            {
                                // Only A's last four bytes take t, most significant byte first,
                                // and bytes 0 to 3 are copied unchanged. For example, CryptedSize
                                // 2 with j 5 and i 2 gives t 12, which changes only B[7].
                                B[k] = (byte)(A[k] ^ ((Size >> (8 * (7 - k))) & 0xFF));
                            }
                            SBUtils.__Global.Move(DecryptResult, 8 * (i - 1), B, 8, 8);
                            Crypto.DecryptUpdate(B, 0, IVLength, ref R, 0, ref IVLength);
                            SBUtils.__Global.Move(R, 0, A, 0, 8);
                            SBUtils.__Global.Move(R, 8, DecryptResult, 8 * (i - 1), 8);
                        }
                    }

                    // After all rounds A must equal the fixed check value; any mismatch means
                    // corrupt data or a wrong key-encryption key.
                    for (i = 0; i <= 7; i++)
                    {
                        if (A[i] != __Global.KeyWrap_AES_IV[i])
                            throw new EElXMLDecryptionError("The encrypted data in Key Wrap is corrupted or Key Encryption Key (KEK) is incorrect.");
                    }

                    Result = DecryptResult;
                }
            }
            finally
            {
                Obj = Crypto;
                SBUtils.__Global.FreeAndNil(ref Obj);
                Crypto = Obj as TElAESSymmetricCrypto;
                Obj = KeyMaterial;
                SBUtils.__Global.FreeAndNil(ref Obj);
                KeyMaterial = Obj as TElSymmetricKeyMaterial;
            }
            return Result;
        }

        /// <summary>
        /// Unwraps a Triple DES wrapped key in two CBC passes. The first pass uses
        /// KeyWrap_TripleDES_IV over the whole input. The result is byte-reversed, and its first
        /// 8-byte block is put into the IV for decrypting the rest, which yields the key followed
        /// by an 8-byte checksum. For example, a 40-byte input gives 32 bytes, then a 24-byte key.
        /// </summary>
        protected byte[] TripleDESKeyWrapDecrypt(byte[] EncryptedWrappedKey, byte[] KeyEncryptionKey)
        {
            TEl3DESSymmetricCrypto Crypto;
            TElSymmetricKeyMaterial KeyMaterial;
            byte[] A = null, T = null, CMS = null, DecryptedCMS = null;
            int i, Size, HalfSize;
            byte Tmp;
            object Obj;

            if (((EncryptedWrappedKey?.Length ?? 0) != 32) && ((EncryptedWrappedKey?.Length ?? 0) != 40) && ((EncryptedWrappedKey?.Length ?? 0) != 48))
                throw new EElXMLDecryptionError("The length of the data in Encrypted Wrapped Key is either 16, 24 or 32 bytes.");

            Crypto = new TEl3DESSymmetricCrypto(28675, TSBSymmetricCryptoMode.cmCBC, FCryptoProviderManager, (TElCustomCryptoProvider)null);
            Crypto.Padding = TSBSymmetricCipherPadding.cpNone;
            KeyMaterial = new TElSymmetricKeyMaterial(FCryptoProviderManager, (TElCustomCryptoProvider)null);
            try
            {
                KeyMaterial.Key = KeyEncryptionKey;
                SBUtils.__Global.SetLength(ref T, Crypto.BlockSize);
                SBUtils.__Global.Move(__Global.KeyWrap_TripleDES_IV, 0, T, 0, __Global.KeyWrap_TripleDES_IV?.Length ?? 0);
                KeyMaterial.IV = T;
                Crypto.KeyMaterial = KeyMaterial;
                Size = EncryptedWrappedKey.Length;
                SBUtils.__Global.SetLength(ref A, Size);
                Crypto.Decrypt(EncryptedWrappedKey, 0, Size, ref A, 0, ref Size);

                Size = A?.Length ?? 0;
                HalfSize = Size >> 1;
                // Swaps from both ends toward the middle, reversing the whole buffer; bytes 1 2 3
                // 4 become 4 3 2 1.
                for (i = 0; i < HalfSize; i++)
                {
                    Size--;
                    Tmp = A[i];
                    A[i] = A[Size];
                    A[Size] = Tmp;
                }

                // The second pass covers everything after the first block, and that first block is
                // copied into the key material's IV array beforehand.
                Size = (A?.Length ?? 0) - Crypto.BlockSize;
                SBUtils.__Global.SetLength(ref CMS, Size);
                SBUtils.__Global.Move(A, 0, KeyMaterial.IV, 0, Crypto.BlockSize);
                Crypto.Decrypt(A, Crypto.BlockSize, Size, ref CMS, 0, ref Size);
            }
            finally
            {
                Obj = Crypto;
                SBUtils.__Global.FreeAndNil(ref Obj);
                Crypto = Obj as TEl3DESSymmetricCrypto;
                Obj = KeyMaterial;
                SBUtils.__Global.FreeAndNil(ref Obj);
                KeyMaterial = Obj as TElSymmetricKeyMaterial;
            }

            // The last 8 bytes are the checksum; the key is everything before them.
            SBUtils.__Global.SetLength(ref DecryptedCMS, (CMS?.Length ?? 0) - 8);
            SBUtils.__Global.Move(CMS, 0, DecryptedCMS, 0, DecryptedCMS?.Length ?? 0);
            // The checksum must match the first 8 bytes of the SHA-1 hash of the recovered key,
            // byte by byte; a mismatch throws.
            T = SBUtils.__Global.StructureToByteArray(SBSHA.__Global.HashSHA1(DecryptedCMS));
            for (i = 0; i <= 7; i++)
            {
                if (T[i] != CMS[(DecryptedCMS?.Length ?? 0) + i])
                    throw new EElXMLDecryptionError("The encrypted data in Key Wrap is corrupted or Key Encryption Key (KEK) is incorrect.");
            }

            return DecryptedCMS;
        }

        /// <summary>
        /// Dispatches on the key-wrap code. Code 0 is Triple DES. Codes 1, 2 and 3 are AES and need
        /// a key-encryption key of 16, 24 and 32 bytes respectively, so a 24-byte key with code 1
        /// is rejected before unwrapping. Any other code throws.
        /// </summary>
        protected byte[] KeyWrapDecrypt(byte[] EncryptedWrappedKey, byte[] KeyEncryptionKey, short AMethod)
        {
            if (AMethod == 0)
                return TripleDESKeyWrapDecrypt(EncryptedWrappedKey, KeyEncryptionKey);
            else
             if ((AMethod == 1) || (AMethod == 2) || (
              AMethod == 3))
            {
                if (((KeyEncryptionKey?.Length ?? 0) == 16) && (AMethod == 1) ||
                  (((KeyEncryptionKey?.Length ?? 0) == 24) && (AMethod == 2)) ||
                  (((KeyEncryptionKey?.Length ?? 0) == 32) && (AMethod == 3)))
                    return AESKeyWrapDecrypt(EncryptedWrappedKey, KeyEncryptionKey);
                else
                    throw new EElXMLDecryptionError("The Key Wrap method is incorrect for the current Key Encryption Key (KEK).");
            }
            else
                throw new EElXMLDecryptionError("The Key Wrap method is incorrect.");
        }

        /// <summary>
        /// RSA-decrypts the transported key with binary input and output, using PKCS#1 v1.5 for
        /// method 0 and OAEP for any other value. It uses the same two-call sizing as DecryptData
        /// and frees only its own crypto object, not RSAKey.
        /// </summary>
        protected byte[] KeyTransportDecrypt(byte[] EncryptedTransportedKey, TElRSAKeyMaterial RSAKey, short AMethod)
        {
            byte[] Out2 = null;
            int OutLen;
            TElRSAPublicKeyCrypto RSACrypto;
            object Obj;

            RSACrypto = new TElRSAPublicKeyCrypto(FCryptoProviderManager, (TElCustomCryptoProvider)null);
            try
            {
                RSACrypto.KeyMaterial = RSAKey;
                RSACrypto.InputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
                RSACrypto.OutputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
                if (AMethod == 0)
                    RSACrypto.CryptoType = TSBRSAPublicKeyCryptoType.rsapktPKCS1;
                else
                    RSACrypto.CryptoType = TSBRSAPublicKeyCryptoType.rsapktOAEP;
                OutLen = 0;
                RSACrypto.Decrypt(EncryptedTransportedKey, 0, EncryptedTransportedKey?.Length ?? 0, ref Out2, 0, ref OutLen);
                SBUtils.__Global.SetLength(ref Out2, OutLen);
                RSACrypto.Decrypt(EncryptedTransportedKey, 0, EncryptedTransportedKey?.Length ?? 0, ref Out2, 0, ref OutLen);
                SBUtils.__Global.SetLength(ref Out2, OutLen);
            }
            finally
            {
                Obj = RSACrypto;
                SBUtils.__Global.FreeAndNil(ref Obj);
                RSACrypto = Obj as TElRSAPublicKeyCrypto;
            }
            return Out2;
        }

        /// <summary>
        /// When disposing it frees the results and owned key data and drops unowned key data. The
        /// base Dispose runs in the finally block even if that cleanup throws.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            // Exit if we'v been already freed.
            if (!FDisposed)
            {
                try
                {
                    if (Disposing)
                    {
                        ClearData();
                        if (FOwnKeyData)
                        {
                            object Obj = FKeyData;
                            SBUtils.__Global.FreeAndNil(ref Obj);
                            FKeyData = Obj as TElXMLKeyInfoData;
                        }
                        else
                            FKeyData = null;
                    }
                    FDisposed = true;
                }
                finally
                {
                    base.Dispose(Disposing);
                }
            }
        }

        public TElXMLDecryptor(Component AOwner) : base(AOwner)
        {
        }

        public TElXMLDecryptor()
        {
        }

        /// <summary>
        /// Throws if the licence lacks the XML feature. It pauses 1.5 seconds when GetVersion is
        /// non-zero or GetUserName differs from GetCompanyName, then returns InternalDecrypt's
        /// code.
        /// </summary>
        public int Decrypt(TElXMLDOMDocument OwnerDocument)
        {
            if (!TSBLicenseTypes.op_In(TSBLicenseType.ltXML, SBUtils.__Global.GetLicense()))
                throw new ESecureBlackboxError(
                    "Your SecureBlackbox license key doesn't enable the requested functionality.");

            if ((SBUtils.__Global.GetVersion() != 0) || (SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName()))
                System.Threading.Thread.Sleep(1500);

            return InternalDecrypt(OwnerDocument);
        }

        /// <summary>What Decrypt does once the licence is checked.</summary>
        internal int DecryptLicensed(TElXMLDOMDocument OwnerDocument)
        {
            // Unlike Decrypt, there is no licence check and no pause.
            return InternalDecrypt(OwnerDocument);
        }

        // loader
        public void Load(TElXMLDOMElement Element)
        {
            // The current EncryptedData is freed first, so a failing call leaves nothing loaded.
            // An EncryptedData element in the xmlenc namespace is then located from Element,
            // loaded, and mapped by InternalLoad.
            object Obj = FEncryptedData;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FEncryptedData = Obj as TElXMLEncryptedData;
            if (Element == null)
                throw new EElXMLDecryptionError("No XML element available.");

            Element = SBXMLSec.__Global.FindElementByName(Element, "EncryptedData", "http://www.w3.org/2001/04/xmlenc#");
            if (Element == null)
                throw new EElXMLDecryptionError("Invalid XML element.");

            EncryptedData.LoadFromXML(Element);
            InternalLoad();
        }

        public void Load(TElXMLDOMDocument Document)
        {
            TElXMLDOMElement Element;
            // Unlike the element overload, the root element is loaded directly with no search by
            // name.
            object Obj = FEncryptedData;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FEncryptedData = Obj as TElXMLEncryptedData;
            if (Document == null)
                throw new EElXMLDecryptionError("No XML document available.");

            Element = Document.DocumentElement;
            if (Element == null)
                throw new EElXMLDecryptionError("Invalid XML element.");
            EncryptedData.LoadFromXML(Element);
            InternalLoad();
        }

        public TElXMLDOMNode DecryptedNode
        {
            // The setters replace values without freeing them; whatever is assigned is freed by
            // ClearData at the next decryption or at Dispose.
            get { return FDecryptedNode; }
            set { FDecryptedNode = value; }
        }

        public TElXMLDOMNodeList DecryptedNodeList
        {
            get { return FDecryptedNodeList; }
            set { FDecryptedNodeList = value; }
        }

        public byte[] DecryptedData
        {
            // Set by InternalDecrypt whether or not the later parsing succeeds.
            get { return FDecryptedData; }
            set { FDecryptedData = value; }
        }

        public short EncryptedDataType
        {
            // Codes from InternalLoad: 0 Element, 1 Content, 2 other.
            get { return FEncryptedDataType; }
        }

        public short EncryptionMethod
        {
            get { return FEncryptionMethod; }
        }

        public bool EncryptKey
        {
            get { return FEncryptKey; }
        }

        public string KeyName
        {
            get { return FKeyName; }
        }

        public short KeyEncryptionType
        {
            get { return FKeyEncryptionType; }
        }

        public short KeyTransportMethod
        {
            get { return FKeyTransportMethod; }
        }

        public short KeyWrapMethod
        {
            get { return FKeyWrapMethod; }
        }

        public string MimeType
        {
            get { return FMIMEType; }
        }

        public TElXMLKeyInfoData KeyData
        {
            // Assignment goes through SetKeyData, so outside values are never freed here; after a
            // wrapped-key decryption the getter returns an owned object holding the unwrapped
            // content key.
            get { return FKeyData; }
            set { SetKeyData(value); }
        }
    }
}
