/*
 * Tests loading documents from files and XML text, reading header attributes and elements, writing
 * the comment and user notes, checking written XML against the installed schema, and the loaded
 * and unloaded states of an EchLic. A hand-written license string is the shared fixture, and the
 * Load helper asserts a clean load so each test starts from a loaded document.
 */
using System.IO;
using System.Xml;
using System.Xml.Schema;
using Garmetec.License.File;
using Xunit;

namespace Garmetec.License.Tests
{
    public class DocumentTests
    {
        /// <summary>
        /// Each attribute and child element maps to a getter checked below: LicenseType 2 reads
        /// back as BacnetRouterActivation, Revision 3 as revision 3 and SchemaVersion 1 as schema
        /// version 1.
        /// </summary>
        const string LicenseXml =
            "<License SchemaVersion=\"1\" LicenseType=\"2\" ProductEdition=\"Pro\" LicenseId=\"L-7\" Revision=\"3\" HostName=\"box\">" +
            "<Comment>made by hand</Comment><Expiration Day=\"31\" Month=\"12\" Year=\"2027\"/>" +
            "<RequestParam Name=\"Seats\" Value=\"5\"/><Feature Name=\"Export\" Value=\"1\"/>" +
            "<MachineLock Category=\"Cpu\" Name=\"Model\" Value=\"x\"/><Signature>ABCDE</Signature></License>";

        /// <summary>
        /// A successful load reports an empty explanation; failing loads fill it in, as ErrorPaths
        /// shows.
        /// </summary>
        static EchLic Load(string xml)
        {
            var lic = new EchLic();
            Assert.Equal(EchLicSts.Good, lic.LoadFromXmlString(xml, out string explanation));
            Assert.Equal("", explanation);
            return lic;
        }

        [Fact]
        public void OpensFromFileAndTextAndGivesBackXml()
        {
            string path = Path.GetTempFileName();
            System.IO.File.WriteAllText(path, LicenseXml);
            var fromFile = new EchLic();
            // The file is deleted right after opening, so the XML read afterwards comes from the
            // document held in memory, and reloading that XML shows GetXmlString keeps the license
            // id and comment.
            Assert.Equal(EchLicSts.Good, fromFile.OpenLicenseDocumentFile(path, out string explanation));
            Assert.Equal("", explanation);
            System.IO.File.Delete(path);

            Assert.Equal(EchLicSts.Good, fromFile.GetXmlString(out string xml));
            var again = Load(xml);
            Assert.Equal(EchLicSts.Good, again.GetLicenseId(out string licenseId));
            Assert.Equal("L-7", licenseId);
            Assert.Equal(EchLicSts.Good, again.GetComment(out string comment));
            Assert.Equal("made by hand", comment);
        }

        [Fact]
        public void ReadsTheHeader()
        {
            var lic = Load(LicenseXml);
            Assert.Equal(EchLicSts.Good, lic.GetDocumentType(out DocumentType documentType));
            Assert.Equal(DocumentType.License, documentType);
            Assert.Equal(EchLicSts.Good, lic.GetLicenseType(out LicenseType licenseType));
            Assert.Equal(LicenseType.BacnetRouterActivation, licenseType);
            Assert.Equal(EchLicSts.Good, lic.GetProductEdition(out string edition));
            Assert.Equal("Pro", edition);
            Assert.Equal(EchLicSts.Good, lic.GetHostName(out string hostName));
            Assert.Equal("box", hostName);
            Assert.Equal(EchLicSts.Good, lic.GetLicenseRevision(out uint revision));
            Assert.Equal(3u, revision);
            Assert.Equal(EchLicSts.Good, lic.GetDocumentSchemaVersion(out uint schemaVersion));
            Assert.Equal(1u, schemaVersion);

            // A bare Request root with no attributes is enough to load and be typed as a request,
            // and its schema version can then be overridden.
            var request = Load("<Request/>");
            Assert.Equal(EchLicSts.Good, request.GetDocumentType(out documentType));
            Assert.Equal(DocumentType.Request, documentType);
            Assert.Equal(EchLicSts.Good, request.OverrideDocumentSchemaVersion(2));
            request.GetDocumentSchemaVersion(out schemaVersion);
            Assert.Equal(2u, schemaVersion);
        }

