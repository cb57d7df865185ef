/*
 * Declares integer-backed enumerations for the MIME code: the stages of parsing a message or part,
 * the lexical states used inside header fields, the transfer encodings, and the seek origins for
 * streams. AfterHeader and psAfterPart reuse existing values instead of adding new ones, so they
 * compare equal to pstHeaderAfter and pstAfter.
 */
namespace SBMIME
{
	public enum
		TElOnParseState  : int
	{
		pstBefore            = 0x00000000,
		pstAfter             = 0x00000001,
		pstHeaderBefore      = 0x00000002,
		pstHeaderAfter       = 0x00000003,
		pstAddressFieldBefore= 0x00000004,
		pstAddressFieldItem  = 0x00000005,
		pstAddressFieldAfter = 0x00000006,
		pstHeaderFieldsBefore= 0x00000007,
		pstHeaderFieldItem   = 0x00000008,
		pstHeaderFieldsAfter = 0x00000009,
		pstBodyBefore        = 0x0000000A,
		pstBodyAfter         = 0x0000000B,
		pstBodyAfterFirstBoundary= 0x0000000C,
		pstBodyPartBefore    = 0x0000000D,
		pstBodyPartAfter     = 0x0000000E,
		pstDecode            = 0x0000000F,
		/// <summary>
		/// The names the part handlers use: after a part's header (its body range known), after the
		/// whole part.
		/// </summary>
		AfterHeader          = pstHeaderAfter,
		/// <summary>
		/// Because this shares the value 1 with pstAfter, a switch cannot list both names as
		/// separate case labels, and converting 1 back to a name may give either one.
		/// </summary>
		psAfterPart          = pstAfter
	}

	public enum
		TElParseState: int
	{
		psMain               = 0x00000000,
		psFieldValue         = 0x00000001,
		psComment            = 0x00000002,
		psQuotedString       = 0x00000003,
		psParamName          = 0x00000004,
		psParamValue         = 0x00000005,
		psGroup              = 0x00000006,
		psNameAddr           = 0x00000007,
		psEncodedWord        = 0x00000008,
		psEnd                = 0x00000009
	}
}
namespace SBMIMEEnc
{
	public enum 
		TElEncodingType : int
	{
		etNotEncoded		= 0x00000000,
		etQuotedPrintable	= 0x00000001,
		etBase64			= 0x00000002
	}
}
namespace SBMIMEStream
{
	public enum
		TSeekOrigin: int
	{
		/// <summary>
		/// The numbers 0, 1 and 2 match Begin, Current and End of System.IO.SeekOrigin, so a plain
		/// integer cast converts between the two enums.
		/// </summary>
		soBeginning = 0x00000000,
		soCurrent   = 0x00000001,
		soEnd       = 0x00000002
	}	
}
