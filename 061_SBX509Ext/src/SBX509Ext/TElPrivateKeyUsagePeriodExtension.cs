/*
 * Represents the private key usage period extension, which holds two dates, NotBefore and
 * NotAfter. Clear resets them to the widest values, DateTime.MinValue and DateTime.MaxValue.
 * SetValue passes the bytes to the base class and then expects exactly one SEQUENCE. That SEQUENCE
 * may hold a [0] date followed by a [1] date, each parsed as GeneralizedTime. Any other outer
 * shape raises an invalid-extension error.
 */
using System;
#pragma warning disable 219
#pragma warning disable 162
using SBUtils;
using SBConstants;
using SBMath;
using SBASN1Tree;
using SBX509;

namespace SBX509Ext
{
	public partial class TElPrivateKeyUsagePeriodExtension : TElCustomExtension
	{
		protected internal DateTime FNotBefore;
		protected internal DateTime FNotAfter;

		protected internal override void Clear()
		{
			this.FNotBefore = DateTime.MinValue;
			this.FNotAfter = DateTime.MaxValue;

		}

		protected internal override byte[] GetOID()
		{
			// These three bytes are the OID content only, without tag or length.
			byte[] Result = new byte[] { (byte) 'U', (byte) 29, (byte) 16 };
			return Result;
		}

		protected internal override void SetOID(byte[] Value)
		{
		}

		protected internal override void SetValue(byte[] Value)
		{
			base.SetValue(Value);
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
			try
			{
				if (Tag.LoadFromBuffer(Value))
					if (Tag.Count == 1 && Tag.GetField(0).CheckType(0x30, true))
					{
						TElASN1ConstrainedTag SeqTag = Tag.GetField(0) as TElASN1ConstrainedTag;
						int I = 0;
						if (I < SeqTag.Count && SeqTag.GetField(I).CheckType(128, false))
						{
							this.FNotBefore = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes((SeqTag.GetField(I) as TElASN1SimpleTag).Content));
							I++;
						}
						// A date whose tag is absent or does not match is left at its prior value,
						// and extra fields are ignored.
						if (I < SeqTag.Count && SeqTag.GetField(I).CheckType(129, false))
							this.FNotAfter = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes((SeqTag.GetField(I) as TElASN1SimpleTag).Content));
					}
					else
						RaiseInvalidExtensionError();
				else
					RaiseInvalidExtensionError();
			}
			finally
			{
				// The tag is freed even when an invalid-extension error is raised above.
				Object TempTag = Tag;
				SBUtils.__Global.FreeAndNil(ref TempTag);
				Tag = TempTag as TElASN1ConstrainedTag;
			}
		}

		// -------------------------------------------------------------------------

		public TElPrivateKeyUsagePeriodExtension() : base()
		{
		}

		// -------------------------------------------------------------------------

		public DateTime NotBefore
		{
			get {
				return FNotBefore;
			}
			set {
				FNotBefore = value;
			}
		}

		public DateTime NotAfter
		{
			get {
				return FNotAfter;
			}
			set {
				FNotAfter = value;
			}
		}
	}
}
