/*
 * Static helpers for the XML DOM layer. They parse XML fragments into elements or node lists and
 * convert between Base64 or decimal big-integer strings and byte arrays. They also write and read
 * element text through entity-reference nodes, search element trees by local name, namespace or Id
 * attribute, map canonicalization codes to URIs and back, and format and parse XML date-time
 * strings. The class holds only constants, so methods pass data through their arguments and the
 * DOM objects given to them. AddTextToXMLElement and InsertTextBeforeXMLElement create entity
 * nodes named lt, amp or a decimal character code, which GetTextFromXMLElement and
 * GetStrictTextFromXMLElement turn back into characters. The public Id and name searches hand off
 * to private recursive depth-first walkers at the end of the class.
 */
using SBUtils;
using SBMath;
using System;
using System.Text;
using SBXMLDefs;
using SBXMLCore;
using SBEncoding;
using SBStrUtils;

namespace SBXMLUtils
{

#pragma warning disable 1591

public class __Global
{

    /// <summary>
    /// Sentinel for the TimeZoneOffset argument of the three-argument DateTimeToXMLString: passing
    /// this value drops the zone suffix entirely, while 0 writes "Z" and any other value writes a
    /// signed hh:mm offset.
    /// </summary>
    public const int SB_XML_DATETIME_SKIP_TIMEZONE = -1000;

    /// <summary>
    /// Parses Data as the content of a throwaway element and returns a deep copy of its single
    /// child element. It returns null when the fragment has no child, more than one child, or a
    /// non-element child, so "&lt;a/&gt;&lt;b/&gt;" and plain "text" both give null.
    /// </summary>
    public static TElXMLDOMElement ParseElementFromXMLString(string Data, TElXMLDOMDocument Document)
    {
        TElXMLDOMElement Container;
        // The temporary container only serves as a parse target for InnerXML; its name is never
        // exposed because only a clone of its child leaves the method.
        Container = Document.CreateElement(" ");
        try
        {
            Container.InnerXML = Data;
            if ((Container.FirstChild != null) && (Container.FirstChild.NextSibling == null) && (Container.FirstChild is TElXMLDOMElement))
            {
                // A deep clone is returned because the container, and with it the parsed child, is
                // freed in the finally block before the caller sees the result.
                return Container.FirstChild.CloneNode(true) as TElXMLDOMElement;
            }
            else
            {
                return null;
            }
        }
        finally
        {
            // The finally block frees the container on every path, including when assigning
            // InnerXML throws on malformed Data.
            object Obj = Container;
            SBUtils.__Global.FreeAndNil(ref Obj);
            Container = Obj as TElXMLDOMElement;
        }
    }

    /// <summary>
    /// Parses Data as the content of a temporary element and wraps that element's children in a
    /// node list. Unlike ParseElementFromXMLString, the container is not freed when it has
    /// children, because the returned list is built on it.
    /// </summary>
    public static TElXMLDOMNodeList ParseNodeListFromXMLString(string Data, TElXMLDOMDocument Document)
    {
        TElXMLDOMElement Container;
        Container = Document.CreateElement(" ");
        Container.InnerXML = Data;
        TElXMLDOMNodeList Result;
        if (Container.HasChildNodes())
        {
            // The container itself is handed to the list constructor together with a true flag, so
            // the list reads the parsed children straight from this element rather than from
            // copies.
            Result = new TElXMLDOMNodeList(Container as TElXMLDOMNode, true);
        }
        else
        {
            // Only the empty case frees the container here, and null is returned so callers can
            // tell that Data held no nodes.
            object Obj = Container;
            SBUtils.__Global.FreeAndNil(ref Obj);
            Container = Obj as TElXMLDOMElement;
            Result = null;
        }
        return Result;
    }

    internal const string SXMLFailedBase64Encode = "Encode to Base64 failed.";
    internal const string SXMLFailedBase64Decode = "Decode from Base64 failed.";

	/// <summary>
	/// Encodes Buf as Base64 text and returns "" for an empty or null buffer. A failure of the
	/// sizing-then-encoding sequence raises EElXMLError.
	/// </summary>
	public static string ConvertToBase64String(byte[] Buf)
    {
        byte[] B = null;
        int I;
        if (SBUtils.__Global.Length(Buf) == 0)
        {
            return "";
        }
        I = 0;
        try
        {
            SBEncoding.__Global.Base64Encode(Buf, ref B, ref I, false);

            SBUtils.__Global.SetLength(ref B, I);

            // The second call writes into the buffer sized from the first call, and only this
            // call's success is checked.
            if (!SBEncoding.__Global.Base64Encode(Buf, ref B, ref I, false))
            {
                throw new EElXMLError(725249, SXMLFailedBase64Encode);
            }

            // Trims B to the length the encoder reported, so no unused trailing bytes reach the
            // string conversion.
            SBUtils.__Global.SetLength(ref B, I);

            return SBUtils.__Global.StringOfBytes(B);
        }
        finally
        {
            // The temporary byte buffer is released whether encoding succeeded or threw.
            SBUtils.__Global.ReleaseArray(ref B);
        }
    }

    /// <summary>
    /// Decodes Base64 text into bytes, ignoring spaces, line breaks and other characters with code
    /// 32 or below, so text wrapped across lines decodes the same as one unbroken line. Empty or
    /// null input yields an empty array instead of an error.
    /// </summary>
    public static byte[] ConvertFromBase64String(string S)
    {
        byte[] Result = null;
        byte[] Q = null;
        int _i, J;
        if (SBUtils.__Global.Length(S) == 0)
        {
            SBUtils.__Global.SetLength(ref Q, 0);
            return Q;
        }

        // Result is first sized to the full string length as an upper bound on the filtered
        // character count, then cut down to J once the filter loop ends.
        SBUtils.__Global.SetLength(ref Result, SBUtils.__Global.Length(S));
        try
        {
            J = 0;
            unchecked
            {
                for (_i = 0; _i < S.Length - 1 + 1; _i++)
                {
                    // Each character is narrowed to a byte before the comparison, so only its low
                    // 8 bits are tested and stored; characters with code 32 or below are dropped.
                    if ((byte)S[_i + 0] > (uint)32)
                    {
                        Result[J] = (byte)S[_i + 0];
                        J ++;
                    }
                }
            }
            SBUtils.__Global.SetLength(ref Result, J);
            _i = 0;
            // As in ConvertToBase64String, this first decode only sets _i, which is used to size
            // Q; its return value is not checked.
            SBEncoding.__Global.Base64Decode(Result, ref Q, ref _i);
            SBUtils.__Global.SetLength(ref Q, _i);

            // A non-zero return from the second decode counts as failure, and the filtered copy is
            // still released by the finally block before the error propagates.
            if (SBEncoding.__Global.Base64Decode(Result, ref Q, ref _i) != 0)
            {
                throw new EElXMLError(725250, SXMLFailedBase64Decode);
            }

            SBUtils.__Global.SetLength(ref Q, _i);
        }
        finally
        {
            SBUtils.__Global.ReleaseArray(ref Result);
        }
        return Q;
    }

    internal const string SXMLFailedIdExtract = "Failed to extract Id (bad local URI).";

