using System;
using System.Linq;

namespace Lanrotor.Common.Extensions
{
    public static class EnumExtension
    {
        /// <summary>
        /// Returns the text of the member's DescriptionAttribute, or the member name when it has
        /// none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field != null
                ? (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute))
                : null;

            return attribute != null ? attribute.Text : value.ToString();
        }

        /// <summary>
        /// Returns the text of the member's NamedDescriptionAttribute with the given name, or
        /// GetDescription() when it has none.
        /// </summary>
        public static string GetDescription(this Enum value, string name)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field != null
                ? Attribute.GetCustomAttributes(field, typeof(NamedDescriptionAttribute))
                    .Cast<NamedDescriptionAttribute>()
                    .FirstOrDefault(a => a.Name == name)
                : null;

            return attribute != null ? attribute.Text : value.GetDescription();
        }
    }
}
