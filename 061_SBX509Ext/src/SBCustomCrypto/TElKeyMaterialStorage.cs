using System;
using System.Collections;
using SBUtils;

namespace SBCustomCrypto
{
	/// <summary>
	/// A list of key materials (the raw public keys of RFC 7250 that a TLS client or server may
	/// present); the storage owns the keys it holds.
	/// </summary>
	public class TElKeyMaterialStorage : TSBDisposableBase
	{
		protected internal ArrayList FKeys = new ArrayList();

		public override void Destroy()
		{
			Clear();
			base.Destroy();
		}

		public int Add(TElKeyMaterial Key)
		{
			return FKeys.Add(Key);
		}

		public void Remove(int Index)
		{
			((TElKeyMaterial)FKeys[Index]).Free();
			FKeys.RemoveAt(Index);
		}

		public void Clear()
		{
			foreach (TElKeyMaterial k in FKeys)
				k.Free();
			FKeys.Clear();
		}

		public int Count { get { return FKeys.Count; } }

		public TElKeyMaterial this[int Index] { get { return (TElKeyMaterial)FKeys[Index]; } }
	}
}
