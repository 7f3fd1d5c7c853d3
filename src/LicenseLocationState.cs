namespace DeployLX.Licensing.v3 {
    internal enum LicenseLocationState {
        Unknown,
        Original,
        Cloned
    }
}
