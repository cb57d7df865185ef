// Stand-in for the host's plug-in API (RentaRel.CustomActionApi.Interop): the status of a log line.
namespace RentaRel.CustomActionApi.Interop
{
	/// <summary>
	/// Four statuses; the other names are the spellings that the actions, written against several versions of
	/// the API, use for them.
	/// </summary>
	public enum StatusType
	{
		Information = 0,
		None = 0,
		statusNoChange = 0,
		statusInformation = 0,
		stInformation = 0,

		Success = 1,
		Ok = 1,
		statusOk = 1,
		statusSuccess = 1,
		stSuccess = 1,

		Warning = 2,
		statusWarning = 2,

		Error = 3,
		Fail = 3,
		Failed = 3,
		statusError = 3,
		statusFailure = 3,
		stError = 3,
		stFailed = 3,
	}
}
