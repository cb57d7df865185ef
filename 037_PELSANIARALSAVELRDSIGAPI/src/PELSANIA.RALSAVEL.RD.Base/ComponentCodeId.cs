namespace PELSANIA.RALSAVEL.RD.Base
{
    /// <summary>
    /// Codes of the company's components; each keeps its settings under its own registry key.
    /// </summary>
    public enum ComponentCodeId
    {
        /// <summary>The signing program (e-Podpis): its dialogs' shared settings key.</summary>
        oprp
    }
}
