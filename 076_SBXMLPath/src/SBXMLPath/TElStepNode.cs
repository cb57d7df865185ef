/*
 * Parses and evaluates a single location step: an axis, a node test and an optional predicate.
 * CreateNode expands the abbreviations ".", ".." and the empty step, reads an explicit "axis::"
 * prefix or the '@' shorthand, classifies the node test, and hands any bracketed tail to
 * TElPredicateNode. The parsed values are kept in four fields that GetResList reads. For each
 * context node it collects the axis nodes, filters them by the node test, runs the predicate child
 * on that per-node list, and appends the survivors to the result.
 */
using System;
using SBXMLDefs;
using SBUtils;
using SBXMLCore;

namespace SBXMLPath
{
    public class TElStepNode : TElXPathNode
    {
// prStep

// An axis
        private short m_nAxis;
// node-test
        private short m_nNodeTestType;
        /// <summary>
        /// Holds the prefix of a qualified name test, or the literal given to
        /// processing-instruction('...'); it is empty for all other tests.
        /// </summary>
        private string m_sNodeTestNamePrefix;
        /// <summary>
        /// Holds the local name of a name test, "*" for a wildcard; it is empty for the comment(),
        /// text(), node() and processing-instruction() tests.
        /// </summary>
        private string m_sNodeTestNameLocalName;


        /// <summary>
        /// A freshly built step has the self axis and the node() test with empty names, the same
        /// values CreateNode writes for ".".
        /// </summary>
        public TElStepNode(TElXPath XPath): base(XPath)
        {
            m_iNodeType = 7;

   //  For defaults see XPath 1.0 5.2 & 5.3 
            m_nAxis = 13;
            m_nNodeTestType = 5; // node
            m_sNodeTestNamePrefix = SBXMLDefs.__Global.EmptyXMLString;
            m_sNodeTestNameLocalName = SBXMLDefs.__Global.EmptyXMLString;
        }

        /// <summary>
        /// Releases the two name strings before the base class cleanup runs.
        /// </summary>
        public override void  Destroy()
        {
            SBUtils.__Global.ReleaseString(ref m_sNodeTestNamePrefix);
            SBUtils.__Global.ReleaseString(ref m_sNodeTestNameLocalName);
            base.Destroy();
        }

