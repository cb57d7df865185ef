/*
 * Keeps an ordered list of crypto providers behind a shared reader/writer lock and picks a
 * provider for a requested operation or algorithm. The constructor registers the built-in, Win32
 * and PKCS11 providers and makes the first enabled built-in one the default. GetSuitableProvider
 * tries the default first, then scans enabled providers in registration order, and throws when
 * nothing matches. The IsOperationSupported, IsAlgorithmSupported, GetAlgorithmProperty and
 * GetAlgorithmClass overloads scan the list only. Queries take WaitToRead, changes take
 * WaitToWrite, and each releases the lock with Done in a finally block.
 */
using System;
using System.Linq;
using SBUtils;
using SBRDN;
using SBSharedResource;
using SBCryptoProv;
using SBCryptoProvBuiltIn;
using SBCryptoProvWin32;
using SBCryptoProvPKCS11;

namespace SBCryptoProvManager
{
    /// <summary>
    /// <para>
    /// <b>This component keeps the list of registered crypto providers.</b><br/> 
    /// </para>
    /// <para>
    /// TElCryptoProviderManager is a special utility component, which allows
    /// the user to register and unregister providers, to get the list of
    /// registered providers and to choose the default one.
    /// TElCryptoProviderManager also handles choosing suitable
    /// crypto provider for different operations, based on the supplied 
    /// parameters.
    /// </para>
    /// </summary>

	public partial class TElCryptoProviderManager : SBCryptoProv.TElCustomCryptoProviderManager 
	{
	
		/// <summary>
		/// Registered providers in registration order, which is also the search order. Indexes from
		/// RegisterCryptoProvider, the indexer, UnregisterCryptoProvider(int) and
		/// SetDefaultCryptoProvider(int) are positions in this list, and they shift down after a
		/// removal.
		/// </summary>
		private System.Collections.ArrayList FProviders;

		//
		// FDefaultProvider - crypto provider that will be used by default.

		private SBSharedResource.TElSharedResource FLock;
		/// <summary>
		/// Provider that GetSuitableProvider tries first. It is set by the first registration, then
		/// by the constructor, SetDefaultCryptoProvider or SetDefaultCryptoProviderType.
		/// </summary>
		SBCryptoProv.TElCustomCryptoProvider FDefaultProvider;

		/// <summary>
		/// On managed disposal this frees the provider list. base.Dispose still runs if freeing
		/// throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			try
			{
				if (Disposing)
				{
					object providers = FProviders;
					SBUtils.__Global.FreeAndNil(ref providers);
					FProviders = providers as  System.Collections.ArrayList;
				}
			}
			finally
			{
				base.Dispose(Disposing);
			}
		}

		/// <summary>
		/// Returns the first enabled TElBuiltInCryptoProvider in registration order, or null if
		/// there is none. The Win32 and PKCS11 getters below work the same way for their own types.
		/// </summary>
		private SBCryptoProv.TElCustomCryptoProvider GetBuiltInCryptoProvider()
		{
			SBCryptoProv.TElCustomCryptoProvider result = null;
			int i;
			FLock.WaitToRead();
			try
			{
				for (i = 0; i <= FProviders.Count - 1; i++)
				{
					if (
						((FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).Enabled) && 
						((FProviders[i] as SBCryptoProv.TElCustomCryptoProvider) is SBCryptoProvBuiltIn.TElBuiltInCryptoProvider)
						)
					{
						result =  FProviders[i] as SBCryptoProv.TElCustomCryptoProvider;
						break;
					}
				}
			}
			finally
			{
				FLock.Done();
			}
			return result;
		}

		private SBCryptoProv.TElCustomCryptoProvider GetWin32CryptoProvider()
		{
			SBCryptoProv.TElCustomCryptoProvider result = null;
			int i;
			FLock.WaitToRead();
			try
			{
				for (i = 0; i <= FProviders.Count - 1; i++)
				{
					if (
						((FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).Enabled) && 
						((FProviders[i] as SBCryptoProv.TElCustomCryptoProvider) is SBCryptoProvWin32.TElWin32CryptoProvider)
						)
					{
						result =  FProviders[i] as SBCryptoProv.TElCustomCryptoProvider;
						break;
					}
				}
			}
			finally
			{
				FLock.Done();
			}
			return result;
		}

