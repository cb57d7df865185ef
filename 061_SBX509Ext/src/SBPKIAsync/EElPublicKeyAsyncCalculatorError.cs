/*
 * An internal exception that adds nothing to ESecureBlackboxError. Both constructors hand the
 * message, and in the second also Code and Fake (0 by default), straight to the base.
 */
using System.Runtime.InteropServices;

namespace SBPKIAsync
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class EElPublicKeyAsyncCalculatorError : SBUtils.ESecureBlackboxError
    {
        public EElPublicKeyAsyncCalculatorError(string Message) : base(Message)
        {
        }
        public EElPublicKeyAsyncCalculatorError(string Message, int Code, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake)
        {
        }

    }
}
