using System.Collections;

namespace SBPDFCore
{
    /// <summary>
    /// Orders xref entries by object number, then generation number.
    /// </summary>
    public class TXrefSortByObj : IComparer
    {
        public int Compare(object X, object Y)
        {
            TElPDFXrefEntry a = X as TElPDFXrefEntry;
            TElPDFXrefEntry b = Y as TElPDFXrefEntry;
            if (a.ObjN != b.ObjN)
                return a.ObjN < b.ObjN ? -1 : 1;
            return a.GenN.CompareTo(b.GenN);
        }
    }
}
