/*
 * Holds one HTTP cookie's attributes and moves them between three forms. ParseServerCookie fills
 * the fields from a server's cookie header text, AssembleClientCookie writes them back as a
 * request cookie string in one of four dialects, and SaveToXMLNode and LoadFromXMLNode store them
 * as XML attributes. The FIncluded bit mask records which optional attributes were actually
 * accepted: parsing sets it, XML saving consults it, and Assign copies it. CompareTo orders
 * cookies by path depth, then name, then domain, so a sorted list puts the deepest paths first.
 */
using System;
using SBUtils;
using SBHTTPSCommon;
using SBConstants;
using SBStringList;
using SBXMLCore;
using SBEncoding;
using static SBUtils.__Global;
using static SBStrUtils.__Global;
using static SBEncoding.__Global;
using static SBConstants.__Global;

namespace SBCookieMgr
{
	public class TElCookie : IComparable, IDisposable, IElDisposalTarget
	{
		protected internal TElDisposalHelper FDisposalHelper;
		/// <summary>
		/// Bit mask of the INC_ flags below. A bit is set only when that attribute was accepted
		/// from input, so a default such as an empty path can be told apart from a sent value.
		/// </summary>
		protected internal int FIncluded;
		/// <summary>
		/// Holds one of the cf constants. It stays 0 after construction until parsing, loading or
		/// the setter assigns it.
		/// </summary>
		protected internal int FFormat;
		protected internal string FName;
		protected internal string FValue;
		protected internal DateTime FExpires;
		protected internal string FPath;
		protected internal bool FHostOnly;
		protected internal string FDomain;
		protected internal string FComment;
		protected internal bool FSecure;
		protected internal bool FDiscard;
		protected internal int FVersion;
		protected internal string FPort;
		protected internal string FCommentURL;
		protected internal bool FHttpOnly;
		protected internal bool FPersistent;

		private const int INC_COMMENT = 1;
		private const int INC_COMMENTURL = 2;
		private const int INC_DATE = 4;
		private const int INC_DISCARD = 8;
		private const int INC_DOMAIN = 16;
		private const int INC_PATH = 32;
		private const int INC_PORT = 64;
		private const int INC_SECURE = 128;
		private const int INC_VERSION = 256;
		private const int INC_HOSTONLY = 512;
		private const int INC_HTTPONLY = 1024;
		private const int INC_FORMAT = 2048;

		/// <summary>
		/// Dialects used by AssembleClientCookie: 1 writes only name=value; 2 and 3 quote the value
		/// and write $-prefixed quoted attributes; 4 writes unquoted attributes.
		/// </summary>
		private const int cfPlainRFC = 1;
		private const int cfNetscapeRFC2109 = 2;
		private const int cfModernRFC = 3;
		private const int cfNetscape = 4;

		/// <summary>The number of folders a cookie path names ("/" one, "/a" and "/a/" two): deeper paths sort first (RFC 6265 5.4).</summary>
		static int CountFoldersInPath(string Path)
		{
			// A path that does not end in '/' counts one folder more than its slashes. An empty
			// Path would index out of range, so callers must check for it first.
			int Result = Path[Path.Length - 1] == '/' ? 0 : 1;
			foreach (char c in Path)
				if (c == '/')
					Result++;
			return Result;
		}

		/// <summary>
		/// Orders cookies for sorting; Obj must be a TElCookie.
		/// </summary>
		protected internal int CompareTo(object Obj)
		{
			// An empty path counts as one folder, the same as "/". Example: "/a/b" gives 3 and "/"
			// gives 1, so the "/a/b" cookie gets -1 and sorts ahead.
			int q = StringIsEmpty(this.Path) ? 1 : CountFoldersInPath(this.Path);
			int q2 = StringIsEmpty((Obj as TElCookie).Path) ? 1 : CountFoldersInPath((Obj as TElCookie).Path);
			int q3;
			if (q > q2)
				q3 = -1;
			else if (q < q2)
				q3 = 1;
			else
				q3 = 0;

			if (q3 == 0)
			{
				// The other cookie is compared against this one, reversing the usual argument
				// order, so at equal depth names sort in descending order. Domain breaks the last
				// tie the same way.
				q3 = String.Compare((Obj as TElCookie).Name, this.Name);
				q3 = Math.Sign(q3);
			}

			if (q3 == 0)
			{
				q3 = String.Compare((Obj as TElCookie).Domain, this.Domain);
				q3 = Math.Sign(q3);
			}

			return q3;
		}

		int IComparable.CompareTo(object Obj)
		{
			return CompareTo(Obj);
		}

