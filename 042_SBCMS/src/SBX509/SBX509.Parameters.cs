/*
 * Holds the parameters of a public-key algorithm read from certificate data. The abstract base
 * keeps only the algorithm number and leaves parsing the key to each subclass through
 * LoadPublicKey. TElDHEncryptionParameters keeps P, Q, G, Y and X as raw byte arrays.
 */
using System;

using SBASN1Tree;
using SBUtils;

using SBX509Ext;

namespace SBX509
{
	public abstract class TElEncryptionParameters
	{
		protected internal Int32 FAlgorithm;
		protected internal abstract void LoadPublicKey(TElASN1ConstrainedTag Tag);

		/// <summary>
		/// Source must not be null; a source of another class passes on only the algorithm.
		/// </summary>
		public virtual void Assign(TElEncryptionParameters Source)
		{
			FAlgorithm = Source.FAlgorithm;
		}

		protected TElEncryptionParameters()
		{
		}

		public Int32 Algorithm
		{
			get
			{
				return FAlgorithm;
			}
		}
	}

	public class TElDHEncryptionParameters : TElEncryptionParameters
	{
		internal Byte[] FP;
		internal Byte[] FQ;
		internal Byte[] FG;
		internal Byte[] FY;
		internal Byte[] FX;

		protected internal override void LoadPublicKey(TElASN1ConstrainedTag Tag)
		{
			// Accepts exactly one INTEGER field and keeps its content bytes as Y; any other shape
			// throws EElCertificateException.
			if (Tag.Count == 1 && Tag.GetField(0).CheckType(2, false))
				FY = (Tag.GetField(0) as TElASN1SimpleTag).Content;
			else
				throw new EElCertificateException("Invalid certificate data");
		}

		public override void Assign(TElEncryptionParameters Source)
		{
			base.Assign(Source);

			if (Source is TElDHEncryptionParameters)
			{
				TElDHEncryptionParameters source = Source as TElDHEncryptionParameters;

				// Each field is sized to the source's length, or 0 for null, and the bytes are
				// moved in only when that length is not zero.
				SBUtils.__Global.SetLength(ref FP, (source.FP != null) ? source.FP.Length : 0);
				if ((FP != null) && (FP.Length > 0))
					SBUtils.__Global.Move(source.FP, 0, FP, 0, FP.Length);

				SBUtils.__Global.SetLength(ref FQ, (source.FQ != null) ? source.FQ.Length : 0);
				if ((FQ != null) && (FQ.Length > 0))
					SBUtils.__Global.Move(source.FQ, 0, FQ, 0, FQ.Length);

				SBUtils.__Global.SetLength(ref FG, (source.FG != null) ? source.FG.Length : 0);
				if ((FG != null) && (FG.Length > 0))
					SBUtils.__Global.Move(source.FG, 0, FG, 0, FG.Length);

				SBUtils.__Global.SetLength(ref FY, (source.FY != null) ? source.FY.Length : 0);
				if ((FY != null) && (FY.Length > 0))
					SBUtils.__Global.Move(source.FY, 0, FY, 0, FY.Length);

				SBUtils.__Global.SetLength(ref FX, (source.FX != null) ? source.FX.Length : 0);
				if ((FX != null) && (FX.Length > 0))
					SBUtils.__Global.Move(source.FX, 0, FX, 0, FX.Length);
			}
		}

		public TElDHEncryptionParameters()
		{
		}

		/// <summary>
		/// Unlike Assign, these setters store the given array itself.
		/// </summary>
		public Byte[] P
		{
			get
			{
				return FP;
			}
			set
			{
				FP = value;
			}
		}

		public Byte[] Q
		{
			get
			{
				return FQ;
			}
			set
			{
				FQ = value;
			}
		}

		public Byte[] G
		{
			get
			{
				return FG;
			}
			set
			{
				FG = value;
			}
		}

		public Byte[] Y
		{
			get
			{
				return FY;
			}
			set
			{
				FY = value;
			}
		}

		public Byte[] X
		{
			get
			{
				return FX;
			}
			set
			{
				FX = value;
			}
		}
	}
}
