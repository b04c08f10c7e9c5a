/*
 * Lets enum members carry a display string through StringValueAttribute. The GetValue extension
 * reads that string back and falls back to the member's name.
 */
using System;
using System.Reflection;

namespace Miveno
{
    public class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
    
    public static class EnumHelpers
    {
        /// <summary>
        /// The struct constraint still admits non-enum structs at compile time, so the enum check
        /// happens at run time.
        /// </summary>
        public static string GetValue<T>(this T enumerationValue) where T : struct
        {
            Type type = enumerationValue.GetType();
            if (!type.IsEnum)
            {
                throw new ArgumentException("EnumerationValue must be of Enum type", "enumerationValue");
            }

            // Example: a member tagged with StringValue returns that string. An untagged member,
            // or a cast number that names no member, returns ToString().
            MemberInfo[] memberInfo = type.GetMember(enumerationValue.ToString());
            if (memberInfo.Length > 0)
            {
                object[] attributes = memberInfo[0].GetCustomAttributes(typeof(StringValueAttribute), false);

                if (attributes.Length > 0)
                {
                    return ((StringValueAttribute) attributes[0]).Value;
                }
            }

            return enumerationValue.ToString();
        }
    }
}
