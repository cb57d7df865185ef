/*
 * Pins a byte array so unmanaged code can use its address, and later releases that pin. Callers
 * get the address from GetArrayPtr and must pass the same struct to FreePointer, or the array
 * stays pinned.
 */
namespace SBDynStruct {
using System;
using System.Runtime.InteropServices;

public struct TSBArrayPointer
{
    public GCHandle Handle;
    public IntPtr Ptr;

    public static implicit operator IntPtr(TSBArrayPointer AValue)
    {
        return AValue.Ptr;
    }
}

public class __Global
{
    public static IntPtr NullPtr()
    {
        return IntPtr.Zero;
    }
    
    [System.Security.SecuritySafeCritical]
    public static TSBArrayPointer GetArrayPtr(byte[] Buf)
    {
        TSBArrayPointer result = new TSBArrayPointer();
        TSBArrayPointer _ = result;
        // A pinned handle keeps the garbage collector from moving the buffer, so Ptr stays valid
        // until the handle is freed.
        _.Handle = GCHandle.Alloc(Buf, GCHandleType.Pinned);
        _.Ptr = Marshal.UnsafeAddrOfPinnedArrayElement(Buf, 0);
        return _;
    }
    
    [System.Security.SecuritySafeCritical]
    public static void FreePointer(ref TSBArrayPointer Value)
    {
        // A zero Ptr means no pin was taken, so there is no handle to free.
        if ((!Value.Ptr.Equals(IntPtr.Zero)))
        {
            Value.Handle.Free();
        }
    }
}
public class Unit : __Global
{

}
}
