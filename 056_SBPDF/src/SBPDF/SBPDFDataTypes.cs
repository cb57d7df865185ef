/*
 * Holds in-memory data types for PDF handling: a requirement that owns a list of handler objects,
 * an embedded file attachment that keeps its content bytes, a checksum and dictionary-backed
 * metadata, and a container of revocation data made of CRLs, OCSP responses, certificates and
 * extra attributes. Each class frees the objects it owns in Destroy before calling the base
 * Destroy. The attachment's content reaches its MemoryStream either from Init, which copies and
 * hashes a caller stream, or lazily in Save, which decodes the bytes of the underlying PDF stream
 * object; Save then copies that buffer to the output. The attachment's setters and Init raise
 * FModified.
 */
using System;
using System.Runtime.CompilerServices;
using System.IO;
using SBStrUtils;
using SBHashFunction;
using SBCryptoProv;
using SBRDN;
using SBPDFCore;
using SBPDFUtils;
using SBUtils;
using SBStreams;
using SBZlib;
using SBCRL;
using SBCustomCertStorage;
using static SBUtils.__Global;
using static SBStrUtils.__Global;
using static SBStreams.__Global;
using static SBZlib.__Global;
using static SBPDFCore.__Global;
using static SBPDFUtils.__Global;
using static SBCRL.__Global;

namespace SBPDF
{
/// <summary>
/// Owns every handler object in FReqHandlers: Destroy frees each one, so handlers obtained through
/// the indexer must not be freed separately.
/// </summary>
public class TElPDFRequirement : TSBDisposableBase
{
	protected internal String FReqType;
	
	protected internal ArrayList FReqHandlers;
	
	protected internal int GetReqHandlerCount()
	{
		return FReqHandlers.Count;
	}

	public TElPDFRequirementHandler GetReqHandler(int Index)
	{
		// Returns null rather than throwing when the slot holds something other than a handler; an
		// out-of-range Index still throws from the ArrayList.
		return (TElPDFRequirementHandler)(FReqHandlers[Index] as TElPDFRequirementHandler);
	}

	public TElPDFRequirement()
	{
		FReqHandlers = new ArrayList();
		FReqType = EmptyString;
	}

	public override void Destroy()
	{
		int i, tmp0;
		tmp0 = FReqHandlers.Count - 1;
		i = 0;
		// With an empty list tmp0 is -1, so the loop body is skipped and only the list itself is
		// freed.
		if (i <= tmp0)
		{
			tmp0++;
			do
			{
				((TElPDFRequirementHandler)(FReqHandlers[i] as TElPDFRequirementHandler)).Free();
				// Nulling the slot after Free leaves no freed handler reachable through the list
				// while the loop continues.
				FReqHandlers[i] = null;
				i++;
			} while (i != tmp0);
		}
		object Temp = FReqHandlers;
		FreeAndNil(ref Temp);
		FReqHandlers = (ArrayList)Temp;
		ReleaseString(ref FReqType);
		base.Destroy();
	}

	public String RequirementType
	{
		get
		{
			return FReqType;
		}
	}

	public int HandlerCount
	{
		get
		{
			return GetReqHandlerCount();
		}
	}

	[IndexerName("Handlers")]
	public TElPDFRequirementHandler this[int Index]
	{
		get
		{
			return GetReqHandler(Index);
		}
	}
}

public class TElPDFFileAttachment : TSBDisposableBase
{
	protected internal String FObjectName;
	
	protected internal String FFilename;
	
	protected internal String FUnicodeFilename;
	
	protected internal String FDescription;
	
	protected internal TElPDFDictionary FAttObj;
	
	protected internal TElPDFStream FStreamObj;
	
	protected internal TElPDFArray FNamesObj;
	
	/// <summary>
	/// Accumulates decompressed output across HandleZlibOutput callbacks during Save; it is reset
	/// to empty before each decompression.
	/// </summary>
	protected internal byte[] FZlibOutputBuf;
	
	protected internal String FSubType;
	
	protected internal long FSize;
	
	protected internal DateTime FCreationDate;
	
	protected internal DateTime FModificationDate;
	
	protected internal byte[] FMD5Checksum;
	
	protected internal MemoryStream FDataStream;
	
