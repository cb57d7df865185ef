/*
 * Holds an ordered list of nodes in an ArrayList, such as the matches from an XPath query.
 * FOwnNodes decides whether Delete, Clear and Destroy free the nodes or only drop them. The
 * constructor that takes a node list deep-clones every entry and owns the clones. Lookups and
 * HasNode/IndexOf compare by reference.
 */
using System;

namespace SBXMLCore
{
public class TElXMLNodeSet : SBUtils.TSBDisposableBase
{
	protected System.Collections.ArrayList FNodes;

	protected bool FOwnNodes;

	protected int GetCount()
	{
		return FNodes.Count;
	}

	/// <summary>
	/// Out-of-range indexes throw EElXMLError instead of the ArrayList's own exception.
	/// </summary>
	protected TElXMLDOMNode GetNode(int Index)
	{
		TElXMLDOMNode result;
		if (Index >= 0 && Index < FNodes.Count)
		{
			result = FNodes[Index] as TElXMLDOMNode;
		}
		else
		{
			throw new SBXMLDefs.EElXMLError(724995, "Index out of bounds ({0}).", Index);
		}
		return result;
	}

	public TElXMLNodeSet(bool AOwnNodes) : base()
	{
		FNodes = new System.Collections.ArrayList();
		FOwnNodes = AOwnNodes;
	}

	/// <summary>
	/// Each entry is deep-cloned into its own document, so the set owns copies that are independent
	/// of the original list.
	/// </summary>
	public TElXMLNodeSet(TElXMLDOMNodeList NodeList) : base()
	{
		TElXMLNodeSet t = this;

		FNodes = new System.Collections.ArrayList();
		FOwnNodes = true;
		int j;
		{
			int __stop3 = NodeList.Length - 1;
			for (j = 0; j <= __stop3; j++)
			{
				t.Add(NodeList[j].CloneNode(true));
			}
		}
	}

	public override void Destroy()
	{
		TElXMLNodeSet t = this;

		t.Clear();
		object __temp38 = FNodes;
		SBUtils.__Global.FreeAndNil(ref __temp38);
		FNodes = (System.Collections.ArrayList) __temp38;
		base.Destroy();
	}

	/// <summary>
	/// Null nodes are not stored; -1 is returned in their place, otherwise the new index.
	/// </summary>
	public int Add(TElXMLDOMNode ANode)
	{
		int result;
		if (ANode != null)
		{
			result = FNodes.Add(ANode);
		}
		else
		{
			result = -1;
		}
		return result;
	}

	/// <summary>
	/// Unlike Add, no null check is made, and ArrayList's own range rule for Index applies.
	/// </summary>
	public void Insert(int Index, TElXMLDOMNode ANode)
	{
		FNodes.Insert(Index, ANode);
	}

	public void Delete(int Index)
	{
		if (Index >= 0 && Index < FNodes.Count)
		{
			if (FOwnNodes)
			{
				(FNodes[Index] as TElXMLDOMNode).Free();
			}
			FNodes.RemoveAt(Index);
		}
		else
		{
			throw new SBXMLDefs.EElXMLError(724995, "Index out of bounds ({0}).", Index);
		}
	}

	/// <summary>
	/// Owned nodes are freed before their slots are cleared; a non-owning set just empties the
	/// list.
	/// </summary>
	public void Clear()
	{
		int i;
		{
			int __stop4 = FNodes.Count - 1;
			for (i = 0; i <= __stop4; i++)
			{
				if (FOwnNodes)
				{
					(FNodes[i] as TElXMLDOMNode).Free();
				}
				FNodes[i] = null;
			}
		}
		FNodes.Clear();
	}

	public bool HasNode(TElXMLDOMNode Node)
	{
		bool result;
		int i;
		result = false;
		{
			int __stop5 = FNodes.Count - 1;
			for (i = 0; i <= __stop5; i++)
			{
				if (FNodes[i] == Node)
				{
					result = true;
					return result;
				}
			}
		}
		return result;
	}

	public int Count
	{
		get
		{
			TElXMLNodeSet t = this;
			
			int r = t.GetCount();
			return r;
		}
	}

	public TElXMLDOMNode this[int Index] 
	{
		get
		{
			TElXMLNodeSet t = this;
			
			TElXMLDOMNode r = t.GetNode(Index);
			return r;
		}
	}

	public TElXMLDOMNode get_Node(int Index)
	{
		return GetNode(Index);
	}

	[System.Runtime.CompilerServices.SpecialName]
	public TElXMLDOMNode get_NodeDefault(int Index)
	{
		TElXMLNodeSet t = this;
			
		TElXMLDOMNode r = t.GetNode(Index);
		return r;
	}

	public bool OwnNodes
	{
		get
		{
			return FOwnNodes;
		}
		set
		{
			FOwnNodes = value;
		}
	}

	public int IndexOf(TElXMLDOMNode Node)
	{
		int result;
		int i;
		result = -1;
		{
			int __stop6 = FNodes.Count - 1;
			for (i = 0; i <= __stop6; i++)
			{
				if (FNodes[i] == Node )
				{
					result = i;
					return result;
				}
			}
		}
		return result;
	}

}

}
