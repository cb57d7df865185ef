/*
 * Holds the GZIP buffer size, the event and action codes, the message strings, and three
 * byte-array helpers. BytesToDec and DecToBytes both use little-endian order, with byte 0 least
 * significant, so they invert each other within range.
 */
using System.IO;

using SBUtils;

using SBZlib;



namespace SBArcGZip

{
	public class __Global
	{
		// Size of temporary buffer
		public const int GZIP_BUFFER_SIZE = 65536;
		/// <summary>
		/// Event codes 4097..4102 and action codes 4097..4100 overlap numerically, so a value alone
		/// does not tell which kind it is.
		/// </summary>
		public const int GZIP_EVENT_EXTRACTION_FAILED = 4097;
		public const int GZIP_EVENT_FILE_ALREADY_EXISTS = 4098;
		public const int GZIP_EVENT_CANNOT_CREATE_FILE = 4099;
		public const int GZIP_EVENT_DIR_ALREADY_EXISTS = 4100;
		public const int GZIP_EVENT_FILE_ALREADY_ADDED = 4101;
		public const int GZIP_EVENT_CRC_MISMATCH = 4102;
		public const int GZIP_ACTION_IGNORE = 4097;
		public const int GZIP_ACTION_ABORT = 4098;
		public const int GZIP_ACTION_RETRY = 4099;
		public const int GZIP_ACTION_SKIP = 4100;
		public const string SErrorCorrupted = "Corrupted data";
		public const string SInvalidPath = "Invalid path";
		public const string SInvalidHeader = "Invalid gzip header";
		public const string SFileAlreadyExists = "File already exists";
		public const string SCannotCreateFile = "Cannot create file";
		public const string SCRCMismatch = "CRC mismatch";
		public const string SNotExtractNewArchive = "Can't extract from new archive";
		public const string SInvalidActionRequested = "Invalid action requested";
		public const string SInvalidOutputFile = "Not correctly set output file";
		public const string SNoOutputStream = "No output stream";
		public const string SInvalidCompressionLevel = "Invalid compression level";
		public const string SInvalidWorkFactor = "Invalid work factor";
		public const string SArchiveAlreadyHaveFile = "Archive already contain a file";
		public const string SNoInputForCompression = "No input for compression";
		public const string SArchiveNotOpened = "Archive is not opened";
		public const string SArchiveNotAssign = "For the new archive must be specified file or stream";



		// Truncates trailing zero bytes of a byte array

		internal static byte[] TruncArray(byte[] B)
		{
			byte[] n = B;
			int p;
			if (B!=null)
				p = n.Length;
			else
				p = 0;
			int h = p - 1;
			while (h >= 0 ? B[h] == 0 : false)
			{
				h--;
			}

			byte[] i = default(byte[]);
			SBUtils.__Global.SetLength(ref i, h + 1);
			SBUtils.__Global.SBMove(B, 0, i, 0, h + 1);
			return i;
		}


		// Converts bytes value to decimal

		internal static long BytesToDec(byte[] B)
		{
			int h;
			long i;
			long n = 0;
			i = 1;
			if (B!=null)
			{
				for (h = 0; h <= B.Length - 1; h++)
				{
					n += (long)B[h] * i;
					i *= 256;
				}
			}

			return n;
		}


		// Converts a decimal value to bytes

		internal static byte[] DecToBytes(long Value, int Size)
		{
			int h;
			long i = Value;
			long n;
			byte[] p = default(byte[]);
			SBUtils.__Global.SetLength(ref p, Size);
			n = 1;
			int s = Size;
			h = 2;
			if (h <= s)
			{
				s++;
				do
				{
					n *= 256;
					h++;
				}
				while (h != s);
			}

			s = 0;
			h = Size - 1;
			if (h >= s)
			{
				s--;
				do
				{
					p[h] = (byte) (i / n);
					i %= n;
					n /= 256;
					h--;
				}
				while (h != s);
			}

			return p;
		}
	}
}