	protected internal TElPDFDictionary FAssociatedFilePDFObject;

	/// <summary>
	/// Holds a TElPDFFileAttachmentRelType ordinal; the constructor sets 0, which is
	/// frtUnspecified.
	/// </summary>
	protected internal short FAssociatedFileRelationship;

	/// <summary>AssociatedFileRelationship codes (the AF relationships of ISO 32000-2, 7.11.3); frtCustom goes with AssociatedFileRelationshipName.</summary>
	public enum TElPDFFileAttachmentRelType { frtUnspecified, frtSource, frtData, frtAlternative, frtSupplement, frtCustom }

	protected internal String FAssociatedFileRelationshipName;
	
	/// <summary>
	/// Set by every setter and by Init; the constructor starts it false, and nothing in this class
	/// clears it again.
	/// </summary>
	protected internal bool FModified;

	/// <summary>
	/// Zlib output callback: each call grows FZlibOutputBuf by Size and copies the chunk to its
	/// end. For example, chunks of 100 then 50 bytes give a 150-byte buffer with the second chunk
	/// at offset 100. Param is ignored and the result is always true.
	/// </summary>
	protected internal bool HandleZlibOutput(byte[] Buffer, int Size, Object Param)
	{
		int Initial;
		bool result = false;
		if (FZlibOutputBuf != null) Initial = ((System.Array)FZlibOutputBuf).Length; else Initial = 0;
		SetLength(ref FZlibOutputBuf, Initial + Size);
		SBMove(Buffer, 0, FZlibOutputBuf, Initial, Size);
		result = true;
		return result;
	}

	protected internal void SetObjectName(String Value)
	{
		FObjectName = Value;
		FModified = true;
	}

	protected internal void SetFilename(String Value)
	{
		FFilename = Value;
		FModified = true;
	}

	protected internal void SetUnicodeFilename(String Value)
	{
		FUnicodeFilename = Value;
		FModified = true;
	}

	protected internal void SetDescription(String Value)
	{
		FDescription = Value;
		FModified = true;
	}

	protected internal void SetSubType(String Value)
	{
		FSubType = Value;
		FModified = true;
	}

	protected internal void SetCreationDate(DateTime Value)
	{
		FCreationDate = Value;
		FModified = true;
	}

	protected internal void SetModificationDate(DateTime Value)
	{
		FModificationDate = Value;
		FModified = true;
	}

	protected internal void SetAssociatedFilePDFObject(TElPDFDictionary Value)
	{
		FAssociatedFilePDFObject = Value;
		FModified = true;
	}

	protected internal void SetAssociatedFileRelationship(short Value)
	{
		FAssociatedFileRelationship = Value;
		FModified = true;
	}

	protected internal void SetAssociatedFileRelationshipName(String Value)
	{
		// 5 is the ordinal of frtCustom, so naming a relationship also switches the relationship
		// code to custom, overriding any earlier value.
		FAssociatedFileRelationship = 5;
		FAssociatedFileRelationshipName = Value;
		FModified = true;
	}

	public TElPDFFileAttachment()
	{
		FDataStream = null;
		FModified = false;
		FObjectName = EmptyString;
		FFilename = EmptyString;
		FUnicodeFilename = EmptyString;
		FDescription = EmptyString;
		FAttObj = null;
		FStreamObj = null;
		FNamesObj = null;
		SetLength(ref FZlibOutputBuf, 0);

		FSubType = "";
		FSize = 0;
		FCreationDate = EmptyDateTime();
		FModificationDate = EmptyDateTime();
		SetLength(ref FMD5Checksum, 0);

		FAssociatedFileRelationship = 0;
		FAssociatedFilePDFObject = null;
	}

	public override void Destroy()
	{
		if (FDataStream != null)
		{
			object Temp = FDataStream;
			FreeAndNil(ref Temp);
			FDataStream = (MemoryStream)Temp;
		}

		ReleaseString(ref FObjectName);
		ReleaseString(ref FFilename);
		ReleaseString(ref FUnicodeFilename);
		ReleaseString(ref FDescription);
		ReleaseString(ref FSubType);

		ReleaseArray(ref FZlibOutputBuf);
		ReleaseArray(ref FMD5Checksum);

		FAttObj = null;
		FStreamObj = null;
		FNamesObj = null;
		FAssociatedFilePDFObject = null;

		base.Destroy();
	}

