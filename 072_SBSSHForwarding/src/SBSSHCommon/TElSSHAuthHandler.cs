using SBSSHKeyStorage;

namespace SBSSHCommon
{
	/// <summary>
	/// What holds a list of auth handlers (an SSH client or server, or a component built on one).
	/// </summary>
	public interface IElSSHAuthHandlerContainer
	{
		void AddAuthHandler(TElSSHAuthHandler Handler);
		void RemoveAuthHandler(TElSSHAuthHandler Handler);
	}

	/// <summary>
	/// The parameters of the key exchange that the transport negotiated: the host-key algorithm
	/// (see TElSSHClass.HostKeyAlgorithmId), the exchange's hash, the ciphers (SSH_EA_ numbers)
	/// and the session identifier.
	/// </summary>
	public class TSSH2Params
	{
		public int ServerHostKeyAlgorithm = -1;
		public int HashAlgorithm;
		public int EncryptionAlgorithmCS, EncryptionAlgorithmSC;
		public int EncCSBlockSize, EncSCBlockSize;
		public byte[] SessionID;
	}

	/// <summary>
	/// A plug-in of the transport for keys it doesn't know itself: the client asks its handlers
	/// about the server's host key and signature, the server about its own key's blob and
	/// signature and about a client's signature. Each method answers "not mine" by default
	/// (-1, null, an empty array or false), and the transport asks the next handler.
	/// </summary>
	public class TElSSHAuthHandler : SBUtils.TSBControlBase
	{
		protected internal TElSSHClass FOwner;

		public TElSSHAuthHandler() : base()
		{
		}

		public TElSSHAuthHandler(IElSSHAuthHandlerContainer Owner) : this()
		{
			Owner?.AddAuthHandler(this);
		}

		protected TSSH2Params GetSSH2Params() => FOwner != null ? FOwner.FSSH2Params : new TSSH2Params();

		/// <summary>Client: the signature algorithm of a KEXDH reply's host key name, or -1.</summary>
		public virtual int GetAlgorithmFromClientKexDHReply(byte[] HostAlg) => -1;

		/// <summary>Client: true when the handler checked the server's signature (result in ErrCode).</summary>
		public virtual bool ValidateServerSignature(int Algorithm, byte[] PubKeyStr, byte[] Signature, byte[] Hash, int HashAlg, ref int ErrCode, ref string ErrMessage) => false;

		/// <summary>The index in Storage of a key for Algorithm, or -1.</summary>
		public virtual int FindKeyByAlgorithm(TElSSHCustomKeyStorage Storage, int Algorithm) => -1;

		/// <summary>The public-key blob of Key, or an empty array.</summary>
		public virtual byte[] GetKeyBlob(TElSSHKey Key) => SBUtils.__Global.EmptyArray();

		/// <summary>The key of a public-key blob, or null.</summary>
		public virtual TElSSHKey KeyBlobToKey(string AlgName, byte[] Blob) => null;

		/// <summary>Server: the hash algorithm its key signs with, or -1.</summary>
		public virtual int HashAlgFromKey(TElSSHKey Key) => -1;

		/// <summary>Server: the signature blob of its key over aHash, or an empty array.</summary>
		public virtual byte[] CalculateServerSignature(TElSSHKey Key, byte[] aHash) => SBUtils.__Global.EmptyArray();

		/// <summary>Server: true when the handler checked a client's signature (result in Valid).</summary>
		public virtual bool ServerValidateClientSignature(byte[] AlgName, byte[] KeyBlob, byte[] Signature, byte[] Hash, ref bool Valid) => false;

		/// <summary>Client: hands a host key the handler checked to the owner's OnKeyValidate.</summary>
		protected void DoKeyValidate(TElSSHKey Key, ref bool Validate) => (FOwner as SBSSHClient.TElSSHClient)?.DoKeyValidate(Key, ref Validate);

		public TElSSHClass Owner => FOwner;
	}
}
