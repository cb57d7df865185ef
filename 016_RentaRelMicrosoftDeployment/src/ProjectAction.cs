/*
 * Updates an installer project file from the custom action's properties: OnValidate requires a
 * FilePath, and OnExecute expands that path, loads the file into a ProjectFile and rewrites a
 * fixed set of Product fields. Each field is changed in memory through one of three helpers
 * (string, version or boolean), and Save then writes everything in a single step. String and
 * version fields are skipped when their property expands to an empty value; boolean fields are
 * always written. Failures to resolve the file are logged and make OnExecute return false, while
 * the action never supports abort.
 */
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.MicrosoftDeployment
{
    /// <summary>
    /// Class that contains the custom action code
    /// </summary>
    public class ProjectAction : ICustomAction
    {
        /// <summary>
        /// Method called when the custom action is aborted.
        /// </summary>
        public void AbortAction(ICustomActionExecuteContext Context)
        {

        }
        /// <summary>
        /// Method called when the custom action is executed.
        /// </summary>
        public bool OnExecute(ICustomActionExecuteContext Context)
        {
            // Both failure branches below return, so oProject is always assigned by the time the
            // field updates run.
            ProjectFile oProject;
            string filePath = string.Empty;
            // An expansion that fails is reported as an unspecified path rather than a missing
            // file.
            if (Context.TryExpandExpression("Path", Context.Properties.PropertyAsString["FilePath"], true, out filePath))
            {
                if (System.IO.File.Exists(filePath))
                {
                    oProject = new ProjectFile(filePath);
                }
                else
                {
                    // An expanded path that names no existing file fails the action before any
                    // field is touched.
                    Context.SendLogMessage($"File: {filePath} does not exist", StatusType.statusFailure);
                    return false;
                }
            }
            else
            {
                Context.SendLogMessage("File path not specified", StatusType.statusFailure);
                return false;
            }

            // All updates change only the in-memory content; if UpdateField throws because a field
            // is missing, the exception leaves OnExecute before Save, so the file on disk stays
            // unchanged.
            this.UpdateVersionField(Context, oProject, "ProductVersion", "Product", "ProductVersion");
            this.UpdateStringField(Context, oProject, "ProductName", "Product", "ProductName");
            this.UpdateStringField(Context, oProject, "ProductCode", "Product", "ProductCode");
            this.UpdateStringField(Context, oProject, "PackageCode", "Product", "PackageCode");
            this.UpdateStringField(Context, oProject, "UpgradeCode", "Product", "UpgradeCode");
            this.UpdateStringField(Context, oProject, "Keywords", "Product", "Keywords");
            this.UpdateStringField(Context, oProject, "Comment", "Product", "ARPCOMMENTS");
            this.UpdateStringField(Context, oProject, "SupportURL", "Product", "ARPURLINFOABOUT");
            this.UpdateStringField(Context, oProject, "Title", "Product", "Title");
            this.UpdateStringField(Context, oProject, "Subject", "Product", "Subject");
            this.UpdateStringField(Context, oProject, "Manufacturer", "Product", "Manufacturer");
            this.UpdateStringField(Context, oProject, "Contact", "Product", "ARPCONTACT");
            this.UpdateBoolField(Context, oProject, "RestartWWW", "Product", "RestartWWWService");
            this.UpdateBoolField(Context, oProject, "RemovePrevious", "Product", "RemovePreviousVersions");
            this.UpdateBoolField(Context, oProject, "InstallAllUsers", "Product", "InstallAllUsers");

            // Save runs once, after every field update has succeeded.
            oProject.Save();

            Context.SendLogMessage($"Project File: {filePath} has been updated", StatusType.statusSuccess);
            return true;
        }
        /// <summary>
        /// Custom validation
        /// </summary>
        public bool OnValidate(ICustomActionValidateContext Context)
        {
            // Validation checks only that FilePath is non-empty; whether the file exists is
            // checked during execution.
            bool retVal = true;
            if (string.IsNullOrEmpty(Context.Properties.PropertyAsString["FilePath"]))
            {
                retVal = false;
                Context.SendValidationErrorMessage("File Path", @"The path of the project file must be specified");
            }
            return retVal;
        }
        /// <summary>
        /// Does the custom action support an abort
        /// </summary>
        public bool SupportsAbort()
        {
            // AbortAction is empty, which matches reporting that abort is not supported.
            return false;
        }

        /// <summary>
        /// The result of TryExpandExpression is not checked: this returns whatever the out
        /// parameter holds, and callers treat an empty string as "not set".
        /// </summary>
        private string GetExpandedValue(ICustomActionExecuteContext context, string property)
        {
            string ret = string.Empty;
            context.TryExpandExpression(property, context.Properties.PropertyAsString[property], false, out ret);
            return ret;
        }

        /// <summary>
        /// An empty or null expansion leaves the field untouched, so a blank property keeps the
        /// project's existing value.
        /// </summary>
        private void UpdateStringField(ICustomActionExecuteContext context, ProjectFile project, string property, string category, string field)
        {
            string value = GetExpandedValue(context, property);
            if (!string.IsNullOrEmpty(value))
            {
                context.SendLogMessage($"Setting property {category}.{field} to {value}", StatusType.statusInformation);
                project.UpdateField(category, field, value);
            }
        }

        /// <summary>
        /// The field is skipped on an empty value, as for strings, but the value may first be
        /// normalised.
        /// </summary>
        private void UpdateVersionField(ICustomActionExecuteContext context, ProjectFile project, string property, string category, string field)
        {
            string value = GetExpandedValue(context, property);
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            if (context.Properties.PropertyAsBoolean["EnsureVersionFormat"])
            {
                // Version needs to be in the form n.n.n
                System.Collections.Generic.List<string> items = new System.Collections.Generic.List<string>(value.Split(new char[] { '.' }));
                while (items.Count < 3)
                {
                    items.Add("0");
                }
                if (items.Count > 3)
                {
                    // Parts beyond the third are dropped rather than merged.
                    items.RemoveRange(3, items.Count - 3);
                }
                // PadLeft only lengthens, so a part such as "123" stays "123" instead of being cut
                // to two digits.
                for (int i = 0; i < 2; i++)
                {
                    items[i] = items[i].PadLeft(2, '0');
                }
                // The third part is padded to four digits, e.g. "3" becomes "0003".
                items[2] = items[2].PadLeft(4, '0');
                string newVersion = string.Join(".", items.ToArray());
                if (newVersion != value)
                {
                    context.SendLogMessage($"Converted {value} to {newVersion}", StatusType.statusInformation);
                }
                value = newVersion;
            }

            context.SendLogMessage($"Setting property {category}.{field} to {value}", StatusType.statusInformation);
            project.UpdateField(category, field, value);
        }

        private void UpdateBoolField(ICustomActionExecuteContext context, ProjectFile project, string property, string category, string field)
        {
            // Boolean fields have no empty case and are always written, so an unset property
            // writes its boolean value regardless.
            bool value = context.Properties.PropertyAsBoolean[property];

            context.SendLogMessage($"Setting property {category}.{field} to {value}", StatusType.statusInformation);
            // The text is upper-cased, so the field receives "TRUE" or "FALSE".
            project.UpdateField(category, field, value.ToString().ToUpper());
        }
    }
}