	/// <summary>
	/// Replaces any earlier content: the old stream is freed, the source stream is copied into a
	/// new MemoryStream, and the checksum and Size are recomputed from it.
	/// </summary>
	public void Init(Stream Stream)
	{
		TElHashFunction hash;
		object Temp;

		if (FDataStream != null)
		{
			Temp = FDataStream;
			FreeAndNil(ref Temp);
			FDataStream = (MemoryStream)Temp;
		}

		FDataStream = new MemoryStream();
		CopyStream(Stream, FDataStream, 0, Stream.Length, true);
		// The copy leaves the position at the end; rewinding is needed so the hash reads the data
		// that was just copied.
		FDataStream.Position = 0;

		try
		{
			hash = new TElHashFunction(28930, (TElCustomCryptoProvider)null);
			try
			{
				hash.UpdateStream(FDataStream, 0);
				FMD5Checksum = hash.Finish();
			}
			finally
			{
				// The hash object is freed even when hashing throws, before the outer catch
				// decides what to do.
				Temp = hash;
				FreeAndNil(ref Temp);
				hash = (TElHashFunction)Temp;
			}
		}
		catch (Exception E)
		{
			// If the handler does not ask for a rethrow, a hashing failure is swallowed and the
			// checksum becomes an empty array, while the copied content and Size are still kept.
			if (DefaultExceptionHandler(E))
				throw;

			FMD5Checksum = EmptyArray();
		}

		// Size comes from the source stream's Length, which the copy above also relies on, so the
		// source must report its length.
		FSize = Stream.Length;
		FModified = true;
	}

	/// <summary>
	/// Writes the attachment content to Stream. If no content is cached yet, it is decoded once
	/// from FStreamObj and kept in FDataStream, so later calls copy the cached bytes; with neither
	/// content nor a stream object, nothing is written.
	/// </summary>
	public void Save(Stream Stream)
	{
		TZlibContext Context = default(TZlibContext);
		TElPDFObject PDFObject;
		string Filter = null;
		byte[] Stub = null;

		if (FDataStream == null)
		{
			SetLength(ref Stub, 0);

			try
			{
				if (FStreamObj != null)
				{
					// The Filter entry may be a name, a one-element array holding a name, or a
					// reference to either; a reference is resolved one level. An empty array or a
					// missing entry leaves Filter empty, so the raw stream bytes are used; any
					// other form, including chains of several filters, raises the
					// unsupported-filter error.
					PDFObject = FStreamObj.Dict.GetItemByName("Filter");
					if (PDFObject is TElPDFRef)
						PDFObject = ((TElPDFRef)PDFObject).Obj.Obj;

					Filter = "";
					if (PDFObject is TElPDFName)
						Filter = ((TElPDFName)PDFObject).Name;
					else if (PDFObject is TElPDFArray)
					{
						if (((TElPDFArray)PDFObject).Count == 1)
						{
							if (((TElPDFArray)PDFObject)[0] is TElPDFName)
								Filter = ((TElPDFName)((TElPDFArray)PDFObject)[0]).Name;
							else
								throw new EElPDFError(720920, "Unsupported encoding filter");
						}
						else if (((TElPDFArray)PDFObject).Count > 1)
							throw new EElPDFError(720920, "Unsupported encoding filter");
					}
					else if (PDFObject != null)
						throw new EElPDFError(720920, "Unsupported encoding filter");

					// Only FlateDecode is decoded; any other non-empty filter name is rejected
					// below.
					if (CompareStr(Filter, "FlateDecode") == 0)
					{
						Stub = FStreamObj.Stream;

						InitializeDecompressionEx(ref Context, true);

						try
						{
							// Cleared first because HandleZlibOutput appends, so leftover bytes
							// from an earlier decode would otherwise precede the new output.
							SetLength(ref FZlibOutputBuf, 0);
							DecompressEx(ref Context, Stub, Stub != null ? (uint)((System.Array)Stub).Length : 0, new TSBZLibOutputFunc(this.HandleZlibOutput), null);
						}
						catch (Exception E)
						{
							if (DefaultExceptionHandler(E))
								throw;

							// Non-rethrown decompression failures are rewrapped as a PDF error
							// carrying the original message; the finally block still releases the
							// zlib context.
							throw new EElPDFError(720924, "Decompression error: {0}", E.Message);
						}
						finally
						{
							FinalizeDecompressionEx(ref Context);
						}

						// Predictor falls back to 1 when DecodeParms or its Predictor entry is
						// missing, and 1 leaves the decompressed bytes untouched. Columns is read
						// only for predictors above 1 and falls back to 1; with no DecodeParms it
						// stays 0, but then Predictor is 1 and Columns is never used.
						TElPDFDictionary DecodeParms = GetDictionaryObjectFromDictionary(FStreamObj.Dict, "DecodeParms", false);
						int Predictor;
						int Columns = 0;
						if (DecodeParms != null)
						{
							Predictor = GetIntObjectFromDictionary(DecodeParms, "Predictor", 1, false);
							if (Predictor > 1)
								Columns = GetIntObjectFromDictionary(DecodeParms, "Columns", 1, false);
						}
						else
							Predictor = 1;

						if (Predictor != 1)
						{
							// Only predictors accepted by IsPNGPredictor are undone; any other
							// value besides 1 raises the unsupported-predictor error.
							if (IsPNGPredictor(Predictor))
							{
								FZlibOutputBuf = DecodePNG(FZlibOutputBuf, 0, (FZlibOutputBuf != null ? ((System.Array)FZlibOutputBuf).Length : 0), Columns);
							}
							else
								throw new EElPDFError(720927, "Unsupported predictor algorithm: {0}", Predictor);
						}
					}
					else if (Filter != null && (Filter.Length > 0))
						throw new EElPDFError(720920, "Unsupported encoding filter");
					else
						FZlibOutputBuf = FStreamObj.Stream;

					// The decoded bytes become the cached content stream; the write leaves its
					// position at the end, which is reset to 0 before copying below.
					FDataStream = new MemoryStream();
					FDataStream.Write(FZlibOutputBuf, 0, (FZlibOutputBuf != null ? ((System.Array)FZlibOutputBuf).Length : 0));
				}
			}
			finally
			{
				ReleaseString(ref Filter);
			}
		}

		if (FDataStream != null)
		{
			FDataStream.Position = 0;
			CopyStream(FDataStream, Stream, 0, FDataStream.Length, true);
		}
	}

