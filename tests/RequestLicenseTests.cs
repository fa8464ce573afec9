/*
 * Tests requests made on this machine and licenses made from them: request parameters, features
 * and machine locks, saving and reopening, copying into a license, the expiration date and error
 * statuses. NewRequest gives a fresh OpenLnsCTActivation request, and Reopen loads a saved file
 * and deletes it at once, so later checks read only the in-memory document. The machine-lock test
 * reads /etc/machine-id and /proc/cpuinfo, so it needs a Linux host.
 */
using System;
using System.IO;
using System.Linq;
using Garmetec.License.File;
using Xunit;

namespace Garmetec.License.Tests
{
    public class RequestLicenseTests
    {
        static EchLic NewRequest()
        {
            var request = new EchLic();
            Assert.Equal(EchLicSts.Good, request.CreateRequest(LicenseType.OpenLnsCTActivation, "Pro", "L-1"));
            return request;
        }

        static EchLic Reopen(string path)
        {
            var lic = new EchLic();
            Assert.Equal(EchLicSts.Good, lic.OpenLicenseDocumentFile(path, out string explanation));
            System.IO.File.Delete(path);
            return lic;
        }

        [Fact]
        public void MakesAndSavesARequestOnThisMachine()
        {
            var request = NewRequest();
            // Setting Seats again replaces its value instead of adding a second entry, so the walk
            // below sees exactly two parameters, Seats=6 and Site=North.
            Assert.Equal(EchLicSts.Good, request.SetRequestParam("Seats", "5"));
            Assert.Equal(EchLicSts.Good, request.SetRequestParam("Site", "North"));
            Assert.Equal(EchLicSts.Good, request.SetRequestParam("Seats", "6"));
            string path = Path.GetTempFileName();
            Assert.Equal(EchLicSts.Good, request.SaveRequest(path));

            var saved = Reopen(path);
            saved.GetDocumentType(out DocumentType documentType);
            Assert.Equal(DocumentType.Request, documentType);
            saved.GetLicenseType(out LicenseType licenseType);
            Assert.Equal(LicenseType.OpenLnsCTActivation, licenseType);
            saved.GetHostName(out string hostName);
            // CreateRequest takes the host name from Dns.GetHostName and the schema version from
            // the installed schema.
            Assert.Equal(System.Net.Dns.GetHostName(), hostName);
            EchLic.GetCurrentlyInstalledSchemaVersion(out uint installed);
            saved.GetDocumentSchemaVersion(out uint schemaVersion);
            Assert.Equal(installed, schemaVersion);
            Assert.Equal(EchLicSts.Good, saved.GetRequestParam("Site", out string value));
            Assert.Equal("North", value);

            // A walk starts from null; each call takes the previous name and returns the next
            // pair, and after the last pair it returns NodeNotFound with name set to null.
            Assert.Equal(EchLicSts.Good, saved.GetNextRequestParam(null, out string name, out value));
            Assert.Equal(("Seats", "6"), (name, value));
            Assert.Equal(EchLicSts.Good, saved.GetNextRequestParam(name, out name, out value));
            Assert.Equal(("Site", "North"), (name, value));
            Assert.Equal(EchLicSts.NodeNotFound, saved.GetNextRequestParam(name, out name, out value));
            Assert.Null(name);
        }

        [Fact]
        public void SetsAndWalksFeatures()
        {
            var lic = NewRequest();
            Assert.Equal(EchLicSts.Good, lic.SetFeature("Export", "1"));
            Assert.Equal(EchLicSts.Good, lic.SetFeature("Points", "100"));
            // Features follow the same replace rule, and an empty string starts a feature walk
            // just as null does for parameters.
            Assert.Equal(EchLicSts.Good, lic.SetFeature("Export", "0"));
            Assert.Equal(EchLicSts.Good, lic.GetFeature("Export", out string value));
            Assert.Equal("0", value);

            Assert.Equal(EchLicSts.Good, lic.GetNextFeature("", out string name, out value));
            Assert.Equal(("Export", "0"), (name, value));
            Assert.Equal(EchLicSts.Good, lic.GetNextFeature(name, out name, out value));
            Assert.Equal(("Points", "100"), (name, value));
            Assert.Equal(EchLicSts.NodeNotFound, lic.GetNextFeature(name, out name, out value));
        }

