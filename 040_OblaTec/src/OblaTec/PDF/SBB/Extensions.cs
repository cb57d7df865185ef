/*
 * Converts .NET certificates or raw certificate bytes into TElX509Certificate objects and attaches
 * a chain that X509Chain builds. Both converters call BuildChain, which copies each chain element
 * in through a PFX export. A Split overload taking one string delimiter sits alongside them.
 */
using System.Security.Cryptography.X509Certificates;
using SBX509;
using System;

namespace OblaTec.PDF.SBB
{
    public static class Extensions
    {
        /// <summary>
        /// The certificate crosses over as a PFX export with a null password, loaded with
        /// LoadFromBufferPFX.
        /// </summary>
        public static TElX509Certificate ToTElX509Certificate(this X509Certificate2 cert)
        {
            var engineCert = new TElX509Certificate();
            engineCert.LoadFromBufferPFX(cert.Export(X509ContentType.Pfx), null);

            BuildChain(engineCert, cert);

            return engineCert;
        }

        public static TElX509Certificate ToTElX509Certificate(this byte[] cert)
        {
            var engineCert = new TElX509Certificate();
            engineCert.LoadFromBuffer(cert);

            // A second, .NET copy of the same bytes is parsed only so that X509Chain can build the
            // chain.
            var dotNetCert = new X509Certificate2(cert);
            BuildChain(engineCert, dotNetCert);

            return engineCert;
        }

        public static void BuildChain(this TElX509Certificate certificate, X509Certificate2 cert)
        {
            // With no .NET certificate given, one is rebuilt from the engine certificate's saved
            // buffer.
            if (cert == null) {
				certificate.SaveToBuffer(out byte[] rawData);
				cert = new X509Certificate2(rawData);
			}

            // Any earlier chain is replaced; if building fails, the new chain stays empty.
            certificate.Chain = new TElX509CertificateChain();

            var chain = new X509Chain();
            var chainBuilded = chain.Build(cert);

            if (chainBuilded) {
                var enumerator = chain.ChainElements.GetEnumerator();

                // X509Chain lists the certificate itself first and then its issuers, so the
                // certificate is also the chain's first element.
                while (enumerator.MoveNext()) {
                    var pair = enumerator.Current;

                    var chainElement = new TElX509Certificate();
                    chainElement.LoadFromBufferPFX(pair.Certificate.Export(X509ContentType.Pfx), null);

                    certificate.Chain.Add(chainElement);
                }
            }
        }

        /// <summary>
        /// Splits on a delimiter of several characters; the default None option keeps empty
        /// entries.
        /// </summary>
        public static string[] Split(this string str, string delimiter, StringSplitOptions options = StringSplitOptions.None)
        {
            return str.Split(new string[] { delimiter }, options);
        }
    }
}
