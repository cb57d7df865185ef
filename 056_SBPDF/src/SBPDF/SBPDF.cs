/*
 * Defines the exception types raised for PDF document and signature errors, plus a set of internal
 * helpers used when handling documents. The exception types add no behaviour beyond forwarding
 * their arguments to EElPDFError. Four IComparer classes order signatures by original file offset,
 * strings by their bytes, annotation dictionaries by the top-most name in their Parent chain and
 * then by NM, and TElPDFNameValuePair entries by name. The other classes are small holders built
 * on TSBDisposableBase, and their Destroy methods decide ownership. TElPDFRemovedSignatureInfo
 * frees what it holds, TElPDFNameValuePair does not, and TElPDFObjectHash keeps its own copy of a
 * hash.
 */
using System;
using System.Collections;
using SBUtils;
using SBPDFUtils;
using SBPDFCore;
using SBPDFStore;
using SBPDFSecurity;

namespace SBPDF
{
/// <summary>
/// Raised for document-level failures; every constructor passes its arguments unchanged to
/// EElPDFError, so message formatting and error codes come from the base class.
/// </summary>
public class EElPDFDocumentError : SBPDFCore.EElPDFError
{
	public
    EElPDFDocumentError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2)
    	: base (AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
    {
    }

	public
    EElPDFDocumentError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2)
    	: base (AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
    {
    }

	public
    EElPDFDocumentError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2)
    	: base (AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
    {
    }

	public
    EElPDFDocumentError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1)
    	: base (AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
    {
    }

	public
    EElPDFDocumentError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1)
    	: base (AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
    {
    }

	public
    EElPDFDocumentError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4)
    	: base (AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
    {
    }

	public
    EElPDFDocumentError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3)
    	: base (AErrorCode, AMessageFormat, Param1, Param2, Param3)
    {
    }

	public
    EElPDFDocumentError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3)
    	: base (AErrorCode, AMessageFormat, Param1, Param2, Param3)
    {
    }

	public
    EElPDFDocumentError(int AErrorCode, string AMessageFormat, string Param1, string Param2)
    	: base (AErrorCode, AMessageFormat, Param1, Param2)
    {
    }

	public
    EElPDFDocumentError(int AErrorCode, string AMessageFormat, int Param1, int Param2)
    	: base (AErrorCode, AMessageFormat, Param1, Param2)
    {
    }

	public
    EElPDFDocumentError(int AErrorCode, string AMessageFormat, int Param1, string Param2)
    	: base (AErrorCode, AMessageFormat, Param1, Param2)
    {
    }

	public
    EElPDFDocumentError(int AErrorCode, string AMessageFormat, string Param1, int Param2)
    	: base (AErrorCode, AMessageFormat, Param1, Param2)
    {
    }

	public
    EElPDFDocumentError(int AErrorCode, string AMessageFormat, int Param1)
    	: base (AErrorCode, AMessageFormat, Param1)
    {
    }

	public
    EElPDFDocumentError(int AErrorCode, string AMessageFormat, string Param1)
    	: base (AErrorCode, AMessageFormat, Param1)
    {
    }

	public
    EElPDFDocumentError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage)
    	: base (AErrorCode, AMessage, AInsertErrorCodeToMessage)
    {
    }

	public
    EElPDFDocumentError(int AErrorCode, string AMessage, Exception InnerException)
    	: base (AErrorCode, AMessage, InnerException)
    {
    }

	public
    EElPDFDocumentError(int AErrorCode, int ASupplErrorCode, string AMessage)
    	: base (AErrorCode, ASupplErrorCode, AMessage)
    {
    }

	public
    EElPDFDocumentError(int AErrorCode, string AMessage)
    	: base (AErrorCode, AMessage)
    {
    }

	public
    EElPDFDocumentError(string AMessage)
    	: base (AMessage)
    {
    }

}