	public String ObjectName
	{
		get
		{
			return FObjectName;
		}
		set
		{
			SetObjectName(value);
		}
	}

	public String Filename
	{
		get
		{
			return FFilename;
		}
		set
		{
			SetFilename(value);
		}
	}

	public String UnicodeFilename
	{
		get
		{
			return FUnicodeFilename;
		}
		set
		{
			SetUnicodeFilename(value);
		}
	}

	public String Description
	{
		get
		{
			return FDescription;
		}
		set
		{
			SetDescription(value);
		}
	}

	public String SubType
	{
		get
		{
			return FSubType;
		}
		set
		{
			SetSubType(value);
		}
	}

	/// <summary>
	/// Set only by Init; an attachment whose content comes only from its stream object keeps 0 here
	/// even after Save.
	/// </summary>
	public long Size
	{
		get
		{
			return FSize;
		}
	}

	public DateTime CreationDate
	{
		get
		{
			return FCreationDate;
		}
		set
		{
			SetCreationDate(value);
		}
	}

	public DateTime ModificationDate
	{
		get
		{
			return FModificationDate;
		}
		set
		{
			SetModificationDate(value);
		}
	}

	/// <summary>
	/// Empty until Init computes it, and left empty when hashing fails there; Save does not compute
	/// it.
	/// </summary>
	public byte[] MD5Checksum
	{
		get
		{
			return FMD5Checksum;
		}
	}

	public TElPDFDictionary AssociatedFilePDFObject
	{
		get
		{
			return FAssociatedFilePDFObject;
		}
		set
		{
			SetAssociatedFilePDFObject(value);
		}
	}

	public short AssociatedFileRelationship
	{
		get
		{
			return FAssociatedFileRelationship;
		}
		set
		{
			SetAssociatedFileRelationship(value);
		}
	}

