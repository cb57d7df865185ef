using System;

namespace SBCustomFSAdapter
{
	/// <summary>
	/// What the adapter knows of one file or folder. Attributes are DOS bits (1 read-only,
	/// 2 hidden, 4 system, 16 directory, 32 archive).
	/// </summary>
	public class TElVFSEntryInformation
	{
		protected internal string FName = "";
		protected internal string FFullName = "";
		protected internal long FSize;
		protected internal int FAttributes;
		protected internal TSBFileType FFileType = TSBFileType.ftUnknown;
		protected internal DateTime FDateCreated;
		protected internal DateTime FDateModified;
		protected internal DateTime FDateAccessed;
		protected internal int FAccessMode;
		protected internal string FOwnerName = "";

		public void Assign(TElVFSEntryInformation Source)
		{
			FName = Source.FName;
			FFullName = Source.FFullName;
			FSize = Source.FSize;
			FAttributes = Source.FAttributes;
			FFileType = Source.FFileType;
			FDateCreated = Source.FDateCreated;
			FDateModified = Source.FDateModified;
			FDateAccessed = Source.FDateAccessed;
			FAccessMode = Source.FAccessMode;
			FOwnerName = Source.FOwnerName;
		}

		public string Name { get { return FName; } set { FName = value; } }
		/// <summary>Path relative to the folder where a recursive listing started.</summary>
		public string FullName { get { return FFullName; } set { FFullName = value; } }
		public long Size { get { return FSize; } set { FSize = value; } }
		public int Attributes { get { return FAttributes; } set { FAttributes = value; } }
		public TSBFileType FileType { get { return FFileType; } set { FFileType = value; } }
		public DateTime DateCreated { get { return FDateCreated; } set { FDateCreated = value; } }
		public DateTime DateModified { get { return FDateModified; } set { FDateModified = value; } }
		public DateTime DateAccessed { get { return FDateAccessed; } set { FDateAccessed = value; } }
		public int AccessMode { get { return FAccessMode; } set { FAccessMode = value; } }
		public string OwnerName { get { return FOwnerName; } set { FOwnerName = value; } }
	}
}
