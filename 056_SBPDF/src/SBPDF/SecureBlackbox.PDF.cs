/*
 * Keeps the process-wide registries of PDF security handlers and encoding handlers, plus the
 * numeric codes, flag masks and message strings the PDF layer shares. Each registry is a list of
 * handler instances guarded by its own reader/writer lock. Lookups scan the list in registration
 * order and return the first match's metaclass, and the Get helpers build a fresh instance from
 * it. The remaining helpers map standard Type 1 font names to and from the font enum, write
 * FieldMDP entries into a dictionary, format a scale-and-translate matrix, and read a glyph width
 * from a packed width table.
 */
using System;
using System.Globalization;

using SBSharedResource;
using SBUtils;
using SBStringList;
using SBPDFCore;

namespace SBPDF
{
	public partial class __Global
	{
		/// <summary>
		/// Each enumeration-like group here (signature, digest, transform and field-action kinds)
		/// uses small sequential codes, with 255 reserved as its "unknown" value.
		/// </summary>
		public const int stDocument = 1;
		public const int stMDP = 2;
		public const int stUsageRights = 3;
		public const int stObject = 4;
		public const int stUnknown = 255;
		public const int dmMD5 = 1;
		public const int dmSHA1 = 2;
		public const int dmUnknown = 255;
		public const int tmDocMDP = 1;
		public const int tmUR = 2;
		public const int tmFieldMDP = 3;
		public const int tmIdentity = 4;
		public const int tmUR3 = 5;
		public const int tmUnknown = 255;
		/// <summary>
		/// AddFieldMDPActionToDictionary turns fmaAll, fmaInclude and fmaExclude into the names
		/// All, Include and Exclude; fmaUnknown, or any other value, writes no Action entry.
		/// </summary>
		public const int fmaAll = 1;
		public const int fmaInclude = 2;
		public const int fmaExclude = 3;
		public const int fmaUnknown = 255;
		public const int sacFillInForms = 1;
		public const int sacComment = 2;
		public const int dmFull = 0;
		public const int dmOnDemand = 1;
		public const int dmSign = 2;
		public const int aoAcrobatFriendlyAcroForm = 1;
		public const int aoAdjustTimesToUTC = 2;
		/// <summary>
		/// These values are distinct powers of two, so they combine as a bit set; for example
		/// svdcFilter | svdcV = 5, and svdcV can be tested with a mask of 4.
		/// </summary>
		public const int svdcFilter = 1;
		public const int svdcSubFilter = 2;
		public const int svdcV = 4;
		public const int svdcReasons = 8;
		public const int svdcLegalAttestation = 16;
		public const int svdcAddRevInfo = 32;
		public const int svdcDigestMethod = 64;
		public const int svdcLockDocument = 128;
		public const int svdcAppearanceFilter = 256;
		/// <summary>
		/// Bit flags from 1 to 4 that can be OR-ed together.
		/// </summary>
		public const int ffReadOnly = 1;
		public const int ffRequired = 2;
		public const int ffNoExport = 4;
		/// <summary>
		/// Bit flags, combinable like the svdc values.
		/// </summary>
		public const int psoSuppressEmptyAuthorName = 1;
		public const int psoAddAnnotationForInvisibleSignature = 2;
		public const int sroFull = 0;
		public const int sroKeepField = 1;
		public const int sroKeepAppearance = 2;
		public const int afrNone = 0;
		public const int afrSource = 1;
		public const int afrData = 2;
		public const int afrAlternative = 3;
		public const int afrSupplement = 4;
		public const int afrCustom = 5;

