// Stand-in for the maker's licence key check, which cannot be had here: it accepts no key at all.
using System;

namespace K
{
    internal sealed class LicenseChecker : IDisposable
    {
        private string key;

        internal LicenseChecker(string key)
        {
            this.key = key;
        }

        /// <summary>Whether the key is valid: never.</summary>
        internal bool A()
        {
            return false;
        }

        public void Dispose()
        {
            this.key = null;
        }
    }
}
