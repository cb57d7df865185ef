/*
 * Generates one-time passwords. The HOTP generator keeps its own copy of the key, a digit count
 * and an algorithm identifier. It turns a counter into an eight-byte big-endian value, takes the
 * HMAC of that value under the key, and truncates the result to decimal digits. The TOTP subclass
 * derives the counter from time, dividing elapsed whole seconds by TimeInterval, and sends it
 * through the same byte-counter method. It first checks HashAlgorithm against a supported list.
 * EElOTPError carries every failure, and each MetaClass acts as a factory for its own generator
 * type.
 */
using System;
using SBUtils;
using SBTypes;
using SBConstants;
using SBStrUtils;

namespace SBOTPCommon
{
    /* EElOTPError class */
    public class EElOTPError : ESecureBlackboxError
    {
	    /// <summary>
	    /// Every constructor only forwards its arguments to the matching ESecureBlackboxError
	    /// constructor, and the class adds no state of its own.
	    /// </summary>
	    public EElOTPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
	    {
    	
	    }
    	
	    public EElOTPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
	    {
    	
	    }
    	
	    public EElOTPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
	    {
    	
	    }
    	
	    public EElOTPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
	    {
    	
	    }
    	
	    public EElOTPError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
	    {
    	
	    }
    	
	    public EElOTPError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
	    {
    	
	    }
    	
	    public EElOTPError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
	    {
    	
	    }
    	
	    public EElOTPError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
	    {
    	
	    }
    	
	    public EElOTPError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
	    {
    	
	    }
    	
	    public EElOTPError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
	    {
    	
	    }
    	
	    public EElOTPError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
	    {
    	
	    }
    	
	    public EElOTPError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
	    {
    	
	    }
    	
	    public EElOTPError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
	    {
    	
	    }
    	
	    public EElOTPError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
	    {
    	
	    }
    	
	    public EElOTPError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
	    {
    	
	    }
    	
	    public EElOTPError(int AErrorCode, string AMessage, System.Exception InnerException) : base(AErrorCode, AMessage, InnerException)
	    {
    	
	    }
    	
	    public EElOTPError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
	    {
    	
	    }
    	
	    public EElOTPError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
	    {
    	
	    }
    	
	    public EElOTPError(string AMessage) : base(AMessage)
	    {
    	
	    }
    	}


    [PopulateAsyncMethods(true)]
	public partial class TElHOTPPasswordGenerator : TSBDisposableBase
	{
	    protected byte[] FKeySecret;
	    protected int FPasswordLen;
	    protected int FHashAlgorithm;

	    protected byte[] GetKeySecret() { return FKeySecret; }
	    /// <summary>
	    /// Stores a copy of the array, so later changes to the caller's array do not affect the
	    /// key; the getter returns the stored array itself.
	    /// </summary>
	    protected void SetKeySecret(byte[] Value) { FKeySecret = SBUtils.__Global.CloneArray(Value); }
	}
	


	public partial class TElHOTPPasswordGenerator
	{
		public TElHOTPPasswordGenerator(byte[] KeySecret, int PasswordLength)
		{
			// Copies the key in the same way as the setter, and uses 29441 as the starting
			// algorithm identifier for the HMAC.
			FKeySecret = SBUtils.__Global.CloneArray(KeySecret);
			FPasswordLen = PasswordLength;
			FHashAlgorithm = 29441;
		}

		public override void Destroy()
		{
			// Releases the key copy before the base class tears down.
			SBUtils.__Global.ReleaseArray(ref FKeySecret);
		    base.Destroy();
		}


		public string GeneratePassword(int Counter)
		{
		    byte[] ACounter;
			string S;

			// Rejects negative counters before hex formatting, so only non-negative values reach
			// the byte form.
			if (Counter < 0) {
				throw new EElOTPError("Counter value is incorrect");
		    }

			// Formats the counter as 16 hex digits, which decode to exactly eight big-endian
			// bytes; for example, 5 becomes "0000000000000005" and then bytes ending in 0x05.
			S = SBUtils.__Global.IntToHex(Counter, 16);
			ACounter =  SBEncoding.__Global.Base16DecodeString(S);

			return this.GeneratePassword(ACounter);
		}