		public const string SPDFNotImplemented = "Not implemented";
		public const string SPDFInvalidSecurityHandlerInformation = "Invalid security handler information";
		public const string SPDFInvalidPassword = "Invalid password";
		public const string SPDFNoDecryptionKeyFound = "No decryption key found";
		public const string SPDFCannotTimestampEncryptedDocument = "Cannot timestamp encrypted document";
		public const string SPDFCannotModifyDocumentAfterSignatureUpdate = "Cannot modify document after signature update";
		public const string SPDFCannotUpdateSignatureInEncryptedDocument = "Cannot update signature in encrypted document";
		public const string SPDFUnsupportedTimestampType = "Unsupported timestamp type";
		public const string SPDFBadAsyncState = "Bad asynchronous operation state";
		public const string SPDFSecurityHandlerNotFound = "Security handler not found";
		public const string SPDFDCModuleUnavailable = "Distributed Cryptography module is not available";
		public const string SPDFSignatureSizeEstimatedIncorrectly = "Signature is too large to fit in the allocated window. Please consider extending the window by assigning the number of bytes to add to the TElPDFSignature.ExtraSpace property before closing the document.";
		public const string SPDFCannotChangeDecryptionModePropertyForOpenedDocument = "Cannot change DecryptionMode property for opened document";
		/// <summary>
		/// The SF-prefixed messages hold a {0} placeholder and need string.Format before being
		/// shown.
		/// </summary>
		public const string SFPDFUnsupportedSecurityHandlerSubfilter = "Unsupported security handler subfilter ({0})";
		public const string SFPDFInternalError = "Internal error {0}";
		public const string SFPDFIndexOutOfBounds = "Index out of bounds ({0})";

		internal const int Courier_FontGlyphWidth = 600;

		internal const string SPDFSecurityHandlerAlreadyRegistered = "Security handler already registered";
		internal const string SPDFUnsupportedDigestAlgorithm = "Unsupported digest algorithm";
		internal const string SPDFEncodingHandlerNotFound = "Encoding handler not found";
		internal const string SPDFUnsupportedDocumentFormat = "Unsupported document format";
		internal const string SPDFInvalidLinearizationDictionary = "Invalid linearization dictionary";
		internal const string SPDFNoSecurityHandlerAvailable = "No security handler available";
		internal const string SPDFDocumentNotAvailable = "Document not available";
		internal const string SPDFInvalidSignatureInformation = "Invalid signature information";
		internal const string SPDFHandlerNotIntendedForSigning = "Security handler not intended for signing";
		internal const string SPDFHandlerNotAssigned = "Security handler is not assigned";
		internal const string SPDFInvalidEncryptedData = "Invalid encrypted data";
		internal const string SPDFInvalidBlockCipherPadding = "Invalid block cipher padding";
		internal const string SPDFInvalidRootEntry = "Invalid ROOT entry";
		internal const string SPDFInvalidAcroFormEntry = "Invalid AcroForm entry";
		internal const string SPDFDocumentNotEncrypted = "Document is not encrypted";
		internal const string SPDFInvalidSignatureReference = "Invalid signature reference";
		internal const string SPDFInvalidDigest = "Invalid digest";
		internal const string SPDFInvalidDocumentID = "Invalid document ID";
		internal const string SPDFCannotEncryptSignedDocument = "Cannot encrypt signed document";
		internal const string SPDFCannotSignEncryptedDocument = "Cannot sign encrypted document";
		internal const string SPDFCannotEncryptEncryptedDocument = "Cannot encrypt encrypted document";
		internal const string SPDFCannotSignAndEncryptDocumentMoreSig = "Cannot sign and encrypt document with more than one signature.";
		internal const string SPDFObjectNotEncrypted = "Object is not encrypted";
		internal const string SPDFBadInfoDictionary = "Bad information dictionary";
		internal const string SPDFBadDocumentCatalog = "Bad document catalog";
		internal const string SPDFInvalidPagesDictionary = "Invalid pages dictionary";
		internal const string SPDFInvalidRequirementsDictionary = "Invalid requirements dictionary";
		internal const string SPDFInvalidNamesDictionary = "Invalid names dictionary";
		internal const string SPDFInvalidAnnotation = "Invalid annotation";
		internal const string SPDFDocumentNotFound = "Document not found";
		internal const string SPDFDocumentNotOpened = "Document is not opened";
		internal const string SPDFInvalidSignatureContents = "Invalid signature contents";
		internal const string SPDFInvalidSignatureByteRange = "Invalid signature byte range";
		internal const string SPDFByteRangeDoesNotCoverDocument = "Byte range does not cover the entire document";
		internal const string SPDFCannotAddMoreThanOneSignature = "Cannot add more than one signature";
		internal const string SPDFMDPSigIndexError = "There is only one MDP signature allowed (it should be a first signature over a document)";
		internal const string SPDFUnsupportedImageType = "Unsupported image type";
		internal const string SPDFUnsupportedMaskImageType = "Unsupported mask image type";
		internal const string SPDFUnsupportedColorSpaceType = "Unsupported color space type";
		internal const string SPDFCannotModifyVersionSigned = "Cannot modify version in signed document";
		internal const string SPDFNoEnoughSpaceForTimestamp = "No enough space to place the timestamp";
		internal const string SPDFInvalidDecryptionMode = "Invalid decryption mode";
		internal const string SPDFCannotSignInvalidDecryptionMode = "Cannot sign encrypted document. Invalid decryption mode.";
		internal const string SPDFNoEnoughSpaceForSignature = "No enough space for signature";
		internal const string SPDFInvalidRotationValue = "The number of degrees must be a multiple of 90.";
		internal const string SPDFFailedToReloadSignature = "Failed to reload a signature";
		internal const string SPDFAdobe8CompatibilityPropertyWarning = "Current signature settings will make existent MDP signature invalid in Adobe Acrobat 8 and lower. Please either disable compatibility mode (Adobe8Compatibility property) or make signature invisible.";
		/// <summary>
		/// These also carry a {0} placeholder for the object or algorithm that failed.
		/// </summary>
		internal const string SFPDFCannotDecryptObject = "Cannot decrypt object {0}";
		internal const string SFPDFCannotDecodeObject = "Cannot decode object {0}";
		internal const string SFPDFUnsupportedEncryptionAlgorithm = "Unsupported encryption algorithm: {0}";
		internal const string SFPDFInvalidDocument = "Invalid document ({0})";

