namespace SBRDN
{
	/// <summary>
	/// The members of TElRelativeDistinguishedName that the PDF and DC units call.
	/// </summary>
	public partial class TElRelativeDistinguishedName
	{
		/// <summary>Appends this list's pairs (with their tags) to Dest.</summary>
		public void CopyTo(TElRelativeDistinguishedName Dest)
		{
			for (int i = 0; i < Count; i++)
				Dest.Add(get_OIDs(i), get_Values(i), get_Tags(i));
		}

		/// <summary>Reads a Name; with IgnoreTopSequence its outer tag's type is not checked.</summary>
		public bool LoadFromBuffer(byte[] Buffer, int StartIndex, int Size, bool IgnoreTopSequence)
		{
			SBASN1Tree.TElASN1ConstrainedTag Tag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				if (!Tag.LoadFromBuffer(Buffer, StartIndex, Size) || (Tag.Count != 1) || !(Tag.GetField(0) is SBASN1Tree.TElASN1ConstrainedTag))
					return false;
				return LoadFromTag((SBASN1Tree.TElASN1ConstrainedTag)Tag.GetField(0), IgnoreTopSequence);
			}
			finally
			{
				Tag.Dispose();
			}
		}
	}
}