		/// <summary>
		/// The one-time password for an up to eight-byte big-endian counter (RFC 4226): the HMAC
		/// of the counter under the key, truncated dynamically to 31 bits and cut to PasswordLen
		/// decimal digits.
		/// </summary>
		public string GeneratePassword(byte[] Counter)
		{
			// The checks run in this order, so an empty key is reported before a bad length or
			// counter.
			if ((FKeySecret == null) || (FKeySecret.Length == 0))
				throw new EElOTPError(__Global.SB_OTP_ERROR_KEY_EMPTY);
			if (FPasswordLen <= 0)
				throw new EElOTPError(__Global.SB_OTP_ERROR_NO_PASSWORD_LENGTH);
			if ((Counter == null) || (Counter.Length == 0))
				throw new EElOTPError(__Global.SB_OTP_ERROR_DATA_EMPTY);
			if (Counter.Length > 8)
				throw new EElOTPError(__Global.SB_OTP_ERROR_DATA_TOO_LONG);
			// The counter is left-padded with zeros to eight bytes.
			byte[] Data = new byte[8];
			// For example, the counter {0x01, 0x02} lands in Data[6] and Data[7], and bytes 0 to 5
			// stay zero.
			Array.Copy(Counter, 0, Data, 8 - Counter.Length, Counter.Length);
			SBHashFunction.TElHMACKeyMaterial Key = new SBHashFunction.TElHMACKeyMaterial();
			byte[] Mac;
			try
			{
				Key.Key = FKeySecret;
				// The hash object is keyed with the HMAC key material, so Finish returns the HMAC
				// of Data under FHashAlgorithm; the nested finally blocks dispose both objects
				// even if hashing throws.
				SBHashFunction.TElHashFunction Hash = new SBHashFunction.TElHashFunction(FHashAlgorithm, Key);
				try
				{
					Hash.Update(Data, 0, Data.Length);
					Mac = Hash.Finish();
				}
				finally
				{
					Hash.Dispose();
				}
			}
			finally
			{
				Key.Dispose();
			}
			// The low four bits of the last MAC byte give an offset from 0 to 15. The four bytes
			// read from there reach index 18 at most, so the MAC must be at least 19 bytes long.
			int Offset = Mac[Mac.Length - 1] & 0x0F;
			// Masking the first byte with 0x7F clears the sign bit, so Code lies between 0 and
			// 2^31-1.
			long Code = ((Mac[Offset] & 0x7F) << 24) | (Mac[Offset + 1] << 16) | (Mac[Offset + 2] << 8) | Mac[Offset + 3];
			long Modulus = 1;
			// Modulus becomes 10^PasswordLen; for 6 digits it is 1,000,000, and a Code of
			// 1284755224 yields 755224.
			for (int i = 0; i < FPasswordLen; i++)
				Modulus *= 10;
			// Zeros are padded on the left so the result always has PasswordLen digits; for
			// example, a remainder of 42 with 6 digits gives "000042".
			return (Code % Modulus).ToString().PadLeft(FPasswordLen, '0');
		}

		// Properties
		public byte[] KeySecret { get { return this.GetKeySecret(); } set { this.SetKeySecret(value); } }
		public int PasswordLen { get { return FPasswordLen; } set { FPasswordLen = value; } }


		/// <summary>
		/// Returns the shared factory for this type; subclasses override this to return their own
		/// factory.
		/// </summary>
		public virtual TElHOTPPasswordGenerator.MetaClass GetMetaClass()
		{
			return TElHOTPPasswordGenerator.MetaClass.fInstance;
		}

		public class MetaClass
		{
			/// <summary>
			/// Created once in the static constructor and shared by all callers through Instance.
			/// </summary>
			internal static readonly TElHOTPPasswordGenerator.MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new TElHOTPPasswordGenerator.MetaClass();
			}

			public MetaClass()
			{
			}

			public static TElHOTPPasswordGenerator.MetaClass Instance { get { return fInstance; } }

			public virtual System.Type ActualType { get { return typeof(TElHOTPPasswordGenerator); } }

