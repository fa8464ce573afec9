/*
 * Tests the store of installed licenses: installing, counting, enumerating in file order, opening
 * by license type, and deleting by type or by path. Files are put in place with SaveLicense
 * directly into the Licenses folder, and Dispose removes that folder after each test.
 */
using System;
using System.IO;
using Garmetec.License.File;
using Xunit;

namespace Garmetec.License.Tests
{
    // The only tests that touch the store, Licenses beside the stand-in library. No license passes
    // validation, so they begin behind it: licenses are saved straight into the store.
    public class InstalledLicenseTests : IDisposable
    {
        /// <summary>
        /// Files saved here are the ones the enumerator, OpenInstalledLicense and DeleteLicense
        /// find, as the second test shows.
        /// </summary>
        static readonly string Store = Path.Combine(AppContext.BaseDirectory, "Licenses");

        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so every test
        /// starts without a store.
        /// </summary>
        public void Dispose()
        {
            if (Directory.Exists(Store))
                Directory.Delete(Store, true);
        }

        static EchLic NewLicense(LicenseType licenseType, string licenseId)
        {
            var request = new EchLic();
            Assert.Equal(EchLicSts.Good, request.CreateRequest(licenseType, "Pro", licenseId));
            var lic = new EchLic();
            Assert.Equal(EchLicSts.Good, lic.CreateLicense(request, licenseId, 1));
            return lic;
        }

        [Fact]
        public void InstallValidatesFirstAndInstallsNothingThatFails()
        {
            var lic = NewLicense(LicenseType.OpenLnsActivation, "L-1");
            // Installing runs validation first; the unsigned license fails the signature check and
            // no file appears in the store.
            Assert.Equal(EchLicSts.LicenseSignatureInvalid, lic.InstallLicense(out string explanation));
            Assert.StartsWith("signature", explanation);
            Assert.False(System.IO.File.Exists(Path.Combine(Store, "0.xml")));
        }

        [Fact]
        public void EnumeratesOpensAndDeletesInstalledLicenses()
        {
            Directory.CreateDirectory(Store);
            // Only 0.xml and 3.xml exist; the enumerator returns them in that order, skipping the
            // missing numbers, and reports LicenseNotFound past the end until Reset starts it
            // over.
            string first = Path.Combine(Store, "0.xml"), last = Path.Combine(Store, "3.xml");
            Assert.Equal(EchLicSts.Good, NewLicense(LicenseType.OpenLnsActivation, "L-0").SaveLicense(first));
            Assert.Equal(EchLicSts.Good, NewLicense(LicenseType.LumInsightLicense, "L-3").SaveLicense(last));

            Assert.Equal(EchLicSts.Good, EchLicEnumerator.GetInstalledLicenseCount(out uint count));
            Assert.Equal(2u, count);
            var installed = new EchLicEnumerator();
            Assert.Equal(EchLicSts.Good, installed.Next(out string path, out LicenseType licenseType));
            Assert.Equal((first, LicenseType.OpenLnsActivation), (path, licenseType));
            Assert.Equal(EchLicSts.Good, installed.Next(out path, out licenseType));
            Assert.Equal((last, LicenseType.LumInsightLicense), (path, licenseType));
            Assert.Equal(EchLicSts.LicenseNotFound, installed.Next(out path, out licenseType));
            Assert.Equal(EchLicSts.Good, installed.Reset());
            installed.Next(out path, out licenseType);
            Assert.Equal(first, path);

            var lic = new EchLic();
            // Opening by type finds the file that holds that type, here 3.xml with id L-3.
            Assert.Equal(EchLicSts.Good, lic.OpenInstalledLicense(LicenseType.LumInsightLicense, out string explanation));
            lic.GetLicenseId(out string licenseId);
            Assert.Equal("L-3", licenseId);

            // Deleting by type and by path each remove one file; repeating them gives
            // LicenseNotFound and BadLicensePath, and opening a deleted type fails with an
            // explanation.
            Assert.Equal(EchLicSts.Good, EchLic.DeleteLicense(LicenseType.OpenLnsActivation));
            Assert.Equal(EchLicSts.Good, EchLic.DeleteLicenseFile(last));
            EchLicEnumerator.GetInstalledLicenseCount(out count);
            Assert.Equal(0u, count);

            Assert.Equal(EchLicSts.LicenseNotFound, new EchLic().OpenInstalledLicense(LicenseType.OpenLnsActivation, out explanation));
            Assert.NotEqual("", explanation);
            Assert.Equal(EchLicSts.LicenseNotFound, EchLic.DeleteLicense(LicenseType.OpenLnsActivation));
            Assert.Equal(EchLicSts.BadLicensePath, EchLic.DeleteLicenseFile(last));
        }
    }
}
