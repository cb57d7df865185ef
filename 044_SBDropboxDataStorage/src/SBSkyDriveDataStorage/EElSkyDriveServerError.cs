using SBUtils;
using SBJSON;
namespace SBSkyDriveDataStorage
{
public partial class EElSkyDriveServerError : ESecureBlackboxError
{
	/// <summary>
	/// AError is the service's "error" object ({"code": ..., "message": ...}); its code and
	/// message fill Code and Description. ASupplErrorCode carries the HTTP status.
	/// </summary>
	public EElSkyDriveServerError(int AErrorCode, int ASupplErrorCode, TElJsonObject AError) : base(AErrorCode, ASupplErrorCode, __Global.SServerErrorTemplate, CodeOf(AError), MessageOf(AError))
	{
		FCode = CodeOf(AError);
		FDescription = MessageOf(AError);
	}
	static string CodeOf(TElJsonObject AError)
	{
		return (AError == null) ? __Global.SServerErrorNoCode : AError.GetStringValue("code", __Global.SServerErrorNoCode);
	}
	static string MessageOf(TElJsonObject AError)
	{
		return (AError == null) ? __Global.SServerErrorNoDesc : AError.GetStringValue("message", __Global.SServerErrorNoDesc);
	}
}
}
