/*
 * Defines DOM nodes for DTD notations, entity declarations, entity references and processing
 * instructions, each overriding the TElXMLDOMNode hooks for node type, name, parsing, saving,
 * cloning and teardown. Parsing runs on the parser returned by Parser(): a node either records the
 * parser's current LastPos as its start or, on reload, moves the parser back to that stored start,
 * then reads its markup and stores the length consumed. Saving writes through the same Parser()
 * object, and aMethod selects between keeping references as markup (cDOMMethodXML, cDOMMethodText)
 * and expanding them to text. Notation and entity nodes only hold strings and neither parse nor
 * write anything here.
 */
using System;
using SBUtils;
using SBXMLDefs;
using SBXMLParser;
using System.Text.RegularExpressions;using System.Collections.Generic;
using SBStrUtils;
/// <summary>
/// The base unit for XML entities.
/// </summary>
namespace SBXMLCore
{
/// <summary>
/// Holds a notation's name plus public and system identifiers, exposed read-only; within the class
/// only the constructor and CloneNode assign them.
/// </summary>
public class TElXMLDOMNotation : TElXMLDOMNode
{
  // Protected
  protected internal string fNodeName;
  protected internal string fPublicID;
  protected internal string fSystemID;

  protected internal override int GetNodeType()
  {
    return (int)(XmlNodeType.XML_NOTATION_NODE);
  }

  protected internal override string GetLocalName()
  {
    return fNodeName;
  }

  // constructor & destructor

  protected internal TElXMLDOMNotation(TElXMLDOMDocument aOwner) : base(aOwner)
  {
    // Fields start as EmptyXMLString rather than null, so PublicID and SystemID return that value
    // until something assigns them.
    fNodeName = SBXMLDefs.__Global.EmptyXMLString;
    fPublicID = SBXMLDefs.__Global.EmptyXMLString;
    fSystemID = SBXMLDefs.__Global.EmptyXMLString;
  }

  // methods

  protected internal override bool ParseFromStream(Int16 Mode, bool aReload)
  {
    // Notations are not read from markup by this node: it returns false and makes no parser calls,
    // so the parser position is left where it was.
    return false;
  }

  /// <summary>
  /// Writes nothing, so a notation adds no text when the tree is saved.
  /// </summary>
  protected internal override void InternalSaveToStream(Int16 aMethod)
  {
  }

  /// <summary>
  /// Releases each owned string through ReleaseString before the base class tears down the node
  /// itself.
  /// </summary>
  public override void Destroy()
  {
    SBUtils.__Global.ReleaseString( ref fNodeName );
    SBUtils.__Global.ReleaseString( ref fPublicID );
    SBUtils.__Global.ReleaseString( ref fSystemID );
    base.Destroy();
  }

  /// <summary>
  /// Copies the three strings into a new notation owned by aCloneOwner; Deep is not consulted.
  /// </summary>
  public override TElXMLDOMNode CloneNode(bool Deep, TElXMLDOMDocument aCloneOwner)
  {
    TElXMLDOMNotation res = new TElXMLDOMNotation(aCloneOwner);
    res.fNodeName = fNodeName;
    res.fPublicID = fPublicID;
    res.fSystemID = fSystemID;
    return res;
  }

  // properties

  public string PublicID
  {
    get => fPublicID;
  }

  public string SystemID
  {
    get => fSystemID;
  }
} // TElXMLDOMNotation

/// <summary>
/// Holds an entity declaration's name, public and system identifiers and notation name; like the
/// notation node it is read-only from outside and neither parses nor writes markup.
/// </summary>
public class TElXMLDOMEntity : TElXMLDOMNode
{
  // Protected
  protected internal string fNodeName;
  protected internal string fPublicID;
  protected internal string fSystemID;
  protected internal string fNotationName;

  protected internal override int GetNodeType()
  {
    return (int)(XmlNodeType.XML_ENTITY_NODE);
  }

  protected internal override string GetLocalName()
  {
    return fNodeName;
  }

  // constructor & destructor

