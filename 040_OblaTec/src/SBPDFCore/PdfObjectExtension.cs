/*
 * Lets iText PdfName keys and values be written into engine PDF dictionaries, keyed by the name's
 * string value and converted with ToSsb. The stream overload writes into the stream's Dict.
 */
using iText.Kernel.Pdf;
using SBPDFCore;

namespace SBPDFCore
{
    public static class PdfObjectExtension
    {
        public static void Put(this TElPDFStream obj, PdfName key, PdfName name, TElPDFFile owner)
        {
            Put(obj.Dict, key, name, owner);
        }

        public static void Put(this TElPDFDictionary dict, PdfName key, PdfObject name, TElPDFFile owner)
        {
            dict.SetItemByName(key.GetValue(), name.ToSsb(owner));
        }
    }
}
