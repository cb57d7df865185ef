/*
 * Action that lists a remote directory through the shared connection, filtered by mask, case
 * sensitivity and entry kind. It logs each name inside a message group and can collect the names
 * into a variable. Listing failures become a message and a false result.
 */
using System.Text;
using RentaRel.CustomActionApi;

namespace RentaRel.SFTP
{
    public class SFTPListDirectory : FBSFTPBase
    {
        protected override bool OnExecute(FBSFTPObject connectionObject)
        {
            string path = FBSFTPUtils.IncludeTrailingSlash(ExpandProperty("RemotePath"));
            string mask = ExpandProperty("RemoteMask");
            // Each cast needs the property to hold a boolean. A missing value throws here, outside
            // the try, so it is not turned into a false result.
            bool caseSensitive = ((bool)GetProperty("CaseSensitive"));
            bool includeFiles = ((bool)GetProperty("IncludeFiles"));
            bool includeDirectories = ((bool)GetProperty("IncludeDirectories"));
            bool suppressParentDirs = ((bool)GetProperty("SuppressParentDirectories"));
            bool longFilenames = ((bool)GetProperty("LongFilenames"));
            string logListingToVariable = ExpandProperty("LogListingToVariable");

            StartMessageGroup("Listing files in: " + path + mask);

            try
            {
                // The listing is lazy, so connection errors surface in the foreach below, still
                // inside this try.
                var files = 
                    connectionObject.ListDirectory(path, mask, caseSensitive, includeFiles, includeDirectories);

                var builder = new StringBuilder();
                foreach (var file in files)
                {
                    // Filters on the short Name even when long names are being output.
                    if (suppressParentDirs && (file.Name == "." || file.Name == ".."))
                        continue;

                    var name = (longFilenames ? file.LongName : file.Name);
                    builder.AppendLine(name);

                    SendMessage(name, MessageType.Fine);
                }

                // Written only after every entry has been read. The value holds one name per line,
                // each ending in a line break.
                if (!string.IsNullOrEmpty(logListingToVariable))
                    Context.SetVariable(logListingToVariable, builder.ToString());
            }
            catch (FBSFTPOperationException e)
            {
                SendMessage(e.Message);
                return false;
            }
            finally
            {
                // Closes the group opened above on success, on a caught failure, and when any
                // other exception escapes.
                EndMessageGroup();
            }

            return true;
        }

        public override void Validate()
        {
            // Only the mask is required; an empty remote path is allowed.
            if (string.IsNullOrEmpty(GetString("RemoteMask")))
                SendValidationError("RemoteMask", "The remote mask has not been provided.");
        }
    }
}
