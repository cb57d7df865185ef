/*
 * Keeps an ordered list of TElXMLHashDataInfo objects that the list owns. Delete, Clear and
 * Destroy call Free on the items, so a caller must not free an item while it is still listed.
 * Reading goes through a bounds-checked indexer, exposed under the name HashDataInfo.
 */
using System;
using System.Runtime.CompilerServices;
using SBUtils;
using SBConstants;
using SBX509;
using SBCustomCertStorage;
using SBCryptoProv;
using SBRDN;
using SBHashFunction;
using SBMessages;
using SBBlowfish;
using SBAES;
using SBASN1Tree;
using SBCrypto;
using SBXMLCore;
using SBXMLTransform;
using SBXMLDefs;
using SBXMLSec;

namespace SBXMLAdES
{
	public class TElXMLHashDataInfoList : SBUtils.TSBDisposableBase
	{
		protected ArrayList FHashes;
		protected int GetCount()
		{
			return FHashes.Count;
		}

		protected TElXMLHashDataInfo GetHashDataInfo(int Index)
		{
			TElXMLHashDataInfo result;
			// The index must lie in 0 to Count-1. Otherwise the thrown EElXMLAdESError carries the
			// index in its message.
			if ((Index >= 0) && (Index < Count))
			{
				result = FHashes[Index] as TElXMLHashDataInfo;
			}
			else
			{
				throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
			}

			return result;
		}

		public TElXMLHashDataInfoList()
		{
			FHashes = new ArrayList();
		}

		public override void Destroy()
		{
			Clear();
			object dummy = FHashes;
			SBUtils.__Global.FreeAndNil(ref dummy);
			FHashes = (ArrayList)dummy;
			base.Destroy();
		}

		public int Add(TElXMLHashDataInfo AHashDataInfo)
		{
			int result;
			// A null item is rejected with -1 instead of a new position.
			if (AHashDataInfo != null)
			{
				result = FHashes.Add(AHashDataInfo);
			}
			else
			{
				result = -1;
			}

			return result;
		}

		public void Insert(int Index, TElXMLHashDataInfo AHashDataInfo)
		{
			FHashes.Insert(Index, AHashDataInfo);
		}

		public void Delete(int Index)
		{
			if ((Index >= 0) && (Index < Count))
			{
				(FHashes[Index] as TElXMLHashDataInfo).Free();
				FHashes.RemoveAt(Index);
			}
			else
			{
				throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
			}
		}

		public void Clear()
		{
			// Each item is freed and its slot set to null before the ArrayList itself is emptied.
			for (int I = 0; I <= FHashes.Count - 1; I++)
			{
				(FHashes[I] as TElXMLHashDataInfo).Free();
				FHashes[I] = null;
			}

			FHashes.Clear();
		}

		public int Count
		{
			get
			{
				return GetCount();
			}
		}

		[IndexerName("HashDataInfo")]
		public TElXMLHashDataInfo this[int Index]
		{
			get
			{
				return GetHashDataInfo(Index);
			}
		}

	}
}
