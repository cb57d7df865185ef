using System;
using SBUtils;
using SBASN1Tree;

namespace SBX509Ext
{
	/// <summary>
	/// The subject or issuer alternative name extension: a GeneralNames sequence.
	/// </summary>
	public partial class TElAlternativeNameExtension
	{
		protected internal TElGeneralNames FContent;
		protected internal bool FIssuerAltName;

		public TElAlternativeNameExtension() : this(false)
		{
		}

		public TElAlternativeNameExtension(bool IssuerAltName) : base()
		{
			FIssuerAltName = IssuerAltName;
			FContent = new TElGeneralNames();
		}

		public override void Dispose()
		{
			FContent.Dispose();
			base.Dispose();
		}

		protected internal override byte[] GetOID()
		{
			return FIssuerAltName ? new byte[] { 0x55, 0x1D, 0x12 } : new byte[] { 0x55, 0x1D, 0x11 };
		}

		protected internal override void SetOID(byte[] Value)
		{
		}

		protected internal override void Clear()
		{
			base.Clear();
			FContent.Clear();
		}

		protected internal override byte[] GetValue()
		{
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
			try
			{
				FContent.SaveToTag(Tag);
				byte[] Result = null;
				int Size = 0;
				Tag.SaveToBuffer(ref Result, ref Size);
				Result = new byte[Size];
				Tag.SaveToBuffer(ref Result, ref Size);
				return Result;
			}
			finally
			{
				Tag.Dispose();
			}
		}

		protected internal override void SetValue(byte[] Value)
		{
			base.SetValue(Value);
			FContent.Clear();
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
			try
			{
				if (!Tag.LoadFromBuffer(Value) || (Tag.Count != 1) || !Tag.GetField(0).CheckType(SB_ASN1_SEQUENCE, true) ||
					!FContent.LoadFromTag((TElASN1ConstrainedTag)Tag.GetField(0)))
					RaiseInvalidExtensionError();
			}
			finally
			{
				Tag.Dispose();
			}
		}

		public TElGeneralNames Content
		{
			get { return FContent; }
		}

		public bool IssuerAltName
		{
			get { return FIssuerAltName; }
		}
	}
}
