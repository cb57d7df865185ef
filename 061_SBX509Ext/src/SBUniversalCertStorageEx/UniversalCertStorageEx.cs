using System;
using SBUtils;
using SBUniversalCertStorage;
using SBX509;
using SBRDN;
using SBPublicKeyCrypto;
using SBX509Ex;
using SBCryptoProv;
using SBConstants;
using SBPEM;
using SBUniversalKeyStorage;
using SBStrUtils;

namespace SBUniversalCertStorageEx
{
    public class __Global
    {
        public const string SUnsupportedCertAlgorithm = "Unsupported certificate algorithm";
    }
    public class Unit : __Global
    {
    }

    public class TElUniversalCertStorageEx : TElUniversalCertStorage
    {
        public new class MetaClass : TElUniversalCertStorage.MetaClass
        {
                    internal static readonly MetaClass fInstance;

                    public static MetaClass Instance { get { return fInstance; } }

                    public override System.Type ActualType
                    {
            get { return typeof(TElUniversalCertStorageEx); }
                    }

            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            public override object @new()
            {
                return new TElUniversalCertStorageEx();
            }
        }
        
public TElUniversalCertStorageEx() : base()
		{
		}

		public override void Destroy()
		{
			base.Destroy();
		}

		public int CreateCertificate(TElX509CertificateEx CertTpl, int PublicKeyAlgorithm, int HashAlgorithm, int Bits, byte[] KeyID)
		{
			return CreateCertificate((TElX509Certificate)null, CertTpl, PublicKeyAlgorithm, HashAlgorithm, Bits, KeyID);
		}

		public int CreateCertificate(TElX509CertificateEx CertTpl, int CertAlgorithm, int Bits, byte[] KeyID)
		{
			return CreateCertificate((TElX509Certificate)null, CertTpl, CertAlgorithm, Bits, KeyID);
		}

		/// <summary>
		/// Uses the same default public key and hash pair as the other overloads that take no
		/// algorithm.
		/// </summary>
		public int CreateCertificate(TElX509CertificateEx CertTpl, int Bits, byte[] KeyID)
		{
			return CreateCertificate((TElX509Certificate)null, CertTpl, 29697, 28932, Bits, KeyID);
		}

		/// <summary>
		/// Passes an empty key ID, so the key record gets no ID property from the caller.
		/// </summary>
		public int CreateCertificate(TElX509CertificateEx CertTpl, int Bits)
		{
			return CreateCertificate((TElX509Certificate)null, CertTpl, 29697, 28932, Bits, SBUtils.__Global.EmptyArray());
		}

		/// <summary>
		/// Creates new certificate and stores it in the universal storage.
		/// </summary>
		/// <param name="Parent">The parent certificate to be used to sign the certificate.
		/// If null, instructs the storage to generate a self-signed certificate.</param>
		/// <param name="CertTpl">The subject certificate for which the certificate is being created.</param>
		/// <param name="PublicKeyAlgorithm">The public key algorithm to be used.</param>
		/// <param name="HashAlgorithm">The hash algorithm to be used.</param>
		/// <param name="Bits">The key length in bits.</param>
		/// <param name="KeyID">The key identifier to associate with a newly generated key. May be of zero length.</param>
		/// <returns>Index of the certificate record.</returns>
		/// <exception cref="EElUniversalCertStorageError">On issues with storage code or underlying
		/// cryptographic classes.</exception>
		public int CreateCertificate(TElX509Certificate Parent, TElX509CertificateEx CertTpl, int PublicKeyAlgorithm, int HashAlgorithm, int Bits, byte[] KeyID)
		{
			// The value 32767 is replaced by the default hash constant used by the shorter
			// overloads before the pair is mapped to a certificate algorithm.
			if (HashAlgorithm == 32767)
			{
				HashAlgorithm = 28932;
			}

			int certAlgorithm = SBConstants.__Global.GetCertAlgorithmFromNormalizedAlgorithms(PublicKeyAlgorithm, HashAlgorithm);
			// The value 65535 means the public key and hash pair has no matching certificate
			// algorithm.
			if (certAlgorithm == 65535)
			{
				throw new EElUniversalCertStorageError(152069, __Global.SUnsupportedCertAlgorithm);
			}
			return CreateCertificate(Parent, CertTpl, certAlgorithm, Bits, KeyID);
		}
		