/// <summary>
/// Raised for signature failures; like EElPDFDocumentError, each constructor only forwards to the
/// matching EElPDFError constructor.
/// </summary>
public class EElPDFSignatureError : SBPDFCore.EElPDFError
{
	public
    EElPDFSignatureError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2)
    	: base (AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
    {
    }

	public
    EElPDFSignatureError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2)
    	: base (AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
    {
    }

	public
    EElPDFSignatureError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2)
    	: base (AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
    {
    }

	public
    EElPDFSignatureError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1)
    	: base (AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
    {
    }

	public
    EElPDFSignatureError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1)
    	: base (AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
    {
    }

	public
    EElPDFSignatureError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4)
    	: base (AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
    {
    }

	public
    EElPDFSignatureError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3)
    	: base (AErrorCode, AMessageFormat, Param1, Param2, Param3)
    {
    }

	public
    EElPDFSignatureError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3)
    	: base (AErrorCode, AMessageFormat, Param1, Param2, Param3)
    {
    }

	public
    EElPDFSignatureError(int AErrorCode, string AMessageFormat, string Param1, string Param2)
    	: base (AErrorCode, AMessageFormat, Param1, Param2)
    {
    }

	public
    EElPDFSignatureError(int AErrorCode, string AMessageFormat, int Param1, int Param2)
    	: base (AErrorCode, AMessageFormat, Param1, Param2)
    {
    }

	public
    EElPDFSignatureError(int AErrorCode, string AMessageFormat, int Param1, string Param2)
    	: base (AErrorCode, AMessageFormat, Param1, Param2)
    {
    }

	public
    EElPDFSignatureError(int AErrorCode, string AMessageFormat, string Param1, int Param2)
    	: base (AErrorCode, AMessageFormat, Param1, Param2)
    {
    }

	public
    EElPDFSignatureError(int AErrorCode, string AMessageFormat, int Param1)
    	: base (AErrorCode, AMessageFormat, Param1)
    {
    }

	public
    EElPDFSignatureError(int AErrorCode, string AMessageFormat, string Param1)
    	: base (AErrorCode, AMessageFormat, Param1)
    {
    }

	public
    EElPDFSignatureError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage)
    	: base (AErrorCode, AMessage, AInsertErrorCodeToMessage)
    {
    }

	public
    EElPDFSignatureError(int AErrorCode, string AMessage, Exception InnerException)
    	: base (AErrorCode, AMessage, InnerException)
    {
    }

	public
    EElPDFSignatureError(int AErrorCode, int ASupplErrorCode, string AMessage)
    	: base (AErrorCode, ASupplErrorCode, AMessage)
    {
    }

	public
    EElPDFSignatureError(int AErrorCode, string AMessage)
    	: base (AErrorCode, AMessage)
    {
    }

	public
    EElPDFSignatureError(string AMessage)
    	: base (AMessage)
    {
    }

}

/// <summary>
/// Binds a PDF string name to an object; TEmbeddedFilesSortFunc orders these pairs by the text of
/// the name.
/// </summary>
internal class TElPDFNameValuePair : TSBDisposableBase
{
	protected internal TElPDFString FName;
	protected internal TElPDFObject FValue;

	public
    TElPDFNameValuePair(TElPDFString Name, TElPDFObject Obj)
    {
        FName = Name;
        FValue = Obj;
    }


    /// <summary>
    /// Only drops the two references without freeing them, so the name and value stay owned by
    /// whoever created them.
    /// </summary>
    public
    override void Destroy()
    {
        FName = null;
        FValue = null;
        base.Destroy();
    }
}

/// <summary>
/// Records a signature, or a signature info object, together with a removal option; each
/// constructor fills only one of the two, leaving the other null.
/// </summary>
internal class TElPDFRemovedSignatureInfo : TSBDisposableBase
{
	private TElPDFSignature FSignature;
	private TElPDFSignatureInfo FSignatureInfo;
	private Int16 FRemoveOption;

	public
    TElPDFRemovedSignatureInfo(TElPDFSignature ASignature, Int16 ARemoveOption)
    {
        FSignature = ASignature;
        FRemoveOption = ARemoveOption;
    }

	public
    TElPDFRemovedSignatureInfo(TElPDFSignatureInfo ASignatureInfo, Int16 ARemoveOption)
    {
        FSignatureInfo = ASignatureInfo;
        FRemoveOption = ARemoveOption;
    }


    /// <summary>
    /// Frees both held objects, so the record owns what it was given. FreeAndNil goes through a
    /// temporary because a ref argument must be exactly an Object variable, and the cast writes the
    /// resulting null back into the typed field.
    /// </summary>
    public
    override void Destroy()
    {
        Object TempObj0 = FSignature;
        SBUtils.__Global.FreeAndNil(ref TempObj0);
        FSignature = (TElPDFSignature)TempObj0;
        Object TempObj1 = FSignatureInfo;
        SBUtils.__Global.FreeAndNil(ref TempObj1);
        FSignatureInfo = (TElPDFSignatureInfo)TempObj1;
        base.Destroy();
    }

	public
    TElPDFSignature Signature { get {
        return FSignature;
    }}

	public
    TElPDFSignatureInfo SignatureInfo { get {
        return FSignatureInfo;
    }}

	public
    Int16 RemoveOption { get {
        return FRemoveOption;
    }}
}

/// <summary>
/// Orders signatures by the OrigOffset of their PDF objects, so one found earlier in the file sorts
/// first; both operands must be TElPDFSignature.
/// </summary>
internal class TSignatureSortFunc : IComparer
{
    public 
    Int32 Compare(Object X, Object Y)
    {
        TElPDFSignature s1;
        TElPDFSignature s2;
        // The same instance compares equal without reading any offsets.
        if (X == Y)
        {
            return 0;
        }
        s1 = X as TElPDFSignature;
        s2 = Y as TElPDFSignature;
        // Only the sign matters: offsets 100 and 250 give -150, placing X before Y.
        return (Int32)(s1.PDFObject.OrigOffset - s2.PDFObject.OrigOffset);
    }
}

