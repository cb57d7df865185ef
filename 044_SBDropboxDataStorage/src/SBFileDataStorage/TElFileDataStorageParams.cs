using SBUtils;

namespace SBFileDataStorage
{
	/// <summary>
	/// What a file storage operation works on when it gets no object: the object's name, the
	/// other object's name (a copy's destination), the ETag the caller expects the object to
	/// have (empty for none) and, back from a write, the object's new ETag.
	/// </summary>
	public class TElFileDataStorageParams : TSBDisposableBase
	{
		protected internal string FObjName;
		protected internal string FOtherObjName;
		protected internal byte[] FETag;
		protected internal byte[] FNewETag = new byte[0];

		public TElFileDataStorageParams(string ObjName) : this(ObjName, "", null)
		{
		}

		public TElFileDataStorageParams(string ObjName, string OtherObjName) : this(ObjName, OtherObjName, null)
		{
		}

		public TElFileDataStorageParams(string ObjName, string OtherObjName, byte[] ETag)
		{
			FObjName = ObjName;
			FOtherObjName = OtherObjName;
			FETag = ETag ?? new byte[0];
		}

		public string ObjName { get { return FObjName; } }

		public string OtherObjName { get { return FOtherObjName; } }

		public byte[] ETag { get { return FETag; } }

		public byte[] NewETag { get { return FNewETag; } }
	}
}
