/*
 * Fixed six-field header of 32-bit values, packed to one byte so its layout matches a raw byte
 * read or write.
 */
using System;
using System.Runtime.InteropServices;
using SBTypes;

namespace SBX509
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TPVKHeader
    {
        public UInt32 magic;
        public UInt32 reserved;
        public UInt32 keytype;
        public UInt32 encrypted;
        public UInt32 saltlen;
        public UInt32 keylen;
    }
}
