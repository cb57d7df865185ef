using System;
using SBStringList;

namespace SBWinAzureDataStorage
{
	/// <summary>
	/// A blob copy: source and destination, the preconditions on each, and the new metadata.
	/// </summary>
	public class TElWinAzureObjectCopyParams : TElWinAzureBaseParams
	{
		public string DestContainerName;
		public string DestName;
		public string DestSharedAccessSignature;
		public TSBWinAzureObjectAccessCondition Condition;
		public DateTime DateTime;
		public string ETag;
		public TSBWinAzureObjectAccessCondition DestCondition;
		public DateTime DestDateTime;
		public string DestETag;
		public TElStringList Metadata;
		public string LeaseID;
		public bool Wait;

		public TElWinAzureObjectCopyParams(string ContainerName, string Name, string SharedAccessSignature, string DestContainerName,
			string DestName, string DestSharedAccessSignature, TSBWinAzureObjectAccessCondition Condition, DateTime DateTime, string ETag,
			TSBWinAzureObjectAccessCondition DestCondition, DateTime DestDateTime, string DestETag, TElStringList Metadata,
			TElStringList Headers, string LeaseID, bool Wait) :
			base(ContainerName, Name, SharedAccessSignature, Headers)
		{
			this.DestContainerName = DestContainerName;
			this.DestName = DestName;
			this.DestSharedAccessSignature = DestSharedAccessSignature;
			this.Condition = Condition;
			this.DateTime = DateTime;
			this.ETag = ETag;
			this.DestCondition = DestCondition;
			this.DestDateTime = DestDateTime;
			this.DestETag = DestETag;
			this.Metadata = Metadata;
			this.LeaseID = LeaseID;
			this.Wait = Wait;
		}
	}
}