		/// <summary>
		/// Name is URL-encoded and Value goes into the element's text. Each optional attribute is
		/// written only if its Included bit is set.
		/// </summary>
		protected internal void SaveToXMLNode(TElXMLDOMElement CookieNode)
		{
			TElCookie q2 = this;

			CookieNode.set_AttribStrings("Name", URLEncode(q2.Name));
			if ((q2.Included & INC_COMMENT) == INC_COMMENT)
				CookieNode.set_AttribStrings("Comment", q2.Comment);

			if ((q2.Included & INC_COMMENTURL) == INC_COMMENTURL)
				CookieNode.set_AttribStrings("CommentURL", q2.CommentURL);

			if ((q2.Included & INC_DOMAIN) == INC_DOMAIN)
				CookieNode.set_AttribStrings("Domain", q2.Domain);

			if ((q2.Included & INC_PATH) == INC_PATH)
				CookieNode.set_AttribStrings("Path", q2.Path);

			if ((q2.Included & INC_DATE) == INC_DATE)
				CookieNode.set_AttribStrings("Expires", DateTimeToGeneralizedTime(q2.Expires));

			if ((q2.Included & INC_HOSTONLY) == INC_HOSTONLY)
				CookieNode.set_AttribStrings("HostOnly", BooleanStrings[q2.HostOnly ? 1 : 0]);

			if ((q2.Included & INC_HTTPONLY) == INC_HTTPONLY)
				CookieNode.set_AttribStrings("HttpOnly", BooleanStrings[q2.HTTPOnly ? 1 : 0]);

			if ((q2.Included & INC_FORMAT) == INC_FORMAT)
				CookieNode.set_AttribStrings("Format", IntToStr(q2.Format));

			if ((q2.Included & INC_PORT) == INC_PORT)
				CookieNode.set_AttribStrings("Port", q2.Port);

			if ((q2.Included & INC_SECURE) == INC_SECURE)
				CookieNode.set_AttribStrings("Secure", BooleanStrings[q2.Secure ? 1 : 0]);

			if ((q2.Included & INC_VERSION) == INC_VERSION)
				CookieNode.set_AttribStrings("Version", IntToStr(q2.Version));

			// Included is always written so that LoadFromXMLNode can restore the mask.
			CookieNode.set_AttribStrings("Included", IntToStr(q2.Included));

            CookieNode.TextContent = q2.Value;
		}

		/// <summary>
		/// Reads every attribute whether or not its Included bit is set. A number that fails to
		/// parse becomes 0 unless DefaultExceptionHandler asks for a rethrow.
		/// </summary>
		protected internal void LoadFromXMLNode(TElXMLDOMElement CookieNode)
		{
			TElCookie q2 = this;
            q2.Name = CookieNode.get_AttribStrings("Name");
			string q = CookieNode.get_AttribStrings("Included");
			if (!StringIsEmpty(q))
			{
			    try
			    {
				    FIncluded = Int32.Parse(q);
			    }
			    catch (Exception E)
			    {
				    if (DefaultExceptionHandler(E))
					    throw;

				    FIncluded = 0;
			    }
			}

			FComment = CookieNode.get_AttribStrings("Comment");
			FCommentURL = CookieNode.get_AttribStrings("CommentURL");
			FDomain = CookieNode.get_AttribStrings("Domain");
			FPath = CookieNode.get_AttribStrings("Path");
			FPort = CookieNode.get_AttribStrings("Port");
			q = CookieNode.get_AttribStrings("Version");
			if (!StringIsEmpty(q))
			    try
			    {
				    FVersion = Int32.Parse(q);
			    }
			    catch (Exception E)
			    {
				    if (DefaultExceptionHandler(E))
					    throw;

				    FVersion = 0;
			    }

			q = CookieNode.get_AttribStrings("Format");
			if (!StringIsEmpty(q))
			    try
			    {
				    FFormat = Int32.Parse(q);
			    }
			    catch (Exception E)
			    {
				    if (DefaultExceptionHandler(E))
					    throw;

				    FFormat = 0;
			    }

            // Any text other than "true", in any letter case, reads as false.
            q2.HostOnly = CookieNode.get_AttribStrings("HostOnly").ToLower() == "true";

            q2.HTTPOnly = CookieNode.get_AttribStrings("HttpOnly").ToLower() == "true";

            q2.Secure = CookieNode.get_AttribStrings("Secure").ToLower() == "true";

			q = CookieNode.get_AttribStrings("Expires");
			if (!StringIsEmpty(q))
			    try
			    {
				    q2.Expires = GeneralizedTimeToDateTime(q);
			    }
			    catch (Exception E)
			    {
				    if (DefaultExceptionHandler(E))
					    throw;

				    // An unreadable expiry date falls back to the current UTC time.
				    q2.Expires =UTCNow();
			    }

            q2.Value = CookieNode.TextContent;

			q = "";
		}

