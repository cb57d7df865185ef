/*
 * Represents an XPath function call, written as name(args) or prefix:name(args), within the parsed
 * expression tree. CreateNode parses the call text and stores the name parts. It then splits the
 * parenthesized argument list at top-level commas and builds one child node per argument through
 * TElOrExprNode.CreateNode. GetResultLocal later dispatches on LocalPart, evaluates the children
 * it needs and calls the matching *_func helper. It reports the kind of result through iType: 0
 * node list, 1 boolean, 2 number, 3 string. Names it does not recognize go to the XPath object's
 * FOnCustomFunction handler when one is set.
 */
using System;
using SBUtils;
using SBXMLDefs;
using SBXMLCore;

namespace SBXMLPath {

    /// <summary>
    /// The call's arguments are kept as parsed child nodes in m_listChilds, in the order they are
    /// written.
    /// </summary>
    public class TElFunctionCallNode: TElXPathNode {
        /// <summary>
        /// Holds the name before the colon when the call was written prefix:name, and is empty
        /// otherwise; GetResultLocal never reads it.
        /// </summary>
        private string Prefix;
        /// <summary>
        /// Holds the function name used for dispatch in GetResultLocal; for prefix:name it is the
        /// part after the colon.
        /// </summary>
        private string LocalPart;

	    public TElFunctionCallNode(TElXPath XPath) : base(XPath) {
		     m_iNodeType = 20;
		     // Both names start empty; CreateNode fills them in after constructing the node.
		     Prefix = SBXMLDefs.__Global.EmptyXMLString;
		     LocalPart = SBXMLDefs.__Global.EmptyXMLString;
        }

       /// <summary>
       /// Releases both name strings before the base class tears down the rest of the node.
       /// </summary>
       public override void Destroy() {
	       SBUtils.__Global.ReleaseString(ref Prefix);
	       SBUtils.__Global.ReleaseString(ref LocalPart);
	       base.Destroy();
	    }

       /// <summary>
       /// Passes the reference through an object local because a ref argument must match the
       /// parameter type exactly. It then writes the value back so the caller's typed variable
       /// reflects what SBUtils.FreeAndNil left in it.
       /// </summary>
       private static void FreeAndNil<T>(ref T Obj) where T : class {
           object Tmp = Obj;
           SBUtils.__Global.FreeAndNil(ref Tmp);
           Obj = (T)Tmp;
       }

