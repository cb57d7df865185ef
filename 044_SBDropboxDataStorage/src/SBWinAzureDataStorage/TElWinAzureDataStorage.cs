/*
 * Reads and writes blobs and containers of a cloud storage account over HTTP(S), on top of the
 * generic data storage base class. Each request runs in the same order: PrepareHTTPRequest sets
 * the headers and signs the request, then the client call is made, then FinalizeHTTPRequest runs
 * from a finally block. The request is signed either with a shared-key signature built by
 * CalculateSignature from the request headers and the canonical resource, or with a shared access
 * signature carried in the URL query. Response bodies land in the shared FOutputStream, and the
 * x-ms- response headers land in FAzHeaders. ProcessContainerList and ProcessBlobList turn XML
 * listing responses into list entries and next-page markers. Requests on one instance share the
 * client and these buffers, so each request overwrites the state left by the one before.
 */
using System;
using System.IO;

using SBDataStorage;
using SBSimpleSSL;
using SBConstants;
using SBUtils;
using SBCustomCertStorage;
using SBHashFunction;
using SBHMAC;
using SBHTTPSClient;
using SBHTTPSCommon;
using SBHTTPSConstants;
using SBEncoding;
using SBPEM;
using SBStringList;
using SBStrUtils;
using SBX509;
using SBXMLParser;
using SBXMLUtils;
using SBXMLCore;

namespace SBWinAzureDataStorage {
[System.ComponentModel.ToolboxItem(true)]
[SBTypes.PopulateAsyncMethods(true)]
public partial class TElWinAzureDataStorage : TElCustomDataStorage
{
	protected internal string FAccountName;

	/// <summary>
	/// The shared key as Base64 text. CalculateSignature and SharedAccessSignature decode it into
	/// HMAC key bytes, so it must hold valid Base64 before any request is signed without a shared
	/// access signature.
	/// </summary>
	protected internal string FAccountKey;

	/// <summary>
	/// When set, URLs go to FDevModeHost with the fixed path segment /devstoreaccount1 instead of
	/// the account's own host, and AccountName is not needed to build the host.
	/// </summary>
	protected internal bool FDevMode;

	protected internal bool FUseSSL;

	/// <summary>
	/// Default sink for response bodies. IntPrepareHTTPRequest empties it before each request and
	/// FinalizeHTTPRequest rewinds it, so readers such as GetContainerACL see only the latest
	/// response, from its start.
	/// </summary>
	protected internal MemoryStream FOutputStream;

	protected internal TElHTTPSClient FHTTPClient;

	protected internal bool FUseDelayedPut;

	/// <summary>
	/// Key of the metadata entry, sent as an x-ms-meta- header, that carries the Base64 security
	/// metadata when it is not embedded in the object.
	/// </summary>
	protected internal string FSecMetadataID;

	protected internal string FContentLengthMetadataID;

	/// <summary>
	/// The x-ms- response headers of the most recent request: cleared in IntPrepareHTTPRequest and
	/// filled in FinalizeHTTPRequest.
	/// </summary>
	protected internal TElStringList FAzHeaders;

	protected internal bool FUseCRCCheck;

	protected internal long FDefaultMaxBlobSize;

	protected internal bool FUsePadding;

	protected internal int FCopyTimeout;

	protected internal long FProxyProcessed;

	protected internal long FProxyTotal;

	protected internal TSBDataStorageProgressFunc FProxyCurrProgressFunc;

	/// <summary>
	/// Raised after all request headers are set and before the signature is computed, so any header
	/// a handler adds or changes is part of the signed string.
	/// </summary>
	protected internal TSBWinAzureBeforeRequestSigningEvent FOnBeforeRequestSigning;

	/// <summary>
	/// Applies only to blob names. GetCanonicalizedResourceString builds its path through
	/// GetResourceURL, so the URL and the signed resource always use the same encoding.
	/// </summary>
	protected internal bool FUseURLEncoding;

	protected internal bool FDisposed;

	/// <summary>Host and port of the local emulator that dev mode talks to.</summary>
	protected internal string FDevModeHost = "127.0.0.1:10000";

	protected internal string GetHTTPPrefix()
	{
		string result;
		// Only the scheme is chosen here. GetResourceURL returns the host and path without a
		// scheme, and callers join the two.
		if (FUseSSL)
		{
			result = "https://";
		}
		else
		{
			result = "http://";
		}
		return result;
	}

	/// <summary>
	/// Builds the optional host, the path and the query in one pass. Example, outside dev mode with
	/// the host included, for account "acct", container "c1", blob "b" and query entry "comp=list":
	/// the result is "acct.blob.core.windows.net/c1/b?comp=list". With IncludeHost false only
	/// "/c1/b" is returned, which is the form the canonical resource is built from.
	/// </summary>
	protected internal string GetResourceURL(bool IncludeHost, string AccName, string Container, string BlobName, TElStringList QueryParams, string SharedAccessSignature, bool WithAccName = false)
	{
		int i;
		string paramName;
		string paramValue;
		string tmpStr = "";
		if (IncludeHost)
		{
			if (FDevMode)
			{
				tmpStr = FDevModeHost;
			}
			else
			{
				if (SBStrUtils.__Global.StringIsEmpty(AccName))
				{
					// The account name is required only when a host has to be built outside dev
					// mode.
					throw new EElWinAzureDataStorageError(129030, "AccountName must not be empty");
				}
				tmpStr = AccName + ".blob.core.windows.net";
			}
		}
		if (FDevMode)
		{
			// This segment is added whether or not the host is included, so in dev mode the signed
			// canonical resource contains it too.
			tmpStr += "/devstoreaccount1";
		}
		if (WithAccName && AccName != null && AccName.Length > 0)
		{
			tmpStr = tmpStr + "/" + AccName;
		}
		if (Container != null && Container.Length > 0)
		{
			tmpStr = tmpStr + "/" + Container;
		}
		if (BlobName != null && BlobName.Length > 0)
		{
			// The container name above is inserted as it is. Only the blob name may be encoded.
			if (FUseURLEncoding)
			{
				paramName = SBEncoding.__Global.URLEncode(BlobName);
			}
			else
			{
				paramName = BlobName;
			}
			tmpStr = tmpStr + "/" + paramName;
		}
		if ((QueryParams != null && QueryParams.Count > 0) || (SharedAccessSignature != null && SharedAccessSignature.Length > 0))
		{
			tmpStr += "?";
			if (QueryParams != null)
			{
				for (i = 0; i <= QueryParams.Count - 1; i++)
				{
					// Each entry is split into a name and a value, and only the value is
					// URL-encoded. An entry that cannot be split is appended unchanged.
					if (SBStrUtils.__Global.StringSplitPV(QueryParams.get_Strings(i), out paramName, out paramValue))
					{
						tmpStr = tmpStr + paramName + "=" + SBEncoding.__Global.URLEncode(paramValue);
					}
					else
					{
						tmpStr += QueryParams.get_Strings(i);
					}
					if (i < (QueryParams.Count - 1))
					{
						tmpStr += "&";
					}
				}
			}
			// The shared access signature is a ready-made query string and is joined with "&".
			if (SharedAccessSignature != null && SharedAccessSignature.Length > 0)
			{
				tmpStr = tmpStr + "&" + SharedAccessSignature;
			}
		}
		return tmpStr;
	}

