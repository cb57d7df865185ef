/*
 * Holds one package entry covered by an OpenOffice signature: its path, digest method, digest
 * value, the XML reference it came from, and its last validation status. When signing,
 * CalculateDigest streams the entry through a reference to compute and store its digest, and
 * CreateReference turns the entry into a reference with a path relative to "/". When verifying,
 * LoadFromReference keeps the loaded reference and its digest, and Validate recomputes the digest
 * through that reference and compares the two. Both the digest and validation paths need a handler
 * that has a package.
 */
namespace SBOfficeSecurity
{
public class TElOpenOfficeSignedEntry : SBUtils.TSBDisposableBase
{
	protected internal SBOffice.TElOpenOfficeCustomSignatureHandler FHandler;
	protected internal SBXMLSec.TElXMLReference FReference;
	protected internal string FPath;
	protected internal byte[] FDigestValue;
	protected internal short FDigestMethod;
	protected internal TSBOpenOfficeEntryValidationStatus FValidationStatus;

	protected internal SBXMLSec.TElXMLReference CreateReference()
	{
		SBXMLSec.TElXMLReference result;
		result = new SBXMLSec.TElXMLReference();
		// The path is normalized and then made relative to the package root before it is used as
		// the reference URI.
		result.URI = SBOfficeXMLCore.__Global.GetRelativePartURI(SBOfficeXMLCore.__Global.NormalizePartURI(FPath), "/");
		result.DigestMethod = FDigestMethod;
		result.DigestValue = FDigestValue;
		return result;
	}

	/// <summary>
	/// Keeps Ref itself because Validate recomputes the digest through FReference, which only this
	/// method sets.
	/// </summary>
	protected internal void LoadFromReference(SBXMLSec.TElXMLReference Ref, string APath)
	{
		FReference = Ref;
		FPath = APath;
		FDigestMethod = Ref.DigestMethod;
		FDigestValue = Ref.DigestValue;
	}

	protected internal void CalculateDigest(SBXMLSec.TElXMLReference Ref)
	{
		System.IO.Stream stream;
		if (FHandler == null)
		{
			throw new SBOfficeCommon.EElOfficeSecurityError(733487, "The signed part is not attached to a signature handler");
		}
		// The path is converted to its IRI form for the package lookup; a missing entry throws
		// here, whereas Validate reports it as a status.
		stream = FHandler.Package.GetStream(SBOfficeXMLCore.__Global.ConvertPartURIToIRI(Path), true);
		if (stream == null)
		{
			throw new SBOfficeCommon.EElOfficeSecurityError(733489, "Package entry not found ({0})", Path);
		}
		Ref.URIStream = stream;
		try
		{
			Ref.UpdateDigestValue(FHandler.CryptoProviderManager, null);
			FDigestValue = Ref.DigestValue;
		}
		finally
		{
			// Detaching the stream before closing it leaves the reference holding no stream once
			// the digest is computed.
			Ref.URIStream = null;
			FHandler.Package.CloseStream(stream);
		}
	}

	/// <summary>
	/// Recomputing overwrites FReference.DigestValue, so the comparison is between the digest
	/// stored at load time and the freshly computed one. The result is also kept in
	/// FValidationStatus.
	/// </summary>
	protected internal SBOfficeSecurity.TSBOpenOfficeEntryValidationStatus Validate()
	{
		SBOfficeSecurity.TSBOpenOfficeEntryValidationStatus result;
		System.IO.Stream stream;
		if (FHandler == null)
		{
			throw new SBOfficeCommon.EElOfficeSecurityError(733487, "The signed part is not attached to a signature handler");
		}
		stream = FHandler.Package.GetStream(SBOfficeXMLCore.__Global.ConvertPartURIToIRI(Path), true);
		if (stream == null)
		{
			result = TSBOpenOfficeEntryValidationStatus.EntryIsMissing;
			FValidationStatus = result;
			return result;
		}
		FReference.URIStream = stream;
		try
		{
			FReference.UpdateDigestValue(FHandler.CryptoProviderManager, null);
			if (SBUtils.__Global.CompareMem(FDigestValue, FReference.DigestValue))
			{
				result = TSBOpenOfficeEntryValidationStatus.Valid;
			}
			else
			{
				result = TSBOpenOfficeEntryValidationStatus.InvalidDigest;
			}
			FValidationStatus = result;
		}
		finally
		{
			FReference.URIStream = null;
			FHandler.Package.CloseStream(stream);
		}
		return result;
	}

	/// <summary>
	/// Both setters refuse changes once the owning handler has calculated the signature; entries
	/// with no handler can always be changed.
	/// </summary>
	protected internal void SetDigestMethod(short Value)
	{
		if ((FHandler != null) && (FHandler.IsCalculated))
		{
			throw new SBOfficeCommon.EElOfficeSecurityError(733464, "Cannot modify signature properties (signature already calculated)");
		}
		FDigestMethod = Value;
	}

	protected internal void SetDigestValue(byte[] Value)
	{
		if ((FHandler != null) && (FHandler.IsCalculated))
		{
			throw new SBOfficeCommon.EElOfficeSecurityError(733464, "Cannot modify signature properties (signature already calculated)");
		}
		// Stores a copy, so later changes to the caller's array do not alter the entry.
		FDigestValue = SBUtils.__Global.CloneArray(Value);
	}

	/// <summary>
	/// New entries start with digest method 1, an empty digest, no reference and status Unknown.
	/// </summary>
	public TElOpenOfficeSignedEntry(SBOffice.TElOpenOfficeCustomSignatureHandler Handler) : base()
	{
		FHandler = Handler;
		FDigestMethod = 1;
		SBUtils.__Global.SetLength(ref FDigestValue, 0);
		FPath = "";
		FReference = null;
		FValidationStatus = TSBOpenOfficeEntryValidationStatus.Unknown;
	}

	public TElOpenOfficeSignedEntry(SBOffice.TElOpenOfficeCustomSignatureHandler Handler, string APath) : base()
	{
		FHandler = Handler;
		FDigestMethod = 1;
		SBUtils.__Global.SetLength(ref FDigestValue, 0);
		FPath = APath;
		FReference = null;
		FValidationStatus = TSBOpenOfficeEntryValidationStatus.Unknown;
	}
	
	/// <summary>
	/// Drops the links to the handler and the reference without freeing them.
	/// </summary>
	public override void Destroy()
	{
		SBUtils.__Global.ReleaseArray(ref FDigestValue);
		SBUtils.__Global.ReleaseString(ref FPath);
		FHandler = null;
		FReference = null;
		base.Destroy();
	}

	public short DigestMethod
	{
		get
		{
			return FDigestMethod;
		}
		set
		{
			SetDigestMethod(value);
		}
	}
	
	public byte[] DigestValue
	{
		get
		{
			return FDigestValue;
		}
		set
		{
			SetDigestValue(value);
		}
	}
	
	public string Path
	{
		get
		{
			return FPath;
		}
	}
	
	public SBOfficeSecurity.TSBOpenOfficeEntryValidationStatus ValidationStatus
	{
		get
		{
			return FValidationStatus;
		}
	}
}
}
