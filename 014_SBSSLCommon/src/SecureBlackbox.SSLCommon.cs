/*
 * Pools byte arrays by exact length so buffers can be handed out, returned and resized without
 * always allocating. GetArray and ResizeArray reuse a vacant entry of the requested length after
 * zeroing it, or else allocate a new entry and add it to the list. ReleaseArray marks the matching
 * entry vacant again, matching by reference rather than by content. Every pooled path walks the
 * list between WaitToWrite and Done on the shared resource. When Enabled is false, each call falls
 * back to plain allocation and nothing is tracked.
 */
using System;
using SBUtils;
using SBConstants;
using SBTypes;
using System.Runtime.InteropServices;
using System.Collections;
using SBSharedResource;

namespace SBSSLCommon
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElSSLMemoryManager: TSBDisposableBase
	{
		/// <summary>
		/// Holds TElSSLArrayInfo entries; each one is either handed out (FVacant false) or waiting
		/// for reuse.
		/// </summary>
		protected ArrayList FAllocatedArrays;
		protected TElSharedResource FSharedResource;
		protected bool FEnabled;
		/// <summary>
		/// Once the list holds more entries than this, released arrays are dropped instead of kept;
		/// defaults to 100.
		/// </summary>
		protected int FMaxCount;

		protected void LockArrays()
		{
			FSharedResource.WaitToWrite();
		}

		protected void UnlockArrays()
		{
			FSharedResource.Done();
		}

		public TElSSLMemoryManager() : base()
		{
			FAllocatedArrays = new ArrayList();
			FSharedResource = new TElSharedResource();
			FEnabled = true;
			FMaxCount = 100;
		}

		/// <summary>
		/// Entries are freed under the lock, and the lock is released before the shared resource
		/// that provides it is freed.
		/// </summary>
		public override void Destroy()
		{
			LockArrays();
			try
			{
				int i;
				for (i = 0; i <= FAllocatedArrays.Count - 1; i++)
					((TElSSLArrayInfo)(FAllocatedArrays[i])).Free();
				FAllocatedArrays.Clear();
			}
			finally
			{
				UnlockArrays();
			}
			{ Object __temp_obj = FAllocatedArrays; SBUtils.__Global.FreeAndNil(ref __temp_obj); FAllocatedArrays = (ArrayList)(__temp_obj); }
			{ Object __temp_obj = FSharedResource; SBUtils.__Global.FreeAndNil(ref __temp_obj); FSharedResource = (TElSharedResource)(__temp_obj); }
			base.Destroy();

		}

		/// <summary>
		/// Returns an array of exactly Len bytes, all zero. With a vacant 16-byte entry in the
		/// pool, GetArray(16) returns that same array cleared and marks it taken; with none, a new
		/// 16-byte array is created and recorded.
		/// </summary>
		public byte[] GetArray(int Len)
		{
			byte[] result = null;
			if (FEnabled)
			{
				LockArrays();
				try
				{
					TElSSLArrayInfo info = null;
					int i;
					for (i = 0; i <= FAllocatedArrays.Count - 1; i++)
						if (((TElSSLArrayInfo)FAllocatedArrays[i]).FVacant && ((TElSSLArrayInfo)FAllocatedArrays[i]).FLength == Len)
						{
							info = ((TElSSLArrayInfo)FAllocatedArrays[i]);
							break;
						}
					if (info != null)
					{
						info.FVacant = false;
						result = info.FArray;
						{
							// Clearing keeps bytes left by the previous holder from reaching the
							// new caller.
							byte[] __range1 = result; int __n1 = __range1 == null ? 0 : __range1.Length; for (i = 0; i <= __n1 - 1; i++)
								result[i] = 0;
						}
					}
					else
					{
						info = new TElSSLArrayInfo();
						info.FOwner = this;
						SBUtils.__Global.SetLength(ref info.FArray, Len);
						info.FLength = Len;
						info.FVacant = false;
						result = info.FArray;
						FAllocatedArrays.Add(info);
					}
				}
				finally
				{
					UnlockArrays();
				}
			}
			else
			{
				// A fresh array is returned without being recorded, so a later ReleaseArray has
				// nothing to find in the list.
				SBUtils.__Global.SetLength(ref result, Len);
			}
			return result;
		}

		/// <summary>
		/// An array that is not in the list is not matched, and only the caller's variable is
		/// cleared.
		/// </summary>
		public void ReleaseArray(ref byte[] Arr)
		{
			if (FEnabled)
			{
				LockArrays();
				try
				{
					int i;
					for (i = 0; i <= FAllocatedArrays.Count - 1; i++)
						if (((TElSSLArrayInfo)FAllocatedArrays[i]).FArray == Arr)
						{
							((TElSSLArrayInfo)FAllocatedArrays[i]).FVacant = true;
							// With MaxCount 100 and 101 entries, the released entry is removed,
							// bringing the list back to 100; at or below the limit it stays for
							// reuse.
							if (FAllocatedArrays.Count > FMaxCount)
							{
								{ ((TElSSLArrayInfo)FAllocatedArrays[i]).FArray = null; ((TElSSLArrayInfo)FAllocatedArrays[i]).FLength = 0; };
								FAllocatedArrays[i] = null;
								FAllocatedArrays.RemoveAt(i);
							}
							break;
						}
				}
				finally
				{
					UnlockArrays();
				}
				Arr = null;
			}
			else
			{
				SBUtils.__Global.SetLength(ref Arr, 0);
				Arr = null;
			}
		}

		/// <summary>
		/// Gives Arr a pooled array of NewSize and copies the overlapping prefix. Shrinking 32 to
		/// 16 bytes copies 16; growing 16 to 32 copies 16 and leaves the rest zero.
		/// </summary>
		public void ResizeArray(ref byte[] Arr, int NewSize)
		{
			if (FEnabled)
			{
				LockArrays();
				try
				{
					int i;
					TElSSLArrayInfo orig = null;
					TElSSLArrayInfo vacant = null;
					for (i = 0; i <= FAllocatedArrays.Count - 1; i++)
					{
						// The else-if keeps Arr's own entry from being chosen as the target, and
						// the scan stops early only once both entries are found.
						if (((TElSSLArrayInfo)FAllocatedArrays[i]).FArray == Arr)
						{
							orig = ((TElSSLArrayInfo)FAllocatedArrays[i]);
						}
						else if (((TElSSLArrayInfo)FAllocatedArrays[i]).FVacant && ((TElSSLArrayInfo)FAllocatedArrays[i]).FLength == NewSize)
						{
							vacant = ((TElSSLArrayInfo)FAllocatedArrays[i]);
						}
						if (orig != null && vacant != null)
							break;
					}
					int count;
					// oldArr keeps the source for the copy after Arr is reassigned, even though
					// its entry is already marked vacant.
					var oldArr = Arr;
					if (orig != null)
						orig.FVacant = true;
					if (vacant != null)
					{
						Arr = vacant.FArray;
						vacant.FVacant = false;
						{
							byte[] __range1 = Arr; int __n1 = __range1 == null ? 0 : __range1.Length; for (i = 0; i <= __n1 - 1; i++)
								Arr[i] = 0;
						}
					}
					else
					{
						vacant = new TElSSLArrayInfo();
						vacant.FOwner = this;
						SBUtils.__Global.SetLength(ref vacant.FArray, NewSize);
						vacant.FLength = NewSize;
						vacant.FVacant = false;
						Arr = vacant.FArray;
						FAllocatedArrays.Add(vacant);
					}
					// A null Arr counts as length 0, so nothing is copied.
					count = (int)(SBUtils.__Global.Min(NewSize, oldArr == null ? 0 : oldArr.Length));
					SBUtils.__Global.SBMove(oldArr, 0, Arr, 0, count);
				}
				finally
				{
					UnlockArrays();
				}
			}
			else
			{
				SBUtils.__Global.SetLength(ref Arr, NewSize);
			}
		}

		/// <summary>
		/// Empties the list without calling Free; arrays callers still hold stop being tracked, so
		/// releasing them later matches nothing.
		/// </summary>
		public void ReleaseAll()
		{
			LockArrays();
			try
			{
				int i;
				for (i = 0; i <= FAllocatedArrays.Count - 1; i++)
				{
					{ ((TElSSLArrayInfo)FAllocatedArrays[i]).FVacant = false; ((TElSSLArrayInfo)FAllocatedArrays[i]).FLength = 0; ((TElSSLArrayInfo)FAllocatedArrays[i]).FArray = null; };
					FAllocatedArrays[i] = null;
				}
				FAllocatedArrays.Clear();
			}
			finally
			{
				UnlockArrays();
			}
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

		public int MaxCount
		{
			get
			{
				return FMaxCount;
			}
			set
			{
				FMaxCount = value;
			}
		}

	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class TElSSLArrayInfo: TSBDisposableBase
	{
		/// <summary>
		/// Set to the creating manager on every entry made by GetArray or ResizeArray.
		/// </summary>
		protected internal TElSSLMemoryManager FOwner;
		protected internal byte[] FArray;
		protected internal int FLength;
		protected internal bool FVacant;
	}	

}
