/*
 * Bit flags for document permissions. Print sets both print bits, EnableAll sets all eight bits,
 * and DefaultSign is Print plus AllowExtract (0xc0 | 0x02 = 0xc2).
 */
using System;

namespace OblaTec.PDF.SBB
{
    [Flags]
    public enum PdfPermission
    {
        None = 0,
        DisableAll = 0,
        AllowModify = 1,
        AllowExtract = 2,
        AllowAnnotations = 4,
        AllowFillInForms = 8,
        AllowExtractAcc = 0x10,
        AllowAssemble = 0x20,
        AllowLowQualityPrint = 0x40,
        AllowHighQualityPrint = 0x80,
        Print = 0xc0,
        EnableAll = 0xff,
        DefaultSign = 0xc2
    }
}
