using SBStringList;

namespace SBWinAzureDataStorage
{
	/// <summary>
	/// A blob upload: the content properties and metadata it is stored with.
	/// </summary>
	public class TElWinAzureObjectWriteParams : TElWinAzureBaseParams
	{
		public string ContentType;
		public string ContentEncoding;
		public string ContentLanguage;
		public string ContentMD5 = "";
		public TElStringList Metadata;
		public long InitialSize;
		public string LeaseID = "";

		public TElWinAzureObjectWriteParams(string ContainerName, string Name, string SharedAccessSignature, string ContentType,
			string ContentEncoding, string ContentLanguage, string ContentMD5, TElStringList Metadata, TElStringList Headers, long InitialSize) :
			this(ContainerName, Name, SharedAccessSignature, ContentType, ContentEncoding, ContentLanguage, Metadata, Headers, InitialSize)
		{
			this.ContentMD5 = ContentMD5;
		}

		public TElWinAzureObjectWriteParams(string ContainerName, string Name, string SharedAccessSignature, string ContentType,
			string ContentEncoding, string ContentLanguage, TElStringList Metadata, TElStringList Headers, long InitialSize) :
			base(ContainerName, Name, SharedAccessSignature, Headers)
		{
			this.ContentType = ContentType;
			this.ContentEncoding = ContentEncoding;
			this.ContentLanguage = ContentLanguage;
			this.Metadata = Metadata;
			this.InitialSize = InitialSize;
		}

		public TElWinAzureObjectWriteParams(string ContainerName, string Name, string ContentType, string ContentEncoding,
			string ContentLanguage, TElStringList Metadata, TElStringList Headers, long InitialSize, string LeaseID) :
			this(ContainerName, Name, "", ContentType, ContentEncoding, ContentLanguage, Metadata, Headers, InitialSize)
		{
			this.LeaseID = LeaseID;
		}
	}
}
