using System.IO;
using SBCustomCertStorage;
using SBUtils;
using SBCMS;
using SBX509;
using SBPKCS10;

namespace SBCMC
{
	/// <summary>
	/// A full PKI request (RFC 5272, 3.2): the PKIData signed as a CMS SignedData of content type
	/// id-cct-PKIData by each of the signing certificates.
	/// </summary>
	public class TElFullPKIRequest : TSBDisposableBase
	{
		private TElPKIData FPKIData = new TElPKIData();
		private TElCustomCertStorage FSigningCertificates;

		public override void Destroy()
		{
			FPKIData.Destroy();
			base.Destroy();
		}

		public bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			byte[] PKIData = null;
			int Len = 0;
			FPKIData.SaveToBuffer(ref PKIData, 0, ref Len);
			PKIData = new byte[Len];
			FPKIData.SaveToBuffer(ref PKIData, 0, ref Len);
			if ((FSigningCertificates == null) || (FSigningCertificates.Count == 0))
				throw new EElCertificateRequestError("No signing certificates specified");
			TElSignedCMSMessage Msg = new TElSignedCMSMessage();
			MemoryStream Output = new MemoryStream();
			try
			{
				Msg.CreateNew(PKIData, 0, Len);
				Msg.ContentType = SBConstants.__Global.SB_CMC_OID_PKI_DATA;
				Msg.UseUndefSize = false;
				for (int i = 0; i < FSigningCertificates.Count; i++)
					Msg[Msg.AddSignature()].Sign(FSigningCertificates[i], null);
				Msg.Save(Output);
			}
			finally
			{
				Msg.Free();
			}
			byte[] Result = Output.ToArray();
			if (Result.Length > Size)
			{
				Size = Result.Length;
				return false;
			}
			SBUtils.__Global.SBMove(Result, 0, Buffer, StartIndex, Result.Length);
			Size = Result.Length;
			return true;
		}

		public TElPKIData PKIData
		{
			get { return FPKIData; }
		}

		public TElCustomCertStorage SigningCertificates
		{
			get { return FSigningCertificates; }
			set { FSigningCertificates = value; }
		}
	}
}