    /// <summary>
    /// Turns a byte buffer into a decimal string through a TLInt. It prints nine-digit groups, adds
    /// a leading "-" when the integer's Sign is false, and returns "0" when the value is zero or
    /// Buf is empty. The three TLInt temporaries are destroyed in the finally block on every path.
    /// </summary>
    public static string ConvertBinaryToBigInt(byte[] Buf, bool AllowNegativeNumbers)
    {
        TLInt Int;
        TLInt Div;
        TLInt R;
        SBMath.__Global.LCreate(out Int);
        SBMath.__Global.LCreate(out Div);
        SBMath.__Global.LCreate(out R);
        string Result = "";
        byte[] B = null;
        try
        {
            if (SBUtils.__Global.Length(Buf) > 0)
            {
                // When negatives are not allowed and the first byte has its top bit set, a zero
                // byte is placed in front of a copy of Buf before conversion, so the first byte
                // handed to PointerToLInt no longer has that bit set.
                if (!AllowNegativeNumbers && (Buf[0] >= (uint)128))
                {
                    SBUtils.__Global.SetLength(ref B, SBUtils.__Global.Length(Buf) + 1);
                    B[0] = 0;
                    SBUtils.__Global.SBMove(Buf, 0, B, 1, SBUtils.__Global.Length(Buf));
                    SBUtils.__Global.PointerToLInt(ref Int, B);
                    SBUtils.__Global.ReleaseArray(ref B);
                }
                else
                {
                    SBUtils.__Global.PointerToLInt(ref Int, Buf);
                }
            }

            Div.Length = 1; Div.Digits[0] = 10;
            while (true)
            {
                if (SBMath.__Global.LNull(Int))
                {
                    break;
                }

                // Each pass divides Int by 1000000000, keeping the quotient in Div, which is
                // copied back into Int, and the remainder group in R. Groups are prepended, so the
                // lowest group is written first and ends up rightmost.
                SBMath.__Global.LDivSh(Int, 1000000000, Div, R);
                SBMath.__Global.LCopy(ref Int, Div);
                if (!SBMath.__Global.LNull(Int))
                {
                    // Every group except the most significant one is zero-padded to nine digits;
                    // for 1234567890123 the first pass writes "567890123" and the last pass writes
                    // "1234" unpadded, giving "1234567890123".
                    Result = ((R.Length == 1) ? R.Digits[0] : (uint)0).ToString("D9") + Result;
                }
                else
                {
                    if (R.Length == 1)
                    {
                        Result = SBStrUtils.__Global.IntToStr((long)R.Digits[0]) + Result;
                    }
                }
            }
            // The sign is read after the loop from the TLInt that held the value; a false Sign
            // marks the number as negative.
            if (!Int.Sign)
                Result = "-" + Result;

            // A zero value makes the loop stop before appending anything, so this fallback
            // supplies the "0".
            if (SBUtils.__Global.Length(Result) == 0)
                Result = "0";

        }
        finally
        {
            SBMath.__Global.LDestroy(ref R);
            SBMath.__Global.LDestroy(ref Div);
            SBMath.__Global.LDestroy(ref Int);
        }

        return Result;
    }

    /// <summary>
    /// Parses a decimal string, optionally signed with '-', into the byte form produced by
    /// LIntToPointer, then strips redundant leading zero bytes. When AllowHexNumbers is set, a
    /// value starting with '0', or one that fails the decimal parse, is handed to LInit instead.
    /// </summary>
    public static byte[] ConvertBigIntToBinary(string Value, bool AllowHexNumbers)
    {
        TLInt Int;
        TLInt X;
        TLInt P;
        TLInt R;
        string S;
        byte[] Result = null;
        byte[] B = null;
        int I;
        bool U;

        SBMath.__Global.LCreate(out Int);
        SBMath.__Global.LCreate(out X);
        SBMath.__Global.LCreate(out P);
        SBMath.__Global.LCreate(out R);
        try
        {
            // An empty value, or a hex-allowed value beginning with '0', skips the digit loop and
            // goes straight to LInit.
            if (SBUtils.__Global.Length(Value) == 0 || (AllowHexNumbers && (Value[0] == '0')))
            {
                SBMath.__Global.LInit(ref Int, Value);
            }
            else
            {
                try
                {
                    // A leading '-' is removed before the digit loop and recorded in U, which
                    // becomes the integer's Sign: true for unsigned input, false for negative
                    // input.
                    if (Value[0] == '-')
                    {
                        S = SBStrUtils.__Global.StringSubstring(Value, 1);
                        U = false;
                    }
                    else
                    {
                        S = Value;
                        U = true;
                    }


                    SBMath.__Global.LZero(ref Int); X.Length = 1; X.Digits[0] = 10; P.Length = 1;
                    unchecked
                    {
                        for (I = 0; I <= SBUtils.__Global.Length(S) - 1; I++)
                        {
                            // Horner step: Int = Int * 10 + digit, with the product going through
                            // R and the single-digit value P. A character that StrToInt rejects
                            // throws here and moves control to the catch block below.
                            SBMath.__Global.LMult(Int, X, ref R); P.Digits[0] = (uint)SBStrUtils.__Global.StrToInt(new string(S[I + 0], 1));
                            SBMath.__Global.LAdd(R, P, ref Int);
                        }
                    }

                    Int.Sign = U;
                    SBUtils.__Global.ReleaseString(ref S);
                }
                catch (Exception E)
                {
                    // The parse error is rethrown when hex numbers are not allowed, or when
                    // DefaultExceptionHandler returns true for it; only otherwise does the method
                    // retry the whole original Value with LInit.
                    if (!AllowHexNumbers || SBUtils.__Global.DefaultExceptionHandler(E))
                    {
                        throw;
                    }

                    SBMath.__Global.LInit(ref Int, Value);
                }
            }

            SBUtils.__Global.LIntToPointer(Int, ref B);
        }

        finally
        {
            SBMath.__Global.LDestroy(ref R);
            SBMath.__Global.LDestroy(ref P);
            SBMath.__Global.LDestroy(ref X);
            SBMath.__Global.LDestroy(ref Int);
        }

        I = 0;
        // Drops a leading zero byte only while the byte after it is below 0x80, and always keeps
        // at least one byte. For example {00,00,7F} becomes {7F}, while {00,00,80} stops at
        // {00,80}, so a zero stays in front of a byte whose top bit is set.
        while (((I + 1) < SBUtils.__Global.Length(B)) && (B[I + 0] == 0) && (B[I + 1] < 0x80)) 
            I ++;
        if (I > 0)
        {
            SBUtils.__Global.SetLength(ref Result, SBUtils.__Global.Length(B) - I);
            SBUtils.__Global.SBMove(B, I, Result, 0, SBUtils.__Global.Length(Result));
        }
        else
        {
            Result = B;

        }

        SBUtils.__Global.ReleaseArray(ref B);
        return Result;
    }

    /// <summary>
    /// Converts Value to bytes by parsing it with LInit and writing the TLInt out through
    /// LIntToPointer; the TLInt is destroyed even if parsing throws.
    /// </summary>
    public static byte[] ConvertHexToBinary(string Value)
    {
        TLInt Number;
        byte[] Result = null;
        SBMath.__Global.LCreate(out Number);
        try
        {
            SBMath.__Global.LInit(ref Number, Value);
            SBUtils.__Global.LIntToPointer(Number, ref Result);
        }
        finally
        {
            SBMath.__Global.LDestroy(ref Number);
        }
        return Result;
    }