/// <summary>
/// Compares two strings by the byte forms returned by BytesOfString, not by culture rules; a
/// non-string operand raises a plain Exception.
/// </summary>
internal class TBinaryStrCompare : IComparer
{
    public 
    Int32 Compare(Object X, Object Y)
    {
        if ((X is String) == false || (Y is String) == false)
            throw new Exception("Operands are not strings");
        return SBUtils.__Global.CompareArr(SBUtils.__Global.BytesOfString(X as String), SBUtils.__Global.BytesOfString(Y as String));
    }
}

/// <summary>
/// Orders annotation dictionaries first by the name found by walking up their Parent chain, then by
/// their NM strings.
/// </summary>
internal class TAnnotSortFunc : IComparer
{
    public 
    Int32 Compare(Object X, Object Y)
    {
        TElPDFDictionary d1;
        TElPDFDictionary d2;
        Byte[] f1 = null;
        Byte[] f2 = null;
        Byte[] pageInd1 = default(Byte[]), pageInd2 = default(Byte[]);
        Int32 Result;
        if (X == Y)
        {
            Result = 0;
            return Result;
        }
        SBUtils.__Global.SetLength(ref f1, 0);
        SBUtils.__Global.SetLength(ref f2, 0);

        try
        {
            d1 = X as TElPDFDictionary;
            d2 = Y as TElPDFDictionary;
            pageInd1 = GetTopFieldName(d1);
            pageInd2 = GetTopFieldName(d2);
            Result = SBUtils.__Global.CompareBuffers(pageInd1, pageInd2);
            // On a tie, an annotation with an empty or missing NM sorts after the other one; X is
            // checked first, so two missing NMs give 1. Otherwise the NM bytes decide.
            if (Result == 0)
            {
                f1 = SBPDFCore.__Global.GetStringObjectFromDictionary(d1, "NM", false);
                f2 = SBPDFCore.__Global.GetStringObjectFromDictionary(d2, "NM", false);
                if ((f1 == null ? 0 : f1.Length) == 0)
                    Result = 1;
                else 
                if ((f2 == null ? 0 : f2.Length) == 0)
                    Result = -1;
                else
                    Result = SBUtils.__Global.CompareArrays(f1, f2);
            }
        }
        finally
        {
            // The four buffers are released on every path, including when a lookup throws.
            SBUtils.__Global.ReleaseArray(ref f1);
            SBUtils.__Global.ReleaseArray(ref f2);
            SBUtils.__Global.ReleaseArray(ref pageInd1);
            SBUtils.__Global.ReleaseArray(ref pageInd2);
        }

        return Result;
    }

	public
    TAnnotSortFunc()
    {
    }

	/// <summary>
	/// Walks from Dict up through Parent links, overwriting Result at each level that has a
	/// non-empty T, so it returns the T of the highest ancestor that has one. For example, an entry
	/// with T "a" whose parent has T "form" yields the bytes of "form". If no level has a T, the
	/// result is an empty array.
	/// </summary>
	private
    Byte[] GetTopFieldName(TElPDFDictionary Dict)
    {
        TElPDFObject o;
        TElPDFDictionary d = Dict;
        String s;
        Byte[] Result = SBUtils.__Global.EmptyArray();

        while (true)
        {
        if (d == null)
            break;
        o = d.GetItemByName("T");
        if (o is TElPDFString)
        {
            s = (o as TElPDFString).Str;
            if ((s == null ? 0 : s.Length) > 0)
                Result = SBUtils.__Global.BytesOfString(s);
        }
        o = d.GetItemByName("Parent");
        // A Parent given as an indirect reference is resolved to its object; anything that is not
        // a dictionary ends the walk.
        if (o is TElPDFRef && (o as TElPDFRef).Obj != null)
            o = (o as TElPDFRef).Obj.Obj;
        if (o is TElPDFDictionary)
            d = o as TElPDFDictionary;
        else
            d = null;
        }
        return Result;
    }
}

/// <summary>
/// Orders name/value pairs by the text of their names using CompareStr; both operands must be
/// TElPDFNameValuePair.
/// </summary>
internal class TEmbeddedFilesSortFunc : IComparer
{
    public 
    Int32 Compare(Object X, Object Y)
    {
        Int32 Result = SBUtils.__Global.CompareStr((X as TElPDFNameValuePair).FName.Str, (Y as TElPDFNameValuePair).FName.Str);
        return Result;
    }
}

/// <summary>
/// Holds a hash as a byte array, which starts empty and is released on Destroy.
/// </summary>
internal class TElPDFObjectHash : TSBDisposableBase
{
	internal 
    Byte[] FHash;

	/// <summary>
	/// Stores a copy, so later changes to the caller's array do not alter the stored hash.
	/// </summary>
	internal 
    void SetHash(Byte[] Value)
    {
        FHash = SBUtils.__Global.CloneArray(Value);
    }

	public
    TElPDFObjectHash()
    {
        SBUtils.__Global.SetLength(ref FHash, 0);
    }


    public
    override void Destroy()
    {
        SBUtils.__Global.ReleaseArray(ref FHash);
        base.Destroy();
    }
}

}
