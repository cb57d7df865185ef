using SBStringList;

namespace SBWinAzureDataStorage
{
	/// <summary>
	/// A blob listing: its filters, and the marker where a paged listing goes on.
	/// </summary>
	public class TElWinAzureObjectListParams : TElWinAzureBaseParams
	{
		public string Prefix;
		public string Delimiter;
		public int MaxKeys;
		public TElStringList Prefixes;
		public bool IncludeSnapshots;
		public bool IncludeMetadata;
		public bool IncludeUncommittedBlobs;
		/// <summary>True for a whole listing; false for one page from FLastMarker on (ListNext).</summary>
		protected internal bool FListAll = true;
		protected internal string FLastMarker = "";

		public TElWinAzureObjectListParams(string ContainerName, string Name, string Prefix, string Delimiter, int MaxKeys, TElStringList Prefixes,
			bool IncludeSnapshots, bool IncludeMetadata, bool IncludeUncommittedBlobs, TElStringList Headers) :
			this(ContainerName, Name, "", Prefix, Delimiter, MaxKeys, Prefixes, IncludeSnapshots, IncludeMetadata, IncludeUncommittedBlobs, Headers)
		{
		}

		public TElWinAzureObjectListParams(string ContainerName, string Name, string SharedAccessSignature, string Prefix, string Delimiter, int MaxKeys,
			TElStringList Prefixes, bool IncludeSnapshots, bool IncludeMetadata, bool IncludeUncommittedBlobs, TElStringList Headers) :
			base(ContainerName, Name, SharedAccessSignature, Headers)
		{
			this.Prefix = Prefix;
			this.Delimiter = Delimiter;
			this.MaxKeys = MaxKeys;
			this.Prefixes = Prefixes;
			this.IncludeSnapshots = IncludeSnapshots;
			this.IncludeMetadata = IncludeMetadata;
			this.IncludeUncommittedBlobs = IncludeUncommittedBlobs;
		}

		public TElWinAzureObjectListParams(string ContainerName, string Name, string SharedAccessSignature, string Prefix, string Delimiter, int MaxKeys,
			TElStringList Prefixes, bool IncludeSnapshots, bool IncludeMetadata, bool IncludeUncommittedBlobs, TElStringList Headers, string LastMarker) :
			this(ContainerName, Name, SharedAccessSignature, Prefix, Delimiter, MaxKeys, Prefixes, IncludeSnapshots, IncludeMetadata, IncludeUncommittedBlobs, Headers)
		{
			FListAll = false;
			FLastMarker = LastMarker;
		}
	}
}
