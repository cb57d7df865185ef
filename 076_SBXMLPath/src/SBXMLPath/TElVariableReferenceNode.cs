/*
 * Parses an XPath variable reference of the form $name or $prefix:name, and resolves it through
 * m_XPath at evaluation time. CreateNode fills Prefix and LocalPart. GetResultLocal joins them
 * back into the lookup name and copies the stored value into the output of the matching type.
 */
using SBXMLPath;
using SBXMLDefs;
using SBXMLConsts;
using SBXMLCore;
using SBTypes;
using SBUtils;

namespace SBXMLPath {
public class TElVariableReferenceNode : TElXPathNode {
	private string Prefix;
	private string LocalPart;

	public TElVariableReferenceNode(TElXPath XPath) : base(XPath)
	{
		m_iNodeType = 17;
		Prefix = SBXMLDefs.__Global.EmptyXMLString;
		LocalPart = SBXMLDefs.__Global.EmptyXMLString;
	}
	
	public override void Destroy()
	{
		SBUtils.__Global.ReleaseString(ref Prefix);
		SBUtils.__Global.ReleaseString(ref LocalPart);
		base.Destroy();
	}
	
	public static TElXPathNode CreateNode(string sQuery, TElXPath XPath)
	{
		string sLocalPart;
		var sPrefix = default(string);
		TElXPathNode Result = null;
		
		if (__Global.ElLength(sQuery) == 0)
			return Result;

		if (sQuery[0] != '$')
			return Result;

		// GetNCName is given the query after '$' and returns the remainder through the same
		// reference.
		sLocalPart = GetNCName(__Global.XElCopy(sQuery, 1, __Global.ElLength(sQuery) - 1), ref sQuery);
		if (__Global.ElLength(sLocalPart) == 0)
			return Result;

		// Any text after the first name must start with ':'. The name before the colon goes into
		// Prefix and the one after it into LocalPart. So "$ns:v" gives Prefix "ns" and LocalPart
		// "v", while "$v" gives an empty Prefix.
		if (__Global.ElLength(sQuery) > 0) {
			if (sQuery[0] != ':')
				return Result;
			sPrefix = GetNCName(__Global.XElCopy(sQuery, 1, __Global.ElLength(sQuery) - 1), ref sQuery);
			if (__Global.ElLength(sPrefix) == 0)
				return Result;
			Result = new TElVariableReferenceNode(XPath);
			((TElVariableReferenceNode)Result).Prefix = sLocalPart;
			((TElVariableReferenceNode)Result).LocalPart = sPrefix;
		}
		else {
			Result = new TElVariableReferenceNode(XPath);
			((TElVariableReferenceNode)Result).Prefix = "";
			((TElVariableReferenceNode)Result).LocalPart = sLocalPart;
		}

		SBUtils.__Global.ReleaseString(ref sLocalPart);
		SBUtils.__Global.ReleaseString(ref sPrefix);

		return Result;
	}

	public void GetResultLocal(TElXMLDOMNode Context, ArrayList InList, ref int iType, ref ArrayList List, ref TElBoolean bBoolean, ref TElNumber nNumber, ref TElString sString) 
	{
		int i;
		object oValue;
		string sName = null;

		if (__Global.ElLength(Prefix) > 0)
			sName = Prefix + ":";
		sName += LocalPart;
		oValue = m_XPath.GetVariableValue(sName);
		// The outputs are reset first, so an unset variable, or a value of any other type, leaves
		// iType at -1 with every output null.
		iType = -1;
		List = null; 
		bBoolean = null; 
		nNumber = null; 
		sString = null;

		if (oValue == null)	
			return;

		// The type codes are 0 for a node set, 1 for a boolean, 2 for a number and 3 for a string,
		// the same codes the expression nodes convert. Each branch builds a new object or list
		// from the stored value's fields, so the caller can free the result without altering the
		// variable.
		if (oValue is TElXMLNodeSet) {
			iType = 0;
			List = new ArrayList();
			for (i = 0; i <= ((TElXMLNodeSet)oValue).Count - 1; i++)
				List.Add(((TElXMLNodeSet)oValue)[i]);
		}
		else if (oValue is TElBoolean) {
			iType = 1;
			bBoolean = new TElBoolean();
			bBoolean.m_bValue = ((TElBoolean)oValue).m_bValue;
			bBoolean.m_bIsNaN = ((TElBoolean)oValue).m_bIsNaN;
		}
		else if (oValue is TElNumber) {
			iType = 2;
			nNumber = new TElNumber();
			nNumber.m_sInt = ((TElNumber)oValue).m_sInt;
			nNumber.m_sFraction = ((TElNumber)oValue).m_sFraction;
			nNumber.m_bIsNaN = ((TElNumber)oValue).m_bIsNaN;
			nNumber.m_bIsNegatif = ((TElNumber)oValue).m_bIsNegatif;
		}
		else if (oValue is TElString) {
			iType = 3;
			sString = new TElString();
			sString.m_sValue = ((TElString)oValue).m_sValue;
			sString.m_bIsNaN = ((TElString)oValue).m_bIsNaN;
		}

		SBUtils.__Global.ReleaseString(ref sName);
	}

}

}