        /// <summary>
        /// Returns null for any step it cannot parse, and each such path disposes the half-built
        /// node first. Because of the finally block, the working strings are released on success,
        /// on an early return and on an exception.
        /// </summary>
        public static TElXPathNode CreateNode(string sQuery, TElXPath XPath)
        {
            string curNodeValue = default(string), tmpString = null, axisName = null, 
                nodeTestName = null, 
                p_name = null, tmpString2 = null;
            int index = 0;
            TElXPathNode p;
            TElXPathNode result;
            try
            {
                // Both ends are trimmed so that " . " and "." compare alike in the abbreviation
                // checks below.
                sQuery = CutSpaceHead(sQuery);
                sQuery = CutSpaceTail(sQuery);
                curNodeValue = sQuery;
                //   Evaluate abbreviations   
                if (curNodeValue == ".")
                {
                    // "." and ".." become self::node() and parent::node(), with both name fields
                    // cleared.
                    result = new TElStepNode(XPath);
                    ((result) as TElStepNode).m_nAxis = 13;
                    ((result) as TElStepNode).m_nNodeTestType = 5;
                    ((result) as TElStepNode).m_sNodeTestNamePrefix = "";
                    ((result) as TElStepNode).m_sNodeTestNameLocalName = "";
                }
                else
                {
                    if (curNodeValue == "..")
                    {
                        result = new TElStepNode(XPath);
                        ((result) as TElStepNode).m_nAxis = 10;
                        ((result) as TElStepNode).m_nNodeTestType = 5;
                        ((result) as TElStepNode).m_sNodeTestNamePrefix = "";
                        ((result) as TElStepNode).m_sNodeTestNameLocalName = "";
                    }
                    else
                    {
                        if (curNodeValue == "")
                        {
                            // An empty step, produced by the relative-path parser for the gap in
                            // "a//b", selects descendant-or-self::node().
                            result = new TElStepNode(XPath);
                            ((result) as TElStepNode).m_nAxis = 6;
                            ((result) as TElStepNode).m_nNodeTestType = 5;
                            ((result) as TElStepNode).m_sNodeTestNamePrefix = "";
                            ((result) as TElStepNode).m_sNodeTestNameLocalName = "";
                        }
                        else
                        {
                            //  Evaluate AxisName   
                            axisName = "";
                            // The scan stops at the first ':' or '[', so "::" counts as an axis
                            // separator only when it comes before any predicate and before any
                            // single colon. Example: "child::a[1]" finds "::" at index 5, giving
                            // axis "child" and the rest "a[1]"; in "a[@b='x::y']" the '[' at index
                            // 1 stops the scan, and no axis is read.
                            for (index = 0; index <= curNodeValue.Length - 1; index++)
                            {
                                if (curNodeValue[index] == ':')
                                {
                                    // A single colon, as in the prefixed name "p:a", also ends the
                                    // scan but leaves the text unchanged for the node-test parsing
                                    // below.
                                    if (index < curNodeValue.Length - 1 && curNodeValue[index + 1] == ':')
                                    {
                                        axisName = CutSpaceTail(__Global.XElCopy(curNodeValue, 0, index - 0));
                                        // Spaces around "::" are allowed. Example: "child :: a"
                                        // gives axis "child" and node text "a".
                                        curNodeValue = CutSpaceHead(__Global.XElCopy(curNodeValue, index + 2, curNodeValue.Length - (index + 1 + 1)));
                                    }
                                    break;
                                }
                                else
                                {
                                    if (curNodeValue[index] == '[')
                                    {
                                        break;
                                    }
                                }
                            }
                            result = new TElStepNode(XPath);
                            // Axis names must match one of the thirteen names exactly, in lower
                            // case. Example: "following-sibling::b" sets the axis to 8, which
                            // GetResList sends to axis_following_sibling.
                            if (axisName.Length > 0)
                            {
                                if (axisName == "ancestor"/* 'ancestor' */)
                                {
                                    ((result) as TElStepNode).m_nAxis = 1;
                                }
                                else
                                {
                                    if (axisName == "ancestor-or-self"/* 'ancestor-or-self' */)
                                    {
                                        ((result) as TElStepNode).m_nAxis = 2;
                                    }
                                    else
                                    {
                                        if (axisName == "attribute"/* 'attribute' */)
                                        {
                                            ((result) as TElStepNode).m_nAxis = 3;
                                        }
                                        else
                                        {
                                            if (axisName == "child"/* 'child' */)
                                            {
                                                ((result) as TElStepNode).m_nAxis = 4;
                                            }
                                            else
                                            {
                                                if (axisName == "descendant"/* 'descendant' */)
                                                {
                                                    ((result) as TElStepNode).m_nAxis = 5;
                                                }
                                                else
                                                {
                                                    if (axisName == "descendant-or-self"/* 'descendant-or-self' */)
                                                    {
                                                        ((result) as TElStepNode).m_nAxis = 6;
                                                    }
                                                    else
                                                    {
                                                        if (axisName == "following"/* 'following' */)
                                                        {
                                                            ((result) as TElStepNode).m_nAxis = 7;
                                                        }
                                                        else
                                                        {
                                                            if (axisName == "following-sibling"/* 'following-sibling' */)
                                                            {
                                                                ((result) as TElStepNode).m_nAxis = 8;
                                                            }
                                                            else
                                                            {
                                                                if (axisName == "namespace"/* 'namespace' */)
                                                                {
                                                                    ((result) as TElStepNode).m_nAxis = 9;
                                                                }
                                                                else
                                                                {
                                                                    if (axisName == "parent"/* 'parent' */)
                                                                    {
                                                                        ((result) as TElStepNode).m_nAxis = 10;
                                                                    }
                                                                    else
                                                                    {
                                                                        if (axisName == "preceding"/* 'preceding' */)
                                                                        {
                                                                            ((result) as TElStepNode).m_nAxis = 11;
                                                                        }
                                                                        else
                                                                        {
                                                                            if (axisName == "preceding-sibling"/* 'preceding-sibling' */)
                                                                            {
                                                                                ((result) as TElStepNode).m_nAxis = 12;
                                                                            }
                                                                            else
                                                                            {
                                                                                if (axisName == "self"/* 'self' */)
                                                                                {
                                                                                    ((result) as TElStepNode).m_nAxis = 13;
                                                                                }
                                                                                else
                                                                                {
                                                                                    // A name not in the chain above, such as "Child" or
                                                                                    // "attr", frees the node and the step returns null.
                                                                                    object obj = result;
                                                                                    SBUtils.__Global.FreeAndNil(ref obj);
                                                                                    result = null;
                                                                                    return result;
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Without an axis name, a leading '@' selects the attribute axis
                                // and is stripped together with any spaces after it; everything
                                // else uses the child axis. Example: "@ id" leaves "id" as the
                                // node test.
                                if (curNodeValue[0] == '@' /* '@' */) 
                                {
                                    ((result) as TElStepNode).m_nAxis = 3;                  // Attribute
                                    curNodeValue = CutSpaceHead(__Global.XElCopy(curNodeValue, 1, curNodeValue.Length - 1));
                                }
                                else 
                                {
                                    ((result) as TElStepNode).m_nAxis = 4; // default axis
                                }
                            }
                            // The node test is the text before the first '[', trimmed at its end;
                            // the '[' and everything after it stay in curNodeValue for the
                            // predicate parser. Example: "a [1]" gives the node test "a" and the
                            // predicate text "[1]".
                            tmpString = "";
                            for (index = 0; index <= curNodeValue.Length - 1; index++)
                            {
                                if (curNodeValue[index] == '[' /* '[' */)
                                {
                                    tmpString = CutSpaceTail(__Global.XElCopy(curNodeValue, 0, index - 0));
                                    curNodeValue = __Global.XElCopy(curNodeValue, index, curNodeValue.Length - (index - 0));
                                    break;
                                }
                            }
                            // When no '[' was found, or nothing stands before it, the whole
                            // remaining text is taken as the node test, and the predicate text is
                            // cleared.
                            if (tmpString.Length == 0)
                            {
                                tmpString = curNodeValue;
                                curNodeValue = "";
                            }
                            // A bare "*" is a name test with no prefix; GetResList treats it as a
                            // wildcard rather than comparing names.
                            if (tmpString == "*" /* '*' */)
                            {
                                ((result) as TElStepNode).m_nNodeTestType = 1;
                                ((result) as TElStepNode).m_sNodeTestNamePrefix = "";
                                ((result) as TElStepNode).m_sNodeTestNameLocalName = "*"/* '*' */;
                            }
                            else
                            {
                                // GetNCName returns the leading name and puts the text after it in
                                // tmpString2; that remainder, trimmed at its head, decides the
                                // kind of test below.
                                nodeTestName = GetNCName(tmpString, ref tmpString2);
                                tmpString2 = CutSpaceHead(tmpString2);
                                // An empty name means the text does not begin with a name, and the
                                // step fails.
                                if (nodeTestName.Length == 0)
                                {
                                    DestroyNode(result);
                                    result = null;
                                    return result;
                                }
                                // A bare name with nothing after it, such as "a", is an unprefixed
                                // name test.
                                if (tmpString2.Length == 0)
                                {
                                    ((result) as TElStepNode).m_nNodeTestType = 1;
                                    ((result) as TElStepNode).m_sNodeTestNamePrefix = "";
                                    ((result) as TElStepNode).m_sNodeTestNameLocalName = nodeTestName;
                                }
                                else
                                {
                                    if (tmpString2[0] == '(' /* '(' */)
                                    {
                                        if (tmpString2[tmpString2.Length - 1] == ')' /* ')' */)
                                        {
                                            // Empty or all-space parentheses select one of the
                                            // four type tests by name. Any other name with "()",
                                            // such as "last()", fails the step here.
                                            if (tmpString2.Length == 2 || IsSpace(__Global.XElCopy(tmpString2, 1, tmpString2.Length - 2)))
                                            {
                                                if (nodeTestName == "comment") // comment()
                                                {
                                                    ((result) as TElStepNode).m_nNodeTestType = 2;
                                                    ((result) as TElStepNode).m_sNodeTestNamePrefix = "";
                                                    ((result) as TElStepNode).m_sNodeTestNameLocalName = "";
                                                }
                                                else
                                                {
                                                    if (nodeTestName == "text") // text()
                                                    {
                                                        ((result) as TElStepNode).m_nNodeTestType = 3;
                                                        ((result) as TElStepNode).m_sNodeTestNamePrefix = "";
                                                        ((result) as TElStepNode).m_sNodeTestNameLocalName = "";
                                                    }
                                                    else
                                                    {
                                                        if (nodeTestName == "node") // node()
                                                        {
                                                            ((result) as TElStepNode).m_nNodeTestType = 5;
                                                            ((result) as TElStepNode).m_sNodeTestNamePrefix = "";
                                                            ((result) as TElStepNode).m_sNodeTestNameLocalName = "";
                                                        }
                                                        else
                                                        {
                                                            if (nodeTestName == "processing-instruction") // processing-instruction()
                                                            {
                                                                ((result) as TElStepNode).m_nNodeTestType = 4;
                                                                ((result) as TElStepNode).m_sNodeTestNamePrefix = "";
                                                                ((result) as TElStepNode).m_sNodeTestNameLocalName = "";
                                                            }
                                                            else
                                                            {
                                                                DestroyNode(result);
                                                                result = null;
                                                                return result;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Parentheses with content are accepted only for
                                                // processing-instruction. Example: for
                                                // "processing-instruction('t')" the text after '('
                                                // is "'t')", and the step is accepted only if
                                                // GetLiteral reads a non-empty literal and leaves
                                                // exactly ")".
                                                if (nodeTestName == "processing-instruction") // processing-instruction()
                                                {
                                                    tmpString2 = __Global.XElCopy(tmpString2, 1, tmpString2.Length - 1);
                                                    if (GetLiteral(tmpString2, ref tmpString2, ref p_name) && p_name.Length > 0 && tmpString2 == ")")
                                                    {
                                                        ((result) as TElStepNode).m_nNodeTestType = 4;
                                                        ((result) as TElStepNode).m_sNodeTestNamePrefix = p_name;
                                                        ((result) as TElStepNode).m_sNodeTestNameLocalName = "";
                                                    }
                                                    else
                                                    {
                                                        DestroyNode(result);
                                                        result = null;
                                                        return result;
                                                    }
                                                }
                                                else
                                                {
                                                    DestroyNode(result);
                                                    result = null;
                                                    return result;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A remainder starting with ':' marks a qualified name;
                                        // ":*" gives a wildcard limited to the namespace bound to
                                        // the prefix, while other forms are handled below.
                                        if (tmpString2[0] == ':' /* ':' */)
                                        {
                                            if (tmpString2 == ":*")
                                            {
                                                ((result) as TElStepNode).m_nNodeTestType = 1;
                                                ((result) as TElStepNode).m_sNodeTestNamePrefix = nodeTestName;
                                                ((result) as TElStepNode).m_sNodeTestNameLocalName = "*"/* '*' */;
                                            }
                                            else
                                            {
                                                // "p:local" keeps the prefix and local name
                                                // separately; the prefix is resolved at evaluation
                                                // time through FindNamespace. Text left after the
                                                // local name, as in the call "p:f()", is no node test.
                                                p_name = GetNCName(__Global.XElCopy(tmpString2, 1, tmpString2.Length - 1), ref tmpString2);
                                                if (p_name.Length > 0 && tmpString2.Length == 0)
                                                {
                                                    ((result) as TElStepNode).m_nNodeTestType = 1;
                                                    ((result) as TElStepNode).m_sNodeTestNamePrefix = nodeTestName;
                                                    ((result) as TElStepNode).m_sNodeTestNameLocalName = p_name;
                                                }
                                                else
                                                {
                                                    DestroyNode(result);
                                                    result = null;
                                                    return result;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Any other remainder after the name fails the step.
                                            DestroyNode(result);
                                            result = null;
                                            return result;
                                        }
                                    }
                                }
                            }
                            // The text left here begins with '[' and is parsed as the predicate
                            // part. The resulting node becomes the step's only child, which
                            // GetResList reads as m_listChilds[0].
                            if (curNodeValue.Length > 0)
                            {
                                p = TElPredicateNode.CreateNode(curNodeValue, XPath);
                                if (p == null)
                                {
                                    DestroyNode(result);
                                    result = null;
                                    return result;
                                }
                                else
                                {
                                    result.m_listChilds.Add(p);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                SBUtils.__Global.ReleaseString(ref curNodeValue);
                SBUtils.__Global.ReleaseString(ref tmpString);
                SBUtils.__Global.ReleaseString(ref axisName);
                SBUtils.__Global.ReleaseString(ref nodeTestName);
                SBUtils.__Global.ReleaseString(ref p_name);
                SBUtils.__Global.ReleaseString(ref tmpString2);
            }
            return result;
        }

        /// <summary>
        /// Handles each context node on its own: its axis nodes are gathered in rest_list, reduced
        /// by the node test, passed through the predicate if there is one, and then appended to
        /// res_list. rest_list is reused for every context node and emptied after each use.
        /// </summary>
        public ArrayList GetResList(ArrayList List)
        {
            TElStepNode _this = this;
            int I = 0, ii = 0;

            ArrayList rest_list;
            // res_list collects the output for all context nodes in context order. A node reached
            // from two context nodes appears twice, since no sorting or duplicate removal happens
            // here.
            ArrayList res_list = new ArrayList();

            ArrayList resList2;
            rest_list = new ArrayList();
            try
            {
                for (I = 0; I <= List.Count - 1; I++)
                {
                    // An axis value outside 1 to 13 stops evaluation and returns whatever was
                    // gathered for earlier context nodes.
                    switch (m_nAxis)
                    {
                        case 1: // ancestor
                            _this.axis_ancestor(List[I] as TElXMLDOMNode, rest_list);
                            break;
                        case 2: // ancestor-or-self
                            _this.axis_ancestor_or_self(List[I] as TElXMLDOMNode, rest_list);
                            break;
                        case 3: // attribute
                            _this.axis_attribute(List[I] as TElXMLDOMNode, rest_list);
                            break;
                        case 4: // child
                            _this.axis_child(List[I] as TElXMLDOMNode, rest_list);
                            break;
                        case 5: // descendant
                            _this.axis_descendant(List[I] as TElXMLDOMNode, rest_list);
                            break;
                        case 6: // descendant-or-self
                            _this.axis_descendant_or_self(List[I] as TElXMLDOMNode, rest_list);
                            break;
                        case 7: // following
                            _this.axis_following(List[I] as TElXMLDOMNode, rest_list);
                            break;
                        case 8: // following-sibling
                            _this.axis_following_sibling(List[I] as TElXMLDOMNode, rest_list);
                            break;
                        case 9: // namespace
                            _this.axis_namespace(List[I] as TElXMLDOMNode, rest_list);
                            break;
                        case 10: // parent
                            _this.axis_parent(List[I] as TElXMLDOMNode, rest_list);
                            break;
                        case 11: // preceding
                            _this.axis_preceding(List[I] as TElXMLDOMNode, rest_list);
                            break;
                        case 12: // preceding-sibling
                            _this.axis_preceding_sibling(List[I] as TElXMLDOMNode, rest_list);
                            break;
                        case 13: // self
                            _this.axis_self(List[I] as TElXMLDOMNode, rest_list);
                            break;
                        default:
                            return res_list;
                    }


   //       Processing Node Test
                    switch (m_nNodeTestType) {
                        case 1: // name
                            // A name test with no prefix and local name "*" skips the name
                            // comparisons and goes to the wildcard branch below.
                            if (m_sNodeTestNamePrefix.Length != 0 || m_sNodeTestNameLocalName != "*")
                            {
        // if node name without prefixes
                                if (m_sNodeTestNamePrefix.Length == 0)
                                {
                                    // An unprefixed name keeps only nodes whose namespace URI
                                    // equals what FindNamespace returns for the empty prefix and
                                    // whose local name is equal, case included.
                                    for (ii = 0; ii < rest_list.Count;)
                                    {
                                        if ((rest_list[ii] as TElXMLDOMNode).NamespaceURI != m_XPath.FindNamespace("") ||
                                            (rest_list[ii] as TElXMLDOMNode).LocalName != m_sNodeTestNameLocalName)
                                        {
                                            rest_list.RemoveAt(ii);
                                        }
                                        else 
                                            ii++;
                                    }
                                }
                                else 
                                {
                                    if (m_sNodeTestNameLocalName == "*")
                                    {
                                        for (ii = 0; ii < rest_list.Count;)
                                        {
                                            if ((rest_list[ii] as TElXMLDOMNode).NamespaceURI != m_XPath.FindNamespace(m_sNodeTestNamePrefix))
                                                rest_list.RemoveAt(ii);
                                            else 
                                                ii++;
                                        }
                                        // After the namespace match, only nodes of type 1 are
                                        // kept, except on the attribute and namespace axes.
                                        if (m_nAxis != 3 /* attribute */ && m_nAxis != 9 /* namespace */)
                                            _this.ProcessType(1, rest_list);
                                    }
                                    else 
                                    {
                                        // A prefixed name requires both the namespace bound to the
                                        // prefix and the local name to match. Example: for "p:a",
                                        // a node with local name "a" is dropped when its namespace
                                        // URI differs from FindNamespace("p").
                                        for (ii = 0; ii < rest_list.Count;)
                                        {
                                            if ((rest_list[ii] as TElXMLDOMNode).NamespaceURI != m_XPath.FindNamespace(m_sNodeTestNamePrefix) ||
                                                (rest_list[ii] as TElXMLDOMNode).LocalName != m_sNodeTestNameLocalName)
                                                rest_list.RemoveAt(ii);
                                            else 
                                                ii++;
                                        }
                                    }
                                }
                            }
                            else 
                            {
                                // A bare "*" keeps every node on the attribute and namespace axes;
                                // on other axes only the nodes accepted by ProcessType with 1
                                // remain.
                                if (m_sNodeTestNameLocalName == "*")
                                {
                                    if (m_nAxis != 3 /* attribute */ && m_nAxis != 9 /* namespace */)
                                    {
                                        _this.ProcessType(1, rest_list);
                                    }
                                }
                            }			
                            break;
                        case 2: // comment
                            // comment() and processing-instruction() filter through ProcessType
                            // with their own values, text() goes through ProcessTextType, and
                            // node() keeps every node the axis produced.
                            _this.ProcessType(8, rest_list);
                            break;
                        case 3: // text
                            _this.ProcessTextType(rest_list);
                            break;
                        case 4: // processing-instruction
                            _this.ProcessType(7, rest_list);
                            break;
                        case 5: // node
                            break;
                        default:
                            break;
                    }

                    // Nothing is appended for a context node whose axis yields no matching nodes,
                    // and the predicate is not run for it.
                    if (rest_list.Count > 0)
                    {
                        if (m_listChilds.Count > 0)
                        {
                            // The predicate child receives only the nodes from this one context
                            // node, not those gathered for earlier ones, and rest_list is emptied
                            // right after so it can be reused.
                            resList2 = (m_listChilds[0] as TElPredicateNode).GetResList(rest_list);
                            rest_list.Clear();
                            // A null from the predicate frees the partial result and makes the
                            // whole step return null, while the finally block still frees
                            // rest_list.
                            if (resList2 == null)
                            {
                                object obj = res_list;
                                SBUtils.__Global.FreeAndNil(ref obj);
                                res_list = null;
                                return res_list;
                            }
                            else
                            {
                                for (ii = 0; ii <= resList2.Count - 1; ii++)
                                {
                                    res_list.Add(resList2[ii]);
                                }
                            }
                            object freed = resList2;
                            SBUtils.__Global.FreeAndNil(ref freed);
                            resList2 = null;
                        }
                        else
                        {
                            // Without a predicate, the filtered nodes are copied straight into the
                            // result.
                            for (ii = 0; ii <= rest_list.Count - 1; ii++)
                            {
                                res_list.Add(rest_list[ii]);
                            }
                            rest_list.Clear();
                        }
                    }
                }
            }
            finally
            {
                // rest_list is a scratch list owned by this call and is freed on every exit,
                // including the early returns.
                object obj = rest_list;
                SBUtils.__Global.FreeAndNil(ref obj);
                rest_list = null;
            }

            return res_list;
        }

    }
}
