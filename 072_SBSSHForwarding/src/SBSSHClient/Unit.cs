/*
 * Provides byte-array helpers for the SSH client: a first-match byte search, an integer maximum,
 * and a routine that removes leading zero bytes from a value and resizes it. The three helpers
 * share no state; TrimValueEx works through a ref parameter and hands the caller a new array in
 * most cases. The static constructor initializes a fixed list of SecureBlackbox units before any
 * member of Unit runs.
 */
using System;
using System.Net.Sockets;



using System.Runtime.CompilerServices;
using SecureBlackbox;
using Microsoft.Win32;

namespace SBSSHClient
{
	#pragma warning disable 1591
	
	public class Unit
	{
		/// <summary>
		/// Returns the index of the first position in Str where the first SubStrSize bytes of
		/// SubStr match, or -1. Only the first Size bytes of Str are searched: with Size 10 and
		/// SubStrSize 3 the candidate starts are 0 through 7, and if SubStrSize exceeds Size the
		/// loop never runs and -1 comes back.
		/// </summary>
		internal static int MemPos(byte[] SubStr, int SubStrSize, byte[] Str, int Size)
		{
			int i;
			int SubLen;
			int StrPos = -1;
			int StartPos = 0;
			SubLen = Size - SubStrSize;
			for (int i1 = StartPos, stop = SubLen; i1 <= stop; i1++)
			{
                i = i1;
				// The loop breaks on the first match, so later matches are never reported.
				if (SBUtils.__Global.CompareMem(SubStr, 0, Str, i, SubStrSize))
				{
					StrPos = i;
					break;
				}
			}
			return StrPos;
		}

        /// <summary>
        /// On a tie A is returned, which is the same value as B.
        /// </summary>
        internal static Int32 Max(int A, int B)
        {
            if (A >= B)
                return A;
            return B;
        }

        /// <summary>
        /// Removes leading zero bytes from Value, using at most ValLength bytes of the input. When
        /// StripLeading is false and the first nonzero byte is above 0x80, a single 0 byte is kept
        /// in front of it. A null or empty Value is left unchanged.
        /// </summary>
        internal static void TrimValueEx(ref byte[] Value, bool StripLeading, int ValLength)
        {
            int i;
            int lz;
            byte[] @internal;
            if ((Value != null ? Value.Length : 0) != 0)
            {
                // lz caps the working length, so on the trimming paths any bytes past ValLength
                // are dropped.
                lz = (int)SBUtils.__Global.Min(Value != null ? Value.Length : 0, ValLength);
                //trim leading 0s
                i = 0;
                while (i < (Value != null ? Value.Length : 0) && Value[i] == 0)
                    i++;
                if (i > 0)
                {
                    //strip leading 0s
                    int reduce = 0;
                    int newSz = lz - i;
                    // The newSz > 0 test short-circuits before Value[i] is read, so an all-zero
                    // input never indexes past the end of the array.
                    if (newSz > 0 && (Value[i] > 0x80 || (Value != null ? Value.Length : 0) == 0))
                    {
                        if (!StripLeading)
                        {
                            // Example: for [0,0,0x90,0x12] with ValLength 4, i is 2 and newSz
                            // becomes 3. The move copies 0x90 and 0x12 to indexes 1 and 2, and the
                            // final truncation gives [0,0x90,0x12].
                            reduce++;
                            newSz++;
                            // Here newSz equals lz - i + reduce, so the test fails and the
                            // existing array, which is already long enough, is reused.
                            if (newSz > lz - i + reduce)
                            {
                                @internal = new byte[newSz];
                                if (newSz > 0 && Value != null)
                                {
                                    int dlen;
                                    if ((dlen = Value.Length) > newSz)
                                        dlen = newSz;
                                    if (dlen > 0)
                                        Array.Copy(Value, @internal, dlen);
                                }
                                Value = @internal;
                            }
                            Value[0] = 0;
                        }
                    }
                    else if (newSz > lz - i + reduce)
                    {
                        @internal = new byte[newSz];
                        if (newSz > 0 && Value != null)
                        {
                            int dlen;
                            if ((dlen = Value.Length) > newSz)
                                dlen = newSz;
                            if (dlen > 0)
                                Array.Copy(Value, @internal, dlen);
                        }
                        Value = @internal;
                    }
                    // Shifts the lz - i significant bytes down to index reduce. This is 0
                    // normally, or 1 when a zero prefix is kept.
                    SBUtils.__Global.Move(Value, i, Value, reduce, lz - i);
                    // On every path through the i > 0 branch, newSz equals lz - i + reduce, so the
                    // result is always cut to newSz bytes here.
                    if (newSz <= lz - i + reduce)
                    {
                        @internal = new byte[newSz < 0 ? 0 : newSz];
                        if (newSz > 0 && Value != null)
                        {
                            int dlen;
                            if ((dlen = Value.Length) > newSz)
                                dlen = newSz;
                            if (dlen > 0)
                                Array.Copy(Value, @internal, dlen);
                        }
                        Value = @internal;
                        return;
                    }
                }
                else if (!StripLeading && (Value != null ? Value.Length : 0) > 0 && (Value[i] > 0x80 || (Value != null ? Value.Length : 0) == 0))
                {
                    lz = (int)SBUtils.__Global.Min(Value != null ? Value.Length : 0, ValLength);
                    int reduce;
                    int newSz;
                    byte[] dest, src;
                    int dlen;
                    reduce = lz;
                    newSz = ValLength + 1;
                    @internal = new byte[newSz < 0 ? 0 : newSz];
                    dest = @internal;
                    src = Value;
                    if (newSz > 0 && src != null)
                    {
                        if ((dlen = src.Length) > newSz)
                            dlen = newSz;
                        if (dlen > 0)
                            Array.Copy(src, dest, dlen);
                    }
                    Value = @internal;
                    SBUtils.__Global.Move(Value, 0, Value, 1, reduce);
                    Value[0] = 0;
                    return;
                }
                else
                {
                    // Otherwise the array is only resized to ValLength, which truncates it or pads
                    // it with zeros at the end.
                    @internal = new byte[ValLength < 0 ? 0 : ValLength];
                    if (ValLength > 0 && Value != null)
                    {
                        int dlen;
                        if ((dlen = Value.Length) > ValLength)
                            dlen = ValLength;
                        if (dlen > 0)
                            Array.Copy(Value, @internal, dlen);
                    }
                    Value = @internal;
                }
            }
        }

