/*
 * Exercises activation: requests and licenses built from manual lock codes, comparing requests
 * with lock codes, manual signing, the order of checks in ValidateLicense, refusals from the
 * license server, and license comparison that ignores user notes. Each test builds its documents
 * in memory through EchLic and judges them only by returned status codes and read-back fields,
 * without saving a file.
 */
using Garmetec.License.File;
using Xunit;

namespace Garmetec.License.Tests
{
    public class ActivationTests
    {
        /// <summary>
        /// A well-formed code of three five-letter groups that never matches this machine, used
        /// wherever a lock mismatch is wanted, as the MachineLockInvalid results below show.
        /// </summary>
        const string OtherMachineCode = "00000-00000-00000";

        /// <summary>
        /// Asserting success here makes a failed code generation show up at its source rather than
        /// as a puzzling mismatch in a later assertion.
        /// </summary>
        static string ThisMachineCode()
        {
            Assert.Equal(EchLicSts.Good, EchLic.GenerateManualMachineLockCode(out string code));
            return code;
        }

        // A license made from a request on this machine, expiring in 30 days, and unsigned.
        static EchLic LicenseMadeHere()
        {
            var request = new EchLic();
            Assert.Equal(EchLicSts.Good, request.CreateRequest(LicenseType.OpenLnsActivation, "Pro", "L-1"));
            var lic = new EchLic();
            Assert.Equal(EchLicSts.Good, lic.CreateLicense(request, "L-1", 1));
            Assert.Equal(EchLicSts.Good, lic.SetExpirationDateInDays(30));
            return lic;
        }

        [Fact]
        public void ActivatesManually()
        {
            string code = ThisMachineCode();
            Assert.False(EchLic.ValidateEncodedStringFormat(code, out int start, out int end));
            // For a three-group code the out values mark the middle group: in "ABCDE-AB1I2-XYZWV"
            // it starts at index 6, just after "ABCDE-", and ends at 11, one past its last
            // character.
            Assert.True(EchLic.ValidateEncodedStringFormat("ABCDE-AB1I2-XYZWV", out start, out end));
            Assert.Equal((6, 11), (start, end));
            Assert.True(EchLic.ValidateEncodedStringFormat("", out start, out end));
            Assert.Equal((0, 0), (start, end));

            var request = new EchLic();
            // A manual request stores the given code as its Manual/Code lock, leaves the host name
            // empty and takes its schema version from the argument, 7 here, rather than from the
            // installed schema.
            Assert.Equal(EchLicSts.Good, request.CreateManualRequest(LicenseType.LumInsightLicense, 7, "Pro", "L-3", code));
            request.GetMachineLock("Manual", "Code", out string lockCode);
            request.GetHostName(out string hostName);
            request.GetDocumentSchemaVersion(out uint schemaVersion);
            Assert.Equal((code, "", 7u), (lockCode, hostName, schemaVersion));
            Assert.Equal(EchLicSts.Good, request.CompareRequestWithManualLock(code));

            var lic = new EchLic();
            Assert.Equal(EchLicSts.Good, lic.CreateManualLicense(LicenseType.LumInsightLicense, 7, "Pro", "L-3", 2, code));
            lic.GetDocumentType(out DocumentType documentType);
            Assert.Equal(DocumentType.License, documentType);
            // A manual license starts with an empty signature, and SignManualLicense stores the
            // given code unchanged as the signature text.
            lic.GetLicenseSignature(out string signature);
            Assert.Equal("", signature);
            Assert.Equal(EchLicSts.Good, lic.SignManualLicense("ABCDE-FGHJK"));
            lic.GetLicenseSignature(out signature);
            Assert.Equal("ABCDE-FGHJK", signature);
        }

        [Fact]
        public void ComparesARequestMadeHereWithManualLockCodes()
        {
            var request = new EchLic();
            request.CreateRequest(LicenseType.OpenLnsActivation, "Pro", "L-1");
            // A well-formed code that differs from this machine's gives MachineLockInvalid, while
            // a short code or one in lowercase fails earlier as BadMachineLockCode, and the same
            // format rule holds when creating a manual request.
            Assert.Equal(EchLicSts.Good, request.CompareRequestWithManualLock(ThisMachineCode()));
            Assert.Equal(EchLicSts.MachineLockInvalid, request.CompareRequestWithManualLock(OtherMachineCode));
            Assert.Equal(EchLicSts.BadMachineLockCode, request.CompareRequestWithManualLock("ABCDE-FGH"));
            Assert.Equal(EchLicSts.BadMachineLockCode, new EchLic().CreateManualRequest(
                LicenseType.OpenLnsActivation, 1, "Pro", "L-1", "abcde-fghjk"));

            var lic = LicenseMadeHere();
            // Comparing with a lock code works only on requests, and SignManualLicense rejects
            // text that is not in code form with InvalidFormat.
            Assert.Equal(EchLicSts.InvalidDocumentType, lic.CompareRequestWithManualLock(ThisMachineCode()));
            Assert.Equal(EchLicSts.InvalidFormat, lic.SignManualLicense("not a code"));
        }