	/// <summary>
	/// Builds the canonicalized resource: "/" plus the account and the path, then one line per
	/// query parameter as "name:value". Example: account "acct", container "c1", blob "b" and
	/// parameters "restype=container" and "comp=list" give
	/// "/acct/c1/b\ncomp:list\nrestype:container".
	/// </summary>
	protected internal string GetCanonicalizedResourceString(string AccName, string Container, string BlobName, TElStringList QueryParams)
	{
		TElWinAzureDataStorage self = this;
		string res = self.GetResourceURL(false, AccName, Container, BlobName, null, "", false);
		// With no container and no blob the path is empty, so the result becomes "/acct/".
		if (res == "")
		{
			res = "/" + AccName + "/";
		}
		else
		{
			res = "/" + AccName + res;
		}
		if (QueryParams != null && QueryParams.Count > 0)
		{
			TElStringList tmpStrList = new TElStringList();
			try
			{
				int i;
				string str;
				string paramName;
				string paramValue;
				int p;
				for (i = 0; i <= QueryParams.Count - 1; i++)
				{
					if (!SBStrUtils.__Global.StringSplitPV(QueryParams.get_Strings(i), out paramName, out paramValue))
					{
						// Entries that cannot be split into a name and a value are left out of the
						// signed string.
						continue;
					}
					paramName = SBStrUtils.__Global.StringTrim(paramName);
					paramValue = SBStrUtils.__Global.StringTrimStart(paramValue);
					// The original index is added as four hex digits in brackets. This makes
					// entries with the same name sort next to each other while keeping their
					// original order among themselves; for example "comp=list" at index 0 becomes
					// "comp[0000]=list".
					str = paramName + "[" + SBUtils.__Global.IntToHex(i, 4) + "]=" + paramValue;
					tmpStrList.Add(str);
				}
				tmpStrList.Sort();
				string lastParamName = "";
				string lastParamValue = "";
				for (i = 0; i <= tmpStrList.Count - 1; i++)
				{
					if (!SBStrUtils.__Global.StringSplitPV(tmpStrList.get_Strings(i), out paramName, out paramValue))
					{
						continue;
					}
					// The bracketed index is cut off again before names are compared.
					p = SBStrUtils.__Global.StringIndexOf(paramName, '[');
					paramName = SBStrUtils.__Global.StringSubstring(paramName, 0, p - 0);
					// Repeated names are folded into one line with their values joined by commas.
					// For example, "a=1" followed by "a=2" gives "a:1,2".
					if (paramName == lastParamName)
					{
						lastParamValue = lastParamValue + "," + paramValue;
					}
					else
					{
						if (lastParamValue != null && lastParamValue.Length > 0)
						{
							res = res + "\n" + lastParamValue;
						}
						lastParamValue = paramName + ":" + paramValue;
						lastParamName = paramName;
					}
				}
				// Emits the last group, which the loop itself never flushes.
				if (lastParamValue != null && lastParamValue.Length > 0)
				{
					res = res + "\n" + lastParamValue;
				}
			}
			finally
			{
				object tmp = tmpStrList;
				SBUtils.__Global.FreeAndNil(ref tmp);
				tmpStrList = (TElStringList)tmp;
			}
		}
		return res;
	}

	/// <summary>
	/// Returns the x-ms- headers of the pending request in sorted order, each written as
	/// "name:value\n". For example, "x-ms-version: 2015-04-05" becomes the line
	/// "x-ms-version:2015-04-05\n". Repeated names are merged with commas, as in the resource
	/// string.
	/// </summary>
	protected internal string GetCanonicalizedHeadersString()
	{
		TElWinAzureDataStorage self = this;
		string result = "";
		TElStringList tmpStrList = new TElStringList();
		try
		{
			int i;
			string paramName;
			string paramValue;
			string s;
			string header;
			int p;
			for (i = 0; i <= FHTTPClient.RequestParameters.CustomHeaders.Count - 1; i++)
			{
				header = FHTTPClient.RequestParameters.CustomHeaders.get_Strings(i);
				// Splits on the colon. Header lines without a colon are skipped.
				if (!SBStrUtils.__Global.StringSplitPV(header, out paramName, out paramValue, ':'))
				{
					continue;
				}
				paramName = SBStrUtils.__Global.StringTrim(paramName);
				paramValue = SBStrUtils.__Global.StringTrimStart(paramValue);
				// Only names containing x-ms- are taken here. Content-Type, Range and the other
				// standard headers are signed in their own fixed fields by CalculateSignature.
				if (SBStrUtils.__Global.StringIndexOf(paramName, "x-ms-") >= 0)
				{
					// Uses the same index-suffix trick as the resource string, so duplicates sort
					// together in their original order. The value is folded by NormalizeHeader.
					s = paramName + "[" + SBUtils.__Global.IntToHex(i, 4) + "]:" + self.NormalizeHeader(paramValue);
					tmpStrList.Add(s);
				}
			}
			tmpStrList.Sort();
			string lastHeaderName = "";
			string lastHeaderValue = "";
			for (i = 0; i <= tmpStrList.Count - 1; i++)
			{
				if (!SBStrUtils.__Global.StringSplitPV(tmpStrList.get_Strings(i), out paramName, out paramValue, ':'))
				{
					continue;
				}
				p = SBStrUtils.__Global.StringIndexOf(paramName, '[');
				paramName = SBStrUtils.__Global.StringSubstring(paramName, 0, p - 0);
				if (paramName == lastHeaderName)
				{
					lastHeaderValue = lastHeaderValue + "," + paramValue;
				}
				else
				{
					if (lastHeaderValue != null && lastHeaderValue.Length > 0)
					{
						result = result + lastHeaderValue + "\n";
					}
					lastHeaderValue = paramName + ":" + paramValue;
					lastHeaderName = paramName;
				}
			}
			// Unlike the resource lines, every header line ends with LF, so in the signed string
			// the resource part follows directly after the last header.
			if (lastHeaderValue != null && lastHeaderValue.Length > 0)
			{
				result = result + lastHeaderValue + "\n";
			}
		}
		finally
		{
			object tmp = tmpStrList;
			SBUtils.__Global.FreeAndNil(ref tmp);
			tmpStrList = (TElStringList)tmp;
		}
		return result;
	}

	/// <summary>
	/// Every request path goes through here, so the licence check runs before each request, ahead
	/// of any header preparation.
	/// </summary>
	protected internal void PrepareHTTPRequest(string Verb, string AccName, string Container, string BlobName, TElStringList QueryParams, string ContentType, string ContentMD5, long ContentLength, TElStringList Headers, string SharedAccessSignature, string Version, Stream OutputStream)
	{
		TElWinAzureDataStorage self = this;
		SBUtils.__Global.CheckLicenseKey(5);
		if (!SBUtils.__Global.SwSPackageIncluded(20))
		{
			throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
		}
		IntPrepareHTTPRequest(Verb, AccName, Container, BlobName, QueryParams, ContentType, ContentMD5, ContentLength, Headers, SharedAccessSignature, Version, OutputStream);
	}

