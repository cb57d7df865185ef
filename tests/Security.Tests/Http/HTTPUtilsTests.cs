using System;
using SBHTTPSCommon;
using SBStringList;
using Xunit;

namespace Security.Tests.Http
{
	public class HTTPUtilsTests
	{
		[Fact]
		public void HttpDatesFormatAndParseInTheirThreeForms()
		{
			var d = new DateTime(2024, 3, 5, 7, 8, 9);
			Assert.Equal("Tue, 05 Mar 2024 07:08:09 GMT", TElHTTPUtils.DateTimeToHTTPTime(d));
			Assert.Equal(d, TElHTTPUtils.HTTPTimeToDateTime("Tue, 05 Mar 2024 07:08:09 GMT"));
			Assert.Equal(d, TElHTTPUtils.HTTPTimeToDateTime("Tuesday, 05-Mar-24 07:08:09 GMT"));
			Assert.Equal(d, TElHTTPUtils.HTTPTimeToDateTime("Tue Mar  5 07:08:09 2024"));
			Assert.Throws<EElHTTPSError>(() => TElHTTPUtils.HTTPTimeToDateTime("Tue, 05 Mar 2024 07:08 GMT"));
		}

		[Fact]
		public void HeadersAreReadSetAndMergedCaseInsensitively()
		{
			var h = new TElStringList();
			h.Add("Content-Type: text/plain");
			h.Add("Set-Cookie: a=1");
			h.Add("set-cookie: b=2");
			Assert.Equal("text/plain", TElHTTPUtils.GetHeaderByName(h, "content-type"));
			var all = new TElStringList();
			TElHTTPUtils.GetHeadersByName(h, "Set-Cookie", all);
			Assert.Equal(2, all.Count);
			var target = new TElStringList();
			target.Add("content-type: x");
			TElHTTPUtils.MergeHeaders(h, target);
			Assert.Equal("text/plain", TElHTTPUtils.GetHeaderByName(target, "Content-Type"));
			Assert.Equal(2, target.Count);
		}

		[Fact]
		public void UrlParametersAreSplitAndRemoved()
		{
			var p = new TElStringList();
			TElHTTPUtils.ParseHTTPParameters("?a=1&b=x%20y", p);
			Assert.Equal(2, p.Count);
			Assert.Equal("b=x%20y", p.get_Strings(1));
			Assert.Equal("a=1&b=2", TElHTTPUtils.ExtractURLParams("http://h:8080/p/q?a=1&b=2"));
			Assert.Equal("http://h:8080/p/q", TElHTTPUtils.RemoveURLParams("http://h:8080/p/q?a=1&b=2"));
			Assert.Equal("http://h/a/b", TElHTTPUtils.URLConcat("http://h/a", "/b"));
		}
	}
}
