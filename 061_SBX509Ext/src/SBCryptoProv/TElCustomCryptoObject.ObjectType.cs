namespace SBCryptoProv
{
	public abstract partial class TElCustomCryptoObject
	{
		protected internal byte[] FObjectType;

		/// <summary>
		/// What the object holds, an SB_OBJTYPE_ value.
		/// </summary>
		public byte[] ObjectType { get { return FObjectType; } }
	}
}
