using System.Collections.Generic;

namespace OblaTec.Signer.OblaTecService
{
    /// <summary>
    /// A visible signature's look as the signing service keeps it: font and one entry per page
    /// placement.
    /// </summary>
    public class SignatureAppearance
    {
        public int SignatureAppearanceId { get; set; }
        public string FontName { get; set; }
        public int? FontSize { get; set; }
        public List<PageDisplay> PageDisplays { get; set; }
    }
}
