/*
 * Uploads the local files that match a mask, with optional recursion, to a remote directory in a
 * single connection call. While that call runs, OnFileOperation reports each file or directory the
 * connection handles and records the current local file. OnProgressChanged then uses that name to
 * label percentage updates.
 */
using SBTypes;
using RentaRel.CustomActionApi;

namespace RentaRel.SFTP
{
	/// <summary>
	/// A custom action that is used to upload a selection of files from a local directory to a folder on a SFTP server.
	/// </summary>
	public class SFTPUploadFiles : FBSFTPBase
	{
		private string _currentFile;

		#region Overrides of FBSFTPBase

		protected override void OnBeforeExecute()
		{
			_currentFile = null;
		}

		protected override bool OnExecute(FBSFTPObject connectionObject)
		{
			// Only the local path gets a trailing separator, so localPath + localMask reads as one
			// pattern in messages; remotePath is passed as it was expanded.
			string localPath = FBSFTPUtils.IncludeTrailingSlash(ExpandProperty("LocalPath"));
			string localMask = ExpandProperty("LocalMask");
			string remotePath = ExpandProperty("RemotePath");
			bool caseSensitive = (bool)GetProperty("CaseSensitive");
			bool recursive = (bool)GetProperty("Recursive");
			int mode = (int)GetProperty("UploadMode");
			// Both stored integers are cast straight to library enums, so their numbers must match
			// the values of those enums.
			int caseConversion = (int)GetProperty("CaseConversion");

			connectionObject.AsciiMode = AsciiMode;
			StartMessageGroup("Uploading files from: " + localPath + localMask);
			try
			{
				connectionObject.UploadFiles(localPath, localMask, remotePath, caseSensitive, recursive, (TSBFileTransferMode)mode, (TSBCaseConversion)caseConversion);
			}
			catch (FBSFTPOperationException e)
			{
				SendMessage(e.Message, MessageType.msgError);
				return false;
			}
			finally
			{
				EndMessageGroup();
			}
			SendMessage("Files uploaded from: " + localPath + localMask + " to: " + remotePath, MessageType.msgMajorInfo);
			return true;
		}
		#endregion

		#region Overrides of FBSFTPBase

		protected override void OnProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			base.OnProgressChanged(sender, e);
			// Progress that arrives before the first file event, when no name has been recorded,
			// is ignored.
			if (e.Cancel || string.IsNullOrEmpty(_currentFile) || e.Total <= 0)
			{
				return;
			}
			var progressValue = e.Current == 0 ? 0 : (int)((e.Current * 100) / e.Total);
			Context.SendProgressMessage("Uploading " + _currentFile, progressValue);
		}
		#endregion
		#region Overrides of FBSFTPBase

		protected override void OnFileOperation(object sender, FileOperationEventArgs e)
		{
			base.OnFileOperation(sender, e);
			// An event with no local path but a remote path is treated as directory creation and
			// reported before the Cancel and Skip checks, and it leaves _currentFile unchanged.
			if(string.IsNullOrEmpty(e.LocalPath) && !string.IsNullOrEmpty(e.RemotePath))
			{
				// directory creation
				Context.SendProgressMessage("Creating directory " + e.RemotePath, 0);
				return;
			}
			// Skipped or cancelled files are not announced and do not replace the recorded name.
			if(e.Cancel || e.Skip)
			{
				return;
			}
			Context.SendProgressMessage("Uploading " + e.LocalPath, 0);
			SendMessage("Uploading file: " + e.LocalPath, MessageType.msgVerbose);
			_currentFile = e.LocalPath;
		}
		#endregion
		#region Overrides of FBSFTPBase

		public override void Validate()
		{
			if (string.IsNullOrEmpty(GetString("LocalPath")))
			{
				SendValidationError("LocalPath", "The path of the local directory has not been provided.");
			}
			if (string.IsNullOrEmpty(GetString("LocalMask")))
			{
				SendValidationError("LocalMask", "The local file mask has not been provided.");
			}
			if (string.IsNullOrEmpty(GetString("RemotePath")))
			{
				SendValidationError("RemotePath", "The path to the remote directory where the files are to be uploaded has not been provided.");
			}
		}
		#endregion
	}
}