    /// <summary>
    /// Appends Text to Element as a run of child nodes. Characters '&lt;', '&amp;' and NUL each
    /// become an entity-reference node named "lt", "amp" or "0", and every stretch between them
    /// becomes a text node. For example "a&lt;b" gives text "a", entity lt, then text "b". A null
    /// Element raises EElXMLError; empty or null Text adds nothing.
    /// </summary>
    public static void AddTextToXMLElement(string Text, TElXMLDOMElement Element)
    {
        TElXMLDOMNode NewNode;
        if (Element == null)
        {
            throw new EElXMLError(725003, "No XML element available.");
        }
        TElXMLDOMDocument Document = Element.OwnerDocument;

        while (SBUtils.__Global.Length(Text) > 0)
        {
            int I = 0;
            char C;
            while ((I < SBUtils.__Global.Length(Text)))
            {
                C = Text[I + 0];
                if ((C == '\0') || (C == '<') || (C == '&'))
                    break;

                I = (int)(I + 1);
            }

            if (I >= SBUtils.__Global.Length(Text))
            {
                // No special character remains, so the whole rest becomes one text node and
                // emptying Text ends the outer loop.
                NewNode = Document.CreateTextNode(Text);
                Text = "";
                Element.AppendChild(NewNode);
            }
            else
            {
                if (I > 0)
                {
                    NewNode = Document.CreateTextNode(SBStrUtils.__Global.StringSubstring(Text, 0, I));
                    Element.AppendChild(NewNode);

                }
                C = Text[I + 0];
                // Text is cut past the special character before its entity node is built, so each
                // outer pass makes progress even when the special character comes first.
                Text = SBStrUtils.__Global.StringSubstring(Text, I + 1);
                // The entity reference is created under a placeholder name and its NodeValue is
                // then set to the real entity name, which the text readers below compare against.
                NewNode = Document.CreateEntityReference(" ");
                if (C == '<')
                    NewNode.NodeValue = "lt";
                else if (C == '&')
                    NewNode.NodeValue = "amp";
                else
                    NewNode.NodeValue = SBStrUtils.__Global.IntToStr((int)C);

                Element.AppendChild(NewNode);

            }
        }
    }

    /// <summary>
    /// Does the same splitting into text and entity-reference nodes as AddTextToXMLElement, but
    /// inserts each piece before Ref inside Element. Every piece goes in front of the same Ref, so
    /// the pieces keep their original order and all sit directly before Ref.
    /// </summary>
    public static void InsertTextBeforeXMLElement(string Text, TElXMLDOMElement Element, TElXMLDOMNode Ref)
    {
        TElXMLDOMNode NewNode;
        if (Element == null)
        {
            throw new EElXMLError(725003, "No XML element available.");
        }
        TElXMLDOMDocument Document = Element.OwnerDocument;

        while (SBUtils.__Global.Length(Text) > 0)
        {
            int I = 0;
            char C;
            while ((I < SBUtils.__Global.Length(Text)))
            {
                C = Text[I + 0];
                if ((C == '\0') || (C == '<') || (C == '&'))
                    break;

                I = (int)(I + 1);
            }

            if (I >= SBUtils.__Global.Length(Text))
            {
                NewNode = Document.CreateTextNode(Text);
                Text = "";
                Element.InsertBefore(NewNode, Ref);
            }
            else
            {
                if (I > 0)
                {
                    NewNode = Document.CreateTextNode(SBStrUtils.__Global.StringSubstring(Text, 0, I));
                    Element.InsertBefore(NewNode, Ref);
                }
                C = Text[I + 0];
                Text = SBStrUtils.__Global.StringSubstring(Text, I + 1);
                NewNode = Document.CreateEntityReference(" ");
                if (C == '<')
                    NewNode.NodeValue = "lt";
                else if (C == '&')
                    NewNode.NodeValue = "amp";
                else
                    NewNode.NodeValue = SBStrUtils.__Global.IntToStr((int)C);

                Element.InsertBefore(NewNode, Ref);
            }

        }

    }

    /// <summary>
    /// Rebuilds the text of Element from its direct children only. Text and CDATA nodes (DOM node
    /// types 3 and 4) contribute their Data, and entity references (type 5) are turned back into
    /// characters. Elements, comments and all other node types are skipped without error, and a
    /// null Element yields "".
    /// </summary>
    public static string GetTextFromXMLElement(TElXMLDOMElement Element)
    {
        TElXMLDOMNode CurNode;
        string S, T;
        bool Rld;

        string Result = "";
        if (Element == null)
            return Result;

        S = null;
        T = null;
        try
        {
            CurNode = Element.FirstChild;
            while (CurNode != null)
            {
                if (CurNode.NodeType == 3 ||
                    CurNode.NodeType == 4)
                {
                    Rld = false;
                    // Character data that is not loaded is reloaded just long enough to read Data
                    // and then unloaded again, so the node ends up in the same loaded state it
                    // started in.
                    if (!((CurNode as TElXMLDOMCharacterData).Loaded))
                    {
                        (CurNode as TElXMLDOMCharacterData).ReloadData(7);
                        Rld = true;
                    }
                    Result += (CurNode as TElXMLDOMCharacterData).Data;
                    if (Rld)
                    {
                        (CurNode as TElXMLDOMCharacterData).UnloadData(7);
                    }
                }
                else if (CurNode.NodeType == 5)
                {
                    S = CurNode.NodeValue;
                    if (S == "apos")
                        T = "\'";
                    else if (S == "amp")
                        T = "&";
                    else if (S == "lt")
                        T = "<";
                    else if (S == "gt")
                        T = ">";
                    else if (S == "quot")
                        T = "\"";
                    else if (SBStrUtils.__Global.StrToIntDef(S, -1) >= 0)
                        T = new string((char)((ushort)(SBStrUtils.__Global.StrToInt(S))), 1);
                    else
                        T = "&" + S + ";";
                    Result = Result + T;

                }
                CurNode = CurNode.NextSibling;

            }

        }
        finally
        {
            SBUtils.__Global.ReleaseString(ref S);
            SBUtils.__Global.ReleaseString(ref T);
        }
        return Result;
    }

    /// <summary>
    /// Same reconstruction as GetTextFromXMLElement, but stricter: a null Element throws instead of
    /// returning "", and any direct child other than text, CDATA, entity reference or comment (type
    /// 8) aborts with EElXMLError. Comments are allowed and contribute nothing.
    /// </summary>
    public static string GetStrictTextFromXMLElement(TElXMLDOMElement Element)
    {
        TElXMLDOMNode CurNode;
        string S, T;
        bool Rld;

        string Result = "";
        if (Element == null)
        {
            throw new EElXMLError(725003, "No XML element available.");
        }

        S = null;
        T = null;
        try
        {
            CurNode = Element.FirstChild;
            while (CurNode != null)
            {
                if (CurNode.NodeType == 3 ||
                    CurNode.NodeType == 4)
                {
                    Rld = false;
                    if (!((CurNode as TElXMLDOMCharacterData).Loaded))
                    {
                        (CurNode as TElXMLDOMCharacterData).ReloadData(7);
                        Rld = true;
                    }
                    Result += (CurNode as TElXMLDOMCharacterData).Data;
                    if (Rld)
                    {
                        (CurNode as TElXMLDOMCharacterData).UnloadData(7);
                    }
                }
                else if (CurNode.NodeType == 5)
                {
                    S = CurNode.NodeValue;
                    if (S == "apos")
                        T = "\'";
                    else if (S == "amp")
                        T = "&";
                    else if (S == "lt")
                        T = "<";
                    else if (S == "gt")
                        T = ">";
                    else if (S == "quot")
                        T = "\"";
                    else if (SBStrUtils.__Global.StrToIntDef(S, -1) >= 0)
                        T = new string((char)((ushort)(SBStrUtils.__Global.StrToInt(S))), 1);
                    else
                        T = "&" + S + ";";
                    Result = Result + T;

                }
                else if (CurNode.NodeType != 8)
                {
                    throw new EElXMLError(725009, "Invalid XML element.");
                }
                CurNode = CurNode.NextSibling;

            }

        }
        finally
        {
            SBUtils.__Global.ReleaseString(ref S);
            SBUtils.__Global.ReleaseString(ref T);
        }
        return Result;
    }

