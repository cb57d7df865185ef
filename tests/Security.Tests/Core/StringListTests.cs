using System.IO;
using SBStringList;
using Xunit;

namespace Security.Tests.Core
{
	public class StringListTests
	{
		[Fact]
		public void SortedListKeepsOrderAndDuplicatesAndFindsTheFirst()
		{
			TElStringList L = new TElStringList();
			L.Add("pear");
			L.Add("Apple");
			L.Add("fig");
			L.Sorted = true;
			Assert.Equal(new[] { "Apple", "fig", "pear" }, new[] { L[0], L[1], L[2] });
			Assert.Equal(1, L.Add("banana"));
			L.AddObject("fig", "second");
			Assert.Equal(5, L.Count);
			int I = -1;
			Assert.True(L.Find("FIG", ref I)); // case-insensitive unless CaseSensitive
			Assert.Equal(2, I);
			Assert.Null(L.get_Objects(2));
			Assert.Equal("second", L.get_Objects(3));
			Assert.False(L.Find("grape", ref I));
			Assert.Equal(4, I); // where it would go
			Assert.Equal(-1, L.IndexOf("grape"));
			L.Delete(0);
			Assert.Equal("banana", L[0]);
		}

		[Fact]
		public void NameValuePairsAreReadAndSet()
		{
			TElStringList L = new TElStringList();
			L.Text = "Host=example.org\r\nPort=21\nEmpty\r\nPath=/a=b";
			Assert.Equal(4, L.Count);
			Assert.Equal("21", L.get_Values("port"));
			Assert.Equal("/a=b", L.get_Values("Path"));
			Assert.Equal("", L.get_Names(2));
			Assert.Equal("Port", L.Name(1));
			L.set_Values("Port", "990");
			L.set_Values("User", "ann");
			L.set_Values("Host", "");
			Assert.Equal("Port=990\r\nEmpty\r\nPath=/a=b\r\nUser=ann\r\n", L.Text);
		}

		[Fact]
		public void TextAndDelimitedTextRoundTrip()
		{
			TElStringList L = new TElStringList();
			L.Add("plain");
			L.Add("with space");
			L.Add("a,b");
			L.Add("say \"hi\"");
			L.Add("");
			string Comma = L.CommaText;
			Assert.Equal("plain,\"with space\",\"a,b\",\"say \"\"hi\"\"\",\"\"", Comma);
			TElStringList Back = new TElStringList();
			Back.CommaText = Comma;
			Assert.Equal(L.Text, Back.Text);

			MemoryStream S = new MemoryStream();
			L.SaveToStream(S);
			S.Position = 0;
			TElStringList Loaded = new TElStringList();
			Loaded.LoadFromStream(S);
			Assert.Equal(5, Loaded.Count);
			Assert.Equal("say \"hi\"", Loaded[3]);
		}

		[Fact]
		public void TokenizerHonoursQuotesAndEmptyTokens()
		{
			TElStringTokenizer T = new TElStringTokenizer();
			T.Delimiters = ",";
			T.SourceString = "a,\"b,c\",,d,";
			Assert.Equal("a|\"b,c\"||d|", string.Join("|", Items(T.GetAll())));
			T.ReturnEmptyTokens = false;
			T.TrimQuotes = true;
			Assert.Equal("a|b,c|d", string.Join("|", Items(T.GetAll())));
			T.Reset();
			string S = null;
			Assert.True(T.GetNext(ref S));
			Assert.True(T.GetRest(ref S));
			Assert.Equal("\"b,c\",,d,", S);
		}

		static string[] Items(TElStringList L)
		{
			string[] R = new string[L.Count];
			for (int i = 0; i < L.Count; i++)
				R[i] = L[i];
			return R;
		}
	}
}
