/*
 * Pairs four ushort tuning limits with the compress_func delegate that runs one compression step
 * on the state.
 */
using SBZCommonUnit;

namespace SBZCompressUnit 
{
    public delegate byte compress_func (ref internal_state_s s, ref int flush);

    public struct config_s 
    {
        public ushort good_length;
        public ushort max_lazy;
        public ushort nice_length;
        public ushort max_chain;
        public compress_func func;
    }
}