  protected internal TElXMLDOMEntity(TElXMLDOMDocument aOwner) : base(aOwner)
  {
    fNodeName = SBXMLDefs.__Global.EmptyXMLString;
    fPublicID = SBXMLDefs.__Global.EmptyXMLString;
    fSystemID = SBXMLDefs.__Global.EmptyXMLString;
    fNotationName = SBXMLDefs.__Global.EmptyXMLString;
  }

  // methods

  protected internal override bool ParseFromStream(Int16 Mode, bool aReload)
  {
    return false;
  }

  protected internal override void InternalSaveToStream(Int16 aMethod)
  {
  }

  public override void Destroy()
  {
    SBUtils.__Global.ReleaseString( ref fNodeName );
    SBUtils.__Global.ReleaseString( ref fPublicID );
    SBUtils.__Global.ReleaseString( ref fSystemID );
    SBUtils.__Global.ReleaseString( ref fNotationName );
    base.Destroy();
  }

  /// <summary>
  /// Copies all four strings into a new entity owned by aCloneOwner; Deep is not consulted.
  /// </summary>
  public override TElXMLDOMNode CloneNode(bool Deep, TElXMLDOMDocument aCloneOwner)
  {
    TElXMLDOMEntity res = new TElXMLDOMEntity(aCloneOwner);
    res.fNodeName = fNodeName;
    res.fPublicID = fPublicID;
    res.fSystemID = fSystemID;
    res.fNotationName = fNotationName;
    return res;
  }

  // properties

  public string PublicID
  {
    get => fPublicID;
  }

  public string SystemID
  {
    get => fSystemID;
  }

  public string NotationName
  {
    get => fNotationName;
  }
} // TElXMLDOMEntity

/// <summary>
/// Represents a reference written as "&amp;...;". Parsing fills only fNodeValue, with the entity
/// name or the digits of a character reference; fNodeName is not set by parsing.
/// </summary>
public class TElXMLDOMEntityReference : TElXMLDOMNode
{
  // Protected
  protected internal string fNodeName;
  protected internal string fNodeValue;

  protected internal override int GetNodeType()
  {
    return (int)(XmlNodeType.XML_ENTITY_REFERENCE_NODE);
  }

  protected internal override string GetLocalName()
  {
    return fNodeName;
  }

  protected internal override string GetNodeValue()
  {
    return fNodeValue;
  }

  protected internal override void SetNodeValue(string aValue)
  {
    fNodeValue = aValue;
  }

  // constructor & destructor

  protected internal TElXMLDOMEntityReference(TElXMLDOMDocument aOwner) : base(aOwner)
  {
    fNodeName = SBXMLDefs.__Global.EmptyXMLString;
    fNodeValue = SBXMLDefs.__Global.EmptyXMLString;
  }

  // methods

  protected internal override bool ParseFromStream(Int16 Mode, bool aReload)
  {
    TElXMLDOMEntityReference res = this;
    bool Result = false;
    // On reload the parser's sPos is set back to this node's stored start and NextChar is called;
    // on a first parse the current LastPos is saved as that start instead.
    if ( aReload )
    {
      res.Parser().sPos = fPosInStream;
      res.Parser().NextChar();
    }
    else
    {
      fPosInStream = (int)(res.Parser().LastPos);
    }
    // Input not starting with '&' makes the method return false without raising an error, unlike
    // the processing-instruction parser.
    if ( res.Parser().CheckFor("&", false) )
    {
      if ( res.Parser().CheckFor("#", false) )
      {
        if ( res.Parser().CheckFor("x", false) )
        {
          // Hex character references are stored with a leading "$" so the saver can tell them from
          // decimal ones. For example, "&#x41;" is stored as "$41" and "&#65;" as "65".
          fNodeValue = "$" + res.Parser().GetWhile(ParserCharSetFlags.hCSF_HEX);
        }
        else
        {
          fNodeValue = res.Parser().GetWhile(ParserCharSetFlags.hCSF_NUMBER);
        }
        // Rejects a decimal reference that has no digits, such as "&#;".
        if ( SBUtils.__Global.Length(fNodeValue) < 1 )
          res.Parser().RaiseExc("TElXMLDOMEntityReference: entity is empty");
      }
      else
      {
        // Named references such as "&amp;" keep only the bare name, here "amp"; GetNMtok failing
        // means no name follows the '&'.
        if ( !res.Parser().GetNMtok(ref fNodeValue) )
          res.Parser().RaiseExc("TElXMLDOMEntityReference: entity name expected");
      }
      // The closing ';' is required after both character and named references.
      res.Parser().ExpectString(";");
      Result = true;
    }
    // The length runs from the stored start to the parser's LastPos and is set even when no
    // reference was found.
    fLenInStream = (int)(res.Parser().LastPos - fPosInStream);
    return Result;
  }

