using System;
using System.Collections.Generic;
using OpenMcdf;

namespace SBCompoundFile
{
	/// <summary>A storage (folder) entry: holds streams and sub-storages.</summary>
	public class TElCompoundFileStorageEntry : TElCompoundFileCustomEntry
	{
		protected internal Storage FCFStorage;
		private List<TElCompoundFileCustomEntry> FChildren;

		protected internal TElCompoundFileStorageEntry(TElCompoundFileStorage Storage, TElCompoundFileStorageEntry Parent, Storage CFStorage, string Name)
			: base(Storage, Parent, Name)
		{
			FCFStorage = CFStorage;
		}

		public bool StreamExists(string Name)
		{
			EntryInfo Info;
			return FCFStorage.TryGetEntryInfo(Name, out Info) && Info.Type == EntryType.Stream;
		}

		public TElCompoundFileStreamEntry CreateStream(string Name)
		{
			FChildren = null;
			return new TElCompoundFileStreamEntry(FStorage, this, Name, FCFStorage.CreateStream(Name));
		}

		public TElCompoundFileStorageEntry CreateSubStorage(string Name)
		{
			FChildren = null;
			return new TElCompoundFileStorageEntry(FStorage, this, FCFStorage.CreateStorage(Name), Name);
		}

		/// <summary>The children in directory order; null when there are none.</summary>
		public TElCompoundFileCustomEntry GetFirstChild()
		{
			FChildren = new List<TElCompoundFileCustomEntry>();
			foreach (EntryInfo Info in FCFStorage.EnumerateEntries())
			{
				if (Info.Type == EntryType.Storage)
					FChildren.Add(new TElCompoundFileStorageEntry(FStorage, this, FCFStorage.OpenStorage(Info.Name), Info.Name));
				else
					FChildren.Add(new TElCompoundFileStreamEntry(FStorage, this, Info.Name, null));
			}
			return FChildren.Count > 0 ? FChildren[0] : null;
		}

		public TElCompoundFileCustomEntry GetNextEntry(TElCompoundFileCustomEntry Entry)
		{
			if (FChildren == null)
				GetFirstChild();
			int I = FChildren.IndexOf(Entry);
			return I >= 0 && I + 1 < FChildren.Count ? FChildren[I + 1] : null;
		}

		public Guid CLSID
		{
			get { return FCFStorage.CLSID; }
		}
	}
}
