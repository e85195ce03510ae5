/*
 * Returns the text of an enum value's DataAnnotations Display attribute, falling back to the
 * value's name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Expand.Helpers
{
    public static class EnumHelper
    {
        /// <summary>
        /// The value's [Display(Name = ...)] text, else its name.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            // A combined flags value such as "A, B" or an undefined number has no field of that
            // name, so GetField gives null and ToString is returned.
            var display = value.GetType().GetField(value.ToString())?.GetCustomAttribute<DisplayAttribute>();
            return display?.Name ?? value.ToString();
        }
    }
}
