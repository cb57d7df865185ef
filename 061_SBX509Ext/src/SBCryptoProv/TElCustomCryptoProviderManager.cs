using System.Runtime.InteropServices;
using SBUtils;
using SBRDN;

namespace SBCryptoProv
{
	/// <summary>
	/// The base of crypto provider managers: the component that chooses, among the providers it
	/// knows, the one that performs a given algorithm or operation.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract class TElCustomCryptoProviderManager : TSBComponentBase
	{
		public TElCustomCryptoProviderManager() : base()
		{
		}

		public abstract TElCustomCryptoProvider GetSuitableProvider(int Operation, int Algorithm, int Mode, TElCustomCryptoKey Key, TElRelativeDistinguishedName Params);
		public abstract TElCustomCryptoProvider GetSuitableProvider(int Operation, byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key, TElRelativeDistinguishedName Params);
		public abstract TElCustomCryptoProvider GetSuitableProvider(int Algorithm, int Mode);
		public abstract TElCustomCryptoProvider GetSuitableProvider(byte[] AlgOID, byte[] AlgParams, int Mode);
		public abstract bool IsOperationSupported(int Operation, int Algorithm, int Mode, TElCustomCryptoKey Key, TElRelativeDistinguishedName Params);
		public abstract bool IsOperationSupported(int Operation, byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key, TElRelativeDistinguishedName Params);
		public abstract bool IsAlgorithmSupported(int Algorithm, int Mode);
		public abstract bool IsAlgorithmSupported(byte[] AlgOID, byte[] AlgParams, int Mode);
		public abstract byte[] GetAlgorithmProperty(int Algorithm, int Mode, byte[] PropID);
		public abstract byte[] GetAlgorithmProperty(byte[] AlgOID, byte[] AlgParams, int Mode, byte[] PropID);
		public abstract int GetAlgorithmClass(int Algorithm);
		public abstract int GetAlgorithmClass(byte[] AlgOID, byte[] AlgParams);
	}
}
