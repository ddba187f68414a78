using System;
using System.ComponentModel;
using System.Reflection;

namespace LormeDor.Front.VelvoLia.Models
{
    public static class EnumExtensions
    {
        /// <summary>
        /// <para>Gets <see cref="DescriptionAttribute"/> for provided <see cref="Enum"/></para>
        /// <para>If attribute doesn't exist for provided <see cref="Enum"/> - returns <see cref="ToString()"/></para>
        /// </summary>
        /// <param name="value">The enum value</param>
        /// <returns>Value of the <see cref="DescriptionAttribute"/></returns>
        /// <exception cref="NullReferenceException"/>
        public static string GetDescription(this Enum value)
        {
            // GetField returns null for a value that is not a named member, such as a combined
            // flag value, so this then throws NullReferenceException.
            var attributes = (DescriptionAttribute[])value
                .GetType()
                .GetField(value.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false);

            return attributes?.Length > 0
                ? attributes[0].Description
                : value.ToString();
        }

        public static T GetEnumValue<T>(this string enumString)
            where T : struct, IConvertible
        {
            // The generic constraint cannot require an enum in C# 7.3, so the check happens at run
            // time.
            var isEnum = typeof(T).IsEnum;

            if (!isEnum)
            {
                throw new Exception("T must be an Enumeration type.");
            }

            if (!Enum.TryParse(enumString, true, out T val))
            {
                // Unparsable text yields the zero value of the enum rather than an error; matching
                // ignores case.
                return default;
            }

            return val;
        }
    }
}
