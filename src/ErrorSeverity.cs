namespace DeployLX.Licensing.v3 {
    internal enum ErrorSeverity {
        Low,
        Normal
    }
}
