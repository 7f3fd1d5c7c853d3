using System;

namespace DeployLX.Licensing.v3 {
    [Flags]
    internal enum LicenseSaveTarget {
        Specified = 0,
        Ephemeral = 1
    }
}
