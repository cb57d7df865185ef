/*
 * Defines the common base for signature transforms. Each subclass pairs with a nested MetaClass
 * singleton that gives its default algorithm URI, says which URIs it accepts and creates instances
 * through @new, and the registry in __Global stores those metaclasses. An instance is loaded from
 * or saved as a Transform element with an Algorithm attribute and then runs one of three
 * TransformData overloads. Results land in the FTransformed and reference fields, which ClearData
 * resets before each run and Destroy releases at the end.
 */
using System;
using SBXMLCore;
using SBXMLDefs;
using SBUtils;
using SBStrUtils;

namespace SBXMLTransform
{
    /// <summary>
    /// This is a generic ancestor for all XML transforms.
    /// </summary>
    public abstract class TElXMLTransform : TElXMLCustomElement
    {
        public new class MetaClass 
        {
            internal static readonly TElXMLTransform.MetaClass fInstance = new TElXMLTransform.MetaClass();
            public MetaClass()
            {
            }

            public static TElXMLTransform.MetaClass Instance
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
                    return typeof(TElXMLTransform);
                }
            }

            public virtual object @new()
            {
                throw new Exception("abstract method");
            }

            public virtual string GetDefaultTransformAlgorithmURI()
            {
                return SBXMLDefs.__Global.EmptyXMLString;
            }

