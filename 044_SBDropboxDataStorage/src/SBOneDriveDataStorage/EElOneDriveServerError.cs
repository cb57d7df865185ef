using SBUtils;
using SBJSON;
namespace SBOneDriveDataStorage
{
public partial class EElOneDriveServerError : ESecureBlackboxError
{
	/// <summary>
	/// AError is the Graph "error" object ({"code": ..., "message": ...}) or the whole reply
	/// holding it; null when the reply had no JSON body. ASupplErrorCode carries the HTTP status.
	/// </summary>
	public EElOneDriveServerError(int AErrorCode, int ASupplErrorCode, TElJsonObject AError) : base(AErrorCode, ASupplErrorCode, "OneDrive server reports the following error.\r\nCode: {0}\r\nDescription: {1}", GetCode(AError), GetMessage(AError))
	{
		FCode = GetCode(AError);
		FDescription = GetMessage(AError);
	}
	static TElJsonObject ErrorOf(TElJsonObject AError)
	{
		return (AError == null) ? null : (AError.GetObjectIfExists("error") ?? AError);
	}
	static string GetCode(TElJsonObject AError)
	{
		return (ErrorOf(AError) == null) ? "<no code>" : ErrorOf(AError).GetStringValue("code", "<no code>");
	}
	static string GetMessage(TElJsonObject AError)
	{
		return (ErrorOf(AError) == null) ? "<no description>" : ErrorOf(AError).GetStringValue("message", "<no description>");
	}
}
}
