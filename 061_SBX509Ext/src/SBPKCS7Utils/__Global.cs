using SBUtils;
using SBConstants;
using SBASN1;
using SBASN1Tree;
using SBCustomCertStorage;
using SBX509;
using SBPKCS7;
using SBCryptoProv;

namespace SBPKCS7Utils
{
	public class __Global
	{
		/// <summary>
		/// Writes each attribute as SEQUENCE { OID, SET { values } } under the given tag. Values
		/// are stored already encoded, so their headers are suppressed to avoid wrapping them
		/// twice.
		/// </summary>
		public static void SaveAttributes(TElASN1ConstrainedTag Tag, TElPKCS7Attributes Attributes, byte TagID)
		{
			(Tag as TElASN1CustomTag).TagId = TagID;
			TElASN1ConstrainedTag h;
			TElASN1SimpleTag Field;
			for (int j = 0; j <= Attributes.Count - 1; j++)
			{
				h = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
				(h as TElASN1CustomTag).TagId = 0x30;

				Field = h.GetField(h.AddField(false)) as TElASN1SimpleTag;
				(Field as TElASN1CustomTag).TagId = 6;
				// Content is copied so later edits to the attribute list do not alter the saved
				// tree.
				Field.Content = SBUtils.__Global.CloneBuffer(Attributes.FAttributes[j] as byte[]);

				h = h.GetField(h.AddField(true)) as TElASN1ConstrainedTag;
				(h as TElASN1CustomTag).TagId = 0x31;
				for (int i = 0; i <= Attributes.get_Values(j).Count - 1; i++)
				{
					Field = h.GetField(h.AddField(false)) as TElASN1SimpleTag;
					(Field as TElASN1CustomTag).WriteHeader = false;
					Field.Content = SBUtils.__Global.CloneBuffer(Attributes.get_Values(j)[i] as byte[]);
				}
			}

		}
	}
}
