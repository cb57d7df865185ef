using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBASN1Tree;

namespace SBAlgorithmIdentifier
{
	/// <summary>
	/// An AlgorithmIdentifier ::= SEQUENCE { algorithm OID, parameters ANY OPTIONAL }: the OID,
	/// the library's algorithm number for it, and the parameters as their DER.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElAlgorithmIdentifier : TSBDisposableBase
	{
		protected byte[] FAlgorithmOID;
		protected byte[] FParameters;

		public TElAlgorithmIdentifier() : base()
		{
			FAlgorithmOID = SBUtils.__Global.EmptyArray();
			FParameters = SBUtils.__Global.EmptyArray();
		}

		/// <summary>
		/// Reads an AlgorithmIdentifier SEQUENCE; null when Tag is not one.
		/// </summary>
		public static TElAlgorithmIdentifier CreateFromTag(TElASN1ConstrainedTag Tag)
		{
			TElAlgorithmIdentifier Result = new TElAlgorithmIdentifier();
			if (!Result.LoadFromTag(Tag))
			{
				Result.Dispose();
				return null;
			}
			return Result;
		}

		public bool LoadFromTag(TElASN1ConstrainedTag Tag)
		{
			if ((Tag == null) || !Tag.CheckType(0x30, true) || (Tag.Count < 1) || (Tag.Count > 2) || !Tag.GetField(0).CheckType(0x06, false))
				return false;
			FAlgorithmOID = ((TElASN1SimpleTag)Tag.GetField(0)).Content;
			FParameters = SBUtils.__Global.EmptyArray();
			if (Tag.Count == 2)
			{
				byte[] Buffer = null;
				int Size = 0;
				Tag.GetField(1).SaveToBuffer(ref Buffer, ref Size);
				Buffer = new byte[Size];
				Tag.GetField(1).SaveToBuffer(ref Buffer, ref Size);
				FParameters = Buffer;
			}
			return true;
		}

		/// <summary>
		/// Writes the SEQUENCE; parameters that are empty are written as NULL.
		/// </summary>
		public void SaveToTag(TElASN1ConstrainedTag Tag)
		{
			Tag.Clear();
			Tag.TagId = 0x30;
			TElASN1SimpleTag OIDTag = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
			OIDTag.TagId = 0x06;
			OIDTag.Content = FAlgorithmOID;
			TElASN1SimpleTag Params = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
			if ((FParameters == null) || (FParameters.Length == 0))
			{
				Params.TagId = 0x05;
				Params.Content = SBUtils.__Global.EmptyArray();
			}
			else
			{
				Params.WriteHeader = false;
				Params.Content = FParameters;
			}
		}

		public void Assign(TElAlgorithmIdentifier Source)
		{
			FAlgorithmOID = SBUtils.__Global.CloneArray(Source.FAlgorithmOID);
			FParameters = SBUtils.__Global.CloneArray(Source.FParameters);
		}

		public byte[] AlgorithmOID
		{
			get { return FAlgorithmOID; }
			set { FAlgorithmOID = SBUtils.__Global.CloneArray(value); }
		}

		public int Algorithm
		{
			get { return SBConstants.__Global.GetAlgorithmByOID(FAlgorithmOID, false); }
			set { FAlgorithmOID = SBConstants.__Global.GetOIDByAlgorithm(value); }
		}

		public byte[] Parameters
		{
			get { return FParameters; }
			set { FParameters = SBUtils.__Global.CloneArray(value); }
		}
	}
}
