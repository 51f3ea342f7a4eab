/*
 * Bit flags for rule scope; All is Music (1) or Entertainment (2), giving 3.
 */
using System;

namespace MediaManager.Reorganize
{
    [Flags]
    public enum RuleTypes
    {
        None = 0,
        Music = 1,
        Entertainment = 2,
        All = Music | Entertainment,
    }
}
