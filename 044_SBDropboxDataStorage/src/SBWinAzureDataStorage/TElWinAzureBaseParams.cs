using SBStringList;

namespace SBWinAzureDataStorage
{
	/// <summary>
	/// What an object call hands down to the storage's DS* methods: the container and blob it
	/// names, an optional shared access signature and extra request headers.
	/// </summary>
	public class TElWinAzureBaseParams : SBUtils.TSBDisposableBase
	{
		public string ContainerName;
		public string Name;
		public string SharedAccessSignature;
		public TElStringList Headers;

		public TElWinAzureBaseParams(string ContainerName, string Name, TElStringList Headers) : this(ContainerName, Name, "", Headers)
		{
		}

		public TElWinAzureBaseParams(string ContainerName, string Name, string SharedAccessSignature, TElStringList Headers)
		{
			this.ContainerName = ContainerName;
			this.Name = Name;
			this.SharedAccessSignature = SharedAccessSignature;
			this.Headers = Headers;
		}
	}
}