			/// <summary>
			/// Builds a generator with the same arguments as the public constructor.
			/// </summary>
			public virtual object @new(byte[] KeySecret, int PasswordLength)
			{
				return new TElHOTPPasswordGenerator(KeySecret, PasswordLength);
			}
		}
	}


	

	/* TElTOTPPasswordGenerator class */
	
	[PopulateAsyncMethods(true)]
	public class TElTOTPPasswordGenerator : TElHOTPPasswordGenerator
	{
	    protected int FTimeInterval;

	    /// <summary>
	    /// Searches SB_TOTP_SUPPORTED_ALGORITHMS linearly; a null list counts as empty, so every
	    /// algorithm is rejected in that case.
	    /// </summary>
	    protected bool IsAlgorithmSupported(int Algorithm)
	    {
			var Result = false;

			int i;

			int[] Algorithms = __Global.SB_TOTP_SUPPORTED_ALGORITHMS;
			int Count = (Algorithms == null) ? 0 : ((System.Array)Algorithms).Length;
			for (i = 0; i <= (Count - 1); i++)
			{
				if (Algorithm == __Global.SB_TOTP_SUPPORTED_ALGORITHMS[i])
				{
				    Result = true;
				    break;
				}
			}

			return Result;
		}

		
		public TElTOTPPasswordGenerator(byte[] KeySecret, int PasswordLength) : base(KeySecret, PasswordLength)
		{
			// Sets the default step length used by the time-based counter.
			FTimeInterval = 30;
		}

		public override void Destroy()
		{
		    base.Destroy();
		}


		/// <summary>
		/// The algorithm check happens here, so HOTP calls made through the inherited methods skip
		/// it.
		/// </summary>
		public string GeneratePassword(System.DateTime Time)
		{
			var ACounter = new byte[]{};
			long ACountervalue;
			string S;
			DateTime StartDate;
			TimeSpan T;

			if (!this.IsAlgorithmSupported(FHashAlgorithm)) {
				throw new EElOTPError("Algorithm is not supported");
		    }

			// The start date is fixed, and the counter counts TimeInterval-second steps since that
			// date.
			StartDate = System.DateTime.FromOADate(25569);
			T = Time.Subtract(StartDate);

			// Whole seconds; milliseconds are dropped.
			ACountervalue = ((((long)T.Days * 86400) + (T.Hours * 3600)) + (T.Minutes * 60)) + T.Seconds;
			// Integer division drops the partial step, so with a 30-second interval, 89 elapsed
			// seconds give counter 2 and 90 give counter 3.
			ACountervalue = ACountervalue / FTimeInterval;

			// Encodes the step count as eight big-endian bytes, as the integer overload does, and
			// then hands it to the byte-counter HMAC path.
			S = SBUtils.__Global.IntToHex(ACountervalue, 16);
			ACounter =  SBEncoding.__Global.Base16DecodeString(S);

			return this.GeneratePassword(ACounter);
		}


		// Properties
		public int HashAlgorithm { get { return FHashAlgorithm; } set { FHashAlgorithm = value; } }
		public int TimeInterval { get { return FTimeInterval; } set { FTimeInterval = value; } }


		/// <summary>
		/// Returns the TOTP factory, so code that holds only a base reference can still create the
		/// right subclass.
		/// </summary>
		public override TElHOTPPasswordGenerator.MetaClass GetMetaClass()
		{
			return TElTOTPPasswordGenerator.MetaClass.fInstance;
		}

		public new class MetaClass : TElHOTPPasswordGenerator.MetaClass
		{
			/// <summary>
			/// Hides the base field, so each class keeps its own singleton factory.
			/// </summary>
			internal static new readonly TElTOTPPasswordGenerator.MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new TElTOTPPasswordGenerator.MetaClass();
			}

			public MetaClass()
			{
			}

			public static new TElTOTPPasswordGenerator.MetaClass Instance { get { return fInstance; } }

			public override System.Type ActualType { get { return typeof(TElTOTPPasswordGenerator); } }

			public override object @new(byte[] KeySecret, int PasswordLength)
			{
				return new TElTOTPPasswordGenerator(KeySecret, PasswordLength);
			}
		}
	}
}