		/// <summary>
		/// Copies every attribute plus the raw FIncluded mask, which has no public setter. The
		/// disposal helper is not copied.
		/// </summary>
		protected internal void Assign(TElCookie Source)
		{
			TElCookie q = this;
			q.Comment = Source.Comment;
			q.CommentURL = Source.CommentURL;
			q.Domain = Source.Domain;
			q.HostOnly = Source.HostOnly;
			q.HTTPOnly = Source.HTTPOnly;
			q.Path = Source.Path;
			q.Port = Source.Port;
			q.Secure = Source.Secure;
			q.Version = Source.Version;
			q.Discard = Source.Discard;
			q.Expires = Source.Expires;
			q.Name = Source.Name;
			q.Value = Source.Value;
			FIncluded = Source.FIncluded;
			q.Format = Source.Format;
			q.Persistent = Source.Persistent;
		}

		/// <summary>
		/// Returns a new, separate cookie with the same attributes; the caller owns it.
		/// </summary>
		protected internal TElCookie Clone()
		{
			TElCookie q = default(TElCookie);

			q = new TElCookie();
			q.Assign(this);

			return q;
		}

		public TElCookie()
		{
			TElCookie q = this;
			FDisposalHelper = new TElDisposalHelper();
			q.Comment = "";
			q.CommentURL = "";
			q.Domain = "";
			q.Path = "";
			q.Port = "";
			q.Secure = false;
			q.Version = 0;
			q.Discard = false;
			// DateTime(0) means no expiry has been set. Format stays 0, which matches none of the
			// cf constants.
			q.Expires = new DateTime(0);
			q.Name = "";
			q.Value = "";
			FIncluded = 0;
			FPersistent = true;
		}

		/// <summary>
		/// Blanks only the string fields; the flags, dates and disposal helper are left as they
		/// are.
		/// </summary>
		public virtual void Destroy()
		{
			TElCookie q = this;
			q.Comment = "";
			q.CommentURL = "";
			q.Domain = "";
			q.Path = "";
			q.Port = "";
			q.Name = "";
			q.Value = "";
		}

		public void Dispose()
		{
			FDisposalHelper.DisposeOfMe(this, true);
		}

		/// <summary>
		/// Example with Name "sid", Value "x" and Path "/": Format 2 or 3 gives sid="x"; $Path="/",
		/// Format 4 gives sid=x; Path=/, and Format 1 gives sid=x.
		/// </summary>
		public string AssembleClientCookie(int Format)
		{
			TElCookie q = this;

			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(FName);
			// Format 0, or anything above 4, takes the unquoted branch here. Values above 4 also
			// get unquoted attributes below.
			if (Format > cfPlainRFC && Format < cfNetscape)
				sb.Append("=\"");
			else 
				sb.Append('=');

			sb.Append(FValue);
			if (Format > cfPlainRFC && Format < cfNetscape)
				sb.Append('"');

			if (Format > cfPlainRFC)
			{
				if (!StringIsEmpty(q.Path))
				{
					if (Format < cfNetscape)
						sb.Append("; $Path=\"");
					else
						sb.Append("; Path=");

					sb.Append(q.Path);
					if (Format < cfNetscape)
						sb.Append('"');
				}

				if (!StringIsEmpty(q.Domain))
				{
					if (Format < cfNetscape)
						sb.Append("; $Domain=\"");
					else
						sb.Append("; Domain=");

					sb.Append(q.Domain);
					if (Format < cfNetscape)
						sb.Append('"');
				}

				// Port is written only for versioned cookies.
				if (q.Version > 0 && !StringIsEmpty(q.Port))
				{
					if (Format < cfNetscape)
						sb.Append("; $Port=\"");
					else
						sb.Append("; Port=");

					sb.Append(q.Port);
					if (Format < cfNetscape)
						sb.Append('"');
				}
			}

			string s = sb.ToString();
			sb = null;
			return s;
		}

