namespace SBGoogleDataStorage
{
	public partial class TElGooglePrefixedMetadataProcessingStream
	{
		/// <summary>
		/// Looks at the bytes written so far: data that begins with MetadataID, a 4-byte big-endian
		/// length and that many bytes carries metadata, which goes to OnMetadata; other data goes to
		/// OnNoMetadata. Either way the rest then passes to DestStream. Returns while more is needed.
		/// </summary>
		private void ProcessPrefix()
		{
			int IDLen = SBUtils.__Global.GetLength(FMetadataID);
			int Have = SBUtils.__Global.GetLength(FPrefix);
			int Start = 0;
			for (int i = 0; i < System.Math.Min(IDLen, Have); i++)
				if (FPrefix[i] != FMetadataID[i])
				{
					Start = -1;
					break;
				}
			if (Start == 0)
			{
				if (Have < IDLen + 4)
					return;
				long Len = ((long)FPrefix[IDLen] << 24) | ((long)FPrefix[IDLen + 1] << 16) | ((long)FPrefix[IDLen + 2] << 8) | FPrefix[IDLen + 3];
				if (Have < IDLen + 4 + Len)
					return;
				SBUtils.__Global.SetLength(ref FMetadata, (int)Len);
				SBUtils.__Global.SBMove(FPrefix, IDLen + 4, FMetadata, 0, (int)Len);
				Start = IDLen + 4 + (int)Len;
				FPrefixProcessed = true;
				if (FOnMetadata != null)
					FOnMetadata(this, FMetadata);
			}
			else
			{
				Start = 0;
				FPrefixProcessed = true;
				if (FOnNoMetadata != null)
					FOnNoMetadata(this);
			}
			if (FDestStream != null)
				FDestStream.Write(FPrefix, Start, Have - Start);
			FWritten = FWritten + Have - Start;
			SBUtils.__Global.SetLength(ref FPrefix, 0);
		}
	}
}
