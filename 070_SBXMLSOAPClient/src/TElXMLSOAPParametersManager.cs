/*
 * Keeps a registry of SOAP parameter classes, each paired with a parameter name and a namespace
 * URI, in three parallel lists that share one index. The constructor registers eight built-in
 * classes with an empty name and namespace, and callers then append more with Add or drop entries
 * with RemoveAt. The indexed getters read one slot by position and raise an error for an index out
 * of range. Destroy empties and frees the lists, so the manager cannot be used afterwards.
 */
using System;
using System.Collections;
using SBStringList;
using SBUtils;
using SBXMLDefs;

namespace SBXMLSOAPClient
{
	/// <summary>
	/// This class registers the SOAP parameter classes.
	/// </summary>
	public class TElXMLSOAPParametersManager : TSBDisposableBase
	{
		/// <summary>
		/// Entry i here belongs with entry i of FParamNames and FParamNamespaceURIs; every add and
		/// remove touches all three lists to keep them aligned.
		/// </summary>
		private ArrayList FParamClasses;
		private TElStringList FParamNames;
		private TElStringList FParamNamespaceURIs;

		private void  ClearParams()
		{
			FParamNames.Clear();
			FParamNamespaceURIs.Clear();
			FParamClasses.Clear();
		}

		/// <summary>
		/// Count comes from the class list, which matches the other two lists as long as they stay
		/// aligned.
		/// </summary>
		private int GetCount()
		{
			return FParamClasses.Count;
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public string GetParamName(int Index)
		{
			string result;
			// Index must lie in 0..Count-1; for example, with only the eight built-in entries
			// registered, index 8 throws EElXMLSOAPParameterError.
			if ((Index >= 0) && (Index < FParamNames.Count))
				result = FParamNames[Index];
			else
				throw new EElXMLSOAPParameterError(0xB1003, "Index out of bounds ({0}).", Index);
			return result;
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public string GetParamNamespaceURI(int Index)
		{
			string result;
			if ((Index >= 0) && (Index < FParamNamespaceURIs.Count))
				result = FParamNamespaceURIs[Index];
			else
				throw new EElXMLSOAPParameterError(0xB1003, "Index out of bounds ({0}).", Index);
			return result;
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public TElXMLSOAPCustomParameter.MetaClass GetParamClass(int Index)
		{
			TElXMLSOAPCustomParameter.MetaClass result;
			if ((Index >= 0) && (Index < FParamClasses.Count))
				result = (TElXMLSOAPCustomParameter.MetaClass) FParamClasses[Index];
			else
				throw new EElXMLSOAPParameterError(0xB1003, "Index out of bounds ({0}).", Index);
			return result;
		}

		public TElXMLSOAPParametersManager() : base()
		{
			FParamNames = new TElStringList();
			FParamNamespaceURIs = new TElStringList();
			FParamClasses = new ArrayList();
			// The built-ins take indexes 0 to 7 in this order, so the first user Add lands at
			// index 8.
			Add(SBXMLDefs.__Global.EmptyXMLString, SBXMLDefs.__Global.EmptyXMLString, TElXMLSOAPCompoundParameter.MetaClass.Instance);
			Add(SBXMLDefs.__Global.EmptyXMLString, SBXMLDefs.__Global.EmptyXMLString, TElXMLSOAPStringParameter.MetaClass.Instance);
			Add(SBXMLDefs.__Global.EmptyXMLString, SBXMLDefs.__Global.EmptyXMLString, TElXMLSOAPBooleanParameter.MetaClass.Instance);
			Add(SBXMLDefs.__Global.EmptyXMLString, SBXMLDefs.__Global.EmptyXMLString, TElXMLSOAPDoubleParameter.MetaClass.Instance);
			Add(SBXMLDefs.__Global.EmptyXMLString, SBXMLDefs.__Global.EmptyXMLString, TElXMLSOAPInt64Parameter.MetaClass.Instance);
			Add(SBXMLDefs.__Global.EmptyXMLString, SBXMLDefs.__Global.EmptyXMLString, TElXMLSOAPIntegerParameter.MetaClass.Instance);
			Add(SBXMLDefs.__Global.EmptyXMLString, SBXMLDefs.__Global.EmptyXMLString, TElXMLSOAPDateTimeParameter.MetaClass.Instance);
			Add(SBXMLDefs.__Global.EmptyXMLString, SBXMLDefs.__Global.EmptyXMLString, TElXMLSOAPBase64BinaryParameter.MetaClass.Instance);
		}

		public override void Destroy()
		{
			ClearParams();
			object obj = FParamClasses;
			// FreeAndNil works on the local obj copy, so each field is also set to null
			// explicitly.
			SBUtils.__Global.FreeAndNil(ref obj);
			FParamClasses = null;
			obj = FParamNamespaceURIs;
			SBUtils.__Global.FreeAndNil(ref obj);
			FParamNamespaceURIs = null;
			obj = FParamNames;
			SBUtils.__Global.FreeAndNil(ref obj);
			FParamNames = null;
			base.Destroy();
		}


		public void Add(TElXMLSOAPCustomParameter.MetaClass AParamClass)
		{
			// A null class is ignored rather than stored, so the lists never hold a null class.
			if (AParamClass == null)
				return;
			Add(SBXMLDefs.__Global.EmptyXMLString, SBXMLDefs.__Global.EmptyXMLString, AParamClass);
		}
		
		public void Add(string AParamName, string AParamNamespaceURI, TElXMLSOAPCustomParameter.MetaClass AParamClass)
		{
			if (AParamClass == null)
				return;
			// Nothing is checked for duplicates, so the same class, name or namespace can be
			// registered more than once.
			FParamNames.Add(AParamName);
			FParamNamespaceURIs.Add(AParamNamespaceURI);
			FParamClasses.Add(AParamClass);
		}

		public void RemoveAt(int Index)
		{
			// Negative indexes are ignored; any other index is passed straight to RemoveAt on all
			// three lists.
			if (Index >= 0)
			{
				FParamNames.RemoveAt(Index);
				FParamNamespaceURIs.RemoveAt(Index);
				FParamClasses.RemoveAt(Index);
			}
		}

		public int Count
		{
			get
			{
				return GetCount();
			}
		}
		
		/// <summary>
		/// Exposes the indexer under the name ParamNames; it returns the parameter name stored at a
		/// position.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("ParamNames")]
		public string this[int Index]
		{
			get
			{
				return GetParamName(Index);
			}
		}
		
		/// <summary>
		/// get_ParamNamespaceURIs and get_ParamClasses serve as indexed read-only accessors over
		/// the namespace list and the class list.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public string get_ParamNamespaceURIs(int Index)
		{
			return GetParamNamespaceURI(Index);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public TElXMLSOAPCustomParameter.MetaClass get_ParamClasses(int Index)
		{
			return GetParamClass(Index);
		}
	}
}
