namespace SBSocket
{
	public enum TSBSocksVersion
	{
		svSocks4,
		svSocks5
	}
}
