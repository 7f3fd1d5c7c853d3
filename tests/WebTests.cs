/*
 * Checks that LicenseFile.WriteToResponse sends the file's XML through a hand-built HttpContext.
 * It sets the content type and a download header naming the file, and leaves that header out when
 * the second argument is true. It also checks that the write is refused when output buffering is
 * off.
 */
using System;
using System.Globalization;
using System.IO;
using System.Web;
using Xunit;

namespace DeployLX.Licensing.v3 {
    public class WebTests {
        private static string Header(string fileName) {
            // Builds the expected header value by formatting string-table entry 1458 with the file
            // name, using the invariant culture.
            return string.Format(CultureInfo.InvariantCulture, StringTable.GetString(1458), fileName);
        }

        // Runs send in a request made of an HttpRequest and an HttpResponse over a writer, as the web server would,
        // and returns the response and what it wrote.
        private static HttpResponse Respond(Action<HttpResponse> send, out string body) {
            StringWriter writer = new StringWriter();
            HttpResponse response = new HttpResponse(writer);
            // Setting the static Current is what makes IsWebRequest true and lets WriteToResponse
            // find the response.
            HttpContext.Current = new HttpContext(new HttpRequest("app.lic", "http://localhost/app.lic", ""), response);
            try {
                Assert.True(FileSystemHelper.IsWebRequest);
                send(response);
                response.Flush();
            } finally {
                HttpContext.Current = null;
            }
            body = writer.ToString();
            return response;
        }

        [Fact]
        public void WriteToResponse_SendsTheXmlAsDownload() {
            LicenseFile file = StorageTests.NewFile();
            string body;
            HttpResponse response = Respond(r => file.WriteToResponse("app.lic"), out body);
            Assert.Equal(file.ToXmlString(), body);
            Assert.Equal(StringTable.GetString(1364), response.ContentType);
            Assert.Equal(Header("app.lic"), response.Headers[StringTable.GetString(1416)]);
            // Respond resets Current to null in its finally block, so IsWebRequest is false again
            // afterwards.
            Assert.False(FileSystemHelper.IsWebRequest);

            response = Respond(r => file.WriteToResponse("app.lic", true), out body);
            Assert.Equal(file.ToXmlString(), body);
            Assert.Null(response.Headers[StringTable.GetString(1416)]);

            // Without a name or a saved location, the header uses string-table entry 1512. Once
            // _location is set, only its file-name part is used.
            response = Respond(r => file.WriteToResponse(), out body);
            Assert.Equal(Header(StringTable.GetString(1512)), response.Headers[StringTable.GetString(1416)]);
            file._location = "/x/saved.lic";
            response = Respond(r => file.WriteToResponse(), out body);
            Assert.Equal(Header("saved.lic"), response.Headers[StringTable.GetString(1416)]);
        }

        [Fact]
        public void WriteToResponse_RefusesUnbufferedOutput() {
            LicenseFile file = StorageTests.NewFile();
            string body;
            Respond(r => {
                // With buffering off, WriteToResponse throws and writes nothing, so the body below
                // stays empty.
                r.BufferOutput = false;
                Assert.Throws<SecureLicenseException>(() => file.WriteToResponse("app.lic"));
            }, out body);
            Assert.Equal("", body);
        }
    }
}
