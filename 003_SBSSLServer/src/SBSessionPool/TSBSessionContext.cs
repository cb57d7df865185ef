/*
 * Keeps resumable TLS sessions in memory, keyed by session ID, with a lifetime (Timeout), a size
 * cap (MaxCount) and a sweep interval. Each TSBSessionContext is boxed into FList in insertion
 * order. Add, Remove and GetContext lock FSharedResource, and lookups return a copy rather than
 * the stored entry. A sweep removes expired and surplus entries at most once per Interval, started
 * from Add or Remove. Each removal goes through DropSession, which raises OnSessionReleased and
 * may free the attached SessionInfo.
 */
using System;
using System.Collections;
using SBUtils;
using SBSharedResource;

namespace SBSessionPool
{
	/// <summary>
	/// A value type: casting an entry out of FList or passing it to a method copies the fields, but
	/// the arrays and SessionInfo stay shared references.
	/// </summary>
	public struct TSBSessionContext
	{
		public byte[] SessionID;
		
		public byte[] MasterKey;
		
		public int Version;
		
		public uint StartTime;
		
		public bool AuthDone;
		
		public object SessionInfo;
		
		/// <summary>
		/// When true, DropSession frees SessionInfo. Copies made by DuplicateContext always carry
		/// false.
		/// </summary>
		public bool FreeOnRelease;
		
		/// <summary>
		/// Releases both arrays and drops the SessionInfo reference without freeing the object,
		/// whatever FreeOnRelease says.
		/// </summary>
		public void  Cleanup()
		{
			SBUtils.__Global.ReleaseArray(ref SessionID);
			SBUtils.__Global.ReleaseArray(ref MasterKey);
			SessionInfo = null;
		}
	}
	
	
	[System.ComponentModel.ToolboxItem(true)]
		public class TElSessionPool : TSBControlBase
	{
		// timeout in milliseconds
		// the "life time" of a session from the moment it was created or refreshed
		private int FTimeout;
		
		private ArrayList FList;
		
		private TElSharedResource FSharedResource;
		// interval between expiration checks in milliseconds
		private int FInterval;
		
		private int FMaxCount;
		
		private uint FLastExpirationCheck;
		
		private byte[] FStatelessSymmetricKey;
		
		private byte[] FStatelessHMACKey;
		
		private TSBSessionCreatedEvent FOnSessionCreated;
		
		private TSBSessionReleasedEvent FOnSessionReleased;
		
		/// <summary>
		/// OnSessionReleased runs first, so the handler still sees the ID and the info before they
		/// are released. Ctx is a copy, so clearing its fields leaves the list entry alone; the
		/// caller removes that entry.
		/// </summary>
		protected void  DropSession(TSBSessionContext Ctx)
		{
			if (FOnSessionReleased != null)
				FOnSessionReleased(this, Ctx.SessionID, Ctx.SessionInfo);
			if (Ctx.FreeOnRelease)
				SBUtils.__Global.FreeAndNil(ref Ctx.SessionInfo);
			Ctx.SessionInfo = null;
			SBUtils.__Global.ReleaseArray(ref Ctx.SessionID);
			SBUtils.__Global.ReleaseArray(ref Ctx.MasterKey);
			Ctx.Cleanup();
		}
		
		protected void  OptionallyDropExpiredSessions()
		{
			int i;
            uint k = SBUtils.__Global.GetTickCount();
			// Returns early while fewer than FInterval ms have passed since the last sweep. With
			// the default of 1000, many calls within one second produce a single sweep.
			if (SBUtils.__Global.TickDiff(FLastExpirationCheck, k) < (uint)FInterval)
				return ;
			FLastExpirationCheck = k;
            uint j;
			FSharedResource.WaitToWrite();
			try
			{
				i = 0;
				while (i < FList.Count)
				{
                    j = SBUtils.__Global.GetTickCount();
					if (SBUtils.__Global.TickDiff(((TSBSessionContext) FList[i]).StartTime, j) > (uint)FTimeout)
					{
						DropSession((TSBSessionContext) FList[i]);
						FList.RemoveAt(i);
					}
					else
						i++;
				}

				// FList is in insertion order, so trimming from index 0 drops the oldest entries
				// first. With MaxCount 100 and 103 entries, the first three are dropped.
				while (FList.Count > FMaxCount)
				{
					DropSession((TSBSessionContext) FList[0]);
					FList.RemoveAt(0);
				}
			}
			finally
			{
                FSharedResource.Done();
			}
		}

		// the caller is responsible for freeing the return value when it is no longer needed
		protected TSBSessionContext DuplicateContext(TSBSessionContext Ctx)
		{ 
		    TSBSessionContext result;
		    result.SessionID = SBUtils.__Global.CloneArray(Ctx.SessionID);
			result.MasterKey = SBUtils.__Global.CloneArray(Ctx.MasterKey);
			result.Version = Ctx.Version;
			result.StartTime = Ctx.StartTime;
			result.AuthDone = Ctx.AuthDone;
			result.SessionInfo = Ctx.SessionInfo;
			result.FreeOnRelease = false; // clones are to be released by the user themselves
			return result;
		}
		
		protected void  SetInterval(int Interval)
		{
			FInterval = Interval;
		}
		
