namespace SBTarEntities
{
	/// <summary>The first 257 bytes of a TAR header (the V7 fields).</summary>
	public class TElBaseTarHeader : TElTarHeaderBlock
	{
		static readonly int[] FWidths = { 100, 8, 8, 8, 12, 12, 8, 1, 100 };

		protected override int[] Widths { get { return FWidths; } }

		public void Assign(TElBaseTarHeader Source)
		{
			AssignFields(Source);
		}

		public byte[] Name { get { return GetField(0); } set { SetField(0, value); } }
		public byte[] Mode { get { return GetField(1); } set { SetField(1, value); } }
		public byte[] UID { get { return GetField(2); } set { SetField(2, value); } }
		public byte[] GID { get { return GetField(3); } set { SetField(3, value); } }
		public byte[] Size { get { return GetField(4); } set { SetField(4, value); } }
		public byte[] MTime { get { return GetField(5); } set { SetField(5, value); } }
		public byte[] CheckSum { get { return GetField(6); } set { SetField(6, value); } }
		public byte[] TypeFlag { get { return GetField(7); } set { SetField(7, value); } }
		public byte[] LinkName { get { return GetField(8); } set { SetField(8, value); } }
	}
}