		/// <summary>
		/// Builds a sample instance from the metaclass, and that instance is the entry stored in
		/// the list. The duplicate check passes both role flags, so a registered signature or
		/// encryption handler with the same name causes error 721153. FindSecurityHandlerClass
		/// takes the read lock itself, so the check runs before WaitToWrite rather than inside the
		/// write section.
		/// </summary>
		static public void RegisterSecurityHandler(TElPDFSecurityHandler.MetaClass HandlerClass)
		{
			TElPDFSecurityHandler temphandlerclass = HandlerClass.@new() as TElPDFSecurityHandler;
			if ( FindSecurityHandlerClass(temphandlerclass.GetName(), true, true) != null )
				throw new EElPDFError(721153, SPDFSecurityHandlerAlreadyRegistered);
			KnownSecurityHandlersSynchronizer.WaitToWrite();
			try
			{
				// The stored instance is queried later for its name, its roles, the formats it
				// supports and its metaclass.
				KnownSecurityHandlers.Add(temphandlerclass);
			}
			finally
			{
				KnownSecurityHandlersSynchronizer.Done();
			}
		}


		/// <summary>
		/// Creates a temporary instance only to read its name, then removes the first registered
		/// entry with that name under the write lock. If no entry matches, the list is left
		/// unchanged and nothing is thrown.
		/// </summary>
		static public void UnregisterSecurityHandler(TElPDFSecurityHandler.MetaClass HandlerClass)
		{
			TElPDFSecurityHandler temphandlerclass = HandlerClass.@new() as TElPDFSecurityHandler;
			KnownSecurityHandlersSynchronizer.WaitToWrite();
			try
			{
				// With an empty list, i is -1 and the loop body never runs.
				int i = (int)(KnownSecurityHandlers.Count - 1);
				for (int stop = 0, _stop = i; stop <= _stop; stop++)
				{
					if (SBUtils.__Global.CompareStr(((TElPDFSecurityHandler)(KnownSecurityHandlers[stop])).GetName(), temphandlerclass.GetName()) == 0)
					{
						KnownSecurityHandlers.RemoveAt(stop);
						// The loop bound was fixed before the removal, and RemoveAt shifts the
						// later items down, so the loop must stop here instead of continuing.
						break;
					}
				}
			}
			finally
			{
				KnownSecurityHandlersSynchronizer.Done();
			}
		}


