using System;
using System.Collections;
using SBTypes;
using SBUtils;
using SBConstants;
using SBASN1;
using SBASN1Tree;
using SBX509;
using static SBUtils.__Global;
using static SBASN1Tree.__Global;

namespace SBX509Ext {
// IMPLEMENTATION: TElExtendedKeyUsageExtension
    
    /// <summary>
    /// Represents an Extended Key Usage extension.
    /// </summary>
    /// <remarks>
    /// The <b>TElExtendedKeyUsageExtension</b> class represents an Extended Key Usage 
    /// certificate extension.
    /// </remarks> 
    public class TElExtendedKeyUsageExtension : TElCustomExtension {
        protected internal bool FServerAuthentication;
        protected internal bool FClientAuthentication;
        protected internal bool FCodeSigning;
        protected internal bool FEmailProtection;
        protected internal bool FTimeStamping;
        protected internal bool FOCSPSigning;
        protected internal ArrayList FCustomUsages;

        protected internal override void Clear() {
            FServerAuthentication = false;
            FClientAuthentication = false;
            FCodeSigning = false;
            FEmailProtection = false;
            FTimeStamping = false;
            FOCSPSigning = false;
            ClearCustomUsages();
        }


        /// <summary>
        /// Content bytes of the extension's OID, without the ASN.1 tag and length.
        /// </summary>
        protected internal override byte[] GetOID() {
            return (byte[])(TBufferTypeConst)"U\u001D%";
        }


        /// <summary>
        /// Ignored, because the OID of this extension is fixed.
        /// </summary>
        protected internal override void SetOID(byte[] Value) {
            return;
        }


        /// <summary>
        /// The value must decode to exactly one SEQUENCE whose elements are all OBJECT IDENTIFIERs.
        /// Any other shape raises the invalid-extension error.
        /// </summary>
        protected internal override void SetValue(byte[] Value) {
            base.SetValue(Value);
            // The parsed tree is freed in the finally block, even when parsing fails partway.
            TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
            try 
            {
                if (!Tag.LoadFromBuffer(Value)) {
                    RaiseInvalidExtensionError();
                    return;
                }
                // Empty input, trailing data, or a top-level tag that is not a SEQUENCE is
                // rejected.
                if (!(Tag.Count == 1) || !Tag.GetField(0).CheckType((byte)(SB_ASN1_SEQUENCE), true)) {
                    RaiseInvalidExtensionError();
                    return;
                }

                byte[] Data;

                int stop = ((TElASN1ConstrainedTag)Tag.GetField(0)).Count - 1;
                // Each known OID sets its flag and skips to the next element. Any OID that matches
                // none of them falls through to the custom usages.
                for (int i = 0; i <= stop; i++) {
                    if (!((TElASN1ConstrainedTag)Tag.GetField(0)).GetField(i).CheckType((byte)(SB_ASN1_OBJECT), false)) {
                        RaiseInvalidExtensionError();
                        return;
                    }
                    Data = ((TElASN1SimpleTag)((TElASN1ConstrainedTag)Tag.GetField(0)).GetField(i)).Content;
                    if (CompareContent(Data, SBConstants.__Global.SB_OID_SERVER_AUTH)) {
                        FServerAuthentication = true;
                        continue;
                    }
                    
                    if (CompareContent(Data, SBConstants.__Global.SB_OID_CLIENT_AUTH)) {
                        FClientAuthentication = true;
                        continue;
                    }

                    if (CompareContent(Data, SBConstants.__Global.SB_OID_CODE_SIGNING)) {
                        FCodeSigning = true;
                        continue;
                    }

                    if (CompareContent(Data, SBConstants.__Global.SB_OID_EMAIL_PROT)) {
                        FEmailProtection = true;
                        continue;
                    }

                    if (CompareContent(Data, SBConstants.__Global.SB_OID_TIME_STAMPING)) {
                        FTimeStamping = true;
                        continue;
                    }

                    if (CompareContent(Data, SBConstants.__Global.SB_OID_OCSP_SIGNING)) {
                        FOCSPSigning = true;
                        continue;
                    }

                    // Custom usages are appended without checking for duplicates and are not
                    // cleared first. Repeated calls therefore accumulate unless Clear runs
                    // beforehand.
                    FCustomUsages.Add(Data);
                }
            }
            finally
            {
                object TagObj = Tag;
                FreeAndNil(ref TagObj);
                Tag = TagObj as TElASN1ConstrainedTag;
            }
        }


