using System;

namespace SBMessages
{
	public partial class TElMessageSigner
	{
		protected DateTime FSigningTime;
		protected int FSigningOptions;

		/// <summary>The time a signing-time attribute states (SigningOptions bit 2).</summary>
		public DateTime SigningTime { get { return FSigningTime; } set { FSigningTime = value; } }

		/// <summary>
		/// csoInsertMessageDigests (1) signs authenticated attributes holding the content type and
		/// digest; csoInsertSigningTime (2) adds SigningTime among them.
		/// </summary>
		public int SigningOptions { get { return FSigningOptions; } set { FSigningOptions = value; } }

		/// <summary>Sign over InSize bytes of InBuffer from InStartIndex, into OutBuffer from OutStartIndex.</summary>
		public int Sign(byte[] InBuffer, int InStartIndex, int InSize, byte[] OutBuffer, int OutStartIndex, ref int OutSize, bool Detached)
		{
			if ((FSigningOptions & 2) != 0 && FAuthenticatedAttributes.FindAttribute((byte[])SBConstants.__Global.SB_OID_SIGNING_TIME) < 0)
			{
				FAuthenticatedAttributes.Count = FAuthenticatedAttributes.Count + 1;
				FAuthenticatedAttributes[FAuthenticatedAttributes.Count - 1] = (byte[])SBConstants.__Global.SB_OID_SIGNING_TIME;
				FAuthenticatedAttributes.get_Values(FAuthenticatedAttributes.Count - 1).Add(SBASN1.__Global.WriteUTCTime(SBUtils.__Global.DateTimeToUTCTime(FSigningTime)));
			}
			if ((FSigningOptions & 1) != 0 && FAuthenticatedAttributes.FindAttribute((byte[])SBConstants.__Global.SB_OID_CONTENT_TYPE) < 0)
			{
				FAuthenticatedAttributes.Count = FAuthenticatedAttributes.Count + 1;
				FAuthenticatedAttributes[FAuthenticatedAttributes.Count - 1] = (byte[])SBConstants.__Global.SB_OID_CONTENT_TYPE;
				FAuthenticatedAttributes.get_Values(FAuthenticatedAttributes.Count - 1).Add(SBASN1.__Global.WriteOID(FContentType));
			}
			byte[] Out = OutSize > 0 ? new byte[OutSize] : null;
			int Size = OutSize;
			int Result = Sign(SBUtils.__Global.CloneArray(InBuffer, InStartIndex, InSize), ref Out, ref Size, Detached);
			if (Result == 0)
				Array.Copy(Out, 0, OutBuffer, OutStartIndex, Size);
			OutSize = Size;
			return Result;
		}
	}
}
