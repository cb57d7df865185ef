using SBUtils;
using SBX509Ext;

namespace SBAttrCert
{
	/// <summary>
	/// An extension of an attribute certificate (RFC 5755): an OID, the critical flag and the DER
	/// value. Extensions that reuse a PKIX certificate extension keep it in FPKIXExtension and take
	/// its OID and value from it.
	/// </summary>
	public class TElACExtension : TSBDisposableBase
	{
		protected internal byte[] FOID = SBUtils.__Global.EmptyArray();
		protected internal bool FCritical;
		protected internal byte[] FValue = SBUtils.__Global.EmptyArray();
		protected internal TElCustomExtension FPKIXExtension;

		public override void Destroy()
		{
			if (FPKIXExtension != null)
				FPKIXExtension.Dispose();
			FPKIXExtension = null;
			base.Destroy();
		}

		protected internal virtual byte[] GetValue()
		{
			return (FPKIXExtension != null) ? FPKIXExtension.Value : FValue;
		}

		protected internal virtual void SetValue(byte[] Value)
		{
			if (FPKIXExtension != null)
				FPKIXExtension.Value = Value;
			else
				FValue = SBUtils.__Global.CloneArray(Value);
		}

		public byte[] OID
		{
			get { return (FPKIXExtension != null) ? FPKIXExtension.OID : FOID; }
			set { if (FPKIXExtension != null) FPKIXExtension.OID = value; else FOID = SBUtils.__Global.CloneArray(value); }
		}

		public bool Critical
		{
			get { return (FPKIXExtension != null) ? FPKIXExtension.Critical : FCritical; }
			set { if (FPKIXExtension != null) FPKIXExtension.Critical = value; else FCritical = value; }
		}

		public byte[] Value
		{
			get { return GetValue(); }
			set { SetValue(value); }
		}

		/// <summary>The wrapped PKIX extension, or null for an extension of attribute certificates only.</summary>
		public TElCustomExtension PKIXExtension
		{
			get { return FPKIXExtension; }
		}
	}
}
