/*
 * Uploads every file of a named FileSet, keeping each file's path relative to the set's base
 * directory beneath a remote destination directory. Files are sent one at a time, and _currentFile
 * carries the name being sent to OnProgressChanged for its progress label.
 */
using System;
using SBTypes;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.SFTP
{
	/// <summary>
	/// A custom action that is used to upload a list of file based on a file set.
	/// </summary>
	public class SFTPUploadFileSet : FBSFTPBase
	{
		private string _currentFile;

		#region Overrides of FBSFTPBase

		public override void Validate()
		{
			if (string.IsNullOrEmpty(GetString("FileSetName")))
			{
				SendValidationError("FileSetName", "The FileSet to use has not been provided.");
			}
			if (string.IsNullOrEmpty(GetString("DestinationDirectory")))
			{
				SendValidationError("DestinationDirectory", "The path of the directory where the files are to be uploaded has not been provided.");
			}
		}

		protected override void OnBeforeExecute()
		{
			_currentFile = null;
		}

		protected override bool OnExecute(FBSFTPObject connectionObject)
		{
			string fileSetName = (string)GetProperty("FileSetName");
			IFileSet fileSet = GetFileSet(fileSetName);
			if (fileSet == null)
			{
				Context.SendLogMessage("Unable to access FileSet: " + fileSetName, StatusType.stFailed);
				return false;
			}
			// The mode is read once and cast for every upload in the set.
			var mode = (int)GetProperty("UploadMode");
			connectionObject.AsciiMode = AsciiMode;

			string baseDestinationDirectory = FBSFTPUtils.IncludeTrailingSlash(ExpandProperty("DestinationDirectory"));
			// Each file name is assumed to begin with the expanded base directory, and this many
			// characters are cut from its front.
			int baseDirectoryLength = fileSet.ExpandedBaseDirectory.Length;
			StartMessageGroup("Uploading files from FileSet: " + fileSetName);
			try
			{
				for (int index = 0; index < fileSet.Count; index++)
				{
					_currentFile = fileSet.get_FileName(index);
					string uploadPath = baseDestinationDirectory;
					uploadPath += _currentFile.Remove(0, baseDirectoryLength);
					// For example, base C:\src\ (7 characters) and file C:\src\sub\a.txt leave
					// sub\a.txt; with destination /upload, the result after backslashes become
					// slashes is /upload/sub/a.txt.
					uploadPath = uploadPath.Replace("\\", "/");
					try
					{
						connectionObject.UploadFile(_currentFile, uploadPath, (TSBFileTransferMode)mode);
						SendMessage("Uploaded [" + _currentFile + "] to [" + uploadPath + "]", MessageType.msgMajorInfo);
					}
					catch (FBSFTPOperationException e)
					{
						SendMessage("Failed to upload file '" + _currentFile + "': " + e.Message, MessageType.msgError);
						// The first failed upload stops the whole set and returns failure, and the
						// finally block still closes the message group.
						return false;
					}
				}
			}
			finally
			{
				EndMessageGroup();
			}
			// The count is the set's size, because reaching this point means every file was
			// uploaded.
			SendCompleteMessage(fileSet.Count + " Files Uploaded");
			return true;
		}
		#endregion

		#region Overrides of FBSFTPBase
		protected override void OnProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			base.OnProgressChanged(sender, e);
			if(e.Cancel)
			{
				return;
			}
			if (e.Total <= 0)
			{
				return;
			}
			var progressValue = e.Current == 0 ? 0 : (int)((e.Current * 100) / e.Total);
			Context.SendProgressMessage("Uploading " + _currentFile, progressValue);
		}
		#endregion
	}
}