		private SBCryptoProv.TElCustomCryptoProvider GetPKCS11CryptoProvider()
		{
			SBCryptoProv.TElCustomCryptoProvider result = null;
			int i;
			FLock.WaitToRead();
			try
			{
				for (i = 0; i <= FProviders.Count - 1; i++)
				{
					if (
						((FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).Enabled) && 
						((FProviders[i] as SBCryptoProv.TElCustomCryptoProvider) is SBCryptoProvPKCS11.TElPKCS11CryptoProvider)
						)
					{
						result =  FProviders[i] as SBCryptoProv.TElCustomCryptoProvider;
						break;
					}
				}
			}
			finally
			{
				FLock.Done();
			}
			return result;
		}

		private SBCryptoProv.TElCustomCryptoProvider GetDefaultCryptoProvider()
		{
			SBCryptoProv.TElCustomCryptoProvider result;
			FLock.WaitToRead();
			try
			{
				result =  FDefaultProvider;
			}
			finally
			{
				FLock.Done();
			}
			return result;
		}

		/// <summary>
		/// Index is not range-checked here. An out-of-range value makes the ArrayList indexer
		/// throw, and the finally block still releases the lock.
		/// </summary>
		private SBCryptoProv.TElCustomCryptoProvider GetCryptoProvider(int Index)
		{
			SBCryptoProv.TElCustomCryptoProvider result;
			FLock.WaitToRead();
			try
			{
				result =  FProviders[Index] as SBCryptoProv.TElCustomCryptoProvider;
			}
			finally
			{
				FLock.Done();
			}
			return result;
		}

		private int GetCount()
		{
			int result;
			FLock.WaitToRead();
			try
			{
				result =  FProviders.Count;
			}
			finally
			{
				FLock.Done();
			}
			return result;
		}

		public TElCryptoProviderManager() : 
			base()
		{
			// The list and the lock must exist before the registrations below, because
			// RegisterCryptoProvider locks and appends.
			FProviders = new System.Collections.ArrayList();
			FLock = new SBSharedResource.TElSharedResource();
			
			// Registration order fixes the search order: built-in, then Win32, then PKCS11. This
			// first call also makes the built-in provider the default, because FDefaultProvider is
			// still null at this point.
			RegisterCryptoProvider(SBCryptoProvBuiltIn.__Global.BuiltInCryptoProvider());
			RegisterCryptoProvider(SBCryptoProvWin32.__Global.Win32CryptoProvider());
			RegisterCryptoProvider(SBCryptoProvPKCS11.__Global.PKCS11CryptoProvider());
			// Prefers the first enabled built-in provider. If it is disabled,
			// BuiltInCryptoProvider returns null and the default chosen during registration stays.
			FDefaultProvider = BuiltInCryptoProvider ?? FDefaultProvider;
		}

		/// <summary>
		/// Returns the index of the new entry. The same instance can be added twice, since no
		/// duplicate check is made. The provider's manager back-reference is pointed at this
		/// manager.
		/// </summary>
		public int RegisterCryptoProvider(SBCryptoProv.TElCustomCryptoProvider Prov)
		{
			int result;
			FLock.WaitToWrite();
			try
			{
				result =  FProviders.Add(Prov);
				Prov.FCryptoProviderManager = this;
				// A provider becomes default here only while there is no default yet; later
				// registrations keep the existing default.
				if (FDefaultProvider == null)
					FDefaultProvider =  Prov;
			}
			finally
			{
				FLock.Done();
			}
			return result;
		}

		// Exceptions: none
		//
		// lists new provider in the list of registered providers

		public void UnregisterCryptoProvider(SBCryptoProv.TElCustomCryptoProvider Prov)
		{
			int i;
			FLock.WaitToWrite();
			try
			{
				// The current default cannot be removed by reference. A provider that is not in
				// the list is ignored without an error.
				if (Prov == DefaultCryptoProvider)
					throw new EElCryptoProviderManagerError("Cannot unregister the default cryptographic provider");
				i = FProviders.IndexOf(Prov);
				if (i >= 0)
					FProviders.RemoveAt(i);
			}
			finally
			{
				FLock.Done();
			}
		}

