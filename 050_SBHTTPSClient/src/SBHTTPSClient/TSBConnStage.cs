/*
 * Names three connection stages, valued 0, 1 and 2 in declaration order.
 */
namespace SBHTTPSClient
{
	public enum TSBConnStage
	{
		csHandshake,
		csRequest,
		csResponse
	}
}
