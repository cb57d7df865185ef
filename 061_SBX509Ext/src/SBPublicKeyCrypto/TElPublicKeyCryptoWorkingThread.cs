using System;
using System.IO;
using SBThreading;

namespace SBPublicKeyCrypto
{
	/// <summary>
	/// Worker of the Begin/End operations of TElPublicKeyCrypto: runs the owner's Internal*
	/// method for Operation on the spooled buffer or on the streams, keeps the outcome, and
	/// hands it back through the owner's OnThreadTerminate.
	/// </summary>
	public class TElPublicKeyCryptoWorkingThread : TElThread
	{
		protected internal TElPublicKeyCrypto FOwner;

		public TSBPublicKeyOperation Operation;
		public bool StreamInput;
		public Stream InStream;
		public Stream OutStream;
		public Stream SigStream;
		public int Count;
		public int SigCount;
		public bool Success;
		public string ErrorMessage = "";
		public TSBPublicKeyVerificationResult VerificationResult = TSBPublicKeyVerificationResult.pkvrFailure;
		public SBUtils.TSBProgressFunc ProgressHandler;

		public TElPublicKeyCryptoWorkingThread(TElPublicKeyCrypto Owner) : base(true)
		{
			FOwner = Owner;
		}

		protected override void Execute()
		{
			try
			{
				switch (Operation)
				{
					case TSBPublicKeyOperation.pkoEncrypt:
						if (StreamInput) FOwner.InternalEncrypt(InStream, OutStream, Count); else FOwner.InternalEncrypt();
						break;
					case TSBPublicKeyOperation.pkoDecrypt:
						if (StreamInput) FOwner.InternalDecrypt(InStream, OutStream, Count); else FOwner.InternalDecrypt();
						break;
					case TSBPublicKeyOperation.pkoSign:
						if (StreamInput) FOwner.InternalSign(InStream, OutStream, Count); else FOwner.InternalSign();
						break;
					case TSBPublicKeyOperation.pkoSignDetached:
						if (StreamInput) FOwner.InternalSignDetached(InStream, OutStream, Count); else FOwner.InternalSignDetached();
						break;
					case TSBPublicKeyOperation.pkoVerify:
						VerificationResult = StreamInput ? FOwner.InternalVerify(InStream, OutStream, Count) : FOwner.InternalVerify();
						break;
					case TSBPublicKeyOperation.pkoVerifyDetached:
						VerificationResult = StreamInput ? FOwner.InternalVerifyDetached(InStream, SigStream, Count, SigCount) : FOwner.InternalVerifyDetached();
						break;
				}
				Success = true;
			}
			catch (Exception E)
			{
				Success = false;
				ErrorMessage = E.Message;
			}
			finally
			{
				FOwner.OnThreadTerminate(this);
			}
		}
	}
}
