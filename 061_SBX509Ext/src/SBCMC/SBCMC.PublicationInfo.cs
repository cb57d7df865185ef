using System;
using System.Collections;
using SBConstants;
using SBASN1;
using SBASN1Tree;
using SBX509Ext;
using SBUtils;
using SBPKCS10;
using SBAlgorithmIdentifier;
using static SBCMC.CMCASN1Constants;

namespace SBCMC {

    internal static class CMCASN1Constants
    {
        internal const byte ASN1INTEGER = 0x02;
        internal const byte ASN1BITSTRING = 0x03;
        internal const byte ASN1OCTETSTRING = 0x04;
        internal const byte ASN1UTCTIME = 0x17;
        internal const byte ASN1GENERALIZEDTIME = 0x18;
        internal const byte ASN1SEQUENCE = 0x30;
        internal const byte ASN1CTX0 = 0x80;
        internal const byte ASN1CONSTRAINED6 = 0xA6;
        internal const int BEMETHOD_DONT_CARE = 0;
        internal const int BEPUBLICATIONINFO_NO_ACTION = 0;
    }

    public class TElSinglePubInfo: TSBDisposableBase 
    {

        private int FPubMethod;
        private TElGeneralName FPubLocation;

        private int GetPubMethod() {
            return FPubMethod;
        }

        private void SetPubMethod(int Value) {
            FPubMethod = Value;
        }

        private TElGeneralName GetPubLocation() {
            return FPubLocation;
        }

        private void SetPubLocation(TElGeneralName Value) {
            FPubLocation = Value;
        }

        protected internal void LoadFromTag(TElASN1ConstrainedTag Tag) 
        {
            if (
                (!Tag.CheckType(ASN1SEQUENCE, true)) ||
                (Tag.Count < 1) ||
                (Tag.Count > 2) ||               
                (!Tag.GetField(0).CheckType(ASN1INTEGER, false))
                )
            {
                throw new EElCertificateRequestError("Control attribute values is corrupted");
            }

            TElASN1SimpleTag Child = (TElASN1SimpleTag)Tag.GetField(0);
            
            FPubMethod = SBASN1Tree.__Global.ASN1ReadInteger(Child);
            if (Tag.Count == 2) 
            {
                FPubLocation = new TElGeneralName();
                if (!FPubLocation.LoadFromTag(Tag.GetField(1)))
                {
                    throw new EElCertificateRequestError("Control attribute values is corrupted");
                }
            }
        }

        protected internal void SaveToTag(TElASN1ConstrainedTag Tag) 
        {
            Tag.TagId = ASN1SEQUENCE;

            TElASN1SimpleTag Tag1 = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
            
            SBASN1Tree.__Global.ASN1WriteInteger(Tag1, FPubMethod);

            if (FPubLocation != null)
            {
                Tag1 = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
                FPubLocation.SaveToTag(Tag1);
            }
        }

        public TElSinglePubInfo()
        {
            FPubMethod = BEMETHOD_DONT_CARE;
            FPubLocation = null;
        }

        public override void Destroy() 
        {
            if (FPubLocation != null) {
                object T = FPubLocation;
                SBUtils.__Global.FreeAndNil(ref T);
                FPubLocation = (TElGeneralName)T;
            }            	
            base.Destroy();
        }

        public int PubMethod { get { return GetPubMethod(); } set { SetPubMethod(value); } }
        public TElGeneralName PubLocation { get { return GetPubLocation(); } set { SetPubLocation(value); } }
    }


    public class TElPKIPublicationInfo: TSBDisposableBase 
    {
        private int FAction;
        private ArrayList FPubInfos;

        private int GetAction() {
            return FAction;
        }

        private void SetAction(int Value) {
            FAction = Value;
        }

        private TElSinglePubInfo GetInfo(int Index) {
            if ((Index < 0) || (Index >= FPubInfos.Count)) 
            {
                throw new ArgumentOutOfRangeException("Index out of range");
            }
            return FPubInfos[Index] as TElSinglePubInfo;
        }

        private int GetCount() {
            return FPubInfos.Count;
        }

