using System;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using OblaTec.Signer.OblaTecService;

namespace OblaTec.Signer
{
    /// <summary>
    /// Client of the signing service, which keeps the signers' certificates and keys (by partition
    /// and label) and their signature appearances. Its HTTP resources under the endpoint:
    /// certificates/{id} and certificates?customerCode= (JSON), partitions/{p}/certificates/{label}
    /// (DER), POST partitions/{p}/certificates/{label}/sign (a DigestInfo in, the raw RSA signature
    /// out) and appearances/{id} (JSON). Each signer (PDF, ...) implements the four Sign forms.
    /// </summary>
    public abstract class SignerBase : IDisposable
    {
        private readonly HttpClient client;
        private readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        protected SignerBase(string serviceEndpoint)
        {
            client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
            if (!string.IsNullOrEmpty(serviceEndpoint))
                client.BaseAddress = new Uri(serviceEndpoint.TrimEnd('/') + "/");
        }

        public abstract Task<byte[]> SignAsync(int partitionNo, string certLabel, byte[] inputBinary);
        public abstract Task<bool> SignAsync(int partitionNo, string certLabel, string inputPath, string outputPath);
        public abstract byte[] Sign(int partitionNo, string certLabel, byte[] inputBinary);
        public abstract bool Sign(int partitionNo, string certLabel, string inputPath, string outputPath);

        private async Task<byte[]> GetAsync(string path)
        {
            if (client.BaseAddress == null)
                throw new InvalidOperationException("No signing service endpoint is set.");
            using (var response = await client.GetAsync(path).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            }
        }

        private async Task<T> GetJsonAsync<T>(string path)
        {
            return json.Deserialize<T>(System.Text.Encoding.UTF8.GetString(await GetAsync(path).ConfigureAwait(false)));
        }

        private static string KeyPath(int partitionNo, string certificateLabel)
        {
            return "partitions/" + partitionNo + "/certificates/" + Uri.EscapeDataString(certificateLabel);
        }

        public Task<Certificate> GetCertificateAsync(string customerCode)
        {
            return GetJsonAsync<Certificate>("certificates?customerCode=" + Uri.EscapeDataString(customerCode));
        }

        public Task<Certificate> GetCertificateAsync(int certificateId)
        {
            return GetJsonAsync<Certificate>("certificates/" + certificateId);
        }

        public async Task<X509Certificate2> GetCertificateAsync(int partitionNo, string certificateLabel)
        {
            return new X509Certificate2(await GetAsync(KeyPath(partitionNo, certificateLabel)).ConfigureAwait(false));
        }

        public Certificate GetCertificate(string customerCode)
        {
            return GetCertificateAsync(customerCode).GetAwaiter().GetResult();
        }

        public Certificate GetCertificate(int certificateId)
        {
            return GetCertificateAsync(certificateId).GetAwaiter().GetResult();
        }

        /// <summary>The certificate's DER encoding.</summary>
        public byte[] GetCertificateBinary(int partitionNo, string certificateLabel)
        {
            return GetAsync(KeyPath(partitionNo, certificateLabel)).GetAwaiter().GetResult();
        }

        /// <summary>Id 0 is no appearance (an invisible signature).</summary>
        public async Task<SignatureAppearance> GetSignatureAppearanceAsync(int signatureAppearanceId)
        {
            if (signatureAppearanceId == 0)
                return null;
            return await GetJsonAsync<SignatureAppearance>("appearances/" + signatureAppearanceId).ConfigureAwait(false);
        }

        public SignatureAppearance GetSignatureAppearance(int signatureAppearanceId)
        {
            return GetSignatureAppearanceAsync(signatureAppearanceId).GetAwaiter().GetResult();
        }

        /// <summary>The service signs the DigestInfo with the key at partition and label (RSA PKCS#1 v1.5).</summary>
        public async Task<byte[]> SignHashAsync(int partitionNo, string certificateLabel, byte[] digestInfo)
        {
            if (client.BaseAddress == null)
                throw new InvalidOperationException("No signing service endpoint is set.");
            using (var content = new ByteArrayContent(digestInfo))
            using (var response = await client.PostAsync(KeyPath(partitionNo, certificateLabel) + "/sign", content).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                client.Dispose();
        }
    }
}