    /// <summary>
    /// Returns the first direct child element whose LocalName equals LocalName exactly, comparing
    /// case-sensitively and ignoring namespace. It returns null for a null Element or when no child
    /// matches, and does not search grandchildren.
    /// </summary>
    public static TElXMLDOMElement FindChildElementByLocalName(TElXMLDOMElement Element, string LocalName)
    {
        TElXMLDOMNode Node;

        TElXMLDOMElement Result = null;
        if (Element == null)
            return Result;

        Node = Element.FirstChild;
        while (Node != null)
        {
            if (Node.NodeType == 1 && Node.LocalName == LocalName)
            {
                Result = Node as TElXMLDOMElement;
                break;
            }
            Node = Node.NextSibling;
        }
        return Result;
    }

    /// <summary>
    /// Returns the first direct child element whose local name matches Name case-insensitively and
    /// whose namespace either equals NamespaceURI, or is accepted through DefaultPrefix. The prefix
    /// route applies only when Element resolves DefaultPrefix to an empty namespace and the child
    /// carries exactly that prefix. A null Element gives null.
    /// </summary>
    public static TElXMLDOMElement FindChildElement(TElXMLDOMElement Element, string Name, string NamespaceURI, string DefaultPrefix)
    {
        TElXMLDOMNode Node;
        string NSlcase, Elcase;

        TElXMLDOMElement Result = null;
        if (Element == null)
        {
            return Result;
        }

        // NSlcase is the namespace DefaultPrefix currently resolves to at Element. Only when it is
        // empty does the prefix comparison in the loop apply.
        NSlcase = Element.GetCurrentNSURI(DefaultPrefix);
        Elcase = SBStrUtils.__Global.StringToLowerInvariant(Name);
        try
        {
            Node = Element.FirstChild;
            while (Node != null)
            {
                // Local names are lower-cased on both sides with the invariant culture, so
                // "Signature" and "signature" match. The namespace check is case-sensitive.
                if ((Node.NodeType == 1 && SBStrUtils.__Global.StringToLowerInvariant(Node.LocalName) == Elcase) &&
                    ((Node.NamespaceURI == NamespaceURI) || ((SBStrUtils.__Global.StringIsEmpty(NSlcase) && (Node.Prefix == DefaultPrefix)))))
                {
                    Result = Node as TElXMLDOMElement;
                    break;
                }

                Node = Node.NextSibling;
            }
        }
        finally
        {
            SBUtils.__Global.ReleaseString(ref NSlcase);
            SBUtils.__Global.ReleaseString(ref Elcase);
        }
        return Result;
    }

    /// <summary>
    /// Returns RootElement itself when one of its attributes Id, id or ID equals ID; otherwise
    /// searches descendants depth-first in document order and returns the first match. A null root
    /// or a null or empty ID gives null.
    /// </summary>
    public static TElXMLDOMElement FindElementById(TElXMLDOMElement RootElement, string ID)
    {
        if ((RootElement == null) || ((string.IsNullOrEmpty(ID))))
        {
            return null;
        }

        if ((RootElement["Id"] == ID) || (RootElement["id"] == ID) || (RootElement["ID"] == ID))
        {
            return RootElement;
        }
        else
        {
            return FindChildById(RootElement, ID) as TElXMLDOMElement;
        }
    }

    /// <summary>
    /// Namespace-aware Id lookup. HasMatchingId accepts an Id, ID or id attribute only when its
    /// namespace equals NamespaceURI, or when NamespaceURI is "*". The root is checked first, then
    /// descendants in depth-first document order.
    /// </summary>
    public static TElXMLDOMElement FindElementById(TElXMLDOMElement RootElement, string ID, string NamespaceURI)
    {
        if (HasMatchingId(RootElement, NamespaceURI, ID))
        {
            return RootElement;
        }
        else
        {
            return FindChildByIdNS(RootElement, NamespaceURI, ID) as TElXMLDOMElement;
        }
    }

    /// <summary>
    /// Returns RootElement or its first descendant, in depth-first document order, whose local name
    /// and namespace both equal the given values exactly. The root is dereferenced without a null
    /// check.
    /// </summary>
    public static TElXMLDOMElement FindElementByName(TElXMLDOMElement RootElement, string Name, string NamespaceURI)
    {
        if ((RootElement.LocalName == Name) && (RootElement.NamespaceURI == NamespaceURI))
        {
            return RootElement;
        }
        else
        {
            return FindChildByName(RootElement, Name, NamespaceURI) as TElXMLDOMElement;
        }
    }

    /// <summary>
    /// Extracts the Id from a same-document reference. "#foo" gives "foo", and
    /// "#xpointer(id('foo'))" is cut at the first ')' and stripped of quotes, also giving "foo".
    /// Null or empty URI returns "", while a URI without a leading '#', or an xpointer form with no
    /// ')' or an empty id, raises EElXMLError.
    /// </summary>
    public static string ExtractIdFromLocalURI(string URI)
    {
        int J;

        string Result = "";
        if (string.IsNullOrEmpty(URI))
            return Result;

        if (URI[0] != '#')
        {
            throw new EElXMLError(725251, SXMLFailedIdExtract);
        }

        Result = SBStrUtils.__Global.StringSubstring(URI, 1);
        if (SBStrUtils.__Global.StringStartsWith(Result, "xpointer(id("))
        {
            J = SBStrUtils.__Global.StringIndexOf(Result, ')');
            if (J < 0)
                throw new EElXMLError(725251, SXMLFailedIdExtract);

            // "xpointer(id(" is 12 characters, so the id starts at index 12 and runs up to the ')'
            // at J. For "xpointer(id('foo'))" J is 17 and the substring is "'foo'" of length 5.
            Result = SBStrUtils.__Global.StringSubstring(Result, 12, J - 13 + 1);
            if (SBStrUtils.__Global.StringIsEmpty(Result))
                throw new EElXMLError(725251, SXMLFailedIdExtract);

            Result = Result.Replace("\'", "");
            Result = Result.Replace("\"", "");

        }
        return Result;

    }

    /// <summary>
    /// Same parsing as the throwing overload, but every failure returns false with Id left as "". A
    /// null or empty URI also returns false here, while the other overload returns "".
    /// </summary>
    public static bool ExtractIdFromLocalURI(string URI, out string Id)
    {
        int J;

        Id = "";
        if (string.IsNullOrEmpty(URI))
            return false;

        if (URI[0] != '#')
            return false;

        string Result = SBStrUtils.__Global.StringSubstring(URI, 1);
        if (SBStrUtils.__Global.StringStartsWith(Result, "xpointer(id("))
        {
            J = SBStrUtils.__Global.StringIndexOf(Result, ')');
            if (J < 0)
                return false;

            Result = SBStrUtils.__Global.StringSubstring(Result, 12, J - 13 + 1);
            if (SBStrUtils.__Global.StringIsEmpty(Result))
                return false;

            Result = Result.Replace("\'", "");
            Result = Result.Replace("\"", "");
        }
        Id = Result;
        return true;
    }

