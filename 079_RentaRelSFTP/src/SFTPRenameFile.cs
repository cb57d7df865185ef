/*
 * Renames one remote file as a custom action: Validate requires both names, and OnExecute expands
 * them and asks the connection to rename the file.
 */
namespace RentaRel.SFTP
{
	/// <summary>
	/// A custom action that is used to rename a file on an SFTP server.
	/// </summary>
	public class SFTPRenameFile : FBSFTPBase
	{
		#region Overrides of FBSFTPBase

		public override void Validate()
		{
			if (string.IsNullOrEmpty(GetString("OldRemoteFile")))
			{
				SendValidationError("OldRemoteFile", "The remote file to rename has not been provided.");
			}
			if (string.IsNullOrEmpty(GetString("NewRemoteFile")))
			{
				SendValidationError("NewRemoteFile", "The new name to give the file has not been provided.");
			}
		}

		protected override bool OnExecute(FBSFTPObject connectionObject)
		{
			string oldRemoteFile = ExpandProperty("OldRemoteFile");
			string newRemoteFile = ExpandProperty("NewRemoteFile");
			SendMessage("Renaming " + oldRemoteFile + " to " + newRemoteFile, RentaRel.CustomActionApi.MessageType.msgVerbose);
			// A failed rename is logged as an error and makes the action report failure; other
			// exception types are not caught here.
			try
			{
				connectionObject.RenameFile(oldRemoteFile, newRemoteFile);
			}
			catch (FBSFTPOperationException e)
			{
				SendMessage(e.Message, RentaRel.CustomActionApi.MessageType.msgError);
				return false;
			}
			
			SendCompleteMessage("File renamed.");
			return true;
		}
		#endregion
	}
}
