// Stand-in for Syncfusion.Licensing.SyncfusionLicenseProvider (Syncfusion.Licensing, paid, not served here):
// no key is validated or accepted, so the components always stay in the unlicensed (trial) state. That is
// logged once, on the first registration.
using System;
using System.Threading;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        private static int _isTrialLogged;

        /// <summary>Takes note of the call only: the key is neither checked nor kept.</summary>
        public static void RegisterLicense(string licenseKey)
        {
            if (Interlocked.Exchange(ref _isTrialLogged, 1) == 0)
            {
                Console.Error.WriteLine("Syncfusion: no license key is validated by this stand-in; running unlicensed (trial).");
            }
        }
    }
}
