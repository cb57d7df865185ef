/*
 * Parses the bracketed predicates that follow an XPath step and applies them to a node list.
 * CreateNode accepts a string of one or more "[...]" groups, parses each group's contents with
 * TElOrExprNode.CreateNode and stores the results as children in order. It returns null when the
 * text is malformed or any group fails. GetResList filters a node list through the children one
 * after another, so each predicate sees the output of the previous one, and each node is tested
 * with itself as context and the whole current list alongside. A number selects a node by 1-based
 * position; other values keep a node when true or, for strings, when they match its NodeValue.
 */
using SBXMLCore;
using SBXMLDefs;
using SBUtils;
using System.Collections.Generic;

namespace SBXMLPath
{
    /// <summary>
    /// A predicate node whose m_listChilds hold one parsed expression per "[...]" group, in source
    /// order.
    /// </summary>
    public class TElPredicateNode:TElXPathNode
    {
        public TElPredicateNode(SBXMLPath.TElXPath XPath):base(XPath)
        {
            // Type code 8 is not among the codes that the TElAndExprNode and TElOrExprNode
            // dispatch lists, so as their operand it would reach the default branch and throw.
            this.m_iNodeType = 8;
        }
        public static SBXMLPath.TElXPathNode CreateNode(string sQuery ,SBXMLPath.TElXPath XPath)
        {
            int i;
            int iQuoteStart;
            int iQuoteEnd;
            int iBracketsCounter;
            string sPredicateQuery ;
            int iPredicateBegin;
            SBXMLPath.TElXPathNode NewPredicateNode;
            SBXMLPath.TElXPathNode Result = null;
            if(sQuery == null || sQuery.Length<2 || sQuery[((0))] != '[')
            {
                return Result;
            }
            sPredicateQuery = null;
            try
            {
                // Quote state is tracked as in the expression parsers, so a ']' inside a quoted
                // literal does not close a group.
                iQuoteStart = -1;
                iQuoteEnd = -1;
                iBracketsCounter = 0;
                iPredicateBegin = 0;
                {
                    int __dummLimit__ = sQuery.Length - 1;
                    for(i = 0; i <= __dummLimit__; i++)
                    {
                        if(iQuoteStart != -1)
                        {
                            if(sQuery[((i))] == '\'')
                            {
                                iQuoteStart = -1;
                            }
                        }
                        else
                        {
                            if(iQuoteEnd != -1)
                            {
                                if(sQuery[((i))] == '"')
                                {
                                    iQuoteEnd = -1;
                                }
                            }
                            else
                            {
                                switch(sQuery[((i))])
                                {
                                    case '\'':
                                        iQuoteStart = i;
                                        break;
                                    case '"':
                                        iQuoteEnd = i;
                                        break;
                                    // The counter rises for every '[' and a group ends only when
                                    // it falls back to zero, so nested predicates such as "[a[b]]"
                                    // stay inside one group and are left to the inner expression
                                    // parser.
                                    case '[':
                                        iBracketsCounter = iBracketsCounter + 1;
                                        break;
                                    case ']':
                                        iBracketsCounter = iBracketsCounter - 1;
                                        if(iBracketsCounter == 0)
                                        {
                                            // The group's text lies strictly between the '[' at
                                            // iPredicateBegin and this ']': it starts at
                                            // iPredicateBegin + 1 and has length i -
                                            // iPredicateBegin - 1. For "[1]" that is Substring(1,
                                            // 1) = "1". Spaces are then trimmed at both ends.
                                            sPredicateQuery = SBXMLPath.TElXPathNode.CutSpaceTail(
                                                SBXMLPath.TElXPathNode.CutSpaceHead(
                                                (sQuery).Substring(iPredicateBegin + 1, (i) - (1 + (iPredicateBegin + 1) - 1))));
                                            NewPredicateNode = SBXMLPath.TElOrExprNode.CreateNode(sPredicateQuery,XPath);
                                            // If a group's contents do not parse, every group
                                            // parsed so far is discarded and null is returned.
                                            if (NewPredicateNode == null)
                                            {
                                                SBXMLPath.TElXPathNode.DestroyNode(Result);
                                                Result = null;
                                                return Result;
                                            }
                                            if (Result == null)
                                            {
                                                Result = new SBXMLPath.TElPredicateNode(XPath);
                                            }
                                            Result.m_listChilds.Add(NewPredicateNode);
                                            // The next group is expected to open with its '['
                                            // right after this ']'.
                                            iPredicateBegin = i + 1;
                                        }
                                        break; 
                                }
                            }
                        }
                    }
                }
                // iPredicateBegin equals sQuery.Length only when the last closed group ended at
                // the final character. An unclosed group such as "[1][2" leaves it at 3 against a
                // length of 5, and null is returned.
                if(iPredicateBegin != sQuery.Length-0)
                {
                    SBXMLPath.TElXPathNode.DestroyNode(Result);
                    Result = null;
                }
                return Result;
            }
            finally
            {
                // Runs on every exit path, including the early null return inside the loop.
                SBUtils.__Global.ReleaseString(ref sPredicateQuery);
            }
        }
        /// <summary>
        /// Filters List through each predicate in turn and returns the surviving nodes in their
        /// original order. With no children the caller's List itself is returned; otherwise the
        /// result is a new list built here. Example: with three nodes and [2], only the node at
        /// index 1 survives; with [2][1], the second pass sees that one node and keeps it.
        /// </summary>
        public System.Collections.ArrayList GetResList(System.Collections.ArrayList List)
        {
            int i;
            int j;
            System.Collections.ArrayList PrevList;
            System.Collections.ArrayList Result;
            SBXMLPath.TElBoolean BooleanRes ;
            int ResCode = 0;
            SBXMLPath.TElNumber Num ;
            SBXMLPath.TElNumber NumPosition ;
            SBXMLPath.TElBoolean BoolFilter ;
            System.Collections.ArrayList NodeListPosition ;
            SBXMLPath.TElString Str1 ;
            System.Collections.ArrayList StepList ;
            System.Collections.ArrayList StepResult ;
            object FreedObject ;
            // Starting from List means the first pass filters the caller's nodes directly.
            Result = List;
            {
                int __dummLimit__ = this.m_listChilds.Count - 1;
                for(i = 0; i <= __dummLimit__; i++)
                {
                    // PrevList is this pass's input and Result is rebuilt from scratch, so a node
                    // survives only if it passed every earlier predicate.
                    PrevList = Result;
                    if (Result != List)
                    {
                        FreedObject = Result;
                        SBUtils.__Global.FreeAndNil(ref FreedObject);
                        Result = (System.Collections.ArrayList)FreedObject;
                    }
                    Result = new System.Collections.ArrayList();
                    {
                        int __dummLimit___ = PrevList.Count - 1;
                        for(j = 0; j <= __dummLimit___; j++)
                        {
                            // The predicate's node type decides how its value for node j settles
                            // membership; every branch evaluates with node j as the context.
                            switch (((SBXMLPath.TElXPathNode)this.m_listChilds[(i)]).m_iNodeType)
                            {
                                case 2:
                                case 3:
                                case 4:
                                case 5:
                                case 6:
                                    {
                                        // A path predicate starts from a set holding only node j,
                                        // and the node is kept when the path selects at least one
                                        // node.
                                        StepList = new System.Collections.ArrayList();
                                        StepList.Add(PrevList[((j))]);
                                        StepResult = ((SBXMLPath.TElXPathNode)this.m_listChilds[(i)]).GetResultList(StepList);
                                        // A null StepResult counts as empty. The step result and
                                        // the one-node StepList are freed after each node.
                                        if (StepResult != null && StepResult.Count > 0)
                                        {
                                            Result.Add(PrevList[((j))]);
                                        }
                                        FreedObject = StepResult;
                                        SBUtils.__Global.FreeAndNil(ref FreedObject);
                                        FreedObject = StepList;
                                        SBUtils.__Global.FreeAndNil(ref FreedObject);
                                    }
                                    break;
                                case 20:
                                case 17:
                                    {
                                        NodeListPosition = null;
                                        BooleanRes = null;
                                        NumPosition = null;
                                        Str1 = null;
                                        try
                                        {
                                            // Function calls and variable references report their
                                            // kind of value in ResCode, which is then tested: 0
                                            // means a non-empty node list, 1 a true boolean, 2 a
                                            // position, and 3 a string equal to node j's
                                            // NodeValue.
                                            if (((SBXMLPath.TElXPathNode)this.m_listChilds[(i)]).m_iNodeType == 20)
                                            {
                                                ((SBXMLPath.TElFunctionCallNode)this.m_listChilds[(i)]).GetResult((SBXMLCore.TElXMLDOMNode)PrevList[(j)],
                                                    PrevList, ref ResCode, ref NodeListPosition, ref BooleanRes, ref NumPosition, ref Str1);
                                            }
                                            else
                                            {
                                                ((SBXMLPath.TElVariableReferenceNode)this.m_listChilds[(i)]).GetResult((SBXMLCore.TElXMLDOMNode)PrevList[(j)],
                                                    PrevList, ref ResCode, ref NodeListPosition, ref BooleanRes, ref NumPosition, ref Str1);
                                            }
                                            if (ResCode == 0)
                                            {
                                                if (NodeListPosition != null && NodeListPosition.Count > 0)
                                                {
                                                    Result.Add(PrevList[((j))]);
                                                }
                                            }
                                            else
                                            {
                                                if (ResCode == 1)
                                                {
                                                    if (BooleanRes != null && !BooleanRes.IsNaN() && BooleanRes.GetValue())
                                                    {
                                                        Result.Add(PrevList[((j))]);
                                                    }
                                                }
                                                else
                                                { 
                                                    if (ResCode == 2)
                                                    {
                                                        // A number acts as a 1-based position. It must be an
                                                        // integer n with 1 ≤ n ≤ PrevList.Count, and node j
                                                        // is kept only when j equals n − 1. For a three-node
                                                        // list, n = 4 keeps nothing and n = 3 keeps only the
                                                        // node at index 2.
                                                        if (NumPosition != null && !NumPosition.m_bIsNaN && NumPosition.IsInteger() && PrevList.Count > NumPosition.GetInteger() - 1 && NumPosition.GetInteger() - 1 >= 0 && j == NumPosition.GetInteger() - 1)
                                                        {
                                                            Result.Add(PrevList[((int)(NumPosition.GetInteger() - 1))]);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if(ResCode == 3)
                                                        {
                                                            if (Str1 != null && !Str1.IsNaN() && ((SBXMLCore.TElXMLDOMNode)PrevList[(j)]).NodeValue == Str1.GetValue())
                                                            {
                                                                Result.Add(PrevList[((j))]);
                                                            }
                                                        }
                                                    }
                                                }
                                                
                                            }
                                        }
                                        finally
                                        {
                                            // All four holders are freed whether or not the test
                                            // succeeded or the child threw.
                                            FreedObject = BooleanRes;
                                            SBUtils.__Global.FreeAndNil(ref FreedObject);
                                            FreedObject = NumPosition;
                                            SBUtils.__Global.FreeAndNil(ref FreedObject);
                                            FreedObject = Str1;
                                            SBUtils.__Global.FreeAndNil(ref FreedObject);
                                            FreedObject = NodeListPosition;
                                            SBUtils.__Global.FreeAndNil(ref FreedObject);
                                        }
                                    }
                                    break;
                                case 13:
                                case 14:
                                case 15:
                                case 19:
                                    {
                                        // A numeric expression is evaluated once per node with
                                        // PrevList as the context list, so its value may differ
                                        // from node to node. The position rule is the same as for
                                        // function results.
                                        Num = ((SBXMLPath.TElXPathNode)this.m_listChilds[(i)]).GetResultNumber((SBXMLCore.TElXMLDOMNode)PrevList[(j)], PrevList);
                                        try
                                        {
                                            if (Num != null && !Num.m_bIsNaN && Num.IsInteger() && PrevList.Count > Num.GetInteger() - 1 && Num.GetInteger() - 1 >= 0 && j == Num.GetInteger() - 1)
                                            {
                                                Result.Add(PrevList[((int)(Num.GetInteger() - 1))]);
                                            }
                                        }
                                        finally
                                        {
                                            FreedObject = Num;
                                            SBUtils.__Global.FreeAndNil(ref FreedObject);
                                        }
                                    }
                                    break;
                                case 9:
                                case 10:
                                case 11:
                                case 12:
                                    {
                                        // Boolean expressions, including "or" (9) and "and" (10)
                                        // nodes, keep node j only for a non-NaN true value; null
                                        // or NaN drops the node.
                                        BoolFilter = ((SBXMLPath.TElXPathNode)this.m_listChilds[(i)]).GetResultBoolean((SBXMLCore.TElXMLDOMNode)PrevList[(j)],
                                            PrevList);
                                        try
                                        {
                                            if (BoolFilter != null && !BoolFilter.IsNaN() && BoolFilter.GetValue())
                                            {
                                                Result.Add(PrevList[((j))]);
                                            }
                                        }
                                        finally
                                        {
                                            FreedObject = BoolFilter;
                                            SBUtils.__Global.FreeAndNil(ref FreedObject);
                                        }

                                    }
                                    break;
                                case 18:
                                {
                                    // A bare literal keeps a node whose NodeValue equals the
                                    // literal text exactly, using ordinary string equality.
                                    if (((SBXMLCore.TElXMLDOMNode)PrevList[(j)]).NodeValue == ((SBXMLPath.TElLiteralNode)this.m_listChilds[(i)]).sLiteral)
                                    {
                                        Result.Add(PrevList[((j))]);
                                    }
                                }
                                break;
                                default:
                                    {
                                        // Any other child type aborts filtering with error 725082.
                                        throw new SBXMLDefs.EElXMLPathError(725082,"Invalid node type");
                                    }
                                    
                            }   
                        }
                    }
                }
            }
            // If an early predicate leaves Result empty, later passes have nothing to iterate and
            // the empty list is returned.
            return Result;
        }

    }
}
