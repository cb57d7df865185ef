/*
 * Parses and evaluates a path expression that is either a plain location path or a filter
 * expression, optionally followed by a relative path. CreateNode tries the location-path parser
 * first and falls back to the filter-expression parser, which reports the unparsed rest. When that
 * rest starts with a slash, it is parsed as a relative path, and both parts become the two
 * children of a new node. GetResList runs the filter child once per context node and feeds each
 * non-empty result into the path child.
 */
using SBUtils;

namespace SBXMLPath
{
    public class TElPathExprNode : TElXPathNode
    {
        public TElPathExprNode(TElXPath XPath): base(XPath)
        {
            m_iNodeType = 3; // prPathExpr
        }
        
        public static TElXPathNode CreateNode(string sQuery, TElXPath XPath)
        {
            string rest = null;
            TElXPathNode LocPath = TElLocationPathNode.CreateNode(sQuery, XPath);
            // Only text that does not parse as a location path is tried as a filter expression.
            if (LocPath == null)
            {
                rest = SBXMLDefs.__Global.EmptyXMLString;
                TElXPathNode FExpr = TElFilterExprNode.CreateNode(sQuery, ref rest, XPath);
                if (FExpr != null)
                {
                    // When nothing is left after the filter expression, the filter node itself is
                    // the result, with no path node wrapped around it.
                    if (rest.Length == 0)
                    {
                        LocPath = FExpr;
                    }
                    else 
                    {
                        // Text after the filter expression that does not start with '/' makes the
                        // parse fail, and null is returned.
                        if (rest[0] == '/')
                        {
                            // One slash is dropped. For "//" the rest still starts with '/', so the
                            // relative path gets an empty first step, which TElStepNode turns into
                            // descendant-or-self::node(). Example: "f()//a" gives rest "/a", so the
                            // steps are "" and "a"; "$v/a" gives "a".
                            rest = __Global.XElCopy(rest, 1, rest.Length - 1);

                            LocPath = new TElPathExprNode(XPath);
                            LocPath.m_listChilds.Add(FExpr);

                            // If the path after the slash does not parse, the new node is
                            // destroyed together with the filter child already added to it.
                            FExpr = TElRelativeLocationPathNode.CreateNode(rest, XPath);
                            if (FExpr == null)
                            {
                                DestroyNode(LocPath);
                                LocPath = null;
                            }
                            else
                            {
                                LocPath.m_listChilds.Add(FExpr);
                            }
                        }
                        else
                        {
                            LocPath = null;
                        }
                    }
                }
            }

            SBUtils.__Global.ReleaseString(ref rest);
            return LocPath;
        }

        /// <summary>
        /// Expects exactly two children, the filter at index 0 and the path at index 1, as
        /// CreateNode builds them.
        /// </summary>
        public ArrayList GetResList(ArrayList List)
        {
            int I = 0, ii = 0;
            object obj;

            ArrayList tmp_list;

            ArrayList res_list, tmp1_list, tmp2_list;
            res_list = new ArrayList();

            // Each context node is evaluated on its own one-element list, and the outputs are
            // appended in context order, with no sorting or duplicate removal.
            for(I = 0; I <= List.Count - 1; I++)
            {
                tmp_list = new ArrayList();
                tmp_list.Add(List[I]);
                tmp1_list = (m_listChilds[0] as TElXPathNode).GetResultList(tmp_list);
                obj = tmp_list;
                SBUtils.__Global.FreeAndNil(ref obj);
                tmp_list = null;
                
                // A null from either child frees the partial result and makes the whole evaluation
                // return null.
                if (tmp1_list == null)
                {
                    obj = res_list;
                    SBUtils.__Global.FreeAndNil(ref obj);
                    res_list = null;
                    return res_list;
                }

                // The path child is skipped when the filter yields no nodes, so nothing is
                // appended for that context node.
                if (tmp1_list.Count > 0)
                {
                    tmp2_list = (m_listChilds[1] as TElXPathNode).GetResultList(tmp1_list);
                    obj = tmp1_list;
                    SBUtils.__Global.FreeAndNil(ref obj);
                    tmp1_list = null;
                    if (tmp2_list == null)
                    {
                        obj = res_list;
                        SBUtils.__Global.FreeAndNil(ref obj);
                        res_list = null;
                        return res_list;
                    }
                    for(ii = 0; ii <= tmp2_list.Count - 1; ii++) 
                    {
                        res_list.Add(tmp2_list[ii]);
                    }
                    obj = tmp2_list;
                    SBUtils.__Global.FreeAndNil(ref obj);
                    tmp2_list = null;
                }
                else 
                {
                    for(ii = 0; ii <= tmp1_list.Count - 1; ii++)
                    {
                        res_list.Add(tmp1_list[ii]);
                    }
                    obj = tmp1_list;
                    SBUtils.__Global.FreeAndNil(ref obj);
                    tmp1_list = null;
                }

            }

            return res_list;
        }
    }
}
