using System;
using System.Linq;
using System.Reflection;

namespace PELSANIA.RALSAVEL.RD.Base
{
    public static class AttributeExtensions
    {
        /// <summary>
        /// The attributes of type T on the value's type, or, for an enum value, on its member.
        /// </summary>
        public static T[] GetAttributes<T>(this object value, bool inherit) where T : Attribute
        {
            MemberInfo member = value is Enum e ? e.GetType().GetField(e.ToString()) : (MemberInfo)value.GetType();
            return member == null ? new T[0] : member.GetCustomAttributes(typeof(T), inherit).Cast<T>().ToArray();
        }

        /// <summary>The first such attribute, or null.</summary>
        public static T GetAttribute<T>(this object value, bool inherit) where T : Attribute
        {
            return value.GetAttributes<T>(inherit).FirstOrDefault();
        }
    }
}