  protected internal override void InternalSaveToStream(Int16 aMethod)
  {
    TElXMLDOMEntityReference res = this;
    string str = "";
    try
    {
      // XML and text output keep the reference as markup. For example, "&#65;" was stored as "65",
      // which is numeric, so it is written back as "&#65;".
      if ( aMethod == SBXMLDefs.__Global.cDOMMethodXML || aMethod == SBXMLDefs.__Global.cDOMMethodText )
      {
        // StrToIntDef with default -1 decides whether the value is a character reference; a name
        // such as "amp" yields -1 and is written back as "&amp;".
        if ( SBStrUtils.__Global.StrToIntDef(fNodeValue, -1) >= 0 )
        {
          // Turns the "$" form back into hex markup. For example, "$41" is written as "&#x41;".
          if ( fNodeValue[0] == '$' )
          {
            str = "#x" + SBStrUtils.__Global.StringSubstring( fNodeValue, 1, SBUtils.__Global.Length(fNodeValue) - 1 );
          }
          else
          {
            str = "#" + fNodeValue;
          }
        }
        else
        {
          str = fNodeValue;
        }
        res.Parser().Write('&');
        res.Parser().Write(str);
        res.Parser().Write(';');
      }
      else
      {
        // Other output methods expand the reference to its text and escape only what the context
        // needs. For example, "60" is written as "&lt;" and "65" as "A".
        int Code = SBStrUtils.__Global.StrToIntDef(fNodeValue, -1);
        if ( Code >= 0 )
        {
          // Line feed and tab stay as references inside an attribute, where an XML parser would
          // normalize a literal one to a space, but become literal characters in content.
          if ( Code == 10 )
          {
            if ( fParentNode != null && fParentNode is TElXMLDOMAttr )
            {
              str = "&#xA;";
            }
            else
            {
              str = "\n";
            }
          }
          else if ( Code == 9 )
          {
            if ( fParentNode != null && fParentNode is TElXMLDOMAttr )
            {
              str = "&#x9;";
            }
            else
            {
              str = "\t";
            }
          }
          else if ( Code < 32 )
          {
            // Remaining control characters become uppercase hex references; for example, code 13
            // gives IntToHex "D" and is written as "&#xD;".
            str = "&#x" + SBUtils.__Global.IntToHex(Code, 0).ToUpper() + ";";
          }
          else if ( Code == 38 )
          {
            str = "&amp;";
          }
          else if ( Code == 60 )
          {
            str = "&lt;";
          }
          else if ( Code == 34 )
          {
            // A double quote is escaped only inside an attribute, while '>' is escaped only
            // outside one.
            if ( fParentNode != null && fParentNode is TElXMLDOMAttr )
            {
              str = "&quot;";
            }
            else
            {
              str = "\"";
            }
          }
          else if ( Code == 62 )
          {
            if ( fParentNode != null && fParentNode is TElXMLDOMAttr )
            {
              str = ">";
            }
            else
            {
              str = "&gt;";
            }
          }
          else
          {
            // Any other code is written as the character with that number. Codes above 65535 are
            // written as a surrogate pair; the rest go through Int16 as a single character.
            if ( Code > 0xFFFF && Code <= 0x10FFFF )
              str = Char.ConvertFromUtf32(Code);
            else
              str = new String((char)((Int16)Code), 1);

          }
        }
        else if ( fNodeValue == "apos" )
          str = "'";
        else if ( fNodeValue == "amp" || fNodeValue == "lt" )
          str = "&" + fNodeValue + ";";
        else if ( fNodeValue == "quot" )
        {
          // The predefined names mirror the numeric cases: "apos" becomes a literal apostrophe,
          // "amp" and "lt" stay escaped, and "quot" and "gt" depend on whether the parent is an
          // attribute.
          if ( fParentNode != null && fParentNode is TElXMLDOMAttr )
          {
            str = "&quot;";
          }
          else
          {
            str = "\"";
          }
        }
        else if ( fNodeValue == "gt" )
        {
          if ( fParentNode != null && fParentNode is TElXMLDOMAttr )
          {
            str = ">";
          }
          else
          {
            str = "&gt;";
          }
        }
        else
          str = fOwnerDocument.LookupEntityByRef(fNodeValue);
        // Names other than the five predefined ones are replaced with what
        // fOwnerDocument.LookupEntityByRef returns, and that text is written without any further
        // escaping.
        res.Parser().Write(str);
      }
    }
    finally
    {
      // Releasing str in finally runs even when a Write call throws.
      SBUtils.__Global.ReleaseString( ref str );
    }
  }

