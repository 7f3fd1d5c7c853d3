using System.Collections;
using System.Drawing;
using Xunit;

namespace DeployLX.Licensing.v3 {
    public class ContentTests {
        private static string Name(int index) {
            return StringTable.GetString(index);
        }

        private static SecureLicense NewLicense(string component, string serial) {
            SecureLicense license = new SecureLicense();
            license.Components.Add(component);
            license.SerialNumber = serial;
            license.ActivationData = "act-" + serial;
            return license;
        }

        [Fact]
        public void Changed_NamesEachPropertyAndAddition() {
            LicenseFile file = new LicenseFile();
            ArrayList names = new ArrayList();
            ((IChangeNotifier)file).Changed += (s, e) => names.Add(e.Name);

            file.Id = "a";
            file.SaveTo = LicenseSaveTarget.Ephemeral;
            file.ReleaseVersion = 3;
            file.AutoIncrementReleaseVersion = false;
            file.OriginalLocation = "/x/orig.lic";
            file.SuggestedSaveLocation = "/x/suggested.lic";
            file.SuperFormTheme = new SuperFormTheme(Color.Red);
            file.TemplateLicense = new SecureLicense();
            file.Licenses.Add(new SecureLicense());
            file.MetaValues.Add("k", "v");
            file.Resources.Add(new LicenseResource("logo", new byte[] { 1 }));

            Assert.Equal(new object[] { Name(332), Name(472), Name(488), Name(520), Name(390), Name(426), Name(578), Name(610), Name(288), Name(308), Name(266) }, names.ToArray());
        }

        [Fact]
        public void Changed_BubblesFromHeldLicenses_UntilTheyLeaveTheFile() {
            LicenseFile file = new LicenseFile();
            SecureLicense removed = NewLicense("C", "1");
            SecureLicense cleared = NewLicense("C", "2");
            SecureLicense template = NewLicense("C", "3");
            file.Licenses.Add(removed);
            file.Licenses.Add(cleared);
            file.TemplateLicense = template;
            ArrayList paths = new ArrayList();
            ((IChangeNotifier)file).Changed += (s, e) => paths.Add(e.GetPath().ToArray());

            removed.ClearSerialNumbersAndActivationData(false);
            template.ClearSerialNumbersAndActivationData(false);
            Assert.Equal(new object[] { new object[] { removed }, new object[] { template } }, paths.ToArray());
            Assert.Null(removed.SerialNumber);
            Assert.Null(removed.ActivationData);

            file.Licenses.RemoveAt(0);
            file.Licenses.Clear();
            paths.Clear();
            removed.ClearSerialNumbersAndActivationData(false);
            cleared.ClearSerialNumbersAndActivationData(false);
            Assert.Empty(paths);
        }

        [Fact]
        public void ReadOnly_RefusesAssertedSettersAndFromXmlString() {
            LicenseFile source = StorageTests.NewFile();
            string xml = source.ToXmlString();
            LicenseFile file = new LicenseFile();
            file.MakeReadOnly();

            Assert.Throws<SecureLicenseException>(() => file.Id = "b");
            Assert.Throws<SecureLicenseException>(() => file.SaveTo = LicenseSaveTarget.Ephemeral);
            Assert.Throws<SecureLicenseException>(() => file.ReleaseVersion = 2);
            Assert.Throws<SecureLicenseException>(() => file.AutoIncrementReleaseVersion = false);
            Assert.Throws<SecureLicenseException>(() => file.SuperFormTheme = new SuperFormTheme());
            Assert.Throws<SecureLicenseException>(() => file.TemplateLicense = new SecureLicense());
            Assert.Throws<SecureLicenseException>(() => file.FromXmlString(xml));
        }