        /// <summary>
        /// The list is created here because SetValue and the custom-usage accessors use it without
        /// a null check.
        /// </summary>
        public TElExtendedKeyUsageExtension() {
            FCustomUsages = new ArrayList();
        }


    /// <summary>
    /// Indicates whether server authentication is activated or not.
    /// </summary>
    /// <remarks>
    /// Server is the end of the TLS connection that is assumed to be authenticated by
    /// another end.
    /// </remarks>
        public bool ServerAuthentication 
        {
            set { FServerAuthentication = value;  }
            get { return FServerAuthentication; }
        }


    /// <summary>
    /// Indicates whether client authentication is activated or not.
    /// </summary>
    /// <remarks>
    /// Client is the end of the TLS connection that is assumed to be authenticated by another end.
    /// </remarks>
        public bool ClientAuthentication 
        {
            set { FClientAuthentication = value; }
            get { return FClientAuthentication; }
        }


    /// <summary>
    /// Indicates whether this certificate is capable of signing software installations.
    /// </summary>
        public bool CodeSigning 
        {
            set { FCodeSigning = value; }
            get { return FCodeSigning; }
        }


    /// <summary>
    /// Indicates whether this certificate is capable of encrypting email messages.
    /// </summary>
        public bool EmailProtection 
        {
            set { FEmailProtection = value; }
            get { return FEmailProtection; }
        }
        
        
    /// <summary>
    /// Indicates whether this certificate is capable of time-stamping operations.
    /// </summary>
        public bool TimeStamping 
        {
            set { FTimeStamping = value; }
            get { return FTimeStamping; }
        }


    /// <summary>
    ///  Indicates whether this certificate is capable of signing OCSP responses.
    /// </summary>
        public bool OCSPSigning 
        {
            set { FOCSPSigning = value; }
            get { return FOCSPSigning; }
        }


        /// <summary>
        /// Out-of-range indexes throw EElCertificateException instead of the list's own exception.
        /// </summary>
        protected internal byte[] GetCustomUsage(int Index) {
            if (Index >= 0 && Index < FCustomUsages.Count)
                return ((byte[])FCustomUsages[Index]);

            throw new EElCertificateException("List index out of bounds");
        }

        /// <summary>
        /// Stores a copy of Value, so later changes to the caller's array do not reach the stored
        /// usage.
        /// </summary>
        protected internal void SetCustomUsage(int Index, byte[] Value) {
            if (Index >= 0 && Index < FCustomUsages.Count)
                FCustomUsages[Index] = CloneBuffer(Value);
            else {
                throw new EElCertificateException("List index out of bounds");

            }
        }

        protected internal int GetCustomUsageCount() {
            return FCustomUsages.Count;
        }


    /// <summary>
    /// The custom usage at the specified position.
    /// </summary>
    /// <remarks>
    /// The <b>CustomUsages</b> property is a zero-based array containing all the custom usages available in the extension.
    /// These usages are object identifiers (OIDs), denoting custom purposes.
    /// </remarks>
        [System.Runtime.CompilerServices.IndexerName("CustomUsages")]
        public byte[] this[int Index] {
            get { return GetCustomUsage(Index); }
            set { SetCustomUsage(Index, value); }
        }


    /// <summary>
    /// The number of custom usages defined in this extension.
    /// </summary>
        public int CustomUsageCount 
        {
            get { return GetCustomUsageCount(); }
        }


    /// <summary>
    /// Adds the specified custom usage to the extension.
    /// </summary>
    /// <param name="UsageOID">A custom usage OID to add.</param>
    /// <returns>Added usage index.</returns>
    /// <remarks>
    /// Call the <b>AddCustomUsage</b> method to add the custom usage specified by the <i>UsageOID</i>
    /// parameter to the collection of custom usages. 
    /// </remarks>
        public int AddCustomUsage(byte[] UsageOID) {
            // Stores the array as given, without copying it. Returns the new zero-based index.
            return FCustomUsages.Add(UsageOID);
        }


    /// <summary>
    /// Removes the custom usage at the specified position from the collection of custom usages.
    /// </summary>
    /// <param name="Index">An index of a custom usage to remove.</param>
        public void RemoveCustomUsage(int Index) {
            if (Index >= 0 && Index < FCustomUsages.Count)
                FCustomUsages.RemoveAt(Index);
            else {
                throw new EElCertificateException("List index out of bounds");

            }
        }


        public void ClearCustomUsages() {
            FCustomUsages.Clear();
        }            
    }
}
