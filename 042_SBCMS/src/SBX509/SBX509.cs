/*
 * Declares certificate result codes, a validity period, a packed key-file header and security
 * levels. TPVKHeader uses Pack = 1 with six uint fields, so it maps onto exactly 24 header bytes
 * with no padding.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBX509 
{
    public enum TSBCertificateValidity 
    {
        cvOk,
        cvSelfSigned,
        cvInvalid,
        cvStorageError,
        cvChainUnvalidated
    }

    public struct TValidity {
        public DateTime /* TDateTime */ NotBefore;
        public DateTime /* TDateTime */ NotAfter;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TPVKHeader {
        public uint magic;
        public uint reserved;
        public uint keytype;
        public uint encrypted;
        public uint saltlen;
        public uint keylen;
    }

    enum TSBCertSecurityLevel {
        cslLow,
        cslMedium,
        cslHigh
    }
}