		/// <summary>
		/// Resets every attribute, then reads a server cookie header. The first segment is
		/// name=value and the rest are attributes in any letter case. ReceivedAt is the base for
		/// Max-Age, and DiscardCookie comes back true only when Max-Age is 0.
		/// </summary>
		public void ParseServerCookie(string ACookie, DateTime ReceivedAt, ref bool DiscardCookie)
		{
			TElStringList q = null;
			TElStringTokenizer q2 = null;
			string Name = null, Value = null;
			string str;
			int j, K;
			int AMaxAge = 0;
			int AVersion = 0;
			int pos = 0;
			FFormat = cfNetscape;
			FComment = "";
			FCommentURL = "";
			FDiscard = false;
			FDomain = "";
			FExpires = new DateTime(0);
			FPath = ""; 
			FPort = ""; 
			FSecure = false;
			FVersion = 0;	
			FIncluded = 0; 
			FPersistent = true;
			DiscardCookie = false;

			str = ACookie;
			// A comma inside an Expires date, such as one after a weekday, would be split by the
			// ',' delimiter below. So the comma is blanked now and its offset inside the value is
			// kept in pos, to be restored later. j + 13 is the fourth character of the value: ten
			// characters of "; EXPIRES=" plus three.
			j = StringIndexOf(StringToUpper(str), "; EXPIRES=");
			if (j >= 0 && str.Length > j + 13)
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder(str);
				if (str[j + 13] == ',')
				{
					sb[j + 13] = ' ';
					str = sb.ToString();
					pos = 3;
				}
				else
				{
					// Otherwise the first comma from the value's start onward is blanked and its
					// offset from that start is saved. With no comma, pos stays 0 and nothing is
					// restored.
					j = j + 10;
					for (K = j; K <= str.Length - 1; K++)
					{
						if (str[K] == ',')
						{
							sb[K] = ' ';
							str = sb.ToString();
							pos = K - j;
							break;
						}
					}
				}
			}

