/*
 * Wraps a single DOM node as a key-info item. It keeps the node by reference on load and
 * deep-clones it into the target document on save. OwnNode decides whether Destroy frees the node
 * or only drops the reference.
 */
using System;
using SBUtils;
using SBXMLUtils;
using SBXMLDefs;
using SBXMLCore;

namespace SBXMLSec
{
	public class TElXMLKeyInfoNode : TElXMLKeyInfoItem
	{
		
		private TElXMLDOMNode FValue;
		
		private Boolean FOwnNode;
		
		protected internal override void LoadFromXML(TElXMLDOMNode Element)
		{
			// The node is stored as given, with no check of its kind and no copy; OwnNode is left
			// unchanged.
			FValue = Element;
		}
		
		protected internal override TElXMLDOMNode SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter = null)
		{
			TElXMLDOMNode Result;
			if (FValue != null)
			{
				// A deep clone copies the whole subtree into Document, so the stored node stays in
				// its own document; when no value is held, the result is null.
				Result = FValue.CloneNode(true, Document) as TElXMLDOMNode;
			}
			else
			{
				Result = null;
			}
			return Result;
		}
		
		public TElXMLKeyInfoNode(Boolean AOwnNode)
		{
			FOwnNode = AOwnNode;
			FValue = null;
		}
		
		public override void Destroy()
		{
			object __tmpvar__;
			if (FOwnNode)
			{
				__tmpvar__ = FValue;
				SBUtils.__Global.FreeAndNil(ref __tmpvar__);
				FValue = (TElXMLDOMNode)__tmpvar__;
			}
			else
			{
				FValue = null;
			}
			base.Destroy();
		}
		
		public Boolean OwnNode
		{
			get
			{
				return FOwnNode;
			}
			set
			{
				FOwnNode = value;
			}
		}
		
		public TElXMLDOMNode Value
		{
			get
			{
				return FValue;
			}
			set
			{
				FValue = value;
			}
		}
		
		public virtual MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}
		public class MetaClass
		{
			internal static readonly MetaClass fInstance;
			public MetaClass()
			{}
			public static MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
			
			public virtual Type ActualType
			{
				get
				{
					return typeof(TElXMLKeyInfoNode);
				}
			}
			
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			
			/// <summary>
			/// Creates an instance through the metaclass and passes the ownership flag on to the
			/// constructor.
			/// </summary>
			public virtual Object @new(Boolean AOwnNode)
			{
				return new TElXMLKeyInfoNode(AOwnNode);
			}
		}
	}
}
