/*
 * Holds one X.509 GeneralName in any of its forms and converts it to and from an ASN.1 tag tree.
 * LoadFromTag branches on the context tag byte, fills the matching field and records the form in
 * FNameType. SaveToTag does the reverse and writes only the field that FNameType selects. An other
 * name whose OID is the permanent identifier OID is also decoded into FPermanentIdentifier after
 * loading. Before saving, that decoded form is re-encoded into the other name's OID and value.
 * Fields for all forms can hold values at the same time, and loading clears none of them, so
 * FNameType alone decides which value is current.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBStrUtils;
using SBRDN;
using SBX509;
using SBCustomCertStorage;
using SBASN1Tree;
using SBASN1;


namespace SBX509Ext
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public partial class TElGeneralName : MarshalByRefObject
	{
        /// <summary>
        /// Each form has its own field. The field FNameType names is the one SaveToTag writes and
        /// the one LoadFromTag filled last.
        /// </summary>
        protected internal String FRFC822Name;
        protected internal String FDNSName;
        protected internal TElRelativeDistinguishedName FDirectoryName;
        protected internal TElEDIPartyName FEdiPartyName;
        protected internal String FUniformResourceIdentifier;
        protected internal String FIpAddress;
        /// <summary>
        /// Holds the raw content bytes of the [8] tag. They are stored and written back with no
        /// conversion.
        /// </summary>
        protected internal byte[] FRegisteredID;
        /// <summary>
        /// The value kept here is the encoding inside the [0] wrapper, without that wrapper's own
        /// header, as LoadFromTag extracts it.
        /// </summary>
        protected internal TElOtherName FOtherName;
        protected internal TElPermanentIdentifier FPermanentIdentifier;
        protected internal TSBGeneralName FNameType;
        /// <summary>
        /// Set by ParsePermanentIdentifier once the value proves to be a single SEQUENCE.
        /// TryKnownOtherNames reads it to decide whether to switch the type.
        /// </summary>
        private bool FPermanentIdentifierParsed;
        /// <summary>
        /// Returns true only when every checked field is empty: the RFC 822, DNS, URI and IP
        /// strings, the directory name's Count, both EDI strings and the registered ID bytes. The
        /// other name, the permanent identifier and FNameType are not examined.
        /// </summary>
        protected internal bool GetIsEmpty()
        {
            bool result;
            String Str;
            Str = FRFC822Name;

			int _tempVar_1;

			// Null and "" both give length 0, so both count as empty. The same test repeats for
			// each field.
			if (Str != null)

			{

				_tempVar_1 = Str.Length;

			}

			else

			{

				_tempVar_1 = 0;

			}

			// result turns true at the first field with content. Each later block tests only while
			// result is still false, so checking stops there.
			if (_tempVar_1 > 0) result = true; else
            {
                Str = FDNSName;

				int _tempVar_2;

				if (Str != null)

				{

					_tempVar_2 = Str.Length;

				}

				else

				{

					_tempVar_2 = 0;

				}

				result = _tempVar_2 > 0;
            }
            // FDirectoryName is created in the constructor and has no setter, so Count is read
            // without a null test.
            if ((FDirectoryName.Count > 0) || result) result = true; else
            {
                Str = FEdiPartyName.FNameAssigner;

				int _tempVar_3;

				if (Str != null)

				{

					_tempVar_3 = Str.Length;

				}

				else

				{

					_tempVar_3 = 0;

				}

				result = _tempVar_3 > 0;
            }
            if (result) result = true; else
            {
                Str = FEdiPartyName.FPartyName;

				int _tempVar_4;

				if (Str != null)

				{

					_tempVar_4 = Str.Length;

				}

				else

				{

					_tempVar_4 = 0;

				}

				result = _tempVar_4 > 0;
            }
            if (result) result = true; else
            {
                Str = FUniformResourceIdentifier;

				int _tempVar_5;

				if (Str != null)

				{

					_tempVar_5 = Str.Length;

				}

				else

				{

					_tempVar_5 = 0;

				}

				result = _tempVar_5 > 0;
            }
            if (result) result = true; else
            {
                Str = FIpAddress;

				int _tempVar_6;

				if (Str != null)

				{

					_tempVar_6 = Str.Length;

				}

				else

				{

					_tempVar_6 = 0;

				}

				result = _tempVar_6 > 0;
            }
            if (result) result = true; else
            {

				int _tempVar_7;

				if (FRegisteredID != null)

				{

					_tempVar_7 = FRegisteredID.Length;

				}

				else

				{

					_tempVar_7 = 0;

				}

				result = _tempVar_7 > 0;
            }
            // result means "some field is filled", so it is inverted to give emptiness.
            return !result;
        }

        /// <summary>
        /// Called after an other name is loaded. When its OID is the permanent identifier OID, the
        /// value is decoded into FPermanentIdentifier and, if it has the expected shape, the type
        /// switches to gnPermanentIdentifier. FOtherName keeps its OID and value, so both views
        /// stay filled.
        /// </summary>
        protected internal void TryKnownOtherNames()
        {
            // Only the OID bytes decide. Other names with any other OID stay gnOtherName.
            if (SBUtils.__Global.CompareContent(FOtherName.FOID, SBConstants.__Global.SB_CERT_OID_PERMANENT_IDENTIFIER))
            {
                // Cleared first, so a flag left true by an earlier parse cannot switch the type
                // when this value fails to parse.
                FPermanentIdentifierParsed = false;
                // A null value is passed with Count 0, so LoadFromBuffer sees nothing to read.
                ParsePermanentIdentifier(FOtherName.FValue, 0, ((FOtherName.FValue != null)
                    ? FOtherName.FValue.Length : 0));
                if (FPermanentIdentifierParsed)
                    FNameType = TSBGeneralName.gnPermanentIdentifier;
            }
        }

        /// <summary>
        /// Called at the start of SaveToTag. A gnPermanentIdentifier name is encoded into
        /// OtherName, and NameType is set to gnOtherName. After a save the instance therefore stays
        /// typed as an other name until a later load runs TryKnownOtherNames again.
        /// </summary>
        protected internal void SaveKnownOtherNames()
        {
            byte[] EncodedOID;
            byte[] EncodedContent;
            EncodedOID = null;
            EncodedContent = null;
            if (NameType == TSBGeneralName.gnPermanentIdentifier)
            {
                SavePermanentIdentifier(ref EncodedOID, ref EncodedContent);
                OtherName.OID = EncodedOID;
                OtherName.Value = EncodedContent;
                NameType = TSBGeneralName.gnOtherName;
            }
        }

        /// <summary>
        /// Expects the buffer to hold exactly one SEQUENCE; any other shape returns without setting
        /// the flag. Inside it, an optional UTF8String (0x0C) is read as the identifier and then an
        /// optional OID (0x06) as the assigner, in that order. Fields absent from the value keep
        /// whatever they held before.
        /// </summary>
        protected internal void ParsePermanentIdentifier(byte[] Buffer, int StartIndex, int Count)
        {
            TElASN1ConstrainedTag Constr;
            Constr = new TElASN1ConstrainedTag();
            try
            {
                if (Constr.LoadFromBuffer(Buffer, StartIndex, Count))
                {
                    // 0x30 is a constructed SEQUENCE. More than one top-level tag is rejected as
                    // well.
                    if ((Constr.Count != 1) || (!Constr.GetField(0).CheckType(
                        (byte)0x30, true))) return;
                    TElASN1ConstrainedTag Constr2;
                    Constr2 = Constr.GetField(0) as TElASN1ConstrainedTag;
                    // The flag is set before any child is read. An empty SEQUENCE still counts as
                    // parsed and switches the type, leaving both fields as they were.
                    FPermanentIdentifierParsed = true;
                    int SB_p = 0;
                    if (SB_p >= Constr2.Count) return;
                    // Example: for a SEQUENCE holding only an OID, SB_p stays 0, this test fails,
                    // and the OID at index 0 becomes the assigner below.
                    if (Constr2.GetField(SB_p).CheckType((byte)0x0C,
                        false))
                    {
                        // The string's content bytes are stored with no character conversion.
                        FPermanentIdentifier.FPermanentIdentifier = (Constr2.GetField(SB_p) as 
                            TElASN1SimpleTag).Content;
                        SB_p++;
                    }
                    // The bounds check is needed because the identifier may have used up the only
                    // child.
                    if ((SB_p < Constr2.Count) && Constr2.GetField(SB_p).CheckType((byte)0x06,
                        false)) FPermanentIdentifier.FAssigner = (Constr2.GetField(SB_p) as
                            TElASN1SimpleTag).Content;
                }
            }
            finally
            {
                // Runs in finally, so the tag tree is released even when loading or a cast throws.
                Object tempObj;
                tempObj = Constr;
                SBUtils.__Global.FreeAndNil(ref tempObj);
                Constr = tempObj as TElASN1ConstrainedTag;
            }
        }

        /// <summary>
        /// Builds a SEQUENCE of an optional UTF8String identifier and an optional OID assigner.
        /// Each element is added only when its bytes are non-empty, so with both empty the SEQUENCE
        /// has no children. The permanent identifier OID is returned in OID and the serialized
        /// SEQUENCE in Content.
        /// </summary>
        protected internal void SavePermanentIdentifier(ref byte[] OID, ref byte[] Content)
        {
            TElASN1ConstrainedTag Constr;
            TElASN1SimpleTag Simple;
            int Len;
            Constr = new TElASN1ConstrainedTag();
            try
            {
                Constr.TagId = (byte)0x30;

				int _tempVar_1;

				if (FPermanentIdentifier.FPermanentIdentifier != null)

				{

					_tempVar_1 = FPermanentIdentifier.FPermanentIdentifier.Length;

				}

				else

				{

					_tempVar_1 = 0;

				}

				if (_tempVar_1 > 0)
                {
                    // AddField(false) gives a primitive child, hence the cast to TElASN1SimpleTag.
                    // GetField fetches it by the returned index.
                    Simple = (Constr.GetField(Constr.AddField(false)) as TElASN1SimpleTag);
                    Simple.TagId = (byte)0x0C;
                    Simple.Content = FPermanentIdentifier.FPermanentIdentifier;
                }

				int _tempVar_2;

				if (FPermanentIdentifier.FAssigner != null)

				{

					_tempVar_2 = FPermanentIdentifier.FAssigner.Length;

				}

				else

				{

					_tempVar_2 = 0;

				}

				if (_tempVar_2 > 0)
                {
                    Simple = (Constr.GetField(Constr.AddField(false)) as TElASN1SimpleTag);
                    Simple.TagId = (byte)0x06;
                    Simple.Content = FPermanentIdentifier.FAssigner;
                }
                OID = (byte[])(SBConstants.__Global.SB_CERT_OID_PERMANENT_IDENTIFIER);
                // SaveToBuffer runs twice, with SetLength to Len after each call. The first pass,
                // starting from Len 0 and an empty buffer, sizes Content; the second fills it.
                // Every serialization in this class uses this pattern.
                Len = 0;
                Constr.SaveToBuffer(ref Content, ref Len);
                SBUtils.__Global.SetLength(ref Content, Len);
                Constr.SaveToBuffer(ref Content, ref Len);
                SBUtils.__Global.SetLength(ref Content, Len);
            }
            finally
            {
                Object tempObj;
                tempObj = Constr;
                SBUtils.__Global.FreeAndNil(ref tempObj);
                Constr = tempObj as TElASN1ConstrainedTag;
            }
        }

        /// <summary>
        /// The sub-objects are created here and are exposed only through read-only properties, so
        /// they are never null for the life of this instance.
        /// </summary>
        /// <summary>
        /// Releases the directory name the general name owns.
        /// </summary>
        public void Dispose()
        {
        	// Only the directory name is disposed here.
        	if (FDirectoryName != null)
        		FDirectoryName.Dispose();
        }

        public TElGeneralName()
        {
            FDirectoryName = new TElRelativeDistinguishedName();
            FEdiPartyName = new TElEDIPartyName();
            FOtherName = new TElOtherName();
            FPermanentIdentifier = new TElPermanentIdentifier();
        }

        /// <summary>
        /// Copies Source's values into this instance's existing sub-objects instead of replacing
        /// them, so references already taken from DirectoryName, EdiPartyName, OtherName or
        /// PermanentIdentifier stay valid. FRegisteredID and FOtherName.FValue end up sharing
        /// Source's arrays.
        /// </summary>
        public void Assign(TElGeneralName Source)
        {
            TElGeneralName Name;
            // Source is already typed TElGeneralName, so this test fails only for null, which
            // throws.
            if (!(Source is TElGeneralName))
                throw new EElCertificateException("Invalid type cast");
            Name = Source;
            FRFC822Name = Name.FRFC822Name;
            FDNSName = Name.FDNSName;
            // The directory name is copied through its own Assign rather than by sharing the
            // object.
            FDirectoryName.Assign(Name.FDirectoryName);
            FEdiPartyName.FNameAssigner = Name.FEdiPartyName.FNameAssigner;
            FEdiPartyName.FPartyName = Name.FEdiPartyName.FPartyName;
            FUniformResourceIdentifier = Name.FUniformResourceIdentifier;
            FIpAddress = Name.FIpAddress;
            FRegisteredID = Name.FRegisteredID;
            FOtherName.FOID = Name.FOtherName.FOID;
            FOtherName.FValue = Name.FOtherName.FValue;
            FPermanentIdentifier.FPermanentIdentifier = Name.FPermanentIdentifier.FPermanentIdentifier;
            FPermanentIdentifier.FAssigner = Name.FPermanentIdentifier.FAssigner;
            FNameType = Name.FNameType;
        }

        public void AssignTo(TElGeneralName Dest)
        {
            // As in Assign, only a null Dest fails this test and throws.
            if (!(Dest is TElGeneralName))
                throw new EElCertificateException("Invalid type cast");
            Dest.Assign(this);
        }

        /// <summary>
        /// Returns false for an unrecognised tag or a malformed other name, leaving FNameType at
        /// gnUnknown. Fields of forms other than the matched one keep their earlier values.
        /// </summary>
        public bool LoadFromTag(TElASN1CustomTag Tag)
        {
            byte[] Buffer = null;
            int I;
            bool R;
            int Size;
            bool result;
            result = true;
            // Reset first, so a tag that matches no branch leaves no stale type behind.
            FNameType = TSBGeneralName.gnUnknown;
            // [0] constructed is an other name. It must hold exactly an OID followed by a [0]
            // constructed value wrapper.
            if (Tag.CheckType((byte)0xA0, true))
                if (((Tag as TElASN1ConstrainedTag).Count == 2) && (Tag as TElASN1ConstrainedTag).GetField(0).CheckType((byte)0x06,
                    false) && (Tag as TElASN1ConstrainedTag).GetField(1).CheckType(
                    (byte)0xA0, true))
                {
                    FOtherName.OID = ((Tag as TElASN1ConstrainedTag).GetField(0) as TElASN1SimpleTag).Content;
                    // The header is switched off so the saved bytes are the wrapper's content
                    // only. R holds the caller's setting, which is restored afterwards.
                    R = (Tag as TElASN1ConstrainedTag).GetField(1).WriteHeader;
                    (Tag as TElASN1ConstrainedTag).GetField(1).WriteHeader = false;
                    Size = 0;
                    (Tag as TElASN1ConstrainedTag).GetField(1).SaveToBuffer(ref Buffer, ref Size);
                    SBUtils.__Global.SetLength(ref Buffer, Size);
                    (Tag as TElASN1ConstrainedTag).GetField(1).SaveToBuffer(ref Buffer, ref Size);
                    SBUtils.__Global.SetLength(ref Buffer, Size);
                    (Tag as TElASN1ConstrainedTag).GetField(1).WriteHeader = R;
                    FOtherName.Value = Buffer;
                    FNameType = TSBGeneralName.gnOtherName;
                    // May change FNameType to gnPermanentIdentifier when the OID matches and the
                    // value parses.
                    TryKnownOtherNames();
                } else result = false; else
                if (Tag.CheckType((byte)0x81, false))
                {
                    // StringOfBytes turns the content bytes into a string. SaveToTag writes the
                    // string back with StrToUTF8.
                    FRFC822Name = SBUtils.__Global.StringOfBytes((Tag as TElASN1SimpleTag).Content);
                    FNameType = TSBGeneralName.gnRFC822Name;
                }
                else
                    if (Tag.CheckType((byte)0x82, false))
                {
                    FDNSName = SBUtils.__Global.StringOfBytes((Tag as TElASN1SimpleTag).Content);
                    FNameType = TSBGeneralName.gnDNSName;
                }
                else
                         if (Tag.CheckType((byte)0xA3, true))
                {
                }
                else
                             if (Tag.CheckType((byte)0xA4, true))
                {
                    // The directory name is loaded only when [4] wraps a single SEQUENCE.
                    // FNameType becomes gnDirectoryName in either case, and on another shape
                    // FDirectoryName keeps its earlier content.
                    if (((Tag as TElASN1ConstrainedTag).Count == 1) && (Tag as TElASN1ConstrainedTag).GetField(0).CheckType((byte)0x30, true)) FDirectoryName.LoadFromTag((Tag as TElASN1ConstrainedTag).GetField(0) as TElASN1ConstrainedTag, true);
                    FNameType = TSBGeneralName.gnDirectoryName;
                }
                else
                                 if (Tag.CheckType((byte)0xA5, true))
                {
                    I = 0;
                    if ((I < (Tag as TElASN1ConstrainedTag).Count) && (Tag as TElASN1ConstrainedTag).GetField(I).CheckType((byte)0x80,
                        false))
                    {
                        FEdiPartyName.NameAssigner = 
                            SBUtils.__Global.StringOfBytes(((Tag as TElASN1ConstrainedTag).GetField(I) as TElASN1SimpleTag).Content);
                        I++;
                    }
                    else
                            FEdiPartyName.NameAssigner = "";
                    // When no [1] tag follows, PartyName keeps its previous value. An absent
                    // assigner, by contrast, was set to "".
                    if ((I < (Tag as TElASN1ConstrainedTag).Count) && (Tag as TElASN1ConstrainedTag).GetField(
                        I).CheckType((byte)0x81, false)) FEdiPartyName.PartyName = SBUtils.__Global.StringOfBytes(((Tag as TElASN1ConstrainedTag).GetField(I) as TElASN1SimpleTag).Content);
                    FNameType = TSBGeneralName.gnEdiPartyName;
                }
                else
                                     if (Tag.CheckType((byte)0x86, false))
                {
                    FUniformResourceIdentifier = SBUtils.__Global.StringOfBytes((Tag as TElASN1SimpleTag).Content);
                    FNameType = TSBGeneralName.gnUniformResourceIdentifier;
                }
                else
                                         if (Tag.CheckType((byte)0x87, false))
                {
                    // The raw octets are converted to text. SaveToTag converts back with
                    // IPAddressToOctets.
                    FIpAddress = SBUtils.__Global.OctetsToIPAddress((Tag as TElASN1SimpleTag).Content);
                    FNameType = TSBGeneralName.gnIPAddress;
                }
                else
                                             if (Tag.CheckType((byte)0x88, false))
                {
                    FRegisteredID = (Tag as TElASN1SimpleTag).Content;
                    FNameType = TSBGeneralName.gnRegisteredID;
                }
                else result = false;
            return result;
        }

        /// <summary>
        /// Writes into a primitive tag. Constructed forms are first serialized to bytes, which
        /// become Content under a constructed tag id (0xA0, 0xA4 or 0xA5). Returns false for
        /// gnUnknown and any form not listed, though SaveKnownOtherNames has already run.
        /// </summary>
        public bool SaveToTag(TElASN1SimpleTag Tag)
        {
            TElASN1SimpleTag Simple;
            TElASN1ConstrainedTag Constr;
            bool result;
            int Len;
            byte[] Buffer = null;
            result = true;
            // Must run before the type test below, so a permanent identifier reaches the
            // gnOtherName branch.
            SaveKnownOtherNames();
            if (FNameType == TSBGeneralName.gnRFC822Name)
            {
                Tag.Content = SBStrUtils.__Global.StrToUTF8(FRFC822Name);
                Tag.TagId = (byte)0x81;
            }
            else
                if (FNameType == TSBGeneralName.gnDNSName)
            {
                Tag.Content = SBStrUtils.__Global.StrToUTF8(FDNSName);
                Tag.TagId = (byte)0x82;
            }
            else
                    if (FNameType == TSBGeneralName.gnDirectoryName)
            {
                Constr = new TElASN1ConstrainedTag();
                try
                {
                    FDirectoryName.SaveToTag(Constr);
                    Len = 0;
                    // With the header kept, [4] holds the whole Name SEQUENCE. That is the single
                    // SEQUENCE child LoadFromTag expects.
                    Constr.WriteHeader = true;
                    Constr.SaveToBuffer(ref Buffer, ref Len);
                    SBUtils.__Global.SetLength(ref Buffer, Len);
                    Constr.SaveToBuffer(ref Buffer, ref Len);
                    SBUtils.__Global.SetLength(ref Buffer, Len);
                    Tag.TagId = (byte)0xA4;
                    Tag.Content = Buffer;
                }
                finally
                {
                    Object tempObj;
                    tempObj = Constr;
                    SBUtils.__Global.FreeAndNil(ref tempObj);
                    Constr = tempObj as TElASN1ConstrainedTag;
                }
            }
            else
                        if (FNameType == TSBGeneralName.gnEdiPartyName)
            {
                Constr = new TElASN1ConstrainedTag();
                try
                {

					int _tempVar_1;

					if (FEdiPartyName.NameAssigner != null)

					{

						_tempVar_1 = FEdiPartyName.NameAssigner.Length;

					}

					else

					{

						_tempVar_1 = 0;

					}

					// The assigner is written only when non-empty. The party name below is always
					// written.
					if (_tempVar_1 > 0)
                    {
                        Simple = (Constr.GetField(Constr.AddField(false)) as TElASN1SimpleTag);
                        Simple.TagId = (byte)0x80;
                        Simple.Content = SBStrUtils.__Global.StrToUTF8(FEdiPartyName.NameAssigner);
                    }
                    Simple = (Constr.GetField(Constr.AddField(false)) as TElASN1SimpleTag);
                    Simple.TagId = (byte)0x81;
                    Simple.Content = SBStrUtils.__Global.StrToUTF8(FEdiPartyName.PartyName);
                    // Without its header, only the children's bytes become the [5] content.
                    Constr.WriteHeader = false;
                    Len = 0;
                    Constr.SaveToBuffer(ref Buffer, ref Len);
                    SBUtils.__Global.SetLength(ref Buffer, Len);
                    Constr.SaveToBuffer(ref Buffer, ref Len);
                    SBUtils.__Global.SetLength(ref Buffer, Len);
                    Tag.TagId = (byte)0xA5;
                    Tag.Content = Buffer;
                }
                finally
                {
                    Object tempObj2;
                    tempObj2 = Constr;
                    SBUtils.__Global.FreeAndNil(ref tempObj2);
                    Constr = tempObj2 as TElASN1ConstrainedTag;
                }
            }
            else
                            if (FNameType == TSBGeneralName.gnUniformResourceIdentifier)
            {
                Tag.Content = SBStrUtils.__Global.StrToUTF8(FUniformResourceIdentifier);
                Tag.TagId = (byte)0x86;
            }
            else
                                if (FNameType == TSBGeneralName.gnIPAddress)
            {
                Tag.Content = SBUtils.__Global.IPAddressToOctets(FIpAddress);
                Tag.TagId = (byte)0x87;
            }
            else
                                    if (FNameType == TSBGeneralName.gnRegisteredID)
            {
                Tag.Content = FRegisteredID;
                Tag.TagId = (byte)0x88;
            }
            else
                                        if (FNameType == TSBGeneralName.gnOtherName)
            {
                Constr = new TElASN1ConstrainedTag();
                try
                {
                    // The OID comes first, then a [0] whose content is FValue. LoadFromTag stored
                    // FValue without that wrapper's header, so this rebuilds the wrapper it
                    // removed.
                    Simple = (Constr.GetField(Constr.AddField(false)) as TElASN1SimpleTag);
                    Simple.TagId = (byte)0x06;
                    Simple.Content = FOtherName.FOID;
                    Simple = (Constr.GetField(Constr.AddField(false)) as TElASN1SimpleTag);
                    Simple.TagId = (byte)0xA0;
                    Simple.Content = FOtherName.FValue;
                    // Only the OID and inner [0] bytes form the outer [0] content, matching the
                    // two-child shape LoadFromTag requires.
                    Constr.WriteHeader = false;
                    Len = 0;
                    Constr.SaveToBuffer(ref Buffer, ref Len);
                    SBUtils.__Global.SetLength(ref Buffer, Len);
                    Constr.SaveToBuffer(ref Buffer, ref Len);
                    SBUtils.__Global.SetLength(ref Buffer, Len);
                    Tag.TagId = (byte)0xA0;
                    Tag.Content = Buffer;
                }
                finally
                {
                    Object tempObj3;
                    tempObj3 = Constr;
                    SBUtils.__Global.FreeAndNil(ref tempObj3);
                    Constr = tempObj3 as TElASN1ConstrainedTag;
                }
            }
            else result = false;
            return result;
        }

        public String RFC822Name
        {
            get { return FRFC822Name; }
            set { FRFC822Name = value; }
        }

        public String DNSName
        {
            get { return FDNSName; }
            set { FDNSName = value; }
        }

        /// <summary>
        /// There is no setter; the directory name is changed in place through the returned object.
        /// </summary>
        public TElRelativeDistinguishedName DirectoryName
        {
            get { return FDirectoryName; }
        }

        public TElEDIPartyName EdiPartyName
        {
            get { return FEdiPartyName; }
        }

        public String UniformResourceIdentifier
        {
            get { return FUniformResourceIdentifier; }
            set { FUniformResourceIdentifier = value; }
        }

        public String IpAddress
        {
            get { return FIpAddress; }
            set { FIpAddress = value; }
        }

        public byte[] RegisteredID
        {
            get { return FRegisteredID; }
            set { FRegisteredID = value; }
        }

        public TElOtherName OtherName
        {
            get { return FOtherName; }
        }

        public TElPermanentIdentifier PermanentIdentifier
        {
            get { return FPermanentIdentifier; }
        }

        /// <summary>
        /// Setting the type changes only which field SaveToTag writes. The field values themselves
        /// are not touched.
        /// </summary>
        public TSBGeneralName NameType
        {
            get { return FNameType; }
            set { FNameType = value; }
        }

        /// <summary>
        /// Computed on each read by GetIsEmpty.
        /// </summary>
        public bool IsEmpty
        {
            get { return GetIsEmpty(); }
        }
    }
}
