using System;
using SBUtils;
using SBXMLCore;
using SBXMLDefs;




namespace SBXMLPath
{
	/// <summary>
	/// Parses a path query into a node tree and evaluates it against a context node.
	/// </summary>
	public class TElXPath : TSBDisposableBase
	{
		protected internal TElXMLNamespaceMap m_NSList;

		protected internal TElXMLVarMap m_VarMap;

		protected internal TSBXPathCustomFunctionEvent FOnCustomFunction;

		public event TSBXPathCustomFunctionEvent OnCustomFunction
		{
			add
			{
				FOnCustomFunction = (TSBXPathCustomFunctionEvent)System.Delegate.Combine(FOnCustomFunction, value);
			}
			remove
			{
				FOnCustomFunction = (TSBXPathCustomFunctionEvent)System.Delegate.Remove(FOnCustomFunction, value);
			}
		}

		//Private Methods
        protected internal TElXPathNode SyntacticAnalyser(string XPathQuery)
		{
			
			int i, s_s, d_s;
			
            TElXPathNode PresentNode = null;
            //extract the string constant '*' from the actual xpath_path
            s_s = -1;
            d_s = -1;
            for (i = 0; i <= __Global.ElLength(XPathQuery) - 1; i++)
            {
                if (s_s != -1)
                {
                    if (XPathQuery[i] == '\'')
                        s_s = -1;
                }
                else if (d_s != -1)
                {
                    if (XPathQuery[i] == '"')
                        d_s = -1;
                }
                else if (XPathQuery[i] == '\'')
                    s_s = i;
                else if (XPathQuery[i] == '"')
                    d_s = i;
                else if ((XPathQuery[i] == '\t') || (XPathQuery[i] == '\r') || (XPathQuery[i] == '\n'))
                    __Global.XElSetChar(ref XPathQuery, i, ' ');
            }

            try
            {
                PresentNode = TElUnionExprNode.CreateNode(XPathQuery, this);
            }
            catch (Exception ex)
            {
                // Parse failures yield null unless the default handler asks for a rethrow;
                // ProcessQuery then adds nothing.
                if (SBUtils.__Global.DefaultExceptionHandler(ex))
                    throw;
            }
            return PresentNode;
		}

		protected internal ArrayList LexicalAnalyser(TElXPathNode XPathTree, TElXMLDOMNode ContextNode)
		{
			ArrayList Result;
			ArrayList CNode;
            CNode = new ArrayList();
			try
			{
				// Evaluation starts from a one-element list holding the context node.
				CNode.Add(ContextNode);
				Result = XPathTree.GetResultList(CNode);
			}
			finally
			{
                object o = CNode;
                SBUtils.__Global.FreeAndNil(ref o);
                CNode = (ArrayList)o;
			}
			return Result;
		}

		protected internal string FindNamespace(string sNodeTestNamePrefix)
		{
			string Result = "";
			if (m_NSList != null)
			{
				Result = m_NSList.FindNamespace(sNodeTestNamePrefix);
			}
			return Result;
		}

		protected internal object GetVariableValue(string VarName)
		{
			object Result = null;
			if (m_VarMap != null)
				Result = m_VarMap.GetValue(VarName);

			return Result;
		}

		//Public Methods
		public override void Destroy()
		{
			// The maps belong to the caller, so they are only dropped here and not disposed.
			this.m_NSList = null;
			this.m_VarMap = null;
			base.Destroy();
		}

		// The main public method realizing the xpath query request to the internal data. 
		//  XPathQuery is the text view of the xpath query path, 
		//  List is the Result XMLNodeSet that will contains the pointers to the internal DOM's node,
		//  NSList is an NamespaceMap, which contains at least the default namespace declarations.
		public void ProcessQuery(string XPathQuery, TElXMLNodeSet List, TElXMLDOMNode Node, TElXMLNamespaceMap NSList, TElXMLVarMap VarMap = null)
		{
			int i;
			TElXPathNode TreeFirstNode;
			ArrayList ResultList;
            TElXMLDOMNode ANode;
			
			// Stored on the instance for use during evaluation; an instance must not run two
			// queries at once.
			m_NSList = NSList;
			m_VarMap = VarMap;
			
			//First perform the syntctic analise and construct the tree of the xpath calculus.
			TreeFirstNode = SyntacticAnalyser(XPathQuery);
			//Second perform the lexical analise and construct the result set according to content of the tree.
			if (TreeFirstNode != null)
			{
				ResultList = LexicalAnalyser(TreeFirstNode, Node);
			}
			else
			{
				ResultList = null;
			}
			
			if (ResultList != null)
			{
				int stop1 = ResultList.Count - 1;
				i = 0;
				if (i <= stop1)
				{
					stop1++;
					do
					{
                        ANode = (TElXMLDOMNode)ResultList[i];
						// Compound text results are expanded into the caller's set instead of
						// being added as one node.
						if (ANode.NodeType == __Global.ntXPathCompoundText)
						{
                            ((ANode as TElXPathCompoundTextNode)).AppendTo(List);
						}
						else
						{
							List.Add(ANode);
						}
						i++;
					} while (i != stop1);
				}
				object o = ResultList;
				SBUtils.__Global.FreeAndNil(ref o);
				ResultList = (ArrayList)o;
			}
			
			// The parse tree is destroyed after every query, so each call parses again.
			TElXPathNode.DestroyNode(TreeFirstNode);
		}
	}
}
