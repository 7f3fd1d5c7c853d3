using System;

namespace DeployLX.Licensing.v3 {
    [Flags]
    internal enum LicenseDisposition {
        Embedded = 1
    }
}
