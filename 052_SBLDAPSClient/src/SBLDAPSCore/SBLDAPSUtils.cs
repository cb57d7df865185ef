/*
 * Holds the LDAP wire constants and the helpers that turn text into ASN.1/BER for the client. A
 * filter string such as (&(cn=a)(sn=b)) enters PutFilterList, which uses FindRightParen to find
 * each parenthesised group. Operator groups open a constructed AND/OR/NOT tag and recurse; leaf
 * groups go to PutSimpleFilter. PutSimpleFilter picks the comparison from the character before '='
 * and delegates values containing '*' to PutSubstringFilter, which uses SplitValue. These builders
 * append children to the caller's TElASN1ConstrainedTag. GetMessageLenSize, GetMessageLen and
 * GetMessageType read the first bytes of an LDAPMessage to size it and find its operation tag.
 */
using System;
using SBUtils;
using SBStrUtils;
using SBStringList;
using SBASN1;
using SBASN1Tree;


namespace SBLDAPSCore
{

	using static SBStrUtils.__Global;
	using static SBUtils.__Global;
	using static SBASN1.__Global;
	using static SBASN1Tree.__Global;
	/// <summary>
	/// Unit derives from this class, so these constants and helpers can also be reached through
	/// that name.
	/// </summary>
	public class __Global
	{
		/// <summary>
		/// Message texts passed to the exception classes; %s and %d mark where a parameter belongs.
		/// </summary>
		public const string SInternalError = "Internal error: %s";

		public const string SWrongMessageError = "Wrong message content";

		public const string SBindError = "Bind operation failed";

		public const string SSASLError = "SASL error";

		public const string SWrongResponse = "Wrong server response message";

		public const string SServerError = "Server returned error %d";

		public const string SNotImplemented = "Not implemented";

		public const string SInvalidFilterString = "Invalid filter string";

		public const string SInvalidFilterSequence = "Invalid filters sequence";

		public const string SInvalidLdapUrl = "Invalid LDAP URL %s";

		public const string SWrongParameter = "Invalid function parameter";

		public const string SCustomFilter = "---";

		public const int SB_LDAP_VERSION = 3;

		public const int SB_LDAP_UNKNOWN = -1;

		/// <summary>
		/// Request values are the BER identifier bytes of LDAP operations, application class. For
		/// example, 96 is 0x60, constructed APPLICATION 0, the bind request. UNBIND 66 (0x42) and
		/// DELETE 74 (0x4A) are primitive. GetMessageType returns a byte to compare with these.
		/// </summary>
		public const int SB_LDAP_REQ_BIND = 96;

		public const int SB_LDAP_REQ_UNBIND = 66;

		public const int SB_LDAP_REQ_SEARCH = 99;

		public const int SB_LDAP_REQ_MODIFY = 102;

		public const int SB_LDAP_REQ_ADD = 104;

		public const int SB_LDAP_REQ_DELETE = 74;

		/// <summary>
		/// Modify DN, ModRDN and rename share the one operation tag 108, so these three names are
		/// interchangeable.
		/// </summary>
		public const int SB_LDAP_REQ_MODDN = 108;

		public const int SB_LDAP_REQ_MODRDN = 108;

		public const int SB_LDAP_REQ_RENAME = 108;

		public const int SB_LDAP_REQ_COMPARE = 110;

		public const int SB_LDAP_REQ_ABANDON = 80;

		public const int SB_LDAP_REQ_EXTENDED = 119;

		/// <summary>
		/// For most operations the response tag is the request tag plus one (bind 96 to 97, add 104
		/// to 105). Delete differs, 74 to 107, because its request is primitive. A search answers
		/// 99 with entries (100), references (115) and a final result (101).
		/// </summary>
		public const int SB_LDAP_RES_BIND = 97;

		public const int SB_LDAP_RES_SEARCH_ENTRY = 100;

		public const int SB_LDAP_RES_SEARCH_REFERENCE = 115;

		public const int SB_LDAP_RES_SEARCH_RESULT = 101;

		public const int SB_LDAP_RES_MODIFY = 103;

		public const int SB_LDAP_RES_ADD = 105;

		public const int SB_LDAP_RES_DELETE = 107;

		public const int SB_LDAP_RES_MODDN = 109;

		public const int SB_LDAP_RES_MODRDN = 109;