        #region trial
		
		/// <summary>
		/// Runs the type initializers of the listed SecureBlackbox units in this fixed order before
		/// any Unit member is used. RunClassConstructor has no effect for a type that is already
		/// initialized.
		/// </summary>
		static Unit()
		{
			RuntimeHelpers.RunClassConstructor(typeof(SecureBlackbox.System.Unit).TypeHandle);
			RuntimeHelpers.RunClassConstructor(typeof(SBMath.Unit).TypeHandle);
			RuntimeHelpers.RunClassConstructor(typeof(SBSHA.Unit).TypeHandle);
			RuntimeHelpers.RunClassConstructor(typeof(SBUtils.Unit).TypeHandle);
			RuntimeHelpers.RunClassConstructor(typeof(SBMD.Unit).TypeHandle);
			RuntimeHelpers.RunClassConstructor(typeof(SBBlowfish.__Global).TypeHandle);
			RuntimeHelpers.RunClassConstructor(typeof(SBDES.Unit).TypeHandle);
			RuntimeHelpers.RunClassConstructor(typeof(SB3DES.__Global).TypeHandle);
			RuntimeHelpers.RunClassConstructor(typeof(SBSSHTerm.Unit).TypeHandle);
			RuntimeHelpers.RunClassConstructor(typeof(SBRC4.__Global).TypeHandle);
			RuntimeHelpers.RunClassConstructor(typeof(SBIDEA.__Global).TypeHandle);
			RuntimeHelpers.RunClassConstructor(typeof(SBSharedResource.Unit).TypeHandle);
			RuntimeHelpers.RunClassConstructor(typeof(SBSSHConstants.Unit).TypeHandle);
			RuntimeHelpers.RunClassConstructor(typeof(SBSSHCommon.Unit).TypeHandle);
			RuntimeHelpers.RunClassConstructor(typeof(SBZlib.__Global).TypeHandle);
			RuntimeHelpers.RunClassConstructor(typeof(SBSSHKeyStorage.Unit).TypeHandle);
			RuntimeHelpers.RunClassConstructor(typeof(SBHMAC.Unit).TypeHandle);
			RuntimeHelpers.RunClassConstructor(typeof(SBAES.__Global).TypeHandle);
			RuntimeHelpers.RunClassConstructor(typeof(SBSSHUtils.Unit).TypeHandle);
			RuntimeHelpers.RunClassConstructor(typeof(SBSerpent.__Global).TypeHandle);
			RuntimeHelpers.RunClassConstructor(typeof(SBCAST128.__Global).TypeHandle);
			RuntimeHelpers.RunClassConstructor(typeof(SBStringList.Unit).TypeHandle);
			RuntimeHelpers.RunClassConstructor(typeof(SBTwofish.__Global).TypeHandle);
			RuntimeHelpers.RunClassConstructor(typeof(SBSSHMath.Unit).TypeHandle);
			RuntimeHelpers.RunClassConstructor(typeof(SBCRC.__Global).TypeHandle);
			RuntimeHelpers.RunClassConstructor(typeof(SBX509.Unit).TypeHandle);
			// Called only after every unit above has been initialized.
			SBSSHClient();
		}
		
		public static void SBSSHClient()
		{
		}
		#endregion
		
    }

	#pragma warning restore 1591
}
