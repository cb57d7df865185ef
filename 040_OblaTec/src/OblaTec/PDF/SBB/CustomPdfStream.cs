/*
 * A PDF stream that can append one line feed byte to its data and then write a Length entry into
 * its dictionary.
 */
using SBPDFCore;
using System.Linq;

namespace OblaTec.PDF.SBB
{
    public class CustomPdfStream : TElPDFStream
    {
        public CustomPdfStream(TElPDFFile Owner) : base(Owner) {}

        public void AppendLineFeed()
        {
            // Null or empty data, or a missing dictionary, leaves the stream untouched.
            if (Stream?.Any() != true) {
                return;
            }

            if (Dict == null) {
                return;
            }

            var engineInitialDataLen = Stream.Length;
            var engineFinalData = new byte[engineInitialDataLen + 1];
            engineFinalData[engineInitialDataLen] = 0x0A;

            Stream.CopyTo(engineFinalData, 0);
            Stream = engineFinalData;

            // Length is the size before the append: 10 bytes of data become 11 ending in 0x0A, and
            // Length is set to 10.
            Dict.SetItemByName("Length", new TElPDFReal(FFile) { IntValue = engineInitialDataLen });
        }
    }
}
