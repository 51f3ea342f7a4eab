// Stand-in for the host program's licence/feature validator: it allows no feature, though the session stand-in is signed in.
// Only a test's own call to Allow may allow one.
using System.Collections.Generic;

namespace TormeraComponents.TormeraKernelBase
{
    public class FeaturesValidator
    {
        static readonly HashSet<EnumTormeraFeatures> allowed = new HashSet<EnumTormeraFeatures>();

        protected FeaturesValidator()
        {
        }

        /// <summary>
        /// True only for a feature a test has allowed; the host would show its upgrade dialog when
        /// showDialog is set, the stand-in shows nothing.
        /// </summary>
        public static bool isFeatureAllowed(EnumTormeraFeatures feature, bool showDialog = true)
        {
            lock (allowed)
            {
                return allowed.Contains(feature);
            }
        }

        /// <summary>
        /// For tests only: allows one feature, or withdraws it again.
        /// </summary>
        public static void Allow(EnumTormeraFeatures feature, bool isAllowed = true)
        {
            lock (allowed)
            {
                if (isAllowed)
                    allowed.Add(feature);
                else
                    allowed.Remove(feature);
            }
        }
    }
}
