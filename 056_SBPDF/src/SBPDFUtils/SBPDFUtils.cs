/*
 * Provides byte-level helpers for PDF stream handling and the permission flags of encrypted
 * documents. DecodePNG reverses PNG row filters row by row, carrying the previous decoded row in a
 * buffer and calling PaethPredictor for filter type 4. IsPNGPredictor tells whether a predictor
 * value selects that path. Other helpers turn 32-bit integers into four bytes, trim whitespace and
 * NUL bytes from both ends of an array, and bump a global counter. TElPDFPermissions holds eight
 * permission flags and converts them to and from an integer permission word, using layouts that
 * depend on the revision and, when saving, on whether a public-key handler is used.
 */
using System;
using SBPDFUtils;
using SBPDFCore;
using SBUtils;
using SBStrUtils;

namespace SBPDFUtils
{
public class __Global
{
	internal const string SFPDFUnsupportedPNGPredictor = "Unsupported PNG predictor: {0}";

	internal const string SPDFInvalidPNGData = "Invalid PNG data";

	public const Int32 PREDICTOR_NONE = 1;

	public const Int32 PREDICTOR_PNG_UP = 12;

	internal static long G_TickCounter = (long)(0);
    
    /// <summary>
    /// Splits a 32-bit value into four bytes, most significant first by default: 0x01020304 gives
    /// 01 02 03 04, or 04 03 02 01 with LittleEndian. A negative value keeps its two's-complement
    /// bits, so -1 gives four 0xFF bytes.
    /// </summary>
    public static
    Byte[]  IntToByteArray (Int32 Value, bool LittleEndian = false)
    {
        Byte[] Result = default (Byte[]);
        SBUtils.__Global.SetLength(ref Result,4);
        if (LittleEndian)
        {
            Result[3] = (Byte)(Value >> 24);
            Result[2] = (Byte)((Value >> 16) & 0xff);
            Result[1] = (Byte)((Value >> 8) & 0xff);
            Result[0] = (Byte)((Value) & 0xff);
        }
        else
        {
            Result[0] = (Byte)((Value >> 24));
            Result[1] = (Byte)((Value >> 16) & 0xff);
            Result[2] = (Byte)((Value >> 8) & 0xff);
            Result[3] = (Byte)((Value) & 0xff);
        }
        return Result;
    }

    /// <summary>
    /// Uses the same byte layout as IntToByteArray, for an unsigned value.
    /// </summary>
    public static
    Byte[]  UIntToByteArray (UInt32 Value, bool LittleEndian = false)
    {
        Byte[] Result = default (Byte[]);
        SBUtils.__Global.SetLength(ref Result,4);
        if (LittleEndian)
        {
            Result[3] = (Byte)(Value >> 24);
            Result[2] = (Byte)((Value >> 16) & 0xff);
            Result[1] = (Byte)((Value >> 8) & 0xff);
            Result[0] = (Byte)((Value) & 0xff);
        }
        else
        {
            Result[0] = (Byte)((Value >> 24));
            Result[1] = (Byte)((Value >> 16) & 0xff);
            Result[2] = (Byte)((Value >> 8) & 0xff);
            Result[3] = (Byte)((Value) & 0xff);
        }
        return Result;
    }
 
	/// <summary>
	/// Any value of 10 or more counts as a PNG predictor; DecodePNG reads the actual filter of each
	/// row from the data, not from this value.
	/// </summary>
	public static
	bool  IsPNGPredictor (Int32 Value)
	{
		return Value >= 10;
	}