       /// <summary>
       /// Returns null when sQuery is not a well-formed call or when any argument fails to parse.
       /// Example: for "concat('a,b', x)" the name is concat and the inner text is "'a,b', x". The
       /// comma inside the quotes is skipped. The comma at index 5 splits off "'a,b'", and the
       /// remainder " x" becomes the second argument.
       /// </summary>
       public static TElXPathNode CreateNode(string sQuery, TElXPath XPath) {
		      string NodeName = null, Prefix = null;
		      string	s = null;
		      TElXPathNode Result, Node;
		      int k;
		      int B, C, D, E, F;

          Result = null;
          try {
		    // As used here, GetNCName returns the leading name, and the code reads the remaining
		    // text from sQuery afterwards.
		    NodeName = GetNCName(sQuery, ref sQuery);

		    // Without a leading name, or with nothing after it, the text cannot be a call.
		    if (__Global.ElLength(NodeName) == 0)
	            return Result;

	        if (__Global.ElLength(sQuery) == 0)
	            return Result;

	        // A colon marks a qualified name: the colon is dropped and a second name must follow
	        // it.
	        if (sQuery[0] == ':') {
	            sQuery = __Global.XElCopy(sQuery, 1, __Global.ElLength(sQuery) - 1);
	            Prefix = GetNCName(sQuery, ref sQuery);

    	        if (__Global.ElLength(Prefix) == 0)
	                return Result;
	        }
	        else if ((NodeName == "comment") || (NodeName == "text") || (NodeName == "processing-instruction") || (NodeName == "node"))
	            return Result;

	        // Unqualified comment, text, processing-instruction and node were rejected just above,
	        // since in XPath those names with parentheses are node-type tests, not calls.
	        // Everything else must be wrapped in parentheses; only the first and last characters
	        // are checked.
	        if ((sQuery[0] != '(') || (sQuery[__Global.ElLength(sQuery) - 1] != ')'))
	            return Result;

		    // From here on, every failure must destroy Result before returning null, because the
		    // node already exists.
		    Result = new TElFunctionCallNode(XPath);
		    // For qualified text, the first name goes to the Prefix field and the second, held in
		    // the local Prefix variable, goes to LocalPart; otherwise the single name is
		    // LocalPart.
		    if (__Global.ElLength(Prefix) > 0) {
			  ((object)Result as TElFunctionCallNode).Prefix = NodeName;
                  ((object)Result as TElFunctionCallNode).LocalPart = Prefix;
	        }
		    else {
                  ((object)Result as TElFunctionCallNode).Prefix = "";
                  ((object)Result as TElFunctionCallNode).LocalPart = NodeName;
		    }

    	    // Strips the outer parentheses and the surrounding whitespace, leaving only the
    	    // argument list.
    	    sQuery = CutSpaceHead(CutSpaceTail(__Global.XElCopy(sQuery, 1, __Global.ElLength(sQuery) - 2)));

	        // Empty parentheses yield a call node with no children.
	        if (__Global.ElLength(sQuery) == 0)
	            return Result;

		    // C is the scan index and F the start of the current argument. B and E hold the
		    // position of an open single or double quote, with -1 meaning none. D counts open
		    // brackets and k counts open parentheses.
		    C = 0;
		    F = 0;
    		B = -1; E = -1; D = 0; k = 0;

    		while (C <= __Global.ElLength(sQuery) - 1) {
	            // Inside a quoted literal every character is ignored until the matching quote
	            // closes it, so commas and brackets in strings never split arguments.
	            if (B != -1) {
	                if (sQuery[C] == '\'')
	                    B = -1;
	            }
	            else if (E != -1) {
	                if (sQuery[C] == '"')
	                    E = -1;
	            }
	            else {
                    switch (sQuery[C]) {
            		    case '\'':
	            	        B = C;
                            break;
		                case '"':
            		        E = C;
                            break;
		                case '[':
    		                D++;
                            break;
		                case ']':
    		                D--;
                            break;
		                case '(':
    		                k++;
                            break;
		                case ')':
            		        k--;
                            break;
		                case ',':
    		                if (C == __Global.ElLength(sQuery)) {
	          	                DestroyNode(Result);
    		                    return null;
                            }

                            // Only a comma outside every nested predicate and call ends an
                            // argument. For "f(g(a,b),c)" the first comma is seen with k = 1 and
                            // skipped; the one at index 6 of "g(a,b),c" splits.
                            if ((k == 0) && (D == 0)) {
    		                // The argument runs from F up to, but not including, the comma, and is
    		                // trimmed of whitespace.
    		                s = CutSpaceHead(CutSpaceTail(__Global.XElCopy(sQuery, F, C - F)));
    		                Node = TElOrExprNode.CreateNode(s, XPath);

                            // Any argument that fails to parse discards the whole call.
                            if (Node == null) {
	          	                DestroyNode(Result);
		                        return null;
	                        }
   			                Result.m_listChilds.Add(Node);
    		                // The next argument starts just after the comma.
    		                F = C + 1;
                        }
		                break;
                    }
                }
    	        C++;
            }

    		// After the loop C equals the length, so this takes the last argument from F to the
    		// end.
    		s = __Global.XElCopy(sQuery, F, C - F);
            // An empty last argument, as in "f(a,)", is treated as a parse failure.
            if (__Global.ElLength(s) > 0) {
   		      Node = TElOrExprNode.CreateNode(s, XPath);
            }
            else {
              Node = null;
            }

            if (Node == null) {
    	        DestroyNode(Result);
	            return null;
	        }
  		    Result.m_listChilds.Add(Node);
              }
          finally {
            // Runs on every exit path, including the early returns inside the try block.
            SBUtils.__Global.ReleaseString(ref NodeName);
            SBUtils.__Global.ReleaseString(ref s);
            SBUtils.__Global.ReleaseString(ref Prefix);
          }

    		return Result;
        }

