using System;
using System.IO;

namespace DeployLX.Licensing.v3 {
    // Loads FILE (plain or encrypted) or starts a new license file, adds each KEY=VALUE to its meta values,
    // saves it encrypted and prints where it is and its XML.
    internal static class Program {
        private static int Main(string[] args) {
            if (args.Length == 0) {
                Console.Error.WriteLine("usage: Example FILE [KEY=VALUE ...]");
                return 2;
            }
            string path = args[0];
            LicenseFile file = new LicenseFile();
            if (File.Exists(path)) {
                file.Load(path, true);
            } else {
                file.Id = Guid.NewGuid().ToString();
            }
            for (int i = 1; i < args.Length; i++) {
                int eq = args[i].IndexOf('=');
                file.MetaValues.Add(args[i].Substring(0, eq), args[i].Substring(eq + 1));
            }
            file.Save(path, true, SigningMode.EnsureValid);
            Console.WriteLine("Location: " + file.Location);
            Console.WriteLine("LocationState: " + file.LocationState);
            Console.WriteLine("Licenses: " + file.Licenses.Count);
            Console.WriteLine(file.ToXmlString());
            return 0;
        }
    }
}
