/*
 * Defines two exception types based on SBUtils.ESecureBlackboxError; neither adds state or
 * behaviour, and each constructor passes its arguments unchanged to the matching base constructor,
 * so message and code handling come wholly from the base class.
 */
using System.Runtime.InteropServices;

namespace SBMIMEClasses
{
    /// <summary>
    /// LayoutKind.Auto lets the runtime choose field order, so nothing may rely on a fixed memory
    /// layout of this type.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class EAbort : SBUtils.ESecureBlackboxError
    {
        public EAbort(string Message) : base(Message)
        {
        }
        public EAbort(string Message, int Code, [DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake)
        {
        }

        public EAbort(string Message, int Code, bool InsertCodeToErrorMessage, [DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake)
        {
        }
    }
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class ElProcessControllerException : SBUtils.ESecureBlackboxError
    {
        public ElProcessControllerException(string Message) : base(Message)
        {
        }
        public ElProcessControllerException(string Message, int Code, [DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake)
        {
        }

        /// <summary>
        /// The flag is only passed through; the base class decides whether the code appears in the
        /// message.
        /// </summary>
        public ElProcessControllerException(string Message, int Code, bool InsertCodeToErrorMessage, [DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake)
        {
        }
    }
}
