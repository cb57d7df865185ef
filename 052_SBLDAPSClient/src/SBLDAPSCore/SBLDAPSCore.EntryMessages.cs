/*
 * Builds and reads LDAP operation messages on top of TElLDAPMessage's ASN.1 tree. Search entries
 * and references are parsed from a received buffer: LoadFromBuffer fills the root, operation tag
 * and code, and each constructor checks the code and walks the operation's fields. Delete and
 * modify messages are built for sending: the base constructor takes the message ID and operation
 * code, and the subclass adds the operation tag under the root. The parsing classes free their own
 * collections in Destroy before calling the base.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
namespace SBLDAPSCore 
{
    public class TElLDAPSearchEntryMessage : SBLDAPSCore.TElLDAPMessage 
    {
        private System.String FObjectName;
        /// <summary>
        /// One TElLDAPPartialAttribute per attribute of the entry, in received order; the entry
        /// owns and frees them.
        /// </summary>
        private System.Collections.ArrayList FAttributes;

        private System.Int32 GetAttributesCount()
        {
            return FAttributes.Count;
        }

        private SBLDAPSCore.TElLDAPPartialAttribute GetAttribute(System.Int32 Index)
        {
            return FAttributes[Index] as SBLDAPSCore.TElLDAPPartialAttribute;
        }

        /// <summary>
        /// A linear scan that returns the first attribute whose type equals the given name once
        /// both are lowercased. So "CertificateRevocationList;Binary" finds
        /// "certificateRevocationList;binary", and null is returned when nothing matches.
        /// </summary>
        private SBLDAPSCore.TElLDAPPartialAttribute GetAttributeByType(System.String Index)
        {
            for (int i = 0; i < FAttributes.Count; i++)
            {
                SBLDAPSCore.TElLDAPPartialAttribute Attr = FAttributes[i] as SBLDAPSCore.TElLDAPPartialAttribute;
                if (SBUtils.__Global.LowerCase(Attr.Type_) == SBUtils.__Global.LowerCase(Index))
                    return Attr;
            }
            return null;
        }

        public TElLDAPSearchEntryMessage(ref byte[] Buf, System.Int32 StartIndex, System.Int32 Size)
        {
            // The base loader must run first, because it sets the FOpTag and FCode that the checks
            // below read.
            LoadFromBuffer(ref Buf, StartIndex, Size);
            try
            {
                SBASN1Tree.TElASN1ConstrainedTag OpTag = (SBASN1Tree.TElASN1ConstrainedTag)FOpTag;
                // A search entry must carry exactly two fields, object name then attribute list,
                // and code 100. This throw sits inside the try, so unless the handler rethrows, it
                // leaves as error 81 with its message passed as the parameter.
                if (OpTag.Count != 2 || FCode != 100)
                    throw new EElLDAPSClientError(82, "Wrong message content");
                SBASN1Tree.TElASN1SimpleTag NameTag = (SBASN1Tree.TElASN1SimpleTag)OpTag.GetField(0);
                SBASN1Tree.TElASN1ConstrainedTag AttrsTag = (SBASN1Tree.TElASN1ConstrainedTag)OpTag.GetField(1);
                // The name tag's raw bytes become the object name string, for example a DN such as
                // "cn=CA,o=Org".
                FObjectName = SBUtils.__Global.StringOfBytes(NameTag.Content);
                FAttributes = new System.Collections.ArrayList();
                for (int i = 0; i < AttrsTag.Count; i++)
                {
                    SBASN1Tree.TElASN1ConstrainedTag AttrTag = (SBASN1Tree.TElASN1ConstrainedTag)AttrsTag.GetField(i);
                    SBLDAPSCore.TElLDAPPartialAttribute Attr = new SBLDAPSCore.TElLDAPPartialAttribute(ref AttrTag);
                    FAttributes.Add(Attr);
                }
            }
            catch (System.Exception E)
            {
                if (SBUtils.__Global.DefaultExceptionHandler(E))
                    throw;
                throw new EElLDAPSClientError(81, "Internal error: %s", E.Message);
            }
        }

        public override void Destroy()
        {
            // FAttributes stays null if parsing failed before the list was created, and the guard
            // covers that case; each attribute is freed before the list itself.
            if (FAttributes != null)
            {
                object Obj;
                for (int i = 0; i < FAttributes.Count; i++)
                {
                    Obj = FAttributes[i] as SBLDAPSCore.TElLDAPPartialAttribute;
                    SBUtils.__Global.FreeAndNil(ref Obj);
                }
                FObjectName = "";
                Obj = FAttributes;
                SBUtils.__Global.FreeAndNil(ref Obj);
                FAttributes = (System.Collections.ArrayList)Obj;
            }
            base.Destroy();
        }

        public System.String ObjectName { get { return FObjectName; } }
        public System.Int32 Count { get { return GetAttributesCount(); } }
        /// <summary>
        /// IndexerName makes the indexer appear as Attributes to other .NET languages; with Count
        /// it gives index access in entry order.
        /// </summary>
        [IndexerName("Attributes")]
        public SBLDAPSCore.TElLDAPPartialAttribute this[System.Int32 Index] { get { return GetAttribute(Index); } }
        /// <summary>
        /// The by-name lookup that the retrievers use; SpecialName marks it as an accessor-style
        /// method.
        /// </summary>
        [SpecialName]
        public SBLDAPSCore.TElLDAPPartialAttribute get_ByType(string Index) { return GetAttributeByType(Index); }
    }


    public class TElLDAPSearchReferenceMessage : SBLDAPSCore.TElLDAPMessage 
    {
        private SBStringList.TElStringList FURIs;
  
        public TElLDAPSearchReferenceMessage(ref byte[] Buf, System.Int32 StartIndex, System.Int32 Size)
        {
            LoadFromBuffer(ref Buf, StartIndex, Size);
            // Checked before the try, so a wrong code leaves directly as error 82 and is not
            // rewrapped as error 81.
            if (FCode != 115)
                throw new EElLDAPSClientError(82, "Wrong message content");
            try
            {
                FURIs = new SBStringList.TElStringList();
                SBASN1Tree.TElASN1ConstrainedTag OpTag = (SBASN1Tree.TElASN1ConstrainedTag)FOpTag;
                for (int i = 0; i < OpTag.Count; i++)
                {
                    // Each field of the operation tag becomes one URI string, so an operation with
                    // no fields gives an empty URIs list.
                    SBASN1Tree.TElASN1SimpleTag URITag = (SBASN1Tree.TElASN1SimpleTag)OpTag.GetField(i);
                    FURIs.Add(SBUtils.__Global.StringOfBytes(URITag.Content));
                }
            }
            catch (System.Exception E)
            {
                if (SBUtils.__Global.DefaultExceptionHandler(E))
                    throw;
                throw new EElLDAPSClientError(81, "Internal error: %s", E.Message);
            }
        }

        public override void Destroy()
        {
            object Obj = FURIs;
            SBUtils.__Global.FreeAndNil(ref Obj);
            FURIs = (SBStringList.TElStringList)Obj;
            base.Destroy();
        }

        public SBStringList.TElStringList URIs { get { return FURIs; } }
    }


    internal class TElLDAPDeleteMessage : SBLDAPSCore.TElLDAPMessage 
    {
        public TElLDAPDeleteMessage(int MessageID, System.String LDAPDN) : base(MessageID, 74)
        {
            try
            {
                // AddField(false) adds a primitive field under the root, which becomes the
                // operation tag; the DN bytes are its whole content, with no nested sequence, and
                // 74 serves both as the base code and as the tag id.
                FOpTag = FRootTag.GetField(FRootTag.AddField(false));
                SBASN1Tree.TElASN1SimpleTag Tag = (SBASN1Tree.TElASN1SimpleTag)FOpTag;
                Tag.TagId = 74;
                Tag.Content = SBUtils.__Global.BytesOfString(LDAPDN);
            }
            catch (System.Exception E)
            {
                if (SBUtils.__Global.DefaultExceptionHandler(E))
                    throw;
                throw new EElLDAPSClientError(81, "Internal error: %s", E.Message);
            }
        }

        public override void Destroy()
        {
            base.Destroy();
        }
    }


    internal class TElLDAPModifyMessage : SBLDAPSCore.TElLDAPMessage 
    {
        /// <summary>
        /// A ModifyRequest ([APPLICATION 6]): the entry's DN and one change per attribute, each the
        /// attribute's operation (add, delete, replace) and the attribute with its values.
        /// </summary>
        public TElLDAPModifyMessage(int MessageID, string LDAPDN, TElLDAPPartialAttribute[] Attrs) : base(MessageID, 102)
        {
            try
            {
                // AddField(true) adds a constructed field as the operation. The order of the adds
                // inside it sets the encoded order: DN first, then the list of changes.
                SBASN1Tree.TElASN1ConstrainedTag Op = (SBASN1Tree.TElASN1ConstrainedTag)FRootTag.GetField(FRootTag.AddField(true));
                FOpTag = Op;
                Op.TagId = 102;
                SBASN1Tree.TElASN1SimpleTag Tag = (SBASN1Tree.TElASN1SimpleTag)Op.GetField(Op.AddField(false));
                // Tag id 4 is the ASN.1 OCTET STRING, the type LDAP uses for the DN string.
                Tag.TagId = 4;
                Tag.Content = SBUtils.__Global.BytesOfString(LDAPDN);
                SBASN1Tree.TElASN1ConstrainedTag Changes = (SBASN1Tree.TElASN1ConstrainedTag)Op.GetField(Op.AddField(true));
                // 48 is the universal SEQUENCE tag, used both for the list of changes and for each
                // single change.
                Changes.TagId = 48;
                // A null or empty Attrs array still writes the DN and an empty change list; each
                // attribute's Save fills its own change sequence.
                for (int i = 0; Attrs != null && i < Attrs.Length; i++)
                {
                    SBASN1Tree.TElASN1ConstrainedTag Change = (SBASN1Tree.TElASN1ConstrainedTag)Changes.GetField(Changes.AddField(true));
                    Change.TagId = 48;
                    Attrs[i].Save(ref Change);
                }
            }
            catch (System.Exception E)
            {
                // Unless the handler rethrows, any failure while building leaves as error 81
                // carrying the original message.
                if (SBUtils.__Global.DefaultExceptionHandler(E))
                    throw;
                throw new EElLDAPSClientError(81, "Internal error: %s", E.Message);
            }
        }

        public override void Destroy()
        {
            base.Destroy();
        }
    }


}
