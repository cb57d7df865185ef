/*
 * Holds one crypto provider reference for each of four roles: public-key operations, symmetric
 * ciphers, hash functions and random number generation. Each role has a private field, a private
 * getter and setter, and a public property that forwards to that pair. The setters accept any
 * value, including null, and do no validation, notification or ownership transfer; the stored
 * reference is simply replaced.
 */
using System.ComponentModel;
using System.Runtime;
using System.Runtime.InteropServices;
using SBUtils;
using SBCustomCertStorage;
using SBCryptoProv;

namespace SBCryptoProvManager
{
  [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
  public partial class TElCryptoProviderManager
  {
	/// <summary>
	/// Backing field for PublicKeyCryptoProvider, read by GetPublicKeyCryptoProvider and written by
	/// SetPublicKeyCryptoProvider.
	/// </summary>
	private TElCustomCryptoProvider FPublicKeyCryptoProvider;
	private TElCustomCryptoProvider FSymmetricKeyCryptoProvider;
	private TElCustomCryptoProvider FHashFunctionCryptoProvider;
	private TElCustomCryptoProvider FRandomizerCryptoProvider;

	
	private void SetPublicKeyCryptoProvider(TElCustomCryptoProvider Value)
	{
		// The inequality test only skips storing a value that compares equal to the current one,
		// so after the call the field holds Value either way; the three setters below follow the
		// same pattern.
		if (Value != FPublicKeyCryptoProvider) FPublicKeyCryptoProvider = Value;
	}

	
	private void SetSymmetricKeyCryptoProvider(TElCustomCryptoProvider Value)
	{
		if (Value != FSymmetricKeyCryptoProvider) FSymmetricKeyCryptoProvider = Value;
	}

	
	private void SetHashFunctionCryptoProvider(TElCustomCryptoProvider Value)
	{
		if (Value != FHashFunctionCryptoProvider) FHashFunctionCryptoProvider = Value;
	}

	
	private void SetRandomizerCryptoProvider(TElCustomCryptoProvider Value)
	{
		if (Value != FRandomizerCryptoProvider) FRandomizerCryptoProvider = Value;
	}
	
	private TElCustomCryptoProvider GetPublicKeyCryptoProvider()
	{
        return FPublicKeyCryptoProvider;
	}
	
	private TElCustomCryptoProvider GetSymmetricKeyCryptoProvider()
	{
        return FSymmetricKeyCryptoProvider;
	}
	
	private TElCustomCryptoProvider GetHashFunctionCryptoProvider()
	{
        return FHashFunctionCryptoProvider;
	}
	
	private TElCustomCryptoProvider GetRandomizerCryptoProvider()
	{
        return FRandomizerCryptoProvider;
	}
	
	/// <summary>
	/// Both accessors go through the private Get and Set methods, so logic added to those methods
	/// applies to every caller of the property; the other three properties are built the same way.
	/// </summary>
	public TElCustomCryptoProvider PublicKeyCryptoProvider
	{
		get
        {
                return GetPublicKeyCryptoProvider();
        }

		set
        {
                SetPublicKeyCryptoProvider(value);
        }

	}
	

	public TElCustomCryptoProvider SymmetricKeyCryptoProvider
	{
		get
        {
                return GetSymmetricKeyCryptoProvider();
        }

		set
        {
                SetSymmetricKeyCryptoProvider(value);
        }

	}
	

	public TElCustomCryptoProvider HashFunctionCryptoProvider
	{
		get
        {
                return GetHashFunctionCryptoProvider();
        }

		set
        {
                SetHashFunctionCryptoProvider(value);
        }

	}
	

	public TElCustomCryptoProvider RandomizerCryptoProvider
	{
		get
        {
                return GetRandomizerCryptoProvider();
        }

		set
        {
                SetRandomizerCryptoProvider(value);
        }

	}
	}
}
