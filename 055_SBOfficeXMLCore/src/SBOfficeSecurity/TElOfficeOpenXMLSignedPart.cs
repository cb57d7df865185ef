namespace SBOfficeSecurity
{
/// <summary>
/// A package part listed in the package-specific Manifest of an OOXML signature: its URI, content
/// type and digest (ECMA-376 Part 2, 13.2.4.3).
/// </summary>
public class TElOfficeOpenXMLSignedPart : SBUtils.TSBDisposableBase
{
	protected internal TElOfficeOpenXMLBaseSignatureHandler FHandler;
	protected internal SBXMLSec.TElXMLReference FReference;
	protected internal string FURI;
	protected internal string FContentType;
	protected internal byte[] FDigestValue;
	protected internal short FDigestMethod;
	protected internal TSBOfficeOpenXMLPartValidationStatus FValidationStatus;

	/// <summary>The transforms the reference carries; none for a plain part.</summary>
	protected internal virtual void CreateTransforms(SBXMLSec.TElXMLReference Ref)
	{
	}

	protected internal SBXMLSec.TElXMLReference CreateReference()
	{
		SBXMLSec.TElXMLReference result = new SBXMLSec.TElXMLReference();
		result.URI = SBOfficeXMLCore.__Global.ConvertPartURIToIRI(FURI) + "?ContentType=" + FContentType;
		result.DigestMethod = FDigestMethod;
		result.DigestValue = FDigestValue;
		CreateTransforms(result);
		return result;
	}

	protected internal virtual void LoadFromReference(SBXMLSec.TElXMLReference Ref, string PartURI, string ContentType)
	{
		FReference = Ref;
		FURI = PartURI;
		FContentType = ContentType;
		FDigestMethod = Ref.DigestMethod;
		FDigestValue = Ref.DigestValue;
	}

	System.IO.Stream OpenStream()
	{
		if (FHandler == null)
			throw new SBOfficeCommon.EElOfficeSecurityError(733487, "The signed part is not attached to a signature handler");
		return FHandler.Package.GetStream(FHandler.Package.GetPathFromURI(FURI), true);
	}

	protected internal void CalculateDigest(SBXMLSec.TElXMLReference Ref)
	{
		System.IO.Stream stream = OpenStream();
		if (stream == null)
			throw new SBOfficeCommon.EElOfficeSecurityError(733489, "Package entry not found ({0})", FURI);
		Ref.URIStream = stream;
		try
		{
			Ref.UpdateDigestValue(FHandler.CryptoProviderManager, null);
			FDigestValue = Ref.DigestValue;
		}
		finally
		{
			Ref.URIStream = null;
			FHandler.Package.CloseStream(stream);
		}
	}

	protected internal TSBOfficeOpenXMLPartValidationStatus Validate()
	{
		System.IO.Stream stream = OpenStream();
		if (stream == null)
			return FValidationStatus = TSBOfficeOpenXMLPartValidationStatus.PartIsMissing;
		FReference.URIStream = stream;
		try
		{
			FReference.UpdateDigestValue(FHandler.CryptoProviderManager, null);
			FValidationStatus = SBUtils.__Global.CompareMem(FDigestValue, FReference.DigestValue) ?
				TSBOfficeOpenXMLPartValidationStatus.Valid : TSBOfficeOpenXMLPartValidationStatus.InvalidDigest;
		}
		finally
		{
			FReference.URIStream = null;
			FHandler.Package.CloseStream(stream);
		}
		return FValidationStatus;
	}

	public TElOfficeOpenXMLSignedPart(TElOfficeOpenXMLBaseSignatureHandler Handler) : this(Handler, "", "")
	{
	}

	public TElOfficeOpenXMLSignedPart(TElOfficeOpenXMLBaseSignatureHandler Handler, string URI, string ContentType) : base()
	{
		FHandler = Handler;
		FURI = URI;
		FContentType = ContentType;
		FDigestMethod = 1;
		FDigestValue = SBUtils.__Global.EmptyArray();
		FValidationStatus = TSBOfficeOpenXMLPartValidationStatus.Unknown;
	}

	public override void Destroy()
	{
		FHandler = null;
		FReference = null;
		base.Destroy();
	}

	public virtual bool IsRelationshipPart { get { return false; } }

	public string URI { get { return FURI; } }

	public string ContentType { get { return FContentType; } }

	public short DigestMethod { get { return FDigestMethod; } }

	public byte[] DigestValue { get { return FDigestValue; } }

	public TSBOfficeOpenXMLPartValidationStatus ValidationStatus { get { return FValidationStatus; } }
}
}