        protected internal void LoadFromTag(TElASN1ConstrainedTag Tag) 
        {
            if (
                (!Tag.CheckType(ASN1SEQUENCE, true)) ||
                (Tag.Count < 1) ||
                (Tag.Count > 2) ||  
                (!Tag.GetField(0).CheckType(ASN1INTEGER, false)) ||
                    (Tag.Count == 2) && (
                    (!Tag.GetField(1).CheckType(ASN1SEQUENCE, true))                
                    )
                )
            {
                throw new EElCertificateRequestError("Control attribute values is corrupted");
            }

            TElASN1SimpleTag Tag1 = (TElASN1SimpleTag)Tag.GetField(0);
            FAction = SBASN1Tree.__Global.ASN1ReadInteger(Tag1);
            if (Tag.Count == 2) 
            {
                TElASN1ConstrainedTag Tag2 = Tag.GetField(1) as TElASN1ConstrainedTag;
                for(int i = 0; i < Tag2.Count; ++i)
                {
                    TElASN1ConstrainedTag Tag3 = Tag2.GetField(i) as TElASN1ConstrainedTag;
                    GetInfo(AddInfo()).LoadFromTag(Tag3);
                }
            }
        }

        protected internal void SaveToTag(TElASN1ConstrainedTag Tag) 
        {
            Tag.TagId = ASN1SEQUENCE;

            TElASN1SimpleTag Tag1 = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));

            SBASN1Tree.__Global.ASN1WriteInteger(Tag1, FAction);

