using System.Runtime.CompilerServices;

namespace DeployLX.Licensing.v3 {
    /// <summary>
    /// The settings of one validation run, set by whoever runs it.
    /// </summary>
    internal class ValidationProcess {
        private bool _developerMode;

        public bool DeveloperMode {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _developerMode; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _developerMode = value; }
        }
    }
}