	/// <summary>What PrepareHTTPRequest does once the licence check has passed.</summary>
	internal void IntPrepareHTTPRequest(string Verb, string AccName, string Container, string BlobName, TElStringList QueryParams, string ContentType, string ContentMD5, long ContentLength, TElStringList Headers, string SharedAccessSignature, string Version, Stream OutputStream)
	{
		TElWinAzureDataStorage self = this;
		// The client is set through the HTTPClient property, and every request needs it.
		if (FHTTPClient == null)
		{
			throw new EElWinAzureDataStorageError(129039, "HTTP client not found");
		}
		// Connection settings are written again on every call, so changes made to the shared
		// client elsewhere do not carry into a request.
		FHTTPClient.KeepAlivePolicy = TSBHTTPKeepAlivePolicy.kapPreferKeepAlive;
		FHTTPClient.MaxRedirections = 3;
		FHTTPClient.HTTPVersion = TSBHTTPVersion.hvHTTP11;
		FAzHeaders.Clear();
		// The date is taken once. The x-ms-date header below is formatted from this same value, so
		// both carry the same moment.
		FHTTPClient.RequestParameters.Date = SBUtils.__Global.UTCNow();
		FHTTPClient.RequestParameters.ContentType = ContentType;
		// The custom headers are rebuilt from scratch. This keeps headers from an earlier request
		// out of this request and out of its signature.
		FHTTPClient.RequestParameters.CustomHeaders.Clear();
		int i;
		if (Headers != null)
		{
			for (i = 0; i <= Headers.Count - 1; i++)
			{
				FHTTPClient.RequestParameters.CustomHeaders.Add(Headers.get_Strings(i));
			}
		}
		FHTTPClient.RequestParameters.CustomHeaders.Add("x-ms-date: " + TElHTTPUtils.DateTimeToHTTPTime(FHTTPClient.RequestParameters.Date));
		string VersionUse;
		// An empty version becomes "2015-04-05". The version chosen also decides how
		// CalculateSignature treats a zero content length.
		if (Version == null || Version.Length == 0)
		{
			VersionUse = "2015-04-05";
		}
		else
		{
			VersionUse = Version;
		}
		FHTTPClient.RequestParameters.CustomHeaders.Add("x-ms-version: " + VersionUse);
		// The content length is set only for PUT and POST, matching the verbs whose length
		// CalculateSignature signs.
		if (SBUtils.__Global.CompareStr(Verb, "PUT") == 0 || SBUtils.__Global.CompareStr(Verb, "POST") == 0)
		{
			FHTTPClient.RequestParameters.ContentLength = ContentLength;
		}
		if (FOnBeforeRequestSigning != null)
		{
			FOnBeforeRequestSigning(self, FHTTPClient);
		}
		// Without a shared access signature the header has the form "SharedKey acct:<Base64
		// signature>". With one, Authorization is cleared, and the signature travels in the URL
		// query that GetResourceURL builds.
		if (SharedAccessSignature == null || SharedAccessSignature.Length == 0)
		{
			string signature = self.CalculateSignature(Verb, AccName, Container, BlobName, QueryParams, ContentMD5, VersionUse);
			string auth = "SharedKey " + AccName + ":" + signature;
			FHTTPClient.RequestParameters.Authorization = auth;
		}
		else
		{
			FHTTPClient.RequestParameters.Authorization = "";
		}
		// The default buffer is emptied even when the caller supplies its own stream, so stale
		// bytes from an earlier response never remain in it.
		FOutputStream.SetLength(0);
		if (OutputStream == null)
		{
			FHTTPClient.OutputStream = FOutputStream;
		}
		else
		{
			FHTTPClient.OutputStream = OutputStream;
		}
	}

	protected internal void FinalizeHTTPRequest()
	{
		// Rewinds the buffer so that parsers and readers start at the first byte of this response.
		FOutputStream.Position = 0;
		int I;
		for (I = 0; I <= FHTTPClient.ResponseHeaders.Count - 1; I++)
		{
			// Only x-ms- response headers are kept in FAzHeaders; all other response headers are
			// ignored there.
			if (SBStrUtils.__Global.StringStartsWith(FHTTPClient.ResponseHeaders.get_Strings(I), "x-ms-"))
			{
				FAzHeaders.Add(FHTTPClient.ResponseHeaders.get_Strings(I));
			}
		}
		try
		{
			// Exceptions from closing go to DefaultExceptionHandler and are rethrown only when it
			// returns true. Otherwise they are dropped, and the caller still gets the status code
			// of the request.
			FHTTPClient.Close(true);
		}
		catch (Exception E)
		{
			if (SBUtils.__Global.DefaultExceptionHandler(E))
			{
				throw;
			}
		}
	}

	/// <summary>
	/// Signs the pending request. The fields of the string to sign are fed one after another, each
	/// ended by LF, straight into a keyed hash, and the digest is returned as Base64. All values
	/// are read from FHTTPClient.RequestParameters, so this must run only after
	/// IntPrepareHTTPRequest has set the headers.
	/// </summary>
	protected internal string CalculateSignature(string Verb, string AccName, string Container, string BlobName, TElStringList QueryParams, string ContentMD5, string Version)
	{
		TElWinAzureDataStorage self = this;
		TElHashFunction hash;
		TElHMACKeyMaterial key = new TElHMACKeyMaterial(null);
		string result;
		try
		{
			// The HMAC key is the Base64-decoded account key.
			key.Key = SBUtils.__Global.BytesOfString(SBEncoding.__Global.Base64DecodeString(FAccountKey));
			hash = new TElHashFunction(29443, key);
			try
			{
				byte[] keyBlb;
				keyBlb = SBUtils.__Global.BytesOfString(Verb);
				hash.Update(keyBlb);
				SBUtils.__Global.ReleaseArray(ref keyBlb);
				hash.Update(SBConstants.__Global.LFByteArray);
				// These values come from the custom headers. When a header was not sent, its field
				// stays empty, but its LF is still written.
				self.UpdateHashWithHeaderValue("content-encoding", hash);
				self.UpdateHashWithHeaderValue("content-language", hash);
				if (SBUtils.__Global.CompareStr(Verb, "PUT") == 0 || SBUtils.__Global.CompareStr(Verb, "POST") == 0)
				{
					int ver;
					try
					{
						// The year is taken from the first four characters of the version. For
						// example, "2015-04-05" gives 2015; text that does not parse, or a
						// failure, also gives 2015.
						ver = SBStrUtils.__Global.StrToIntDef(SBStrUtils.__Global.StringSubstring(Version, 0, 4), 2015);
					}
					catch (Exception)
					{
						ver = 2015;
					}
					// For PUT and POST with version 2014 or earlier, the length is always written,
					// even as "0". From 2015 on, a zero length leaves the field empty. For any
					// other verb the field is always empty.
					if (ver <= 2014 || FHTTPClient.RequestParameters.ContentLength > 0)
					{
						keyBlb = SBUtils.__Global.BytesOfString(SBStrUtils.__Global.IntToStr(FHTTPClient.RequestParameters.ContentLength));
						hash.Update(keyBlb);
						SBUtils.__Global.ReleaseArray(ref keyBlb);
					}
				}
				hash.Update(SBConstants.__Global.LFByteArray);
				self.UpdateHashWithHeaderValue("content-md5", hash);
				// Content-Type is read from RequestParameters rather than from the custom headers,
				// so a caller's ContentType argument is what gets signed.
				keyBlb = SBStrUtils.__Global.StrToUTF8(FHTTPClient.RequestParameters.ContentType);
				hash.Update(keyBlb);
				SBUtils.__Global.ReleaseArray(ref keyBlb);
				hash.Update(SBConstants.__Global.LFByteArray);
				// The second LF closes an empty field after Content-Type. The request time is
				// signed through x-ms-date among the canonical headers instead.
				hash.Update(SBConstants.__Global.LFByteArray);
				self.UpdateHashWithHeaderValue("if-modified-since", hash);
				self.UpdateHashWithHeaderValue("if-match", hash);
				self.UpdateHashWithHeaderValue("if-none-match", hash);
				self.UpdateHashWithHeaderValue("if-unmodified-since", hash);
				self.UpdateHashWithHeaderValue("range", hash);
				// The canonical headers end with LF. The canonical resource comes last and has no
				// trailing LF.
				keyBlb = SBStrUtils.__Global.StrToUTF8(self.GetCanonicalizedHeadersString());
				hash.Update(keyBlb);
				SBUtils.__Global.ReleaseArray(ref keyBlb);
				keyBlb = SBStrUtils.__Global.StrToUTF8(self.GetCanonicalizedResourceString(AccName, Container, BlobName, QueryParams));
				hash.Update(keyBlb);
				SBUtils.__Global.ReleaseArray(ref keyBlb);
				byte[] sig = hash.Finish();
				result = SBEncoding.__Global.Base64EncodeArray(sig, false);
			}
			finally
			{
				object tmp = hash;
				SBUtils.__Global.FreeAndNil(ref tmp);
				hash = (TElHashFunction)tmp;
			}
		}
		finally
		{
			object tmp = key;
			SBUtils.__Global.FreeAndNil(ref tmp);
			key = (TElHMACKeyMaterial)tmp;
		}
		return result;
	}