		/// <summary>
		/// Inverse of GetPDFStandardType1Font, except for its Arial aliases: "Arial,Bold" maps to
		/// psfHelveticaBold, which comes back here as "Helvetica-Bold". psfUnknown, or any unlisted
		/// value, yields an empty string.
		/// </summary>
		static public string GetPDFStandardType1FontName(TSBPDFStandardType1Font Font)
		{
			string result;
			switch (Font)
			{
				case TSBPDFStandardType1Font.psfHelvetica:
					result = "Helvetica";
					break;
				case TSBPDFStandardType1Font.psfTimesRoman:
					result = "Times-Roman";
					break;
				case TSBPDFStandardType1Font.psfCourier:
					result = "Courier";
					break;
				case TSBPDFStandardType1Font.psfHelveticaBold:
					result = "Helvetica-Bold";
					break;
				case TSBPDFStandardType1Font.psfTimesBold:
					result = "Times-Bold";
					break;
				case TSBPDFStandardType1Font.psfCourierBold:
					result = "Courier-Bold";
					break;
				case TSBPDFStandardType1Font.psfHelveticaOblique:
					result = "Helvetica-Oblique";
					break;
				case TSBPDFStandardType1Font.psfTimesItalic:
					result = "Times-Italic";
					break;
				case TSBPDFStandardType1Font.psfCourierOblique:
					result = "Courier-Oblique";
					break;
				case TSBPDFStandardType1Font.psfHelveticaBoldOblique:
					result = "Helvetica-BoldOblique";
					break;
				case TSBPDFStandardType1Font.psfTimesBoldItalic:
					result = "Times-BoldItalic";
					break;
				case TSBPDFStandardType1Font.psfCourierBoldOblique:
					result = "Courier-BoldOblique";
					break;
				case TSBPDFStandardType1Font.psfSymbol:
					result = "Symbol";
					break;
				case TSBPDFStandardType1Font.psfZapfDingbats:
					result = "ZapfDingbats";
					break;
				default:
					result = "";
					break;
			}
			return result;
		}


		/// <summary>
		/// Has an empty body, so calling it changes nothing.
		/// </summary>
		static public void Initialize()
		{
		}


		/// <summary>
		/// Each of these masks is a distinct power of two from 0x1 to 0x200, so they can be
		/// combined and tested independently in one integer.
		/// </summary>
		internal const int SB_PDF_SIGFLAG_SIGNATURES_EXIST = 0x1,
		SB_PDF_SIGFLAG_APPEND_ONLY = 0x2,
		SB_PDF_SWP_PRINT = 0x4,
		SB_PDF_SWP_NO_ZOOM = 0x8,
		SB_PDF_SWP_NO_ROTATE = 0x10,
		SB_PDF_SWP_NO_VIEW = 0x20,
		SB_PDF_SWP_READONLY = 0x40,
		SB_PDF_SWP_LOCKED = 0x80,
		SB_PDF_SWP_TOGGLE_NO_VIEW = 0x100,
		SB_PDF_SWP_LOCKED_CONTENTS = 0x200;

		/// <summary>
		/// Scans under the read lock and returns the metaclass of the first handler whose name
		/// matches (per CompareStr) and that has at least one requested role. For example, with
		/// EncryptionHandler true and SignatureHandler false, a signature-only handler of that name
		/// is skipped. Returns null when nothing matches, including when both flags are false.
		/// </summary>
		static internal TElPDFSecurityHandler.MetaClass FindSecurityHandlerClass(string Name, bool EncryptionHandler, bool SignatureHandler)
		{
			TElPDFSecurityHandler.MetaClass result;
			result = null;
			KnownSecurityHandlersSynchronizer.WaitToRead();
			try
			{
				int i = (int)(KnownSecurityHandlers.Count - 1);
				for (int stop = 0, _stop = i; stop <= _stop; stop++)
				{
					if ( ((SBUtils.__Global.CompareStr(((TElPDFSecurityHandler)(KnownSecurityHandlers[stop])).GetName(), Name) == 0)) && (((((TElPDFSecurityHandler)(KnownSecurityHandlers[stop])).IsSignatureHandler()) && (SignatureHandler)) || ((((TElPDFSecurityHandler)(KnownSecurityHandlers[stop])).IsEncryptionHandler()) && (EncryptionHandler))) )
					{
						// A metaclass is returned instead of the stored instance, so callers
						// create their own objects and never share the registered one.
						result = ((TElPDFSecurityHandler)(KnownSecurityHandlers[stop])).GetMetaClass();
						break;
					}
				}
			}
			finally
			{
				KnownSecurityHandlersSynchronizer.Done();
			}
			return result;
		}