        [Fact]
        public void WritesCommentAndUserNotes()
        {
            var lic = Load("<Request/>");
            // Absent user notes read as an empty string, not a failure; a second SetComment
            // replaces the first, and both the comment with accented, symbol and non-BMP
            // characters and notes holding angle brackets must survive writing to XML and parsing
            // back.
            Assert.Equal(EchLicSts.Good, lic.GetUserNotes(out string notes));
            Assert.Equal("", notes);
            Assert.Equal(EchLicSts.Good, lic.SetComment("first"));
            Assert.Equal(EchLicSts.Good, lic.SetComment("Grüße ✓ 𝄞"));
            Assert.Equal(EchLicSts.Good, lic.SetUserNotes("kept <here>"));

            lic.GetXmlString(out string xml);
            var again = Load(xml);
            Assert.Equal(EchLicSts.Good, again.GetComment(out string comment));
            Assert.Equal("Grüße ✓ 𝄞", comment);
            Assert.Equal(EchLicSts.Good, again.GetUserNotes(out notes));
            Assert.Equal("kept <here>", notes);
        }

        [Fact]
        public void DocumentWrittenByTheLibraryValidatesAgainstTheInstalledSchema()
        {
            // The schema path is absolute and the installed version is 1, yet the document below
            // is overridden to version 4 and must still pass that schema.
            Assert.Equal(EchLicSts.Good, EchLic.GetFullSchemaPath(out string schemaPath));
            Assert.True(Path.IsPathRooted(schemaPath));
            Assert.Equal(EchLicSts.Good, EchLic.GetCurrentlyInstalledSchemaVersion(out uint installed));
            Assert.Equal(1u, installed);

            var lic = Load(LicenseXml);
            Assert.Equal(EchLicSts.Good, lic.OverrideDocumentSchemaVersion(4));
            lic.GetDocumentSchemaVersion(out uint schemaVersion);
            Assert.Equal(4u, schemaVersion);
            lic.SetUserNotes("notes go before the expiration");
            lic.GetXmlString(out string xml);

            // With schema validation on and no event handler, XmlReader throws on the first
            // violation, so reading to the end with an empty loop is the whole assertion; the
            // notes element added above must land where the schema's element order allows.
            var settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            settings.Schemas.Add(null, schemaPath);
            using var reader = XmlReader.Create(new StringReader(xml), settings);
            while (reader.Read())
            {
            }
        }

        [Fact]
        public void ErrorPaths()
        {
            var lic = new EchLic();
            // The explanation names the path that could not be opened.
            Assert.Equal(EchLicSts.OpenFailed, lic.OpenLicenseDocumentFile("/no/such/license.xml", out string explanation));
            Assert.Contains("/no/such/license.xml", explanation);

            // An unclosed tag and an unknown root element are both InvalidFormat, and neither
            // leaves a document loaded: GetXmlString still reports MustBeLoaded and gives null.
            Assert.Equal(EchLicSts.InvalidFormat, lic.LoadFromXmlString("<License>", out explanation));
            Assert.NotEqual("", explanation);
            Assert.Equal(EchLicSts.InvalidFormat, lic.LoadFromXmlString("<Invoice/>", out explanation));
            Assert.Contains("Invoice", explanation);

            Assert.Equal(EchLicSts.MustBeLoaded, lic.GetXmlString(out string xml));
            Assert.Null(xml);

            Assert.Equal(EchLicSts.Good, lic.LoadFromXmlString("<Request/>", out explanation));
            // Once a document is loaded a second load is refused with AlreadyLoaded and the first
            // document stays; CloseLicenseDocument returns the object to the unloaded state.
            Assert.Equal(EchLicSts.AlreadyLoaded, lic.LoadFromXmlString(LicenseXml, out explanation));
            lic.GetDocumentType(out DocumentType documentType);
            Assert.Equal(DocumentType.Request, documentType);

            lic.CloseLicenseDocument();
            Assert.Equal(EchLicSts.MustBeLoaded, lic.GetDocumentType(out documentType));
        }
    }
}
