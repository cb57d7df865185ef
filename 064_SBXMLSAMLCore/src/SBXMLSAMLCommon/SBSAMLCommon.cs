/*
 * Provides shared SAML client pieces: message texts, profile bit flags and state codes, a client
 * settings holder, a session record with a random ID and an expiry time, and session and artifact
 * stores. The custom base classes give empty or throwing defaults, and the memory classes override
 * them with an ArrayList or a TElDictionary guarded by a TElSharedResource. The session manager
 * takes an exclusive, thread-owned lock for every operation. The artifact storage lets readers
 * share the lock and gives writers exclusive access.
 */
using System;
using SBXMLCore;
using SBXMLUtils;
using SBXMLDefs;
using SBXMLSAMLCore;
using SBXMLSAMLProtocol;
using SBXMLEnc;
using SBXMLSec;
using SBXMLSAMLBind;
using SBDictionary;
using SBX509;
using SBUtils;
using SBSharedResource;
using System.Collections;

namespace SBXMLSAMLCommon
{
	public class __Global 
	{
		#region Exports
		
		public const string SFailedToDownloadMetadata = "Failed to download metadata: ";
		public const string SWrongEntityID = "Wrong entityID attribute: ";
		public const string SWrongKeyDescriptor = "Metadata: wrong KeyDescriptor element";
		public const string SMetadataIncomplete = "Metadata is incomplete";
		public const string SMetadataExpired = "Matadata expired";
		public const string SMetadataMultipleDescriptorsAvailable = "Multiple descriptors are stored in metadata file. Please assign OnChooseMetadataIDPDescriptor event handler to choose the one to use.";
		public const string SDecryptionError = "Failed to decrypt encrypted XML element";
		public const string SFeatureNotAvailable = "The feature is not available on this platform";

		/// <summary>
		/// These are bit flags combined in Profiles; 3 means both profiles are set.
		/// </summary>
		public const int scpWebSSO = 1;
		public const int scpECP = 2;

		/// <summary>
		/// Codes for State. Settings start at scsStart and Reset returns them there; nothing in
		/// this file moves the state on.
		/// </summary>
		public const int scsStart = 1;
		public const int scsSAMLRequestRecv = 2;
		public const int scsSAMLRequestSent = 3;
		public const int scsIdentRecv = 4;
		public const int scsIdentSent = 5;
		public const int scsResponseRecv = 6;
		public const int scsResponseSent = 7;

		#endregion

		#region Globals

		internal const string SOnSAMLCredentialsChallengeRequired = "OnSAMLCredentialsChallenge event handler is required";
		internal const string SCredentialsURLNotSet = "TargetURL parameter of OnSAMLCredentialsChallenge event handler should be set to IDP URL that accepts login credentials";
		
		/// <summary>
		/// Gives the plain outer XML of the document element, not a canonical form.
		/// </summary>
		public static string XMLDocToStr(TElXMLDOMDocument Doc)
		{
			return Doc.DocumentElement.OuterXML;
		}

		#endregion
	}

    /// <summary>
    /// Adds nothing, so the same constants and helpers can also be reached through the name Unit.
    /// </summary>
    public class Unit : __Global
    {
    }

	#region Client settings

	public class TElSAMLClientSettings : TSBDisposableBase 
	{
		protected bool FEnabled;
		protected short FProfiles;
		protected short FState;
		protected string FIdPURL;
		protected string FProto;

		/// <summary>
		/// WebSSO counts only when Enabled is true and the scpWebSSO bit is set. Profiles 3 gives
		/// true, and Profiles 2 gives false.
		/// </summary>
		protected bool GetWebSSOEnabled()
		{
			return FEnabled && ((FProfiles & __Global.scpWebSSO) > 0);
		}
		
		/// <summary>
		/// Proto is not set here and starts as null.
		/// </summary>
		public TElSAMLClientSettings()
		{
			FEnabled = false;
			FProfiles = __Global.scpWebSSO;
			FState = __Global.scsStart;
			FIdPURL = SBStrUtils.__Global.EmptyString;
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FIdPURL);
			SBUtils.__Global.ReleaseString(ref FProto);
			base.Destroy();
		}