	public String AssociatedFileRelationshipName
	{
		get
		{
			return FAssociatedFileRelationshipName;
		}
		set
		{
			SetAssociatedFileRelationshipName(value);
		}
	}
}

/// <summary>
/// Gathers revocation data: CRL objects owned by this instance, OCSP responses kept as byte arrays,
/// a certificate store and an attribute set. Destroy clears the lists and frees all four holders.
/// </summary>
public class TElPDFPublicKeyRevocationInfo : TSBDisposableBase
{
	protected internal ArrayList FCRLs;

	protected internal ArrayList FOCSPResponses;

	protected internal TElMemoryCertStorage FCertificates;

	protected internal TElRelativeDistinguishedName FOtherInfo;

	protected internal int GetCRLCount()
	{
		return FCRLs.Count;
	}

	protected internal int GetOCSPResponseCount()
	{
		return FOCSPResponses.Count;
	}

	public TElAbstractCRL GetCRL(int Index)
	{
		return (TElAbstractCRL)(FCRLs[Index] as TElAbstractCRL);
	}

	public byte[] GetOCSPResponse(int Index)
	{
		return (byte[])(FOCSPResponses[Index] as byte[]);
	}

	public void SetOCSPResponse(int Index, byte[] Value)
	{
		FOCSPResponses[Index] = CloneArray(Value);
	}

	public TElPDFPublicKeyRevocationInfo()
	{
		FCRLs = new ArrayList();
		FOCSPResponses = new ArrayList();
		FOtherInfo = new TElRelativeDistinguishedName();
		FCertificates = new TElMemoryCertStorage(null);
	}

	public override void Destroy()
	{
		ClearCRLs();
		ClearOCSPResponses();
		object Temp = FCertificates;
		FreeAndNil(ref Temp);
		FCertificates = (TElMemoryCertStorage)Temp;
		Temp = FCRLs;
		FreeAndNil(ref Temp);
		FCRLs = (ArrayList)Temp;
		Temp = FOCSPResponses;
		FreeAndNil(ref Temp);
		FOCSPResponses = (ArrayList)Temp;
		Temp = FOtherInfo;
		FreeAndNil(ref Temp);
		FOtherInfo = (TElRelativeDistinguishedName)Temp;
		base.Destroy();
	}

	public void Assign(TElPDFPublicKeyRevocationInfo Source)
	{
		Assign(Source, true);
	}

	/// <summary>
	/// With Clear false, the source's entries are appended to the current ones without any
	/// duplicate check; certificates are exported from the source store into this one.
	/// Assign(Source) always clears first.
	/// </summary>
	public void Assign(TElPDFPublicKeyRevocationInfo Source, bool Clear)
	{
		if (Clear)
			this.Clear();

		Source.FCertificates.ExportTo(FCertificates);
		int i, j, tmp0;
		tmp0 = Source.FCRLs.Count - 1;
		i = 0;
		if (i <= tmp0)
		{
			tmp0++;
			do
			{
				// Each CRL is copied by adding a fresh default CRL and assigning the source into
				// it. If the assignment fails and the handler does not rethrow, the new entry is
				// removed so no half-filled CRL stays in the list, and copying goes on with the
				// next one.
				j = AddCRL();
				try
				{
					this[j].Assign((TElAbstractCRL)(Source.FCRLs[i] as TElAbstractCRL));
				}
				catch (Exception E)
				{
					if (DefaultExceptionHandler(E))
						throw;
					RemoveCRL(j);
				}
				i++;
			} while (i != tmp0);
		}
		tmp0 = Source.FOCSPResponses.Count - 1;
		i = 0;
		if (i <= tmp0)
		{
			tmp0++;
			do
			{
				j = AddOCSPResponse();
				// Each response goes through the setter, replacing the placeholder slot just
				// created by AddOCSPResponse.
				set_OCSPResponses(j, Source.get_OCSPResponses(i));
				i++;
			} while (i != tmp0);
		}
		FOtherInfo.Assign(Source.FOtherInfo);
	}

	public int AddCRL()
	{
		int result;
		// Returns the new index, which callers use with the indexer to fill the CRL object created
		// by the factory, as Assign does.
		result = FCRLs.Add(CRLObjectFactory().CreateDefaultCRLObject());
		return result;
	}