    /// <summary>
    /// Reads the element's Id by trying attribute names Id, ID and id in that order and returning
    /// the first non-empty value. A null Element throws.
    /// </summary>
    public static string GetElementId(TElXMLDOMElement Element)
    {
        if (Element == null)
        {
            throw new EElXMLError(725003, "No XML element available.");
        }

        string Result = Element["Id"];
        if (SBStrUtils.__Global.StringIsEmpty(Result))
        {
            Result = Element["ID"];
            if (SBStrUtils.__Global.StringIsEmpty(Result))
            {
                Result = Element["id"];
            }
        }

        return Result;

    }

    /// <summary>
    /// Writes Value into the first existing no-namespace attribute named Id, ID or id, keeping that
    /// spelling. An attribute of another node type, or one in a namespace, is not reused. Only when
    /// none is found is a new attribute named "Id" created.
    /// </summary>
    public static void SetElementId(TElXMLDOMElement Element, string Value)
    {
        TElXMLDOMNode CurAttr;
        if (Element == null)
        {
            throw new EElXMLError(725003, "No XML element available.");
        }

        unchecked
        {
            for (int I = 0; I <= Element.Attributes.Count - 1; I++)
            {
                CurAttr = Element.Attributes.get_ItemDefault(I);
                if ((CurAttr.NodeType == 2 &&
                    ((CurAttr.LocalName == "Id") || (CurAttr.LocalName == "ID") || (CurAttr.LocalName == "id"))) &&
                    SBStrUtils.__Global.StringIsEmpty(CurAttr.NamespaceURI))
                {
                    CurAttr.NodeValue = Value;
                    return;
                }

            }

        }
        Element["Id"] = Value;

    }

    internal const string SXMLBadCanonicalizationMethod = "Bad canonicalization method.";

    /// <summary>
    /// Maps a canonicalization method code to its URI, taken from the DefaultVersion of the
    /// matching xmlCanonicalization constant, or a literal minimal-canonicalization URI for code 5.
    /// URIToCanonicalizationMethod performs the reverse mapping. Codes outside 1 to 7 raise
    /// EElXMLSecurityError.
    /// </summary>
    public static string CanonicalizationMethodToURI(short ACanonicalizationMethod)
    {
        switch (ACanonicalizationMethod)
        {
            case 1:
                return SBXMLDefs.__Global.xmlCanonicalization.DefaultVersion;
            case 2:
                return SBXMLDefs.__Global.xmlCanonicalizationWithComments.DefaultVersion;
            case 6:
                return SBXMLDefs.__Global.xmlCanonicalization_v1_1.DefaultVersion;
            case 7:
                return SBXMLDefs.__Global.xmlCanonicalizationWithComments_v1_1.DefaultVersion;
            case 5:
                return "http://www.w3.org/2000/09/xmldsig#minimal";
            case 3:
                return SBXMLDefs.__Global.xmlCanonicalizationExcl.DefaultVersion;
            case 4:
                return SBXMLDefs.__Global.xmlCanonicalizationExclWithComments.DefaultVersion;
            default:
                throw new EElXMLSecurityError(725057, SXMLBadCanonicalizationMethod);
        }
    }

    /// <summary>
    /// Inverse of CanonicalizationMethodToURI. Null or empty input maps to code 1, the same code as
    /// the xmlCanonicalization URI. The minimal URI is compared with exact string equality, while
    /// the others go through IsEqual. An unrecognized URI raises EElXMLSecurityError.
    /// </summary>
    public static short URIToCanonicalizationMethod(string AURI)
    {
        if (string.IsNullOrEmpty(AURI) || (SBXMLDefs.__Global.xmlCanonicalization.IsEqual(AURI)))
            return 1;

        if (SBXMLDefs.__Global.xmlCanonicalizationWithComments.IsEqual(AURI))
            return 2;

        if (SBXMLDefs.__Global.xmlCanonicalization_v1_1.IsEqual(AURI))
            return 6;

        if (SBXMLDefs.__Global.xmlCanonicalizationWithComments_v1_1.IsEqual(AURI))
            return 7;

        if (AURI == "http://www.w3.org/2000/09/xmldsig#minimal")
            return 5;

        if (SBXMLDefs.__Global.xmlCanonicalizationExcl.IsEqual(AURI))
            return 3;

        if (SBXMLDefs.__Global.xmlCanonicalizationExclWithComments.IsEqual(AURI))
            return 4;

        throw new EElXMLSecurityError(725057, SXMLBadCanonicalizationMethod);
    }

    /// <summary>
    /// Declares NamespaceURI on Element for each space-separated prefix in Prefixes. "#default"
    /// sets the default xmlns attribute and any other token sets xmlns:token, so "ds #default" adds
    /// both xmlns:ds and xmlns with the same URI. Empty tokens from repeated spaces are skipped. A
    /// null Element throws.
    /// </summary>
    public static void AddPrefixes(TElXMLDOMElement Element, string Prefixes, string NamespaceURI)
    {
        string S;
        if (Element == null)
        {
            throw new EElXMLError(725003, "No XML element available.");
        }

        S = Prefixes;
        string Prefix = null;
        try
        {
            while (SBUtils.__Global.Length(S) > 0)
            {
                int J = 0;
                // J stops at the first space, or at the end of S; the text after the space is
                // trimmed, so the next pass starts on the next token.
                while ((J <= S.Length - 1) && (S[J] != ' '))
                    J = (int)(J + 1);
                Prefix = SBStrUtils.__Global.StringTrim(SBStrUtils.__Global.StringSubstring(S, 0, J - 0));
                S = SBStrUtils.__Global.StringTrim(SBStrUtils.__Global.StringSubstring(S, J + 1));
                if (SBStrUtils.__Global.StringIsEmpty(Prefix))
                    continue;

                if (Prefix == "#default")
                {
                    Element.SetAttributeNS("", "xmlns", NamespaceURI);
                }
                else
                {
                    Element.SetAttributeNS("", "xmlns:" + Prefix, NamespaceURI);
                }
            }
        }
        finally
        {
            SBUtils.__Global.ReleaseString(ref S);
            SBUtils.__Global.ReleaseString(ref Prefix);
        }
    }

    /// <summary>
    /// Formats Value as "YYYY-MM-DDThh:mm:ss.fffZ" using the DateTime fields as they are: no time
    /// zone conversion is done, and "Z" is always appended. The year is left-padded to four digits
    /// (800 becomes "0800"), other fields to two, and milliseconds to three (5 becomes "005").
    /// </summary>
    public static string DateTimeToXMLString(System.DateTime Value)
    {
        string DStr, MStr, YStr, _DStr, SS;
        ushort m, mon, d;
        string Result;
        m = (ushort)Value.Year;
        mon = (ushort)Value.Month;
        d = (ushort)Value.Day;
        // Month and day are already below 100, so these modulo steps leave them unchanged; they do
        // bound the text at two digits.
        mon = (ushort)(mon % ((ushort)100));
        d = (ushort)(d % ((ushort)100));
        YStr = null;
        MStr = null;
        DStr = null;
        try
        {
            YStr = m.ToString();
            MStr = mon.ToString();
            DStr = d.ToString();
            while (SBUtils.__Global.Length(YStr) < 4)
                YStr = "0" + YStr;
            if (SBUtils.__Global.Length(MStr) == 1)
                MStr = "0" + MStr;
            if (SBUtils.__Global.Length(DStr) == 1)
                DStr = "0" + DStr;
            Result = YStr + "-" + MStr + "-" + DStr;
            _DStr = null;
            SS = null;
            try
            {
                // YStr, MStr and DStr are reused here for hour, minute and second once the date
                // part has been put into Result.
                YStr = Value.Hour.ToString();
                MStr = Value.Minute.ToString();
                DStr = Value.Second.ToString();
                SS = Value.Millisecond.ToString();
                if (SBUtils.__Global.Length(YStr) == 1)
                    YStr = "0" + YStr;
                if (SBUtils.__Global.Length(MStr) == 1)
                    MStr = "0" + MStr;
                if (SBUtils.__Global.Length(DStr) == 1)
                    DStr = "0" + DStr;
                while (SBUtils.__Global.Length(SS) < 3)
                    SS = "0" + SS;
                Result = Result + "T" + YStr + ":" + MStr + ":" + DStr + "." + SS + "Z";

            }
            finally
            {
                SBUtils.__Global.ReleaseString(ref DStr);
                SBUtils.__Global.ReleaseString(ref _DStr);
                SBUtils.__Global.ReleaseString(ref SS);
            }
        }
        finally
        {
            SBUtils.__Global.ReleaseString(ref YStr);
            SBUtils.__Global.ReleaseString(ref MStr);
            SBUtils.__Global.ReleaseString(ref DStr);
        }
        return Result;
    }

