/*
 * Defines a value type that holds exactly 64 bytes as separate named fields, giving a fixed-size
 * inline byte block with a predictable memory layout for exchange with unmanaged code. It has no
 * methods, so callers read and write the fields directly.
 */
namespace SBPKCS11Common {
    /// <summary>
    /// Sequential layout keeps the fields in declaration order, and Pack=1 removes padding, so
    /// Marshal.SizeOf reports 64 and field Vn sits at byte offset n. Reordering, adding or retyping
    /// fields would change that layout.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack=1)]
    public struct ByteArray64 {
        /// <summary>
        /// First byte, at offset 0. A default-initialized struct has all 64 bytes set to zero.
        /// </summary>
        public byte V0;
        public byte V1;
        public byte V2;
        public byte V3;
        public byte V4;
        public byte V5;
        public byte V6;
        public byte V7;
        public byte V8;
        public byte V9;
        public byte V10;
        public byte V11;
        public byte V12;
        public byte V13;
        public byte V14;
        public byte V15;
        public byte V16;
        public byte V17;
        public byte V18;
        public byte V19;
        public byte V20;
        public byte V21;
        public byte V22;
        public byte V23;
        public byte V24;
        public byte V25;
        public byte V26;
        public byte V27;
        public byte V28;
        public byte V29;
        public byte V30;
        public byte V31;
        public byte V32;
        public byte V33;
        public byte V34;
        public byte V35;
        public byte V36;
        public byte V37;
        public byte V38;
        public byte V39;
        public byte V40;
        public byte V41;
        public byte V42;
        public byte V43;
        public byte V44;
        public byte V45;
        public byte V46;
        public byte V47;
        public byte V48;
        public byte V49;
        public byte V50;
        public byte V51;
        public byte V52;
        public byte V53;
        public byte V54;
        public byte V55;
        public byte V56;
        public byte V57;
        public byte V58;
        public byte V59;
        public byte V60;
        public byte V61;
        public byte V62;
        /// <summary>
        /// Last byte, at offset 63. The struct stores no length, so all 64 bytes are always present
        /// and copied together as one value.
        /// </summary>
        public byte V63;
    }
}
