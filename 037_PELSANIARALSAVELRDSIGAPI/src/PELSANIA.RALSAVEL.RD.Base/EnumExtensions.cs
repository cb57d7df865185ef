using System;

namespace PELSANIA.RALSAVEL.RD.Base
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The integral type that the enum's type code names, e.g. typeof(int) for an int-based enum.
        /// </summary>
        public static Type GetTypeFromTypeCode(this Enum value)
        {
            return Type.GetType("System." + value.GetTypeCode());
        }
    }
}