	/// <summary>
	/// Accepts 3 to 63 characters made of lowercase letters, digits and single hyphens, starting
	/// with a letter or digit and not ending with a hyphen. For example, "my-box" passes, while
	/// "my--box", "-box", "box-" and "Box" all throw.
	/// </summary>
	protected internal void ValidateContainerName(string Name)
	{
		TElWinAzureDataStorage self = this;
		string s = Name;
		int len;
		if (Name != null)
		{
			len = s.Length;
		}
		else
		{
			len = 0;
		}
		int I;
		// A null name counts as length 0 and is rejected here, before any character is indexed.
		if (len < 3 || len > 63)
		{
			throw new EElWinAzureDataStorageError(129040, "Invalid container name");
		}
		char[] LowerAlnum = "abcdefghijklmnopqrstuvwxyz0123456789".ToCharArray(), Hyphen = new char[] { '-' };
		// The first character must be in LowerAlnum, the last must not be a hyphen, and every other
		// character must be in LowerAlnum or a hyphen.
		if (!self.CharInSet(Name[0], LowerAlnum))
		{
			throw new EElWinAzureDataStorageError(129040, "Invalid container name");
		}
		if (self.CharInSet(Name[len - 1], Hyphen))
		{
			throw new EElWinAzureDataStorageError(129040, "Invalid container name");
		}
		for (I = 1; I <= len - 1; I++)
		{
			if (!self.CharInSet(Name[I], LowerAlnum) && !self.CharInSet(Name[I], Hyphen))
			{
				throw new EElWinAzureDataStorageError(129040, "Invalid container name");
			}
		}
		// No two adjacent characters may both be hyphens.
		for (I = 1; I <= len - 1 - 1; I++)
		{
			if (self.CharInSet(Name[I], Hyphen) && self.CharInSet(Name[I + 1], Hyphen))
			{
				throw new EElWinAzureDataStorageError(129040, "Invalid container name");
			}
		}
	}

	/// <summary>
	/// Accepts names of 1 to 1024 characters; a null or empty name throws.
	/// </summary>
	protected internal void ValidateObjectName(string Name)
	{
		string s = Name;
		int len;
		if (Name != null)
		{
			len = s.Length;
		}
		else
		{
			len = 0;
		}
		string p = Name;
		int l;
		if (Name != null)
		{
			l = p.Length;
		}
		else
		{
			l = 0;
		}
		if (len < 1 || l > 1024)
		{
			throw new EElWinAzureDataStorageError(129040, "Invalid blob name");
		}
	}

	/// <summary>
	/// Parses one page of a container listing from Stream. Each Container child becomes one list
	/// entry with its name, URL, last-modified time and ETag. It returns how many entries were
	/// added and the marker for the next page.
	/// </summary>
	protected internal void ProcessContainerList(Stream Stream, TElWinAzureDataStorageContainerList List, ref string NextMarker, ref int ContainersReturned)
	{
		string Name = null;
		string Url = null;
		string LastMod = null;
		string Tag = null;
		// The output values are reset first, so a failed parse never leaves results from an
		// earlier page in them.
		ContainersReturned = 0;
		NextMarker = "";
		TElXMLDOMDocument doc = new TElXMLDOMDocument();
		TElStringList MetaList = new TElStringList();
		try
		{
			doc.LoadFromStream(Stream, false, 4, "utf-8", false);
			// Any root element other than EnumerationResults is treated as an unexpected response.
			if (SBUtils.__Global.CompareStr(doc.DocumentElement.LocalName, "EnumerationResults") != 0)
			{
				throw new EElWinAzureDataStorageError(129035, "Unexpected message");
			}
			TElXMLDOMNode baseN = doc.DocumentElement.FindNode("Containers");
			if (baseN != null)
			{
				TElXMLDOMNodeList list = baseN.ChildNodes;
				if (list != null)
				{
					int i;
					for (i = 0; i <= list.Length - 1; i++)
					{
						baseN = list.get_Item(i);
						// Child nodes other than Container are ignored and are not counted.
						if (SBUtils.__Global.CompareStr(baseN.NodeName, "Container") == 0)
						{
							TElXMLDOMNode aux;
							aux = baseN.FindNode("Name");
							Name = __Global.GetNodeText(aux);
							aux = baseN.FindNode("Url");
							Url = __Global.GetNodeText(aux);
							aux = baseN.FindNode("Properties");
							if (aux != null)
							{
								TElXMLDOMNode subAux = aux.FindNode("Last-Modified");
								LastMod = __Global.GetNodeText(subAux);
								subAux = aux.FindNode("Etag");
								Tag = __Global.GetNodeText(subAux);
							}
							aux = baseN.FindNode("Metadata");
							// Last-Modified arrives in HTTP date format and is converted to a
							// DateTime here.
							List.AddContainer(Name, Url, TElHTTPUtils.HTTPTimeToDateTime(LastMod), Tag, MetaList);
							ContainersReturned = ContainersReturned + 1;
						}
					}
				}
			}
			baseN = doc.DocumentElement.FindNode("NextMarker");
			NextMarker = __Global.GetNodeText(baseN);
		}
		finally
		{
			object tmp = doc;
			SBUtils.__Global.FreeAndNil(ref tmp);
			doc = (TElXMLDOMDocument)tmp;
			tmp = MetaList;
			SBUtils.__Global.FreeAndNil(ref tmp);
			MetaList = (TElStringList)tmp;
		}
	}

