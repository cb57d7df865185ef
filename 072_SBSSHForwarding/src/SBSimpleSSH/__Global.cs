/*
 * Holds the error message texts of the simple SSH component for connection failure, tunnel
 * opening, not connected, unassigned key validation and command timeout. It has no logic or state.
 */
using SBUtils;
using SBConstants;
using SBSSHClient;
using SBSSHKeyStorage;

namespace SBSimpleSSH
{
	public static class __Global
	{
		#region Const

		internal const string SConnFailed = "SSH connection failed due to error";
		internal const string SConnError = "SSH connection error";
		/// <summary>
		/// %d is a printf-style marker, not a {0} composite-format index.
		/// </summary>
		internal const string SFailedToOpenTunnel = "Failed to open SSH tunnel due to error %d";
		internal const string SNotConnected = "SSH component not connected";
		internal const string SOnKeyValidateNotAssigned = "OnKeyValidate event handler is not assigned to the event";
		internal const string SUnassignedValidationHandler = "Key validation handler is not assigned. Please handle the OnKeyValidate event and implement proper key validation code there.";
		/// <summary>
		/// Used when a command runs longer than its allowed time.
		/// </summary>
		internal const string SCommandExecutionTimeoutExceeded = "Command execution timeout exceeded";

		#endregion

	}
}
