using System;
using System.Runtime.CompilerServices;

namespace DeployLX.Licensing.v3 {
    internal static class ByteEncoder {
        // The arguments named reserved are taken as the callers pass them; nothing here uses them.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToBase64(byte[] data, object reserved, int reserved2, int offset, int count, bool reserved3) {
            return Convert.ToBase64String(data, offset, count);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] FromBase64(string value, object reserved, int reserved2) {
            return Convert.FromBase64String(value);
        }

        /// <summary>
        /// A hash of the string that is the same on every run and machine (32-bit FNV-1a over its characters).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static uint HashString(string value) {
            uint hash = 2166136261;
            foreach (char c in value) {
                hash = (hash ^ c) * 16777619;
            }
            return hash;
        }
    }
}
