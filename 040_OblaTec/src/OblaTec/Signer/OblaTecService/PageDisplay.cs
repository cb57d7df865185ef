namespace OblaTec.Signer.OblaTecService
{
    /// <summary>
    /// Where and how a signature shows on a page: page 0 is every page; Width and Height are the
    /// right and bottom coordinates; the text may hold {subject} and {timestamp:[format](culture)}.
    /// </summary>
    public class PageDisplay
    {
        public int Page { get; set; }
        public float PosX { get; set; }
        public float PosY { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public string DisplayTextFormat { get; set; }
        public string TimeZone { get; set; }
        public byte[] Picture { get; set; }
    }
}
