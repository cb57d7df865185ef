using System;
using SBLDAPCertRetriever;
using SBLDAPCertStorage;
using SBLDAPCRL;
using SBLDAPSClient;
using SBUtils;
using SBX509Ext;
using Xunit;

namespace Security.Tests.Ldap
{
	/// The LDAP certificate storage and the CRL and CA-certificate retrievers.
	public class LDAPRetrieverTests
	{
		[Fact]
		public void RetrieversAreFoundForLdapLocationsAndStopAtTheClientsLicenceCheck()
		{
			SBLDAPCRL.__Global.RegisterLDAPCRLRetrieverFactory();
			SBLDAPCertRetriever.__Global.RegisterLDAPCertificateRetrieverFactory();
			using (var server = new Slapd())
			{
				string url = "ldap://127.0.0.1:" + server.Port + "/cn=ca,ou=people," + Slapd.Base;
				var crl = SBCRLStorage.__Global.CRLManagerAddRef().FindCRLRetriever(TSBGeneralName.gnUniformResourceIdentifier, url + "?certificateRevocationList;binary", null);
				Assert.IsType<TElLDAPCRLRetriever>(crl);
				var cert = SBCertRetriever.__Global.CertificateRetrieverManagerAddRef().FindCertificateRetriever(TSBGeneralName.gnUniformResourceIdentifier, url + "?cACertificate;binary", null);
				Assert.IsType<TElLDAPCertificateRetriever>(cert);
				Assert.Null(SBCertRetriever.__Global.CertificateRetrieverManagerAddRef().FindCertificateRetriever(TSBGeneralName.gnUniformResourceIdentifier, "http://127.0.0.1/ca.crt", null));

				Assert.Throws<EElLicenseError>(() => crl.GetCRL(null, null, TSBGeneralName.gnUniformResourceIdentifier, url + "?certificateRevocationList;binary"));
				Assert.Throws<EElLicenseError>(() => cert.RetrieveCertificate(null, TSBGeneralName.gnUniformResourceIdentifier, url + "?cACertificate;binary"));
				var storage = new TElLDAPCertStorage();
				storage.LDAPSClient = new TElLDAPSClient { Address = "127.0.0.1", Port = server.Port };
				Assert.Throws<EElLicenseError>(() => storage.Count);
			}
		}
	}
}