  public override void Destroy()
  {
    SBUtils.__Global.ReleaseString( ref fNodeName );
    SBUtils.__Global.ReleaseString( ref fNodeValue );
    base.Destroy();
  }

  public override TElXMLDOMNode CloneNode(bool Deep, TElXMLDOMDocument aCloneOwner)
  {
    // Only the value is copied; the clone's fNodeName stays at its initial EmptyXMLString.
    TElXMLDOMNode res = new TElXMLDOMEntityReference(aCloneOwner);
    ((res) as TElXMLDOMEntityReference).fNodeValue = fNodeValue;
    return res;
  }
} // TElXMLDOMEntityReference

/// <summary>
/// Represents "&lt;?target data?&gt;": fNodeName is the target, fNodeValue the data, and
/// FWhitespace the exact blanks read between them, kept so XML output can reproduce them.
/// </summary>
public class TElXMLDOMProcessingInstruction : TElXMLDOMNode
{
  // Protected
  protected internal string fNodeName;
  protected internal string fNodeValue;
  protected internal string FWhitespace;

  protected internal override int GetNodeType()
  {
    return (int)(XmlNodeType.XML_PROCESSING_INSTRUCTION_NODE);
  }

  protected internal override string GetLocalName()
  {
    return fNodeName;
  }

  protected internal override string GetNodeValue()
  {
    return fNodeValue;
  }

  protected internal override void SetNodeValue(string aValue)
  {
    fNodeValue = aValue;
  }

  // constructor & destructor

  protected internal TElXMLDOMProcessingInstruction(TElXMLDOMDocument aOwner) : base(aOwner)
  {
    fNodeName = SBXMLDefs.__Global.EmptyXMLString;
    fNodeValue = SBXMLDefs.__Global.EmptyXMLString;
    FWhitespace = SBXMLDefs.__Global.EmptyXMLString;
  }

  // methods

  protected internal override bool ParseFromStream(Int16 Mode, bool aReload)
  {
    TElXMLDOMProcessingInstruction res = this;
    bool Result = false;
    if ( aReload )
    {
      res.Parser().sPos = fPosInStream;
      res.Parser().NextChar();
    }
    else
    {
      fPosInStream = (int)(res.Parser().LastPos);
    }
    // A missing "<?" is an error here, not a false result.
    if ( res.Parser().CheckFor("<?", false) )
    {
      // The target must be a name token, and "xml" in any letter case is refused because that form
      // is reserved for the XML declaration.
      if ( !res.Parser().GetNMtok(ref fNodeName) )
        res.Parser().RaiseExc("TElXMLDOMProcessingInstruction: name missed");
      if ( SBStrUtils.__Global.StringEquals(SBStrUtils.__Global.StringToLowerInvariant(fNodeName), "xml") )
        res.Parser().RaiseExc("you can't use \"<?xml\" here");
      // Whitespace after the target is captured before the data is read up to "?>"; for "<?pi
      // a=1?>" the target is "pi" and FWhitespace holds the two spaces.
      FWhitespace = res.Parser().GetWhile(ParserCharSetFlags.hCSF_WS);
      fNodeValue = res.Parser().UntilString("?>", false);
      // Non-empty data must be separated from the target by whitespace, while "<?pi?>", which has
      // no data, passes with FWhitespace empty.
      if ( SBUtils.__Global.Length(fNodeValue) > 0 && SBUtils.__Global.Length(FWhitespace) == 0 )
        res.Parser().RaiseExc("TElXMLDOMProcessingInstruction: blank expected");
      Result = true;
    }
    else
      res.Parser().RaiseExc("TElXMLDOMProcessingInstruction: invalid PI signature");
    fLenInStream = (int)(res.Parser().LastPos - fPosInStream);
    return Result;
  }

