/*
 * Keeps a byte buffer in unmanaged memory as a length plus a pointer from the process heap, for
 * passing to native code. The constructors allocate len bytes and can copy a managed array in,
 * GetBuffer copies the bytes back out, and Dispose frees the block. Copies of the struct share one
 * pointer, so only one copy should be disposed.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBGSSAPI
{
    public struct GSSBufferDesc : IDisposable
    {
        /// <summary>
        /// Byte count of the block at value; zero or less means no memory is held.
        /// </summary>
        public int len;
        public IntPtr value;

        [System.Security.SecuritySafeCritical]
        public GSSBufferDesc(int BufferSize)
        {
            len = BufferSize;

            // A size of zero or less allocates nothing and leaves value as IntPtr.Zero.
            if (len > 0)
            {
                value = Marshal.AllocHGlobal(len);
            }
            else
            {
                value = IntPtr.Zero;
            }
        }

        [System.Security.SecuritySafeCritical]
        public GSSBufferDesc(byte[] Buffer)
        {
            len = ((Buffer != null) ? Buffer.Length : 0);

            if (len > 0)
            {
                value = Marshal.AllocHGlobal(len);
                Marshal.Copy(Buffer, 0, value, len);
            }
            else
            {
                value = IntPtr.Zero;
            }
        }

        [System.Security.SecuritySafeCritical]
        public void Dispose()
        {
            // The check makes a second Dispose on the same copy do nothing, because value is reset
            // after freeing.
            if (value != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(value); value = IntPtr.Zero;
                len = 0;
            }
            GC.SuppressFinalize(this);
        }

        [System.Security.SecuritySafeCritical]
        public byte[] GetBuffer()
        {
            byte[] result = null;
            SBUtils.__Global.SetLength(ref result, 0);
            if (len > 0)
            {
                SBUtils.__Global.SetLength(ref result, len);
                Marshal.Copy(value, result, 0, len);
            }
            return result;
        }
    }	// GSSBufferDesc
} // namespace SBGSSAPI
