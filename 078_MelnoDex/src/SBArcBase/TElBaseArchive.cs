using System;
using System.ComponentModel;
using System.IO;
using SBUtils;

namespace SBArcBase
{
	/// <summary>
	/// Base of the archive readers and writers: the stream the archive lives in, whether it is
	/// owned and open, and the root of its directory tree.
	/// </summary>
	public class TElBaseArchive : TSBComponentBase
	{
		protected internal Stream FWorkStream;
		protected internal bool FOwnStream;
		protected internal bool FOpened;
		protected internal bool FIsReadOnly;
		protected internal TElArchiveDirectoryEntry FDirectory;

		public TElBaseArchive() : this(null)
		{
		}

		public TElBaseArchive(TSBComponentBase AOwner) : base(AOwner)
		{
			FWorkStream = null;
			FOwnStream = false;
			FOpened = false;
			FIsReadOnly = false;
		}

		public virtual void Open(string FileName, bool ReadOnly)
		{
		}

		public void Open(string FileName)
		{
			Open(FileName, false);
		}

		public virtual void Open(Stream Stream)
		{
		}

		public virtual void Close()
		{
		}

		public bool Opened
		{
			get { return FOpened; }
		}

		public bool IsReadOnly
		{
			get { return FIsReadOnly; }
		}

		public virtual MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}

		/// <summary>The class reference of an archive kind: its type and how to make one.</summary>
		public class MetaClass
		{
			internal static readonly MetaClass fInstance = new MetaClass();

			public MetaClass()
			{
			}

			public virtual Type ActualType
			{
				get { return typeof(TElBaseArchive); }
			}

			public virtual object @new(TSBComponentBase AOwner)
			{
				return new TElBaseArchive(AOwner);
			}
		}
	}
}
