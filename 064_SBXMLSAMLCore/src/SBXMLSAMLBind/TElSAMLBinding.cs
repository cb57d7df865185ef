/*
 * Defines the base binding type: it maps binding URIs to and from the bit codes and raises
 * OnXMLPrepared for subclasses through DoXMLPrepared. Its Save and Load methods throw "Not
 * implemented" until a subclass overrides them.
 */
using System;
using System.Collections.Generic;

using SBUtils;

using SBXMLCore;

using SBXMLSAMLCore;

namespace SBXMLSAMLBind
{
    public class TElSAMLBinding : SBUtils.TSBDisposableBase
    {
        /// <summary>
        /// Holds every handler combined by OnXMLPrepared; it is null when none is attached.
        /// </summary>
        protected TSBSAMLBindingXMLPreparedEvent FOnXMLPrepared;

        /// <summary>
        /// Subclasses call this with the serialized message before wrapping it. With no handler
        /// attached, the call does nothing.
        /// </summary>
        protected void DoXMLPrepared(string XML)
        {
            if (FOnXMLPrepared != null)
                FOnXMLPrepared(this, XML);
        }

        public TElSAMLBinding() : base() { }

        public override void Destroy()
        {
            base.Destroy();
        }

        public virtual string GetName()
        {
            throw new EElSAMLError(__Global.SNotImplemented);
        }
        
        /// <summary>
        /// Compares S against each binding URI in turn. Null or unmatched input gives sbtNone
        /// (0x01). For example, samlBindingPOST gives 0x10.
        /// </summary>
        public static short StrToBinding(string S)
        {
            short Result;
            if (SBStrUtils.__Global.StringEquals(S, __Global.samlBindingSOAP))
                Result = __Global.sbtSOAP;
            else if (SBStrUtils.__Global.StringEquals(S, __Global.samlBindingPAOS))
                Result = __Global.sbtPAOS;
            else if (SBStrUtils.__Global.StringEquals(S, __Global.samlBindingRedirect))
                Result = __Global.sbtRedirect;
            else if (SBStrUtils.__Global.StringEquals(S, __Global.samlBindingPOST))
                Result = __Global.sbtPOST;
            else if (SBStrUtils.__Global.StringEquals(S, __Global.samlBindingHTTPArtifact))
                Result = __Global.sbtArtifact;
            else
                Result = __Global.sbtNone;

            return Result;
        }

        /// <summary>
        /// Maps only a single exact code back to its URI. sbtNone gives an empty string, while any
        /// other value, such as the combined 0x18, leaves the result null.
        /// </summary>
        public static string BindingToStr(short V)
        {
            string Result = default(string);
            if (V == __Global.sbtSOAP)
                Result = __Global.samlBindingSOAP;
            else
            if (V == __Global.sbtPAOS)
                Result = __Global.samlBindingPAOS;
            else
            if (V == __Global.sbtRedirect)
                Result = __Global.samlBindingRedirect;
            else
            if (V == __Global.sbtPOST)
                Result = __Global.samlBindingPOST;
            else
            if (V == __Global.sbtArtifact)
                Result = __Global.samlBindingHTTPArtifact;
            else if (V == __Global.sbtNone)
                Result = SBStrUtils.__Global.EmptyString;
            return Result;
        }


        /// <summary>
        /// The contract for subclasses is that Save methods turn a message into transport text and
        /// Load methods turn transport text back into message XML or artifact bytes.
        /// </summary>
        public virtual string SaveRequest(SBXMLCore.TElXMLDOMDocument Doc)
        {
            throw new EElSAMLError(__Global.SNotImplemented);
        }

        public virtual string SaveResponse(SBXMLCore.TElXMLDOMDocument Doc)
        {
            throw new EElSAMLError(__Global.SNotImplemented);
        }

        public virtual string SaveArtifact(byte[] Artifact)
        {
            throw new EElSAMLError(__Global.SNotImplemented);
        }

        public virtual string LoadRequest(string Request)
        {
            throw new EElSAMLError(__Global.SNotImplemented);
        }

        public virtual string LoadResponse(string Response)
        {
            throw new EElSAMLError(__Global.SNotImplemented);
        }

        public virtual byte[] LoadArtifact(string Artifact)
        {
            throw new EElSAMLError(__Global.SNotImplemented);
        }

        /// <summary>
        /// The add and remove accessors rebuild the delegate chain with Delegate.Combine and
        /// Delegate.Remove.
        /// </summary>
        public event TSBSAMLBindingXMLPreparedEvent OnXMLPrepared
        {
            add { FOnXMLPrepared = System.Delegate.Combine(FOnXMLPrepared, value) as TSBSAMLBindingXMLPreparedEvent; }
            remove { FOnXMLPrepared = System.Delegate.Remove(FOnXMLPrepared, value) as TSBSAMLBindingXMLPreparedEvent; }
        }
    } // end of TElSAMLBinding
}
