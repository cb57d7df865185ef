namespace SBSocket
{
	public partial class TElSocket
	{
		/// <summary>Name resolution settings.</summary>
		public TElDNSSettings DNS { get; } = new TElDNSSettings();

		public event JalroRen.TSBDNSKeyNeededEvent OnDNSKeyNeeded;
		public event JalroRen.TSBDNSKeyValidateEvent OnDNSKeyValidate;
		public event TSBDNSResolveEvent OnDNSResolve;

		/// <summary>Closes the socket; Close does not block, so Timeout (ms) has nothing to bound.</summary>
		public void Close(bool Forced, int Timeout)
		{
			Close(Forced);
		}
	}
}
