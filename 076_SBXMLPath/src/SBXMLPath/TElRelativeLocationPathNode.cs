/*
 * Splits a relative location path into steps and evaluates them one after another. CreateNode
 * scans the query once, tracking quoted strings and the depth of square brackets and parentheses.
 * It cuts a step at each '/' found at depth zero outside quotes, and every piece is parsed by
 * TElStepNode.CreateNode and added as a child in order. GetResList pipes the context list through
 * these children, each step's output becoming the input of the next.
 */
using SBXMLCore;
using SBUtils;

namespace SBXMLPath
{
    public class TElRelativeLocationPathNode : TElXPathNode
    {

        public TElRelativeLocationPathNode(TElXPath XPath): base(XPath)
        {
            m_iNodeType = 6;// prRelativeLocationPath
        }
        
        public static TElXPathNode CreateNode(string sQuery, TElXPath XPath)
        {

            int I = 0;
            // nStrInd1 and nStrInd2 hold the start of an open single- or double-quoted string, or
            // -1 when none is open; the two counters track '[' and '(' depth, and start marks
            // where the current step begins.
            int nStrInd1 = 0, nStrInd2 = 0, bracketsBalance = 0, brackets = 0, start = 0;
            string stepStr;
            TElXPathNode Res;

            nStrInd1 = -1;
            nStrInd2 = -1;
            bracketsBalance = 0;
            brackets = 0;
            start = 0;
            // Only the tail is trimmed here; leading spaces of each piece are removed by the step
            // parser.
            sQuery = CutSpaceTail(sQuery);

            TElXPathNode result = new TElRelativeLocationPathNode(XPath);

            for (I = 0; I <= sQuery.Length - 1; I++)
            {
                // Inside a quoted string only the matching closing quote is looked at, so '/',
                // brackets and the other quote kind are ignored there. Example: "a[@x='1/2']/b"
                // splits only at the last slash, into "a[@x='1/2']" and "b".
                if (nStrInd1 != -1)
                {
                    if (sQuery[I] == '\'') 
                        nStrInd1 = -1;
                }
                else
                {
                    if (nStrInd2 != -1)
                    {
                        if (sQuery[I] == '"') 
                            nStrInd2 = -1;
                    }
                    else 
                    {
                        switch (sQuery[I])
                        {
                            case '\'' :
                                nStrInd1 = I;
                                break;
                            case '"' :
                                nStrInd2 = I;
                                break;
                            case '[' :
                                bracketsBalance++;
                                break;
                            case ']' :
                                bracketsBalance--;
                                break;
                            case '(' :
                                brackets++;
                                break;
                            case ')' :
                                brackets--;
                                break;
                            case '/' :
                                if (I == sQuery.Length)
                                {
                                    object obj = result;
                                    SBUtils.__Global.FreeAndNil(ref obj);
                                    result = null;
                                    return result;
                                }
                                else 
                                {
                                    if ((bracketsBalance == 0) && (brackets == 0))
                                    {
                                        // Empty pieces are passed on as well. Example: "a//b"
                                        // gives the pieces "a", "" and "b".
                                        stepStr = __Global.XElCopy(sQuery, start, I - start);
                                        Res = TElStepNode.CreateNode(stepStr, XPath);
                                        // A step that fails to parse frees the whole node built so
                                        // far, and the result is null.
                                        if (Res == null) 
                                        {
                                            DestroyNode(result);
                                            result = null;
                                            return result;
                                        }
                                        else 
                                        {
                                            result.m_listChilds.Add(Res);
                                            start = I + 1;
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
            }

            stepStr = __Global.XElCopy(sQuery, start, I - start);
            // The last piece must be non-empty, so a trailing slash, as in "a/", or an empty query
            // makes the whole path fail.
            if (stepStr.Length > 0)
            {
                Res = TElStepNode.CreateNode(stepStr, XPath);
            }
            else 
            {
                Res = null;
            }

            if (Res == null)
            {
                DestroyNode(result);
                result = null;
                return result;
            }
            else
            {
                result.m_listChilds.Add(Res);
            }
            SBUtils.__Global.ReleaseString(ref stepStr);
            return result;

        }

        public ArrayList GetResList(ArrayList List)
        {
            int I = 0;
            ArrayList Result = null;

            ArrayList res_list, tmp_list;
            // The caller's List is not freed here; only lists produced by the steps are released
            // once the next step has consumed them.
            tmp_list = List;
            for(I = 0; I <= m_listChilds.Count - 1; I++)
            {
                res_list = tmp_list;
                tmp_list = (m_listChilds[I] as TElStepNode).GetResList(res_list);
                if (res_list != List)
                {
                    object obj = res_list;
                    SBUtils.__Global.FreeAndNil(ref obj);
                    res_list = null;
                }

                // A null from any step ends evaluation with null; otherwise the returned list is
                // the one produced by the last step.
                if (tmp_list == null)
                {
                    return Result;
                }
            }

            return tmp_list;
        }

   }
}
