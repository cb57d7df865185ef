namespace OblaTec.Signer.OblaTecService
{
    /// <summary>
    /// A signing certificate as the signing service lists it: where its key sits (partition and
    /// label) and the appearance it signs with by default.
    /// </summary>
    public class Certificate
    {
        public int CertificateId { get; set; }
        public string CustomerCode { get; set; }
        public int PartitionNo { get; set; }
        public string CertificateLabel { get; set; }
        public int? DefaultSignatureAppearanceId { get; set; }
    }
}
