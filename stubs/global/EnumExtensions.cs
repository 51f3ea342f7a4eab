// Stand-in for the maker's enum conversion extension, used by the module without an import (so it sits in the global namespace).
using System;

public static class EnumExtensions
{
    /// <summary>
    /// Converts a number to the enum when the enum has that value (or, for a flags enum, when the
    /// number is made of its flags); otherwise returns the default.
    /// </summary>
    public static TEnum CastTo<TEnum>(this int value, TEnum defaultValue) where TEnum : struct, Enum
    {
        var type = typeof(TEnum);
        if (Enum.IsDefined(type, value))
        {
            return (TEnum)Enum.ToObject(type, value);
        }
        if (type.IsDefined(typeof(FlagsAttribute), false))
        {
            long allFlags = 0;
            foreach (var flag in Enum.GetValues(type))
            {
                allFlags |= Convert.ToInt64(flag);
            }
            if ((value & ~allFlags) == 0)
            {
                return (TEnum)Enum.ToObject(type, value);
            }
        }
        return defaultValue;
    }
}
