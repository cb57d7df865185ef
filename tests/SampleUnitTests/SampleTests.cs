using Xunit;

namespace SampleUnitTests
{
	/// <summary>Input for xUnitAction's test: one test of each outcome.</summary>
	public class SampleTests
	{
		[Fact]
		public void Passes() => Assert.Equal(4, 2 + 2);

		[Fact]
		public void Fails() => Assert.Equal(5, 2 + 2);

		[Fact(Skip = "shows a test that did not run")]
		public void IsSkipped() => Assert.True(false);
	}
}
