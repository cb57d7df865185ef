/*
 * Forms the base for the decryption transforms. It holds the list of Except entries that mark
 * EncryptedData elements to skip, the key data, and the OnKeyData callback that subclasses call
 * when decryption fails. GetEncryptedDataElements is the shared step: it selects
 * xenc:EncryptedData nodes under a node and drops those whose Id, id or ID attribute matches a
 * '#'-prefixed Except URI. LoadFromXML reads Except children into the list, SaveToXML writes them
 * back in the decrypt namespace, and Add, Insert, Delete and Clear manage the list directly.
 */
using System;
using SBUtils;
using SBXMLCore;
using SBXMLSec;
using SBXMLTransform;
using SBXMLDefs;

namespace SBXMLEnc

{

	public abstract class TElXMLCustomDecryptionTransform : TElXMLTransform
	{
		/// <summary>
		/// Holds TElXMLDecryptionExcept entries in the order they were added or inserted; GetExcept
		/// casts each one back.
		/// </summary>
		protected internal System.Collections.ArrayList FExcepts;
		/// <summary>
		/// Key data the subclasses try before they turn to FOnKeyData. When it is null, only the
		/// callback can supply keys.
		/// </summary>
		protected internal TElXMLKeyInfoData FKeyData;
		protected internal TSBXMLDecryptKeyDataEvent FOnKeyData;

		protected internal int GetCount()
		{
			return FExcepts.Count;
		}

		/// <summary>
		/// Returns a node set that the caller frees. An Except whose URI is null, empty or does not
		/// start with '#' is ignored. For the others, the id extracted from the URI is compared
		/// with each element's Id, id and ID attributes, and matching elements are removed.
		/// </summary>
		protected internal TElXMLNodeSet GetEncryptedDataElements(TElXMLDOMNode Node)
		{
			TElXMLNodeSet Result;
			TElXMLDOMElement Elem;
			string S;
			int i, j;
			TElXMLNamespaceMap NamespaceMap;

			NamespaceMap = new TElXMLNamespaceMap();
			try
			{
				NamespaceMap.AddNamespace("xenc", "http://www.w3.org/2001/04/xmlenc#");

				Result = Node.SelectNodes("//xenc:EncryptedData");
				if (Result != null)
				{
					for (i = 0; i <= (FExcepts.Count - 1); i++)
					{
						S = (FExcepts[i] as TElXMLDecryptionExcept).URI;
						if (((S == null) || (S.Length == 0)) || (S[0] != '#'))
						{

						}
						else
						{
							// Any exception during id extraction or matching is swallowed. The
							// Except that caused it then removes nothing, while the remaining
							// entries are still applied.
							try
							{
								S = SBXMLSec.__Global.ExtractIdFromLocalURI(S);
								// Runs backwards so that Delete(j) does not shift indices still to
								// be visited.
								for (j = Result.Count - 1; j >= 0; j--)
								{
									if (Result[j].NodeType == 1)
									{
										Elem = Result[j] as TElXMLDOMElement;
										if (((Elem["Id"] == S) || (Elem["id"] == S)) || (Elem["ID"] == S))
											Result.Delete(j);
									}
								}
							}
							catch 
							{
							}
						}
					}
				}
			}
			finally
			{
				object Temp = NamespaceMap;
				SBUtils.__Global.FreeAndNil(ref Temp);
				NamespaceMap = Temp as TElXMLNamespaceMap;
			}

			return Result;
		}
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public TElXMLDecryptionExcept GetExcept(int Index)
		{
			if ((Index >= 0) && (Index < FExcepts.Count))
				return FExcepts[Index] as TElXMLDecryptionExcept;
			else throw new EElXMLTransformError(String.Format("Index out of bounds ({0}).", new object[] {Index}));
		}

		public TElXMLCustomDecryptionTransform()  : base()
		{
			FTransformProperties = new TSBTransformProperties(new ulong[1]);
			FExcepts = new System.Collections.ArrayList();
		}

		/// <summary>
		/// Runs the base load first, then adds an entry from the Id and URI attributes of each
		/// child element whose local name is Except. Text (3) and comment (8) nodes are passed
		/// over; any other node raises EElXMLTransformError.
		/// </summary>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMNode ChildNode;
			TElXMLDOMElement Elem;

			base.LoadFromXML(Element);