    /// <summary>
    /// Uses offset 0, so every time-bearing format ends with "Z".
    /// </summary>
    public static string DateTimeToXMLString(System.DateTime Value, TSBXMLDateTimeFormat Format)
    {
        return DateTimeToXMLString(Value, Format, 0);
    }

    /// <summary>
    /// Formats Value according to Format, with TimeZoneOffset in minutes. Year, year-month and date
    /// formats return early without time or zone. dfDateTimeExtMin stops at minutes, dfDateTimeExt
    /// at seconds, dfDateTimeMillisec1 writes one fractional digit, and any other format writes
    /// three. The zone is "Z" for 0, empty for SB_XML_DATETIME_SKIP_TIMEZONE, and otherwise a
    /// signed hh:mm.
    /// </summary>
    public static string DateTimeToXMLString(System.DateTime Value, TSBXMLDateTimeFormat Format, int TimeZoneOffset)
    {
        string DStr, MStr, YStr, _DStr, SS, TZStr;
        ushort m, mon, d;
        string Result;
        m = (ushort)Value.Year;
        mon = (ushort)Value.Month;
        d = (ushort)Value.Day;
        mon = (ushort)(mon % 100);
        d = (ushort)(d % 100);
        YStr = null;
        MStr = null;
        DStr = null;
        try
        {
            YStr = m.ToString();
            MStr = mon.ToString();
            DStr = d.ToString();
            while (SBUtils.__Global.Length(YStr) < 4)
                YStr = "0" + YStr;
            if (SBUtils.__Global.Length(MStr) == 1)
                MStr = "0" + MStr;
            if (SBUtils.__Global.Length(DStr) == 1)
                DStr = "0" + DStr;

            // The three date-only formats return here, so the time-zone text is never built for
            // them.
            switch (Format)
            {
                case TSBXMLDateTimeFormat.dfYear:
                    return YStr;
                case TSBXMLDateTimeFormat.dfYearMonth:
                    return YStr + "-" + MStr;
                case TSBXMLDateTimeFormat.dfDate:
                    return YStr + "-" + MStr + "-" + DStr;
                default:
                    Result = YStr + "-" + MStr + "-" + DStr;
                    break;
            }


            if (TimeZoneOffset == 0)
                TZStr = "Z";
            else if (TimeZoneOffset == SB_XML_DATETIME_SKIP_TIMEZONE)
                TZStr = "";
            else
            {
                // The sign is taken first and the offset made positive, so -330 becomes "-05:30"
                // and 90 becomes "+01:30".
                if (TimeZoneOffset < 0)
                {
                    TZStr = "-";
                    TimeZoneOffset = -TimeZoneOffset;
                }
                else
                {
                    TZStr = "+";
                }
                // Hours are taken modulo 24, so an offset of 1500 minutes gives "+01:00"; minutes
                // are always the remainder below 60.
                YStr = SBStrUtils.__Global.IntToStr(TimeZoneOffset / 60 % 24);
                MStr = SBStrUtils.__Global.IntToStr(TimeZoneOffset % 60);
                if (SBUtils.__Global.Length(YStr) == 1)
                    YStr = "0" + YStr;
                if (SBUtils.__Global.Length(MStr) == 1)
                    MStr = "0" + MStr;
                TZStr = TZStr + YStr + ":" + MStr;
            }

            _DStr = null;
            SS = null;
            try
            {
                YStr = Value.Hour.ToString();
                MStr = Value.Minute.ToString();
                DStr = Value.Second.ToString();
                SS = Value.Millisecond.ToString();
                if (SBUtils.__Global.Length(YStr) == 1)
                    YStr = "0" + YStr;
                if (SBUtils.__Global.Length(MStr) == 1)
                    MStr = "0" + MStr;
                if (SBUtils.__Global.Length(DStr) == 1)
                    DStr = "0" + DStr;
                while (SBUtils.__Global.Length(SS) < 3)
                    SS = "0" + SS;
                switch (Format)
                {
                    case TSBXMLDateTimeFormat.dfDateTimeExtMin:
                        return Result + "T" + YStr + ":" + MStr + TZStr;
                    case TSBXMLDateTimeFormat.dfDateTimeExt:
                        return Result + "T" + YStr + ":" + MStr + ":" + DStr + TZStr;
                    case TSBXMLDateTimeFormat.dfDateTimeMillisec1:
                        // The fraction is first zero-padded to three digits, so the single digit
                        // kept is the tenths digit: 45 ms gives "0" and 950 ms gives "9".
                        SS = SBStrUtils.__Global.StringSubstring(SS, 0, 1);
                        break;
                }

                // Formats not handled by the switch, including dfDateTimeMillisec1 after its
                // trimming, fall through to the full form with a fraction.
                Result = Result + "T" + YStr + ":" + MStr + ":" + DStr + "." + SS + TZStr;

            }
            finally
            {
                SBUtils.__Global.ReleaseString(ref DStr);
                SBUtils.__Global.ReleaseString(ref _DStr);
                SBUtils.__Global.ReleaseString(ref SS);
            }
        }
        finally
        {
            SBUtils.__Global.ReleaseString(ref YStr);
            SBUtils.__Global.ReleaseString(ref MStr);
            SBUtils.__Global.ReleaseString(ref DStr);
        }

        return Result;
    }

