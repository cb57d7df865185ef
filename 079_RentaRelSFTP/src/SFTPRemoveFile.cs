/*
 * Action that deletes one remote file named by the expanded RemoteFile property. A wrapped failure
 * is reported as a message and returns false; on success a completion message is sent.
 */
using RentaRel.CustomActionApi;

namespace RentaRel.SFTP
{
    public class SFTPRemoveFile : FBSFTPBase
    {
        public override void Validate()
        {
            if (string.IsNullOrEmpty(GetString("RemoteFile")))
                SendValidationError("Remote File", "The remote file to delete has not been provided.");
        }

        protected override bool OnExecute(FBSFTPObject connectionObject)
        {
            // Expanded at run time, whereas Validate checks only the raw value.
            var path = ExpandProperty("RemoteFile");
            SendMessage("Removing " + path, MessageType.Fine);

            try
            {
                connectionObject.RemoveFile(path);
            }
            catch (FBSFTPOperationException e)
            {
                SendMessage(e.Message);
                return false;
            }

            SendCompleteMessage("File removed.");
            
            return true;
        }
    }
}
