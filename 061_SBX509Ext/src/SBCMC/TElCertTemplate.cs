/*
 * Holds a certificate template's subject name, public key info, optional validity and extensions.
 * It converts them to and from an ASN.1 SEQUENCE whose members carry the context-specific
 * constructed tags [4] validity, [5] subject, [6] public key and [9] extensions. SaveToTag writes
 * the parts in that order and skips a null validity or subject, while LoadFromTag walks the
 * sequence's fields, picks each part by its tag and ignores tags it does not know. The key info
 * and extension objects are created in the constructor and filled in place by loading. Subject and
 * validity start as null and are created on load or assigned from outside, and Destroy frees
 * whichever of the four is held.
 */
namespace SBCMC
{
    using System;
    using SBUtils;
    using SBRDN;
    using SBX509Ext;
    using SBASN1Tree;
    using SBPKCS10;

    public class TElCertTemplate : TSBDisposableBase
    {
        //private:
        private TElRelativeDistinguishedName FSubject;
        /// <summary>
        /// Created in the constructor and only replaced by Destroy, so callers fill it through the
        /// read-only property and LoadFromTag overwrites its contents in place.
        /// </summary>
        private TElPublicKeyInfo FSubjectPublicKeyInfo;
        /// <summary>
        /// Null means SaveToTag writes no validity field; the object held here, whether loaded or
        /// assigned through Validity, is freed by Destroy.
        /// </summary>
        private TElOptionalValidity FValidity;
        /// <summary>
        /// Owned list that LoadFromTag clears before parsing and SaveToTag encodes through a
        /// TElExtensionWriter.
        /// </summary>
        private TElCertificateExtensions FExtensions;

        private TElRelativeDistinguishedName GetSubject()
        {
            return FSubject;
        }

        /// <summary>
        /// Replaces the reference without freeing the previous object; the new one is freed by
        /// Destroy along with the other parts.
        /// </summary>
        private void SetSubject(TElRelativeDistinguishedName Value)
        {
            FSubject = Value;
        }

        private TElOptionalValidity GetValidity()
        {
            return FValidity;
        }

        private void SetValidity(TElOptionalValidity Value)
        {
            FValidity = Value;
        }

        private TElPublicKeyInfo GetSubjectPublicKeyInfo()
        {
            return FSubjectPublicKeyInfo;

        }

        private TElCertificateExtensions GetCertificateExtensions()
        {
            return FExtensions;
        }


        public TElCertTemplate() : base()
        {
            FSubject = null;
            FValidity = null;
            FSubjectPublicKeyInfo = new TElPublicKeyInfo();
            FExtensions = new TElCertificateExtensions();
        }

        /// <summary>
        /// Subject and validity may be null and are freed only when set, while key info and
        /// extensions exist from the constructor. Each field goes through an object variable
        /// because FreeAndNil takes a ref object, and the cast back leaves the field null.
        /// </summary>
        public override void Destroy()
        {
            object obj;
            if (FSubject != null)
            {
                obj = FSubject;
                SBUtils.__Global.FreeAndNil(ref obj);
                FSubject = (TElRelativeDistinguishedName)obj;
            }
            if (FValidity != null)
            {
                obj = FValidity;
                SBUtils.__Global.FreeAndNil(ref obj);
                FValidity = (TElOptionalValidity)obj;
            }
            obj = FSubjectPublicKeyInfo;
            SBUtils.__Global.FreeAndNil(ref obj);
            FSubjectPublicKeyInfo = (TElPublicKeyInfo)obj;
            obj = FExtensions;
            SBUtils.__Global.FreeAndNil(ref obj);
            FExtensions = (TElCertificateExtensions)obj;
            base.Destroy();
        }

        public void SaveToTag(TElASN1ConstrainedTag Tag)
        {
            // Forces the caller's tag to SEQUENCE (0x30) whatever it was before.
            Tag.TagId = 0x30;
            //Save validity
            if (FValidity != null)
            {
                TElASN1ConstrainedTag Validity = (TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true));
                FValidity.SaveToTag(Validity);
                // The context tag is assigned after the nested SaveToTag so that it replaces
                // whatever tag that call set; 0x80|0x20|0x04 means context-specific, constructed,
                // number 4.
                Validity.TagId = 0x80 | 0x20 | 0x04;
            } // if Assigned(FValidity)

            //Save Subject
            if (FSubject != null)
            {
                TElASN1ConstrainedTag subj = (TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true));
                FSubject.SaveToTag(subj);
                subj.TagId = 0x80 | 0x20 | 0x05;
            } // if Assigned(FSubject)

