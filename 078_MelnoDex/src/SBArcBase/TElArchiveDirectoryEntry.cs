using System;
using System.Collections;
using SBUtils;

namespace SBArcBase
{
	/// <summary>
	/// A node of an archive's directory tree: a file, or a folder holding entries. The archive
	/// kinds keep their own header data and answer the abstract getters and setters.
	/// </summary>
	public abstract class TElArchiveDirectoryEntry : TSBDisposableBase
	{
		protected internal TElBaseArchive FOwner;
		protected internal TElArchiveDirectoryEntry FParent;
		protected internal ArrayList FEntries;
		protected internal bool FIsDirectory;

		public TElArchiveDirectoryEntry(TElBaseArchive Owner) : base()
		{
			FOwner = Owner;
			FParent = null;
			FEntries = new ArrayList();
			FIsDirectory = false;
		}

		public override void Destroy()
		{
			FEntries.Clear();
			FParent = null;
			FOwner = null;
			base.Destroy();
		}

		protected internal abstract ulong GetCompressedSize();
		protected internal abstract void SetCompressedSize(ulong Value);
		protected internal abstract DateTime GetFileDateCreated();
		protected internal abstract void SetFileDateCreated(DateTime Value);
		protected internal abstract DateTime GetFileDateModified();
		protected internal abstract void SetFileDateModified(DateTime Value);
		protected internal abstract DateTime GetFileDateAccessed();
		protected internal abstract void SetFileDateAccessed(DateTime Value);
		protected internal abstract string GetFileName();
		protected internal abstract void SetFileName(string Value);
		protected internal abstract ulong GetFileSize();
		protected internal abstract void SetFileSize(ulong Value);
		protected internal abstract bool GetIsDirectory();
		protected internal abstract void SetIsDirectory(bool Value);

		/// <summary>Frees the children; descendants also drop their own name indexes.</summary>
		protected internal virtual void ClearEntries()
		{
			foreach (TElArchiveDirectoryEntry Entry in FEntries)
				Entry.Free();
			FEntries.Clear();
		}

		protected internal void AddEntry(TElArchiveDirectoryEntry Entry)
		{
			Entry.FParent = this;
			FEntries.Add(Entry);
		}

		protected internal TElArchiveDirectoryEntry InternalGetEntries(int Index)
		{
			return (TElArchiveDirectoryEntry)FEntries[Index];
		}

		/// <summary>Takes Entry out of this folder and frees it.</summary>
		protected internal bool InternalRemoveEntry(TElArchiveDirectoryEntry Entry)
		{
			int Index = FEntries.IndexOf(Entry);
			if (Index < 0)
				return false;
			FEntries.RemoveAt(Index);
			Entry.Free();
			return true;
		}

		public int EntriesCount
		{
			get { return FEntries.Count; }
		}

		public TElBaseArchive Owner
		{
			get { return FOwner; }
		}

		public string FileName
		{
			get { return GetFileName(); }
			set { SetFileName(value); }
		}

		public bool IsDirectory
		{
			get { return GetIsDirectory(); }
			set { SetIsDirectory(value); }
		}

		public ulong FileSize
		{
			get { return GetFileSize(); }
			set { SetFileSize(value); }
		}

		public ulong CompressedSize
		{
			get { return GetCompressedSize(); }
			set { SetCompressedSize(value); }
		}

		public DateTime FileDateCreated
		{
			get { return GetFileDateCreated(); }
			set { SetFileDateCreated(value); }
		}

		public DateTime FileDateModified
		{
			get { return GetFileDateModified(); }
			set { SetFileDateModified(value); }
		}

		public DateTime FileDateAccessed
		{
			get { return GetFileDateAccessed(); }
			set { SetFileDateAccessed(value); }
		}
	}
}
