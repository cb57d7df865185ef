using System;
using SBUtils;
using SBStringList;

namespace SBDCSec
{
	/// <summary>
	/// Signs the hash of a client's request messages; the server's request signature handler of
	/// the same name (GetName) checks it. SigParams receives "name=value" lines sent with the
	/// signature.
	/// </summary>
	public class TElDCClientRequestSignatureHandler : TSBDisposableBase
	{
		public virtual byte[] SignHash(byte[] Hash, TElDCParameters Pars, TElStringList SigParams)
		{
			throw new EElDCSigningError("Unsupported operation");
		}

		public virtual String GetName()
		{
			throw new EElDCSigningError("Unsupported operation");
		}
	}
}