            if (FAction != BEPUBLICATIONINFO_NO_ACTION && FPubInfos.Count > 0)
            {
                TElASN1ConstrainedTag Tag2 = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
                Tag2.TagId = ASN1SEQUENCE;
                for (int i = 0; i < FPubInfos.Count; ++i)
                {
                    TElASN1ConstrainedTag Tag3 = Tag2.GetField(Tag2.AddField(true)) as TElASN1ConstrainedTag;
                    (FPubInfos[i] as TElSinglePubInfo).SaveToTag(Tag3);
                }
            }
        }


        public TElPKIPublicationInfo() 
        {
            FAction = BEPUBLICATIONINFO_NO_ACTION;
            FPubInfos = new ArrayList();
        }

        public override void Destroy() 
        {
            for(int i = 0; i < FPubInfos.Count; ++i)
            {
                TElSinglePubInfo T = FPubInfos[i] as TElSinglePubInfo;
                object Obj = T;
                SBUtils.__Global.FreeAndNil(ref Obj);
            }
            object T1 = FPubInfos;
            SBUtils.__Global.FreeAndNil(ref T1);
            FPubInfos = (ArrayList)T1;
            base.Destroy();
        }

        public int AddInfo() 
        {
            return FPubInfos.Add(new TElSinglePubInfo());
        }

        public void RemoveInfo(int Idx) 
        {
            if ((Idx < 0) || (Idx >= FPubInfos.Count)) 
            {
                throw new ArgumentOutOfRangeException("Index out of range");
            }

            TElSinglePubInfo T = FPubInfos[Idx] as TElSinglePubInfo;
            object Obj = T;
            SBUtils.__Global.FreeAndNil(ref Obj);

            FPubInfos.RemoveAt(Idx);
        }

        public int Action { get { return GetAction(); } set { SetAction(value); } }
        [System.Runtime.CompilerServices.IndexerName("Infos")]
        public TElSinglePubInfo this[int Index] { get { return GetInfo(Index); } }
        public int Count { get { return GetCount(); } }


    }


    public class TElPublicationInformationAttribute: TElControlAttribute 
    {

        private TElAlgorithmIdentifier FHashAlgorithm;
        private byte[][] FCertHashes;
        private TElPKIPublicationInfo FPubInfo;

        protected override byte[] GetOID() 
        {
            return SBConstants.__Global.SB_CMC_OID_PUBLISH_CERT;
        }

        private TElAlgorithmIdentifier GetHashAlgorithm() {
            return FHashAlgorithm;
        }

        private void SetHashAlgorithm(TElAlgorithmIdentifier Value) {
            FHashAlgorithm = Value;
        }

        private byte[][] GetCertHashes() {
            return FCertHashes;
        }

        private void SetCertHashes(byte[][] Value) {
            FCertHashes = Value;
        }

        private TElPKIPublicationInfo GetPubInfo() {
            return FPubInfo;
        }

        public TElPublicationInformationAttribute()
        {
            FHashAlgorithm = null;
            SBUtils.__Global.SetLength(ref FCertHashes, 0);
            FPubInfo = new TElPKIPublicationInfo();
        }

        public override void Destroy() 
        {
            if (FHashAlgorithm != null) {
                object T = FHashAlgorithm;
                SBUtils.__Global.FreeAndNil(ref T);
                FHashAlgorithm = (TElAlgorithmIdentifier)T;
            }

            {
                object T = FPubInfo;
                SBUtils.__Global.FreeAndNil(ref T);
                FPubInfo = (TElPKIPublicationInfo)T;
            }
            
            base.Destroy();
        }

        public override bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size) 
        {
            TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
            try 
            {
                Tag.TagId = ASN1SEQUENCE;
                TElASN1ConstrainedTag Tag1 = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
                FHashAlgorithm.SaveToTag(Tag1);
                Tag1 = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
                Tag1.TagId = ASN1SEQUENCE;
                int FCertHashesLength = (FCertHashes == null) ? 0 : FCertHashes.Length;
                for (int i = 0; i < FCertHashesLength; ++i) 
                {
                    TElASN1SimpleTag Tag2 = Tag1.GetField(Tag1.AddField(false)) as TElASN1SimpleTag;
                    Tag2.WriteHeader = false;
                    Tag2.Content = SBASN1.__Global.WriteOctetString(FCertHashes[i]);
                }

                Tag1 = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
                FPubInfo.SaveToTag(Tag1);
                return Tag.SaveToBuffer(ref Buffer, StartIndex, ref Size);
            } 
            finally 
            {
                object T = Tag;
                SBUtils.__Global.FreeAndNil(ref T);
                Tag = (TElASN1ConstrainedTag)T;
            }
        }

        public override void LoadFromBuffer(byte[] Buffer, int StartIndex, int Size) 
        {
            TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
            try 
            {
                if (
                    (!Tag.LoadFromBuffer(Buffer, StartIndex, Size)) ||
                    (Tag.Count != 1)
                    )
                {
                    throw new EElCertificateRequestError("Control attribute values is corrupted");
                }
                TElASN1ConstrainedTag Tag1 = Tag.GetField(0) as TElASN1ConstrainedTag;
                if (
                    (!Tag1.CheckType(ASN1SEQUENCE, true)) ||
                    (Tag1.Count != 3) ||
                    (!Tag1.GetField(0).CheckType(ASN1SEQUENCE, true)) ||
                    (!Tag1.GetField(1).CheckType(ASN1SEQUENCE, true))
                    )
                {
                    throw new EElCertificateRequestError("Control attribute values is corrupted");
                }

                FHashAlgorithm = TElAlgorithmIdentifier.CreateFromTag(Tag1.GetField(0) as TElASN1ConstrainedTag);
                TElASN1ConstrainedTag Tag2 = Tag1.GetField(1) as TElASN1ConstrainedTag;
                SBUtils.__Global.SetLength(ref FCertHashes, Tag2.Count);
                for (int i = 0; i < Tag2.Count; ++i) 
                {
                    TElASN1SimpleTag Tag3 = Tag2.GetField(i) as TElASN1SimpleTag;
                    if (!Tag3.CheckType(ASN1OCTETSTRING, false)) {
                        throw new EElCertificateRequestError("Control attribute values is corrupted");
                    }
                    FCertHashes[i] = Tag3.Content;
                }

                Tag2 = Tag1.GetField(2) as TElASN1ConstrainedTag;
                FPubInfo.LoadFromTag(Tag2);

            } 
            finally 
            {
                object T = Tag;
                SBUtils.__Global.FreeAndNil(ref T);
                Tag = (TElASN1ConstrainedTag)T;
            }
        }


        public byte[] OID { get { return GetOID(); } }

        public TElAlgorithmIdentifier HashAlgorithm { get { return GetHashAlgorithm(); } set { SetHashAlgorithm(value); } }

        public byte[][] CertHashes { get { return GetCertHashes(); } set { SetCertHashes(value); } }

        public TElPKIPublicationInfo PubInfo { get { return GetPubInfo(); } }

        public override TElControlAttribute.MetaClass GetMetaClass()
        {
            return MetaClass.Instance;
        }

        public new class MetaClass: TElControlAttribute.MetaClass 
        {
            internal static readonly MetaClass fInstance;

            public MetaClass() {}

            public static MetaClass Instance { get { return fInstance; } }

            public override Type ActualType { get { return typeof(TElPublicationInformationAttribute); } }

            static MetaClass() 
            {
                fInstance = new MetaClass();
            }

            public override object @new() 
            {
                return new TElPublicationInformationAttribute();
            }
        }
    }


    public class TElControlProcessedAttribute: TElControlAttribute 
    {
        private ArrayList FBodyList;

        protected override byte[] GetOID() {
            return SBConstants.__Global.SB_CMC_OID_CONTROL_PROCESSED;
        }

        private TElBodyPartReference GetBodyList(int Index) {
            if ((Index < 0) || (Index >= FBodyList.Count)) 
            {
                throw new ArgumentOutOfRangeException("Index out of range");
            }
            return FBodyList[Index] as TElBodyPartReference;
        }

        private int GetBodyListCount() {
            return FBodyList.Count;
        }

        public TElControlProcessedAttribute() 
        {
            FBodyList = new ArrayList();
        }

        public override void Destroy() {
            object T = FBodyList;
            SBUtils.__Global.FreeAndNil(ref T);
            FBodyList = (ArrayList)T;
            base.Destroy();
        }

        public int AddBodyPartReference(TElBodyPartReference Ref) {
            return FBodyList.Add(Ref);
        }

        public void RemoveBodyPartReferece(int Idx) {
            if ((Idx < 0) || (Idx >= FBodyList.Count)) 
            {
                throw new ArgumentOutOfRangeException("Index out of range");
            }
            FBodyList.RemoveAt(Idx);
        }

        public override bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size) 
        {
            if (FBodyList.Count < 1) {
                throw new EElCertificateRequestError("BodyList property should contain at least one value");
            }

            TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
            try 
            {
                Tag.TagId = ASN1SEQUENCE;
                TElASN1ConstrainedTag Tag1 = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
                Tag1.TagId = ASN1SEQUENCE;
                for (int i = 0; i < FBodyList.Count; ++i) 
                {
                    object Obj = FBodyList[i];
                    if (Obj is TElBodyPartID) {
                        TElASN1SimpleTag Tag2 = Tag1.GetField(Tag1.AddField(false)) as TElASN1SimpleTag;
                        (Obj as TElBodyPartID).SaveToTag(Tag2);
                    } else if (Obj is TElBodyPartPath) {
                        TElASN1ConstrainedTag Tag2 = Tag1.GetField(Tag1.AddField(true)) as TElASN1ConstrainedTag;
                        (Obj as TElBodyPartPath).SaveToTag(Tag2);
                    }
                }

                return Tag.SaveToBuffer(ref Buffer, StartIndex, ref Size);
            } 
            finally 
            {
                object T = Tag;
                SBUtils.__Global.FreeAndNil(ref T);
                Tag = (TElASN1ConstrainedTag)T;
            }
        }

        public override void LoadFromBuffer(byte[] Buffer, int StartIndex, int Size) 
        {
            TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
            try 
            {
                if (
                    (!Tag.LoadFromBuffer(Buffer, StartIndex, Size)) ||
                    (Tag.Count != 1)
                    )
                {
                    throw new EElCertificateRequestError("Control attribute values is corrupted");
                }

                TElASN1ConstrainedTag Tag1 = Tag.GetField(0) as TElASN1ConstrainedTag;
                if (
                    (!Tag1.CheckType(ASN1SEQUENCE, true)) ||
                    (!Tag1.GetField(0).CheckType(ASN1SEQUENCE, true))
                    )
                {
                    throw new EElCertificateRequestError("Control attribute values is corrupted");
                }

                Tag1 = Tag1.GetField(0) as TElASN1ConstrainedTag;
                if (Tag1.Count == 0) {
                    throw new EElCertificateRequestError("Control attribute values is corrupted");
                }
                FBodyList.Clear();
                for (int i = 0; i < Tag1.Count; ++i) 
                {
                    if (Tag1.GetField(i).CheckType(ASN1INTEGER, false))
                    {
                        TElASN1SimpleTag Child = (TElASN1SimpleTag)Tag1.GetField(i);
                        TElBodyPartReference Ref = new TElBodyPartID();
                        (Ref as TElBodyPartID).LoadFromTag(Child);
                        FBodyList.Add(Ref);
                    } 
                    else if (Tag1.GetField(i).CheckType(ASN1SEQUENCE, true))
                    {
                        TElBodyPartReference Ref = new TElBodyPartPath();
                        (Ref as TElBodyPartPath).LoadFromTag(Tag1.GetField(i) as TElASN1ConstrainedTag);
                        FBodyList.Add(Ref);
                    } 
                    else
                    {
                        throw new EElCertificateRequestError("Control attribute values is corrupted");
                    }
                }
            } 
            finally 
            {
                object T = Tag;
                SBUtils.__Global.FreeAndNil(ref T);
                Tag = (TElASN1ConstrainedTag)T;
            }
        }


        public byte[] OID { get { return GetOID(); } }
        [System.Runtime.CompilerServices.IndexerName("BodyList")]
        public TElBodyPartReference this[int Index] { get { return GetBodyList(Index); } }
        public int BodyListCount { get { return GetBodyListCount(); } }

        public override TElControlAttribute.MetaClass GetMetaClass()
        {
            return MetaClass.Instance;
        }

        public new class MetaClass: TElControlAttribute.MetaClass 
        {
            internal static readonly MetaClass fInstance;

            public MetaClass() {}

            public static MetaClass Instance { get { return fInstance; } }

            public override Type ActualType { get { return typeof(TElControlProcessedAttribute); } }

            static MetaClass() 
            {
                fInstance = new MetaClass();
            }

            public override object @new() 
            {
                return new TElControlProcessedAttribute();
            }
        }        
    }

    public class TElOptionalValidity {
        private System.DateTime FNotBefore;
        private System.DateTime FNotAfter;

        private System.DateTime ReadTime(TElASN1CustomTag Tag) 
        {
            System.DateTime Result;
            if (Tag.CheckType(ASN1UTCTIME, false)) 
            {
                Result = SBUtils.__Global.UTCTimeToDateTime(SBUtils.__Global.StringOfBytes((Tag as TElASN1SimpleTag).Content), false);
            } 
            else if (Tag.CheckType(ASN1GENERALIZEDTIME, false)) 
            {
                Result = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes((Tag as TElASN1SimpleTag).Content));
            } 
            else     
            {
                throw new EElCertificateRequestError("Control attribute values is corrupted");
            }
            return Result;
        }

        private System.DateTime GetNotBefore() {
            return FNotBefore;
        }

        private void SetNotBefore(System.DateTime Value) {
            FNotBefore = Value;
        }

        private System.DateTime GetNotAfter() {
            return FNotAfter;
        }

        private void SetNotAfter(System.DateTime Value) {
            FNotAfter = Value;
        }

        protected internal void SaveToTag(TElASN1ConstrainedTag Tag) 
        {
            Tag.TagId = ASN1SEQUENCE;

            TElASN1SimpleTag Tag1;
            bool ValProvided = false;

            if (FNotBefore != System.DateTime.FromOADate(0)) {
                Tag1 = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
                Tag1.WriteHeader = false;
                if (FNotBefore.Year < 2050) {
                    Tag1.Content = WrapTag(128, SBASN1.__Global.WriteUTCTime(SBUtils.__Global.DateTimeToUTCTime(FNotBefore, false)));
                } else {
                    Tag1.Content = WrapTag(128, SBASN1.__Global.WriteGeneralizedTime(FNotBefore));
                }
                ValProvided = true;
            }

            if (FNotAfter != System.DateTime.FromOADate(0)) {
                Tag1 = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
                Tag1.WriteHeader = false;
                if (FNotAfter.Year < 2050) {
                    Tag1.Content = WrapTag(129, SBASN1.__Global.WriteUTCTime(SBUtils.__Global.DateTimeToUTCTime(FNotAfter, false)));
                } else {
                    Tag1.Content = WrapTag(129, SBASN1.__Global.WriteGeneralizedTime(FNotAfter));
                }
                ValProvided = true;
            }

            if (!ValProvided) 
            {
                throw new EElCertificateRequestError("At least one of NotBefore and NotAfter values must be present");
            }
        }

        protected internal void LoadFromTag(TElASN1ConstrainedTag Tag) 
        {
            if ((Tag.Count < 1) || (Tag.Count > 2)) 
            {
                throw new EElCertificateRequestError("Control attribute values is corrupted");
            }

            for (int i = 0; i < Tag.Count; ++i) 
            {
                TElASN1CustomTag Tag1 = Tag.GetField(i);
                if (Tag1.CheckType(ASN1CTX0, false)) 
                {
                    FNotBefore = ReadTime(Tag1);
                } 
                else if (Tag1.CheckType(1 | 0x80, false)) 
                {
                    FNotAfter = ReadTime(Tag1);
                } 
                else 
                {
                    throw new EElCertificateRequestError("Control attribute values is corrupted");
                }
            }
        }

        public TElOptionalValidity() 
        {
            FNotBefore = System.DateTime.FromOADate(0);
            FNotAfter = System.DateTime.FromOADate(0);
        }

        public System.DateTime NotBefore { get { return GetNotBefore(); } set { SetNotBefore(value); } }
        public System.DateTime NotAfter { get { return GetNotAfter(); } set { SetNotAfter(value); } }

        private byte[] WrapTag(byte TagId, byte[] Buf) 
        {
            int BufLength = (Buf == null) ? 0 : Buf.Length;

            byte[] Res = new byte[BufLength];

            Res[0] = TagId;
            SBUtils.__Global.SBMove(Buf, 1, Res, 0, (Buf == null) ? 0 : Buf.Length);
            
            return Res;
        }
    }


    public class TElPublicKeyInfo: TSBDisposableBase 
    {
        private TElAlgorithmIdentifier FAlgorithm;
        private byte[] FPublicKey;

        private TElAlgorithmIdentifier GetAlgorithm() {
            return FAlgorithm;
        }

        private void SetAlgorithm(TElAlgorithmIdentifier Value) {
            FAlgorithm = Value;
        }

        private byte[] GetPublicKey() {
            return FPublicKey;
        }

        private void SetPublicKey(byte[] Value) {
            FPublicKey = SBUtils.__Global.CloneArray(Value);
        }

        protected internal void SaveToTag(TElASN1ConstrainedTag Tag) 
        {
            Tag.TagId = ASN1CONSTRAINED6;
            TElASN1ConstrainedTag Tag1 = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
            FAlgorithm.SaveToTag(Tag1);
            TElASN1SimpleTag Tag2 = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
            Tag2.WriteHeader = false;
            Tag2.Content = SBASN1.__Global.WriteBitString(FPublicKey);
        }

        protected internal void LoadFromTag(TElASN1ConstrainedTag Tag) 
        {
            if (
                (!Tag.CheckType(ASN1CONSTRAINED6, true)) ||
                (Tag.Count != 2) ||
                (!Tag.GetField(0).CheckType(ASN1SEQUENCE, true)) ||
                (!Tag.GetField(1).CheckType(ASN1BITSTRING, false))
                )
            {
                throw new EElCertificateRequestError("Control attribute values is corrupted");
            }
            FAlgorithm = TElAlgorithmIdentifier.CreateFromTag(Tag.GetField(0) as TElASN1ConstrainedTag);
            FPublicKey = (Tag.GetField(1) as TElASN1SimpleTag).Content;
        }

        public TElPublicKeyInfo() 
        {
            FAlgorithm = null;
            SBUtils.__Global.SetLength(ref FPublicKey, 0);
        }

        public override void Destroy() 
        {
            if (FAlgorithm != null) {
                object T = FAlgorithm;
                SBUtils.__Global.FreeAndNil(ref T);
                FAlgorithm = (TElAlgorithmIdentifier)T;
            }
            base.Destroy();
        }

        public TElAlgorithmIdentifier Algorithm { get { return GetAlgorithm(); } set { SetAlgorithm(value); } }
        public byte[] PublicKey { get { return GetPublicKey(); } set { SetPublicKey(value); } }
    }
}