	/// <summary>
	/// Undoes PNG row filtering on Count bytes starting at StartIndex. Each row is one filter-type
	/// byte followed by Cols data bytes, and only the data bytes are returned. The left neighbour
	/// is always the previous byte, so one byte per pixel is assumed. Example: Cols 3 and Count 8
	/// give two rows and six output bytes, while Count 7 fails the check below.
	/// </summary>
	public static
	Byte[]  DecodePNG (Byte[] Buffer, Int32 StartIndex, Int32 Count, Int32 Cols)
	{
	    Byte[] prevLine = null;
	    Byte[] Result = null;
		Int32 k, s;

	    if (Count % (Cols + 1) != 0)
	        throw new EElPDFError(720925, SPDFInvalidPNGData);

	    SBUtils.__Global.SetLength(ref prevLine, Cols);

	    try
	    {
	    
	        // The line above the first row is taken as all zeros, because Up, Average and Paeth
	        // need a previous row.
	        SBUtils.__Global.FillChar(prevLine, Cols, (Byte)(0), 0);

            // One output row of Cols bytes per input row of Cols + 1 bytes.
            SBUtils.__Global.SetLength(ref Result, Count / (Cols + 1) * Cols);

	        k = 0;
	        while (Count > 0)
	        {
	            switch (Buffer[StartIndex])
	            {
	                // Png predictor - code 0
	                case 0:
	                    StartIndex++;

	                    for (s = 0; s <= Cols - 1; s++)
	                    {
	                        Result[k + s] = Buffer[StartIndex + s];
	                        prevLine[s] = Result[k + s];
	                    }

	                    StartIndex += Cols;
	                    k += Cols;
	                    Count = Count - (Cols + 1);
	                    break;

	                // Png predictor - code 1 (Sub)
	                case 1:

	                    StartIndex++;

	                    Result[k] = Buffer[StartIndex];
	                    prevLine[0] = Result[k];

	                    for (s = 1; s <= Cols - 1; s++)
	                    {
	                        // Each sum is cast to Byte, so it wraps modulo 256; for example, 200 +
	                        // 100 gives 44.
	                        Result[k + s] = (Byte)(Buffer[StartIndex + s] + Result[k + s - 1]);
	                        prevLine[s] = Result[k + s];
	                    }

	                    StartIndex = StartIndex + Cols;
	                    k = k + Cols;
	                    Count = Count - (Cols + 1);
	                    break;

	                // Png predictor - code 2 (UP)
	                case 2:

						StartIndex++;

	                    for (s = 0; s <= Cols - 1; s++)
	                    {
	                        Result[k + s] = (Byte)(Buffer[StartIndex + s] + prevLine[s]);
	                        prevLine[s] = Result[k + s];
	                    }

						StartIndex += Cols;
						k += Cols;
						Count -= Cols + 1;
						break;

	                // Png predictor - code 3 (AVG)
	                case 3:

	                    StartIndex++;

	                    // The first byte has no left neighbour, so only half of the byte above is
	                    // added.
	                    Result[k] = (Byte)(Buffer[StartIndex] + (prevLine[0] >> 1));
	                    prevLine[0] = Result[k];

	                    for (s = 1; s <= Cols - 1; s++)
	                    {
                            Result[k + s] = (Byte)(Buffer[StartIndex + s] + ((Result[k + s - 1] + prevLine[s]) >> 1));
	                        prevLine[s] = Result[k + s];
	                    }

	                    StartIndex += Cols;
	                    k += Cols;
	                    Count = Count - (Cols + 1);
	                    break;

	                // Png predictor - code 4 (PAETH)
	                case 4:

						StartIndex++;

	                    // For the first byte, the left and upper-left bytes count as zero.
	                    Result[k] = (Byte)(Buffer[StartIndex] + PaethPredictor(0, prevLine[0], 0));

	                    for (s = 1; s <= Cols - 1; s++)
	                        Result[k + s] = (Byte)(Buffer[StartIndex + s] + PaethPredictor(Result[k + s - 1], prevLine[s], prevLine[s - 1]));

	                    // prevLine is updated only after the whole row, because byte s+1 still
	                    // needs the previous row's value at s as its upper-left neighbour; writing
	                    // it inside the loop would overwrite that value.
	                    for (s = 0; s <= Cols - 1; s++)
	                        prevLine[s] = Result[k + s];

						StartIndex += Cols;
						k += Cols;
						Count -= Cols + 1;
	                    break;

	                default:
	                    // Any filter type above 4 stops decoding with an error carrying the
	                    // offending byte.
	                    throw new SBPDFCore.EElPDFError(720926, SFPDFUnsupportedPNGPredictor, Buffer[StartIndex]);
	            }
	        }
        }
        finally
        {

            SBUtils.__Global.ReleaseArray(ref prevLine);
        }

	    return Result;
	}
	/// <summary>
	/// Picks whichever of left a, above b and upper-left c is nearest to a + b - c, preferring a
	/// and then b on ties. For example, a 10, b 20 and c 15 give p 15 and distances 5, 5 and 0, so
	/// c is chosen.
	/// </summary>
	static
	Byte PaethPredictor(Byte a, Byte b, Byte c)
	{
	    Int32 p = a + b - c;

        Int32 pa = Math.Abs(p - a);
	    Int32 pb = Math.Abs(p - b);
	    Int32 pc = Math.Abs(p - c);

	    Byte result;
	    if (pa <= pb && pa <= pc)
	    	result = a;
	    else
	    	if (pb <= pc)
	    		result = b;
	    else
	    		result = c;

	    return result;
	}
	/// <summary>
	/// Strips bytes 0, 9, 10, 13 and 32 from both ends of a and replaces it with a new array. For
	/// example, [32, 65, 66, 10] becomes [65, 66]. A null array, or one made only of such bytes,
	/// becomes empty.
	/// </summary>
	public static
	void  TrimArray (ref Byte[] a)
	{
	    int b;
	    byte c;

	    b = (a == null ? 0: a.Length) - 1;
	    
	    while ((b >= 0) && ((c = a[b]) == 0 || c == 9 || c == 10 || c == 13 || c == 32))
	        b--;

	    if (b >= 0)
	    {
	        a = SBUtils.__Global.Copy(a, 0, b + 1);

	        b = 0;
	        while (b < (a == null ? 0: a.Length) && ((c = a[b]) == 0 || c == 9 || c == 10 || c == 13 || c == 32))
	            b++;

	        if (b < (a == null ? 0: a.Length))
	            a = SBUtils.__Global.Copy(a, b , (a == null ? 0: a.Length) - b);
	        else
	            a = SBUtils.__Global.EmptyArray();
	    }
	    else
	        a = SBUtils.__Global.EmptyArray();
	}

