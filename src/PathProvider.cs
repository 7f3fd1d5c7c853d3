using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace DeployLX.Licensing.v3 {
    internal static class PathProvider {
        /// <summary>
        /// The folder that all users of the machine share for license files.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetLicenseFolder() {
            return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Security"), "Licenses");
        }
    }
}
