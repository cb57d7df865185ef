namespace SBCMS
{
	/// <summary>
	/// ContentIsHash: the content is already the digest of the data to sign (as the PAdES and DC
	/// handlers hand it in), so signatures take it as the message digest instead of hashing it.
	/// </summary>
	public partial class TElCMSContent
	{
		protected internal bool FContentIsHash;

		public bool ContentIsHash
		{
			get { return FContentIsHash; }
			set { FContentIsHash = value; }
		}

		/// <summary>The whole content as one buffer.</summary>
		protected internal byte[] ReadAll()
		{
			byte[] Result = new byte[Size];
			int Done = 0;
			while (Done < Result.Length)
			{
				int Len = Read(ref Result, Done, Result.Length - Done, Done);
				if (Len <= 0)
					break;
				Done += Len;
			}
			return Result;
		}
	}
}
