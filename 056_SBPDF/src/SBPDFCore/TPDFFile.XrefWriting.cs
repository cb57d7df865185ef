/*
 * Writes the entries of a classic cross-reference table as lines of a 10-digit offset, a 5-digit
 * generation and a type letter, each ending in CR LF. WriteXrefGroup writes one subsection for a
 * slice of entries, turning entries with offset 0 into free lines. WriteXrefRecords writes one
 * subsection from object 0 onward and fills gaps in the numbering with free entries.
 */
using System;
using System.Collections;
using System.IO;
using SBUtils;

namespace SBPDFCore
{
    partial class TElPDFFile
    {
        private void WriteXrefGroup(Int32 fr, Int32 t, System.Collections.ArrayList ar, Stream f)
        {
            // ar is array of TXrefEntries
            int i;
            // When the slice starts at object 1, the header is moved to 0 and the count grows by
            // one, so entries 1 to 3 give "0 4" and object 0's free line comes first.
            TElPDFXrefEntry x = ar[fr] as TElPDFXrefEntry;
            int fr2 = (Int32)(x.ObjN);
            int nr = t - fr + 1;
            // HACK: Free generation number should always be 65535 (~PDFRef 3.4.3)
            if (fr2 == 1)
            {
                fr2 = 0;
                nr = nr + 1;
            }
            Stream s = f;
            __Global.WriteArr(s, __Global.Str2Arr(string.Format("{0} {1}\r\n", fr2, nr)));
            if (fr2 == 0)
                __Global.WriteArr(f, __Global.Str2Arr("0000000000 65535 f\r\n"));
            for (i = fr; i <= t; i++)
            {
                x = ar[i] as TElPDFXrefEntry;
                // An offset of 0 marks a free entry, which keeps the entry's own generation.
                if (x.Ofs == 0)
                    __Global.WriteArr(f, __Global.Str2Arr("0000000000 " + __Global.AddZeroesOrCut(SBStrUtils.__Global.IntToStr(x.GenN), 5) + " f" + "\r\n"));
                else
                    __Global.WriteArr(f, __Global.Str2Arr(__Global.AddZeroesOrCut(SBStrUtils.__Global.IntToStr(x.Ofs), 10) + " " + __Global.AddZeroesOrCut(SBStrUtils.__Global.IntToStr(x.GenN), 5) + " n" + "\r\n")); // generic entry, put its offset
            }
        }

        private void WriteXrefRecords(System.Collections.ArrayList ar, Stream f)
        {
            // ar is array of TXrefEntries
            TElPDFXrefEntry x;
            int i, j, n, g;
            // The entries are gathered in memory first because the count in the subsection header
            // is only known once every gap has been filled.
            MemoryStream df = new MemoryStream();
            try
            {
                j = 0;
                n = 1;
                g = 1;
                __Global.WriteArr(df, __Global.Str2Arr("0000000000 65535 f" + "\r\n"));
                for (i = 0; i <= ar.Count - 1; i++)
                {
                    x = ar[i] as TElPDFXrefEntry;
                    // check for missing entries
                    while (true)
                    {
                        // g is the next object number the table expects. For ObjN 1, 2 and 5, free
                        // lines fill in 3 and 4 and the header reads "0 6". The list isn't sorted
                        // here: a number at or below g gets no filler and is written where it
                        // stands.
                        if (g >= x.ObjN)
                            break;
                        __Global.WriteArr(df, __Global.Str2Arr("0000000000 " + __Global.AddZeroesOrCut(SBStrUtils.__Global.IntToStr(65535), 5) + " f" + "\r\n"));
                        g = g + 1;
                        n = n + 1;
                    }
                    __Global.WriteArr(df, __Global.Str2Arr(__Global.AddZeroesOrCut(SBStrUtils.__Global.IntToStr(x.Ofs), 10) + " " + __Global.AddZeroesOrCut(SBStrUtils.__Global.IntToStr(x.GenN), 5) + " n" + "\r\n"));
                    g = g + 1;
                    n = n + 1;
                }
                __Global.WriteArr(f, __Global.Str2Arr(string.Format("{0} {1}\r\n", j, n)));
                df.Position = 0;
                byte[] tmpbuf = new Byte[(Int32)df.Length];
                df.Read(tmpbuf, 0, (tmpbuf != null ? tmpbuf.Length : 0));
                f.Write(tmpbuf, 0, (tmpbuf != null ? tmpbuf.Length : 0));
            }
            finally
            {
                object tmp0 = df;
                SBUtils.__Global.FreeAndNil(ref tmp0);
                df = tmp0 as MemoryStream;
            }
        }
    }
}
