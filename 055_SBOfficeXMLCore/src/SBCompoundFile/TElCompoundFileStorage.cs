using System;
using System.IO;
using OpenMcdf;
using SBUtils;

namespace SBCompoundFile
{
	/// <summary>
	/// A compound file (MS-CFB) on a stream; the sector, FAT and directory work is done by the
	/// OpenMcdf package underneath. Changes are written when the storage is freed.
	/// </summary>
	public class TElCompoundFileStorage : TSBDisposableBase
	{
		private RootStorage FRoot;
		private TElCompoundFileStorageEntry FRootEntry;

		/// <summary>Starts an empty compound file on Stream; Version is the major version (3: 512-byte sectors, 4: 4096).</summary>
		public void CreateNew(Stream Stream, int Version)
		{
			Close();
			FRoot = RootStorage.Create(Stream, Version == 4 ? OpenMcdf.Version.V4 : OpenMcdf.Version.V3, StorageModeFlags.LeaveOpen);
			FRootEntry = new TElCompoundFileStorageEntry(this, null, FRoot, "Root Entry");
		}

		public void Open(Stream Stream)
		{
			Close();
			FRoot = RootStorage.Open(Stream, StorageModeFlags.LeaveOpen);
			FRootEntry = new TElCompoundFileStorageEntry(this, null, FRoot, "Root Entry");
		}

		public void Close()
		{
			if (FRoot != null)
				FRoot.Dispose();
			FRoot = null;
			FRootEntry = null;
		}

		public override void Destroy()
		{
			Close();
			base.Destroy();
		}

		public TElCompoundFileStorageEntry RootEntry
		{
			get { return FRootEntry; }
		}
	}
}
