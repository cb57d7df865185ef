namespace SBPDFCore
{
    /// <summary>
    /// Marker the parser returns for a closing "]"; it never enters the document.
    /// </summary>
    public class TPDFEndA : TElPDFObject
    {
        public TPDFEndA(TElPDFFile Owner) : base(Owner)
        {
        }
    }
}
