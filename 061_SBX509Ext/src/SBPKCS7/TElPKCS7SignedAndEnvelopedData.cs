using System;
using System.Collections;
using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;
using SBASN1Tree;
using SBASN1;
using SBRDN;
using SBWinCrypt;

namespace SBPKCS7
{
    // PKCS#7 v1.5
    // TElPKCS7SignedAndEnvelopedData is used to implement the SignedAndEnvelopedData content type in PKCS #7. 
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElPKCS7SignedAndEnvelopedData : System.IDisposable
    {
        internal int FVersion;
        internal ArrayList FRecipientList;
        internal ArrayList FSignerList;
        internal TElPKCS7EncryptedContent FEncryptedContent;
        internal SBCustomCertStorage.TElMemoryCertStorage FCertStorage;
        internal SBCRLStorage.TElMemoryCRLStorage FCRLs = new SBCRLStorage.TElMemoryCRLStorage();
        internal SBOCSPStorage.TElOCSPResponseStorage FOCSPs = new SBOCSPStorage.TElOCSPResponseStorage();
        internal bool FDisposed;
        /// <summary>
        /// PKCS#7 SignedAndEnvelopedData handler class constructor
        /// </summary>
        public TElPKCS7SignedAndEnvelopedData() : base()
        {
            this.FEncryptedContent = new TElPKCS7EncryptedContent();
            this.FCertStorage = new SBCustomCertStorage.TElMemoryCertStorage((System.ComponentModel.Component)null);
            this.FRecipientList = new ArrayList();
            this.FSignerList = new ArrayList();
            this.FDisposed = false;
        }
        /// <summary>
        /// PKCS#7 SignedAndEnvelopedData handler class destructor
        /// </summary>
        public virtual void Dispose()
        {
            if (!this.FDisposed)
            {
                object Temp = this.FEncryptedContent;
                SBUtils.__Global.FreeAndNil(ref Temp);
                this.FEncryptedContent = Temp as TElPKCS7EncryptedContent;
                Temp = this.FCertStorage;
                SBUtils.__Global.FreeAndNil(ref Temp);
                this.FCertStorage = Temp as SBCustomCertStorage.TElMemoryCertStorage;
                this.FRecipientList.Clear();
                this.FSignerList.Clear();
                Temp = this.FRecipientList;
                SBUtils.__Global.FreeAndNil(ref Temp);
                this.FRecipientList = Temp as ArrayList;
                Temp = this.FSignerList;
                SBUtils.__Global.FreeAndNil(ref Temp);
                this.FSignerList = Temp as ArrayList;
                this.FDisposed = true;
            }

        }
        /// <summary>
        /// Returns the recipient by its index
        /// </summary>
        public TElPKCS7Recipient GetRecipient(int Index)
        {
            TElPKCS7Recipient result = default(TElPKCS7Recipient);
            if (Index < this.FRecipientList.Count) result = this.FRecipientList[Index] as TElPKCS7Recipient;
            else result = null;
            return result;
        }
        /// <summary>
        /// Returns the count of recipients of the packet
        /// </summary>
        public int GetRecipientCount()
        {
            int result = 0;
            result = this.FRecipientList.Count;
            return result;
        }
        /// <summary>
        /// Returns the signer of the message by its index
        /// </summary>
        public TElPKCS7Signer GetSigner(int Index)
        {
            TElPKCS7Signer result = default(TElPKCS7Signer);
            if (Index < this.FSignerList.Count) result = this.FSignerList[Index] as TElPKCS7Signer;
            else result = null;
            return result;
        }
        /// <summary>
        /// Returns the count of signers.
        /// </summary>
        public int GetSignerCount()
        {
            int result = 0;
            result = this.FSignerList.Count;
            return result;
        }
        /// <summary>
        /// Adds the recipient to the list and returns the index of added item.
        /// </summary>
        public int AddRecipient()
        {
            int result = 0;
            result = this.FRecipientList.Add(new TElPKCS7Recipient());
            return result;
        }
        /// <summary>
        /// Adds the signer to the list and returns the index of added item.
        /// </summary>
        public int AddSigner()
        {
            int result = 0;
            result = this.FSignerList.Add(new TElPKCS7Signer());
            return result;
        }
        /// <summary>
        /// Removes the recipient by the specified index
        /// </summary>
        public bool RemoveRecipient(int Index)
        {
            bool result = false;
            if (Index < this.FRecipientList.Count)
            {
                this.FRecipientList.RemoveAt(Index);
                result = true;
            }
            else result = false;
            return result;
        }
        /// <summary>
        /// Removes the signer by the specified index.
        /// </summary>
        public bool RemoveSigner(int Index)
        {
            bool result = false;
            if (Index < this.FSignerList.Count)
            {
                this.FSignerList.RemoveAt(Index);
                result = true;
            }
            else result = false;
            return result;
        }
        public int Version
        {
            get
            {
    
                return this.FVersion;
    
            }
            set
            {
    
                this.FVersion = value;
    
            }
        }

        /// <summary>
        /// Returns the recipient by its index
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Recipients")]
        public TElPKCS7Recipient this[int Index]
        {
            get
            {
                return GetRecipient(Index);
            }
        }
        public TElPKCS7EncryptedContent EncryptedContent
        {
            get
            {

                return this.FEncryptedContent;

            }
        }
        public SBCustomCertStorage.TElMemoryCertStorage Certificates
        {
            get
            {

                return this.FCertStorage;

            }
        }
        /// <summary>CRLs and OCSP responses kept with the message (the CMS message's revocation data).</summary>
        public SBCRLStorage.TElMemoryCRLStorage CRLs { get { return FCRLs; } }
        public SBOCSPStorage.TElOCSPResponseStorage OCSPs { get { return FOCSPs; } }
        /// <summary>
        /// Returns the signer of the message by its index
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public TElPKCS7Signer get_Signers(int Index)
        {
            TElPKCS7Signer result = default(TElPKCS7Signer);
            result = GetSigner(Index);
            return result;
        }

        /// <summary>
        /// Returns the count of recipients of the packet
        /// </summary>
        public int RecipientCount
        {
            get
            {
                return GetRecipientCount();
            }
        }
        /// <summary>
        /// Returns the count of signers.
        /// </summary>
        public int SignerCount
        {
            get
            {
                return GetSignerCount();
            }
        }
    }
}