		/// <summary>
		/// Creates new certificate and stores it in the universal storage.
		/// </summary>
		/// <param name="Parent">The parent certificate to be used to sign the certificate.
		/// If null, instructs the storage to generate a self-signed certificate.</param>
		/// <param name="CertTpl">The subject certificate for which the certificate is being created.</param>
		/// <param name="CertAlgorithm">The certificate algorithm (signature + hash pair) to be used.</param>
		/// <param name="Bits">The key length in bits.</param>
		/// <param name="KeyID">The key identifier to associate with a newly generated key. May be of zero length.</param>
		/// <returns>Index of the certificate record.</returns>
		/// <exception cref="EElUniversalCertStorageError">On issues with storage code or underlying
		/// cryptographic classes.</exception>
		public int CreateCertificate(TElX509Certificate Parent, TElX509CertificateEx CertTpl, int CertAlgorithm, int Bits, byte[] KeyID)
		{
			// The normalized constant is used only to create the key; signing and hash lookup
			// below use the CertAlgorithm argument as passed.
			int certAlgorithm = SBConstants.__Global.NormalizeAlgorithmConstant(CertAlgorithm);

			// first, create a public key record
			int keyRecordIndex = CreateKey(certAlgorithm, Bits, KeyID);
			// A negative index means the key record could not be created, so certificate
			// generation stops here.
			if (keyRecordIndex < 0)
			{
				throw new EElUniversalCertStorageError(152067, "Failed to add key");
			}

			// then generate the certificate
			byte[] keyID = get_Keys(keyRecordIndex).KeyID;

			TElCPParameters parameters = new TElCPParameters();
			try
			{
				// The key ID property is added only when the stored key record carries a non-empty
				// ID, so an empty KeyID argument still yields a valid record.
				if ((keyID ?? new byte[0]).Length > 0)
				{
					parameters.Add((byte[])SBCryptoProv.__Global.SB_KEYPROP_ID, keyID, 0);
				}

				CertTpl.SetKeyMaterial((TElPublicKeyMaterial)(object)get_Keys(keyRecordIndex));
				// Keeps the key material taken from the storage record instead of letting Generate
				// replace it, so the stored key and the certificate stay paired.
				CertTpl.PreserveKeyMaterial = true;
				// A hash algorithm derived from the signature algorithm overrides the template's
				// preference; the value 32767 means none could be derived and the template is left
				// as is.
				int hashAlgorithm = SBConstants.__Global.GetHashAlgorithmBySigAlgorithm(CertAlgorithm);
				if (hashAlgorithm != 32767)
				{
					CertTpl.PreferredHashAlgorithm = hashAlgorithm;
				}
				if (Parent == null)
				{
					CertTpl.Generate(CertAlgorithm, 0);
				}
				else
				{
					CertTpl.Generate(Parent, CertAlgorithm, 0);
				}

				int sz = 0;
				byte[] certBuf = null;
				// The first call is made with a null buffer so that it reports the required size
				// in sz; the buffer is then sized and the certificate written for real.
				CertTpl.SaveToBuffer(ref certBuf, ref sz);
				SBUtils.__Global.SetLength(ref certBuf, sz);
				// The second pass fills the buffer sized by the first, and the trim afterwards
				// drops any slack if the final size is smaller.
				CertTpl.SaveToBuffer(ref certBuf, ref sz);
				SBUtils.__Global.SetLength(ref certBuf, sz);

				// The label joins the issuer and subject common names, for example "Root CA |
				// Server", so a self-signed certificate shows the same name twice.
				parameters.Add((byte[])SBCryptoProv.__Global.SB_KEYPROP_LABEL, SBStrUtils.__Global.StrToUTF8(CertTpl.IssuerName.CommonName + " | " + CertTpl.SubjectName.CommonName), 0);

				parameters.Add((byte[])SBCryptoProv.__Global.SB_KEYPROP_SUBJECT, CertTpl.WriteSubject(), 0);
				parameters.Add((byte[])SBCryptoProv.__Global.SB_KEYPROP_ISSUER, CertTpl.WriteIssuer(), 0);
				parameters.Add((byte[])SBCryptoProv.__Global.SB_KEYPROP_SERIAL_NUMBER, CertTpl.WriteSerialNumber(), 0);

				string certKeyID = FContainer.AddObject((byte[])SBCryptoProv.__Global.SB_OBJTYPE_X509CERTIFICATE, certBuf, 0, (certBuf ?? new byte[0]).Length, parameters);

				// An empty or null object ID from the container means the certificate was not
				// stored, which is reported as an error rather than returning an index.
				if ((certKeyID ?? "").Length > 0)
				{
					return CreateAndAddCertificateContext(certKeyID);
				}
				else
				{
					throw new EElUniversalCertStorageError(152068, "Failed to add certificate");
				}
			}
			finally
			{
				object parametersObj = parameters;
				SBUtils.__Global.FreeAndNil(ref parametersObj);
				parameters = (TElCPParameters)parametersObj;
			}
		}
		
		
		/// <summary>
		/// Creates new certificate and stores it in the universal storage.
		/// </summary>
		/// <param name="Parent">The parent certificate to be used to sign the certificate. If null, instructs the
		/// storage to generate a self-signed certificate.</param>
		/// <param name="CertTpl">The subject certificate for which the certificate is being created.</param>
		/// <param name="Bits">The key length in bits.</param>
		/// <param name="KeyID">The key identifier to associate with a newly generated key. May be of zero length.</param>
		/// <returns>Index of the certificate record.</returns>
		/// <exception cref="EElUniversalCertStorageError">On issues with storage code or underlying
		/// cryptographic classes.</exception>
		public int CreateCertificate(TElX509Certificate Parent, TElX509CertificateEx CertTpl, int Bits, byte[] KeyID)
		{
			return CreateCertificate(Parent, CertTpl, 29697, 28932, Bits, KeyID);
		}
		
		public override TElUniversalKeyStorage.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}
	}
}