		public const int SB_LDAP_RES_RENAME = 109;

		public const int SB_LDAP_RES_COMPARE = 111;

		public const int SB_LDAP_RES_EXTENDED = 120;

		public const int SB_LDAP_RES_INTERMEDIATE = 121;

		/// <summary>
		/// Filter choice tags are context-specific; 160 (0xA0) and up are constructed. PRESENT is
		/// 135 (0x87), primitive, because its content is only the attribute name, as
		/// PutSimpleFilter writes it.
		/// </summary>
		public const int LDAP_FILTER_AND = 160;

		public const int LDAP_FILTER_OR = 161;

		public const int LDAP_FILTER_NOT = 162;

		public const int LDAP_FILTER_EQUALITY = 163;

		public const int LDAP_FILTER_SUBSTRINGS = 164;

		public const int LDAP_FILTER_GE = 165;

		public const int LDAP_FILTER_LE = 166;

		public const int LDAP_FILTER_PRESENT = 135;

		public const int LDAP_FILTER_APPROX = 168;

		public const int LDAP_FILTER_EXT = 169;

		/// <summary>
		/// Parts of an extensible-match filter. PutSimpleFilter rejects ':' with SNotImplemented,
		/// so it never writes these.
		/// </summary>
		public const int LDAP_FILTER_EXT_OID = 129;

		public const int LDAP_FILTER_EXT_TYPE = 130;

		public const int LDAP_FILTER_EXT_VALUE = 131;

		public const int LDAP_FILTER_EXT_DNATTRS = 132;

		/// <summary>
		/// Piece tags inside a SUBSTRINGS sequence, written by PutSubstringFilter. They reuse 128
		/// to 130, so their meaning depends on that enclosing sequence.
		/// </summary>
		public const int LDAP_SUBSTRING_INITIAL = 128;

		public const int LDAP_SUBSTRING_ANY = 129;

		public const int LDAP_SUBSTRING_FINAL = 130;

		/// <summary>
		/// Result codes as carried in an LDAP result; values such as 9 and 15 have no constant.
		/// </summary>
		public const int SB_LDAP_RESULT_SUCCESS = 0;

		public const int SB_LDAP_RESULT_OPERATIONS_ERROR = 1;

		public const int SB_LDAP_RESULT_PROTOCOL_ERROR = 2;

		public const int SB_LDAP_RESULT_TIME_LIMIT = 3;

		public const int SB_LDAP_RESULT_SIZE_LIMIT = 4;

		public const int SB_LDAP_RESULT_COMPARE_FALSE = 5;

		public const int SB_LDAP_RESULT_COMPARE_TRUE = 6;

		public const int SB_LDAP_RESULT_AUTH_METHOD_NOT_SUPPORTED = 7;

		public const int SB_LDAP_RESULT_STRONGER_AUTH_REQUIRED = 8;

		public const int SB_LDAP_RESULT_REFERRAL = 10;

		public const int SB_LDAP_RESULT_ADMIN_LIMIT = 11;

		public const int SB_LDAP_RESULT_UNAVALIABLE_CRITICAL_EXTENSION = 12;

		public const int SB_LDAP_RESULT_CONFIDENTIALITY_REQUIRED = 13;

		public const int SB_LDAP_RESULT_SASL_BIND_IN_PROGRESS = 14;

		public const int SB_LDAP_RESULT_NO_SUCH_ATTRIBUTE = 16;

		public const int SB_LDAP_RESULT_UNDEFINED_ATTRIBUTE_TYPE = 17;

		public const int SB_LDAP_RESULT_INAPPROPRIATE_MATCHING = 18;

		public const int SB_LDAP_RESULT_CONSTRAINT_VIOLATION = 19;

		public const int SB_LDAP_RESULT_ATTRIBUTE_OR_VALUE_EXISTS = 20;

		public const int SB_LDAP_RESULT_INVALID_ATTRIBUTE_SYNTAX = 21;

		public const int SB_LDAP_RESULT_NO_SUCH_OBJECT = 32;

		public const int SB_LDAP_RESULT_ALIAS_PROBLEM = 33;

		public const int SB_LDAP_RESULT_INVALID_DN_SYNTAX = 34;

		public const int SB_LDAP_RESULT_ALIAS_DEREFERENCING_PROBLEM = 36;

