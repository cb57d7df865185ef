using System;

namespace SBCRL
{
	/// <summary>
	/// The members of TElAbstractCRL that the PDF and PAdES revocation lists call on any list.
	/// </summary>
	public abstract partial class TElAbstractCRL
	{
		/// <summary>Copies Source by loading its encoding.</summary>
		public virtual void Assign(TElAbstractCRL Source)
		{
			byte[] Buffer = null;
			int Size = 0;
			Source.SaveToBuffer(ref Buffer, ref Size);
			Buffer = new byte[Size];
			if ((Source.SaveToBuffer(ref Buffer, ref Size) != 0) || (LoadFromBuffer(SBUtils.__Global.CloneArray(Buffer, 0, Size)) != 0))
				throw new SBUtils.ESecureBlackboxError("Invalid CRL");
		}

		/// <summary>
		/// True for a list of the same issuer and, when CheckUpdateTime is set, the same ThisUpdate.
		/// </summary>
		public virtual bool SameCRL(TElAbstractCRL CRL, bool CheckUpdateTime)
		{
			return (CRL != null) && SBRDN.__Global.CompareRDN(Issuer, CRL.Issuer) && (!CheckUpdateTime || (ThisUpdate == CRL.ThisUpdate));
		}

		/// <summary>The length of the list's encoding.</summary>
		public int CRLSize
		{
			get
			{
				byte[] Buffer = null;
				int Size = 0;
				SaveToBuffer(ref Buffer, ref Size);
				return Size;
			}
		}

		public int LoadFromBuffer(byte[] Buffer, int StartIndex, int Count)
		{
			return LoadFromBuffer(SBUtils.__Global.CloneArray(Buffer, StartIndex, Count));
		}

		/// <summary>LoadFromBuffer for a reader past its own licence check (the PDF handlers' validation).</summary>
		internal int LoadFromBufferChecked(byte[] Buffer, int StartIndex, int Count)
		{
			byte[] Data = SBUtils.__Global.CloneArray(Buffer, StartIndex, Count);
			return (this is TElCertificateRevocationList) ? ((TElCertificateRevocationList)this).LoadCRL(Data) : LoadFromBuffer(Data);
		}

		public void Free()
		{
			Dispose();
		}
	}
}
