using System.IO;
using System.Text;
using Xunit;

namespace DeployLX.Licensing.v3 {
    public class StorageTests {
        internal static LicenseFile NewFile() {
            LicenseFile file = new LicenseFile();
            file.Id = "file-1";
            file.MetaValues.Add("owner", "Ada");
            return file;
        }

        [Fact]
        public void StreamSave_EncryptsByDefault_AndLoadReadsItBack() {
            LicenseFile file = NewFile();
            MemoryStream stream = new MemoryStream();
            file.Save(stream);
            byte[] bytes = stream.ToArray();
            Assert.Equal((byte)'X', bytes[0]);
            Assert.DoesNotContain("Ada", Encoding.UTF8.GetString(bytes));

            stream.Position = 0;
            LicenseFile back = new LicenseFile();
            back.Load(stream);
            Assert.Equal(file.ToXmlString(), back.ToXmlString());
        }
    }
}
