using System.Globalization;
using System.Runtime.CompilerServices;

namespace DeployLX.Licensing.v3 {
    // Stand-in for the product's hidden string table, which is not decoded here: every index gives
    // the fixed-width placeholder "S" and eight digits (726 gives "S00000726"), nothing else.
    internal static class StringTable {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetString(int index) {
            return "S" + index.ToString("D8", CultureInfo.InvariantCulture);
        }
    }
}
