/*
 * Defines the stream type the adapter hands out as file handles: a SolFSStream whose Close first
 * gives the handle back to an owning adapter through ReleaseHandle and then closes the underlying
 * stream. The constructors only forward their arguments to the matching SolFSStream constructors.
 */
namespace SBSolFSAdapter
{
	using System.ComponentModel;
	using CBFS_Storage;
	using System.IO;
	using SBCustomFSAdapter;

	/// <summary>
	/// Represents the SolFS file streams.
	/// </summary>
	[ToolboxItem(false)]
	public class TElSolFSFileStream : SolFSStream
	{
		/// <summary>
		/// Owning adapter; when it is null, Close skips the ReleaseHandle step.
		/// </summary>
		protected TElCustomFileSystemAdapter FAdapter;
		/// <summary>
		/// ReleaseHandle runs before base.Close, so the adapter sees the handle while the stream is
		/// still open.
		/// </summary>
		public override void Close()
		{
			if (FAdapter != null)
			{
				(FAdapter as TElSolidFileSystemAdapter).ReleaseHandle(this);
			}
			base.Close();
		}
		/// <summary>
		/// Flag-style overload that passes the create, read, write and share-deny switches and the
		/// optional encryption, compression and cluster settings straight to SolFSStream.
		/// </summary>
		public TElSolFSFileStream(CBFS_Storage.SolFSStorage storage, string fileName, bool createNew, bool readEnabled, bool writeEnabled, bool shareDenyRead, bool shareDenyWrite, CBFS_Storage.SolFSEncryption encryption = CBFS_Storage.SolFSEncryption.etNone, string password = "", CBFS_Storage.SolFSCompression compression = CBFS_Storage.SolFSCompression.ctNone, int compressionLevel = 0, int pagesPerCluster = 0)
		: base(storage, fileName, createNew, readEnabled, writeEnabled, shareDenyRead, shareDenyWrite, encryption, password, compression, compressionLevel, pagesPerCluster)
	{
	}
		/// <summary>
		/// FileMode/FileAccess/FileShare overload that DoOpenFile calls, leaving the encryption and
		/// compression parameters at their defaults.
		/// </summary>
		public TElSolFSFileStream(CBFS_Storage.SolFSStorage storage, string fileName, System.IO.FileMode mode, System.IO.FileAccess access, System.IO.FileShare share, CBFS_Storage.SolFSEncryption encryption = CBFS_Storage.SolFSEncryption.etNone, string password = "", CBFS_Storage.SolFSCompression compression = CBFS_Storage.SolFSCompression.ctNone, int compressionLevel = 0, int pagesPerCluster = 0)
		: base(storage, fileName, mode, access, share, encryption, password, compression, compressionLevel, pagesPerCluster)
	{
	}
		/// <summary>
		/// Short overload with ReadWrite access and Read sharing by default; WriteFileTag and
		/// ReadFileTag use the base SolFSStream constructor instead.
		/// </summary>
		public TElSolFSFileStream(CBFS_Storage.SolFSStorage storage, string fileName, System.IO.FileMode mode, System.IO.FileAccess access = System.IO.FileAccess.ReadWrite, System.IO.FileShare share = System.IO.FileShare.Read)
		: base(storage, fileName, mode, access, share)
	{
	}
	}
}