		/// <summary>
		/// Ignores handler names and asks each handler whether it supports the given format for the
		/// requested role. The first handler that says yes wins, so when several handlers support a
		/// subfilter, registration order decides.
		/// </summary>
		static internal TElPDFSecurityHandler.MetaClass FindSecurityHandlerClassBySubFilter(string SubFilter, bool EncryptionHandler, bool SignatureHandler)
		{
			TElPDFSecurityHandler.MetaClass result;
			result = null;
			KnownSecurityHandlersSynchronizer.WaitToRead();
			try
			{
				int i = (int)(KnownSecurityHandlers.Count - 1);
				for (int stop = 0, _stop = i; stop <= _stop; stop++)
				{
					if ( ((SignatureHandler) && (((TElPDFSecurityHandler)(KnownSecurityHandlers[stop])).IsSignatureFormatSupported(SubFilter))) || ((EncryptionHandler) && (((TElPDFSecurityHandler)(KnownSecurityHandlers[stop])).IsEncryptionFormatSupported(SubFilter))) )
					{
						result = ((TElPDFSecurityHandler)(KnownSecurityHandlers[stop])).GetMetaClass();
						break;
					}
				}
			}
			finally
			{
				KnownSecurityHandlersSynchronizer.Done();
			}
			return result;
		}

		/// <summary>
		/// Looks up by name first and falls back to the subfilter only when one is given (non-null
		/// and non-empty; the default "" skips it). Each call returns a new instance. If neither
		/// lookup succeeds, it throws 721154 instead of returning null.
		/// </summary>
		static internal TElPDFSecurityHandler GetEncryptionSecurityHandler(string Name, string SubFilterName = "")
		{
			TElPDFSecurityHandler.MetaClass hcls = FindSecurityHandlerClass(Name, true, false);
			TElPDFSecurityHandler result;
			if ( hcls != null )
				result = hcls.@new() as TElPDFSecurityHandler;
			else
			{
				if ( (SubFilterName != null) && (SubFilterName.Length > 0) )
					hcls = FindSecurityHandlerClassBySubFilter(SubFilterName, true, false);
				if ( hcls != null )
					result = hcls.@new() as TElPDFSecurityHandler;
				else
					throw new EElPDFError(721154, SPDFSecurityHandlerNotFound);
			}
			return result;
		}

		/// <summary>
		/// Same two-step lookup as GetEncryptionSecurityHandler, but for the signature role, and it
		/// raises the same 721154 error when nothing is found.
		/// </summary>
		static internal TElPDFSecurityHandler GetSignatureSecurityHandler(string Name, string SubFilterName = "")
		{
			TElPDFSecurityHandler.MetaClass hcls = FindSecurityHandlerClass(Name, false, true);
			TElPDFSecurityHandler result;
			if ( hcls != null )
				result = hcls.@new() as TElPDFSecurityHandler;
			else
			{
				if ( (SubFilterName != null) && (SubFilterName.Length > 0) )
					hcls = FindSecurityHandlerClassBySubFilter(SubFilterName, false, true);
				if ( hcls != null )
					result = hcls.@new() as TElPDFSecurityHandler;
				else
					throw new EElPDFError(721154, SPDFSecurityHandlerNotFound);
			}
			return result;
		}

		/// <summary>
		/// Same first-match-by-name scan as for security handlers, over the encoding list under
		/// that list's own lock, with no role filter.
		/// </summary>
		static internal TElPDFEncodingHandler.MetaClass FindEncodingHandlerClass(string Name)
		{
			TElPDFEncodingHandler.MetaClass result;
			result = null;
			KnownEncodingHandlersSynchronizer.WaitToRead();
			try
			{
				int i = (int)(KnownEncodingHandlers.Count - 1);
				for (int stop = 0, _stop = i; stop <= _stop; stop++)
				{
					if (SBUtils.__Global.CompareStr(((TElPDFEncodingHandler)(KnownEncodingHandlers[stop])).GetName(), Name) == 0)
					{
						result = ((TElPDFEncodingHandler)(KnownEncodingHandlers[stop])).GetMetaClass();
						break;
					}
				}
			}
			finally
			{
				KnownEncodingHandlersSynchronizer.Done();
			}
			return result;
		}

