using System;

namespace SBMessages
{
	public partial class TElMessageSigner
	{
	}
}
