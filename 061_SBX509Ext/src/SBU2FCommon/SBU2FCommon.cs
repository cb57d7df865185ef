/*
 * Supports U2F registration and authentication data: a family of error types, a user store whose
 * users carry lists of registered keys, containers for request data, and a small byte-trimming
 * helper. TElU2FUsers owns a TElSharedResource in FAccess. User and key-list methods take its read
 * or write lock around their work whenever their FOwner is set, and skip locking when it is null.
 * Users are created either through DoCreateNewUser or TElU2FUser.MetaClass.AddUser, and both set
 * the user's FOwner before the user is stored. TElU2FUser.GetData and SetData turn a user and its
 * keys into one flat byte buffer and back, using the same field order in both directions.
 */
#pragma warning disable 1591
#pragma warning disable 0169
#pragma warning disable 0219
#pragma warning disable 0414

namespace SBU2FCommon
{
	using System;
	using SBUtils;
	using SBX509;
	using SBCustomCertStorage;
	using SBCryptoProv;
	using SBRDN;
	using System.Collections;
	using SBMath;
    using SBPKCS11Base;
	using System.Runtime.CompilerServices;
	
	public class Unit : __Global 
	{
		
	}
	
	
	/// <summary>
	/// Base of the U2F error types. Every constructor only forwards its arguments to the matching
	/// ESecureBlackboxError constructor, so message formatting and error-code handling come
	/// entirely from that base.
	/// </summary>
	public class EElU2FError : SBUtils.ESecureBlackboxError 
	{
		public EElU2FError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
			
		}
		