		/// <summary>
		/// Removes by position without the default-provider check of the reference overload, so the
		/// entry at Index is removed even if it is the default.
		/// </summary>
		public void UnregisterCryptoProvider(int Index)
		{
			FLock.WaitToWrite();
			try
			{
				FProviders.RemoveAt(Index);
			}
			finally
			{
				FLock.Done();
			}
		}

		// Exceptions:
		//
		// EElCryptoProviderManagerError - the provider is the default one.
		//
		// removes provider from the list of registered providers

		public void SetDefaultCryptoProvider(SBCryptoProv.TElCustomCryptoProvider Prov)
		{
			FLock.WaitToWrite();
			try
			{
				// A provider not yet in the list is registered first, so the new default also
				// takes part in the fallback scans.
				int index = FProviders.IndexOf(Prov);
				if (index < 0)
					RegisterCryptoProvider(Prov);
				FDefaultProvider =  Prov;
			}
			finally
			{
				FLock.Done();
			}
		}

		public void SetDefaultCryptoProvider(int Index)
		{
			FLock.WaitToWrite();
			try
			{
				// An out-of-range Index throws from the ArrayList indexer before the assignment,
				// leaving the default unchanged.
				FDefaultProvider =  FProviders[Index] as SBCryptoProv.TElCustomCryptoProvider;
			}
			finally
			{
				FLock.Done();
			}
		}
		
		public void SetDefaultCryptoProviderType(SBCryptoProv.TElCustomCryptoProvider.MetaClass Value)
		{
			// Returns at once when the current default already has the requested metaclass, so
			// nothing is searched or created.
			if (FDefaultProvider.GetMetaClass() == Value)
				return;
			FLock.WaitToWrite();
			try
			{
				bool found = false;
				int i;
				// Picks the first registered provider whose GetMetaClass equals Value, whether it
				// is enabled or not.
				for (i = 0; i <= FProviders.Count - 1; i++)
				{
					if ((FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).GetMetaClass() == Value)
					{
						FDefaultProvider =  FProviders[i] as SBCryptoProv.TElCustomCryptoProvider;
						found = true;
						break;
					}
				}
				if (!found)
				{
					SBCryptoProv.TElCustomCryptoProvider prov;
					// No provider of that class is registered yet. A temporary instance is created
					// from the metaclass only to obtain its default instance and is then freed.
					// That default instance is registered and becomes the default.
					SBCryptoProv.TElCustomCryptoProvider dummy =  (SBCryptoProv.TElCustomCryptoProvider)Value.@new();
					try
					{
						prov =  dummy.GetDefaultInstance();
					}
					finally
					{
						object dummyObj = dummy;
						SBUtils.__Global.FreeAndNil(ref dummyObj);
						dummy = dummyObj as  SBCryptoProv.TElCustomCryptoProvider;
					}
					i =  RegisterCryptoProvider(prov);
					// Reads back the entry at the index RegisterCryptoProvider just returned,
					// which is the newly appended provider.
					FDefaultProvider =  FProviders[i] as SBCryptoProv.TElCustomCryptoProvider;
				}
			}
			finally
			{
				FLock.Done();
			}
		}

		// Exceptions:
		//
		// EElCryptoProviderManagerError - Operation isn't supported by any of loaded providers.
		//
		// returns highest priorited supported provider

		public override SBCryptoProv.TElCustomCryptoProvider GetSuitableProvider(
			int Operation, int Algorithm, int Mode, 
			SBCryptoProv.TElCustomCryptoKey Key, TElRelativeDistinguishedName Params)
		{
			SBCryptoProv.TElCustomCryptoProvider result = null;
			int i;
			FLock.WaitToRead();
			try
			{
				// The default is tested without checking its Enabled flag; only the fallback scan
				// skips disabled providers.
				if (FDefaultProvider.IsOperationSupported(Operation, Algorithm, Mode, Key, Params))
					result =  FDefaultProvider;
				else
				{
					for (i = 0; i <= FProviders.Count - 1; i++)
					{
						if (
							((FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).Enabled) && 
							(FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).IsOperationSupported(Operation, Algorithm, Mode, Key, Params)
							)
						{
							result =  FProviders[i] as SBCryptoProv.TElCustomCryptoProvider;
							break;
						}
					}
				}
			}
			finally
			{
				FLock.Done();
			}
			// Checked after the lock is released. Null here means neither the default nor any
			// enabled provider supports the request.
			if (result == null)
				throw new EElCryptoProviderManagerError("Unsupported cryptographic operation. " + 
				"Operation: " + Operation.ToString() + ", " + 
				"Algorithm: " + Algorithm.ToString() + ", " + 
				"Mode: " + Mode.ToString() + ".");
			return result;
		}