	/// <summary>
	/// Parses one page of a blob listing. Each Blob child becomes a storage object in List, and
	/// BlobPrefix names go to PrefixList when one is given. KeysReturned counts the child nodes
	/// seen, and NextMarker is set from the response.
	/// </summary>
	protected internal void ProcessBlobList(string ContainerName, Stream Stream, TElDataStorageObjectList List, TElStringList PrefixList, ref string NextMarker, ref int KeysReturned)
	{
		string Name = null;
		string Url = null;
		string LastMod = null;
		string Tag = null;
		string ContType = null;
		string ContEncoding = null;
		string ContLanguage = null;
		string ContMD5 = null;
		KeysReturned = 0;
		TElXMLDOMDocument doc = new TElXMLDOMDocument();
		TElStringList MetaList = new TElStringList();
		try
		{
			doc.LoadFromStream(Stream, false, 4, "utf-8", false);
			if (SBUtils.__Global.CompareStr(doc.DocumentElement.LocalName, "EnumerationResults") != 0)
			{
				throw new EElWinAzureDataStorageError(129035, "Unexpected message");
			}
			TElXMLDOMNode baseN = doc.DocumentElement.FindNode("Blobs");
			if (baseN != null)
			{
				TElXMLDOMNodeList list = baseN.ChildNodes;
				if (list != null)
				{
					long Size = 0;
					long SeqNum = 0;
					bool Locked = false;
					int i;
					for (i = 0; i <= list.Length - 1; i++)
					{
						baseN = list.get_Item(i);
						if (SBUtils.__Global.CompareStr(baseN.NodeName, "Blob") == 0)
						{
							TElXMLDOMNode aux;
							aux = baseN.FindNode("Name");
							Name = __Global.GetNodeText(aux);
							aux = baseN.FindNode("Url");
							Url = __Global.GetNodeText(aux);
							aux = baseN.FindNode("Properties");
							// Per-blob defaults: a size of -1 means unknown, no sequence number,
							// and not locked.
							Size = -1;
							SeqNum = 0;
							Locked = false;
							if (aux != null)
							{
								TElXMLDOMNode subAux = aux.FindNode("Last-Modified");
								LastMod = __Global.GetNodeText(subAux);
								subAux = aux.FindNode("Etag");
								Tag = __Global.GetNodeText(subAux);
								subAux = aux.FindNode("Content-Length");
								// A missing or non-numeric Content-Length gives -1.
								Size = SBStrUtils.__Global.StrToInt64Def(__Global.GetNodeText(subAux), -1);
								subAux = aux.FindNode("Content-Type");
								ContType = __Global.GetNodeText(subAux);
								subAux = aux.FindNode("Content-Encoding");
								ContEncoding = __Global.GetNodeText(subAux);
								subAux = aux.FindNode("Content-Language");
								ContLanguage = __Global.GetNodeText(subAux);
								subAux = aux.FindNode("Content-MD5");
								ContMD5 = __Global.GetNodeText(subAux);
								subAux = aux.FindNode("x-ms-blob-sequence-number");
								// The sequence number is -1 when its text is not an integer, and 0
								// when the blob has no Properties node.
								SeqNum = SBStrUtils.__Global.StrToIntDef(__Global.GetNodeText(subAux), -1);
								subAux = aux.FindNode("LeaseStatus");
								// Locked is true only when LeaseStatus reads exactly "locked".
								Locked = SBUtils.__Global.CompareStr(__Global.GetNodeText(subAux), "locked") == 0;
							}
							aux = baseN.FindNode("Metadata");
							// The list is cleared for every blob so that metadata never carries
							// over from the previous one.
							MetaList.Clear();
							if (aux != null)
							{
								TElXMLDOMNodeList auxList = aux.ChildNodes;
								if (auxList != null)
								{
									int j;
									for (j = 0; j <= auxList.Length - 1; j++)
									{
										TElXMLDOMNode subAux = auxList.get_Item(j);
										
										string s1 = subAux.NodeName;
										
										string s2 = __Global.GetNodeText(subAux);
										
										// Each metadata child becomes an entry of the form
										// "name=value", with the element name as the key.
										MetaList.Add(s1 + "=" + s2);
									}
								}
							}
							TElWinAzureDataStorageObject DSObj;
							// The object's fields are set directly and the object is then added to
							// the caller's list.
							DSObj = new TElWinAzureDataStorageObject(this, ContainerName, Name);
							DSObj.FLastModified = TElHTTPUtils.HTTPTimeToDateTime(LastMod);
							DSObj.FETag = Tag;
							DSObj.FSize = Size;
							DSObj.FLocked = Locked;
							DSObj.FContentType = ContType;
							DSObj.FContentEncoding = ContEncoding;
							DSObj.FContentLanguage = ContLanguage;
							DSObj.FContentMD5 = ContMD5;
							DSObj.FSequenceNumber = SeqNum;
							DSObj.FMetadata.Assign(MetaList);
							DSObj.FName = Name;
							DSObj.AddToList(List);
						}
						else if (SBUtils.__Global.CompareStr(baseN.NodeName, "BlobPrefix") == 0 && PrefixList != null)
						{
							TElXMLDOMNode auxNode = baseN.FindNode("Name");
							
							string auxStr = __Global.GetNodeText(auxNode);
							if (auxStr != null && auxStr.Length > 0)
							{
								PrefixList.Add(auxStr);
							}
						}
						// Every child node is counted: blobs, prefixes, and nodes of any other
						// name.
						KeysReturned = KeysReturned + 1;
					}
				}
			}
			// NextMarker is empty when the response has no NextMarker node.
			NextMarker = "";
			baseN = doc.DocumentElement.FindNode("NextMarker");
			if (baseN != null)
			{
				NextMarker = __Global.GetNodeText(baseN);
			}
		}
		finally
		{
			object tmp = doc;
			SBUtils.__Global.FreeAndNil(ref tmp);
			doc = (TElXMLDOMDocument)tmp;
			tmp = MetaList;
			SBUtils.__Global.FreeAndNil(ref tmp);
			MetaList = (TElStringList)tmp;
		}
	}

	protected internal override bool DSIsFeatureSupported(TSBDSDataStorageFeature Feat)
	{
		bool result;
		// Exactly the eight features listed here report true; every other feature reports false.
		switch (Feat)
		{
			case TSBDSDataStorageFeature.dsfObjectRead:
			case TSBDSDataStorageFeature.dsfObjectWrite:
			case TSBDSDataStorageFeature.dsfBlockRead:
			case TSBDSDataStorageFeature.dsfBlockWrite:
			case TSBDSDataStorageFeature.dsfMetadataGet:
			case TSBDSDataStorageFeature.dsfMetadataSet:
			case TSBDSDataStorageFeature.dsfCopy:
			case TSBDSDataStorageFeature.dsfDelete:
				result = true;
				break;
			default:
				result = false;
				break;
		}
		return result;
	}

	protected internal override void DSRawWriteBlock(Stream Stream, long Count, long Offset, byte[] SecMetadata, bool OverwriteMetadata, ref long Written, TElCustomDataStorageObject Obj, object Data, TSBDataStorageProgressFunc ProgressFunc)
	{
		// Always throws. Objects are written whole, by DSRawWriteObject.
		throw new EElWinAzureDataStorageError(129026, "Unsupported operation");
	}