		/// <summary>
		/// Unlike FindEncodingHandlerClass, this never returns null: a missing name raises 720984.
		/// </summary>
		static internal TElPDFEncodingHandler GetEncodingHandler(string Name)
		{
			TElPDFEncodingHandler result;
			TElPDFEncodingHandler.MetaClass hcls;
			hcls = FindEncodingHandlerClass(Name);
			if (hcls != null)
				result = hcls.@new() as TElPDFEncodingHandler;
			else
				throw new EElPDFError(720984, SPDFEncodingHandlerNotFound);
			return result;
		}

		static internal void AddFieldMDPActionToDictionary(TElPDFDictionary Dict, short Action)
		{
			// Action arrives as a short and is compared with the int codes above; there is no else
			// branch, so unknown values leave Dict untouched.
			if (Action == fmaInclude)
				SBPDFCore.__Global.AddNameObjectToDictionary(Dict, "Action", "Include");
			else
				if (Action == fmaExclude)
					SBPDFCore.__Global.AddNameObjectToDictionary(Dict, "Action", "Exclude");
				else
					if (Action == fmaAll)
						SBPDFCore.__Global.AddNameObjectToDictionary(Dict, "Action", "All");
		}

		/// <summary>
		/// An empty list returns early, so no Fields key is added at all. Otherwise each field name
		/// is text-encoded and stored as a binary string, keeping the list order.
		/// </summary>
		static internal void AddFieldMDPFieldsToDictionary(TElPDFDocument Doc, TElPDFDictionary Dict, TElStringList Fields)
		{
			if (Fields.Count == 0)
				return;
			TElPDFArray arr;
			arr = new TElPDFArray(Doc.PDFFile);
			for (int stop = 0, _stop = Fields.Count - 1; stop <= _stop; stop++)
				SBPDFCore.__Global.AddStringObjectToArray(arr, SBPDFCore.__Global.EncodeTextString(Fields.get_Strings(stop)), TPDFStringEncoding.seBinary);
			// Set before the array is attached to Dict, matching the single-field overload below.
			arr.Render = true;
			Dict.Add(SBUtils.__Global.BytesOfString("Fields"), arr);
		}

		/// <summary>
		/// Unlike the list overload, this one always writes a one-element Fields array, even when
		/// Field is empty.
		/// </summary>
		static internal void AddFieldMDPFieldsToDictionary(TElPDFDocument Doc, TElPDFDictionary Dict, String Field)
		{
			TElPDFArray arr;
			arr = new TElPDFArray(Doc.PDFFile);
			SBPDFCore.__Global.AddStringObjectToArray(arr, SBPDFCore.__Global.EncodeTextString(Field), TPDFStringEncoding.seBinary);
			arr.Render = true;
			Dict.Add(SBUtils.__Global.BytesOfString("Fields"), arr);
		}

		/// <summary>
		/// Produces the six operands of a matrix with no rotation or skew: scale SizeX and SizeY,
		/// then offset X and Y.
		/// </summary>
		static internal string FormatTransformationMatrix(double SizeX, double SizeY, double X, double Y)
		{
            // A fixed "." separator keeps the output independent of the current culture; a comma
            // separator would break the numbers in PDF syntax.
            NumberFormatInfo provider = new NumberFormatInfo();
            provider.NumberDecimalSeparator = ".";
            provider.NumberDecimalDigits = 2;

			// The F specifier uses NumberDecimalDigits, so (100, 50, 10.5, 20) becomes "100.00 0 0
			// 50.00 10.50 20.00".
			return string.Format(provider, "{0:F} 0 0 {1:F} {2:F} {3:F}", SizeX, SizeY, X, Y);
		}