		// Exceptions:
		//
		// EElCryptoProviderManagerError - Operation isn't supported by any of loaded providers.
		//
		// returns highest priorited supported provider

		public override SBCryptoProv.TElCustomCryptoProvider GetSuitableProvider(
			int Operation, byte[] AlgOID, byte[] AlgParams, 
			int Mode, SBCryptoProv.TElCustomCryptoKey Key, TElRelativeDistinguishedName Params)
		{
			SBCryptoProv.TElCustomCryptoProvider result = null;
			int i;
			FLock.WaitToRead();
			try
			{
				// Same selection as the integer overload, with the algorithm given as an OID plus
				// encoded parameters. The error message shows the OID as text and the parameters
				// through BinaryToString.
				if (FDefaultProvider.IsOperationSupported(Operation, AlgOID, AlgParams, Mode, Key, Params))
					result =  FDefaultProvider;
				else
				{
					for (i = 0; i <= FProviders.Count - 1; i++)
					{
						if (
							((FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).Enabled) && 
							(FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).IsOperationSupported(
							Operation, AlgOID, AlgParams, Mode, Key, Params)
							)
						{
							result =  FProviders[i] as SBCryptoProv.TElCustomCryptoProvider;
							break;
						}
					}
				}
			}
			finally
			{
				FLock.Done();
			}
			if (result == null)
				throw new EElCryptoProviderManagerError("Unsupported cryptographic operation. " + 
				"Operation: " + Operation.ToString() + ", " + 
				"Algorithm: " + SBStrUtils.__Global.OIDToStr(AlgOID) + ", " + 
				"Params: " + SBUtils.__Global.BinaryToString(AlgParams) + ", " +
				"Mode: " + Mode.ToString() + ".");
			return result;
		}

		public override SBCryptoProv.TElCustomCryptoProvider GetSuitableProvider(
			int Algorithm, int Mode)
		{
			SBCryptoProv.TElCustomCryptoProvider result = null;
			int i;
			FLock.WaitToRead();
			try
			{
				// Algorithm-only lookup: it asks IsAlgorithmSupported instead of
				// IsOperationSupported, and its error message reports the operation as 0.
				if (FDefaultProvider.IsAlgorithmSupported(Algorithm, Mode))
					result =  FDefaultProvider;
				else
				{
					for (i = 0; i <= FProviders.Count - 1; i++)
					{
						if (
							((FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).Enabled) && 
							(FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).IsAlgorithmSupported(Algorithm, Mode)
							)
						{
							result =  FProviders[i] as SBCryptoProv.TElCustomCryptoProvider;
							break;
						}
					}
				}
			}
			finally
			{
				FLock.Done();
			}
			if (result == null)
				throw new EElCryptoProviderManagerError("Unsupported cryptographic operation. " + 
				"Operation: " + "0" + ", " + 
				"Algorithm: " + Algorithm.ToString() + ", " + 
				"Mode: " + Mode.ToString() + ".");
			return result;
		}

		// Exceptions:
		//
		// EElCryptoProviderManagerError - Operation isn't supported by any of loaded providers.
		//
		// returns highest priorited supported provider

