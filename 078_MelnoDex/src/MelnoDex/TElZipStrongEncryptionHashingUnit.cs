using System.Collections.Generic;
using SBHashFunction;

namespace MelnoDex
{
	/// <summary>
	/// Passes the decoded data on and hashes it, with HashAlgorithm (an archive hash id) or, when
	/// that is 0, with each algorithm the entry's signatures name; at the end each signature gets
	/// the content hash it verifies.
	/// </summary>
	public class TElZipStrongEncryptionHashingUnit : TElZipProcessingUnit
	{
		protected uint FHashAlgorithm;
		protected Dictionary<uint, TElHashFunction> FHashes = new Dictionary<uint, TElHashFunction>();

		public override void InitializeProcessing()
		{
			base.InitializeProcessing();
			FHashes.Clear();
			if (FHashAlgorithm != 0)
				AddHash(FHashAlgorithm);
			else if (FProcessingEntry != null)
				for (int i = 0; i < FProcessingEntry.SignatureCount; i++)
					AddHash(FProcessingEntry.get_Signatures(i).HashAlgorithm);
		}

		void AddHash(uint Algorithm)
		{
			if (!FHashes.ContainsKey(Algorithm))
				FHashes[Algorithm] = new TElHashFunction(SBZipUtils.__Global.ZipHashAlgorithmToSBB((int)Algorithm), (SBCryptoProv.TElCustomCryptoProvider)null);
		}

		public override void ProcessBlock(byte[] Buffer, int Index, ref int Size)
		{
			foreach (TElHashFunction Hash in FHashes.Values)
				Hash.Update(Buffer, Index, Size);
			DoOutputData(Buffer, Index, Size);
		}

		public override void FinalizeProcessing()
		{
			Dictionary<uint, byte[]> Digests = new Dictionary<uint, byte[]>();
			foreach (KeyValuePair<uint, TElHashFunction> Hash in FHashes)
				Digests[Hash.Key] = Hash.Value.Finish();
			if (FProcessingEntry != null)
				for (int i = 0; i < FProcessingEntry.SignatureCount; i++)
				{
					byte[] Digest;
					if (Digests.TryGetValue(FProcessingEntry.get_Signatures(i).HashAlgorithm, out Digest))
						FProcessingEntry.get_Signatures(i).ContentHash = Digest;
				}
			base.FinalizeProcessing();
		}

		/// <summary>The archive hash id to use; 0 takes the signatures' own.</summary>
		public uint HashAlgorithm { get { return FHashAlgorithm; } set { FHashAlgorithm = value; } }
	}
}
