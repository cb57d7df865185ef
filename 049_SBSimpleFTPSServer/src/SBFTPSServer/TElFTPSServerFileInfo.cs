using System;
using SBUtils;

namespace SBFTPSServer {
	/// <summary>
	/// A file's entry as the FTPS server lists it. IncludedAttributes tells which fields the
	/// server asks for and the handler filled: 1 size, 2 name, 4 type, 8 modification date,
	/// 16 creation date, 32 Unix permissions.
	/// </summary>
	public class TElFTPSServerFileInfo : TSBDisposableBase
	{
		protected internal string FName = "";
		protected internal long FSize;
		protected internal TSBFTPSServerFileType FFileType;
		protected internal DateTime FModificationDate;
		protected internal DateTime FCreationDate;
		protected internal int FUnixPermissions;
		protected internal int FIncludedAttributes;

		public bool AttributeIncluded(int Attribute)
		{
			return (FIncludedAttributes & Attribute) != 0;
		}

		public string Name { get { return FName; } set { FName = value; } }
		public long Size { get { return FSize; } set { FSize = value; } }
		public TSBFTPSServerFileType FileType { get { return FFileType; } set { FFileType = value; } }
		public DateTime ModificationDate { get { return FModificationDate; } set { FModificationDate = value; } }
		public DateTime CreationDate { get { return FCreationDate; } set { FCreationDate = value; } }
		public int UnixPermissions { get { return FUnixPermissions; } set { FUnixPermissions = value; } }
		public int IncludedAttributes { get { return FIncludedAttributes; } set { FIncludedAttributes = value; } }
	}
}
