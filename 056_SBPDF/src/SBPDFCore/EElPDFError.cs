using System;

using SBUtils;

namespace SBPDFCore
{
    /// <summary>
    /// Base of the PDF errors; each overload hands its code and formatted message to the library's
    /// root error.
    /// </summary>
    public class EElPDFError : ESecureBlackboxError
    {
        public EElPDFError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) { }

        public EElPDFError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) { }

        public EElPDFError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) { }

        public EElPDFError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) { }

        public EElPDFError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) { }

        public EElPDFError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4)
            : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4) { }

        public EElPDFError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3)
            : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) { }

        public EElPDFError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3)
            : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) { }

        public EElPDFError(int AErrorCode, string AMessageFormat, string Param1, string Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2) { }

        public EElPDFError(int AErrorCode, string AMessageFormat, int Param1, int Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2) { }

        public EElPDFError(int AErrorCode, string AMessageFormat, int Param1, string Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2) { }

        public EElPDFError(int AErrorCode, string AMessageFormat, string Param1, int Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2) { }

        public EElPDFError(int AErrorCode, string AMessageFormat, int Param1)
            : base(AErrorCode, AMessageFormat, Param1) { }

        public EElPDFError(int AErrorCode, string AMessageFormat, string Param1)
            : base(AErrorCode, AMessageFormat, Param1) { }

        public EElPDFError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage)
            : base(AErrorCode, AMessage, AInsertErrorCodeToMessage) { }

        public EElPDFError(int AErrorCode, string AMessage, Exception InnerException)
            : base(AErrorCode, AMessage, InnerException) { }

        public EElPDFError(int AErrorCode, int ASupplErrorCode, string AMessage)
            : base(AErrorCode, ASupplErrorCode, AMessage) { }

        public EElPDFError(int AErrorCode, string AMessage)
            : base(AErrorCode, AMessage) { }

        public EElPDFError(string AMessage)
            : base(AMessage) { }
    }
}
