using PELSANIA.RALSAVEL.RD.SIG.API.ExportAPI;
using PELSANIA.RALSAVEL.RD.SIG.API.ExportAPI.Enumerators;
using Xunit;

namespace Security.Tests.SigApi
{
	/// <summary>
	/// Part 037: the flat API as a native host calls it: parameters in as XML, a preset or
	/// single settings by path, plain return codes, and the last error's text read back.
	/// </summary>
	public class UnmanagedApiTests
	{
		[Fact]
		public void ParametersPresetsAndLastErrorThroughTheFlatApi()
		{
			Assert.Contains("ParametryRALSAVEL_KSeF", Unmanaged.PodajNazwyZestawowParametrow(";").Split(';'));
			Assert.Equal(1, Unmanaged.UstawParametryZZestawu("ParametryRALSAVEL"));
			Assert.Equal(-6, Unmanaged.UstawParametryZZestawu("Brak"));
			Assert.Equal(1, Unmanaged.UstawParametry(Unmanaged.PodajParametryZZestawu("ParametryDranovia")));
			Assert.Equal(1, Unmanaged.UstawParametrString("PAdES.Signature.Reason", "Zgoda"));
			Assert.Equal(1, Unmanaged.UstawParametrInt("XAdES.Signature.Format", 1));
			Assert.Contains("<Reason>Zgoda</Reason>", Unmanaged.PodajParametry());
			Assert.Equal(1, Unmanaged.UstawParametry(Unmanaged.PodajParametry()));
			Assert.Equal("Zgoda", Unmanaged.PodajParametrString("PAdES.Signature.Reason"));
			Assert.Equal(1, Unmanaged.PodajParametrInt("XAdES.Signature.Format"));
			Assert.Contains("PAdES.Signature.Reason", Unmanaged.PodajSciezkiParametrow(";", (int)TypyObiektow.TypString).Split(';'));
			Assert.Equal(0, Unmanaged.UstawParametrString("PAdES.Brak", "x"));
			Assert.Equal("", Unmanaged.OstatniKomunikatBledu());

			Assert.True(Unmanaged.UstawParametry("<Parameters") < 0);
			Assert.NotEqual("", Unmanaged.OstatniKomunikatBledu());
			Assert.Equal("Zgoda", Unmanaged.PodajParametrString("PAdES.Signature.Reason"));
			Assert.Equal("", Unmanaged.OstatniKomunikatBledu());
		}
	}
}
