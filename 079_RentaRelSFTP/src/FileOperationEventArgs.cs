/*
 * Event data for one file step of a transfer: the remote and local paths, plus Skip and Cancel
 * flags that handlers may set.
 */
using System;

namespace RentaRel.SFTP
{
	public sealed class FileOperationEventArgs : EventArgs
	{
		public FileOperationEventArgs(string remotePath, string localPath)
		{
			RemotePath = remotePath;
			LocalPath = localPath;
			Skip = false;
			Cancel = false;
		}

		public string RemotePath { get; }
		public string LocalPath { get; }
		public bool Skip { get; set; }
		public bool Cancel { get; set; }
	}
}