        [Fact]
        public void Xml_RoundTripsEveryPart() {
            LicenseFile file = StorageTests.NewFile();
            file.SaveTo = LicenseSaveTarget.Ephemeral;
            file.ReleaseVersion = 7;
            file.AutoIncrementReleaseVersion = false;
            file.OriginalLocation = "/x/orig.lic";
            file.SuggestedSaveLocation = "/x/suggested.lic";
            file.Licenses.Add(NewLicense("App.Main", "SN-1"));
            file.MetaValues.Add("seats", "5");
            file.EditorState.Add("tab", "2");
            file.Resources.Add(new LicenseResource("logo", new byte[] { 1, 2, 3 }));
            file.SuperFormTheme = new SuperFormTheme(Color.Red);
            file.TemplateLicense = NewLicense("App.Template", "SN-T");
            string xml = file.ToXmlString();

            LicenseFile back = new LicenseFile();
            back.FromXmlString(xml);
            Assert.Equal(xml, back.ToXmlString());
            Assert.Equal("file-1", back.Id);
            Assert.Equal(LicenseSaveTarget.Ephemeral, back.SaveTo);
            Assert.Equal(7, back.ReleaseVersion);
            Assert.False(back.AutoIncrementReleaseVersion);
            Assert.Equal("/x/suggested.lic", back.SuggestedSaveLocation);
            SecureLicense license = (SecureLicense)((IList)back.Licenses)[0];
            Assert.True(license.CanLicenseComponent("App.Main"));
            Assert.Equal("act-SN-1", license.ActivationData);
            Assert.Equal(new byte[] { 1, 2, 3 }, ((LicenseResource)((IList)back.Resources)[0]).Data);
            Assert.Equal(Color.Red.ToArgb(), back.SuperFormTheme.BaseColor.ToArgb());
            Assert.Equal("SN-T", back.TemplateLicense.SerialNumber);
        }

        [Fact]
        public void Xml_DropsDefaultTheme_AndLoadsALoneLicense() {
            LicenseFile file = StorageTests.NewFile();
            Assert.False(file.SuperFormTheme.ShouldSerialize());
            Assert.Contains(Name(1236), file.ToXmlString());
            LicenseFile back = new LicenseFile();
            back.FromXmlString(file.ToXmlString());
            Assert.DoesNotContain(Name(1236), back.ToXmlString());

            LicenseFile single = new LicenseFile();
            single.FromXmlString(NewLicense("App.Main", "SN-1").ToXmlString());
            Assert.Equal(1, single.Licenses.Count);
            Assert.Equal("SN-1", ((SecureLicense)((IList)single.Licenses)[0]).SerialNumber);
        }

        [Fact]
        public void GetLicensesForComponent_ReturnsExactlyTheLicensesNamingIt() {
            LicenseFile file = new LicenseFile();
            SecureLicense a = NewLicense("App.A", "1");
            SecureLicense b = NewLicense("App.B", "2");
            SecureLicense ab = NewLicense("App.A", "3");
            ab.Components.Add("App.B");
            file.Licenses.Add(a);
            file.Licenses.Add(b);
            file.Licenses.Add(ab);

            Assert.Equal(new object[] { b, ab }, new ArrayList(file.GetLicensesForComponent("App.B")).ToArray());
            Assert.Empty(file.GetLicensesForComponent("App.C"));
        }

        [Fact]
        public void Clone_IsIndependentCopy_AndDisposeEmptiesLicenses() {
            LicenseFile file = StorageTests.NewFile();
            file.SaveTo = LicenseSaveTarget.Ephemeral;
            file._location = "/x/app.lic";
            SecureLicense license = NewLicense("App.Main", "SN-1");
            file.Licenses.Add(license);

            LicenseFile clone = (LicenseFile)file.Clone();
            Assert.Equal("/x/app.lic", clone.Location);
            Assert.Equal(LicenseSaveTarget.Ephemeral, clone.SaveTo);
            SecureLicense copy = (SecureLicense)((IList)clone.Licenses)[0];
            Assert.NotSame(license, copy);
            Assert.Equal(license.ToXmlString(), copy.ToXmlString());
            Assert.Same(clone, copy._licenseFile);
            clone.MetaValues.Add("extra", "1");
            copy.SerialNumber = "changed";
            Assert.Equal(1, file.MetaValues.Count);
            Assert.Equal("Ada", ((IDictionary)clone.MetaValues)["owner"]);
            Assert.Equal("SN-1", license.SerialNumber);

            file.Dispose();
            Assert.Equal(0, file.Licenses.Count);
            Assert.Null(license._licenseFile);
        }
    }
}
