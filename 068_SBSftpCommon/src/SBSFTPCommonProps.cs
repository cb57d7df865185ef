/*
 * Lists the states a transfer block can be in and the two transfer directions.
 */
using System.Runtime;
using System.Runtime.CompilerServices;

namespace SBSftpCommon
{
	public enum TSBSftpTransferBlockState { bsRequested, bsPostponed, bsFinished };

	public enum TSBSftpTransferDirection { tdDownload, tdUpload }
}
