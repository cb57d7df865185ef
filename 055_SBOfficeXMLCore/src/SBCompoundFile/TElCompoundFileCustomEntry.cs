using System;

namespace SBCompoundFile
{
	/// <summary>A directory entry of a compound file: a storage or a stream.</summary>
	public abstract class TElCompoundFileCustomEntry
	{
		protected internal TElCompoundFileStorage FStorage;
		protected internal TElCompoundFileStorageEntry FParent;
		protected internal string FName;

		protected TElCompoundFileCustomEntry(TElCompoundFileStorage Storage, TElCompoundFileStorageEntry Parent, string Name)
		{
			FStorage = Storage;
			FParent = Parent;
			FName = Name;
		}

		public string Name
		{
			get { return FName; }
		}

		public TElCompoundFileStorageEntry Parent
		{
			get { return FParent; }
		}

		public TElCompoundFileStorage Storage
		{
			get { return FStorage; }
		}
	}
}
