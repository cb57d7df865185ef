/*
 * Holds a CMS content-hints attribute, made of an optional UTF-8 description and a content-type
 * OID, and converts it to and from its DER value under the content-hints OID. GetValue builds a
 * SEQUENCE that holds the description only when it is non-empty, followed by the OID. SetValue
 * clears both fields and then refills them from a parsed SEQUENCE, so the properties return
 * whatever was last set or decoded.
 */
using System;
using SBUtils;
using SBConstants;
using SBASN1Tree;
using SBASN1;
using SBX509;
using SBX509Ext;

namespace SBCMS
{
    /// <summary>
    /// The content hints CMS property.
    /// </summary>
	public class TElCMSContentHints : TElCMSProperty
	{
		/// <summary>
		/// A null or empty description means no UTF8String element is written by GetValue.
		/// </summary>
		protected internal string FContentDescription;
		protected internal byte[] FContentType;

		protected internal override byte[] GetObjectID()
		{
			return SBConstants.__Global.SB_OID_CONTENT_HINTS;
		}

		protected internal override byte[] GetValue()
		{
			TElASN1ConstrainedTag tag;
			TElASN1SimpleTag simpleTag;
			int len;
			byte[] result = null;
			
			tag = new TElASN1ConstrainedTag();
			try
			{
				tag.TagId = 48; // SEQUENCE

				// A null or empty description is left out of the SEQUENCE instead of being written
				// as an empty UTF8String.
				if ((this.FContentDescription != null ? this.FContentDescription.Length : 0) > 0)
				{
					simpleTag = (SBASN1Tree.TElASN1SimpleTag)(tag.GetField(tag.AddField(false)));
					simpleTag.TagId = 12; // UTF8String
					simpleTag.Content = SBStrUtils.__Global.StrToUTF8(FContentDescription);
				}

				// The OID element is written unconditionally, even when FContentType is null or
				// empty.
				simpleTag = (SBASN1Tree.TElASN1SimpleTag)(tag.GetField(tag.AddField(false)));
				simpleTag.TagId = 6; // OBJECT IDENTIFIER
				simpleTag.Content = FContentType;

				// The first pass starts with a zero length and leaves the encoded size in len. The
				// buffer is then resized to that size, and the second pass writes the encoding
				// into it.
				len = 0;
				tag.SaveToBuffer(ref result, ref len);
				SBUtils.__Global.SetLength(ref result, len);
				
				tag.SaveToBuffer(ref result, ref len);
				SBUtils.__Global.SetLength(ref result, len);
			}
			finally
			{
				object tagObj = tag;
				SBUtils.__Global.FreeAndNil(ref tagObj);
				tag = tagObj as  SBASN1Tree.TElASN1ConstrainedTag;
			}
			return result;
		}

		protected internal override void SetValue(byte[] Value)
		{
			SBASN1Tree.TElASN1ConstrainedTag tag;

			// Both fields are reset before parsing. Input that fails to load therefore leaves them
			// empty instead of keeping earlier values.
			FContentDescription = "";
			FContentType = SBUtils.__Global.EmptyBuffer;
			tag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				if (tag.LoadFromBuffer(Value))
				{
					// The buffer must decode to exactly one top-level SEQUENCE; any other shape
					// raises EElCMSError.
					if ((tag.Count != 1) || (!tag.GetField(0).CheckType(48 /* SEQUENCE */, true)))
						throw new EElCMSError("Invalid content hints");

					TElASN1ConstrainedTag contentTypeTag = tag.GetField(0) as TElASN1ConstrainedTag;

					// Fields are matched by position. A leading UTF8String becomes the
					// description, and the OID is read only from the next slot. Any other tag in
					// either slot leaves that field at its reset value.
					int index = 0;
					if ((index < contentTypeTag.Count) && (contentTypeTag.GetField(index).CheckType(12 /* UTF8String */, false)))
					{
						FContentDescription = SBStrUtils.__Global.UTF8ToStr(((SBASN1Tree.TElASN1SimpleTag)contentTypeTag.GetField(index)).Content);
						index++;
					}

					if ((index < contentTypeTag.Count) && (contentTypeTag.GetField(index).CheckType(6 /* OBJECT IDENTIFIER */, false)))
						FContentType = ((SBASN1Tree.TElASN1SimpleTag)contentTypeTag.GetField(index)).Content;
				}
			}
			finally
			{
				object tagObj = tag;
				SBUtils.__Global.FreeAndNil(ref tagObj);
				tag = tagObj as  SBASN1Tree.TElASN1ConstrainedTag;
			}
		}

        /// <summary>
        /// The description of the content's contents.
        /// </summary>
		public string ContentDescription
		{
			get { return FContentDescription; }
			set { FContentDescription = value; }
		}

        /// <summary>
        /// The type of the inner CMS content.
        /// </summary>
        public byte[] ContentType
		{
			get { return FContentType; }
			set { FContentType = value; }
		}
	}
}
