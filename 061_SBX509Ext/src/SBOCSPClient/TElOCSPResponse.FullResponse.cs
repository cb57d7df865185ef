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

	/// <summary>
	/// The basic response that a full OCSPResponse carries in its responseBytes, or null when
	/// Buffer holds no full response (Load takes both forms, as PDF revocation data has the full one).
	/// </summary>
	static byte[] BasicResponseOf(byte[] Buffer, int StartIndex, int Size)
	{
		SBASN1Tree.TElASN1ConstrainedTag Tag = new SBASN1Tree.TElASN1ConstrainedTag();
		if (!Tag.LoadFromBuffer(Buffer, StartIndex, Size) || (Tag.Count != 1) || !Tag.GetField(0).CheckType(0x30, true))
			return null;
		SBASN1Tree.TElASN1ConstrainedTag Body = (SBASN1Tree.TElASN1ConstrainedTag)Tag.GetField(0);
		if ((Body.Count != 2) || !Body.GetField(0).CheckType(0x0A, false) || !Body.GetField(1).CheckType(0xA0, true))
			return null;
		SBASN1Tree.TElASN1ConstrainedTag Bytes = (SBASN1Tree.TElASN1ConstrainedTag)Body.GetField(1);
		if ((Bytes.Count != 1) || !Bytes.GetField(0).CheckType(0x30, true))
			return null;
		Bytes = (SBASN1Tree.TElASN1ConstrainedTag)Bytes.GetField(0);
		if ((Bytes.Count != 2) || !Bytes.GetField(1).CheckType(0x04, false))
			return null;
		return ((SBASN1Tree.TElASN1SimpleTag)Bytes.GetField(1)).Content;
	}
}
}
