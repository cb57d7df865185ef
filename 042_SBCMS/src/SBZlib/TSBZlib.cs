/*
 * Output callback taking buffer, byte count and parameter, plus a stream context.
 */
using System;
using SBZCommonUnit;

namespace SBZlib
{
    public delegate bool TSBZLibOutputFunc(
        byte[] Buffer, int Size, object Param);
    
    public struct TZlibContext {
        public TZStreamRec strm;
    }
}
