/*
 * Holds DSA key parameters P, Q, G, Y and X as byte arrays on top of the shared
 * encryption-parameter base, and lets certificate storages add certificates to a chain.
 * LoadPublicKey fills only Y from a certificate's key tag, while Assign brings over all five
 * arrays from another DSA parameter set.
 */
using System;
using SBCustomCertStorage;
using SBUtils;
using SBSharedResource;
using SBX509Ext;
using SBASN1Tree;
using SBConstants;
using SBSymmetricCrypto;
using SBRDN;

namespace SBX509
{
/* DSA public key parameters */
public class TElDSAEncryptionParameters : TElEncryptionParameters
{
	internal byte[] FP;
	internal byte[] FQ;
	internal byte[] FG;
	internal byte[] FY;
	internal byte[] FX;

	protected internal override void LoadPublicKey(SBASN1Tree.TElASN1ConstrainedTag Tag)
	{
		// The key tag must hold exactly one field that passes the INTEGER type check; its content
		// becomes Y, and any other shape raises a certificate exception without touching Y.
		if ((Tag.Count == 1) && Tag.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_INTEGER, false))
			FY = (byte[])(((SBASN1Tree.TElASN1SimpleTag)(Tag.GetField(0) as SBASN1Tree.TElASN1SimpleTag)).Content);
		else
			throw new SBX509Ext.EElCertificateException("Invalid certificate data");
	}
	
	/// <summary>
	/// Base fields are copied first; the five DSA arrays are copied only when Source is also DSA
	/// parameters, otherwise they keep their current values.
	/// </summary>
	public override void Assign(TElEncryptionParameters Source)
	{
		base.Assign(Source);
		if (Source is TElDSAEncryptionParameters)
		{
			// Each array is sized to the source length with SetLength and then filled by Move; a
			// null source array gives length 0 and the Move is skipped.
			SBUtils.__Global.SetLength(ref FP, ((byte[])((Source as TElDSAEncryptionParameters).FP) == null) ? 0 : (((byte[])((Source as TElDSAEncryptionParameters).FP)).Length));
			if (((((byte[])(FP) == null) ? 0 : ((byte[])(FP)).Length) > 0))
				SBUtils.__Global.Move((System.Array)((Source as TElDSAEncryptionParameters).FP), 0, (System.Array)FP, 0, ((byte[])(FP)) == null ? 0 : ((byte[])(FP)).Length);
			SBUtils.__Global.SetLength(ref FQ, ((byte[])((Source as TElDSAEncryptionParameters).FQ) == null) ? 0 : (((byte[])((Source as TElDSAEncryptionParameters).FQ)).Length));
			if ((((byte[])(FQ) == null) ? 0 : ((byte[])(FQ)).Length) > 0)
				SBUtils.__Global.Move((System.Array)((Source as TElDSAEncryptionParameters).FQ), 0, (System.Array)FQ, 0, ((byte[])(FQ) == null) ? 0 : ((byte[])(FQ)).Length);
			SBUtils.__Global.SetLength(ref FG, ((byte[])((Source as TElDSAEncryptionParameters).FG) == null) ? 0 : (((byte[])((Source as TElDSAEncryptionParameters).FG)).Length));
			if ((((byte[])(FG) == null) ? 0 : ((byte[])(FG)).Length) > 0)
				SBUtils.__Global.Move((System.Array)((Source as TElDSAEncryptionParameters).FG), 0, (System.Array)FG, 0, ((byte[])(FG) == null) ? 0 : ((byte[])(FG)).Length);
			SBUtils.__Global.SetLength(ref FY, ((byte[])((Source as TElDSAEncryptionParameters).FY) == null) ? 0 : ((byte[])((Source as TElDSAEncryptionParameters).FY)).Length);
			if ((((byte[])(FY) == null) ? 0 : ((byte[])(FY)).Length) > 0)
				SBUtils.__Global.Move((System.Array)((Source as TElDSAEncryptionParameters).FY), 0, (System.Array)FY, 0, ((byte[])(FY) == null) ? 0 : ((byte[])(FY)).Length);
			SBUtils.__Global.SetLength(ref FX, ((byte[])((Source as TElDSAEncryptionParameters).FX) == null) ? 0 : ((byte[])((Source as TElDSAEncryptionParameters).FX)).Length);
			if ((((byte[])(FX) == null) ? 0 : ((byte[])(FX)).Length) > 0)
				SBUtils.__Global.Move((System.Array)((Source as TElDSAEncryptionParameters).FX), 0, (System.Array)FX, 0, ((byte[])(FX) == null) ? 0 : ((byte[])(FX)).Length);
		}
	}

	public TElDSAEncryptionParameters() : base()
	{
	}

	/// <summary>
	/// Getters and setters pass the array reference through unchanged, so edits to a returned array
	/// change these parameters, unlike the copies made by Assign.
	/// </summary>
	public byte[] P
	{
		get { return FP; }
		set { FP = value; }
	}

	public byte[] Q
	{
		get { return FQ; }
		set { FQ = value; }
	}

	public byte[] G
	{
		get { return FG; }
		set { FG = value; }
	}

	public byte[] Y
	{
		get { return FY; }
		set	{ FY = value; }
	}

	public byte[] X
	{
		get { return FX; }
		set { FX = value; }
	}
}

/// <summary>
/// Hidden from the designer toolbox; subclasses call AddToChain to insert a certificate into a
/// chain through the chain's DoAdd.
/// </summary>
[System.ComponentModel.ToolboxItem(false)]
public class TElBaseCertStorage : System.ComponentModel.Component
{
	protected internal void AddToChain(SBX509.TElX509CertificateChain Chain, SBX509.TElX509Certificate Certificate)
	{
		Chain.DoAdd(Certificate);
	}
}
}
