/*
 * Parses an unsigned decimal literal and keeps it as a TElNumber split into integer and fraction
 * digit strings. GetResNumber hands out a copy of it.
 */
using SBXMLPath;
using SBXMLDefs;
using SBTypes;
using SBUtils;

namespace SBXMLPath {
public class TElNumberNode : TElXPathNode {

	internal TElNumber Number;

	public TElNumberNode(TElXPath XPath) : base(XPath)
	{
		m_iNodeType = 19;
		Number = new TElNumber();
	}

	public override void Destroy()
	{
		object tempRefParam = Number;
		SBUtils.__Global.FreeAndNil(ref tempRefParam);
		Number = (TElNumber)tempRefParam;
		base.Destroy();
	}
	
	public static TElXPathNode CreateNode(string sQuery, TElXPath XPath)
	{
		int i;
		string sInt, sFraction;
		bool bCharPoint;
		TElXPathNode Result = null;
		
		if (__Global.ElLength(sQuery) == 0)
			return Result;
		

		bCharPoint = false;
		sInt = "";
		sFraction = "";
		
		// Digits collect in sFraction, and a '.' moves them into sInt. So "12.5" gives sInt "12"
		// and sFraction "5", and ".5" gives an empty sInt. A second point or any non-digit rejects
		// the query.
		for (i = 0; i <= __Global.ElLength(sQuery) - 1; i++) {
			if (sQuery[i] == '.') {
				if (bCharPoint)
					return Result;
				bCharPoint = true;
				sInt = sFraction;
				sFraction = "";
			}
			else if (IsDigit(sQuery[i]))
				sFraction += new string(sQuery[i], 1);
			else
				return Result;
		}
		
		// A trailing point with no digits after it, as in "12.", is rejected. Without a point, the
		// collected digits are the integer part.
		if (bCharPoint && (__Global.ElLength(sFraction) == 0))
			return Result;
		
		if (!bCharPoint) {
			sInt = sFraction;
			sFraction = "";
		}

		Result = new TElNumberNode(XPath);
		((TElNumberNode)Result).Number.m_sInt = sInt;
		((TElNumberNode)Result).Number.m_sFraction = sFraction;
		((TElNumberNode)Result).Number.m_bIsNaN = false;

		SBUtils.__Global.ReleaseString(ref sInt);
		SBUtils.__Global.ReleaseString(ref sFraction);
		return Result;
	}
	
	/// <summary>
	/// A new object is returned so the caller can free it without touching the node's own Number.
	/// </summary>
	public TElNumber GetResNumber()
	{
		var Result = new TElNumber();
		Result.m_sInt = Number.m_sInt;
		Result.m_sFraction = Number.m_sFraction;
		Result.m_bIsNaN = Number.m_bIsNaN;
		Result.m_bIsNegatif = Number.m_bIsNegatif;
		return Result;
	}

}

}
