namespace SBPDFCore
{
    /// <summary>
    /// Marker the parser returns for a closing "&gt;&gt;"; it never enters the document.
    /// </summary>
    public class TPDFEndD : TElPDFObject
    {
        public TPDFEndD(TElPDFFile Owner) : base(Owner)
        {
        }
    }
}