		/// <summary>
		/// Comparisons are exact and case-sensitive, and Arial names are accepted as aliases for
		/// the Helvetica family. Any other string, including null, gives psfUnknown.
		/// </summary>
		static internal TSBPDFStandardType1Font GetPDFStandardType1Font(string Font)
		{
			TSBPDFStandardType1Font result;
			if ((Font == "Helvetica") || (Font == "Arial"))
				result = TSBPDFStandardType1Font.psfHelvetica;
			else if (Font == "Times-Roman")
					result = TSBPDFStandardType1Font.psfTimesRoman;
				else if (Font == "Courier")
						result = TSBPDFStandardType1Font.psfCourier;
					else if ((Font == "Helvetica-Bold") || (Font == "Arial,Bold"))
							result = TSBPDFStandardType1Font.psfHelveticaBold;
						else if (Font == "Times-Bold")
								result = TSBPDFStandardType1Font.psfTimesBold;
							else if (Font == "Courier-Bold")
									result = TSBPDFStandardType1Font.psfCourierBold;
								else if ((Font == "Helvetica-Oblique") || (Font == "Arial,Italic"))
										result = TSBPDFStandardType1Font.psfHelveticaOblique;
									else if (Font == "Times-Italic")
											result = TSBPDFStandardType1Font.psfTimesItalic;
										else if (Font == "Courier-Oblique")
												result = TSBPDFStandardType1Font.psfCourierOblique;
											else if ((Font == "Helvetica-BoldOblique") || (Font == "Arial,BoldItalic"))
													result = TSBPDFStandardType1Font.psfHelveticaBoldOblique;
												else if (Font == "Times-BoldItalic")
														result = TSBPDFStandardType1Font.psfTimesBoldItalic;
													else if (Font == "Courier-BoldOblique")
															result = TSBPDFStandardType1Font.psfCourierBoldOblique;
														else if (Font == "Symbol")
																result = TSBPDFStandardType1Font.psfSymbol;
															else if (Font == "ZapfDingbats")
																	result = TSBPDFStandardType1Font.psfZapfDingbats;
																else
																	result = TSBPDFStandardType1Font.psfUnknown;
			return result;
		}

		/// <summary>
		/// The table layout follows from the code: WidthsData[0] is the default width, followed by
		/// runs of [first, last, width(first)..width(last)]. The runs must be in ascending order,
		/// because the scan stops at the first run that starts above UCS. Example: with {500, 65,
		/// 67, 600, 610, 620}, UCS 66 gives il = 1 + 1 + 2 = 4, so the result is 610. UCS 64 or 70
		/// falls back to 500. A null or empty table returns 0.
		/// </summary>
		static internal ushort GetFontGlyphWidth(ushort[] WidthsData, uint UCS)
		{
			ushort result;
			int i;
			if ((WidthsData == null) || (WidthsData.Length == 0))
			{
				result = 0;
				return result;
			}
			i = 1;
			while (true)
			{
				// Stops when there is no room left for a first/last pair.
				if (i + 1 >= WidthsData.Length)
					break;
				if (UCS < WidthsData[i])
					break;
				if ((UCS <= WidthsData[i + 1]))
				{
					int il;
					// Width slot: skip the two header entries, then move the offset of UCS within
					// the run.
					il = i + (int)(UCS - WidthsData[i]) + 2;
					// A run cut short by the end of the array gives the default width instead of
					// reading past the end.
					if (il >= WidthsData.Length)
						break;
					result = WidthsData[il];
					return result;
				}
				// Moves to the next run by skipping its 2 header entries plus (last - first + 1)
				// widths; for 65..67 that is 1 + 2 + 3, landing at index 6.
				i += WidthsData[i + 1] - WidthsData[i] + 3;
			}
			return WidthsData[0];
		}
	}

	public partial class __Global
	{
		/// <summary>
		/// The registered security handlers (one instance of each kind) and encoding handlers,
		/// each list guarded by its own lock.
		/// </summary>
		internal static readonly System.Collections.ArrayList KnownSecurityHandlers = new System.Collections.ArrayList();
		internal static readonly TElSharedResource KnownSecurityHandlersSynchronizer = new TElSharedResource();
		internal static readonly System.Collections.ArrayList KnownEncodingHandlers = new System.Collections.ArrayList();
		internal static readonly TElSharedResource KnownEncodingHandlersSynchronizer = new TElSharedResource();

		/// <summary>
		/// The entry of an asynchronous signing's additional data that holds the caller's data.
		/// </summary>
		internal static readonly byte[] SB_OID_DC_PDF_USER_DATA = SBDCPKIConstants.__Global.SB_OID_DC_PDF_USER_DATA;
	}
}
