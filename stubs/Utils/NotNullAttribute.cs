// Stand-in for the maker's code annotations: marks a parameter or value that must not be null (no effect at run time).
using System;

namespace Utils
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.ReturnValue)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}