		public EElU2FError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
			
		}
		
		public EElU2FError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
			
		}
		
		public EElU2FError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
			
		}
		
		public EElU2FError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
			
		}
		
		public EElU2FError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
			
		}
		
		public EElU2FError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
			
		}
		
		public EElU2FError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
			
		}
		
		public EElU2FError(int AErrorCode, string AMessage, System.Exception InnerException) : base(AErrorCode, AMessage, InnerException)
		{
			
		}
		
		public EElU2FError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
		{
			
		}
		
		public EElU2FError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
			
		}
		
		public EElU2FError(string AMessage) : base(AMessage)
		{
			
		}
	}
	
	
	/// <summary>
	/// Derives from EElU2FError without adding state, so handlers that catch EElU2FError also catch
	/// it. The constructors mirror the base set one for one.
	/// </summary>
	public class EElU2FProtocolError : EElU2FError 
	{
		public EElU2FProtocolError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FProtocolError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FProtocolError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FProtocolError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
			
		}
		
		public EElU2FProtocolError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
			
		}
		
		public EElU2FProtocolError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
			
		}
		
		public EElU2FProtocolError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
			
		}
		
		public EElU2FProtocolError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
			
		}
		
		public EElU2FProtocolError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FProtocolError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FProtocolError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FProtocolError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FProtocolError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
			
		}
		
		public EElU2FProtocolError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
			
		}
		
		public EElU2FProtocolError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
			
		}
		
		public EElU2FProtocolError(int AErrorCode, string AMessage, System.Exception InnerException) : base(AErrorCode, AMessage, InnerException)
		{
			
		}
		
		public EElU2FProtocolError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
		{
			
		}
		
		public EElU2FProtocolError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
			
		}
		
		public EElU2FProtocolError(string AMessage) : base(AMessage)
		{
			
		}
	}
	
	
	/// <summary>
	/// Another EElU2FError subclass with the same forwarding constructors. It differs from its
	/// siblings only in type, which lets callers catch it separately.
	/// </summary>
	public class EElU2FJSAPIError : EElU2FError 
	{
		public EElU2FJSAPIError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FJSAPIError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FJSAPIError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FJSAPIError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
			
		}
		
		public EElU2FJSAPIError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
			
		}
		
		public EElU2FJSAPIError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
			
		}
		
		public EElU2FJSAPIError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
			
		}
		
		public EElU2FJSAPIError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
			
		}
		
		public EElU2FJSAPIError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FJSAPIError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FJSAPIError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FJSAPIError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
			
		}
		
		public EElU2FJSAPIError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
			
		}
		
		public EElU2FJSAPIError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
			
		}
		
		public EElU2FJSAPIError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
			
		}
		
		public EElU2FJSAPIError(int AErrorCode, string AMessage, System.Exception InnerException) : base(AErrorCode, AMessage, InnerException)
		{
			
		}
		
		public EElU2FJSAPIError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
		{
			
		}
		
		public EElU2FJSAPIError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
			
		}
		
		public EElU2FJSAPIError(string AMessage) : base(AMessage)
		{
			
		}
	}
	
	
	/// <summary>
	/// User collection whose FAccess lock is shared with every user and key list that holds this
	/// collection as FOwner. The lock is created in the constructor and freed in Destroy, so no
	/// such object may lock after Destroy.
	/// </summary>
	public class TElU2FUsers : SBUsers.TElUsers 
	{
		protected internal SBSharedResource.TElSharedResource FAccess;
		
		/// <summary>
		/// Called by the base collection when it needs a fresh user. The user starts with an empty
		/// name and is tied to this collection, so its GetData and SetData take FAccess.
		/// </summary>
		protected internal override SBUsers.TElCustomUser DoCreateNewUser()
		{
			SBUsers.TElCustomUser Result;
			Result = new TElU2FUser("");
			(Result as TElU2FUser).FOwner = this;
			return Result;
		}
		
		/// <summary>
		/// Returns the user at Index only if it is a TElU2FUser. Any other user class stored in the
		/// base collection raises EElUserStorageError 141324 rather than returning null.
		/// </summary>
		protected internal TElU2FUser GetU2FUsers(int Index)
		{
			SBUsers.TElCustomUser t1;
			TElU2FUser Result = default(TElU2FUser);
			t1 = get_Users(Index);
			if (t1 is TElU2FUser)
			{
				Result = t1 as TElU2FUser;
			}
			else
			{
				throw new SBUsers.EElUserStorageError(141324, "Invalid user class");
			}
			return Result;
		}
		
		public TElU2FUsers(SBUtils.TSBComponentBase AOwner) : base(AOwner)
		{
			FAccess = new SBSharedResource.TElSharedResource();
		}
		
		public override void Destroy()
		{
			// FreeAndNil takes an object reference by ref, so the field goes through a temporary
			// and is written back, leaving it null.
			object tmp = FAccess;
			SBUtils.__Global.FreeAndNil(ref tmp);
			FAccess = ((SBSharedResource.TElSharedResource)(tmp));
			base.Destroy();
		}
		
		/// <summary>
		/// Delegates to the shared MetaClass instance, which builds the user, links it to this
		/// collection and sets its password before adding it.
		/// </summary>
		public void AddU2FUser(string UserName, string Password)
		{
			TElU2FUser.MetaClass.Instance.AddUser(this, UserName, Password);
		}
		
		/// <summary>
		/// Returns null both when no user has this name and when the match is not a TElU2FUser, so
		/// callers cannot tell those two cases apart.
		/// </summary>
		public TElU2FUser FindU2FUser(string UserName)
		{
			SBUsers.TElCustomUser t1;
			TElU2FUser Result = default(TElU2FUser);
			t1 = FindUser(UserName);
			if (t1 is TElU2FUser)
			{
				Result = t1 as TElU2FUser;
			}
			else
			{
				Result = null;
			}
			return Result;
		}
		
		/// <summary>
		/// Indexer published under the name U2FUsers. It goes through GetU2FUsers, so a non-U2F
		/// entry throws instead of returning null.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("U2FUsers")]
		public TElU2FUser this[int Index]
		{
			get
			{
				TElU2FUsers t1 = this;
				return t1.GetU2FUsers(Index);
			}
		}
	}
	
	
	/// <summary>
	/// One registered authenticator key. A new key has an empty handle and public key, a counter of
	/// zero, no transports and version U2F_V2. The setters store the given arrays as they are,
	/// without copying.
	/// </summary>
	public class TElU2FUserKey : SBUtils.TSBDisposableBase 
	{
		protected internal byte[] FKeyHandle;
		protected internal byte[] FPublicKey;
		protected internal string FVersion;
		protected internal uint FCounter;
		protected internal short FTransports;
		
		public TElU2FUserKey()
		{
			FKeyHandle = SBUtils.__Global.EmptyArray();
			FPublicKey = SBUtils.__Global.EmptyArray();
			FCounter = 0;
			FVersion = "U2F_V2";
			FTransports = 0;
		}
		
		public override void Destroy()
		{
			SBUtils.__Global.ReleaseArray(ref FKeyHandle);
			SBUtils.__Global.ReleaseArray(ref FPublicKey);
			SBUtils.__Global.ReleaseString(ref FVersion);
			base.Destroy();
		}
		
		public byte[] KeyHandle
		{
			get
			{
				return FKeyHandle;
			}
			set
			{
				FKeyHandle = value;
			}
		}
		
		public byte[] PublicKey
		{
			get
			{
				return FPublicKey;
			}
			set
			{
				FPublicKey = value;
			}
		}
		
		public uint Counter
		{
			get
			{
				return FCounter;
			}
			set
			{
				FCounter = value;
			}
		}
		
		public string Version
		{
			get
			{
				return FVersion;
			}
			set
			{
				FVersion = value;
			}
		}
		
		public short Transports
		{
			get
			{
				return FTransports;
			}
			set
			{
				FTransports = value;
			}
		}
	}
	
	
	/// <summary>
	/// Ordered list of keys that it owns: Clear and Destroy free every key it holds. When FOwner is
	/// set, reads take the owner's read lock and changes take its write lock; with a null owner no
	/// locking happens.
	/// </summary>
	public class TElU2FUserKeys : SBUtils.TSBDisposableBase 
	{
		protected internal System.Collections.ArrayList FKeys;
		protected internal TElU2FUsers FOwner;
		
		/// <summary>
		/// Indexed access under the read lock. An index outside 0..Count-1 surfaces as the
		/// ArrayList's ArgumentOutOfRangeException, and the finally block still releases the lock.
		/// </summary>
		protected internal TElU2FUserKey GetKey(int index)
		{
			if (FOwner != null)
			{
				FOwner.FAccess.WaitToRead();
			}
			try
			{
				return (FKeys[index] as TElU2FUserKey);
			}
			finally
			{
				if (FOwner != null)
				{
					FOwner.FAccess.Done();
				}
			}
		}
		
		/// <summary>
		/// Reads Count without taking the lock, so a concurrent writer can change it between this
		/// call and a following indexed read.
		/// </summary>
		protected internal int GetCount()
		{
			return FKeys.Count;
		}
		
		public TElU2FUserKeys(TElU2FUsers Owner)
		{
			FOwner = Owner;
			FKeys = new System.Collections.ArrayList();
		}
		
		/// <summary>
		/// Clear runs first so each key is freed while the list still exists. Then the list itself
		/// is released and the owner link is dropped.
		/// </summary>
		public override void Destroy()
		{
			this.Clear();
			object tmp = FKeys;
			SBUtils.__Global.FreeAndNil(ref tmp);
			FKeys = ((System.Collections.ArrayList)(tmp));
			FOwner = null;
			base.Destroy();
		}
		
		/// <summary>
		/// Frees every key and then empties the list, all under one write lock, so readers never
		/// see freed keys still in the list. With no keys, stop2 is -1 and the loop body is
		/// skipped.
		/// </summary>
		public void Clear()
		{
			TElU2FUserKey Key;
			int I;
			if (FOwner != null)
			{
				FOwner.FAccess.WaitToWrite();
			}
			try
			{
				I = 0;
				int stop2 = (FKeys.Count - 1);
				if (stop2 >= I)
					do
					{
						Key = FKeys[I] as TElU2FUserKey;
						object tmp = Key;
						SBUtils.__Global.FreeAndNil(ref tmp);
						Key = ((TElU2FUserKey)(tmp));
						I++;
					}
					while (I != stop2 + 1);
				FKeys.Clear();
			}
			finally
			{
				if (FOwner != null)
				{
					FOwner.FAccess.Done();
				}
			}
		}
		
		/// <summary>
		/// The key is built outside the lock, and only the list append is locked. The caller fills
		/// in the fields afterwards, so readers can see the empty key until then.
		/// </summary>
		public TElU2FUserKey Add()
		{
			TElU2FUserKey Result;
			Result = new TElU2FUserKey();
			if (FOwner != null)
			{
				FOwner.FAccess.WaitToWrite();
			}
			try
			{
				FKeys.Add(Result);
			}
			finally
			{
				if (FOwner != null)
				{
					FOwner.FAccess.Done();
				}
			}
			return Result;
		}
		
		/// <summary>
		/// Shortcut that registers the key with version U2F_V2.
		/// </summary>
		public TElU2FUserKey Add(byte[] KeyHandle, byte[] PublicKey, int Counter)
		{
			TElU2FUserKeys t1 = this;
			return t1.Add(KeyHandle, PublicKey, Counter, "U2F_V2");
		}
		
		/// <summary>
		/// Appends first and then fills the fields inside the same write lock. Non-empty arrays are
		/// cloned, so later changes to the caller's arrays do not reach the key; null or empty ones
		/// leave the key's empty arrays. Counter is cast to uint, so in the default unchecked
		/// context -1 becomes 4294967295.
		/// </summary>
		public TElU2FUserKey Add(byte[] KeyHandle, byte[] PublicKey, int Counter, string Version)
		{
			TElU2FUserKey Result;
			Result = new TElU2FUserKey();
			if (FOwner != null)
			{
				FOwner.FAccess.WaitToWrite();
			}
			try
			{
				FKeys.Add(Result);
				if (((KeyHandle != null) ? ((System.Array)(KeyHandle)).Length : 0) > 0)
				{
					Result.KeyHandle = SBUtils.__Global.CloneArray(KeyHandle);
				}
				if (((PublicKey != null) ? ((System.Array)(PublicKey)).Length : 0) > 0)
				{
					Result.PublicKey = SBUtils.__Global.CloneArray(PublicKey);
				}
				Result.Counter = (uint)(Counter);
				Result.Version = Version;
			}
			finally
			{
				if (FOwner != null)
				{
					FOwner.FAccess.Done();
				}
			}
			return Result;
		}
		
		/// <summary>
		/// Returns the first key that matches every non-empty argument; a null or empty argument
		/// matches anything. For example, Lookup(handle, null) compares only key handles, and
		/// Lookup(null, null) returns the first key. An empty list or no match gives null. The
		/// early return inside try still runs the finally, so the read lock is released.
		/// </summary>
		public TElU2FUserKey Lookup(byte[] KeyHandle, byte[] PublicKey)
		{
			TElU2FUserKey Key;
			bool Found;
			int I;
			TElU2FUserKey Result = default(TElU2FUserKey);
			if (FOwner != null)
			{
				FOwner.FAccess.WaitToRead();
			}
			try
			{
				I = 0;
				int stop3 = (FKeys.Count - 1);
				if (stop3 >= I)
					do
					{
						Key = FKeys[I] as TElU2FUserKey;
						Found = true;
						if ((((KeyHandle != null) ? ((System.Array)(KeyHandle)).Length : 0) > 0) && (SBUtils.__Global.CompareArrays(KeyHandle, Key.KeyHandle) != 0))
						{
							Found = false;
						}
						else
						{
							// The public key is tested only when the handle check passed, since a
							// failed handle already rules this key out.
							if ((((PublicKey != null) ? ((System.Array)(PublicKey)).Length : 0) > 0) && (SBUtils.__Global.CompareArrays(PublicKey, Key.PublicKey) != 0))
							{
								Found = false;
							}
						}
						if (Found)
						{
							Result = Key;
							return Result;
						}
						I++;
					}
					while (I != stop3 + 1);
			}
			finally
			{
				if (FOwner != null)
				{
					FOwner.FAccess.Done();
				}
			}
			return Result;
		}
		
		/// <summary>
		/// Indexer published under the name Keys. Each access takes and releases the read lock
		/// once, so two reads in a row can see different lists if a writer runs between them.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Keys")]
		public TElU2FUserKey this[int Index]
		{
			get
			{
				TElU2FUserKeys t1 = this;
				return t1.GetKey(Index);
			}
		}
		
		public int Count
		{
			get
			{
				TElU2FUserKeys t1 = this;
				return t1.GetCount();
			}
		}
	}
	
	
	/// <summary>
	/// User record that adds a pending challenge string and a key list to the base user. FName and
	/// FPassword come from the base class and are serialized together with these fields.
	/// </summary>
	public class TElU2FUser : SBUsers.TElCustomUser 
	{
		protected internal TElU2FUsers FOwner;
		protected internal TElU2FUserKeys FUserKeys;
		protected internal string FChallenge;
		
		public TElU2FUser(string UserName) : base(UserName)
		{
			FChallenge = "";
			FUserKeys = new TElU2FUserKeys(FOwner);
		}
		
		/// <summary>
		/// Frees the key list, which in turn frees each key, before the base class cleans up.
		/// </summary>
		public override void Destroy()
		{
			object tmp = FUserKeys;
			SBUtils.__Global.FreeAndNil(ref tmp);
			FUserKeys = ((TElU2FUserKeys)(tmp));
			SBUtils.__Global.ReleaseString(ref FChallenge);
			FOwner = null;
			base.Destroy();
		}
		
		/// <summary>
		/// Works in two passes. First it computes Size, the bytes needed for name, password,
		/// challenge, a 4-byte key count and each key. It then writes only if Buffer already holds
		/// at least Size bytes. Otherwise nothing is written and only Size is returned, so a caller
		/// can pass a null buffer, allocate Size bytes and call again.
		/// </summary>
		public override void GetData(ref byte[] Buffer, ref int Size)
		{
			if (FOwner != null)
			{
				FOwner.FAccess.WaitToRead();
			}
			try
			{
				TElU2FUserKey Key;
				int I;
				int F;
				int KeyDataSize = 0;
				I = 0;
				int stop4 = (FUserKeys.Count - 1);
				if (stop4 >= I)
					do
					{
						Key = FUserKeys[I];
						// The 8 covers the two WriteInt fields of each key, Counter and
						// Transports, at four bytes each, which the estimates do not include. With
						// two keys that adds 16 bytes plus the sizes of their handles, public keys
						// and versions.
						KeyDataSize += 8 + EstimateBufferSize(Key.KeyHandle) + EstimateBufferSize(Key.PublicKey) + EstimateStringSize(Key.Version);
						I++;
					}
					while (I != stop4 + 1);
				Size = EstimateStringSize(FName) + EstimateStringSize(FPassword) + EstimateStringSize(FChallenge) + 4 + KeyDataSize;
				if (Size <= ((Buffer != null) ? ((System.Array)(Buffer)).Length : 0))
				{
					F = 0;
					// The write order here is the read order in SetData; changing one without the
					// other breaks loading of stored users.
					WriteStr(ref Buffer, ref F, FName);
					WriteStr(ref Buffer, ref F, FPassword);
					WriteStr(ref Buffer, ref F, FChallenge);
					WriteInt(ref Buffer, ref F, FUserKeys.Count);
					I = 0;
					int stop5 = (FUserKeys.Count - 1);
					if (stop5 >= I)
						do
						{
							Key = FUserKeys[I];
							WriteBuf(ref Buffer, ref F, Key.KeyHandle);
							WriteBuf(ref Buffer, ref F, Key.PublicKey);
							WriteInt(ref Buffer, ref F, (int)(Key.Counter));
							WriteStr(ref Buffer, ref F, Key.Version);
							// Only the low 8 bits of Transports survive the byte cast, so a value
							// of 260 is stored as 4. SetData applies the same byte cast when
							// reading it back.
							WriteInt(ref Buffer, ref F, (byte)(Key.Transports));
							I++;
						}
						while (I != stop5 + 1);
				}
			}
			finally
			{
				if (FOwner != null)
				{
					FOwner.FAccess.Done();
				}
			}
		}
		
		/// <summary>
		/// Reads fields in the order GetData writes them. Keys are appended to the existing list.
		/// The loop stops once Size bytes are consumed or the list holds KeyCount keys, so any keys
		/// already present count toward KeyCount.
		/// </summary>
		public override void SetData(byte[] Value, int Size)
		{
			if (FOwner != null)
			{
				FOwner.FAccess.WaitToWrite();
			}
			try
			{
				TElU2FUserKey Key;
				int I = 0;
				FName = ReadStr(Value, ref I);
				FPassword = ReadStr(Value, ref I);
				FChallenge = ReadStr(Value, ref I);
				int KeyCount = ReadInt(Value, ref I);
				while ((I < Size) && (FUserKeys.Count < KeyCount))
				{
					Key = FUserKeys.Add();
					Key.KeyHandle = ReadBuf(Value, ref I);
					Key.PublicKey = ReadBuf(Value, ref I);
					// Counter was written as an int, so the cast back to uint restores its bit
					// pattern; a stored -1 reads as 4294967295.
					Key.Counter = (uint)(ReadInt(Value, ref I));
					Key.Version = ReadStr(Value, ref I);
					Key.Transports = (byte)(ReadInt(Value, ref I));
				}
			}
			finally
			{
				if (FOwner != null)
				{
					FOwner.FAccess.Done();
				}
			}
		}
		
		/// <summary>
		/// Static shortcut to MetaClass.AddUser on the shared instance.
		/// </summary>
		public static void AddUser(SBUsers.TElUsers Users, string UserName, string Password)
		{
			TElU2FUser.MetaClass.fInstance.AddUser(Users, UserName, Password);
		}
		
		public string Challenge
		{
			get
			{
				return FChallenge;
			}
			set
			{
				FChallenge = value;
			}
		}
		
		public TElU2FUserKeys Keys
		{
			get
			{
				return FUserKeys;
			}
		}
		
		/// <summary>
		/// Returns the shared MetaClass, so the base user code can create TElU2FUser instances
		/// through a class reference.
		/// </summary>
		public override SBUsers.TElCustomUser.MetaClass GetMetaClass()
		{
			return TElU2FUser.MetaClass.fInstance;
		}
		
		/// <summary>
		/// Class reference for TElU2FUser. One instance is built in the static constructor and
		/// shared through Instance and fInstance.
		/// </summary>
		public class MetaClass : SBUsers.TElCustomUser.MetaClass 
		{
			internal readonly static TElU2FUser.MetaClass fInstance;
			
			public MetaClass() : base()
			{
				
			}
			
			public static TElU2FUser.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElU2FUser);
				}
				
			}
			
			static MetaClass()
			{
				fInstance = new TElU2FUser.MetaClass();
			}
			
			/// <summary>
			/// Creates a bare user with no owner; unlike AddUser, it does not link the user to any
			/// collection.
			/// </summary>
			public override object @new(string UserName)
			{
				object Result;
				Result = new TElU2FUser(UserName);
				return Result;
			}
			
			/// <summary>
			/// Users must be a TElU2FUsers, because the explicit cast throws InvalidCastException
			/// for any other collection type. The owner link is set before the user is added, so
			/// the user's later data calls lock the collection.
			/// </summary>
			public virtual void AddUser(SBUsers.TElUsers Users, string UserName, string Password)
			{
				TElU2FUser NewUser;
				NewUser = new TElU2FUser(UserName);
				NewUser.FOwner = (TElU2FUsers)(Users);
				NewUser.SetPassword(Password);
				Users.AddUser(NewUser);
			}
		}
	}
	
	
	/// <summary>
	/// Plain holder for the application ID, challenge and version of one registration request;
	/// every field starts as an empty string.
	/// </summary>
	public class TElU2FJSRegisterRequest : SBUtils.TSBDisposableBase 
	{
		private string FApplicationID;
		private string FChallenge;
		private string FVersion;
		
		public TElU2FJSRegisterRequest()
		{
			FApplicationID = "";
			FChallenge = "";
			FVersion = "";
		}
		
		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FApplicationID);
			SBUtils.__Global.ReleaseString(ref FChallenge);
			SBUtils.__Global.ReleaseString(ref FVersion);
			base.Destroy();
		}
		
		public string ApplicationID
		{
			get
			{
				return FApplicationID;
			}
			set
			{
				FApplicationID = value;
			}
		}
		
		public string Challenge
		{
			get
			{
				return FChallenge;
			}
			set
			{
				FChallenge = value;
			}
		}
		
		public string Version
		{
			get
			{
				return FVersion;
			}
			set
			{
				FVersion = value;
			}
		}
	}
	
	
	/// <summary>
	/// List that owns its requests: Delete and Clear free them, and Destroy clears before releasing
	/// the list.
	/// </summary>
	public class TElU2FJSRegisterRequests : SBUtils.TSBDisposableBase 
	{
		protected System.Collections.ArrayList FRequests;
		
		protected int GetCount()
		{
			return FRequests.Count;
		}
		
		/// <summary>
		/// Checks the index itself and raises EElU2FError 141313 with the index in the message, for
		/// example for index 3 on a two-item list.
		/// </summary>
		protected TElU2FJSRegisterRequest GetRegisterRequest(int Index)
		{
			TElU2FJSRegisterRequest Result = default(TElU2FJSRegisterRequest);
			if ((Index >= 0) && (Index < this.Count))
			{
				Result = FRequests[Index] as TElU2FJSRegisterRequest;
			}
			else
			{
				throw new EElU2FError(141313, "Index out of bounds ({0}).", Index);
			}
			return Result;
		}
		
		public TElU2FJSRegisterRequests()
		{
			FRequests = new System.Collections.ArrayList();
		}
		
		public override void Destroy()
		{
			this.Clear();
			object tmp = FRequests;
			SBUtils.__Global.FreeAndNil(ref tmp);
			FRequests = ((System.Collections.ArrayList)(tmp));
			base.Destroy();
		}
		
		/// <summary>
		/// Returns the new position from ArrayList.Add, or returns -1 without adding anything when
		/// ARequest is null.
		/// </summary>
		public int Add(TElU2FJSRegisterRequest ARequest)
		{
			int Result;
			if (ARequest != null)
			{
				Result = FRequests.Add(ARequest);
			}
			else
			{
				Result = -(1);
			}
			return Result;
		}
		
		/// <summary>
		/// The index must lie in 0..Count; outside that range the ArrayList throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public void Insert(int Index, TElU2FJSRegisterRequest ARequest)
		{
			FRequests.Insert(Index, ARequest);
		}
		
		/// <summary>
		/// Frees the request before removing it, so references the caller still holds point to a
		/// freed object afterwards.
		/// </summary>
		public void Delete(int Index)
		{
			if ((Index >= 0) && (Index < this.Count))
			{
				(FRequests[Index] as TElU2FJSRegisterRequest).Free();
				FRequests.RemoveAt(Index);
			}
			else
			{
				throw new EElU2FError(141313, "Index out of bounds ({0}).", Index);
			}
		}
		
		/// <summary>
		/// Frees each request and nulls its slot before the list is emptied. With an empty list,
		/// stop6 is -1 and the loop is skipped.
		/// </summary>
		public void Clear()
		{
			int I;
			int stop6 = (FRequests.Count - 1);
			I = 0;
			if (I <= stop6)
				do
				{
					(FRequests[I] as TElU2FJSRegisterRequest).Free();
					FRequests[I] = null;
					I++;
				}
				while (I != stop6 + 1);
			FRequests.Clear();
		}
		
		public int Count
		{
			get
			{
				TElU2FJSRegisterRequests t1 = this;
				return t1.GetCount();
			}
		}
		
		[System.Runtime.CompilerServices.IndexerName("RegisterRequests")]
		public TElU2FJSRegisterRequest this[int Index]
		{
			get
			{
				TElU2FJSRegisterRequests t1 = this;
				return t1.GetRegisterRequest(Index);
			}
		}
	}
	
	
	/// <summary>
	/// Holder for one authentication request: application ID, challenge, version and the key handle
	/// chosen for it. The handle starts empty, and the setter keeps the given array without
	/// copying.
	/// </summary>
	public class TElU2FJSSignRequest : SBUtils.TSBDisposableBase 
	{
		private string FApplicationID;
		private string FChallenge;
		private string FVersion;
		private byte[] FKeyHandle;
		
		public TElU2FJSSignRequest()
		{
			FApplicationID = "";
			FChallenge = "";
			FVersion = "";
			FKeyHandle = SBUtils.__Global.EmptyArray();
		}
		
		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FApplicationID);
			SBUtils.__Global.ReleaseString(ref FChallenge);
			SBUtils.__Global.ReleaseString(ref FVersion);
			SBUtils.__Global.ReleaseArray(ref FKeyHandle);
			base.Destroy();
		}
		
		public string ApplicationID
		{
			get
			{
				return FApplicationID;
			}
			set
			{
				FApplicationID = value;
			}
		}
		
		public string Challenge
		{
			get
			{
				return FChallenge;
			}
			set
			{
				FChallenge = value;
			}
		}
		
		public byte[] KeyHandle
		{
			get
			{
				return FKeyHandle;
			}
			set
			{
				FKeyHandle = value;
			}
		}
		
		public string Version
		{
			get
			{
				return FVersion;
			}
			set
			{
				FVersion = value;
			}
		}
	}
	
	
	/// <summary>
	/// Holds the kty, crv, x and y members of a JSON Web Key as raw byte arrays, each starting
	/// empty; nothing here parses or checks them.
	/// </summary>
	public class TElU2FJwkKey : SBUtils.TSBDisposableBase 
	{
		private byte[] FKTY;
		private byte[] FCRV;
		private byte[] FX;
		private byte[] FY;
		
		public TElU2FJwkKey()
		{
			FKTY = SBUtils.__Global.EmptyArray();
			FCRV = SBUtils.__Global.EmptyArray();
			FX = SBUtils.__Global.EmptyArray();
			FY = SBUtils.__Global.EmptyArray();
		}
		
		public override void Destroy()
		{
			SBUtils.__Global.ReleaseArray(ref FKTY);
			SBUtils.__Global.ReleaseArray(ref FCRV);
			SBUtils.__Global.ReleaseArray(ref FX);
			SBUtils.__Global.ReleaseArray(ref FY);
			base.Destroy();
		}
		
		public byte[] KTY
		{
			get
			{
				return FKTY;
			}
			set
			{
				FKTY = value;
			}
		}
		
		public byte[] CRV
		{
			get
			{
				return FCRV;
			}
			set
			{
				FCRV = value;
			}
		}
		
		public byte[] X
		{
			get
			{
				return FX;
			}
			set
			{
				FX = value;
			}
		}
		
		public byte[] Y
		{
			get
			{
				return FY;
			}
			set
			{
				FY = value;
			}
		}
	}
}


namespace SBCryptoProvCard
{
	using SBUtils;
	using SBX509;
	using SBCustomCertStorage;
	using SBCryptoProv;
	using SBRDN;
	
	public class __Global
	{
		/// <summary>
		/// Strips leading zero bytes but never returns an empty array. For example, {0,0,5,7} gives
		/// {5,7}, while an empty or all-zero input gives the single byte {0}.
		/// </summary>
		internal static byte[] TrimParam(byte[] Par)
		{
			int I = 0;
			while ((I < ((Par != null) ? Par.Length : 0)) && (Par[I] == 0))
            {
                I++;
            }

            byte[] Result = SBUtils.__Global.Copy(Par, I, (((Par != null) ? ((System.Array)(Par)).Length : 0) - I));
            if (((Result != null) ? ((System.Array)(Result)).Length : 0) == 0)
            {
                SBUtils.__Global.SetLength(ref Result, 1);
                Result[0] = 0;
            }
            return Result;
        }
    }
	
	
	public class Unit : __Global 
	{
		
	}
}

#pragma warning restore 1591
