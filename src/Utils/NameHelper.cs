/*
 * Picks a name not yet taken by appending a counter, comparing candidates with existing names in
 * normalized form.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MediaManager.Utils
{
    public static class NameHelper
    {
        /// <summary>
        /// Tries "name 1", "name 2" and so on until the normalized candidate is free. With the flag
        /// set, the first try is the bare name. For example, "Mix" with "Mix" and "Mix 2" taken and
        /// the flag set returns "Mix 3".
        /// </summary>
        public static string GetProposedName(string name, IEnumerable<string> existingNames, bool dontUseCounterSuffixIfPossible = false)
        {
            var proposedName = name;

            var normalized = from n in existingNames select n.ToNormalizedString();
            var existingNamesSet = new HashSet<NormalizedString>(normalized);

            var c = 1;
            NormalizedString growingName;
            while (true)
            {
                growingName = (proposedName + (c == 1 & dontUseCounterSuffixIfPossible ? "" : String.Format(" {0}", c))).ToNormalizedString();
                if (!existingNamesSet.Contains(growingName)) break;
                ++c;
            }
            
            return growingName.Original;
        }
    }
}