    /// <summary>
    /// Parses an XML date-time string field by field, cutting S down after each field. Missing
    /// trailing fields default to month 1, day 1 and zeros for the time. A "+hh:mm" or "-hh:mm"
    /// suffix shifts the result by that amount. Null or empty input gives DateTime with zero ticks,
    /// and any parse failure is rethrown as EElXMLError naming the input.
    /// </summary>
    public static System.DateTime XMLStringToDateTime(string Value)
    {
        string S, _S;
        ushort Y, Mo, D, H, Mi, Se, Ms;
        int P;
        bool isMinus;
        System.DateTime Result;

        if (SBStrUtils.__Global.StringIsEmpty(Value))
        {
            Result = new System.DateTime(0);
            return Result;
        }

        S = null;
        _S = null;
        try
        {
            // Scanning starts at index 1, so a '-' in the first position is not taken as the year
            // separator.
            P = 1;
            while ((P <= SBUtils.__Global.Length(Value) - 1) && (Value[P] != '-'))
                P = (int)(P + 1);
            Y = (ushort)SBStrUtils.__Global.StrToInt(SBStrUtils.__Global.StringSubstring(Value, 0, P - 0));
            S = SBStrUtils.__Global.StringSubstring(Value, P + 1);
            Mo = 1;
            D = 1;
            H = 0;
            Mi = 0;
            Se = 0;
            Ms = 0;
            if (SBUtils.__Global.Length(S) > 0)
            {
                P = 1;
                while ((P <= SBUtils.__Global.Length(S) - 1) && (S[P] != '-'))
                    P = (int)(P + 1);
                Mo = (ushort)SBStrUtils.__Global.StrToInt(SBStrUtils.__Global.StringSubstring(S, 0, P - 0));
                S = SBStrUtils.__Global.StringSubstring(S, P + 1);
            }
            if (SBUtils.__Global.Length(S) > 0)
            {
                P = 0;
                // The day ends at 'T' or at the end of the string. When 'T' comes first, P stays
                // 0, no day is read and S is left unchanged.
                while ((P <= SBUtils.__Global.Length(S) - 1) && (S[P] != 'T'))
                    P = (int)(P + 1);
                if (P > 0)
                {
                    D = (ushort)SBStrUtils.__Global.StrToInt(SBStrUtils.__Global.StringSubstring(S, 0, P - 0));
                    S = SBStrUtils.__Global.StringSubstring(S, P + 1);
                }
            }
            if (SBUtils.__Global.Length(S) > 0)
            {
                P = 1;
                while ((P <= SBUtils.__Global.Length(S) - 1) && (S[P] != ':'))
                    P = (int)(P + 1);
                H = (ushort)SBStrUtils.__Global.StrToInt(SBStrUtils.__Global.StringSubstring(S, 0, P - 0));
                S = SBStrUtils.__Global.StringSubstring(S, P + 1);
            }
            if (SBUtils.__Global.Length(S) > 0)
            {
                P = 1;
                // The minute ends at ':' or at the start of a zone or fraction. Only ':' is
                // consumed; any other delimiter stays at the front of S for the next stage. For
                // time "10:20:30.5+02:00" this gives H=10, Mi=20 and leaves "30.5+02:00".
                while ((P <= SBUtils.__Global.Length(S) - 1) && (S[P] != ':') && (S[P] != 'Z') && (S[P] != '+') && (S[P] != '-') && ((S[P] != '.') && (S[P] != ',')))
                    P = (int)(P + 1);
                Mi = (ushort)SBStrUtils.__Global.StrToInt(SBStrUtils.__Global.StringSubstring(S, 0, P - 0));
                if ((P) <= SBUtils.__Global.Length(S) - 1)
                {
                    if (S[P] == ':')
                        S = SBStrUtils.__Global.StringSubstring(S, P + 1);
                    else
                        S = SBStrUtils.__Global.StringSubstring(S, P);
                }
                else
                {
                    S = "";
                }
            }
            if (SBUtils.__Global.Length(S) > 0)
            {
                P = 0;
                // The second runs up to a zone sign or fraction mark; with "30.5+02:00" this gives
                // Se=30 and leaves ".5+02:00".
                while ((P <= SBUtils.__Global.Length(S) - 1) && (S[P] != 'Z') && (S[P] != '+') && (S[P] != '-') && (S[P] != '.') && (S[P] != ','))
                    P = (int)(P + 1);
                if (P > 0)
                {
                    Se = (ushort)SBStrUtils.__Global.StrToInt(SBStrUtils.__Global.StringSubstring(S, 0, P - 0));
                    S = SBStrUtils.__Global.StringSubstring(S, P);
                }
            }
            if ((SBUtils.__Global.Length(S) > 0) && ((S[0] == '.') || (S[0] == ',')))
            {
                P = 1;
                while ((P <= SBUtils.__Global.Length(S) - 1) && (S[P] != 'Z') && (S[P] != '+') && (S[P] != '-') && (S[P] != '.') && (S[P] != ','))
                    P = (int)(P + 1);
                if (P > 1)
                {
                    _S = SBStrUtils.__Global.StringSubstring(S, 1, P - 1 - 0);
                    S = SBStrUtils.__Global.StringSubstring(S, P);
                }
                else
                {
                    _S = "";
                }
                // The fraction digits are right-padded or cut to exactly three, so ".5" gives 500
                // ms and ".12345" gives 123 ms.
                while (SBUtils.__Global.Length(_S) < 3)
                    _S = _S + "0";
                if (SBUtils.__Global.Length(_S) > 3)
                    _S = SBStrUtils.__Global.StringSubstring(_S, 0, 3);
                Ms = (ushort)SBStrUtils.__Global.StrToInt(_S);
            }
            Result = new System.DateTime(Y, Mo, D, H, Mi, Se, Ms);
            // Without a zone or with "Z", the parsed fields are returned unchanged.
            if ((SBUtils.__Global.Length(S) == 0) || (S[0] == 'Z'))
            {
                return Result;
            }
            // isMinus is true for a '+' zone, and in that case the offset is subtracted, so
            // "+02:00" moves the result two hours earlier; a '-' zone adds it.
            isMinus = S[0] == '+';
            P = 2;
            while ((P <= SBUtils.__Global.Length(S) - 1) && (S[P] != ':'))
                P = (int)(P + 1);
            // P stops at the ':' of the zone, so for "+02:00" P is 3, hours come from characters 1
            // to 2 ("02") and minutes from everything after the colon ("00").
            H = (ushort)SBStrUtils.__Global.StrToInt(SBStrUtils.__Global.StringSubstring(S, 1, (P + 1) - 2));
            Mi = (ushort)SBStrUtils.__Global.StrToInt(SBStrUtils.__Global.StringSubstring(S, P + 1));
            if (isMinus)
                Result = Result - new System.TimeSpan(H, Mi, 0);
            else
                Result = Result + new System.TimeSpan(H, Mi, 0);

        }
        catch (Exception _E)
        {
            SBUtils.__Global.ReleaseString(ref S);
            SBUtils.__Global.ReleaseString(ref _S);
            throw new EElXMLError(725252, "Failed to parse XML date time: " + Value + ", Error: " + _E.Message);
        }
        SBUtils.__Global.ReleaseString(ref S);
        SBUtils.__Global.ReleaseString(ref _S);

        return Result;
    }

    internal const string SXMLUnsupportedDateTimeFormat = "Unsupported date time format";

    /// <summary>
    /// Returns the textual pattern for a format. dfDateTimeMillisec1 and dfDateTimeDefault share
    /// one pattern, and any format not listed raises EElXMLError.
    /// </summary>
    public static string DateTimeFormatToString(TSBXMLDateTimeFormat Format)
    {
        string Result;
        if ((Format == TSBXMLDateTimeFormat.dfDateTimeMillisec1) || (Format == TSBXMLDateTimeFormat.dfDateTimeDefault))
            Result = "YYYY-MM-DDThh:mm:ss.sTZD";
        else if (Format == TSBXMLDateTimeFormat.dfDate)
            Result = "YYYY-MM-DD";
        else if (Format == TSBXMLDateTimeFormat.dfYear)
            Result = "YYYY";
        else if (Format == TSBXMLDateTimeFormat.dfYearMonth)
            Result = "YYYY-MM";
        else if (Format == TSBXMLDateTimeFormat.dfDateTimeExtMin)
            Result = "YYYY-MM-DDThh:mmTZD";
        else if (Format == TSBXMLDateTimeFormat.dfDateTimeExt)
            Result = "YYYY-MM-DDThh:mm:ssTZD";
        else
            throw new EElXMLError(725253, SXMLUnsupportedDateTimeFormat);
        return Result;
    }

