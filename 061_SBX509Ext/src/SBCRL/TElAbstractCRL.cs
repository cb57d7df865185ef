using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SBCRL
{
	/// <summary>
	/// The base of revocation lists that validators, storages and signature formats handle alike:
	/// the issuer, the update times, loading and saving the encoded list, and checking its
	/// signature against the issuer's certificate.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract partial class TElAbstractCRL : System.ComponentModel.Component
	{
		public TElAbstractCRL() : base()
		{
		}

		public abstract int LoadFromBuffer(byte[] Buffer);
		public abstract int LoadFromStream(Stream Stream, int Count = 0);
		public abstract int LoadFromStreamPEM(Stream Stream, string Passphrase = "", int Count = 0);
		public abstract int SaveToBuffer(ref byte[] Buffer, ref int Size);
		public abstract int Validate(SBX509.TElX509Certificate Certificate);
		public abstract bool IsPresent(SBX509.TElX509Certificate Certificate);
		/// <summary>A copy of the entry that revokes Certificate, or null when the list has none.</summary>
		public abstract TElRevocationItem GetCertItem(SBX509.TElX509Certificate Certificate);

		public abstract SBRDN.TElRelativeDistinguishedName Issuer { get; }
		public abstract DateTime ThisUpdate { get; set; }
		public abstract DateTime NextUpdate { get; set; }
	}
}
