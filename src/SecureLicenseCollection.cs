using System.Runtime.CompilerServices;

namespace DeployLX.Licensing.v3 {
    internal class SecureLicenseCollection : ChangeNotifyingCollection {
        private LicenseFile _owner;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SecureLicenseCollection(LicenseFile owner) {
            _owner = owner;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Add(SecureLicense license) {
            license._licenseFile = _owner;
            return List.Add(license);
        }
    }
}
