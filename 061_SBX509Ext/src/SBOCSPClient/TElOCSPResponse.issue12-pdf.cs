namespace SBOCSPClient {

/// <summary>
/// The response in its full form, as PDF revocation data keeps it: an OCSPResponse of status
/// successful whose responseBytes carry this basic response (RFC 6960, 4.2.1).
/// </summary>
public partial class TElOCSPResponse
{
	public bool SaveFull(ref byte[] Buffer, int StartIndex, ref int Size)
	{
		byte[] Full = SBASN1.__Global.WriteSequence(new byte[][] {
			SBASN1.__Global.WritePrimitive(0x0A, new byte[] { 0 }),
			SBASN1.__Global.WriteExplicit(SBASN1.__Global.WriteSequence(new byte[][] {
				SBASN1.__Global.WriteOID((byte[])SBOCSPCommon.__Global.SB_OCSP_OID_BASIC_RESPONSE),
				SBASN1.__Global.WriteOctetString(FData) })) });
		if (Size < Full.Length)
		{
			Size = Full.Length;
			return false;
		}
		Size = Full.Length;
		SBUtils.__Global.Move(Full, 0, Buffer, StartIndex, Size);
		return true;
	}
}
}