		public override SBCryptoProv.TElCustomCryptoProvider GetSuitableProvider(
			byte[] AlgOID, byte[] AlgParams, int Mode)
		{
			SBCryptoProv.TElCustomCryptoProvider result = null;
			int i;
			FLock.WaitToRead();
			try
			{
				// OID form of the algorithm-only lookup, with the same default-first order and the
				// same error.
				if (FDefaultProvider.IsAlgorithmSupported(AlgOID, AlgParams, Mode))
					result =  FDefaultProvider;
				else
				{
					for (i = 0; i <= FProviders.Count - 1; i++)
					{
						if (
							((FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).Enabled) && 
							(FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).IsAlgorithmSupported(AlgOID, AlgParams, Mode)
							)
						{
							result =  FProviders[i] as SBCryptoProv.TElCustomCryptoProvider;
							break;
						}
					}
				}
			}
			finally
			{
				FLock.Done();
			}
			if (result == null)
				throw new EElCryptoProviderManagerError("Unsupported cryptographic operation. " + 
				"Operation: " + "0" + ", " + 
				"Algorithm: " + SBStrUtils.__Global.OIDToStr(AlgOID) + ", " + 
				"Params: " + SBUtils.__Global.BinaryToString(AlgParams) + ", " +
				"Mode: " + Mode.ToString() + ".");
			return result;
		}

		// Exceptions: none
		//
		// returns true if there's any provider that supports requested
		// query

		public override bool IsOperationSupported(
			int Operation, int Algorithm, int Mode, 
			SBCryptoProv.TElCustomCryptoKey Key, TElRelativeDistinguishedName Params)
		{
			bool result = false;
			int i;
			FLock.WaitToRead();
			try
			{
				// The default gets no priority here. The result is true at the first enabled
				// provider that supports the request, and false for an empty list or no match.
				for (i = 0; i <= FProviders.Count - 1; i++)
				{
					if (
						((FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).Enabled) && 
						(FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).IsOperationSupported(Operation, Algorithm, Mode, Key, Params)
						)
					{
						result =  true;
						break;
					}
				}
			}
			finally
			{
				FLock.Done();
			}
			return result;
		}

		// Exceptions: none
		//
		// returns true if there's any provider that supports requested
		// query

		public override bool IsOperationSupported(
			int Operation, byte[] AlgOID, byte[] AlgParams, 
			int Mode, SBCryptoProv.TElCustomCryptoKey Key, TElRelativeDistinguishedName Params)
		{
			bool result = false;
			int i;
			FLock.WaitToRead();
			try
			{
				// Same scan as the integer overload above, with the algorithm given as an OID and
				// parameters.
				for (i = 0; i <= FProviders.Count - 1; i++)
				{
					if (
						((FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).Enabled) && 
						(FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).IsOperationSupported(Operation, AlgOID, AlgParams, Mode, Key, Params)
						)
					{
						result =  true;
						break;
					}
				}
			}
			finally
			{
				FLock.Done();
			}
			return result;
		}

		// Exceptions: none
		//
		// returns true if there's any provider that supports requested
		// query

		public override bool IsAlgorithmSupported(int Algorithm, int Mode)
		{
			bool result = false;
			int i;
			FLock.WaitToRead();
			try
			{
				// Algorithm-only scan over enabled providers; true at the first match.
				for (i = 0; i <= FProviders.Count - 1; i++)
				{
					if (
						((FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).Enabled) && 
						(FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).IsAlgorithmSupported(Algorithm, Mode)
						)
					{
						result =  true;
						break;
					}
				}
			}
			finally
			{
				FLock.Done();
			}
			return result;
		}

		// Exceptions: none
		//
		// returns true if there's any provider that supports requested
		// query

		public override bool IsAlgorithmSupported(byte[] AlgOID, byte[] AlgParams, int Mode)
		{
			bool result = false;
			int i;
			FLock.WaitToRead();
			try
			{
				// OID form of the algorithm-only scan.
				for (i = 0; i <= FProviders.Count - 1; i++)
				{
					if (
						((FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).Enabled) && 
						(FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).IsAlgorithmSupported(AlgOID, AlgParams, Mode)
						)
					{
						result =  true;
						break;
					}
				}
			}
			finally
			{
				FLock.Done();
			}
			return result;
		}

		//
		// returns property requested

		public override byte[] GetAlgorithmProperty(int Algorithm, int Mode, byte[] PropID)
		{
			byte[] result = SBUtils.__Global.EmptyBuffer;
			int i;
			FLock.WaitToRead();
			try
			{
				// Takes the property from the first enabled provider that supports the algorithm,
				// in registration order, without preferring the default. EmptyBuffer is returned
				// when no provider matches.
				for (i = 0; i <= FProviders.Count - 1; i++)
				{
					if (
						((FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).Enabled) && 
						(FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).IsAlgorithmSupported(Algorithm, Mode)
						)
					{
						result =  (FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).GetAlgorithmProperty(Algorithm, Mode, PropID);
						break;
					}
				}
			}
			finally
			{
				FLock.Done();
			}
			return result;
		}

