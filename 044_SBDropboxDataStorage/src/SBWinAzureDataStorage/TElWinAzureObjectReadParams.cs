using System;
using SBStringList;

namespace SBWinAzureDataStorage
{
	/// <summary>
	/// A blob read: its precondition, and the content properties the response brought back.
	/// </summary>
	public class TElWinAzureObjectReadParams : TElWinAzureBaseParams
	{
		public TSBWinAzureObjectAccessCondition Condition;
		public DateTime DateTime;
		public string ETag;
		public long SeqNum;
		public TElStringList Metadata;
		public string ObjContentType = "";
		public string ObjContentEncoding = "";
		public string ObjContentLanguage = "";
		public string ObjContentMD5 = "";
		public string ObjETag = "";

		public TElWinAzureObjectReadParams(string ContainerName, string Name, TSBWinAzureObjectAccessCondition Condition, DateTime DateTime,
			string ETag, long SeqNum, TElStringList Headers, TElStringList Metadata) :
			this(ContainerName, Name, "", Condition, DateTime, ETag, SeqNum, Headers, Metadata)
		{
		}

		public TElWinAzureObjectReadParams(string ContainerName, string Name, string SharedAccessSignature, TSBWinAzureObjectAccessCondition Condition,
			DateTime DateTime, string ETag, long SeqNum, TElStringList Headers, TElStringList Metadata) :
			base(ContainerName, Name, SharedAccessSignature, Headers)
		{
			this.Condition = Condition;
			this.DateTime = DateTime;
			this.ETag = ETag;
			this.SeqNum = SeqNum;
			this.Metadata = Metadata;
		}
	}
}