		public const int SB_LDAP_RESULT_INAPPROPRIATE_AUTHENTICATION = 48;

		public const int SB_LDAP_RESULT_INVALID_CREDENTIALS = 49;

		public const int SB_LDAP_RESULT_INSUFFICIENT_ACCESS_RIGHTS = 50;

		public const int SB_LDAP_RESULT_BUSY = 51;

		public const int SB_LDAP_RESULT_UNAVAILABLE = 52;

		public const int SB_LDAP_RESULT_UNWILLING_TO_PERFORM = 53;

		public const int SB_LDAP_RESULT_LOOP_DETECT = 54;

		public const int SB_LDAP_RESULT_NAMING_VIOLATION = 64;

		public const int SB_LDAP_RESULT_OBJECT_CLASS_VIOLATION = 65;

		public const int SB_LDAP_RESULT_NOT_ALLOWED_ON_NON_LEAF = 66;

		public const int SB_LDAP_RESULT_NOT_ALLOWED_ON_RDN = 67;

		public const int SB_LDAP_RESULT_ENTRY_ALREADY_EXISTS = 68;

		public const int SB_LDAP_RESULT_OBJECT_CLASS_MODS_PROHIBITED = 69;

		public const int SB_LDAP_RESULT_AFFECTS_MULTIPLE_DSAS = 71;

		public const int SB_LDAP_RESULT_OTHER = 80;

		/// <summary>
		/// 81 to 86 are the library's own error codes, kept above the last result code, 80. The
		/// framing helpers below raise 82.
		/// </summary>
		public const int SB_LDAP_ERROR_INTERNAL = 81;

		public const int SB_LDAP_ERROR_WRONG_MESSAGE = 82;

		public const int SB_LDAP_ERROR_WRONG_RESPONSE = 83;

		public const int SB_LDAP_ERROR_WRONG_LDAP_URL = 84;

		public const int SB_LDAP_ERROR_SERVER_ERROR = 85;

		public const int SB_LDAP_ERROR_AUTH_ERROR = 86;

		public const int SB_LDAP_SOURCE_BIND = 1;

		public const int SB_LDAP_SOURCE_SEARCH = 2;

		public const int SB_LDAP_SOURCE_SEARCH_FILTER = 3;

		public const int SB_LDAP_SOURCE_FILTER_SEQUENCE = 4;

		public const int SB_LDAP_SOURCE_GET_RESPONSE = 5;

		public const int SB_LDAP_SOURCE_SASL = 6;

		public const int SB_LDAP_SOURCE_DELETE = 8;

		public const int SB_LDAP_SOURCE_ADD = 9;

		public const int SB_LDAP_SOURCE_MODIFY = 10;

		/// <summary>
		/// Builds a single-valued attribute whose one value is BytesOfString(Value). Operation
		/// defaults to moNone.
		/// </summary>
		public static TElLDAPPartialAttribute AttrFromString(string Type_, string Value, TSBLDAPModifyOperation Operation = TSBLDAPModifyOperation.moNone)
		{
			TElLDAPPartialAttribute result = new TElLDAPPartialAttribute(Type_, Operation);
			result.Add(BytesOfString(Value));
			return result;
		}
		
		/// <summary>
		/// Byte form of AttrFromString: the array is added as given, for values that are not text.
		/// </summary>
		public static TElLDAPPartialAttribute AttrFromBuffer(string Type_, byte[] Value, TSBLDAPModifyOperation Operation = TSBLDAPModifyOperation.moNone)
		{
			TElLDAPPartialAttribute result = new TElLDAPPartialAttribute(Type_, Operation);
			result.Add(Value);
			return result;
		}
		
