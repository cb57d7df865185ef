namespace SBPKCS7Utils
{
    /// <summary>
    /// Free, as the PDF security handler releases the issuer entries it keeps.
    /// </summary>
    public partial class TElPKCS7Issuer
    {
        public void Free()
        {
            Dispose();
        }
    }
}