		//
		// returns property requested

		public override byte[] GetAlgorithmProperty(byte[] AlgOID, byte[] AlgParams, int Mode, byte[] PropID)
		{
			byte[] result = SBUtils.__Global.EmptyBuffer;
			int i;
			FLock.WaitToRead();
			try
			{
				// OID form of the same scan; it also returns EmptyBuffer when no enabled provider
				// supports the algorithm.
				for (i = 0; i <= FProviders.Count - 1; i++)
				{
					if (
						((FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).Enabled) && 
						(FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).IsAlgorithmSupported(AlgOID, AlgParams, Mode)
						)
					{
						result =  (FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).GetAlgorithmProperty(AlgOID, AlgParams, Mode, PropID);
						break;
					}
				}
			}
			finally
			{
				FLock.Done();
			}
			return result;
		}

		//
		// Returns algorithm classification enumerated as ALG_CLASS_XXX constants

		public override int GetAlgorithmClass(int Algorithm)
		{
			int result = 0;
			int i;
			FLock.WaitToRead();
			try
			{
				// Support is tested with mode 0, and the class comes from the first enabled
				// provider that passes. The result is 0 when none does.
				for (i = 0; i <= FProviders.Count - 1; i++)
				{
					if (
						((FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).Enabled) && 
						(FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).IsAlgorithmSupported(Algorithm, 0)
						)
					{
						result =  (FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).GetAlgorithmClass(Algorithm);
						break;
					}
				}
			}
			finally
			{
				FLock.Done();
			}
			return result;
		}

		//
		// Returns algorithm classification enumerated as ALG_CLASS_XXX constants

		public override int GetAlgorithmClass(byte[] AlgOID, byte[] AlgParams)
		{
			int result = 0;
			int i;
			FLock.WaitToRead();
			try
			{
				// OID form: the same mode 0 test, and the same 0 result when nothing matches.
				for (i = 0; i <= FProviders.Count - 1; i++)
				{
					if (
						((FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).Enabled) && 
						(FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).IsAlgorithmSupported(AlgOID, AlgParams, 0)
						)
					{
						result =  (FProviders[i] as SBCryptoProv.TElCustomCryptoProvider).GetAlgorithmClass(AlgOID, AlgParams);
						break;
					}
				}
			}
			finally
			{
				FLock.Done();
			}
			return result;
		}

		/// <summary>
		/// The first enabled instance of TElBuiltInCryptoProvider.
		/// </summary>
		public SBCryptoProv.TElCustomCryptoProvider BuiltInCryptoProvider
		{
			get { return GetBuiltInCryptoProvider(); }
		}

		/// <summary>
		/// The first enabled instance of TElWin32CryptoProvider.
		/// </summary>
		public SBCryptoProv.TElCustomCryptoProvider Win32CryptoProvider
		{
			get { return GetWin32CryptoProvider(); }
		}

		/// <summary>
		/// The first enabled instance of TElPKCS11CryptoProvider.
		/// </summary>
		public SBCryptoProv.TElCustomCryptoProvider PKCS11CryptoProvider
		{
			get { return GetPKCS11CryptoProvider(); }
		}

		/// <summary>
		/// Returns the registered crypto provider instance at the given index.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("CryptoProviders")]
		public SBCryptoProv.TElCustomCryptoProvider this[int Index]
		{
			// Delegates to GetCryptoProvider, so reading takes the read lock and an out-of-range
			// Index throws.
			get { return GetCryptoProvider(Index); }
		}

		/// <summary>
		/// Returns the number of the registered crypto provider instances.
		/// </summary>
		public int Count
		{
			get { return GetCount(); }
		}

		/// <summary>
		/// Returns the default crypto provider instance.
		///	</summary>
		/// <remarks>
		/// The default crypto provider is tried first when a suitable
		/// provider is looked for.
		/// </remarks>
		public SBCryptoProv.TElCustomCryptoProvider DefaultCryptoProvider
		{
			get { return GetDefaultCryptoProvider(); }
		}
	}
}
