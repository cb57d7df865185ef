/*
 * Value types for security data passed to native code. The buffer holder rejects a null or empty
 * byte array when constructed. The identity struct stores each credential string beside its
 * length, counting a null string as zero.
 */
using SBUtils;
using System.Runtime.InteropServices;

namespace SBSSPI
{
	public struct SecurityBufferHelper {
		public byte[] Buffer;
		public int BufferType;

		public SecurityBufferHelper(byte[] ABuffer, int ABufferType) {
			if ((ABuffer == null? 0: ABuffer.Length) == 0) {
				throw new System.ArgumentException("Buffer cannot be null or 0 length");
			}
			this.Buffer = ABuffer;
			this.BufferType = ABufferType;
		}
	}

	public struct SecurityWinNTAuthIdentity {
		[MarshalAs(UnmanagedType.LPTStr)]
		public string User;
		public uint UserLength;
		[MarshalAs(UnmanagedType.LPTStr)]
		public string Domain;
		public uint DomainLength;
		[MarshalAs(UnmanagedType.LPTStr)]
		public string Password;
		public uint PasswordLength;
		public uint Flags;

		public SecurityWinNTAuthIdentity(string AUser, string ADomain, string APassword) {
			this.User = AUser;
			// Length is the string's character count, not its byte count: "bob" gives 3, and a
			// null user gives 0.
			this.UserLength = (uint)((AUser == null? 0: AUser.Length));
			this.Domain = ADomain;
			this.DomainLength = (uint)((ADomain == null? 0: ADomain.Length));
			this.Password = APassword;
			this.PasswordLength = (uint)((APassword == null? 0: APassword.Length));
			this.Flags = 2;
		}
	}
}
