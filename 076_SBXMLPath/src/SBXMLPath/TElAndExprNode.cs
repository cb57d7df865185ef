/*
 * Parses and evaluates the "and" level of an XPath expression. CreateNode splits a query at each
 * "and" keyword that lies outside quotes, square brackets and parentheses, and hands each piece to
 * TElEqualityExprNode.CreateNode. The pieces become children in order; when there is no "and", the
 * single equality node is returned without a wrapper. GetResBoolean evaluates the children one by
 * one against a context node and turns each value into a truth value according to its kind
 * (number, boolean, node list or string). It combines them as a conjunction, which becomes NaN
 * when a child yields a null or NaN value.
 */
using SBXMLCore;
using SBXMLDefs;
using SBUtils;
using System;
using System.Collections.Generic;

namespace SBXMLPath
{
    /// <summary>
    /// An "and" expression node whose m_listChilds hold the operands in source order.
    /// </summary>
    public class TElAndExprNode:TElXPathNode
    {
        public TElAndExprNode(SBXMLPath.TElXPath XPath):base(XPath)
        {
            // Type code 10 falls in the 9–12 range that the GetResBoolean dispatch here and in
            // TElOrExprNode treats as a boolean-valued child.
            this.m_iNodeType = 10;
        }
	
	
	
        /// <summary>
        /// Returns a TElAndExprNode only when at least one top-level "and" splits sQuery. Otherwise
        /// it returns whatever TElEqualityExprNode.CreateNode builds for the whole string, and null
        /// if any operand fails to parse. Example: "a = 1 and b = 2" (length 15) finds "and" at
        /// index 6, parses "a = 1" from indices 0–5, resumes at index 9 and parses "b = 2" from the
        /// head-trimmed tail.
        /// </summary>
        public static SBXMLPath.TElXPathNode CreateNode(string sQuery, SBXMLPath.TElXPath XPath)
        {
            int i;
            int iQuoteStart ;
            int iQuoteEnd;
            int iBracketsCounter;
            int iBracketsDepth;
            string sAndQuery = "";
            int iAndBegin ;
            SBXMLPath.TElXPathNode NewEqualityNode = null;
            SBXMLPath.TElXPathNode Result = null;
            // -1 means "not inside a quote". iQuoteStart tracks an open single quote and iQuoteEnd
            // an open double quote, and each is reset only by its own closing character, so the
            // other quote kind inside it is ignored.
            iQuoteStart = -1;
            iQuoteEnd = -1;
            iBracketsCounter = 0;
            iAndBegin = 0;
            iBracketsDepth = 0;
            for(i = 0; i <= sQuery.Length-1; i++)
            {
                // While a quote is open, every character other than its closing quote is skipped,
                // so brackets or "and" inside string literals never split the query.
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
                            // Square brackets and parentheses are counted separately, and a split
                            // is allowed only when both counts are zero.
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
                            // The keyword must stand as a word, with a space or ')' before it and
                            // a space or '(' after it, so names such as "band" or "hand" are not
                            // split.
                            case 'a':
                                // The length check rejects "and" at the start; i < Length-3
                                // guarantees that i+3 exists, so an expression ending in
                                // "and" is not split.
                                if(i - iAndBegin + 1 > 2 && i < sQuery.Length-3 && sQuery[((i+1))] == 'n' && sQuery[((i+2))] == 'd' && iBracketsDepth == 0 &&
                                    (sQuery[((i-1))] == ' ' || sQuery[((i-1))] == ')') && 
                                    (sQuery[((i+3))] == ' ' || sQuery[((i+3))] == '(') && iBracketsCounter == 0)
                                {
                                    // The operand runs from iAndBegin up to but not including the
                                    // 'a', with spaces trimmed on both sides before it is parsed.
                                    sAndQuery = SBXMLPath.TElXPathNode.CutSpaceHead(
                                        SBXMLPath.TElXPathNode.CutSpaceTail(
                                        (sQuery).Substring(iAndBegin, (i)-(iAndBegin)))
                                        );
                                    // The wrapper is created on the first split, so a query
                                    // without "and" can return its equality node directly.
                                    if (Result == null)
                                    {
                                        Result = new SBXMLPath.TElAndExprNode(XPath);
                                    } 
                                    NewEqualityNode = SBXMLPath.TElEqualityExprNode.CreateNode(sAndQuery,XPath);
                                    // A failed operand discards the whole node built so far,
                                    // including children already added, and the caller gets null.
                                    if (NewEqualityNode == null)
                                    {
                                        SBXMLPath.TElXPathNode.DestroyNode(Result);
                                        Result = null;
                                        return Result;
                                    }
                                    Result.m_listChilds.Add(NewEqualityNode);
                                    // iAndBegin moves past "and", and i is set to the 'd' so the
                                    // loop increment lands on the character after the keyword.
                                    iAndBegin = i + 3;
                                    i = i + 2;
                                }
                                break;
                            
                        }
                    }
                }
            }
            // After the loop i equals sQuery.Length, so this takes the last operand from iAndBegin
            // to the end; only leading spaces are cut here.
            sAndQuery = SBXMLPath.TElXPathNode.CutSpaceHead(
                (sQuery).Substring(iAndBegin, (i)-(iAndBegin)));
            NewEqualityNode = SBXMLPath.TElEqualityExprNode.CreateNode(sAndQuery,XPath);
            if (NewEqualityNode == null)
            {
                SBXMLPath.TElXPathNode.DestroyNode(Result);
                Result = null;
                return Result;
            }
               
            // Result is still null only when no "and" was found, and then the equality node itself
            // is the return value.
            if (Result != null)
            {
                Result.m_listChilds.Add(NewEqualityNode);
            }
            else
            {
                Result = NewEqualityNode;
            }
            SBUtils.__Global.ReleaseString(ref sAndQuery);
            return Result;
        }
        /// <summary>
        /// Evaluates the conjunction for Context. The result starts true and not NaN and can only
        /// turn false, and there is no short-circuit on false, so every child is evaluated unless
        /// one produces NaN. List is passed on to function, variable, boolean and literal children,
        /// while path and number children get a fresh list holding only Context.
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
            Result.m_bValue = true;
            Result.m_bIsNaN = false;
             {
                int __dummLimit__ = this.m_listChilds.Count - 1;
                for(i = 0; i <= __dummLimit__; i++)
                {
                    // Stops evaluation as soon as an earlier child has marked the result NaN; that
                    // result is returned with whatever m_bValue it had reached.
                    if (Result.IsNaN())
                        break;
                    // The output holders are cleared on each pass, so a value left by the previous
                    // child is never read or freed again.
                    NodeList = null;
                    Bool = null;
                    Predicate = null;
                    Str = null;
                    // Each branch sets ResCode to say which holder got the value: 0 node list, 1
                    // boolean, 2 number, 3 string. Function-call (20) and variable-reference (17)
                    // children set ResCode and the holder themselves.
                    switch (((SBXMLPath.TElXPathNode)this.m_listChilds[(i)]).m_iNodeType)
                    {
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                        case 6:
                        {
                                ResCode = 0;
                                // The path child is evaluated from a temporary list containing
                                // only Context, which is freed in finally even if evaluation
                                // throws.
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
                            // A child type outside the listed codes aborts evaluation with error
                            // 725082.
                            throw new SBXMLDefs.EElXMLPathError(725082, "Invalid node type");
                        }
                        
                    }
                    
                    // A number is false only at 0, a boolean by its value, a node list when it is
                    // empty, and a string when its text is empty; a null or NaN value sets the NaN
                    // flag instead. Each holder is freed after its check. Example: children
                    // yielding the number 3 and an empty node list give true AND false = false.
                    switch(ResCode)
                    {
                        case 2:
                            if (Predicate != null && !Predicate.m_bIsNaN)
                            {
                                if (Predicate.GetReal() == 0)
                                {
                                    Result.m_bValue = false;
                                }
                            }
                            else
                            {
                                Result.m_bIsNaN = true;
                            }
                            FreedObject = Predicate;
                            SBUtils.__Global.FreeAndNil(ref FreedObject);
                            break;
                        case 1:
                            if (Bool != null && !Bool.IsNaN())
                            {
                                if (!Bool.GetValue())
                                {
                                    Result.m_bValue = false;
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
                                if (NodeList.Count == 0)
                                {
                                    Result.m_bValue = false;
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
                            if (Str != null && !Str.IsNaN())
                            {
                                if (Str.GetValue().Length == 0)
                                {
                                    Result.m_bValue = false;
                                }
                            }
                            else
                            {
                                Result.m_bIsNaN = true;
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
