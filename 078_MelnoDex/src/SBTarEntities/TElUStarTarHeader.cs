namespace SBTarEntities
{
	/// <summary>The UStar part of a TAR header: the 243 bytes after the V7 fields.</summary>
	public class TElUStarTarHeader : TElTarHeaderBlock
	{
		static readonly int[] FWidths = { 8, 32, 32, 8, 8, 155 };

		protected override int[] Widths { get { return FWidths; } }

		public void Assign(TElUStarTarHeader Source)
		{
			AssignFields(Source);
		}

		/// <summary>"ustar\0" and version "00", or the GNU "ustar  \0".</summary>
		public byte[] Magic { get { return GetField(0); } set { SetField(0, value); } }
		public byte[] UName { get { return GetField(1); } set { SetField(1, value); } }
		public byte[] GName { get { return GetField(2); } set { SetField(2, value); } }
		public byte[] DevMajor { get { return GetField(3); } set { SetField(3, value); } }
		public byte[] DevMinor { get { return GetField(4); } set { SetField(4, value); } }
		public byte[] Prefix { get { return GetField(5); } set { SetField(5, value); } }
	}
}
