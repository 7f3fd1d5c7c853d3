using System.Runtime.CompilerServices;

namespace DeployLX.Licensing.v3 {
    internal static class LicenseManager {
        private static readonly object _syncRoot = new object();

        /// <summary>
        /// The one lock that validation and saving share.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object SyncRoot() {
            return _syncRoot;
        }
    }
}
