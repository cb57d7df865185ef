/*
 * Action that queries free space for the expanded Path on the shared connection and logs the bytes
 * available to the user. It then stores the five figures of the reply into variables. Each
 * variable name comes from its own property, and a blank name skips that figure. A failed query is
 * reported as a message, stores nothing, and makes the action return false.
 */
using RentaRel.CustomActionApi;

namespace RentaRel.SFTP
{
    public class SFTPGetSpaceFree : FBSFTPBase
    {
        protected override bool OnExecute(FBSFTPObject connectionObject)
        {
            string path = ExpandProperty("Path");
            var spaceAvailable = new SBSftpCommon.TElSftpSpaceAvailableReply();

            SendMessage($"Querying available space in {path}", MessageType.Fine);
            try
            {
                connectionObject.QueryAvailableSpace(path, spaceAvailable);
            }
            catch (FBSFTPOperationException e)
            {
                SendMessage(e.Message);
                return false;
            }

            SendMessage($"Bytes Available To User:{spaceAvailable.BytesAvailableToUser}", MessageType.Info);
            SetVariableWithNameFromProperty("UnusedBytesAvailableToUserVariable", spaceAvailable.UnusedBytesAvailableToUser);
            SetVariableWithNameFromProperty("BytesAvailableToUserVariable", spaceAvailable.BytesAvailableToUser);
            SetVariableWithNameFromProperty("BytesOnDeviceVariable", spaceAvailable.BytesOnDevice);
            SetVariableWithNameFromProperty("UnusedBytesOnDeviceVariable", spaceAvailable.UnusedBytesOnDevice);
            SetVariableWithNameFromProperty("BytesPerAllocationUnitVariable", spaceAvailable.BytesPerAllocationUnit);

            return true;
        }

        /// <summary>
        /// Uses the property's raw string as the variable name, without expansion, unlike Path.
        /// </summary>
        private void SetVariableWithNameFromProperty(string property, object value)
        {
            var variableName = GetString(property);
            if (string.IsNullOrEmpty(variableName))
                return;
            Context.SetVariable(variableName, value);
        }

        /// <summary>
        /// Checks the raw, unexpanded Path, so a value that expands to empty at run time still
        /// passes.
        /// </summary>
        public override void Validate()
        {
            if (string.IsNullOrEmpty(GetString("Path")))
                SendValidationError("Path", "No path has been provided.");
        }
    }
}
