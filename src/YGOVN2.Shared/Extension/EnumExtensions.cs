/*
 * Returns an enum value's number as an int through Convert.ToInt32.
 */
using System;

namespace YGOVN2.Shared
{
    public static class EnumExtensions
    {
        public static int GetIntValue(this Enum value) => Convert.ToInt32(value);
    }
}
