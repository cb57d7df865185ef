/*
 * Parses and evaluates the '|' union of path expressions. CreateNode splits the query at each '|'
 * that stands outside quotes, brackets and parentheses, parses every piece with
 * TElPathExprNode.CreateNode, and collects the pieces as children. A query without a top-level '|'
 * yields the single path expression itself, with no union node. GetResList evaluates every child
 * against the same context list, concatenates the outputs, sorts them with TNodesSortFunc, and
 * drops repeated references.
 */
using System;
using SBXMLDefs;
using SBUtils;

namespace SBXMLPath
{
    public class TElUnionExprNode : TElXPathNode
    {
        public TElUnionExprNode(TElXPath XPath): base(XPath)
        {
            m_iNodeType = 2; // prUnionExpr
        }

        public static TElXPathNode CreateNode(string sQuery, TElXPath XPath)
        {
            int I = 0;
            int nStrInd1 = 0;
            int nStrInd2 = 0;
            int bracketsBalance = 0;
            // arrow counts open parentheses and bracketsBalance open square brackets; a '|' splits
            // the query only when both are zero.
            int arrow = 0;
            int start = 0;
            TElXPathNode result = null;

            nStrInd1 = -1; 
            nStrInd2 = -1;
            bracketsBalance = 0;
            arrow = 0;
            start = 0;
            sQuery = CutSpaceHead(CutSpaceTail(sQuery));

            for (I = 0; I <= sQuery.Length - 1; I++)
            {
                // While a quote is open, only its matching closing quote is checked, so
                // "a[@x='|']" stays one piece.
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
                            case '(' :
                                arrow++;
                                break;
                            case ')' :
                                arrow--;
                                break;
                            case '[' : 
                                bracketsBalance++;
                                break;
                            case ']' :
                                bracketsBalance--;
                                break;
                            case '|' :
                                if (I == sQuery.Length)
                                {
                                    return null;
                                }
                                else 
                                {
                                    if ((bracketsBalance == 0) && (arrow == 0))
                                    {
                                        // Each piece is trimmed before parsing; a piece that fails
                                        // to parse frees the union built so far and returns null.
                                        TElXPathNode pathExpr = TElPathExprNode.CreateNode(CutSpaceHead(CutSpaceTail(__Global.XElCopy(sQuery, start, I - start))), XPath);
                                        if (pathExpr != null) 
                                        {
                                            // The union node is created on the first piece that
                                            // parses, and every later piece is appended to it in
                                            // query order.
                                            if (result == null)
                                            {
                                                result = new TElUnionExprNode(XPath);
                                            }
                                            result.m_listChilds.Add(pathExpr);
                                            start = I + 1;
                                        }
                                        else 
                                        {
                                            DestroyNode(result);
                                            result = null;
                                            return null;    
                                        }
                                    }
                                }
                                break;
                        }
                    }            
                }
            }

            // Text after the last top-level '|' must be non-empty, so "a|" and "a| " return null,
            // as does an empty or all-space query.
            if (__Global.ElLength(CutSpaceHead(CutSpaceTail(__Global.XElCopy(sQuery, start, sQuery.Length - start)))) == 0)
            {
                DestroyNode(result);
                result = null;
                return null;    
            }

            TElXPathNode lastExpr = TElPathExprNode.CreateNode(CutSpaceHead(CutSpaceTail(__Global.XElCopy(sQuery, start, sQuery.Length - start))), XPath);
            if (result != null)
            {
                if (lastExpr != null)
                {
                    result.m_listChilds.Add(lastExpr);
                }
                else
                {
                    DestroyNode(result);
                    result = null;
                }
            }
            else
            {
                // No '|' was found at top level, so the path expression is returned directly and
                // no union node is created; a failed parse returns null.
                result = lastExpr;
            }
            return result;
        }

        /// <summary>
        /// Every child gets the same context list. The caller keeps ownership of List, while each
        /// child's output list is freed after its nodes are copied.
        /// </summary>
        public ArrayList GetResList(ArrayList List)
        {
            int I = 0, ii = 0;
            object obj;

            ArrayList res_list, tmp_list;
            res_list = new ArrayList();

            for(I = 0; I <= m_listChilds.Count - 1; I++)
            {
                tmp_list = (m_listChilds[I] as TElXPathNode).GetResultList(List);
                // A null from any child frees the collected nodes and makes the whole union return
                // null.
                if (tmp_list == null)
                {
                    obj = res_list;
                    SBUtils.__Global.FreeAndNil(ref obj);
                    res_list = null;
                    return res_list;
                }

                for(ii = 0; ii <= tmp_list.Count - 1; ii++)
                {
                    res_list.Add(tmp_list[ii]);
                }

                obj = tmp_list;
                SBUtils.__Global.FreeAndNil(ref obj);
                tmp_list = null;
            }

            // Sorting puts the collected nodes in the order given by TNodesSortFunc; the duplicate
            // pass below needs repeated nodes to end up next to each other.
            TNodesSortFunc comparer = new TNodesSortFunc();
            res_list.Sort(comparer);

   //      delete duplicates   

            object prev = null;
            I = 0;
            while(I < res_list.Count)
            {
                if (res_list[I] == prev)
                    res_list.RemoveAt(I);
                else
                {
                    prev = res_list[I];
                    I++;
                }
            }

            return res_list;
        }
    }
}
