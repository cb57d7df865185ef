/*
 * Declares value-type contexts for four hash families, each with an Initialize method that must
 * run before use, because a default struct leaves its arrays null. The MD5 and SHA-1 contexts
 * carry their own key arrays, block buffer and uint words, while the SHA-256 and SHA-512 ones wrap
 * a hash context plus one key array.
 */
using SBUtils;
using SBConstants;
using SBTypes;
using SBStrUtils;
using SBSHA2;

namespace SBHMAC
{
public class Unit
{

} // Unit

/// <summary>
/// Copying this struct copies its uint fields but shares the same arrays.
/// </summary>
public struct TMACMD5Context
{
    public byte[] NKey;
    public byte[] iKey;
    public byte[] oKey;
    public uint Size;
    public byte[] Buffer;
    public uint BufSize;
    public uint A;
    public uint B;
    public uint C;
    public uint D;

    public void Initialize()
    {
        NKey = new byte[64];
        iKey = new byte[64];
        // 80 bytes, 16 more than the 64-byte arrays.
        oKey = new byte[80];
        Buffer = new byte[64];
    }
} // TMACMD5Context

public struct TMACSHA1Context
{
    public byte[] NKey;
    public byte[] iKey;
    public byte[] oKey;
    public uint Size;
    public byte[] Buffer;
    public uint BufSize;
    public uint A;
    public uint B;
    public uint C;
    public uint D;
    public uint E;

    public void Initialize()
    {
        NKey = new byte[64];
        iKey = new byte[64];
        // 84 bytes, 20 more than the 64-byte arrays.
        oKey = new byte[84];
        Buffer = new byte[64];
    }
} // TMACSHA1Context

public struct TMACSHA256Context
{
    public byte[] oKey;
    public TSHA256Context Ctx;

    public void Initialize()
    {
        // 64 bytes equals the SHA-256 block size.
        oKey = new byte[64];
        Ctx.Initialize();
    }
} // TMACSHA256Context

public struct TMACSHA512Context
{
    public byte[] oKey;
    public TSHA512Context Ctx;

    public void Initialize()
    {
        // 128 bytes equals the SHA-512 block size.
        oKey = new byte[128];
        Ctx.Initialize();
    }
} // TMACSHA512Context

} // SBHMAC
