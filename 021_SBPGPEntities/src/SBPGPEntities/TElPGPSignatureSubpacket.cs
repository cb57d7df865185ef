using System;

using SBUtils;
using SBPGPExceptions;

namespace SBPGPEntities
{
	/// <summary>
	/// A signature subpacket (RFC 4880, 5.2.3.1): its type, the critical bit and its contents, which
	/// each kind decodes from and encodes to a buffer.
	/// </summary>
	public class TElPGPSignatureSubpacket : TSBDisposableBase
	{
		internal bool FIsCritical;

		internal virtual byte GetPacketType()
		{
			return 0;
		}

		protected internal virtual void LoadFromBuffer(byte[] Buffer, int Size)
		{
		}

		protected internal virtual void SaveToBuffer(ref byte[] Buffer, ref int Size)
		{
			Size = 0;
		}

		public virtual void Assign(object Source)
		{
			if (!(Source is TElPGPSignatureSubpacket))
				throw new EElPGPInvalidTypeCastException("Invalid type cast");
			FIsCritical = (Source as TElPGPSignatureSubpacket).FIsCritical;
		}

		public virtual void AssignTo(object Dest)
		{
			if (!(Dest is TElPGPSignatureSubpacket))
				throw new EElPGPInvalidTypeCastException("Invalid type cast");
			(Dest as TElPGPSignatureSubpacket).Assign(this);
		}

		/// <summary>
		/// The subpacket kind that reads a subpacket of the given type; types without one of their own
		/// get the plain base.
		/// </summary>
		public static TElPGPSignatureSubpacket CreateByType(int PacketType)
		{
			if (PacketType == 26)
				return new TElPGPPolicyURLSignatureSubpacket();
			return new TElPGPSignatureSubpacket();
		}

		public bool IsCritical
		{
			get { return FIsCritical; }
			set { FIsCritical = value; }
		}

		public byte PacketType
		{
			get { return GetPacketType(); }
		}
	}
}
