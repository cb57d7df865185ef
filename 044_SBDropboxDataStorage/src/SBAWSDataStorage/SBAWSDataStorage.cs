/*
 * Shared constants and helpers for an AWS S3 data storage component: option bit flags, error
 * message texts (some are format strings), text extraction from an XML node, and hash computation.
 * CopyStreamAndCalculateHashes reads a source stream in 64 KiB chunks. Each chunk feeds up to two
 * hash objects and an optional destination stream, and the source position is restored afterwards.
 * CalculateStringHash hashes the bytes of a string in one pass. Unit inherits everything from
 * __Global and adds nothing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
#pragma warning disable 1591
namespace SBAWSDataStorage
{
	public class __Global
	{
		/// <summary>
		/// The option values are distinct powers of two, so they combine with bitwise OR; for
		/// example, a detailed list with HEAD requests is 1 | 2 = 3.
		/// </summary>
		public const int awsoptDetailedList = 1;
		public const int awsoptUseHeadRequests = 2;
		public const int awsoptLiberalBucketNaming = 4;
		internal const string SHTTPClientNotFound = "HTTP client not found";
		internal const string SInvalidBucketName = "Invalid bucket name";
		internal const string SInvalidKeyName = "Invalid key name";
		internal const string SAWSS3StorageNotFound = "AWS S3 data storage component not found";
		internal const string SUseDSRawReadBlockInstead = "Use DSRawReadBlock() method instead";
		internal const string SCanUseCRCCheckOnlyInPassthroughMode = "CRC check can be only used in passthrough mode";
		internal const string SObjectAlreadyExists = "Object already exists";
		internal const string SBucketDoesNotExist = "Bucket does not exist";
		internal const string SNotImplemented = "Not implemented";
		internal const string SOperationInterruptedByUser = "Operation interrupted by user";
		internal const string SDisabledVersioningCannotBeSet = "\"Disabled\" versioning type cannot be applied to buckets";
		internal const string SBadNotificationConfiguration = "Bad notification configuration";
		internal const string SListingHasBeenCompleted = "Listing has been completed by previous calls";
		internal const string SAttemptToAccessMetadataFilesInEmbMDMode = "An attempt to access external metadata objects was performed while in embedded metadata mode";
		internal const string SUnsupportedHashAlgorithm = "Unsupported hash algorithm";
		/// <summary>
		/// Format strings: the {0}..{3} placeholders take the status code, status text and, in the
		/// longer forms, the service error code, message and ids.
		/// </summary>
		internal const string SHTTPRequestFailed = "HTTP request failed with code {0} ({1})";
		internal const string SHTTPRequestFailedEx = "HTTP request failed with code {0} ({1})\r\nError code: {2}\r\nMessage: {3}";
		internal const string SOperationFailed = "Operation failed. Error code: {0}, message: {1}, request id: {2}, host id: {3}.";
		/// <summary>
		/// Returns an empty string for a null node, or when any child is neither a text nor an
		/// entity-reference node, such as a nested element.
		/// </summary>
		public static string GetNodeInnerXML(SBXMLCore.TElXMLDOMNode XmlNode)
		{
			int i;
			string result = "";
			if (XmlNode != null)
			{
				if (XmlNode.ChildNodes != null)
				{
					for (i = 0; i <= XmlNode.ChildNodes.Length - 1; i++)
					{
						if (!((XmlNode.ChildNodes[i] is SBXMLCore.TElXMLDOMText) || (XmlNode.ChildNodes[i] is SBXMLCore.TElXMLDOMEntityReference)))
							return result;
					}
				}
				// Elements yield their TextContent; other node kinds yield their text and
				// entity-reference children's values joined in order.
				if (XmlNode is SBXMLCore.TElXMLDOMElement)
				{
					result = ((SBXMLCore.TElXMLDOMElement)(XmlNode)).TextContent;
				}
				else

				if (XmlNode.ChildNodes != null)
				{
					for (i = 0; i <= XmlNode.ChildNodes.Length - 1; i++)
					{
						if ((XmlNode.ChildNodes[i] is SBXMLCore.TElXMLDOMText) || (XmlNode.ChildNodes[i] is SBXMLCore.TElXMLDOMEntityReference))
						{
							result = result + XmlNode.ChildNodes[i].NodeValue;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// A Count above zero copies at most Count bytes, while zero or less copies until Read
		/// returns 0. A hash whose algorithm is SB_ALGORITHM_UNKNOWN stays an empty array. A null
		/// DestStream means hashing only.
		/// </summary>
		internal static void CopyStreamAndCalculateHashes(System.IO.Stream SrcStream, long Count, System.IO.Stream DestStream, int HashAlg1, int HashAlg2, ref byte[] Hash1, ref byte[] Hash2)
		{
			SBHashFunction.TElHashFunction Hash1Obj = default(SBHashFunction.TElHashFunction);
			SBHashFunction.TElHashFunction Hash2Obj = default(SBHashFunction.TElHashFunction);
			long Pos;
			long MaxRest;
			long BytesToCopy;
			long BytesCopied;
			long BytesRead;
			byte[] Buffer = null;
			Hash1 = SBUtils.__Global.EmptyArray();
			Hash2 = SBUtils.__Global.EmptyArray();
			bool TillEnd;
			if (Count > 0L)
			{
				MaxRest = Count;
				TillEnd = false;
			}
			else
			{
				MaxRest = 0L;
				TillEnd = true;
			}
			BytesCopied = 0L;
			Hash1Obj = (HashAlg1 != SBConstants.__Global.SB_ALGORITHM_UNKNOWN) ? new SBHashFunction.TElHashFunction(HashAlg1, (SBCryptoProv.TElCustomCryptoProvider)null) : null;
			try
			{
				Hash2Obj = (HashAlg2 != SBConstants.__Global.SB_ALGORITHM_UNKNOWN) ? new SBHashFunction.TElHashFunction(HashAlg2, (SBCryptoProv.TElCustomCryptoProvider)null) : null;
				try
				{
					// The position is saved and restored in a finally block, so the caller's
					// stream is left unmoved even if hashing or writing throws.
					Pos = SrcStream.Position;
					try
					{
						SBUtils.__Global.SetLength(ref Buffer, 65536);
						try
						{
							for (;;)
							{
								if (TillEnd)
									BytesToCopy = 65536;
								else
									BytesToCopy = SBUtils.__Global.Min(65536L, MaxRest - BytesCopied);
								BytesRead = SrcStream.Read(Buffer, 0, (int)BytesToCopy);
								BytesCopied += BytesRead;
								if (BytesRead > 0)
								{
									if (Hash1Obj != null)
										Hash1Obj.Update(Buffer, 0, (int)BytesRead);
									if (Hash2Obj != null)
										Hash2Obj.Update(Buffer, 0, (int)BytesRead);
									if (DestStream != null)
										DestStream.Write(Buffer, 0, (int)BytesRead);
								}
								// The loop stops when the limit is reached or the source is
								// exhausted, so a short stream yields fewer than Count bytes
								// without error.
								if ((!TillEnd && BytesCopied == MaxRest) || BytesRead == 0)
									break;
							}
						}
						finally
						{
							SBUtils.__Global.ReleaseArray(ref Buffer);
						}
					}
					finally
					{
						SrcStream.Position = Pos;
					}
					// Finish is called only after all chunks are fed and before the object is
					// freed in the finally block.
					if (Hash2Obj != null)
					{
						Hash2 = Hash2Obj.Finish();
					}
				}
				finally
				{
					// FreeAndNil takes an object by reference, so the hash object goes through a
					// temporary and the cast back sets the local to null.
					object Hash2Ref = Hash2Obj;
					SBUtils.__Global.FreeAndNil(ref Hash2Ref);
					Hash2Obj = (SBHashFunction.TElHashFunction)Hash2Ref;
				}
				if (Hash1Obj != null)
				{
					Hash1 = Hash1Obj.Finish();
				}
			}
			finally
			{
				object Hash1Ref = Hash1Obj;
				SBUtils.__Global.FreeAndNil(ref Hash1Ref);
				Hash1Obj = (SBHashFunction.TElHashFunction)Hash1Ref;
			}
		}

		/// <summary>
		/// Hashes the bytes that BytesOfString produces for S; a null byte array is hashed as
		/// zero-length input.
		/// </summary>
		internal static byte[] CalculateStringHash(int HashAlg, string S)
		{
			SBHashFunction.TElHashFunction Hash = new SBHashFunction.TElHashFunction(HashAlg, (SBCryptoProv.TElCustomCryptoProvider)null);
			try
			{
				byte[] StrBytes = SBUtils.__Global.BytesOfString(S);
				Hash.Update(StrBytes, 0, StrBytes == null ? 0 : StrBytes.Length);
				return Hash.Finish();
			}
			finally
			{
				object HashRef = Hash;
				SBUtils.__Global.FreeAndNil(ref HashRef);
				Hash = (SBHashFunction.TElHashFunction)HashRef;
			}
		}
	}

	public class Unit : __Global
	{
	}
#pragma warning restore 1591
}
