/*
 * Keeps an ordered list of TElXMLEncapsulatedPKIData objects that the list owns. Delete, Clear and
 * Destroy call Free on the items, so a caller must not free an item that is still in the list.
 * Assign empties this list and fills it with new items, each built with the given version and
 * copied from the source item, so after Assign the two lists hold different objects.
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
	public class TElXMLEncapsulatedPKIDataList : SBUtils.TSBDisposableBase
	{
		protected ArrayList FPKIDatas;
		protected int GetCount()
		{
			return FPKIDatas.Count;
		}

		protected TElXMLEncapsulatedPKIData GetPKIData(int Index)
		{
			TElXMLEncapsulatedPKIData result;
			// The valid range is 0 to Count-1. For example, with 3 items index 3 throws and does
			// not return null.
			if ((Index >= 0) && (Index < Count))
			{
				result = FPKIDatas[Index] as TElXMLEncapsulatedPKIData;
			}
			else
			{
				throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
			}

			return result;
		}

		public TElXMLEncapsulatedPKIDataList()
		{
			FPKIDatas = new ArrayList();
		}

		public override void Destroy()
		{
			Clear();
			object dummy = FPKIDatas;
			SBUtils.__Global.FreeAndNil(ref dummy);
			FPKIDatas = (ArrayList)dummy;
			base.Destroy();
		}

		public void Assign(TElXMLEncapsulatedPKIDataList Source, short AVersion)
		{
			// Existing items are freed first, so Assign replaces the contents rather than
			// appending.
			Clear();
			TElXMLEncapsulatedPKIData lPKIData;
			int I;

			for (I = 0; I <= Source.FPKIDatas.Count - 1; I++)
			{
				// Each new item takes AVersion, not the source item's version, before the source
				// item's content is assigned onto it.
				lPKIData = new TElXMLEncapsulatedPKIData(AVersion);
				lPKIData.Assign(Source.FPKIDatas[I] as TElXMLEncapsulatedPKIData);
				FPKIDatas.Add(lPKIData);
			}
		}

		public int Add(TElXMLEncapsulatedPKIData APKIData)
		{
			int result;
			// A null item is not stored, and -1 signals that. Otherwise the ArrayList index of the
			// new item is returned.
			if (APKIData != null)
			{
				result = FPKIDatas.Add(APKIData);
			}
			else
			{
				result = -1;
			}

			return result;
		}

		public virtual void Insert(int Index, TElXMLEncapsulatedPKIData APKIData)
		{
			FPKIDatas.Insert(Index, APKIData);
		}

		public virtual void Delete(int Index)
		{
			if ((Index >= 0) && (Index < Count))
			{
				(FPKIDatas[Index] as TElXMLEncapsulatedPKIData).Free();
				FPKIDatas.RemoveAt(Index);
			}
			else
			{
				throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
			}
		}

		public virtual void Clear()
		{
			// Lets Clear run harmlessly once Destroy has released the ArrayList and set the field
			// to null.
			if (FPKIDatas == null)
			{
				return;
			}

			for (int I = 0; I <= FPKIDatas.Count - 1; I++)
			{
				(FPKIDatas[I] as TElXMLEncapsulatedPKIData).Free();
				FPKIDatas[I] = null;
			}

			FPKIDatas.Clear();
		}

		public int Count
		{
			get
			{
				return GetCount();
			}
		}

		[IndexerName("PKIData")]
		public TElXMLEncapsulatedPKIData this[int Index]
		{
			get
			{
				return GetPKIData(Index);
			}
		}

	}
}