	public void RemoveCRL(int Index)
	{
		((TElCertificateRevocationList)(FCRLs[Index] as TElCertificateRevocationList)).Free();
		FCRLs.RemoveAt(Index);
	}

	public void ClearCRLs()
	{
		int i, tmp0;
		tmp0 = FCRLs.Count - 1;
		i = 0;
		if (i <= tmp0)
		{
			tmp0++;
			do
			{
				((TElCertificateRevocationList)(FCRLs[i] as TElCertificateRevocationList)).Free();
				FCRLs[i] = null;
				i++;
			} while (i != tmp0);
		}
		FCRLs.Clear();
	}

	/// <summary>
	/// Linear scan that stops at the first CRL for which SameCRL reports a match; an empty list
	/// gives false.
	/// </summary>
	public bool ContainsCRL(TElAbstractCRL Crl)
	{
		int i;
		bool result = false;
		int tmp0;
		tmp0 = FCRLs.Count - 1;
		i = 0;
		if (i <= tmp0)
		{
			tmp0++;
			do
			{
				if (this[i].SameCRL(Crl, true))
				{
					result = true;
					break;
				}
				i++;
			} while (i != tmp0);
		}
		return result;
	}

	public int AddOCSPResponse()
	{
		int result;
		// Adds a placeholder slot and returns its index; Assign fills such a slot straight away
		// through set_OCSPResponses.
		result = FOCSPResponses.Add("");
		return result;
	}

	public void RemoveOCSPResponse(int Index)
	{
		FOCSPResponses[Index] = EmptyArray();
		FOCSPResponses.RemoveAt(Index);
	}

	public void ClearOCSPResponses()
	{
		int i, tmp0;
		tmp0 = FOCSPResponses.Count - 1;
		i = 0;
		if (i <= tmp0)
		{
			tmp0++;
			do
			{
				FOCSPResponses[i] = EmptyArray();
				i++;
			} while (i != tmp0);
		}
		FOCSPResponses.Clear();
	}

	public bool ContainsOCSPResponse(byte[] Response)
	{
		byte[] R;
		int RLen;
		int i;
		bool result = false;
		R = EmptyArray();
		// A null Response counts as length 0. Each stored response must have the same length
		// before CompareMem runs over it, and the scan stops at the first match.
		RLen = Response != null ? ((System.Array)Response).Length : 0;

		try
		{

			int tmp0;
			tmp0 = OCSPResponseCount - 1;
			i = 0;
			if (i <= tmp0)
			{
				tmp0++;
				do
				{
					R = get_OCSPResponses(i);
					if (RLen == (R != null ? ((System.Array)R).Length : 0) && CompareMem(Response, 0, R, 0, RLen))
					{
						result = true;
						break;
					}
					i++;
				} while (i != tmp0);
			}
		}
		finally
		{
			ReleaseArray(ref R);
		}

		return result;
	}

	/// <summary>
	/// Empties all four collections but keeps the holder objects, unlike Destroy, which frees them.
	/// </summary>
	public void Clear()
	{
		FCertificates.Clear();
		ClearCRLs();
		ClearOCSPResponses();
		FOtherInfo.Clear();
	}

	public bool IsEmpty()
	{
		// True only when certificates, OCSP responses, CRLs and other-info entries are all absent.
		return FCertificates.Count == 0 && FOCSPResponses.Count == 0 && FCRLs.Count == 0 && FOtherInfo.Count == 0;
	}

	public TElAbstractCRL this[int Index]
	{
		get
		{
			return GetCRL(Index);
		}
	}

	public TElAbstractCRL get_CRLs(int Index)
	{
		return GetCRL(Index);
	}

	public byte[] get_OCSPResponses(int Index)
	{
		return GetOCSPResponse(Index);
	}

	public void set_OCSPResponses(int Index, byte[] value)
	{
		SetOCSPResponse(Index, value);
	}

	public int CRLCount
	{
		get
		{
			return GetCRLCount();
		}
	}

	public int OCSPResponseCount
	{
		get
		{
			return GetOCSPResponseCount();
		}
	}

	public TElMemoryCertStorage Certificates
	{
		get
		{
			return FCertificates;
		}
	}

	public TElRelativeDistinguishedName OtherInfo
	{
		get
		{
			return FOtherInfo;
		}
	}
}
}
