using SBZCommonUnit;

namespace SBZUncompressUnit
{
    /// <summary>
    /// States of the decompressor; the order matters because some checks compare states by
    /// position.
    /// </summary>
    public enum inflate_mode
    {
        /// <summary>
        /// Remains here until the two stream header bytes have arrived.
        /// </summary>
        HEAD,      // /* i: waiting for magic header */
        DICTID,    // i: waiting for dictionary check value */
        DICT,      // /* waiting for inflateSetDictionary() call */
        TYPEB,     // /* i: waiting for type bits, including last-flag bit */
        TYPEDO,    // /* i: same, but skip check to exit inflate on new block */
        STORED,    // /* i: waiting for stored size (length and complement) */
        COPY,      // /* i/o: waiting for input or output to copy stored block */
        TABLE,     // /* i: waiting for dynamic block table lengths */
        LENLENS,   // /* i: waiting for code length code lengths */
        CODELENS,  // /* i: waiting for length/lit and distance code lengths */
        LEN,       // /* i: waiting for length/lit code */
        LENEXT,    // /* i: waiting for length extra bits */
        DIST,      // /* i: waiting for distance code */
        DISTEXT,   // /* i: waiting for distance extra bits */
        MATCH,     // /* o: waiting for output space to copy string */
        LIT,       // /* o: waiting for output space to write literal */
        CHECK,     // /* i: waiting for 32-bit check value */
        /// <summary>
        /// DONE, BAD and MEM are terminal: only a reset leaves them.
        /// </summary>
        DONE,      // /* finished check, done -- remain here until reset */
        BAD,       // /* got a data error -- remain here until reset */
        MEM,       // /* got an inflate() memory error -- remain here until reset */
        /// <summary>
        /// SYNC is entered when searching for a resynchronisation point after corrupt input.
        /// </summary>
        SYNC,      // /* looking for synchronization bytes to restart inflate() */
    }

    /// <summary>
    /// Tells the table builder which code set it is building, since each kind has its own limits.
    /// </summary>
    enum codetype
    {
        CODES,
        LENS,
        DISTS
    }
}
