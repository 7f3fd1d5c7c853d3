namespace DeployLX.Licensing.v3 {
    internal enum SigningMode {
        EnsureValid
    }
}
