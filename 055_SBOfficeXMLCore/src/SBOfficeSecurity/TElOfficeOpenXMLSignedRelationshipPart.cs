namespace SBOfficeSecurity
{
/// <summary>
/// A signed relationships part: only the relationships it names by Id or by type are signed,
/// through the Relationship transform followed by C14N (ECMA-376 Part 2, 13.2.4.24).
/// </summary>
public class TElOfficeOpenXMLSignedRelationshipPart : TElOfficeOpenXMLSignedPart
{
	protected internal string FPartURI;
	protected internal SBStringList.TElStringList FSourceIds = new SBStringList.TElStringList();
	protected internal SBStringList.TElStringList FSourceTypes = new SBStringList.TElStringList();

	protected internal override void CreateTransforms(SBXMLSec.TElXMLReference Ref)
	{
		SBOfficeXMLCore.TElOfficeOpenXMLRelationshipTransform T = new SBOfficeXMLCore.TElOfficeOpenXMLRelationshipTransform();
		for (int I = 0; I < FSourceIds.Count; I++)
			T.AddSourceId(FSourceIds.get_Strings(I));
		for (int I = 0; I < FSourceTypes.Count; I++)
			T.AddSourceType(FSourceTypes.get_Strings(I));
		Ref.TransformChain.Add(T);
		Ref.TransformChain.Add(new SBXMLTransform.TElXMLC14NTransform());
	}

	protected internal override void LoadFromReference(SBXMLSec.TElXMLReference Ref, string PartURI, string ContentType)
	{
		base.LoadFromReference(Ref, PartURI, ContentType);
		// "/word/_rels/document.xml.rels" relates "/word/document.xml"; "/_rels/.rels" the package "/"
		string Dir = SBOfficeXMLCore.__Global.GetPartURIPath(SBOfficeXMLCore.__Global.GetPartURIPath(PartURI));
		string Name = PartURI.Substring(PartURI.LastIndexOf('/') + 1);
		FPartURI = Dir + "/" + Name.Substring(0, System.Math.Max(0, Name.Length - 5));
		if (Ref.TransformChain.Count > 0 && Ref.TransformChain[0] is SBOfficeXMLCore.TElOfficeOpenXMLRelationshipTransform T)
		{
			for (int I = 0; I < T.SourceIdCount; I++)
				FSourceIds.Add(T[I]);
			for (int I = 0; I < T.SourceTypeCount; I++)
				FSourceTypes.Add(T.get_SourceTypes(I));
		}
	}

	public TElOfficeOpenXMLSignedRelationshipPart(TElOfficeOpenXMLBaseSignatureHandler Handler) : base(Handler)
	{
		FPartURI = "";
	}

	public TElOfficeOpenXMLSignedRelationshipPart(TElOfficeOpenXMLBaseSignatureHandler Handler, string URI, string ContentType, string PartURI) : base(Handler, URI, ContentType)
	{
		FPartURI = PartURI;
	}

	public override void Destroy()
	{
		object L = FSourceIds;
		SBUtils.__Global.FreeAndNil(ref L);
		L = FSourceTypes;
		SBUtils.__Global.FreeAndNil(ref L);
		base.Destroy();
	}

	public int AddSourceId(string Id)
	{
		int I = FSourceIds.IndexOf(Id);
		return I >= 0 ? I : FSourceIds.Add(Id);
	}

	public int AddSourceType(string SourceType)
	{
		int I = FSourceTypes.IndexOf(SourceType);
		return I >= 0 ? I : FSourceTypes.Add(SourceType);
	}

	public bool HasSourceId(string Id) { return FSourceIds.IndexOf(Id) >= 0; }

	public bool HasSourceType(string SourceType) { return FSourceTypes.IndexOf(SourceType) >= 0; }

	public override bool IsRelationshipPart { get { return true; } }

	/// <summary>The source type at Index.</summary>
	public string this[int Index] { get { return FSourceTypes.get_Strings(Index); } }

	/// <summary>The part whose relationships these are ("/" for the package).</summary>
	public string PartURI { get { return FPartURI; } }

	public int SourceIdCount { get { return FSourceIds.Count; } }

	public int SourceTypeCount { get { return FSourceTypes.Count; } }
}
}
