/*
 * Tests how LicenseFile is saved, loaded, located and deleted across streams, plain files,
 * isolated storage and the shared license folder. They also cover what SaveOnValid does with its
 * error-reporting context. Each test instance gets a fresh temp directory from the constructor,
 * and Dispose removes it. Dispose also removes the license folder's parent, but only if that test
 * created it. The assembly attribute runs all tests one at a time, so the process-wide license
 * folder and the static HttpContext.Current are never shared by two tests at once.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DeployLX.Licensing.v3 {
    public class StorageTests : IDisposable {
        /// <summary>
        /// Parent of the license folder, worked out once per class, so Dispose can remove
        /// everything a fallback save created there.
        /// </summary>
        private static readonly string SharedRoot = Path.GetDirectoryName(PathProvider.GetLicenseFolder());
        /// <summary>
        /// Taken when the instance is built, before any test body runs, so it records the state
        /// before this test touched the disk.
        /// </summary>
        private readonly bool _sharedRootExisted = Directory.Exists(SharedRoot);
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public StorageTests() {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose() {
            Directory.Delete(_dir, true);
            // Deleting only when the root did not exist beforehand leaves a license folder created
            // outside the tests in place.
            if (!_sharedRootExisted && Directory.Exists(SharedRoot)) { Directory.Delete(SharedRoot, true); }
        }

        internal static LicenseFile NewFile() {
            LicenseFile file = new LicenseFile();
            file.Id = "file-1";
            file.MetaValues.Add("owner", "Ada");
            return file;
        }

        private static SecureLicense NewLicense() {
            SecureLicense license = new SecureLicense();
            license.SerialNumber = "SN-1";
            license.ActivationData = "act";
            return license;
        }

        private string TempPath(string name) {
            return Path.Combine(_dir, name);
        }

        [Fact]
        public void Streams_SaveEncryptedOrPlain_AndLoadReadsBoth() {
            LicenseFile file = NewFile();
            MemoryStream stream = new MemoryStream();
            file.Save(stream);
            byte[] bytes = stream.ToArray();
            // The default Save writes a leading 'X' and hides the plaintext owner value, yet Load
            // reads that stream back to the same XML.
            Assert.Equal((byte)'X', bytes[0]);
            Assert.DoesNotContain("Ada", Encoding.UTF8.GetString(bytes));
            stream.Position = 0;
            LicenseFile back = new LicenseFile();
            back.Load(stream);
            Assert.Equal(file.ToXmlString(), back.ToXmlString());

            MemoryStream plain = new MemoryStream();
            // A byte-order mark and a space are written before the plain XML, so Load at position
            // 0 must read past them. The assertion below skips these 4 bytes.
            plain.Write(new byte[] { 0xEF, 0xBB, 0xBF, (byte)' ' }, 0, 4);
            file.Save(plain, true);
            Assert.Equal(file.ToXmlString(), Encoding.UTF8.GetString(plain.ToArray(), 4, (int)plain.Length - 4));
            plain.Position = 0;
            back.Load(plain);
            Assert.Equal(file.ToXmlString(), back.ToXmlString());
        }

        [Fact]
        public void Files_RoundTripWithDefaultExtension_AndReportLoadErrors() {
            LicenseFile file = NewFile();
            file.Save(TempPath("app"));
            // A path saved without an extension gets a dot and string-table entry 826 appended,
            // and Location reports the extended path.
            string saved = TempPath("app." + StringTable.GetString(826));
            Assert.Equal(saved, file.Location);
            file.MetaValues.Add("seats", "5");
            // The parameterless Save rewrites the file at Location, so the added "seats" value
            // must appear when the file is reloaded.
            file.Save();
            LicenseFile back = new LicenseFile(saved);
            Assert.Equal(saved, back.Location);
            Assert.Equal(file.ToXmlString(), back.ToXmlString());

            // A missing file comes back wrapped in SecureLicenseException with
            // FileNotFoundException inside. A null path instead throws ArgumentNullException
            // unwrapped.
            SecureLicenseException missing = Assert.Throws<SecureLicenseException>(() => new LicenseFile(TempPath("missing.lic")));
            Assert.IsType<FileNotFoundException>(missing.InnerException);
            Assert.Throws<ArgumentNullException>(() => new LicenseFile().Load((string)null));
        }

        [Fact]
        public void SaveWithSharedOnFail_MirrorsUnwritablePathToLicenseFolder() {
            // A regular file named notadir cannot act as a directory, so any path beneath it
            // cannot be written.
            File.WriteAllText(TempPath("notadir"), "");
            string path = Path.Combine(TempPath("notadir"), "app.lic");
            LicenseFile file = NewFile();
            // With the shared fallback turned on, the failed write lands under the license folder,
            // and Location points at that copy.
            file.Save(path, true, SigningMode.EnsureValid);
            Assert.StartsWith(PathProvider.GetLicenseFolder(), file.Location);
            Assert.Equal(file.ToXmlString(), new LicenseFile(file.Location).ToXmlString());
        }

        [Fact]
        public void IsolatedStorage_IsFoundByLoadWithShared_AndDeleted() {
            string path = TempPath("iso.lic");
            LicenseFile file = NewFile();
            // Prefixing the path with string-table entry 726 sends the save to isolated storage,
            // so nothing appears at the plain path on disk.
            file.Save(StringTable.GetString(726) + path);
            Assert.False(File.Exists(path));
            try {
                // Loading with the shared flag finds the isolated copy from the plain path, and
                // Location keeps the prefix.
                LicenseFile back = new LicenseFile(path, true);
                Assert.Equal(StringTable.GetString(726) + path, back.Location);
                Assert.Equal(file.ToXmlString(), back.ToXmlString());

                back.Delete(false, false);
                Assert.False(LicenseFile.IsfFileExists(path));
            } finally {
                // Runs even on failure, removing the isolated-storage directory derived from the
                // temp directory so the per-user store keeps no leftovers.
                using (IsolatedStorageFile isf = LicenseFile.GetIsfStore()) {
                    isf.DeleteDirectory(LicenseFile.IsfGetDirectoryName(_dir));
                }
            }
        }

        [Fact]
        public void Delete_RemovesFileAndOriginal_AndClearsSerialNumbers() {
            LicenseFile original = NewFile();
            original.Save(TempPath("original.lic"));
            LicenseFile file = NewFile();
            SecureLicense license = NewLicense();
            file.Licenses.Add(license);
            file.OriginalLocation = original.Location;
            file.Save(TempPath("app.lic"));

            // With both flags false, only the file itself is deleted. The original file and the
            // license's serial number stay untouched.
            file.Delete(false, false);
            Assert.False(File.Exists(TempPath("app.lic")));
            Assert.True(File.Exists(original.Location));
            Assert.Equal("SN-1", license.SerialNumber);

            file.Save(TempPath("app.lic"));
            // With both flags true, the file at OriginalLocation is deleted too, and SerialNumber
            // and ActivationData are cleared on the contained license.
            file.Delete(true, true);
            Assert.False(File.Exists(TempPath("app.lic")));
            Assert.False(File.Exists(original.Location));
            Assert.Null(license.SerialNumber);
            Assert.Null(license.ActivationData);
        }

        [Fact]
        public void SaveOnValid_HandsLicensesOn_AndSavesToLocationOrEphemeralTarget() {
            LicenseFile file = NewFile();
            SecureLicense license = NewLicense();
            file.Licenses.Add(license);
            file.Save(TempPath("app.lic"));
            file.MetaValues.Add("seats", "5");
            ErrorReporter context = new ErrorReporter();
            // SaveOnValid adds the file's licenses to context.Licenses and rewrites the file at
            // its current Location, marking it Original.
            file.SaveOnValid(context, false);
            Assert.Equal(new object[] { license }, new ArrayList(context.Licenses).ToArray());
            Assert.Equal(file.ToXmlString(), new LicenseFile(TempPath("app.lic")).ToXmlString());
            Assert.Equal(LicenseLocationState.Original, file.LocationState);

            // The Ephemeral target saves to SuggestedSaveLocation with the default extension
            // appended, while OriginalLocation still points at app.lic.
            file.SaveTo = LicenseSaveTarget.Ephemeral;
            file.SuggestedSaveLocation = TempPath("suggested");
            file.SaveOnValid(context, false);
            Assert.Equal(TempPath("suggested." + StringTable.GetString(826)), file.Location);
            Assert.Equal(TempPath("app.lic"), file.OriginalLocation);

            // With no suggestion, the file name from the current Location ("suggested" plus
            // extension) is reused inside the license folder.
            file.SuggestedSaveLocation = null;
            file.SaveOnValid(context, false);
            Assert.Equal(Path.Combine(PathProvider.GetLicenseFolder(), "suggested." + StringTable.GetString(826)), file.Location);
            Assert.True(File.Exists(file.Location));
            Assert.Equal(TempPath("app.lic"), file.OriginalLocation);
        }

        [Fact]
        public void LocationState_TellsOriginalFromCopyAndUnmarkedFile() {
            LicenseFile file = NewFile();
            file.Save(TempPath("app.lic"));
            // A plain Save leaves no mark, so a reload reads Unknown. After SaveOnValid(…, true),
            // the same path reads Original, but a byte-for-byte copy elsewhere reads Cloned.
            Assert.Equal(LicenseLocationState.Unknown, new LicenseFile(TempPath("app.lic")).LocationState);

            file.SaveOnValid(new ErrorReporter(), true);
            File.Copy(TempPath("app.lic"), TempPath("copy.lic"));
            Assert.Equal(LicenseLocationState.Original, new LicenseFile(TempPath("app.lic")).LocationState);
            Assert.Equal(LicenseLocationState.Cloned, new LicenseFile(TempPath("copy.lic")).LocationState);
        }
    }
}
