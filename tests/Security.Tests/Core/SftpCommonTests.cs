using SBSftpCommon;
using Xunit;

namespace Security.Tests.Core
{
	// The SFTP shared enums keep the values the clients and server exchange
	public class SftpCommonTests
	{
		[Fact]
		public void EnumsKeepTheirDeclaredOrder()
		{
			Assert.Equal(new[] { 0, 1, 2 }, new[] { (int)TSBSftpTransferBlockState.bsRequested, (int)TSBSftpTransferBlockState.bsPostponed, (int)TSBSftpTransferBlockState.bsFinished });
			Assert.Equal(1, (int)TSBSftpTransferDirection.tdUpload);
			Assert.Equal(3, (int)TSBSftpTextHint.thGuessedBinary);
		}
	}
}