        [Fact]
        public void RequestCarriesThisMachinesLocksAndWalksThemByCategoryAndName()
        {
            var lic = NewRequest();
            // The Os/MachineId lock must equal /etc/machine-id trimmed, and Cpu/Model the text
            // after the first colon of the first "model name" line in /proc/cpuinfo; where no such
            // line exists, model is null and the assertion compares the value with itself.
            string machineId = System.IO.File.ReadAllText("/etc/machine-id").Trim();
            string model = System.IO.File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("model name"))
                ?.Split(':', 2)[1].Trim();
            Assert.Equal(EchLicSts.Good, lic.GetMachineLock("Os", "MachineId", out string value));
            Assert.Equal(machineId, value);
            Assert.Equal(EchLicSts.Good, lic.GetMachineLock("Cpu", "Model", out value));
            Assert.Equal(model ?? value, value);

            // A new name within a category is added as a third lock, while an existing category
            // and name only has its value replaced; lock walks take the previous category and name
            // and start from nulls.
            Assert.Equal(EchLicSts.Good, lic.SetMachineLock("Os", "Model", "custom"));
            Assert.Equal(EchLicSts.Good, lic.SetMachineLock("Cpu", "Model", "other"));
            Assert.Equal(EchLicSts.Good, lic.GetNextMachineLock(null, null, out string category, out string name, out value));
            Assert.Equal(("Cpu", "Model", "other"), (category, name, value));
            Assert.Equal(EchLicSts.Good, lic.GetNextMachineLock(category, name, out category, out name, out value));
            Assert.Equal(("Os", "MachineId", machineId), (category, name, value));
            Assert.Equal(EchLicSts.Good, lic.GetNextMachineLock(category, name, out category, out name, out value));
            Assert.Equal(("Os", "Model", "custom"), (category, name, value));
            Assert.Equal(EchLicSts.NodeNotFound, lic.GetNextMachineLock(category, name, out category, out name, out value));
        }

        [Fact]
        public void MakesAndSavesALicenseFromARequest()
        {
            var request = NewRequest();
            request.SetRequestParam("Seats", "5");
            request.SetFeature("Export", "1");
            request.SetComment("not copied");
            var lic = new EchLic();
            // CreateLicense takes the id and revision from its arguments and copies the type,
            // edition, parameters, features and machine locks from the request, but not the
            // comment; the request keeps its own id, L-1.
            Assert.Equal(EchLicSts.Good, lic.CreateLicense(request, "L-2", 4));
            Assert.Equal(EchLicSts.Good, request.GetLicenseId(out string requestId));
            Assert.Equal("L-1", requestId);
            string path = Path.GetTempFileName();
            Assert.Equal(EchLicSts.Good, lic.SaveLicense(path));

            var saved = Reopen(path);
            saved.GetDocumentType(out DocumentType documentType);
            Assert.Equal(DocumentType.License, documentType);
            saved.GetLicenseType(out LicenseType licenseType);
            Assert.Equal(LicenseType.OpenLnsCTActivation, licenseType);
            saved.GetLicenseId(out string licenseId);
            saved.GetLicenseRevision(out uint revision);
            saved.GetProductEdition(out string edition);
            Assert.Equal(("L-2", 4u, "Pro"), (licenseId, revision, edition));
            Assert.Equal(EchLicSts.Good, saved.GetRequestParam("Seats", out string value));
            Assert.Equal("5", value);
            Assert.Equal(EchLicSts.Good, saved.GetFeature("Export", out value));
            Assert.Equal("1", value);
            request.GetMachineLock("Os", "MachineId", out string machineId);
            Assert.Equal(EchLicSts.Good, saved.GetMachineLock("Os", "MachineId", out value));
            Assert.Equal(machineId, value);
            saved.GetComment(out string comment);
            Assert.Equal("", comment);
        }