    /// <summary>
    /// Replaces entity references in Str with characters in one pass. J holds the index of a
    /// pending '&amp;', or -1 when outside an entity. The five predefined names and numeric forms
    /// are decoded. Unknown names, unparseable numbers and an unterminated trailing '&amp;' are
    /// copied through as they were. Null input gives "".
    /// </summary>
    public static string DecodeXMLEntities(string Str)
    {
        string Temp = null;
        StringBuilder Result = new StringBuilder(Str == null ? 0 : Str.Length);
        try
        {
            int I;
            int J = -1;
            unchecked
            {
                for (I = 0; I <= SBUtils.__Global.Length(Str) - 1; I++)
                {
                    if (J < 0)
                    {
                        if (Str[I] == '&')
                        {
                            J = I;
                        }
                        else
                        {
                            Result.Append(Str[I]);
                        }
                    }
                    else
                    {
                        // Inside a pending entity every character other than ';' is skipped,
                        // including another '&', so "&a&b;" is treated as the single name "a&b"
                        // and written back as "&a&b;".
                        if (Str[I] == ';')
                        {
                            Temp = SBStrUtils.__Global.StringSubstring(Str, J + 1, ((I - (J + 1)) - 1) + 1);
                            if (Temp == "apos")
                            {
                                Result.Append('\'');
                            }
                            else if (Temp == "amp")
                            {
                                Result.Append('&');
                            }
                            else if (Temp == "lt")
                            {
                                Result.Append('<');
                            }
                            else if (Temp == "gt")
                            {
                                Result.Append('>');
                            }
                            else if (Temp == "quot")
                            {
                                Result.Append('\"');
                            }
                            else
                            {
                                if (SBUtils.__Global.Length(Temp) > 0 && Temp[0] == '#')
                                {
                                    // J is reused here for the numeric value; 'x' is replaced by
                                    // '$' before StrToIntDef, so "&#x41;" is passed as "$41" and
                                    // "&#65;" as "65". J is reset to -1 below in either case.
                                    J = SBStrUtils.__Global.StrToIntDef(Temp.Substring(1).Replace('x', '$'), -1);
                                    if (J >= 0)
                                    {
                                        Result.Append((char)(ushort)(J));
                                    }
                                    else
                                    {
                                        Result.Append('&');
                                        Result.Append(Temp);
                                        Result.Append(';');
                                    }
                                }
                                else
                                {
                                    Result.Append('&');
                                    Result.Append(Temp);
                                    Result.Append(';');
                                }
                            }
                            J = -1;
                        }
                    }
                }

                // An '&' with no closing ';' leaves J set at the end, and the whole tail from that
                // '&' is appended as literal text.
                if (J >= 0)
                {
                    Result.Append(SBStrUtils.__Global.StringSubstring(Str, J));
                }
                return Result.ToString();
            }
        }
        finally
        {
            SBUtils.__Global.ReleaseString(ref Temp);
            Result = null;
        }
    }

    /// <summary>
    /// Escapes Str for XML text. Control characters below code 32 become "&amp;#x" plus upper-case
    /// hex plus ";", and the characters '"', '&amp;', '&lt;' and '&gt;' become named entities; the
    /// apostrophe and all other characters are kept as they are. Null input gives "".
    /// </summary>
    public static string EncodeXMLEntities(string Str)
    {
        StringBuilder Result = new StringBuilder(Str == null ? 0 : Str.Length);
        int I;
        unchecked
        {
            for (I = 0; I <= SBUtils.__Global.Length(Str) - 1; I++)
            {
                if (Str[I] < 32)
                {
                    Result.Append("&#x");
                    Result.Append(SBStrUtils.__Global.StringToUpperInvariant(SBUtils.__Global.IntToHex(Str[I], 0)));
                    Result.Append(';');
                }
                else
                {
                    if (Str[I] == '\"')
                    {
                        Result.Append("&quot;");
                    }
                    else if (Str[I] == '&')
                    {
                        Result.Append("&amp;");
                    }
                    else if (Str[I] == '<')
                    {
                        Result.Append("&lt;");
                    }
                    else if (Str[I] == '>')
                    {
                        Result.Append("&gt;");
                    }
                    else
                    {
                        Result.Append(Str[I]);
                    }
                }
            }
            string S = Result.ToString();
            Result = null;
            return S;
        }
    }

    /// <summary>
    /// Recursive pre-order search used by FindElementById. Each child element's Id, id and ID
    /// attributes are checked before its subtree is searched, so the first match in document order
    /// wins. Non-element children are skipped, and recursion depth follows element nesting.
    /// </summary>
    private static TElXMLDOMNode FindChildById(TElXMLDOMNode Element, string ID)
    {
        TElXMLDOMNode Node;
        TElXMLDOMNode Result = null;

        Node = Element.FirstChild;
        while (Node != null)
        {
            if (Node.NodeType == 1)
            {
                TElXMLDOMElement Child = Node as TElXMLDOMElement;
                if ((Child["Id"] == ID) || (Child["id"] == ID) || (Child["ID"] == ID))
                {
                    return Node;
                }

                Result = FindChildById(Node, ID);
                if (Result != null)
                {
                    return Result;
                }
            }
            Node = Node.NextSibling;
        }
        return Result;
    }

    /// <summary>
    /// Same walk as FindChildById, but the match test is HasMatchingId, so attribute namespace
    /// takes part in the test.
    /// </summary>
    private static TElXMLDOMNode FindChildByIdNS(TElXMLDOMNode Element, string NamespaceURI, string ID)
    {
        TElXMLDOMNode Node;
        TElXMLDOMNode Result = null;

        Node = Element.FirstChild;
        while (Node != null)
        {
            if (Node.NodeType == 1)
            {
                if (HasMatchingId(Node as TElXMLDOMElement, NamespaceURI, ID))
                {
                    return Node;
                }

                Result = FindChildByIdNS(Node, NamespaceURI, ID);
                if (Result != null)
                {
                    return Result;
                }
            }
            Node = Node.NextSibling;
        }
        return Result;
    }

    /// <summary>
    /// True when Element has an attribute node named Id, ID or id whose namespace equals
    /// NamespaceURI, or when NamespaceURI is "*", and whose value equals ID exactly. Attributes are
    /// checked in order and the first match ends the loop.
    /// </summary>
    private static bool HasMatchingId(TElXMLDOMElement Element, string NamespaceURI, string ID)
    {
        TElXMLDOMNode CurAttr;

        for (int I = 0; I <= Element.Attributes.Count - 1; I++)
        {
            CurAttr = Element.Attributes.get_ItemDefault(I);
            if ((CurAttr.NodeType == 2) &&
                ((CurAttr.LocalName == "Id") || (CurAttr.LocalName == "ID") || (CurAttr.LocalName == "id")) &&
                ((CurAttr.NamespaceURI == NamespaceURI) || (NamespaceURI == "*")) &&
                (CurAttr.NodeValue == ID))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Recursive pre-order search used by FindElementByName; an element is returned only when both
    /// its local name and namespace equal the arguments exactly, and non-element children are
    /// skipped.
    /// </summary>
    private static TElXMLDOMNode FindChildByName(TElXMLDOMNode Element, string Name, string NamespaceURI)
    {
        TElXMLDOMNode Node;
        TElXMLDOMNode Result = null;

        Node = Element.FirstChild;
        while (Node != null)
        {
            if (Node.NodeType == 1)
            {
                if ((Node.LocalName == Name) && (Node.NamespaceURI == NamespaceURI))
                {
                    return Node;
                }

                Result = FindChildByName(Node, Name, NamespaceURI);
                if (Result != null)
                {
                    return Result;
                }
            }
            Node = Node.NextSibling;
        }
        return Result;
    }
}
}