  protected internal override void InternalSaveToStream(Int16 aMethod)
  {
    TElXMLDOMProcessingInstruction res = this;
    TElXMLDOMElement Doc;
    // Doc is the document element only when this instruction sits directly under the document
    // node; otherwise no line breaks are added around it.
    if ((res.ParentNode as TElXMLDOMDocument) != null)
      Doc = (res.ParentNode as TElXMLDOMDocument).DocumentElement;
    else
      Doc = null;

    // Outside XML mode, an instruction after the document element gets a line break before it, and
    // one before the document element gets a line break after it.
    if ( aMethod != SBXMLDefs.__Global.cDOMMethodXML && Doc != null && Doc.RelativeIndex < res.RelativeIndex )
      res.Parser().Write('\n');

    res.Parser().Write("<?");
    res.Parser().Write(fNodeName);

    // XML mode reproduces the stored whitespace, adding a single space only when there is data but
    // no stored whitespace; other modes always put one space before the data.
    if ( aMethod == SBXMLDefs.__Global.cDOMMethodXML )
    {
      if ( SBUtils.__Global.Length(FWhitespace) > 0 )
        res.Parser().Write(FWhitespace);
      if ( SBUtils.__Global.Length(fNodeValue) > 0 )
      {
        if ( SBUtils.__Global.Length(FWhitespace) == 0 )
          res.Parser().Write(" ");
        res.Parser().Write(fNodeValue);
      }
    }
    else
    {
      if ( SBUtils.__Global.Length(fNodeValue) > 0 )
      {
        res.Parser().Write(" ");
        res.Parser().Write(fNodeValue);
      }
    }
    res.Parser().Write("?>");

    if ( aMethod != SBXMLDefs.__Global.cDOMMethodXML && Doc != null && Doc.RelativeIndex > res.RelativeIndex )
      res.Parser().Write('\n');
  }

  public override void Destroy()
  {
    // Releases the three strings before the base class destroys the node.
    SBUtils.__Global.ReleaseString( ref fNodeValue );
    SBUtils.__Global.ReleaseString( ref fNodeName );
    SBUtils.__Global.ReleaseString( ref FWhitespace );
    base.Destroy();
  }

  public override TElXMLDOMNode CloneNode(bool Deep, TElXMLDOMDocument aCloneOwner)
  {
    // Copies target, data and whitespace into a new instruction owned by aCloneOwner; Deep is not
    // consulted.
    TElXMLDOMNode res = new TElXMLDOMProcessingInstruction(aCloneOwner);
    ((res) as TElXMLDOMProcessingInstruction).fNodeName = fNodeName;
    ((res) as TElXMLDOMProcessingInstruction).fNodeValue = fNodeValue;
    ((res) as TElXMLDOMProcessingInstruction).FWhitespace = FWhitespace;
    return res;
  }

  // properties

  public string Target
  {
    // Target and Data go through the virtual getters, so they return exactly what the local name
    // and node value hooks return.
    get => GetLocalName();
  }

  public string Data
  {
    get => GetNodeValue();
  }

  /// <summary>
  /// The only settable property here; the stored whitespace is written back only in XML-mode
  /// output.
  /// </summary>
  public string Whitespace
  {
    get => FWhitespace;
    set => FWhitespace = value;
  }
} // TElXMLDOMProcessingInstruction
}
