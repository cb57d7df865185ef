using SBJSON;

namespace SBBoxDataStorage
{
/// <summary>
/// A file of the storage. Its comments are listed from the server on first use; until then their
/// count is the "comment_count" of the last reply.
/// </summary>
public class TElBoxFile : TElBoxDataStorageObject
{
protected internal TElBoxComments FComments;

protected internal override string GetObjectType()
{
	return "file";
}

protected internal override void Load(TElJsonObject Data, bool Update)
{
	base.Load(Data, Update);
	// A count other than the loaded list's makes the comments list itself again on next use.
	if (Data != null)
		FComments.FCount = (int)Data.GetIntegerValue("comment_count", FComments.GetCount());
}

public TElBoxFile(TElBoxDataStorage AStorage) : base(AStorage)
{
	FComments = new TElBoxComments(this);
}

public override void Destroy()
{
	object LObj = FComments;
	SBUtils.__Global.FreeAndNil(ref LObj);
	FComments = null;
	base.Destroy();
}

public TElBoxComments Comments
{
	get
	{
		return FComments;
	}
}
}

}