		public void Reset()
		{
			FState = __Global.scsStart;
		}

		public bool Enabled
		{
			get
			{
				return FEnabled;
			}
			set
			{
				FEnabled = value;
			}
		}
		
		public short Profiles
		{
			get
			{
				return FProfiles;
			}
			set
			{
				FProfiles = value;
			}
		}
		
		public short State
		{
			get
			{
				return FState;
			}
			set
			{
				FState = value;
			}
		}
		
		public string Proto
		{
			get
			{
				return FProto;
			}
			set
			{
				FProto = value;
			}
		}

		public string IdPURL
		{
			get
			{
				return FIdPURL;
			}
			set
			{
				FIdPURL = value;
			}
		}

		public bool WebSSOEnabled
		{
			get
			{
				return GetWebSSOEnabled();
			}
		}
	}

	#endregion

	#region Session interface

	public class TElSAMLSession : TSBDisposableBase 
	{
		protected string FURL;
		protected string FSession;
		protected bool FCookieSet;
		protected string FRelayState;
		protected TElSAMLRequestAbstractType FRequest;
		protected DateTime FExpires;

		public TElSAMLSession()
		{
			FURL = SBStrUtils.__Global.EmptyString;
			FSession = SBStrUtils.__Global.EmptyString;
			FCookieSet = false;
			FRelayState = SBStrUtils.__Global.EmptyString;
		}

		/// <summary>
		/// Only the strings are released; FRequest is not released here.
		/// </summary>
		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FURL);
			SBUtils.__Global.ReleaseString(ref FSession);
			SBUtils.__Global.ReleaseString(ref FRelayState);
		}

		/// <summary>
		/// Replaces any earlier session ID. TTL is in milliseconds from the current UTC time, so
		/// 600000 sets Expires ten minutes ahead. This is the only place in this file that sets
		/// Expires.
		/// </summary>
		public virtual void Generate(int TTL)
		{
			FSession = SBXMLSAMLCore.__Global.RandomString();
			FExpires = SBUtils.__Global.DateTimeAddMillis(SBUtils.__Global.UTCNow(), TTL);
		}

		public string URL
		{
			get
			{
				return FURL;
			}
			set
			{
				FURL = value;
			}
		}

		public string Session
		{
			get
			{
				return FSession;
			}
			set
			{
				FSession = value;
			}
		}

		public bool CookieSet
		{
			get
			{
				return FCookieSet;
			}
			set
			{
				FCookieSet = value;
			}
		}
		
		public string RelayState
		{
			get
			{
				return FRelayState;
			}
			set
			{
				FRelayState = value;
			}
		}

		public TElSAMLRequestAbstractType Request
		{
			get
			{
				return FRequest;
			}
			set
			{
				FRequest = value;
			}
		}

		public DateTime Expires
		{
			get
			{
				return FExpires;
			}
		}

	}

	/// <summary>
	/// Defaults for subclasses: no storage, a count of 0, null from lookups and removals, and 0
	/// from Add. Lock and Unlock here only flip FLocked.
	/// </summary>
	public class TElCustomSessionManager : TSBDisposableBase 
	{
		protected bool FLocked;
		
		protected virtual int GetCount()
		{
			return 0;
		}
		
		protected virtual TElSAMLSession GetSession(int Index)
		{
			return null;
		}

		public TElCustomSessionManager()
		{
		}

		public override void Destroy()
		{
			base.Destroy();
		}

		public virtual void Lock()
		{
			FLocked = true;
		}
		
		public virtual void Unlock()
		{
			FLocked = false;
		}

		public virtual void Clear()
		{
		}
		
		public virtual int Add(TElSAMLSession Session)
		{
			return 0;
		}

		public virtual TElSAMLSession Remove(int Index)
		{
			return null;
		}
		
		public virtual TElSAMLSession Remove(string Session)
		{
			return null;
		}

		public virtual TElSAMLSession Find(string Session)
		{
			return null;
		}
		
		public int Count
		{
			get
			{
				return GetCount();
			}
		}

		[System.Runtime.CompilerServices.IndexerName("Sessions")]
		public TElSAMLSession this[int Index]
		{
			get
			{
				return GetSession(Index);
			}
		}
	}

	public class TElMemorySessionManager : TElCustomSessionManager 
	{
		protected TElSharedResource FMtx;
		protected ArrayList FSessions;
		/// <summary>
		/// Holds the managed thread ID of the current lock holder, or 0 when no thread holds the
		/// lock.
		/// </summary>
		private int FLockOwner;

		protected override int GetCount()
		{
			Lock();
			try
			{
				return FSessions.Count;
			}
			finally
			{
				Unlock();
			}
		}

		protected override TElSAMLSession GetSession(int Index)
		{
			Lock();
			try
			{
				return FSessions[Index] as TElSAMLSession;
			}
			finally
			{
				Unlock();
			}
		}

		public TElMemorySessionManager()
		{
			FMtx = new TElSharedResource();
			FSessions = new ArrayList();
		}

		/// <summary>
		/// The manager owns its sessions: every stored session is freed, then the list, and the
		/// mutex is freed in the finally block even if freeing fails.
		/// </summary>
		public override void Destroy()
		{
			FMtx.WaitToWrite();
			try
			{
				TElSAMLSession Session;
				int I;
				for (I = 0; I <= FSessions.Count - 1; I ++ )
				{
					Session = FSessions[I] as TElSAMLSession;
					object SessionObj = Session;
					SBUtils.__Global.FreeAndNil(ref SessionObj);
				}
				object ListObj = FSessions;
				SBUtils.__Global.FreeAndNil(ref ListObj);
				FSessions = null;
			}
			finally
			{
				object MtxObj = FMtx;
				SBUtils.__Global.FreeAndNil(ref MtxObj);
				FMtx = null;
			}

			base.Destroy();
		}

		/// <summary>
		/// A thread that already owns the lock returns at once. This lets it call other locking
		/// methods without blocking on itself.
		/// </summary>
		public override void Lock()
		{
			if (FLockOwner != System.Threading.Thread.CurrentThread.ManagedThreadId)
			{
				FMtx.WaitToWrite();
				FLockOwner = System.Threading.Thread.CurrentThread.ManagedThreadId;
				FLocked = true;
			}
		}
		
		/// <summary>
		/// Calls from a thread that is not the owner, or made while unlocked, do nothing.
		/// </summary>
		public override void Unlock()
		{
			if (FLocked && (FLockOwner == System.Threading.Thread.CurrentThread.ManagedThreadId))
			{
				FLockOwner = 0;
				FLocked = false;
				FMtx.Done();
			}
		}

		/// <summary>
		/// Stored session objects are freed, not just dropped. Any reference obtained earlier from
		/// Find or the indexer then points to a freed session.
		/// </summary>
		public override void Clear()
		{
			Lock();
			try
			{
				TElSAMLSession Session;
				int I;
				for (I = 0; I <= FSessions.Count - 1; I ++ )
				{
					Session = FSessions[I] as TElSAMLSession;
					object SessionObj = Session;
					SBUtils.__Global.FreeAndNil(ref SessionObj);
				}
				FSessions.Clear();
			}
			finally
			{
				Unlock();
			}
		}

		public override int Add(TElSAMLSession Session)
		{
			Lock();
			try
			{
				// Returns the new index from ArrayList.Add. The same session or session ID can be
				// added more than once.
				return FSessions.Add(Session);
			}
			finally
			{
				Unlock();
			}
		}

		public override TElSAMLSession Remove(int Index)
		{
			TElSAMLSession Result;

			Lock();
			try
			{
				// An index out of range makes ArrayList throw; the finally block still releases
				// the lock. The removed session is returned unfreed and becomes the caller's to
				// free.
				Result = FSessions[Index] as TElSAMLSession;
			    FSessions.RemoveAt(Index);
			}
			finally
			{
				Unlock();
			}

			return Result;
		}
		
		/// <summary>
		/// Removes only the first session whose ID matches, and returns it unfreed, or null if
		/// there is none. Returning from inside the try still runs Unlock.
		/// </summary>
		public override TElSAMLSession Remove(string Session)
		{
			TElSAMLSession Result = null;

			Lock();
			try
			{
				int I;
				for (I = 0; I <= FSessions.Count - 1; I ++ )
				{
					if (SBStrUtils.__Global.StringEquals(Session, (FSessions[I] as TElSAMLSession).Session))
					{
						Result = FSessions[I] as TElSAMLSession;
						FSessions.RemoveAt(I);
						return Result;
					}
				}
			}
			finally
			{
				Unlock();
			}

			return Result;
		}

		/// <summary>
		/// Returns the first session with a matching ID, still owned by the manager, or null.
		/// </summary>
		public override TElSAMLSession Find(string Session)
		{
			TElSAMLSession Result = null;

			Lock();
			try
			{
				int I;
				for (I = 0; I <= FSessions.Count - 1; I ++ )
					if (SBStrUtils.__Global.StringEquals(Session, (FSessions[I] as TElSAMLSession).Session))
					{
						Result = FSessions[I] as TElSAMLSession;
						return Result;
					}
			}
			finally
			{
				Unlock();
			}

			return Result;
		}
	}
	#endregion

	#region Artifact storage interfaces

	/// <summary>
	/// Every member throws until a subclass overrides it.
	/// </summary>
	public class TElCustomArtifactStorage : TSBDisposableBase
	{
		protected virtual int GetCount()
		{
			throw new Exception("Not implemented");
		}

		public TElCustomArtifactStorage()
		{
		}

		public override void Destroy()
		{
			base.Destroy();
		}

		public virtual void Clear()
		{
			throw new Exception("Not implemented");
		}

		public virtual bool Add(byte[] Handle, string Body)
		{
			throw new Exception("Not implemented");
		}

		public virtual string Get(byte[] Handle)
		{
			throw new Exception("Not implemented");
		}
	}

	/// <summary>
	/// Artifact bodies are stored in a dictionary keyed by the handle bytes. Get and the count take
	/// the shared read lock, while Add and Clear take the exclusive write lock.
	/// </summary>
	public class TElMemoryArtifactStorage : TElCustomArtifactStorage
	{
		protected TElDictionary FDict;
		protected TElSharedResource FMtx;

		protected override int GetCount()
		{
			FMtx.WaitToRead();
			try
			{
				return FDict.Count;
			}
			finally
			{
				FMtx.Done();
			}
		}

		public TElMemoryArtifactStorage()
		{
			FDict = new TElDictionary();
			FMtx = new TElSharedResource();
		}

		/// <summary>
		/// Frees the dictionary and the mutex without taking the lock first.
		/// </summary>
		public override void Destroy()
		{
			object DictObj = FDict;
			SBUtils.__Global.FreeAndNil(ref DictObj);
			FDict = null;
			object MtxObj = FMtx;
			SBUtils.__Global.FreeAndNil(ref MtxObj);
			FMtx = null;
			base.Destroy();
		}

		public override void Clear()
		{
			FMtx.WaitToWrite();
			try
			{
				FDict.Clear();
			}
			finally
			{
				FMtx.Done();
			}
		}

		public override bool Add(byte[] Handle, string Body)
		{
			FMtx.WaitToWrite();
			try
			{
				// The result of TElDictionary.Add is passed straight back to the caller.
				return FDict.Add(Handle, Body);
			}
			finally
			{
				FMtx.Done();
			}
		}

		public override string Get(byte[] Handle)
		{
			FMtx.WaitToRead();
			try
			{
				object Result = FDict.GetItem(Handle);
				// An unknown handle yields an empty string, not null.
				if (Result != null) 
				{
					return Result as string;
				} 
				else 
				{
					return SBStrUtils.__Global.EmptyString;
				}
			}
			finally
			{
				FMtx.Done();
			}
		}
	}
	#endregion
}
