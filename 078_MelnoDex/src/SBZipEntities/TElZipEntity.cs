using System.IO;
using SBUtils;

namespace SBZipEntities
{
	/// <summary>A ZIP record: saved to a stream, or through OnWrite to whoever processes it further.</summary>
	public abstract class TElZipEntity : TSBDisposableBase
	{
		protected TSBZipWriteEvent FOnWrite;

		/// <summary>The whole record, signature included.</summary>
		public abstract byte[] SaveToBuffer();

		public void SaveToStream(Stream Stream, object UserData)
		{
			byte[] B = SaveToBuffer();
			Stream.Write(B, 0, B.Length);
		}

		public void Save(object UserData)
		{
			byte[] B = SaveToBuffer();
			if (FOnWrite != null)
				FOnWrite(this, UserData, B, 0, B.Length);
		}

		public TSBZipWriteEvent OnWrite
		{
			get { return FOnWrite; }
			set { FOnWrite = value; }
		}
	}
}