            public virtual bool IsTransformAlgorithmSupported(string Algorithm)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Also resets the algorithm URI, which ClearData keeps.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            FTransformAlgorithmURI = SBXMLDefs.__Global.EmptyXMLString;
        }

        /// <summary>
        /// Requires a document (error 725002). It creates a Transform element in the XML signature
        /// namespace, keeps it as FXMLElement, and writes the current URI to Algorithm even when
        /// that URI is empty.
        /// </summary>
        public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
        {
            SBXMLCore.TElXMLDOMElement result;
            
            if (Document == null) 	throw new EElXMLTransformError(725002, "No XML document available.");

            result = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Transform");
            FXMLElement = result;
            result.set_AttribStrings("Algorithm", FTransformAlgorithmURI);
            return result;
        }

        /// <summary>
        /// Clear runs before the null check, so even a call that throws 725003 leaves the object
        /// reset.
        /// </summary>
        public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            Clear();

            if (Element == null) throw new EElXMLTransformError(725003, "No XML element available.");

            FXMLElement = Element;
            // The URI is stored before it is checked, so after error 725508 the object still holds
            // the rejected URI. The check uses this instance's own metaclass, and the base
            // metaclass accepts no URI.
            FTransformAlgorithmURI = Element.get_AttribStrings("Algorithm");
            if (!GetMetaClass().IsTransformAlgorithmSupported(FTransformAlgorithmURI)) throw new EElXMLTransformError(725508, "Bad transform algorithm.");        
        }

        protected internal String FTransformAlgorithmURI;
        
        protected internal SBUtils.TElSet FTransformProperties;
        
        protected internal byte[] FTransformedData;
        protected internal SBXMLCore.TElXMLDOMNode FTransformedNode;
        protected internal SBXMLCore.TElXMLDOMNodeList FTransformedNodes;
        
        protected internal SBXMLCore.TElXMLDOMNode FReferenceNode;
        protected internal SBXMLCore.TElXMLDOMNode[] FReferenceNodes;
        
        protected internal SBXMLCore.TElXMLDOMDocument FLoadedDocument;
        
        public abstract short TransformData(byte[] Data);

        public abstract short TransformData(SBXMLCore.TElXMLDOMNode Node, SBXMLCore.TElXMLDOMNode Reference);

        public abstract short TransformData(SBXMLCore.TElXMLDOMNodeList Nodes, SBXMLCore.TElXMLDOMNode[] Reference);
        
        /// <summary>
        /// Called at the start of each TransformData call so results from an earlier run never leak
        /// into the next. The algorithm URI and the transform properties are kept.
        /// </summary>
        protected internal virtual void ClearData()
        {
            SBUtils.__Global.SetLength(ref FTransformedData, 0);
            object Tmp;
            
            Tmp = FTransformedNode;
            SBUtils.__Global.FreeAndNil(ref Tmp);
            FTransformedNode = (SBXMLCore.TElXMLDOMNode)Tmp;
            
            Tmp = FTransformedNodes;
            SBUtils.__Global.FreeAndNil(ref Tmp);
            FTransformedNodes = (SBXMLCore.TElXMLDOMNodeList)Tmp;
            
            // Reference fields are only dropped, not freed, because they point at input nodes
            // (TElXMLNullTransform stores the given Reference or the input's parent), while the
            // transformed node fields above are released with FreeAndNil.
            FReferenceNode = null;
            Tmp = FReferenceNodes;
            SBUtils.__Global.SetLength(ref Tmp, 0);
            FReferenceNodes = (SBXMLCore.TElXMLDOMNode[])Tmp;
        }
        
        /// <summary>
        /// The base returns null; the shown subclasses override it to build a configured copy.
        /// </summary>
        protected internal virtual TElXMLTransform Clone()
        {
            return null;
        }
        
        /// <summary>
        /// By default this transform reports that it cannot be combined with Transform.
        /// </summary>
        protected internal virtual bool ConcatTransforms(TElXMLTransform Transform, bool ReverseOrder)
        {
            return false;
        }

        public TElXMLTransform()
        {
            // GetMetaClass is virtual and already dispatches to the most derived override here, so
            // a subclass starts with its own default URI; overrides must not depend on fields that
            // subclass constructors set.
            FTransformAlgorithmURI = GetMetaClass().GetDefaultTransformAlgorithmURI();
            // Subclass constructors replace this empty property set after base() returns.
            FTransformProperties = new SBUtils.TElSet(new object[]{});
            SBUtils.__Global.SetLength(ref FTransformedData, 0);
            FReferenceNodes = new SBXMLCore.TElXMLDOMNode[0];
            FTransformedNode = null;
            FTransformedNodes = null;
            FReferenceNode = null;
            FLoadedDocument = null;
        }

        /// <summary>
        /// The loaded document, the algorithm URI and the properties are released only here, not in
        /// ClearData, so they outlive repeated transforms.
        /// </summary>
        public override void Destroy()
        {
            ClearData();
            SBUtils.__Global.ReleaseString(ref FTransformAlgorithmURI);
            FTransformProperties = new SBUtils.TElSet(new object[]{});
            object Tmp;
            
            Tmp = FLoadedDocument;
            SBUtils.__Global.FreeAndNil(ref Tmp);
            FLoadedDocument = (SBXMLCore.TElXMLDOMDocument)Tmp;
            base.Destroy();
        }
        /// <summary>
        /// These static helpers are not virtual, and each class's own version asks its own
        /// metaclass, so this base version always gives the empty URI and false.
        /// </summary>
        public static string GetDefaultTransformAlgorithmURI()
        {
            return TElXMLTransform.MetaClass.fInstance.GetDefaultTransformAlgorithmURI();
        }
        public static bool IsTransformAlgorithmSupported(string Algorithm)
        {
            return TElXMLTransform.MetaClass.fInstance.IsTransformAlgorithmSupported(Algorithm);
        }
        public string TransformAlgorithmURI
        {
            get
            {
                return FTransformAlgorithmURI;
            }

            set
            {
                FTransformAlgorithmURI = value;
            }
        }

        public byte[] TransformedData
        {
            get
            {
                return FTransformedData;
            }

            // Replaces the output array directly without ClearData; the other output fields keep
            // their values.
            set
            {
                FTransformedData = value;
            }
        }

        public SBXMLCore.TElXMLDOMNode TransformedNode
        {
            get
            {
                return FTransformedNode;
            }

            set
            {
                FTransformedNode = value;
            }
        }

        public SBXMLCore.TElXMLDOMNodeList TransformedNodes
        {
            get
            {
                return FTransformedNodes;
            }

            set
            {
                FTransformedNodes = value;
            }
        }

        public SBXMLCore.TElXMLDOMNode ReferenceNode
        {
            get
            {
                return FReferenceNode;
            }

            set
            {
                FReferenceNode = value;
            }
        }

        public SBXMLCore.TElXMLDOMNode[] ReferenceNodes
        {
            get
            {
                return FReferenceNodes;
            }

            set
            {
                FReferenceNodes = value;
            }
        }

        public virtual TElXMLTransform.MetaClass GetMetaClass()
        {
            return TElXMLTransform.MetaClass.fInstance;
        }
    }	
}
