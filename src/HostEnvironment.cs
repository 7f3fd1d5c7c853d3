using System.Runtime.CompilerServices;

namespace DeployLX.Licensing.v3 {
    internal static class HostEnvironment {
        /// <summary>
        /// The check for the product's Enterprise edition, a licence check. No edition licence ships
        /// with this project, so the answer is no; nothing turns it on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsEnterpriseMode() {
            return false;
        }
    }
}