			ChildNode = Element.FirstChild;
			while (ChildNode != null)
			{
				if ((ChildNode.NodeType == 1) && (ChildNode.LocalName == "Except"))
				{
					Elem = ChildNode as TElXMLDOMElement;
					Add(Elem["Id"], Elem["URI"]);
				}
				else if ((ChildNode.NodeType != 3) && (ChildNode.NodeType != 8))
					throw new EElXMLTransformError("Invalid XML element.")	;
				ChildNode = ChildNode.NextSibling;
			}
		}

		/// <summary>
		/// Each entry becomes an Except element in the decrypt namespace. Id is written only when
		/// non-empty; URI is always written. It is appended through the formatter when one is
		/// given, otherwise directly.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document,
			                                              TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Result;
			TElXMLDOMElement Elem;
			TElXMLDecryptionExcept ExEx;
			int i;

			Result = base.SaveToXML(Document, Formatter);
			
			for (i = 0; i <= (Count - 1); i++)
			{
				Elem = Document.CreateElementNS("http://www.w3.org/2002/07/decrypt#", "Except");
				ExEx = FExcepts[i] as TElXMLDecryptionExcept;
				if ((ExEx.ID != null) && (ExEx.ID.Length > 0))
					Elem["Id"] = ExEx.ID;
				Elem["URI"] = ExEx.URI;
				if (Formatter != null)
					Formatter.AppendElement(Result, Elem);
				else
					Result.AppendChild(Elem);
			}
			return Result;
		}

		/// <summary>
		/// Returns the new index, or -1 when AExcept is null and nothing is added.
		/// </summary>
		public int Add(TElXMLDecryptionExcept AExcept)
		{
			if (AExcept != null)
				return FExcepts.Add(AExcept);
			else return (-1);
		}

		public int Add(string ExceptID, string ExceptURI)
		{
			TElXMLDecryptionExcept Except;

			Except = new TElXMLDecryptionExcept();
			Except.ID = ExceptID;
			Except.URI = ExceptURI;

			return Add(Except);
		}

		/// <summary>
		/// Uses ArrayList's own range check instead of EElXMLTransformError, and accepts null
		/// entries, unlike Add.
		/// </summary>
		public void Insert(int Index, TElXMLDecryptionExcept AExcept)
		{
			FExcepts.Insert(Index, AExcept);
		}

		/// <summary>
		/// An index out of range raises EElXMLTransformError rather than the ArrayList exception.
		/// </summary>
		public void Delete(int Index)
		{
			if ((Index >= 0) && (Index < FExcepts.Count))
				FExcepts.RemoveAt(Index);
			else throw new EElXMLTransformError(String.Format("Index out of bounds ({0}).", new object[] {Index}));
		}

		/// <summary>
		/// Also empties the Except list, so a cleared transform excludes no EncryptedData.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			FExcepts.Clear();
		}

		public override TElXMLTransform.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

        public new class MetaClass:TElXMLTransform.MetaClass
        {
			internal new static readonly MetaClass instance = new MetaClass();
            protected internal MetaClass()
            {
            }

	        public new static MetaClass Instance
	        { 
				get { 
					return instance;
				}
	        }

            public override Type ActualType
            { 
				get { 
					return typeof(TElXMLCustomDecryptionTransform);
				}
            }
			public override Object @new()
			{
				throw new Exception("Abstract Class");
			}
        }

		public int Count
		{
			get {
				return GetCount();
			}
		}

			[System.Runtime.CompilerServices.IndexerName("Excepts")]
		public TElXMLDecryptionExcept this[int Index]
		{
			get {
				return GetExcept(Index);
			}
		}

		public TElXMLKeyInfoData KeyData
		{
			get {
				return FKeyData;
			}
			set {
				FKeyData = value;
			}
		}

		/// <summary>
		/// Handlers combine into one multicast delegate. The subclasses invoke FOnKeyData directly,
		/// so with several handlers the last handler's return value decides the retry, and KeyData
		/// passes through each handler by ref.
		/// </summary>
		public event TSBXMLDecryptKeyDataEvent OnKeyData
		{
			add {
				FOnKeyData = (TSBXMLDecryptKeyDataEvent)System.Delegate.Combine(FOnKeyData, value);
			}
			remove {
				FOnKeyData = (TSBXMLDecryptKeyDataEvent)System.Delegate.Remove(FOnKeyData, value);
			}
		}
	}
}
