/*
 * Incremental hash state: state words, bit count, pending input buffer.
 */
using System;

namespace SBWhirlpool {
    public struct TWhirlpoolContext {
        internal long[] State;
        internal byte[] BitsHashed;
        internal uint BufferSize;
        internal byte[] Buffer;
    }
}
