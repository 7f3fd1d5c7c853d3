using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace DeployLX.Licensing.v3 {
    /// <summary>
    /// The context of one validation: the licenses it validated, and a log of what went wrong.
    /// The reporter made last on a thread is the current one there.
    /// </summary>
    internal class ErrorReporter {
        [ThreadStatic]
        private static ErrorReporter _current;
        private ValidationProcess _process = new ValidationProcess();
        private ArrayList _licenses = new ArrayList();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ErrorReporter() {
            _current = this;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ErrorReporter GetCurrent() {
            return _current;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ValidationProcess GetProcess() {
            return _process;
        }

        /// <summary>
        /// The licenses this validation has taken in.
        /// </summary>
        public ICollection Licenses {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _licenses; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddLicense(SecureLicense license) {
            _licenses.Add(license);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Log(string key, object source, Exception error, ErrorSeverity severity, object[] args) {
            Trace.WriteLine(LocalizedText.Format(key, args) + " (" + source + "): " + error, severity.ToString());
        }
    }
}
