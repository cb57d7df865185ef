/*
 * Parses and evaluates the "or" level of an XPath expression, one level above "and". CreateNode
 * splits the query at each "or" keyword outside quotes, square brackets and parentheses, and
 * parses each piece with TElAndExprNode.CreateNode. As a result, "and" groups more tightly than
 * "or", and with no "or" the single parsed operand is returned unwrapped. GetResBoolean evaluates
 * the children against a context node and converts each value to a truth value by its kind. It
 * combines them as a disjunction, which turns NaN when a child yields a null or NaN number,
 * boolean or node list.
 */
using SBXMLCore;
using SBXMLDefs;
using SBUtils;
using System;
using System.Collections.Generic;

namespace SBXMLPath
{
    /// <summary>
    /// An "or" expression node whose m_listChilds hold the operands in source order.
    /// </summary>
    public class TElOrExprNode:TElXPathNode
    {
        public TElOrExprNode(SBXMLPath.TElXPath XPath):base(XPath)
        {
            // Type code 9 is in the 9–12 range that GetResBoolean dispatches as a boolean child.
            this.m_iNodeType = 9;
        }
	
	
	
        /// <summary>
        /// Returns a TElOrExprNode only when at least one top-level "or" is found. Otherwise it
        /// returns TElAndExprNode.CreateNode's result for the whole string, and null if any operand
        /// fails. Example: "x or y and z" splits at index 2 into "x" and "y and z", and the second
        /// operand becomes an "and" node.
        /// </summary>
        public static SBXMLPath.TElXPathNode CreateNode(string sQuery, SBXMLPath.TElXPath XPath)
        {
            int i;
            int iQuoteStart ;
            int iQuoteEnd;
            int iBracketsCounter;
            int iBracketsDepth;
            string sOrQuery = "";
            int iOrBegin ;
            SBXMLPath.TElXPathNode NewAndNode = null;
            SBXMLPath.TElXPathNode Result = null;
            // Quote, bracket and parenthesis state works as in TElAndExprNode.CreateNode. Inside a
            // quote only the matching closing quote is looked at, and a split needs both bracket
            // counts at zero.
            iQuoteStart = -1;
            iQuoteEnd = -1;
            iBracketsCounter = 0;
            iOrBegin = 0;
            iBracketsDepth = 0;
            for(i = 0; i <= sQuery.Length-1; i++)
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
                            case '[':
                                iBracketsCounter = iBracketsCounter + 1;
                                break;
                            case ']':
                                iBracketsCounter = iBracketsCounter - 1;
                                break;
                            case '(':
                                iBracketsDepth++;
                                break;
                            case ')':
                                iBracketsDepth--;
                                break;
                            case 'o':
                                // Requires at least two characters of operand before the "o" and a
                                // character after "or" (i < Length-2). It also requires word
                                // boundaries, a space or ')' before and a space or '(' after, so
                                // names such as "color" or "order" are not split.
                                if(i - iOrBegin + 1 > 2 && i < sQuery.Length-2 && sQuery[((i+1))] == 'r' && iBracketsDepth == 0 &&
                                    ((sQuery[((i-1))] == ' ' || sQuery[((i-1))] == ')')) && 
                                    ((sQuery[((i+2))] == ' ' || sQuery[((i+2))] == '(')) && iBracketsCounter == 0)
                                {
                                    // The operand text runs from iOrBegin up to the 'o' and is
                                    // trimmed on both sides.
                                    sOrQuery = SBXMLPath.TElXPathNode.CutSpaceHead(
                                        SBXMLPath.TElXPathNode.CutSpaceTail(
                                        (sQuery).Substring(iOrBegin, (i)-(iOrBegin)))
                                        );
                                    // The wrapper is created only on the first split, which keeps
                                    // a single-operand query unwrapped.
                                    if (Result == null)
                                    {
                                        Result = new SBXMLPath.TElOrExprNode(XPath);
                                    }
                                    NewAndNode = SBXMLPath.TElAndExprNode.CreateNode(sOrQuery, XPath);
                                    // A parse failure in any operand destroys the partial node
                                    // together with its children and yields null.
                                    if (NewAndNode == null)
                                    {
                                        SBXMLPath.TElXPathNode.DestroyNode(Result);
                                        Result = null;
                                        return Result;
                                    }
                                    Result.m_listChilds.Add(NewAndNode);
                                    // iOrBegin skips the two keyword letters, and i points at the
                                    // 'r' so the loop increment moves to the character after "or".
                                    iOrBegin = i + 2;
                                    i = i + 1;
                                }
                                break;
                            
                        }
                    }
                }
            }
            // The loop leaves i at sQuery.Length, so this is the last operand; only its leading
            // spaces are trimmed.
            sOrQuery = SBXMLPath.TElXPathNode.CutSpaceHead(
                (sQuery).Substring(iOrBegin, (i)-(iOrBegin)));
            NewAndNode = SBXMLPath.TElAndExprNode.CreateNode(sOrQuery, XPath);
            if (NewAndNode == null)
            {
                SBXMLPath.TElXPathNode.DestroyNode(Result);
                Result = null;
                return Result;
            }
               
            // Result is still null only when no "or" was found, and then the operand node is
            // returned directly.
            if (Result != null)
            {
                Result.m_listChilds.Add(NewAndNode);
            }
            else
            {
                Result = NewAndNode;
            }
            SBUtils.__Global.ReleaseString(ref sOrQuery);
            return Result;
        }
        /// <summary>
        /// Evaluates the disjunction for Context. The result starts false and not NaN and can only
        /// turn true, and evaluation does not stop at the first true child, only once the result
        /// reports NaN. Path and number children get a fresh one-element list with Context, while
        /// function, variable, boolean and literal children get List.
        /// </summary>
        public SBXMLPath.TElBoolean GetResBoolean(SBXMLCore.TElXMLDOMNode Context, System.Collections.ArrayList List)
        {
            int i;
            System.Collections.ArrayList PredicateList;
            int ResCode = 0;
            System.Collections.ArrayList NodeList;
            SBXMLPath.TElBoolean Bool ;
            SBXMLPath.TElNumber Predicate ;
            SBXMLPath.TElString Str ;
            object FreedObject ;
            SBXMLPath.TElBoolean Result = new SBXMLPath.TElBoolean();
            Result.m_bIsNaN = false;
            Result.m_bValue = false;
             {
                int __dummLimit__ = this.m_listChilds.Count - 1;
                for(i = 0; i <= __dummLimit__; i++)
                {
                    // Once a child has set the NaN flag, the remaining children are not evaluated.
                    if (Result.IsNaN())
                        break;
                    // The holders are reset for each child, so a previous child's value is never
                    // reused.
                    NodeList = null;
                    Bool = null;
                    Predicate = null;
                    Str = null;
                    // ResCode records which holder carries the value: 0 node list, 1 boolean, 2
                    // number, 3 string. For codes 20 and 17 the child sets it itself.
                    switch (((SBXMLPath.TElXPathNode)this.m_listChilds[(i)]).m_iNodeType)
                    {
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                        case 6:
                        {
                            ResCode = 0;
                            // A temporary list holding only Context, freed in finally even when
                            // the child throws.
                            PredicateList = new System.Collections.ArrayList();
                            try
                            {
                                PredicateList.Add(Context);
                                NodeList = ((SBXMLPath.TElXPathNode)this.m_listChilds[(i)]).GetResultList(PredicateList);
                            }
                            finally
                            {
                                FreedObject = PredicateList;
                                SBUtils.__Global.FreeAndNil(ref FreedObject);
                            }
                        }
                        break;
                        case 20:
                        {
                            ((SBXMLPath.TElFunctionCallNode)this.m_listChilds[(i)]).GetResult(Context, List, ref ResCode, ref NodeList, ref Bool, ref Predicate, ref Str);
                        }
                        break;
                        case 13:
                        case 14:
                        case 15:
                        case 19:
                        {
                            ResCode = 2;
                            PredicateList = new System.Collections.ArrayList();
                            try
                            {
                                PredicateList.Add(Context);
                                Predicate = ((SBXMLPath.TElXPathNode)this.m_listChilds[(i)]).GetResultNumber(Context, PredicateList);
                            }
                            finally
                            {
                                FreedObject = PredicateList;
                                SBUtils.__Global.FreeAndNil(ref FreedObject);
                            }
                        }
                        break;
                        case 17:
                        {
                            ((SBXMLPath.TElVariableReferenceNode)this.m_listChilds[(i)]).GetResult(Context, List, ref ResCode, ref NodeList, ref Bool, ref Predicate, ref Str);
                        }
                        break;
                        case 9:
                        case 10:
                        case 11:
                        case 12:
                        {
                            ResCode = 1;
                            Bool = ((SBXMLPath.TElXPathNode)this.m_listChilds[(i)]).GetResultBoolean(Context, List);
                        }
                        break;
                        case 18:
                        {
                            ResCode = 3;
                            Str = ((SBXMLPath.TElLiteralNode)this.m_listChilds[(i)]).GetResultString(Context, List);
                        }
                        break;
                        default:
                        {
                            // An unknown child type aborts evaluation with error 725082.
                            throw new SBXMLDefs.EElXMLPathError(725082, "Invalid node type");
                        }
                        
                    }
                    
                    // A nonzero number, a true boolean, a non-empty node list or a non-empty
                    // string sets the result true. Example: children yielding 0 and a list of two
                    // nodes give false OR true = true.
                    switch(ResCode)
                    {
                        case 2:
                            if (Predicate != null && !Predicate.m_bIsNaN)
                            {
                                if (Predicate.GetReal() != 0)
                                {
                                    Result.m_bValue = true;
                                }
                            }
                            else
                            {
                                Result.m_bIsNaN = true;
                            }
                            // Each holder is freed after it is read, whether or not it carried a
                            // usable value.
                            FreedObject = Predicate;
                            SBUtils.__Global.FreeAndNil(ref FreedObject);
                            break;
                        case 1:
                            if (Bool != null && !Bool.IsNaN())
                            {
                                if (Bool.GetValue())
                                {
                                    Result.m_bValue = true;
                                }
                            }
                            else
                            {
                                Result.m_bIsNaN = true;
                            }
                            FreedObject = Bool;
                            SBUtils.__Global.FreeAndNil(ref FreedObject);
                            break;
                        case 0:
                            if (NodeList != null)
                            {
                                if (NodeList.Count > 0)
                                {
                                    Result.m_bValue = true;
                                }
                            }
                            else
                            {
                                Result.m_bIsNaN = true;
                            }
                            FreedObject = NodeList;
                            SBUtils.__Global.FreeAndNil(ref FreedObject);
                            break;
                        case 3:
                            if (Str != null && !Str.m_bIsNaN)
                            {
                                if (Str.GetValue().Length > 0)
                                {
                                    Result.m_bValue = true;
                                }
                            }
                            else
                            {
                                Result.m_bIsNaN = false;
                            }
                            FreedObject = Str;
                            SBUtils.__Global.FreeAndNil(ref FreedObject);
                            break;
                    }
                }
            }
            return Result;
        }


    }
}
