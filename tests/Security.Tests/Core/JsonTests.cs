using System.IO;
using SBJSON;
using Xunit;

namespace Security.Tests.Core
{
	public class JsonTests
	{
		[Fact]
		public void DocumentIsReadQueriedAndWrittenBack()
		{
			string Text = "{\"id\":\"id:a4\",\"size\":9007199254740993,\"ratio\":-1.5e2,\"shared\":true,\"gone\":null," +
				"\"tags\":[\"x\",{\"k\":\"v\"},[]],\"name\":\"caf\\u00e9 \\\"q\\\"\\n\"}";
			TElJsonObject O = (TElJsonObject)TElJsonEntity.Read(SBStrUtils.__Global.StrToUTF8(Text));
			Assert.Equal(7, O.Length);
			Assert.Equal("id:a4", O.GetStringValue("id"));
			Assert.Equal(9007199254740993L, O.GetIntegerValue("size"));
			Assert.Equal(-150.0, O.GetDoubleValue("ratio"));
			Assert.True(O.GetBooleanValue("shared"));
			Assert.Equal("none", O.GetStringValue("gone", "none"));
			Assert.Null(O.GetObjectIfExists("missing"));
			TElJsonArray Tags = O.GetArray("tags");
			Assert.Equal(3, Tags.Length);
			Assert.Equal("x", Tags.GetStringValue(0));
			Assert.Equal("v", Tags.GetObjectIfExists(1).GetStringValue("k"));
			Assert.Null(Tags.GetObjectIfExists(2));
			Assert.Equal("caf\u00e9 \"q\"\n", O.GetStringValue("name"));
			Assert.Equal(Text.Replace("-1.5e2", "-1.5e2"), O.Text);

			O.SetIntegerValue("size", 1);
			O.SetObject("child", new TElJsonObject());
			MemoryStream S = new MemoryStream();
			O.Write(S);
			string Out = SBUtils.__Global.StringOfBytes(S.ToArray());
			Assert.Contains("\"size\":1,", Out);
			Assert.EndsWith(",\"child\":{}}", Out);
		}

		[Fact]
		public void MalformedJsonAndWrongKindsAreRefused()
		{
			Assert.Throws<EElJsonError>(() => TElJsonEntity.Read("{\"a\":1,}"));
			Assert.Throws<EElJsonError>(() => TElJsonEntity.Read("[1] 2"));
			Assert.Throws<EElJsonError>(() => TElJsonEntity.Read("\"open"));
			TElJsonObject O = new TElJsonObject();
			O.Text = "{\"a\":\"text\",\"b\":[1]}";
			Assert.Throws<EElJsonError>(() => O.GetBooleanValue("a"));
			Assert.Throws<EElJsonError>(() => O.GetStringValue("b"));
			Assert.Throws<EElJsonError>(() => O.GetObject("a"));
			Assert.Throws<EElJsonError>(() => { O.Text = "[1]"; });
		}
	}
}