		public TElSessionPool(System.ComponentModel.Component Owner)
		{
			FList = new ArrayList();
			FSharedResource = new TElSharedResource();
			// Defaults are 100 sessions, a 600000 ms (ten-minute) lifetime and a sweep at most
			// every 1000 ms.
			FMaxCount = 100;
			FTimeout = 600000;
			FLastExpirationCheck = 0;
			FInterval = 1000;
			
			SBUtils.__Global.SetLength(ref FStatelessSymmetricKey, 16);
			SBRandom.__Global.SBRndGenerate(FStatelessSymmetricKey, 0, 16);		// generate some random bytes
			SBUtils.__Global.SetLength(ref FStatelessHMACKey, 16);
			SBRandom.__Global.SBRndGenerate(FStatelessHMACKey, 0, 16);
		}
		
		public TElSessionPool() : this(null)  
		{
		}
		
		/// <summary>
		/// Each entry goes through DropSession, so OnSessionReleased fires and owned SessionInfo
		/// objects are freed before the list and the lock are freed.
		/// </summary>
		public override void  Destroy()
		{
			for (int i = 0; i <= FList.Count - 1; i++)
			{
				if (FList[i] != null)
					DropSession(((TSBSessionContext) FList[i]));
			}
			object _obj = FList;
			SBUtils.__Global.FreeAndNil(ref _obj);
			FList = (ArrayList) _obj;
			_obj = FSharedResource;
			SBUtils.__Global.FreeAndNil(ref _obj);
			FSharedResource = (TElSharedResource) _obj;
			SBUtils.__Global.ReleaseArray(ref FStatelessSymmetricKey);
			SBUtils.__Global.ReleaseArray(ref FStatelessHMACKey);
			base.Destroy();
		}
		
		public void  Add(object Server, int Version, byte[] MasterKey, byte[] SessionID, bool AuthDone, object SessInfo, bool FreeOnRelease)
		{
			SBUtils.__Global.CheckLicenseKey();
			// If a live session with the same ID exists, Add does nothing and fires no event.
			if (GetContext(SessionID) != null)
				return ;
			// The handler may replace SessInfo and FreeOnRelease through ref, and the stored
			// context keeps whatever values it leaves.
			if (FOnSessionCreated != null)
				FOnSessionCreated(this, Server, SessionID, ref SessInfo, ref FreeOnRelease);
			FSharedResource.WaitToWrite();
			try
			{
				OptionallyDropExpiredSessions();
				TSBSessionContext ctx;
				ctx.SessionID = SBUtils.__Global.CloneArray(SessionID);
				ctx.MasterKey = SBUtils.__Global.CloneArray(MasterKey);
				ctx.Version = Version;
				ctx.StartTime = SBUtils.__Global.GetTickCount();
				ctx.AuthDone = AuthDone;
				ctx.SessionInfo = SessInfo;
				ctx.FreeOnRelease = FreeOnRelease;
				FList.Add(ctx);
			}
			finally
			{
				FSharedResource.Done();
			}
		}
		
		public void  Remove(byte[] SessionID)
		{
			FSharedResource.WaitToWrite();
			try
			{
				OptionallyDropExpiredSessions();
				// Only the first entry with a matching ID is dropped.
				for (int i = 0; i <= FList.Count - 1; i++)
				{
					if (SBUtils.__Global.CompareMem(((TSBSessionContext) FList[i]).SessionID, SessionID))
					{
						DropSession(((TSBSessionContext) FList[i]));
						FList.RemoveAt(i);
						return ;
					}
				}
			}
			finally
			{
                FSharedResource.Done();
			}
		}

		/// <summary>
		/// Returns a boxed copy from DuplicateContext, or null when no ID matches or the first
		/// match is older than Timeout. An expired match stays in FList until a sweep removes it.
		/// </summary>
		public object GetContext(byte[] SessionID)
		{
		    int i;
			object result;
            uint currTime;
			FSharedResource.WaitToRead();
			try
			{
				result = null;
				for (i = 0; i <= FList.Count - 1; i++)
				{
					
					if (SBUtils.__Global.CompareMem(((TSBSessionContext) FList[i]).SessionID, SessionID))
					{
                        currTime = SBUtils.__Global.GetTickCount();
						if (SBUtils.__Global.TickDiff(((TSBSessionContext) FList[i]).StartTime, currTime) < (uint)FTimeout)
							result = DuplicateContext(((TSBSessionContext) FList[i]));
						break;
					}
				}
			}
			finally
			{
				FSharedResource.Done();
			}
			return result;
		}
		
		public int Timeout{get{return FTimeout;}set{FTimeout = value;}}
		public int Interval{get{return FInterval;}set{ SetInterval(value); }}
		public int MaxCount{get{return FMaxCount;}set{FMaxCount = value;}}
		public byte[] StatelessSymmetricKey{get{return FStatelessSymmetricKey;}}
		public byte[] StatelessHMACKey{get{return FStatelessHMACKey;}}
		
		public event TSBSessionCreatedEvent OnSessionCreated
		{
			add {	FOnSessionCreated = Delegate.Combine(FOnSessionCreated, value) as TSBSessionCreatedEvent;	}
			remove {	FOnSessionCreated = Delegate.Remove(FOnSessionCreated, value) as TSBSessionCreatedEvent;	}
		}

		public event TSBSessionReleasedEvent OnSessionReleased
		{
			add {	FOnSessionReleased = Delegate.Combine(FOnSessionReleased, value) as TSBSessionReleasedEvent;	}
			remove {	FOnSessionReleased = Delegate.Remove(FOnSessionReleased, value) as TSBSessionReleasedEvent;	}
		}
	}
}