		/// <summary>
		/// Encodes one leaf filter without its parentheses, such as cn&gt;=5, and appends it to
		/// Tag. Trace for 'cn&gt;=5': P is 3 at '=', so Value is '5'. P then moves back to 2 at
		/// '&gt;', giving attrType 'cn' and type GE. The result is a GE tag holding the OCTET
		/// STRINGs 'cn' and '5'.
		/// </summary>
		public static void PutSimpleFilter(ref TElASN1ConstrainedTag Tag, string s)
		{
			TElASN1ConstrainedTag Field;
			TElASN1SimpleTag _st_T;
			int P;
			string Value = null;
			string attrType = null;
			int LDAPFilterType;
			Exception E = null;
			// The first '=' splits type from value, so the value may itself contain '='.
			P = StringIndexOf(s, '=');
			if (P < 0)
			{
				throw new EElLDAPSFilterError(SInvalidFilterString);
			}
			Value = StringSubstring(s, P + 1, s.Length - P - 1);
			// The character just before '=' selects the operator. For a plain '=' that character
			// belongs to the attribute name, hence the extra character in the else branch.
			P--;
		if ((((s[P] == '<') || (s[P] == '>')) || (s[P] == '~')) || (s[P] == ':'))
			attrType = StringSubstring(s, 0, P - 0);
		else
			attrType = StringSubstring(s, 0, P - 0 + 1);
			// An empty attribute or value, as in 'cn=', is rejected before any tag is added.
			if ((attrType == string.Empty) || (Value == string.Empty))
				throw new EElLDAPSFilterError(SInvalidFilterString);
			switch (s[P])
			{
				case '<':
					LDAPFilterType = LDAP_FILTER_LE;
					break;
				case '>':
					LDAPFilterType = LDAP_FILTER_GE;
					break;
				case '~':
					LDAPFilterType = LDAP_FILTER_APPROX;
					break;
				case ':':
					throw new EElLDAPSFilterError(SNotImplemented);
				default:
					// A lone '*' is a presence test. It is written as one primitive PRESENT tag
					// holding the attribute name, not as a type/value pair.
					if (Value == "*")
					{
						try
						{
							LDAPFilterType = LDAP_FILTER_PRESENT;
							// The index returned by AddField is passed to GetField to reach the
							// new child. AddField(false) yields the simple tag that the cast
							// expects.
							_st_T = (TElASN1SimpleTag) Tag.GetField(Tag.AddField(false));
							((TElASN1CustomTag)_st_T).TagId = (byte)LDAPFilterType;
							_st_T.Content = BytesOfString(attrType);
						}
						catch (Exception ee)
						{
							E = ee;
							// DefaultExceptionHandler decides whether the caught exception is
							// rethrown unchanged; otherwise it is wrapped in a filter error.
							if (DefaultExceptionHandler(E))
								throw;
							throw new EElLDAPSFilterError(SInternalError + E.Message);
						}
					}
					else
					{
						// Any '*' inside a longer value makes this a substring filter.
						// PutSubstringFilter writes the whole tag itself, so the next switch adds
						// nothing for this type.
						if (StringIndexOf(Value, '*') < 0)
							LDAPFilterType = LDAP_FILTER_EQUALITY;
						else
						{
							LDAPFilterType = LDAP_FILTER_SUBSTRINGS;
							PutSubstringFilter(ref Tag, LDAPFilterType, attrType, Value);
						}
					}
					break;
			}
			// Only the comparison types are written here: a constructed tag holding type and value
			// as two OCTET STRINGs (tag 4). PRESENT and SUBSTRINGS were already added above.
			switch (LDAPFilterType)
			{
				case LDAP_FILTER_LE:
				case LDAP_FILTER_GE:
				case LDAP_FILTER_APPROX:
				case LDAP_FILTER_EQUALITY:
					try
				{
					Field = (TElASN1ConstrainedTag) Tag.GetField(Tag.AddField(true));
						((TElASN1CustomTag)Field).TagId = (byte)LDAPFilterType;
						_st_T = (TElASN1SimpleTag) Field.GetField(Field.AddField(false));
						((TElASN1CustomTag)_st_T).TagId = 4;
						_st_T.Content = BytesOfString(attrType);
						_st_T = (TElASN1SimpleTag) Field.GetField(Field.AddField(false));
						((TElASN1CustomTag)_st_T).TagId = 4;
						// The value is UTF-8 encoded, while the attribute type goes through
						// BytesOfString.
						_st_T.Content = SBStrUtils.__Global.StrToUTF8(Value);
					}
					catch (Exception ee)
					{
						E = ee;
						if (DefaultExceptionHandler(E))
							throw;
						throw new EElLDAPSFilterError(SInternalError + E.Message);
					}
					break;
			}
			attrType = "";
			Value = "";
		}
		
