using System;
using System.Security.Cryptography;
using System.Text;

namespace SBUtils
{
	/// <summary>
	/// The value stack the licence-key processing units work on: integers, strings and byte
	/// arrays pushed and popped at the end.
	/// </summary>
	public static partial class __Global
	{
		/// <summary>
		/// This process's mask for the tag identifiers the units push, drawn at start-up.
		/// </summary>
		internal static readonly uint G_SwSID = NewSwSID();

		static uint NewSwSID()
		{
			byte[] B = new byte[4];
			using (RandomNumberGenerator R = RandomNumberGenerator.Create())
				R.GetBytes(B);
			return BitConverter.ToUInt32(B, 0);
		}

		internal static void SwSPushInteger(ArrayList Stack, long Value)
		{
			Stack.Add(Value);
		}

		internal static void SwSPushString(ArrayList Stack, string Value)
		{
			Stack.Add(Value ?? "");
		}

		internal static void SwSPushByteArray(ArrayList Stack, byte[] Value)
		{
			Stack.Add(Value ?? new byte[0]);
		}

		/// <summary>
		/// Takes the top item, which must be a byte array.
		/// </summary>
		internal static byte[] SwSPopByteArray(ArrayList Stack)
		{
			if (Stack == null || Stack.Count == 0 || !(Stack[Stack.Count - 1] is byte[]))
				throw new ESecureBlackboxError("Licence key stack holds no byte array on top");
			byte[] Result = (byte[])Stack[Stack.Count - 1];
			Stack.RemoveAt(Stack.Count - 1);
			return Result;
		}

		/// <summary>
		/// SHA-256 of the key bytes and the licensee name (UTF-8).
		/// </summary>
		internal static byte[] SwSCalculateInnerChecksum(byte[] Source, string LicenseeName)
		{
			using (SHA256 H = SHA256.Create())
				return H.ComputeHash(SBConcatArrays(Source ?? new byte[0], Encoding.UTF8.GetBytes(LicenseeName ?? "")));
		}
	}
}