        [Fact]
        public void ValidateLicenseChecksTypeExpiryLocksAndSignatureInOrder()
        {
            var lic = LicenseMadeHere();
            // A license made here and expiring in 30 days gets past the type, expiry and lock
            // checks and stops at the missing signature; the explanation begins with the name of
            // the check that failed.
            Assert.Equal(EchLicSts.LicenseSignatureInvalid, lic.ValidateLicense(out string explanation));
            Assert.StartsWith("signature", explanation);

            var request = new EchLic();
            request.CreateRequest(LicenseType.OpenLnsActivation, "Pro", "L-1");
            // A request fails the very first check, the document type.
            Assert.Equal(EchLicSts.InvalidDocumentType, request.ValidateLicense(out explanation));
            Assert.StartsWith("document type", explanation);

            // Expiry is checked before machine locks: a license locked to another machine still
            // reports LicenseExpired while its date lies in the past, and once the date is moved
            // to today the lock check fails instead, naming the lock as Category/Name.
            var expired = LicenseMadeHere();
            expired.SetMachineLock("Os", "MachineId", "another machine");
            expired.SetExpirationDate(1, 1, 2020);
            Assert.Equal(EchLicSts.LicenseExpired, expired.ValidateLicense(out explanation));
            Assert.StartsWith("expiration", explanation);
            expired.SetExpirationDateInDays(0);
            Assert.Equal(EchLicSts.MachineLockInvalid, expired.ValidateLicense(out explanation));
            Assert.Contains("Os/MachineId", explanation);

            var manual = new EchLic();
            // A manual license's Manual/Code lock is matched against this machine's code; once it
            // matches, validation reaches the signature and reports KeyNotInstalled rather than
            // LicenseSignatureInvalid.
            manual.CreateManualLicense(LicenseType.OpenLnsActivation, 1, "Pro", "L-1", 1, OtherMachineCode);
            manual.SignManualLicense("ABCDE-FGHJK");
            Assert.Equal(EchLicSts.MachineLockInvalid, manual.ValidateLicense(out explanation));
            manual.SetMachineLock("Manual", "Code", ThisMachineCode());
            Assert.Equal(EchLicSts.KeyNotInstalled, manual.ValidateLicense(out explanation));
            Assert.StartsWith("signature", explanation);
        }

        [Fact]
        public void ServersRefuse()
        {
            var lic = LicenseMadeHere();
            // The server is reached, so contactSucceeded is true, yet it refuses the license; a
            // failed SignLicense leaves the signature empty.
            Assert.Equal(EchLicSts.ServerValidationFailed, lic.ValidateWithServer(out bool contactSucceeded));
            Assert.True(contactSucceeded);
            Assert.Equal(EchLicSts.FailedToSignLicense, lic.SignLicense("admin", "secret"));
            lic.GetLicenseSignature(out string signature);
            Assert.Equal("", signature);
        }

        [Fact]
        public void ComparesLicensesWithoutTheirUserNotes()
        {
            // The first XML plays the server's copy and the second the client's; CompareLicenses
            // treats them as equal when only user notes differ, reports a changed feature value as
            // a mismatch, and gives InvalidFormat for XML it cannot parse.
            var lic = LicenseMadeHere();
            lic.SetFeature("Export", "1");
            lic.GetXmlString(out string server);
            lic.SetUserNotes("the client's own notes");
            lic.GetXmlString(out string client);
            Assert.Equal(EchLicSts.Good, EchLic.CompareLicenses(server, client));

            lic.SetFeature("Export", "2");
            lic.GetXmlString(out client);
            Assert.Equal(EchLicSts.LicenseContentMismatch, EchLic.CompareLicenses(server, client));
            Assert.Equal(EchLicSts.InvalidFormat, EchLic.CompareLicenses(server, "<License>"));
        }
    }
}