	/// <summary>
	/// Uploads the whole object (Count 0: the rest of the stream) as one block blob: content properties from the write params, the
	/// custom metadata and (outside embedded mode) the security metadata as x-ms-meta- headers.
	/// </summary>
	protected internal override void DSRawWriteObject(Stream Stream, long Count, byte[] SecMetadata, TElCustomDataStorageObject Obj, object Data, TSBDataStorageProgressFunc ProgressFunc)
	{
		// The write params are optional. Without them, the names come from Obj, no shared access
		// signature is used, and no content properties are sent.
		TElWinAzureObjectWriteParams P = Data as TElWinAzureObjectWriteParams;
		string ContainerName = P != null ? P.ContainerName : ((TElWinAzureDataStorageObject)Obj).ContainerName;
		string Name = P != null ? P.Name : ((TElWinAzureDataStorageObject)Obj).Name;
		string SharedAccessSignature = P != null ? P.SharedAccessSignature : "";
		// A Count of zero or less means the rest of the stream from its current position.
		if (Count <= 0)
			Count = Stream.Length - Stream.Position;
		// The whole body is held in memory before it is sent.
		byte[] Body = new byte[Count];
		int Read = 0, N;
		// Stream.Read may return fewer bytes than asked for, so the loop repeats. It stops early
		// at the end of the stream, in which case Read can end up below Count.
		while (Read < Count && (N = Stream.Read(Body, Read, (int)Count - Read)) > 0)
			Read += N;
		TElStringList Headers = new TElStringList();
		// Every upload is sent as a block blob.
		Headers.Add("x-ms-blob-type: BlockBlob");
		if (P != null)
		{
			// Content properties travel as custom headers, so UpdateHashWithHeaderValue finds them
			// and signs them.
			if (!string.IsNullOrEmpty(P.ContentEncoding)) Headers.Add("Content-Encoding: " + P.ContentEncoding);
			if (!string.IsNullOrEmpty(P.ContentLanguage)) Headers.Add("Content-Language: " + P.ContentLanguage);
			if (!string.IsNullOrEmpty(P.ContentMD5)) Headers.Add("Content-MD5: " + P.ContentMD5);
			if (!string.IsNullOrEmpty(P.LeaseID)) Headers.Add("x-ms-lease-id: " + P.LeaseID);
			for (int i = 0; P.Metadata != null && i <= P.Metadata.Count - 1; i++)
			{
				string K, V;
				// For example, the metadata entry "owner=ops" becomes the header "x-ms-meta-owner:
				// ops". Entries that cannot be split are skipped.
				if (SBStrUtils.__Global.StringSplitPV(P.Metadata.get_Strings(i), out K, out V))
					Headers.Add("x-ms-meta-" + K + ": " + V);
			}
			for (int i = 0; P.Headers != null && i <= P.Headers.Count - 1; i++)
				Headers.Add(P.Headers.get_Strings(i));
		}
		// In embedded mode the security metadata is not sent as a header.
		if (!FEmbeddedMetadataMode && SecMetadata != null && SecMetadata.Length > 0)
			Headers.Add("x-ms-meta-" + FSecMetadataID + ": " + SBEncoding.__Global.Base64EncodeArray(SecMetadata, false));
		PrepareHTTPRequest("PUT", FAccountName, ContainerName, Name, null, P != null ? P.ContentType : "", P != null ? P.ContentMD5 : "", Count, Headers, SharedAccessSignature, "", null);
		int Code;
		try
		{
			// Only the Read bytes are uploaded. FinalizeHTTPRequest runs even when Put throws.
			Code = FHTTPClient.Put(GetHTTPPrefix() + GetResourceURL(true, FAccountName, ContainerName, Name, null, SharedAccessSignature, false), Body, 0, Read);
		}
		finally
		{
			FinalizeHTTPRequest();
		}
		// Only 201 counts as success; any other code throws with the server's reason phrase.
		if (Code != 201)
			throw new EElWinAzureDataStorageError(129029, Code, "HTTP request failed with code {0}, message is {1}", Code, FHTTPClient.ServerReasonPhrase);
		bool Cancel = false;
		// Progress is reported once, after the upload has succeeded, with the byte count equal to
		// the total.
		if (ProgressFunc != null)
			ProgressFunc(TSBDataStorageOperation.dsoWrite, Read, Read, Data, ref Cancel);
	}

	/// <summary>Sends one request whose answer is read from the response headers or FOutputStream.</summary>
	protected internal int ContainerRequest(string Verb, string ContainerName, string Name, TElStringList QueryParams, string SharedAccessSignature, TElStringList Headers, byte[] Body)
	{
		// The signed content length is the body length, or 0 when there is no body.
		PrepareHTTPRequest(Verb, FAccountName, ContainerName, Name, QueryParams, "", "", Body != null ? Body.Length : 0, Headers, SharedAccessSignature, "", null);
		string URL = GetHTTPPrefix() + GetResourceURL(true, FAccountName, ContainerName, Name, QueryParams, SharedAccessSignature, false);
		try
		{
			// The verb picks the client call. Any verb other than PUT, HEAD and DELETE is sent as
			// GET, and a PUT without a body sends an empty array.
			if (Verb == "PUT")
				return FHTTPClient.Put(URL, Body ?? new byte[0]);
			if (Verb == "HEAD")
				return FHTTPClient.Head(URL);
			if (Verb == "DELETE")
				return FHTTPClient.Delete(URL);
			return FHTTPClient.Get(URL);
		}
		finally
		{
			FinalizeHTTPRequest();
		}
	}

	protected internal void CheckCode(int Code, int Expected)
	{
		// Throws with the actual code and the server's reason phrase whenever the code differs
		// from the single expected value.
		if (Code != Expected)
			throw new EElWinAzureDataStorageError(129029, Code, "HTTP request failed with code {0}, message is {1}", Code, FHTTPClient.ServerReasonPhrase);
	}

	/// <summary>
	/// Example: ContainerQuery("acl") gives "restype=container" and "comp=acl". These become
	/// "?restype=container&amp;comp=acl" in the URL and the lines "comp:acl" and
	/// "restype:container" in the signed resource.
	/// </summary>
	protected internal static TElStringList ContainerQuery(string Comp)
	{
		TElStringList L = new TElStringList();
		L.Add("restype=container");
		if (Comp != null)
			L.Add("comp=" + Comp);
		return L;
	}

	public void CreateContainer(string ContainerName)
	{
		// The name is checked locally, so an invalid name throws before any request is sent.
		ValidateContainerName(ContainerName);
		CheckCode(ContainerRequest("PUT", ContainerName, "", ContainerQuery(null), "", null, null), 201);
	}

	public void DeleteContainer(string ContainerName)
	{
		DeleteContainer(ContainerName, "");
	}

	public void DeleteContainer(string ContainerName, string SharedAccessSignature)
	{
		CheckCode(ContainerRequest("DELETE", ContainerName, "", ContainerQuery(null), SharedAccessSignature, null, null), 202);
	}

	public bool ContainerExists(string ContainerName)
	{
		return ContainerExists(ContainerName, "");
	}

	public bool ContainerExists(string ContainerName, string SharedAccessSignature)
	{
		// 404 means the container does not exist and 200 means it does. Any other code throws.
		int Code = ContainerRequest("HEAD", ContainerName, "", ContainerQuery(null), SharedAccessSignature, null, null);
		if (Code == 404)
			return false;
		CheckCode(Code, 200);
		return true;
	}

	/// <summary>Names of the account's containers.</summary>
	public void ListContainers(TElStringList Names, TElStringList Headers)
	{
		// Starts from an empty marker. The names found are appended to Names, and entries already
		// in Names stay.
		TElWinAzureDataStorageContainerList List = new TElWinAzureDataStorageContainerList(this);
		string Marker = "";
		InternalListContainers("", "", List, Headers, -1, true, ref Marker);
		for (int i = 0; i <= List.Count - 1; i++)
			Names.Add(List.get_Containers(i).FName);
	}

	public TSBWinAzureContainerAccessLevel GetContainerACL(string ContainerName, TElWinAzureAccessPolicy Policy)
	{
		return GetContainerACL(ContainerName, "", Policy);
	}

	/// <summary>Reads the container's public access level and, into Policy, its stored access policies.</summary>
	public TSBWinAzureContainerAccessLevel GetContainerACL(string ContainerName, string SharedAccessSignature, TElWinAzureAccessPolicy Policy)
	{
		// The status is checked before the body is read, so a failed request never loads policies.
		CheckCode(ContainerRequest("GET", ContainerName, "", ContainerQuery("acl"), SharedAccessSignature, null, null), 200);
		if (Policy != null)
			Policy.LoadFromXml(FOutputStream);
		string Access = "";
		// When several headers match, the last one wins. With no matching header, or an unknown
		// value, the level is private.
		for (int i = 0; i <= FHTTPClient.ResponseHeaders.Count - 1; i++)
			if (SBStrUtils.__Global.StringStartsWith(FHTTPClient.ResponseHeaders.get_Strings(i), "x-ms-blob-public-access:", true))
				Access = SBStrUtils.__Global.StringTrim(SBStrUtils.__Global.StringSubstring(FHTTPClient.ResponseHeaders.get_Strings(i), 25));
		if (Access == "container")
			return TSBWinAzureContainerAccessLevel.walContainer;
		if (Access == "blob")
			return TSBWinAzureContainerAccessLevel.walBlob;
		return TSBWinAzureContainerAccessLevel.walPrivate;
	}

