namespace SBSocket
{
	public partial class TElSocket
	{
		/// <summary>Name resolution settings.</summary>
		public TElDNSSettings DNS { get; } = new TElDNSSettings();

		public event JalroRen.TSBDNSKeyNeededEvent OnDNSKeyNeeded;
		public event JalroRen.TSBDNSKeyValidateEvent OnDNSKeyValidate;
		public event TSBDNSResolveEvent OnDNSResolve;
	}
}
