// Stand-in for the host program's kernel: it keeps the checks that may hold the program open, and gives the feature stand-ins.
using System;
using System.Collections.Generic;

namespace ManagedInterfaces
{
    public class TormeraKernelBase
    {
        static readonly List<Func<bool>> exitChecks = new List<Func<bool>>();

        /// <summary>
        /// Registers a check the host asks before it exits; a check returning false holds the exit.
        /// </summary>
        public static void addActionThatCanPreventTormeraExit(Func<bool> canExit)
        {
            lock (exitChecks)
            {
                exitChecks.Add(canExit);
            }
        }

        public class Features : TormeraComponents.TormeraKernelBase.Features
        {
        }

        public class FeaturesValidator : TormeraComponents.TormeraKernelBase.FeaturesValidator
        {
        }
    }
}