	public void SetContainerACL(string ContainerName, TSBWinAzureContainerAccessLevel Level, TElWinAzureAccessPolicy Policy)
	{
		SetContainerACL(ContainerName, "", Level, Policy);
	}

	public void SetContainerACL(string ContainerName, string SharedAccessSignature, TSBWinAzureContainerAccessLevel Level, TElWinAzureAccessPolicy Policy)
	{
		TElStringList Headers = new TElStringList();
		// The private level sends no access header at all.
		if (Level == TSBWinAzureContainerAccessLevel.walContainer)
			Headers.Add("x-ms-blob-public-access: container");
		else if (Level == TSBWinAzureContainerAccessLevel.walBlob)
			Headers.Add("x-ms-blob-public-access: blob");
		// Without a Policy, an empty SignedIdentifiers document is sent as the body.
		byte[] Body = SBStrUtils.__Global.StrToUTF8(Policy != null ? Policy.SaveToXml() : "<?xml version=\"1.0\" encoding=\"utf-8\"?><SignedIdentifiers />");
		CheckCode(ContainerRequest("PUT", ContainerName, "", ContainerQuery("acl"), SharedAccessSignature, Headers, Body), 200);
	}

	/// <summary>Blobs carry no access list of their own here: access is set per container.</summary>
	public string GetObjectACL(string ContainerName, string Name)
	{
		// Always throws, whatever the arguments.
		throw new EElWinAzureDataStorageError(129026, "Unsupported operation");
	}

	public string GetObjectACL(TElWinAzureDataStorageObject Obj)
	{
		return GetObjectACL(Obj.ContainerName, Obj.Name);
	}

	public void SetObjectACL(string ContainerName, string Name, string ACL)
	{
		throw new EElWinAzureDataStorageError(129026, "Unsupported operation");
	}

	public void SetObjectACL(TElWinAzureDataStorageObject Obj, string ACL)
	{
		SetObjectACL(Obj.ContainerName, Obj.Name, ACL);
	}

	public string GetRemoteETag(string ContainerName, string Name)
	{
		// These variables only receive values from GetObjectInfo. Of all the values it returns,
		// only the ETag is passed back.
		TElStringList Metadata = new TElStringList();
		string CT = "", CE = "", CL = "", MD5 = "", ETag = "", CopyID = "", CopyStatus = "";
		long SeqNum = 0, Size = 0, Allocated = 0;
		DateTime LastModified = DateTime.Now;
		bool Locked = false;
		byte[] CondMetadata = null;
		GetObjectInfo(ContainerName, Name, "", null, Metadata, ref CT, ref CE, ref CL, ref MD5, ref ETag, ref SeqNum, ref LastModified, ref Size, ref Allocated, ref Locked, ref CopyID, ref CopyStatus, ref CondMetadata);
		return ETag;
	}

	public string GetRemoteETag(TElWinAzureDataStorageObject Obj)
	{
		return GetRemoteETag(Obj.ContainerName, Obj.Name);
	}

	/// <summary>The Content-MD5 value (Base64 MD5) the service keeps for a blob with this content.</summary>
	public string GetLocalETag(Stream Stream)
	{
		// Hashes from the stream's current position to its end, leaving the stream at its end.
		using (System.Security.Cryptography.MD5 H = System.Security.Cryptography.MD5.Create())
			return Convert.ToBase64String(H.ComputeHash(Stream));
	}

	public string GetLocalETag(string Filename)
	{
		// The file is opened read-only and is closed once the hash is computed.
		using (FileStream F = new FileStream(Filename, FileMode.Open, FileAccess.Read))
			return GetLocalETag(F);
	}

	/// <summary>Resizes a page blob (x-ms-blob-content-length).</summary>
	public void SetObjectAllocatedSize(string ContainerName, string Name, long NewSize)
	{
		TElStringList Q = new TElStringList();
		// The new size is sent as a header on the properties request; 200 is the only accepted
		// answer.
		Q.Add("comp=properties");
		TElStringList Headers = new TElStringList();
		Headers.Add("x-ms-blob-content-length: " + SBStrUtils.__Global.IntToStr(NewSize));
		CheckCode(ContainerRequest("PUT", ContainerName, Name, Q, "", Headers, null), 200);
	}

	public string CreateSharedAccessSignature(TElWinAzureDataStorageContainer Container, TElWinAzureSingleAccessPolicy Policy)
	{
		// "c" marks a container signature. Its canonical resource is
		// "/blob/<account>/<container>".
		return SharedAccessSignature("c", "/blob/" + FAccountName + "/" + Container.FName, Policy);
	}

	public string CreateSharedAccessSignature(TElWinAzureDataStorageObject Obj, TElWinAzureSingleAccessPolicy Policy)
	{
		// "b" marks a blob signature. The resource path adds the blob name after the container.
		return SharedAccessSignature("b", "/blob/" + FAccountName + "/" + Obj.ContainerName + "/" + Obj.Name, Policy);
	}

	/// <summary>A service SAS (version 2015-04-05) signed with the account key.</summary>
	protected internal string SharedAccessSignature(string Resource, string CanonicalizedResource, TElWinAzureSingleAccessPolicy Policy)
	{
		// A time equal to DateTime.FromOADate(0) means unset and is left out of both the signed
		// string and the query. Times that are set are written in UTC to the second.
		string St = Policy.StartTime == DateTime.FromOADate(0) ? "" : Policy.StartTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
		string Se = Policy.ExpiryTime == DateTime.FromOADate(0) ? "" : Policy.ExpiryTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
		// A null permission string or policy ID is treated as empty.
		string Sp = Policy.Permissions ?? "", Si = Policy.ID ?? "";
		// The fields are joined by LF in this order: permissions, start, expiry, resource and
		// identifier, then two empty fields, the version, and five empty fields.
		string ToSign = Sp + "\n" + St + "\n" + Se + "\n" + CanonicalizedResource + "\n" + Si + "\n\n\n2015-04-05\n\n\n\n\n";
		string Sig;
		// HMAC-SHA256 over the UTF-8 bytes, keyed with the decoded account key.
		// Convert.FromBase64String throws FormatException when the key is not valid Base64.
		using (System.Security.Cryptography.HMACSHA256 H = new System.Security.Cryptography.HMACSHA256(Convert.FromBase64String(FAccountKey)))
			Sig = Convert.ToBase64String(H.ComputeHash(System.Text.Encoding.UTF8.GetBytes(ToSign)));
		// Fields left empty are left out of the query. Permissions are not escaped, while the
		// times, the ID and the signature are.
		string R = "sv=2015-04-05&sr=" + Resource;
		if (St.Length > 0) R += "&st=" + Uri.EscapeDataString(St);
		if (Se.Length > 0) R += "&se=" + Uri.EscapeDataString(Se);
		if (Sp.Length > 0) R += "&sp=" + Sp;
		if (Si.Length > 0) R += "&si=" + Uri.EscapeDataString(Si);
		return R + "&sig=" + Uri.EscapeDataString(Sig);
	}

	protected internal bool CharInSet(char C, char[] CharSet)
	{
		return Array.IndexOf(CharSet, C) >= 0;
	}

	/// <summary>A header value as signed: trimmed, runs of white space folded to one space.</summary>
	protected internal string NormalizeHeader(string Value)
	{
		// Example: "  a \t b  " becomes "a b".
		return System.Text.RegularExpressions.Regex.Replace((Value ?? "").Trim(), "\\s+", " ");
	}

