using System.Collections;

namespace SBPDFCore
{
    /// <summary>
    /// Orders xref entries by object number and, within one number, the newest generation first.
    /// </summary>
    public class TXrefSortByGen : IComparer
    {
        public int Compare(object X, object Y)
        {
            TElPDFXrefEntry a = X as TElPDFXrefEntry;
            TElPDFXrefEntry b = Y as TElPDFXrefEntry;
            if (a.ObjN != b.ObjN)
                return a.ObjN < b.ObjN ? -1 : 1;
            return b.GenN.CompareTo(a.GenN);
        }
    }
}
