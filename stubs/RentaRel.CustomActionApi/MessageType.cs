// Stand-in for the host's plug-in API (RentaRel.CustomActionApi): the kind of a message an action sends.
namespace RentaRel.CustomActionApi
{
	/// <summary>
	/// Five kinds; the other names are the spellings that the actions, written against several versions of the
	/// API, use for them.
	/// </summary>
	public enum MessageType
	{
		Normal = 0,
		Message = 0,
		Info = 0,
		Information = 0,
		mtNormal = 0,
		msgMajorInfo = 0,

		Verbose = 1,
		Detail = 1,
		Diagnostic = 1,
		Fine = 1,
		Progress = 1,
		msgVerbose = 1,

		Warning = 2,
		mtWarning = 2,
		msgWarning = 2,

		Error = 3,
		Failure = 3,
		mtError = 3,
		msgError = 3,

		Success = 4,
		Complete = 4,
	}
}