	/// <summary>
	/// Adds one to the shared G_TickCounter on each call.
	/// </summary>
	public static
	void  TickCounter ()
	{
		__Global.G_TickCounter++;
	}
}

public class Unit: __Global
{
}

//=========================================
// TElPDFPermissions Class
//
//=========================================
public class
TElPDFPermissions
{
	bool FModify;

	bool FExtract;

	bool FAnnotations;

	bool FFillInForms;

	bool FExtractAcc;

	bool FAssemble;

	bool FLowQualityPrint;

	bool FHighQualityPrint;


	/// <summary>
	/// A new instance grants nothing until flags are set or loaded.
	/// </summary>
	public
	TElPDFPermissions()
	{
        DisableAll();
	}

        
	/// <summary>
	/// Sets all eight flags to the same value; DisableAll and EnableAll both use it.
	/// </summary>
	void  SwitchAll (bool Value)
	{
		FModify = Value;
		FExtract = Value;
		FAnnotations = Value;
		FFillInForms = Value;
		FExtractAcc = Value;
		FAssemble = Value;
		FLowQualityPrint = Value;
		FHighQualityPrint = Value;
	}

	/// <summary>
	/// Reads the flags from a permission word. Revision 2 has only four bits, so each bit also sets
	/// a companion flag: Annotations drives FillInForms, Extract drives ExtractAcc, Modify drives
	/// Assemble, and LowQualityPrint drives HighQualityPrint. Revisions below 2 leave every flag as
	/// it was.
	/// </summary>
	public
	virtual void  Load (UInt32 Value, Int32 Revision)
	{
		if (Revision == 2)
		{
			Modify = (Value & 0x00000008) == 0x00000008;
			Extract = (Value & 0x00000010) == 0x00000010;
			Annotations = (Value & 0x00000020) == 0x00000020;
            FillInForms = Annotations;
            ExtractAcc = Extract;
            Assemble = Modify;
			LowQualityPrint = (Value & 0x00000004) == 0x00000004;
			HighQualityPrint = LowQualityPrint;
		}
		else 
		if (Revision >= 3)
		{
			Modify = (Value & 0x00000008) == 0x00000008;
			Extract = (Value & 0x00000010) == 0x00000010;
			Annotations = (Value & 0x00000020) == 0x00000020;
			FillInForms = (Value & 0x00000100) == 0x00000100;
			ExtractAcc = (Value & 0x00000200) == 0x00000200;
			Assemble = (Value & 0x00000400) == 0x00000400;
			LowQualityPrint = (Value & 0x00000004) == 0x00000004;
			HighQualityPrint = (Value & 0x00000800) == 0x00000800;
		}
	}

	/// <summary>
	/// Builds a permission word that always starts from 0xc0, and revisions below 2 return just
	/// that. For revision 2, each bit is set if either flag of its pair is set, so saving
	/// FillInForms alone and loading it back also turns on Annotations.
	/// </summary>
	public
	virtual UInt32  Save (Int32 Revision, bool PubKeyHandler)
	{
        UInt32 Result = 0xc0;

	    if (Revision == 2)
	    {
	        if (Modify || Assemble)
	            Result |= 0x00000008;
	        if (Extract || ExtractAcc)
	            Result |= 0x00000010;
	        if (Annotations || FillInForms)
	            Result |= 0x00000020;
	        if (LowQualityPrint || HighQualityPrint)
	            Result |= 0x00000004;
	    }
	    else 
	    if (Revision >= 3)
	    {
	        // The public-key handler uses a separate bit layout, and some flags set more than one
	        // bit.
	        if (PubKeyHandler)
	        {
	            Result |= 0x01000000;

                if (Modify) Result = Result | 0x00010000 | 0x20000000;
	            if (Extract) Result |= 0x10000000;
                if (Annotations) Result = Result | 0x00010000 | 0x20000000;
                if (FillInForms) Result |= 0x00010000;
	            if (ExtractAcc) Result |= 0x00020000;
	            if (Assemble) Result |= 0x00040000;
	            if (LowQualityPrint) Result |= 0x04000000;
	            if (HighQualityPrint) Result = Result | 0x00080000 | 0x04000000;
	        }
	        else
	        {
	            if (Modify) Result |= 0x00000008;
	            if (Extract) Result |= 0x00000010;
	            if (Annotations) Result |= 0x00000020;
	            if (FillInForms) Result |= 0x00000100;
	            if (ExtractAcc) Result |= 0x00000200;
	            if (Assemble) Result |= 0x00000400;
	            if (LowQualityPrint) Result |= 0x00000004;
	            if (HighQualityPrint) Result |= 0x00000800;

	            // For revision 3 and later, the word from the non-public-key path has every bit
	            // from 0x1000 upward set; for example, Modify alone yields 0xfffff0c8.
	            Result |= 0xfffff000;
	        }
	    }
        
	    return Result;
	}

	public
	void  DisableAll ()
	{
        SwitchAll(false);
	}

	public
	void  EnableAll ()
	{
        SwitchAll(true);
	}

	public
	bool  Modify 
    { 
		get
		{
			return FModify;
		}
		set
		{
			FModify = value;
		}
    }

    public
    bool  Extract 
    { 
		get
		{
			return FExtract;
		}
		set
		{
			FExtract = value;
		}
    }

    public
    bool  Annotations 
    { 
		get
		{
			return FAnnotations;
		}
		set
		{
			FAnnotations = value;
		}
    }

    public
    bool  FillInForms 
    { 
		get
		{
			return FFillInForms;
		}
		set
		{
			FFillInForms = value;
		}
    }

    public
    bool  ExtractAcc 
    { 
		get
		{
			return FExtractAcc;
		}
		set
		{
			FExtractAcc = value;
		}
    }

    public
    bool  Assemble 
    { 
		get
		{
			return FAssemble;
		}
		set
		{
			FAssemble = value;
		}
    }

    public
    bool  LowQualityPrint 
    { 
		get
		{
			return FLowQualityPrint;
		}
		set
		{
			FLowQualityPrint = value;
		}
    }

    public
    bool  HighQualityPrint 
    { 
		get
		{
			return FHighQualityPrint;
		}
		set
		{
			FHighQualityPrint = value;
		}
    }

}

}