      /// <summary>
      /// Evaluates the call for Context, where InList is the node list Context is being evaluated
      /// within. At most one of List, bBoolean, nNumber or sString is set, matching iType. Calls
      /// with too few arguments mostly return a value whose m_bIsNaN flag is set.
      /// </summary>
      public void GetResultLocal(TElXMLDOMNode Context, ArrayList InList, 
        ref int iType, ref ArrayList List, ref TElBoolean bBoolean, ref TElNumber nNumber, ref TElString sString) {
        int i;
	
        ArrayList ls, lsa = null;
        // t receives the kind of a child evaluated through GetResult, using the same 0 to 3 codes
        // as iType. lsa, blRes, numRes or strRes receive the matching value.
        int t = 0;
        TElBoolean blRes = null;
        TElNumber numRes = null;
        TElNumber param;
        TElNumber param2;
        TElString strRes = null;
        TElString strParam;
        TElString strParam1;
        TElString strParam2;
        TElFunctionCallNode ci = this;
       
        // All outputs start null, so the caller sees only the one value this call sets, or none.
        List = null;
        bBoolean = null;
        nNumber = null;
        sString = null;

        // Dispatch looks only at LocalPart, so a prefix written in the call has no effect here.
        string s = LocalPart;

        /*********************
        *  Node set functions
        *********************/

        if (s == "last") {
	        iType = 2;
	        // last() is the size of the context list; position() is computed from Context together
	        // with that same list.
	        nNumber = ci.count_func(InList);
        }
        else if (s == "position") {
    		iType = 2;
        	nNumber = ci.position_func(Context, InList);
        }
        else if (s == "count") {
    		iType = 2;
            // count needs exactly one argument, evaluated as a node list starting from a list that
            // holds only Context. Any other argument count gives NaN.
            if (m_listChilds.Count == 1) {
                ls = new ArrayList();
                ls.Add(Context);
                lsa = ((TElXPathNode)m_listChilds[0]).GetResultList(ls);
	            FreeAndNil(ref ls);
                nNumber = ci.count_func(lsa);
                FreeAndNil(ref lsa);
            }
            else {
                nNumber = new TElNumber();
		        nNumber.m_bIsNaN = true;
	        }
	    }
	    else if (s == "id") {
		    iType = 0;
            // id accepts an argument of any result kind and passes it to the id_func overload for
            // that kind. With any other argument count, List stays null.
            if (m_listChilds.Count == 1) {
		        ls = new ArrayList();
                try {
                ls.Add(Context);
                ((TElXPathNode)m_listChilds[0]).GetResult(Context, ls, ref t, ref lsa, ref blRes, ref numRes, ref strRes);
                }
                finally {
    	            FreeAndNil(ref ls);
                }
		        if (t == 0) {
	                List = ci.id_func(Context,lsa);
	                FreeAndNil(ref lsa);
				}
                else if (t == 1) {
		            List = ci.id_func(Context,blRes);
    	            FreeAndNil(ref blRes);
                }
                else if (t == 2) {
		            List = ci.id_func(Context,numRes);
		            FreeAndNil(ref numRes);
                }
                else if (t == 3) {
		            List = ci.id_func(Context,strRes);
                    FreeAndNil(ref strRes);
                }
            }
        }
        else if (s == "local-name") {
    		iType = 3;
            // With no argument, local-name uses Context itself; with one, it uses the node list
            // the argument selects. More arguments leave sString null.
            if (m_listChilds.Count == 0) {
                ls = new ArrayList();
                ls.Add(Context);
		        sString = ci.local_name_func(Context,ls);
	            FreeAndNil(ref ls);
            }
            else if (m_listChilds.Count == 1) {
                ls = new ArrayList();
                try {
                    ls.Add(Context);
                    lsa = ((TElXPathNode)m_listChilds[0]).GetResultList(ls);
                    try {
                        sString = ci.local_name_func(Context,lsa);
                    }
                    finally {
                        FreeAndNil(ref lsa);
                    }
                }
                finally {
                    FreeAndNil(ref ls);
        		}
            }
        }
        else if (s == "namespace-uri") {
    		// Follows the same argument rules as local-name.
    		iType = 3;
            if (m_listChilds.Count == 0) {
                ls = new ArrayList();
                try {
                ls.Add(Context);
		        sString = ci.namespace_uri_func(Context, ls);
                }
                finally {
	                FreeAndNil(ref ls);
                }
            }
            else if (m_listChilds.Count == 1) {
                ls = new ArrayList();
                try {
                    ls.Add(Context);
                    lsa = ((TElXPathNode)m_listChilds[0]).GetResultList(ls);
                    try {
                        sString = ci.namespace_uri_func(Context,lsa);
                    }
                    finally {
            	        FreeAndNil(ref lsa);
                    }
                }
                finally {
            	    FreeAndNil(ref ls);
		        }
            }
        }
        else if (s == "name") {
    		// Follows the same argument rules as local-name and namespace-uri.
    		iType = 3;
            if (m_listChilds.Count == 0) {
                ls = new ArrayList();
                try {
                    ls.Add(Context);
                    sString = ci.name_func(Context, ls);
                }
                finally {
        	        FreeAndNil(ref ls);
                }
            }
            else if (m_listChilds.Count == 1) {
                ls = new ArrayList();
                try {
                    ls.Add(Context);
                    lsa = ((TElXPathNode)m_listChilds[0]).GetResultList(ls);
                    sString = ci.name_func(Context,lsa);
                    FreeAndNil(ref lsa);
                }
                finally {
                    FreeAndNil(ref ls);
		        }
            }
        }

        /****************************
        * String functions
        ****************************/

        else if (s == "string") {
    		iType = 3;
            // string converts its first argument according to its kind; with no argument it
            // converts Context.
            if (m_listChilds.Count > 0) {
                ls = new ArrayList();
                try {
                ls.Add(Context);
	            ((TElXPathNode)m_listChilds[0]).GetResult(Context, ls, ref t, ref lsa, ref blRes, ref numRes, ref strRes);
                }
                finally {
    	            FreeAndNil(ref ls);
		        }
		        if (t == 0) {
	                sString = ci.string_func(lsa);
    	            FreeAndNil(ref lsa);
		        }
                else if (t == 1) {
		            sString = ci.string_func(blRes);
    	            FreeAndNil(ref blRes);
                }
                else if (t == 2) {
		            sString = ci.string_func(numRes);
    	            FreeAndNil(ref numRes);
                }
                else if (t == 3) {
		            // A string argument is copied into a new TElString so that strRes can be
		            // freed. A null strRes leaves the result flagged NaN.
		            sString = new TElString();
		            sString.m_bIsNaN = true;

                    if (strRes != null) {
      	                sString.m_sValue = strRes.m_sValue;
    	                sString.m_bIsNaN = strRes.m_bIsNaN;
    	                FreeAndNil(ref strRes);
                    }
                }
            }
            else {
		        sString = ci.string_func(Context);
            }
        }
        else if (s == "concat") {
    		iType = 3;
            // concat needs at least two arguments. Each is evaluated against the caller's InList,
            // and any whose string result is null is left out.
            if (m_listChilds.Count > 1) {
      		    ls = new ArrayList();
    		    try {
	            for (i = 0; i <= m_listChilds.Count - 1; i++) {
                    strParam = ((TElXPathNode)m_listChilds[i]).GetResultString(Context, InList);
                    if (strParam != null) {
                        ls.Add(((TElXPathNode)m_listChilds[i]).GetResultString(Context, InList));
                    }
                }
                sString = ci.concat_func(ls);

	                // After concat_func has built the result, the collected argument strings are
	                // freed one by one, and then the list itself.
	                for (i = 0; i <= ls.Count - 1; i++) {
    	                ((TElString)ls[i]).Free();
	                }
                }
                finally {
        	        FreeAndNil(ref ls);
                }
            }
            else {
	            sString = new TElString();
	            sString.m_bIsNaN = true;
  	        }
        }
        else if (s == "starts-with") {
    		iType = 1;
            // starts-with, contains, substring-before and substring-after each take their first
            // two arguments as strings. Extra arguments are ignored, and fewer than two give a NaN
            // result.
            if (m_listChilds.Count > 1) {
                strParam1 = ((TElXPathNode)m_listChilds[0]).GetResultString(Context, InList);
		        strParam2 = ((TElXPathNode)m_listChilds[1]).GetResultString(Context, InList);
		        bBoolean = ci.starts_with_func(strParam1,strParam2);
                FreeAndNil(ref strParam1);
                FreeAndNil(ref strParam2);
	        }
	        else {
		        bBoolean = new TElBoolean();
		        bBoolean.m_bIsNaN = true;
	        }
        }
        else if (s == "contains") {
    		iType = 1;
            if (m_listChilds.Count > 1) {
                strParam1 = ((TElXPathNode)m_listChilds[0]).GetResultString(Context, InList);
		        strParam2 = ((TElXPathNode)m_listChilds[1]).GetResultString(Context, InList);
    		    bBoolean = ci.contains_func(strParam1,strParam2);
                FreeAndNil(ref strParam1);
                FreeAndNil(ref strParam2);
	        }
            else {
		        bBoolean = new TElBoolean();
		        bBoolean.m_bIsNaN = true;
	        }
        }
        else if (s == "substring-before") {
    		iType = 3;
            if (m_listChilds.Count > 1) {
    		    strParam1 = ((TElXPathNode)m_listChilds[0]).GetResultString(Context, InList);
    		    strParam2 = ((TElXPathNode)m_listChilds[1]).GetResultString(Context, InList);
    		    sString = ci.substring_before_func(strParam1,strParam2);
                FreeAndNil(ref strParam1);
                FreeAndNil(ref strParam2);
            }
            else {
		        sString = new TElString();
        		sString.m_bIsNaN = true;
            }
        }
        else if (s == "substring-after") {
    		iType = 3;
            if (m_listChilds.Count > 1) {
    		    strParam1 = ((TElXPathNode)m_listChilds[0]).GetResultString(Context, InList);
		        strParam2 = ((TElXPathNode)m_listChilds[1]).GetResultString(Context, InList);
    		    sString = ci.substring_after_func(strParam1,strParam2);
                FreeAndNil(ref strParam1);
                FreeAndNil(ref strParam2);
  	        }
            else {
		        sString = new TElString();
		        sString.m_bIsNaN = true;
	        }
        }
        else if (s == "substring") {
    		iType = 3;
            // substring takes a string and a start number. A third argument, when present, becomes
            // param2; otherwise param2 stays null.
            if (m_listChilds.Count > 1) {
    		    param2 = null;
    		    strParam = ((TElXPathNode)m_listChilds[0]).GetResultString(Context, InList);
                param = ((TElXPathNode)m_listChilds[1]).GetResultNumber(Context, InList);
		        if (m_listChilds.Count > 2) {
		            param2 = ((TElXPathNode)m_listChilds[2]).GetResultNumber(Context, InList);
  		        }
    		    sString = ci.substring_func(strParam, param, param2);
                FreeAndNil(ref strParam);
                FreeAndNil(ref param);
                FreeAndNil(ref param2);
            }
            else {
        		sString = new TElString();
        		sString.m_bIsNaN = true;
            }
        }
        else if (s == "string-length") {
    		iType = 2;
            // Without an argument, the string value of Context is measured.
            if (m_listChilds.Count > 0) {
	            strParam = ((TElXPathNode)m_listChilds[0]).GetResultString(Context, InList);
	        }
	        else {
		        strParam = ci.string_func(Context);
	        }
	        nNumber = ci.string_length_func(Context, strParam);
            FreeAndNil(ref strParam);
        }
        else if (s == "normalize-space") {
    		iType = 3;
            // Without an argument, the string value of Context is normalized.
            if (m_listChilds.Count > 0) {
                strParam = ((TElXPathNode)m_listChilds[0]).GetResultString(Context, InList);
            }
            else {
		        strParam = ci.string_func(Context);
            }
            sString = ci.normalize_space_func(Context, strParam);
            FreeAndNil(ref strParam);
        }
        else if (s == "translate") {
    		iType = 3;
            // translate needs three string arguments; extra ones are ignored.
            if (m_listChilds.Count > 2) {
                strParam = ((TElXPathNode)m_listChilds[0]).GetResultString(Context, InList);
		        strParam1 = ((TElXPathNode)m_listChilds[1]).GetResultString(Context, InList);
		        strParam2 = ((TElXPathNode)m_listChilds[2]).GetResultString(Context, InList);
		        sString = ci.translate_func(strParam,strParam1,strParam2);
                FreeAndNil(ref strParam);
                FreeAndNil(ref strParam1);
                FreeAndNil(ref strParam2);
	        }
	        else {
		        sString = new TElString();
    	        sString.m_bIsNaN = true;
	        }
        }

        /****************************
        * Boolean functions
        ****************************/

        else if (s == "boolean") {
    		iType = 1;
            // boolean converts its first argument according to its kind. With no argument it
            // converts Context.
            if (m_listChilds.Count > 0) {
                ls = new ArrayList();
                ls.Add(Context);
		        ((TElXPathNode)m_listChilds[0]).GetResult(Context, ls, ref t, ref lsa, ref blRes, ref numRes, ref strRes);
                FreeAndNil(ref ls);
		        if (t == 0) {
		            bBoolean = ci.boolean_func(lsa);
		            FreeAndNil(ref lsa);
                }
                else if (t == 1) {
		            bBoolean = new TElBoolean();
		            bBoolean.m_bIsNaN = true;

                    // A boolean argument is copied so blRes can be freed; a null blRes leaves the
                    // result flagged NaN.
                    if (blRes != null) {
  	                    bBoolean.m_bValue = blRes.m_bValue;
  	                    bBoolean.m_bIsNaN = blRes.m_bIsNaN;
  	                    FreeAndNil(ref blRes);
    	            }
                }
                else if (t == 2) {
	                bBoolean = ci.boolean_func(numRes);
		            FreeAndNil(ref numRes);
                }
                else if (t == 3) {
	                bBoolean = ci.boolean_func(strRes);
		            FreeAndNil(ref strRes);
                }
            }
            else {
	            bBoolean = ci.boolean_func(Context);
            }
        }
        else if (s == "not") {
    		iType = 1;
            if (m_listChilds.Count > 0) {
		        bBoolean = ((TElXPathNode)m_listChilds[0]).GetResultBoolean(Context, InList);
   	            // Negates the child's boolean in place; its NaN flag passes through unchanged.
   	            bBoolean.m_bValue = !bBoolean.m_bValue;
            }
            else {
		        bBoolean = new TElBoolean();
		        bBoolean.m_bIsNaN = true;
	        }
        }
        else if (s == "true") {
    		iType = 1;
            bBoolean = ci.true_func();
        }
        else if (s == "false") {
    		iType = 1;
            bBoolean = ci.false_func();
        }
        else if (s == "lang") {
    		iType = 1;
            // lang tests Context against its first argument taken as a string; with no argument
            // the result is NaN.
            if (m_listChilds.Count > 0) {
                strParam = ((TElXPathNode)m_listChilds[0]).GetResultString(Context, InList);
                bBoolean = ci.lang_func(Context, strParam);
                FreeAndNil(ref strParam);
            }
            else {
		        bBoolean = new TElBoolean();
		        bBoolean.m_bIsNaN = true;
	        }
        }

        /****************************
        * Number functions
        ****************************/

        else if (s == "number") {
        	iType = 2;
            // number converts its first argument according to its kind. With no argument it
            // converts Context.
            if (m_listChilds.Count > 0) {
                ls = new ArrayList();
                ls.Add(Context);
	            ((TElXPathNode)m_listChilds[0]).GetResult(Context, ls, ref t, ref lsa, ref blRes, ref numRes, ref strRes);
                FreeAndNil(ref ls);
	            if (t == 0) {
		            nNumber = ci.number_func(lsa);
		            FreeAndNil(ref lsa);
                }
                else if (t == 1) {
		            nNumber = ci.number_func(blRes);
 		            FreeAndNil(ref blRes);
                }
                else if (t == 2) {
		            nNumber = new TElNumber();
		            nNumber.m_bIsNaN = true;

                    // A number argument is copied field by field (integer part, fraction, sign and
                    // NaN flag) into a new TElNumber so numRes can be freed.
                    if (numRes != null) {
   		                nNumber.m_sInt = numRes.m_sInt;
   		                nNumber.m_sFraction = numRes.m_sFraction;
   		                nNumber.m_bIsNegatif = numRes.m_bIsNegatif;
   		                nNumber.m_bIsNaN = numRes.m_bIsNaN;
    	                FreeAndNil(ref numRes);
  	                }
                }
                else if (t == 3) {
		            nNumber = ci.number_func(strRes);
	            	FreeAndNil(ref strRes);
                }
            }
            else {
		        nNumber = ci.number_func(Context);
            }
        }
        else if (s == "sum") {
    		iType = 2;
            // sum evaluates its argument as a node list starting from a list that holds only
            // Context.
            if (m_listChilds.Count > 0) {
                ls = new ArrayList();
                ls.Add(Context);
		        lsa = ((TElXPathNode)m_listChilds[0]).GetResultList(ls);
		        FreeAndNil(ref ls);
		        nNumber = ci.sum_func(lsa);
		        FreeAndNil(ref lsa);
            }
            else {
	            nNumber = new TElNumber();
	            nNumber.m_bIsNaN = true;
	        }
        }
        else if (s == "floor") {
    		iType = 2;
            // floor, ceiling and round each take their first argument as a number; with no
            // argument the result is NaN.
            if (m_listChilds.Count > 0) {
		        param = ((TElXPathNode)m_listChilds[0]).GetResultNumber(Context, InList);
    	        nNumber = ci.floor_func(param);
	            FreeAndNil(ref param);
            }
            else {
	            nNumber = new TElNumber();
	            nNumber.m_bIsNaN = true;
    	    }
        }
        else if (s == "ceiling") {
    		iType = 2;
            if (m_listChilds.Count > 0) {
		        param = ((TElXPathNode)m_listChilds[0]).GetResultNumber(Context, InList);
    	        nNumber = ci.ceiling_func(param);
	            FreeAndNil(ref param);
            }
            else {
                nNumber = new TElNumber();
		        nNumber.m_bIsNaN = true;
    	    }
        }
        else if (s == "round") {
    		iType = 2;
            if (m_listChilds.Count > 0) {
		        param = ((TElXPathNode)m_listChilds[0]).GetResultNumber(Context, InList);
        	    nNumber = ci.round_func(param);
                FreeAndNil(ref param);
            }
            else {
		        nNumber = new TElNumber();
		        nNumber.m_bIsNaN = true;
	        }
        }
        else {
            // Unknown names go to the FOnCustomFunction handler, which fills List and makes the
            // result a node list. With no handler, iType keeps the caller's value and every output
            // stays null.
            if (m_XPath.FOnCustomFunction != null) {
                iType = 0;
                m_XPath.FOnCustomFunction(this, s, ref List);
            }
        }
        // Releases the local copy of the name taken at the start.
        SBUtils.__Global.ReleaseString(ref s);
    }
    }
}