		/// <summary>
		/// Appends a SUBSTRINGS filter: a constructed TagId tag holding the attribute type and a
		/// SEQUENCE (0x30) of pieces. Each non-star piece is tagged by its place in the split list:
		/// first is INITIAL, last is FINAL, anything between is ANY. 'a*b' splits to a,*,b and
		/// gives INITIAL a and FINAL b. '*a*' gives ANY a, and '*a' gives FINAL a.
		/// </summary>
		public static void PutSubstringFilter(ref TElASN1ConstrainedTag Tag, int TagId, string Type_, string Value)
		{
			TElASN1ConstrainedTag ValueTag, Field;
			TElASN1SimpleTag _st_T;
			TElStringList SubValues = null;
			string prev = null;
			try
			{
				Field = (TElASN1ConstrainedTag) Tag.GetField(Tag.AddField(true));
				((TElASN1CustomTag)Field).TagId = (byte)TagId;
				_st_T = (TElASN1SimpleTag) Field.GetField(Field.AddField(false));
				((TElASN1CustomTag)_st_T).TagId = 4;
				_st_T.Content = BytesOfString(Type_);
				ValueTag = (TElASN1ConstrainedTag) Field.GetField(Field.AddField(true));
				((TElASN1CustomTag)ValueTag).TagId = 0x30;
				try
				{
					SubValues = new TElStringList();
					SplitValue(ref SubValues, Value);
					prev = "";
					for (int stop = SubValues.Count, I = 0; I < stop; I++)
					{
						// Stars only separate pieces. A star directly after another star adds an
						// ANY piece with empty content, as in 'a**b'.
						if ((string)SubValues[I] == "*")
						{
							if (prev == "*")
							{
								_st_T = (TElASN1SimpleTag) ValueTag.GetField(ValueTag.AddField(false));
								((TElASN1CustomTag)_st_T).TagId = (byte)LDAP_SUBSTRING_ANY;
								_st_T.Content = EmptyArray();
							}
						}
						else
						{
							_st_T = (TElASN1SimpleTag) ValueTag.GetField(ValueTag.AddField(false));
							if (I == 0)
								((TElASN1CustomTag)_st_T).TagId = (byte)LDAP_SUBSTRING_INITIAL;
							else if (I < (SubValues.Count - 1))
								((TElASN1CustomTag)_st_T).TagId = (byte)LDAP_SUBSTRING_ANY;
							else
								((TElASN1CustomTag)_st_T).TagId = (byte)LDAP_SUBSTRING_FINAL;
							_st_T.Content = SBStrUtils.__Global.StrToUTF8((string)SubValues[I]);
						}
						prev = (string)SubValues[I];
					}
				}
				finally
				{
					// FreeAndNil takes an object by ref, hence the temporary variable. Being in
					// finally, it releases the list even when building a tag throws.
					object tempRef_SubValues = SubValues;
					SBUtils.__Global.FreeAndNil(ref tempRef_SubValues);
					SubValues = (TElStringList)tempRef_SubValues;
					prev = "";
				}
			}
			catch (Exception E)
			{
				if (DefaultExceptionHandler(E))
					throw;
				throw new EElLDAPSFilterError(SInternalError + E.Message);
			}
		}

		/// <summary>
		/// Appends to List each run of non-star characters, plus a separate '*' entry for every
		/// star, keeping their order: 'ab*c*' gives ab, *, c, *. A null or empty s adds nothing,
		/// and List is appended to, not cleared.
		/// </summary>
		public static void SplitValue(ref TElStringList List, string s)
		{
			string Word = "";
			for (int stop = (s != null ? s.Length : 0) - 1, I = 0; I <= stop; I++)
			{
				if (s[I] == '*')
				{
					if (Word != "")
					{
						List.Add(Word);
						Word = "";
					}
					List.Add("*");
				}
				else
					Word = Word + s[I];
			}
			// Flushes a trailing run that no star ended.
			if (Word != "")
				List.Add(Word);
			Word = "";
		}
		