        [Fact]
        public void SetsAndReadsTheExpiration()
        {
            var lic = NewRequest();
            // A new request has no expiration, so expires is false.
            Assert.Equal(EchLicSts.Good, lic.GetLicenseExpiration(out bool expires, out bool expired,
                out uint daysLeft, out uint day, out uint month, out uint year));
            Assert.False(expires);

            // Dates count from today in UTC: 10 days ahead gives daysLeft 10 and that date's day,
            // month and year.
            Assert.Equal(EchLicSts.Good, lic.SetExpirationDateInDays(10));
            lic.GetLicenseExpiration(out expires, out expired, out daysLeft, out day, out month, out year);
            DateTime date = DateTime.UtcNow.Date.AddDays(10);
            Assert.Equal((true, false, 10u), (expires, expired, daysLeft));
            Assert.Equal(((uint)date.Day, (uint)date.Month, (uint)date.Year), (day, month, year));

            // An expiration of today is not yet expired and leaves 0 days.
            lic.SetExpirationDateInDays(0);
            lic.GetLicenseExpiration(out expires, out expired, out daysLeft, out day, out month, out year);
            Assert.Equal((true, false, 0u), (expires, expired, daysLeft));

            // 2400 is divisible by 400 and so a leap year, which makes 29 February valid; daysLeft
            // is the whole number of days from today's UTC date.
            Assert.Equal(EchLicSts.Good, lic.SetExpirationDate(29, 2, 2400));
            lic.GetLicenseExpiration(out expires, out expired, out daysLeft, out day, out month, out year);
            Assert.Equal((uint)(new DateTime(2400, 2, 29) - DateTime.UtcNow.Date).TotalDays, daysLeft);
            Assert.Equal((29u, 2u, 2400u), (day, month, year));
        }

        [Fact]
        public void ErrorPaths()
        {
            var lic = new EchLic();
            // Neither 4 nor InvalidLicenseType is accepted as a request type; the failed calls
            // leave lic empty, so it can still become a license below.
            Assert.Equal(EchLicSts.UnexpectedLicenseType, lic.CreateRequest((LicenseType)4, "Pro", "L-1"));
            Assert.Equal(EchLicSts.UnexpectedLicenseType, lic.CreateRequest(LicenseType.InvalidLicenseType, "Pro", "L-1"));

            var request = NewRequest();
            // Missing lookups report NodeNotFound with a null value, and an unknown previous name
            // also ends a walk with NodeNotFound.
            Assert.Equal(EchLicSts.NodeNotFound, request.GetFeature("Missing", out string value));
            Assert.Null(value);
            Assert.Equal(EchLicSts.NodeNotFound, request.GetMachineLock("Os", "Missing", out value));
            Assert.Equal(EchLicSts.NodeNotFound, request.GetNextRequestParam("Missing", out string name, out value));

            Assert.Equal(EchLicSts.Good, lic.CreateLicense(request, "L-1", 1));
            // Only a request can be the source of a license. Saving a document as the wrong kind
            // is refused before anything is written, checked on a fresh unique path, and a missing
            // folder gives FailedToSaveFile.
            Assert.Equal(EchLicSts.InvalidDocumentType, new EchLic().CreateLicense(lic, "L-1", 1));
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            Assert.Equal(EchLicSts.InvalidDocumentType, lic.SaveRequest(path));
            Assert.Equal(EchLicSts.InvalidDocumentType, request.SaveLicense(path));
            Assert.False(System.IO.File.Exists(path));
            Assert.Equal(EchLicSts.FailedToSaveFile, lic.SaveLicense("/no/such/folder/license.xml"));

            // 31 February is rejected as InvalidExpiration, while a past date is accepted and
            // reads back as expired with 0 days left.
            Assert.Equal(EchLicSts.InvalidExpiration, lic.SetExpirationDate(31, 2, 2030));
            Assert.Equal(EchLicSts.Good, lic.SetExpirationDate(1, 1, 2020));
            lic.GetLicenseExpiration(out bool expires, out bool expired, out uint daysLeft,
                out uint day, out uint month, out uint year);
            Assert.Equal((true, true, 0u), (expires, expired, daysLeft));
        }
    }
}
