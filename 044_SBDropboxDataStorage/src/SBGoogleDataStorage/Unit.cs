/*
 * Holds the shared error message texts, a base64 buffer size and XML DOM helpers that read a
 * node's text or an attribute with fallbacks, all inherited by Unit.
 */
using System;
using System.Runtime.InteropServices;
using SBXMLCore;

namespace SBGoogleDataStorage
{

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public /*unit*/ class __Global
	{
		internal const string SHTTPClientNotFound = "HTTP client not found";
		internal const string SAuthorizationFailed = "Authorization failed";
		internal const string SBadParameters = "Bad parameters";
		internal const string SUnexpectedMessage = "Unexpected message";
		internal const string SObjectURLNotAvailable = "Object URL is not available";
		internal const string SStreamNotReadable = "Stream not readable";
		internal const string SEditMediaURLNotFound = "Edit-media URL not found";
		internal const string SEditURLNotFound = "Edit URL not found";
		internal const string SFeatureUnsupportedByStorageVersion = "The feature is unsupported by the used GDocs version";
		internal const string SCannotModifyObjectMetadata = "Storage does not support modification of object metadata";
		internal const string SCannotCopyFolders = "Cannot copy folders";
		internal const string SObjectIsNotAFolder = "Object is not a folder";
		internal const string SObjectNotFound = "Object not found";
		internal const string SGoogleStorageNotFound = "Google storage component not found";
		internal const string SBadBase64Data = "Bad base64 data";
		internal const string SOperationInterruptedByUser = "Operation interrupted by user";
		/// <summary>
		/// Has two format slots, the HTTP status code and its message, so it needs formatting
		/// before it is shown.
		/// </summary>
		internal const string SHTTPRequestFailed = "HTTP request failed with code {0}, message is {1}";

		/// <summary>
		/// 64 * 1024 = 65536.
		/// </summary>
		internal const int SB_BASE64_SPOOL_LEN = 64 * 1024;

		/* Auxiliary routines */
		internal static string GetNodeInnerXML(TElXMLDOMNode XmlNode)
		{
			// Empty is the result for a null node or a node whose content does not start with
			// text.
			string result = "";

			if (XmlNode != null)
			{
				// Only the first child is checked, so for text mixed with elements, such as
				// "a<b/>c", only "a" is returned.
				XmlNode = XmlNode.FirstChild;

				if ((XmlNode != null) && (XmlNode is TElXMLDOMText))
					result = XmlNode.NodeValue;
			}

			return result;
		}

		internal static string GetSubNodeInnerXML(TElXMLDOMNode Node, string SubNodeName, string Def)
		{
			TElXMLDOMNode Tmp;
			string result;

			// Node must not be null, because FindNode is called on it without a check.
			Tmp = Node.FindNode(SubNodeName);

			// A found subnode with no leading text gives "", not Def; Def is returned only when
			// the subnode is absent.
			if (Tmp != null)
				result = GetNodeInnerXML(Tmp);
			else
				result = Def;

			return result;
		}

		internal static string GetNodeAttribute(TElXMLDOMNode Node, string AttrName, string Def)
		{
			TElXMLDOMNode NewNode;
			string result = Def;

			// Both a null node and a missing attribute fall back to Def.
			if (Node == null)
				return result;

			NewNode = Node.Attributes.GetNamedItem(AttrName);

			if (NewNode != null)
				result = NewNode.NodeValue;

			return result;
		}
	}

	/// <summary>
	/// Adds no members and exposes the helpers and constants of __Global by inheritance.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public /*unit*/ class Unit : __Global
	{
	}
}