		/// <summary>
		/// Walks a string of one or more parenthesised filters and appends each to Tag. Characters
		/// outside groups, including each closing ')', are stepped over one at a time. For
		/// '(&amp;(cn=a)(sn=b))' the group is '&amp;(cn=a)(sn=b)'. That adds an AND tag, then a
		/// recursive call on '(cn=a)(sn=b)' puts two equality filters under it.
		/// </summary>
		public static void PutFilterList(ref TElASN1ConstrainedTag Tag, string s)
		{
			TElASN1ConstrainedTag Field;
			string group = null;
			int Offset;
			int Pos0;
			int Pos1;
			int LDAPFilterType;

			try
			{
				Offset = 0;
				while (Offset < (s != null ? s.Length : 0))
				{
					if (s[Offset] == '(')
					{
						// Pos0 is the index in s of the matching ')', and Pos1 the length of the
						// text between the parentheses. Offset then lands on that ')'. In the
						// example above, Pos0 is 14, Pos1 is 13 and Offset becomes 14.
						Pos0 = FindRightParen(s, Offset + 1);
						Pos1 = Pos0 - Offset - 1;
						group = StringSubstring(s, Offset + 1, Pos1);
						Offset = Offset + Pos1 + 1;
						// A group that starts with a letter or digit is a leaf filter; any other
						// group must start with &, | or !.
						if (IsAlnum(group[0]))
							PutSimpleFilter(ref Tag, group);
						else
						{
							switch (group[0])
							{
								case '&':
									LDAPFilterType = LDAP_FILTER_AND;
									break;
								case '|':
									LDAPFilterType = LDAP_FILTER_OR;
									break;
								case '!':
									LDAPFilterType = LDAP_FILTER_NOT;
									break;
								default:
									throw new EElLDAPSFilterError(SInvalidFilterString);
							}
							try
							{
								Field = (TElASN1ConstrainedTag) Tag.GetField(Tag.AddField(true));
								((TElASN1CustomTag)Field).TagId = (byte)LDAPFilterType;
							}
							catch (Exception E)
							{
								if (DefaultExceptionHandler(E))
									throw;
								throw new EElLDAPSFilterError(SInternalError + E.Message);
							}
							// Removing the operator leaves a list of parenthesised subfilters,
							// which the recursive call adds as children of Field.
							group = StringRemove(group, 0, 1);
							PutFilterList(ref Field, group);
						}
					}
				else
					Offset++;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref group);
			}
		}
		
		/// <summary>
		/// These character tests compare the byte value of c with the given ranges.
		/// </summary>
		public static bool IsDigit(char c)
		{
			return (((byte)c) >= '0') && (((byte)c) <= '9');
		}
		
		public static bool IsHexLower(char c)
		{
			return (((byte)c) >= 'a') && (((byte)c) <= 'f');
		}
		
		public static bool IsHexUpper(char c)
		{
			return (((byte)c) >= 'A') && (((byte)c) <= 'F');
		}

		public static bool IsHex(char c)
		{
			return IsDigit(c) || IsHexLower(c) || IsHexUpper(c);
		}
		
		public static bool IsLower(char c)
		{
			return (((byte)c) >= 'a') && (((byte)c) <= 'z');
		}
		
		public static bool IsUpper(char c)
		{
			return (((byte)c) >= 'A') && (((byte)c) <= 'Z');
		}
		
		public static bool IsAlpha(char c)
		{
			return IsLower(c) || IsUpper(c);
		}
		
		public static bool IsAlnum(char c)
		{
			return IsAlpha(c) || IsDigit(c);
		}
		
		public static bool IsLdh(char c)
		{
			return IsAlnum(c) || (c == '-');
		}
		
		/// <summary>
		/// Only space, CR and LF count as space; a tab does not.
		/// </summary>
		public static bool IsSpace(char c)
		{
			return (c == ' ') || (c == '\r') || (c == '\n');
		}
		
		/// <summary>
		/// Returns 0 to 15 for a hex digit and -1 otherwise. Subtracting 55 maps 'A' (65) to 10 and
		/// subtracting 87 maps 'a' (97) to 10, so 'F' gives 15.
		/// </summary>
		public static int Hex2Value(char c)
		{
			int result;
			if (IsDigit(c))
			{
				result = c - '0';
				return result;
			}
			if (IsHexUpper(c))
			{
				result = c - 55;
				return result;
			}
			if (IsHexLower(c))
			{
				result = c - 87;
				return result;
			}
			return -1;
		}

