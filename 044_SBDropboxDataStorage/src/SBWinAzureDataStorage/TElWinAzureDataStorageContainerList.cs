using System;
using System.Collections.Generic;
using SBStringList;

namespace SBWinAzureDataStorage
{
	/// <summary>
	/// The containers a listing returned, each tied to the storage that listed them.
	/// </summary>
	public class TElWinAzureDataStorageContainerList : SBUtils.TSBDisposableBase
	{
		protected internal TElWinAzureDataStorage FStorage;
		protected internal List<TElWinAzureDataStorageContainer> FList = new List<TElWinAzureDataStorageContainer>();

		public TElWinAzureDataStorageContainerList(TElWinAzureDataStorage Storage)
		{
			FStorage = Storage;
		}

		public void AddContainer(string Name, string Address, DateTime LastModified, string ETag, TElStringList Metadata)
		{
			TElWinAzureDataStorageContainer C = new TElWinAzureDataStorageContainer(FStorage);
			C.FName = Name;
			C.FAddress = Address;
			C.FLastModified = LastModified;
			C.FETag = ETag;
			if (Metadata != null)
				C.FMetadata.Assign(Metadata);
			FList.Add(C);
		}

		public int Count
		{
			get { return FList.Count; }
		}

		public TElWinAzureDataStorageContainer get_Containers(int Index)
		{
			return FList[Index];
		}
	}
}