			q2 = new TElStringTokenizer();
			try
			{
				// First pass: split on ';' and ',' while honouring double quotes, keeping the
				// quotes and dropping empty segments.
				q2.Delimiters = ";,";
				q2.OpeningQuote = '"';
				q2.ClosingQuote = '"';
				q2.TrimQuotes = false;
				q2.TrimSpaces = true;
				q2.ReturnEmptyTokens = false;
				q2.SourceString = str;
				q = q2.GetAll();
				try
				{
					q2.Reset();
					// First, set the name and value
					q2.Delimiters = "=";
					q2.TrimQuotes = true;
					q2.ReturnEmptyTokens = true;
					FIncluded = 0;

					// The name is the text before the first '=' and the value is the rest of the
					// segment.
					q2.SourceString = q[0];
					q2.GetNext(ref FName);
					q2.GetRest(ref FValue);
					q2.Reset();
			
					// to1 becomes one past the last index, so the do-while visits segments 1
					// through Count - 1. A header with no attributes skips the loop.
					int to1 = q.Count - 1;
					j = 1;
					if (j <= to1)  
                    {
                        to1++;
						do 
                        {
							q2.SourceString = q[j];
							if (q2.GetNext(ref Name))
							{
								Name = StringToUpper(Name);
								if (!q2.GetRest(ref Value))
									Value = "";
							}

			                q2.Reset();
							// Each attribute is taken only the first time it appears. Later
							// duplicates are ignored because its Included bit is already set.
							if (Name == "COMMENT" && (FIncluded & INC_COMMENT) == 0)
							{
								if (FFormat == cfPlainRFC)
									FFormat = cfNetscapeRFC2109;

								FComment = Value;
								FIncluded |= INC_COMMENT;
							}
							else if (Name == "COMMENTURL" && (FIncluded & INC_COMMENTURL) == 0)
							{
								// A CommentURL attribute always sets format 3.
								FFormat = cfModernRFC;
								FCommentURL = Value;
								FIncluded |= INC_COMMENTURL;
							}
							else if (Name == "DISCARD" && (FIncluded & INC_DISCARD) == 0)
							{
								FDiscard = true;
								FIncluded |= INC_DISCARD;
							}
							else if (Name == "DOMAIN" && (FIncluded & INC_DOMAIN) == 0)
							{
								// A leading dot is dropped and the domain is lowercased, so ".A.B"
								// is stored as "a.b".
								if (!StringIsEmpty(Value) && Value[0] == '.')
									Value = StringRemove(Value, 0, 1);

								FDomain = Value.ToLower(System.Globalization.CultureInfo.InvariantCulture);
								FIncluded |= INC_DOMAIN;
							}
							else if (Name == "EXPIRES" && (FIncluded & INC_DATE) == 0)
							{
							var wsb = new System.Text.StringBuilder(Value);
								// In the weekday case the comma returns to index 3. Index 7
								// becomes a space, and a dash at index 11, or else at 10, also
								// becomes a space, turning a dashed date into a space-separated
								// one before parsing.
								if (pos == 3)
								{
									wsb[3] = ',';
									wsb[7] = ' ';
									if (wsb[11] == '-')
									{
										wsb[11] = ' ';
									}
									else if (wsb[10] == '-')
									{
										wsb[10] = ' ';
									}
								}
								else if (pos > 3)
									wsb[pos + 0] = ',';

								Value = wsb.ToString();

								// A date that fails to parse leaves the Included bit clear, so a
								// later Max-Age can still set the expiry.
								try
								{
									FExpires = TElHTTPUtils.HTTPTimeToDateTime(Value);
									FIncluded |= INC_DATE;
								}
								catch (Exception E)
								{
									if (DefaultExceptionHandler(E))
										throw;
								}
							}
							else if (Name == "MAX-AGE" && (FIncluded & INC_DATE) == 0)
							{
								// Max-Age shares the INC_DATE bit with Expires, so whichever valid
								// one comes first wins. Example: Max-Age 3600 sets Expires to
								// ReceivedAt plus one hour, and a negative value gives a time in
								// the past. A value of 0 only sets DiscardCookie and leaves the
								// bit clear.
								if (FFormat == cfPlainRFC)
									FFormat = cfNetscapeRFC2109;

								try
								{
									AMaxAge = Int32.Parse(Value);
									K = 0;
								}
								catch (Exception E)
								{
									if (DefaultExceptionHandler(E))
										throw;

									K = -1;
								}

								if (K == 0)
								{
									if (AMaxAge == 0)
										DiscardCookie = true;
									else
									{
										FExpires = ReceivedAt.AddSeconds(AMaxAge);
										FIncluded |= INC_DATE;
									}
								}
							}
							else if (Name == "PATH" && (FIncluded & INC_PATH) == 0)
							{
								FPath = Value;
								FIncluded |= INC_PATH;
							}
							else if (Name == "PORT" && (FIncluded & INC_PORT) == 0)
							{
								FPort = Value;
								FIncluded |= INC_PORT;
							}
							else if (Name == "SECURE" && (FIncluded & INC_SECURE) == 0)
							{
								FSecure = true;
								FIncluded |= INC_SECURE;
							}
							else if (Name == "VERSION" && (FIncluded & INC_VERSION) == 0)
							{
								// A Version attribute moves a format-4 cookie to format 2.
								if (FFormat == cfNetscape)
									FFormat = cfNetscapeRFC2109;

								try
								{
									AVersion = Int32.Parse(Value);
									K = 0;
								}
								catch (Exception E)
								{
									if (DefaultExceptionHandler(E))
										throw;

									K = -1;
								}

								if (K == 0)
								{
									FVersion = AVersion;
									FIncluded |= INC_VERSION;
								}
							}
							
							j++;
						} while (j != to1);
					}
				}
				finally
				{
					// The segment list and the tokenizer are freed even when parsing throws.
					object s = q;
					FreeAndNil(ref s);
					q = (TElStringList)s;
				}
			}
			finally
			{
				object s = q2;
				FreeAndNil(ref s);
				q2 = (TElStringTokenizer)s;
				Name = "";
				Value = "";
				str = "";
			}
		}

		protected internal bool Discard
		{
			get
			{
				return FDiscard;
			}
			set
			{
				FDiscard = value;
			}
		}

		/// <summary>
		/// Read-only here; it changes only through parsing, XML loading and Assign.
		/// </summary>
		public int Included { get { return FIncluded; } }

		public bool Persistent { get { return FPersistent; } set { FPersistent = value; } }

		public string Name { get { return FName; } set { FName = value; } }

		public string Value { get { return FValue; } set { FValue = value; } }

		public string Comment { get { return FComment; } set { FComment = value; } }

		public string CommentURL { get { return FCommentURL; } set { FCommentURL = value; } }

		public string Domain { get { return FDomain; } set { FDomain = value; } }

		public DateTime Expires { get { return FExpires; } set { FExpires = value; } }

		public int Format { get { return FFormat; } set { FFormat = value; } }

		public bool HostOnly { get { return FHostOnly; } set { FHostOnly = value; } }

		public bool HTTPOnly { get { return FHttpOnly; } set { FHttpOnly = value; } }

		public string Path { get { return FPath; } set { FPath = value; } }

		public string Port { get { return FPort; } set { FPort = value; } }

		public bool Secure { get { return FSecure; } set { FSecure = value; } }

		public int Version { get { return FVersion; } set { FVersion = value; } }
	}
}
