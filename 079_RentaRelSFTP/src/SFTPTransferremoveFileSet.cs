using RentaRel.CustomActionApi.Interop;

namespace RentaRel.SFTP
{
	/// <summary>
	/// A custom action that is used to remove files from an SFTP server. The action will retrieve a file set by name
	/// and then remove the files specified in the file set from the SFTP server.
	/// </summary>
	public class SFTPTransferremoveFileSet : FBSFTPBase
	{
		#region Overrides of FBSFTPBase

		public override void Validate()
		{
			if(string.IsNullOrEmpty(GetString("FileSetName")))
			{
				SendValidationError("FileSetName", "The FileSet to use has not been provided.");
				return;
			}
		}

		/// <summary>
		/// A failure on one file only logs a warning and the loop goes on to the next file, so the
		/// action still returns true.
		/// </summary>
		protected override bool OnExecute(FBSFTPObject connectionObject)
		{
			string fileSetName = (string) GetProperty("FileSetName");
			IFileSet remotefileSet = GetFileSet(fileSetName);
			// A missing file set is a hard failure, reported before any message group is opened.
			if (remotefileSet == null)
			{
				Context.SendLogMessage("Unable to access FileSet: " + fileSetName, StatusType.stFailed);
				return false;
			}
			StartMessageGroup("Removing files from FileSet: " + fileSetName);
			try
			{
				for (int index = 0; index < remotefileSet.Count; index++)
				{
					string fileName = remotefileSet.get_FileName(index);
					try
					{
						connectionObject.RemoveFile(fileName);
						SendMessage("Removed [" + fileName + "]", RentaRel.CustomActionApi.MessageType.msgVerbose);
					}
					catch (FBSFTPOperationException e)
					{
						SendMessage("Failed to remove file '" + fileName + "': " + e.Message, RentaRel.CustomActionApi.MessageType.msgWarning);
					}
				}
			}
			finally
			{
				EndMessageGroup();
			}
			// The count is the size of the file set, failed removals included, not the number
			// actually removed.
			SendCompleteMessage("Removed " + remotefileSet.Count + " Files");
			return true;
		}
		#endregion
	}
}
