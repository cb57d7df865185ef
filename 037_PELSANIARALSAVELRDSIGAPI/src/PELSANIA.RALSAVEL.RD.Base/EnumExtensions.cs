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

        /// <summary>
        /// The text of the member's [Description] (else [Display(Name)]), else its name.
        /// </summary>
        public static string Description(this Enum value)
        {
            var member = value.GetType().GetField(value.ToString());
            var description = member == null ? null : (System.ComponentModel.DescriptionAttribute)Attribute.GetCustomAttribute(member, typeof(System.ComponentModel.DescriptionAttribute));
            if (description != null)
                return description.Description;
            var display = member == null ? null : (System.ComponentModel.DataAnnotations.DisplayAttribute)Attribute.GetCustomAttribute(member, typeof(System.ComponentModel.DataAnnotations.DisplayAttribute));
            return display?.GetName() ?? value.ToString();
        }
    }
}
