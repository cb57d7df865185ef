using System;
using TalteNia;
using Xunit;

namespace Security.Tests.Core
{
	public class CharSetTests
	{
		[Fact]
		public void ElementsAreSetClearedComparedAndRangeChecked()
		{
			CharSet A = new CharSet(), B = new CharSet();
			A.Set('a');
			A.Set(65535);
			B.Set('a');
			Assert.True(CharSet.op_In('a', A));
			Assert.False(CharSet.op_In('b', A));
			Assert.True(A * B == B);
			Assert.True(A != B);
			A.Clear(65535);
			Assert.True(A == B);
			Assert.Throws<ArgumentOutOfRangeException>(() => A.Set(65536));
		}

		[Fact]
		public void InclusionOperatorsTellSupersetAndSubset()
		{
			CharSet A = new CharSet(), B = new CharSet();
			A.Set('a');
			A.Set('b');
			B.Set('a');
			Assert.True(A >= B);
			Assert.False(B >= A);
			Assert.True(B <= A);
			Assert.False(A <= B);
		}
	}
}
