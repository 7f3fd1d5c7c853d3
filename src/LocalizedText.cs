using System.Runtime.CompilerServices;

namespace DeployLX.Licensing.v3 {
    // Stand-in for the product's message texts, which don't ship: a message is its key,
    // followed by its arguments when there are any.
    internal static class LocalizedText {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Format(string key, object[] args) {
            if (args == null || args.Length == 0) { return key; }
            return key + " " + string.Join(" ", args);
        }
    }
}
