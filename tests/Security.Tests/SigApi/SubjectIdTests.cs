using PELSANIA.RALSAVEL.RD.Entity;
using PELSANIA.RALSAVEL.RD.SIG.API.Classes;
using PELSANIA.RALSAVEL.RD.SIG.API.Enumerators;
using Xunit;

namespace Security.Tests.SigApi
{
	/// <summary>
	/// Part 037: the identifiers that signatures and authorizing data carry are told apart by their
	/// check digits (PESEL before NIP), and certificate names are read attribute by attribute.
	/// </summary>
	public class SubjectIdTests
	{
		[Fact]
		public void IdentifiersAreToldApartByTheirCheckDigits()
		{
			var pesel = new SubjectId("44051401359");
			Assert.Equal(SubjectIdType.PESEL, pesel.Type);
			Assert.Equal("PL", pesel.CountryCode);
			var nip = new SubjectId("PL 526-000-12-46");
			Assert.Equal(SubjectIdType.NIP, nip.Type);
			Assert.Equal("PL", nip.CountryCode);
			Assert.Equal("5260001246", new NIP("526-000-12-46").BasePlain);
			Assert.Equal(SubjectIdType.Brak, new SubjectId("44051401358").Type);
			Assert.False(new NIP("5260001247").Valid);

			var dn = new DistinguishedName("CN=Jan Kowalski, SERIALNUMBER=PNOPL-44051401359, O=\"Firma, S.A.\", OID.2.5.4.97=VATPL-5260001246, G=Jan, SN=Kowalski");
			Assert.Equal("Jan Kowalski", dn.CommonName);
			Assert.Equal("PNOPL-44051401359", dn.SerialNumber);
			Assert.Equal("VATPL-5260001246", dn.OrganizationIdentifier);
			Assert.Equal("Kowalski", dn.Surname);
			Assert.Null(dn.Initials);
		}
	}
}