		/// <summary>
		/// Returns how many bytes the length field of the outer SEQUENCE (0x30) occupies, counting
		/// the first length byte. A second byte up to 128 is the length itself, giving 1. Values
		/// 129 to 132 mean one to four more length bytes follow, giving 2 to 5. Fewer than 2 bytes,
		/// another first byte, or a second byte above 132 raise SB_LDAP_ERROR_WRONG_MESSAGE.
		/// </summary>
		public static int GetMessageLenSize(ref byte[] Buf, int Size)
		{
			int result = -1;
			if (((Size < 2) || (Buf[0] != 0x30)) || (Buf[1] > 132))
				throw new EElLDAPSClientError(SB_LDAP_ERROR_WRONG_MESSAGE, SWrongMessageError);
			switch (Buf[1])
			{
				default:
					if (Buf[1] <= 128)
						result = 1;
					break;
				case 129:
					result = 2;
					break;
				case 130:
					result = 3;
					break;
				case 131:
					result = 4;
					break;
				case 132:
					result = 5;
					break;
			}
			return result;
		}
		
		/// <summary>
		/// Returns the whole size of a message (tag, length field and content) from its first
		/// bytes. Example: 30 82 01 2C gives 1 + 3 + 300.
		/// </summary>
		public static int GetMessageLen(ref byte[] Buf, int Size)
		{
			int LenSize = GetMessageLenSize(ref Buf, Size);
			if (LenSize == 1)
				return 2 + Buf[1];
			// Buf must hold every length byte, indices 2 to LenSize, before they are read.
			if (Size < LenSize + 1)
				throw new EElLDAPSClientError(SB_LDAP_ERROR_WRONG_MESSAGE, SWrongMessageError);
			int Len = 0;
			// Length bytes are read big-endian; 30 81 90 gives Len 144 and a total of 1 + 2 + 144.
			for (int i = 2; i <= LenSize; i++)
				Len = (Len << 8) | Buf[i];
			return 1 + LenSize + Len;
		}

		/// <summary>
		/// Returns the tag byte of the protocol operation, which follows the messageID INTEGER
		/// inside the outer SEQUENCE. Offset 2 + LenSize is the messageID's length byte, read as a
		/// single byte. Skipping that many content bytes reaches the operation tag. For 30 0C 02 01
		/// 05 60, Offset is 3, Len is 1, Offset becomes 5, and the result is 0x60 = 96, a bind
		/// request.
		/// </summary>
		public static int GetMessageType(ref byte[] Buf, int Size)
		{
			int Len;
			int Offset;
			int result;

			Offset = 2 + GetMessageLenSize(ref Buf, Size);
			if (Size < Offset)
				throw new EElLDAPSClientError(SB_LDAP_ERROR_WRONG_MESSAGE, SWrongMessageError);
			Len = Buf[Offset];
			Offset = Offset + Len + 1;
			if (Size < Offset)
				throw new EElLDAPSClientError(SB_LDAP_ERROR_WRONG_MESSAGE, SWrongMessageError);
			result = Buf[Offset];
			return result;
		}
		
		/// <summary>
		/// Works on the caller's array reference. Whether the array is shrunk to zero length and
		/// whether the reference is set to null each depend on the global flags tested below.
		/// </summary>
		public static void ReleaseAttributes(ref TElLDAPPartialAttribute[] aAttrs)
		{
			if (aAttrs != null)
			{
				if (SBUtils.__Global.DisposeArraysOnRelease && SBUtils.__Global.UseArrayResize)
					Array.Resize(ref aAttrs, 0);
				if (NullizeArraysOnRelease)
					aAttrs = null;
			}
		}
		
		/// <summary>
		/// Starts with Balance 1 because the '(' just before Offset is already counted. Returns the
		/// index of the ')' that brings Balance to 0; for '(a(b))' with Offset 1 that is 5. If the
		/// string ends first, the filter is unbalanced and a filter error is raised.
		/// </summary>
		internal static int FindRightParen(string s, int Offset)
		{
			int Balance = 1;
			int result;
			for (int stop = (s != null ? s.Length : 0) - 1, I = Offset; I <= stop; I++)
			{
				if (s[I] == '(')
					Balance++;
				else if (s[I] == ')')
					Balance--;
				if (Balance == 0)
				{
					result = I;
					return result;
				}
			}
			throw new EElLDAPSFilterError(SInvalidFilterString);
		}
	}

	/// <summary>
	/// Declares nothing of its own; it inherits the static members of __Global, so they can also be
	/// named through Unit.
	/// </summary>
	public class Unit : __Global
	{
	}
}
