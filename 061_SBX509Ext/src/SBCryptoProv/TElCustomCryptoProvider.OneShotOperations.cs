using SBUtils;
using SBRDN;

namespace SBCryptoProv
{
	public abstract partial class TElCustomCryptoProvider
	{
		/// <summary>
		/// One-shot decryption with the algorithm given by its SB_ALGORITHM_ number.
		/// </summary>
		public virtual void Decrypt(int Algorithm, int Mode, TElCustomCryptoKey Key, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			TElCustomCryptoContext Ctx = DecryptInit(Algorithm, Mode, Key, Params, ProgressFunc, ProgressData);
			try
			{
				byte[] Upd = null, Fin = null;
				int UpdSize = 0, FinSize = 0;
				DecryptUpdate(Ctx, InBuffer, InStartIndex, InSize, ref Upd, 0, ref UpdSize, Params, ProgressFunc, ProgressData);
				Upd = new byte[UpdSize];
				DecryptUpdate(Ctx, InBuffer, InStartIndex, InSize, ref Upd, 0, ref UpdSize, Params, ProgressFunc, ProgressData);
				DecryptFinal(Ctx, ref Fin, 0, ref FinSize, Params, ProgressFunc, ProgressData);
				Fin = new byte[FinSize];
				DecryptFinal(Ctx, ref Fin, 0, ref FinSize, Params, ProgressFunc, ProgressData);
				Join(Upd, UpdSize, Fin, FinSize, ref OutBuffer, OutStartIndex, ref OutSize);
			}
			finally
			{
				ReleaseCryptoContext(ref Ctx);
			}
		}

		/// <summary>
		/// One-shot signing; when OutBuffer is null or too small, OutSize receives the length needed.
		/// </summary>
		public virtual void Sign(int Algorithm, TElCustomCryptoKey Key, bool Detached, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			TElCustomCryptoContext Ctx = SignInit(Algorithm, Key, Detached, Params, ProgressFunc, ProgressData);
			try
			{
				byte[] Upd = null, Fin = null;
				int UpdSize = 0, FinSize = 0;
				SignUpdate(Ctx, InBuffer, InStartIndex, InSize, ref Upd, 0, ref UpdSize, Params, ProgressFunc, ProgressData);
				Upd = new byte[UpdSize];
				SignUpdate(Ctx, InBuffer, InStartIndex, InSize, ref Upd, 0, ref UpdSize, Params, ProgressFunc, ProgressData);
				SignFinal(Ctx, ref Fin, 0, ref FinSize, Params, ProgressFunc, ProgressData);
				Fin = new byte[FinSize];
				SignFinal(Ctx, ref Fin, 0, ref FinSize, Params, ProgressFunc, ProgressData);
				Join(Upd, UpdSize, Fin, FinSize, ref OutBuffer, OutStartIndex, ref OutSize);
			}
			finally
			{
				ReleaseCryptoContext(ref Ctx);
			}
		}

		/// <summary>
		/// A new provider of the same class with these options; a provider that can be copied
		/// overrides this.
		/// </summary>
		public virtual TElCustomCryptoProvider Clone()
		{
			throw new EElCryptoProviderError("Feature not available");
		}

		/// <summary>
		/// The provider manager this provider is registered with.
		/// </summary>
		protected internal TElCustomCryptoProviderManager FCryptoProviderManager;

		/// <summary>
		/// Whether Obj is a key, object or context that this provider made.
		/// </summary>
		public bool OwnsObject(object Obj)
		{
			return ((Obj is TElCustomCryptoKey) && ((Obj as TElCustomCryptoKey).CryptoProvider == this))
				|| ((Obj is TElCustomCryptoObject) && ((Obj as TElCustomCryptoObject).CryptoProvider == this))
				|| ((Obj is TElCustomCryptoContext) && ((Obj as TElCustomCryptoContext).CryptoProvider == this));
		}

		static void Join(byte[] Upd, int UpdSize, byte[] Fin, int FinSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize)
		{
			if ((OutBuffer == null) || (OutSize < UpdSize + FinSize))
			{
				OutSize = UpdSize + FinSize;
				return;
			}
			SBUtils.__Global.Move(Upd, 0, OutBuffer, OutStartIndex, UpdSize);
			SBUtils.__Global.Move(Fin, 0, OutBuffer, OutStartIndex + UpdSize, FinSize);
			OutSize = UpdSize + FinSize;
		}
	}
}
