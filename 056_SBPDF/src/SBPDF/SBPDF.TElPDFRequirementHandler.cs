/*
 * Holds two read-only strings, a handler type and a script name, which start empty in the
 * constructor. Code in this assembly or a subclass sets them through the protected internal
 * fields.
 */
using SBUtils;
using SBPDFCore;
using System.Security.Cryptography;
using SBConstants;
using SBStrUtils;
using SBMath;

namespace SBPDF
{
    public class TElPDFRequirementHandler : TSBDisposableBase
    {
        protected internal string FHandlerType;
        protected internal string FScriptName;

        public TElPDFRequirementHandler()
            : base()
        {
            FHandlerType = SBStrUtils.__Global.EmptyString;
            FScriptName = SBStrUtils.__Global.EmptyString;
        }

        /// <summary>
        /// Both fields go through ReleaseString before base.Destroy runs.
        /// </summary>
        public override void Destroy()
        {
            SBUtils.__Global.ReleaseString(ref FHandlerType);
            SBUtils.__Global.ReleaseString(ref FScriptName);
            base.Destroy();
        }

        public string HandlerType
        {
            get
            {
                return FHandlerType;
            }
        }

        public string ScriptName
        {
            get
            {
                return FScriptName;
            }

        }

    }
}
