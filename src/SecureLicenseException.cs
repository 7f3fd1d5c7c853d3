using System;
using System.Runtime.CompilerServices;

namespace DeployLX.Licensing.v3 {
    [Serializable]
    internal class SecureLicenseException : Exception {
        private ErrorSeverity _severity = ErrorSeverity.Normal;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SecureLicenseException(string key, params object[] args) : base(LocalizedText.Format(key, args)) {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SecureLicenseException(string key, Exception inner) : base(LocalizedText.Format(key, null), inner) {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SecureLicenseException(string key, Exception inner, ErrorSeverity severity, params object[] args) : base(LocalizedText.Format(key, args), inner) {
            _severity = severity;
        }

        public ErrorSeverity Severity {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _severity; }
        }
    }
}
