/*
 * Action that removes a remote directory, optionally recursively, through the shared connection. A
 * wrapped failure is reported as a message and makes the action return false. On success a
 * completion message is sent.
 */
using RentaRel.CustomActionApi;

namespace RentaRel.SFTP
{
    public class SFTPRemoveDirectory : FBSFTPBase
    {
        public override void Validate()
        {
            if (string.IsNullOrEmpty(GetString("Path")))
                SendValidationError("Path", "The path of the directory to remove has not been provided.");
        }

        protected override bool OnExecute(FBSFTPObject connectionObject)
        {
            // The cast needs the Recursive property to hold a boolean; null or another type throws
            // outside the try.
            bool recursive = ((bool) GetProperty("Recursive"));
            var path = ExpandProperty("Path");
            SendMessage("Removing " + path, MessageType.Fine);

            try
            {
                connectionObject.RemoveDirectory(path, recursive);
            }
            catch (FBSFTPOperationException e)
            {
                SendMessage(e.Message);
                return false;
            }

            SendCompleteMessage("Directory removed.");
            
            return true;
        }
    }
}