            //Save SubjectPublicKeyInfo
            TElASN1ConstrainedTag SubjInfo = (TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true));
            FSubjectPublicKeyInfo.SaveToTag(SubjInfo);
            // Public key info is written even when it was never loaded or filled, unlike validity
            // and subject.
            SubjInfo.TagId = 0x80 | 0x20 | 0x06;

            //Save extensions            
            TElExtensionWriter Ext = new TElExtensionWriter(FExtensions, false);
            try
            {
                TElASN1SimpleTag ExtTag = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
                // With the header off, the simple tag emits its Content bytes unchanged, so the
                // writer's complete encoding, header included, can be placed here.
                ExtTag.WriteHeader = false;
                byte[] tmp = Ext.WriteExtensions();
                try
                {
                    // The first byte of the writer's output is the outer tag byte; overwriting it
                    // with 0xA9 retags the extension list as [9] and keeps its length and
                    // contents.
                    tmp[0] = 0x80 | 0x20 | 0x09;
                    ExtTag.Content = tmp;
                }
                finally
                {
                    SBUtils.__Global.ReleaseArray(ref tmp);
                }
            }
            finally
            {
                object writer = Ext;
                SBUtils.__Global.FreeAndNil(ref writer);
                Ext = (TElExtensionWriter)writer;
            }
        }

        public void LoadFromTag(TElASN1ConstrainedTag Tag)
        {
            // A tag with more than nine fields, for example ten, is rejected before any part is
            // read.
            if (Tag.Count < 0 || Tag.Count > 9)
                throw new EElCertificateRequestError("Control attribute values is corrupted");

            for (int i = 0; i <= Tag.Count - 1; i++)
            {
                // Fields whose tag matches none of the four checks fall through the loop body and
                // are skipped without error.
                TElASN1CustomTag cur = Tag.GetField(i);

                if (cur.TagId == (0x80 | 0x20 | 0x04)) //Load validity
                {
                    // A repeated [4] field replaces the earlier validity, so the last one wins; if
                    // none is present the current value is kept.
                    FValidity = new TElOptionalValidity();
                    FValidity.LoadFromTag((TElASN1ConstrainedTag)cur);
                    continue;
                } // if (cur.TagId == 0x80 | 0x20 | 0x04)

                if (cur.TagId == (0x80 | 0x20 | 0x05)) //Load subject
                {
                    FSubject = new TElRelativeDistinguishedName();
                    FSubject.LoadFromTag((TElASN1ConstrainedTag)cur, false);
                    continue;
                } // if (cur.TagId == 0x80 | 0x20 | 0x05)

                if (cur.TagId == (0x80 | 0x20 | 0x06)) //Load subject public key
                {
                    // Loads into the existing object instead of creating a new one.
                    FSubjectPublicKeyInfo.LoadFromTag((TElASN1ConstrainedTag)cur);
                    continue;
                } // if (cur.TagId == 0x80 | 0x20 | 0x06)

                if (cur.TagId == (0x80 | 0x20 | 0x09)) //Load extensions
                {
                    TElASN1ConstrainedTag cur1 = (TElASN1ConstrainedTag)cur;
                    // Cleared for each [9] field, so only the extensions from the last such field
                    // remain, and none from an earlier load.
                    FExtensions.ClearExtensions();
                    TElExtensionReader ExtReader = new TElExtensionReader(FExtensions, false);
                    try
                    {
                        for (int j = 0; j <= cur1.Count - 1; j++)
                        {
                            TElASN1ConstrainedTag item = (TElASN1ConstrainedTag)cur1.GetField(j);
                            // Each extension must be a sequence of identifier, critical flag and
                            // octet-string value, in that order; the flag may be left out, in
                            // which case it is false.
                            if (!item.CheckType(0x30, true))
                                throw new EElCertificateRequestError("Control attribute values is corrupted");

                            TElASN1SimpleTag Id = (TElASN1SimpleTag)item.GetField(0);
                            if (!Id.CheckType(0x06, false))
                                throw new EElCertificateRequestError("Control attribute values is corrupted");
                            byte[] oid = Id.Content;
                            try
                            {
                                bool critical = false;
                                int valueIndex = 1;
                                // With three or more fields the item is read as identifier,
                                // boolean and value; with two, for example an OID and an OCTET
                                // STRING, critical stays false and the value comes from index 1.
                                if (item.Count > 2)
                                {
                                    TElASN1SimpleTag Critical = (TElASN1SimpleTag)item.GetField(1);
                                    if (!Critical.CheckType(0x01, false))
                                        throw new EElCertificateRequestError("Control attribute values is corrupted");
                                    critical = SBASN1Tree.__Global.ASN1ReadBoolean(Critical);
                                    // The boolean now takes index 1, so the value moves to index
                                    // 2.
                                    valueIndex = 2;
                                }

                                TElASN1SimpleTag Value = (TElASN1SimpleTag)item.GetField(valueIndex);
                                if (!Value.CheckType(0x04, false))
                                    throw new EElCertificateRequestError("Control attribute values is corrupted");
                                byte[] value = Value.Content;
                                try
                                {
                                    // Passes the raw identifier and value bytes; both arrays are
                                    // released by the finally blocks whether or not parsing
                                    // throws.
                                    ExtReader.ParseExtension(oid, critical, value);
                                }
                                finally
                                {
                                    SBUtils.__Global.ReleaseArray(ref value);
                                }
                            }
                            finally
                            {
                                SBUtils.__Global.ReleaseArray(ref oid);
                            }
                        } // for j
                    } // try
                    finally
                    {
                        // The reader is freed even when a malformed item throws, and FExtensions
                        // then keeps what the earlier items added.
                        object reader = ExtReader;
                        SBUtils.__Global.FreeAndNil(ref reader);
                        ExtReader = (TElExtensionReader)reader;
                    }
                } // if (cur.TagId == 0x80 | 0x20 | 0x09)
            } // for i
        }

        //Class Properties
        public TElRelativeDistinguishedName Subject
        {
            get
            {
                return GetSubject();
            }
            set
            {
                SetSubject(value);
            }
        }

        /// <summary>
        /// No setter: the instance created in the constructor is edited in place.
        /// </summary>
        public TElPublicKeyInfo SubjectPublicKeyInfo
        {
            get
            {
                return GetSubjectPublicKeyInfo();
            }
        }

        /// <summary>
        /// Set to null to leave validity out of SaveToTag; a value set here is freed by Destroy.
        /// </summary>
        public TElOptionalValidity Validity
        {
            get
            {
                return GetValidity();
            }
            set
            {
                SetValidity(value);
            }
        }

        /// <summary>
        /// No setter: entries are added to or read from the owned list, which LoadFromTag clears
        /// and refills.
        /// </summary>
        public TElCertificateExtensions Extensions
        {
            get
            {
                return GetCertificateExtensions();
            }
        }
    }
}