	/// <summary>Adds the value of one standard request header (empty when not sent) and LF to the string to sign.</summary>
	protected internal void UpdateHashWithHeaderValue(string HeaderName, TElHashFunction Hash)
	{
		// Only the first header whose name matches, ignoring case, is used. Its value is trimmed
		// but not folded.
		TElStringList H = FHTTPClient.RequestParameters.CustomHeaders;
		for (int i = 0; i <= H.Count - 1; i++)
		{
			string K, V;
			if (SBStrUtils.__Global.StringSplitPV(H.get_Strings(i), out K, out V, ':') && string.Equals(K.Trim(), HeaderName, StringComparison.OrdinalIgnoreCase))
			{
				byte[] B = SBStrUtils.__Global.StrToUTF8(V.Trim());
				Hash.Update(B);
				break;
			}
		}
		Hash.Update(SBConstants.__Global.LFByteArray);
	}

	/// <summary>Copies a blob by the service's Copy Blob call, under the given preconditions.</summary>
	protected internal TElCustomDataStorageObject InternalCopyObject(string ContainerName, string Name, string SharedAccessSignature,
		string DestContainerName, string DestName, string DestSharedAccessSignature, TSBWinAzureObjectAccessCondition Condition,
		DateTime DateTime, string ETag, TSBWinAzureObjectAccessCondition DestCondition, DateTime DestDateTime, string DestETag,
		bool UseHandler, TElCustomDataStorageSecurityHandler NewHandler, bool PreserveMetadata, TElStringList Metadata, TElStringList Headers)
	{
		// The copy params hold both ends of the copy and their access conditions. Their last two
		// arguments are fixed to "" and false.
		TElWinAzureObjectCopyParams P = new TElWinAzureObjectCopyParams(ContainerName, Name, SharedAccessSignature, DestContainerName,
			DestName, DestSharedAccessSignature, Condition, DateTime, ETag, DestCondition, DestDateTime, DestETag, Metadata, Headers, "", false);
		// The source is always released in the finally block, whichever copy path runs or throws.
		TElCustomDataStorageObject Src = AcquireObject(ContainerName, Name, SharedAccessSignature);
		try
		{
			// Without a handler, the raw copy runs with empty security metadata and the default
			// progress callback.
			if (!UseHandler)
				return DSRawCopyObject(Src, P, SBUtils.__Global.EmptyArray(), PreserveMetadata, new TSBDataStorageProgressFunc(DSDefaultProgressFunc));
			TElCustomDataStorageSecurityHandler Handler = null;
			// With a handler, no current handler is passed in, and NewHandler is used for the
			// copy.
			return DSCopyObject(Src, P, ref Handler, NewHandler);
		}
		finally
		{
			DSReleaseObject(ref Src, null);
		}
	}

	public TElCustomDataStorageObject CopyObject(TElWinAzureDataStorageObject Obj, string DestContainerName, string DestName, TElCustomDataStorageSecurityHandler NewHandler)
	{
		return CopyObject(Obj.ContainerName, Obj.Name, DestContainerName, DestName, NewHandler);
	}

	public TElCustomDataStorageObject CopyObject(string ContainerName, string Name, string DestContainerName, string DestName, TElCustomDataStorageSecurityHandler NewHandler)
	{
		return CopyObject(ContainerName, Name, "", DestContainerName, DestName, "", NewHandler);
	}

	public TElCustomDataStorageObject CopyObject(string ContainerName, string Name, string SharedAccessSignature, string DestContainerName, string DestName,
		string DestSharedAccessSignature, TElCustomDataStorageSecurityHandler NewHandler)
	{
		// Handler copies apply no access conditions and always preserve metadata; no metadata or
		// headers are passed in.
		return InternalCopyObject(ContainerName, Name, SharedAccessSignature, DestContainerName, DestName, DestSharedAccessSignature,
			TSBWinAzureObjectAccessCondition.msoaNone, DateTime.Now, "", TSBWinAzureObjectAccessCondition.msoaNone, DateTime.Now, "", true, NewHandler, true, null, null);
	}

	public TElCustomDataStorageObject CopyObject(string ContainerName, string Name, string DestContainerName, string DestName, bool PreserveMetadata, TElStringList Metadata)
	{
		return CopyObject(ContainerName, Name, "", DestContainerName, DestName, "", PreserveMetadata, Metadata);
	}

	public TElCustomDataStorageObject CopyObject(string ContainerName, string Name, string SharedAccessSignature, string DestContainerName, string DestName,
		string DestSharedAccessSignature, bool PreserveMetadata, TElStringList Metadata)
	{
		return CopyObject(ContainerName, Name, SharedAccessSignature, DestContainerName, DestName, DestSharedAccessSignature,
			TSBWinAzureObjectAccessCondition.msoaNone, DateTime.Now, "", TSBWinAzureObjectAccessCondition.msoaNone, DateTime.Now, "", PreserveMetadata, Metadata, null);
	}

	public TElCustomDataStorageObject CopyObject(string ContainerName, string Name, string DestContainerName, string DestName,
		TSBWinAzureObjectAccessCondition Condition, DateTime DateTime, string ETag, TSBWinAzureObjectAccessCondition DestCondition,
		DateTime DestDateTime, string DestETag, bool PreserveMetadata, TElStringList Metadata, TElStringList Headers)
	{
		return CopyObject(ContainerName, Name, "", DestContainerName, DestName, "", Condition, DateTime, ETag, DestCondition, DestDateTime, DestETag,
			PreserveMetadata, Metadata, Headers);
	}

	public TElCustomDataStorageObject CopyObject(string ContainerName, string Name, string SharedAccessSignature, string DestContainerName, string DestName,
		string DestSharedAccessSignature, TSBWinAzureObjectAccessCondition Condition, DateTime DateTime, string ETag,
		TSBWinAzureObjectAccessCondition DestCondition, DateTime DestDateTime, string DestETag, bool PreserveMetadata, TElStringList Metadata, TElStringList Headers)
	{
		// These copies never use a handler and pass the caller's conditions, metadata and headers
		// straight through.
		return InternalCopyObject(ContainerName, Name, SharedAccessSignature, DestContainerName, DestName, DestSharedAccessSignature,
			Condition, DateTime, ETag, DestCondition, DestDateTime, DestETag, false, null, PreserveMetadata, Metadata, Headers);
	}

	public string AccountName { get { return FAccountName; } set { FAccountName = value; } }

	/// <summary>The account's shared key, Base64-encoded.</summary>
	public string AccountKey { get { return FAccountKey; } set { FAccountKey = value; } }

	/// <summary>Talk to the local emulator at DevModeHost (path-style, account devstoreaccount1).</summary>
	public bool DevMode { get { return FDevMode; } set { FDevMode = value; } }

	public string DevModeHost { get { return FDevModeHost; } set { FDevModeHost = value; } }

	public bool UseSSL { get { return FUseSSL; } set { FUseSSL = value; } }

	public TElHTTPSClient HTTPClient { get { return FHTTPClient; } set { SetHTTPClient(value); } }

	public bool UsePadding { get { return FUsePadding; } set { FUsePadding = value; } }

	public bool UseURLEncoding { get { return FUseURLEncoding; } set { FUseURLEncoding = value; } }

	public int CopyTimeout { get { return FCopyTimeout; } set { FCopyTimeout = value; } }

	public event TSBWinAzureBeforeRequestSigningEvent OnBeforeRequestSigning { add { FOnBeforeRequestSigning += value; } remove { FOnBeforeRequestSigning -= value; } }

	/// <summary>The name of the Index-th copy of a blob made in its own container.</summary>
	protected internal string GetCopyObjectName(string Name, int Index)
	{
		// Example: Index 0 gives "Copy of x", and Index 1 gives "Copy (2) of x".
		return Index == 0 ? "Copy of " + Name : "Copy (" + SBStrUtils.__Global.IntToStr(Index + 1) + ") of " + Name;
	}
}

}
