/*
 * Declares the base encoding handler, which has paired begin, block and end hooks for encoding and
 * for decoding. Every hook here is empty or returns false, and GetName and GetDescription return
 * empty strings, so any real behaviour comes from overrides. A nested MetaClass singleton reports
 * the type and creates new instances, so code can hold a class reference and build objects from
 * it.
 */
using System;
using System.Security.Cryptography;

using SBUtils;
using SBConstants;
using SBUtils;
using SBX509;
using SBPublicKeyCrypto;
using SBASN1;
using SBPKCS7;
using SBRandom;
using SBMIME;
using SBCustomCertStorage;
using SBSharedResource;
using SBStrUtils;
using SBMath;
using SBConstants;
using SBPDFCore;


namespace SBPDF
{
    public class TElPDFEncodingHandler : TSBDisposableBase
    {

        protected internal virtual void LoadCustomEncodingProps(TElPDFDictionary Dict)
        {
        }

        protected internal virtual void BeginEncode()
        {
        }

        /// <summary>
        /// A block hook reads the input slice given by InStartIndex and InCount and writes into
        /// OutBuffer from OutStartIndex, reporting the written length through OutCount. OutBuffer
        /// is passed by ref so an override can replace it. The base version writes nothing and
        /// returns false.
        /// </summary>
        protected internal virtual bool EncodeBlock(byte[] InBuffer, int InStartIndex, int InCount, ref byte[] OutBuffer, int OutStartIndex, ref int OutCount)
        {
            return false;
        }

        /// <summary>
        /// Takes no input, only an output slot with the same buffer contract as EncodeBlock; the
        /// base version returns false.
        /// </summary>
        protected internal virtual bool EndEncode(ref byte[] OutBuffer, int OutStartIndex, ref int OutCount)
        {
            return false;
        }

        protected internal virtual void BeginDecode()
        {
        }

        protected internal virtual bool DecodeBlock(byte[] InBuffer, int InStartIndex, int InCount, ref byte[] OutBuffer, int OutStartIndex, ref int OutCount)
        {
            return false;
        }

        protected internal virtual bool EndDecode(ref byte[] OutBuffer, int OutStartIndex, ref int OutCount)
        {
            return false;
        }

        public TElPDFEncodingHandler() : base()
        {
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        public virtual string GetName()
        {
            return SBStrUtils.__Global.EmptyString;
        }

        public virtual string GetDescription()
        {
            return SBStrUtils.__Global.EmptyString;
        }

        public class MetaClass
        {
            internal static readonly TElPDFEncodingHandler.MetaClass fInstance = new TElPDFEncodingHandler.MetaClass();
            public static TElPDFEncodingHandler.MetaClass Instance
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
                    return typeof(TElPDFEncodingHandler);
                }
            }

            public virtual object @new()
            {
                return new TElPDFEncodingHandler();
            }
        }

        /// <summary>
        /// Returns the shared MetaClass singleton; being virtual, a subclass can return its own.
        /// </summary>
        public virtual TElPDFEncodingHandler.MetaClass GetMetaClass()
        {
            return TElPDFEncodingHandler.MetaClass.fInstance;
        }
    }
}
