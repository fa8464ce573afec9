using System;
using System.IO;
using Garmetec.License.File;

namespace Garmetec.License.Example
{
    /// <summary>
    /// A caller's part: makes a license request on this machine and a license from it, then shows
    /// the license, this machine's manual lock code and what validation says of the license.
    /// </summary>
    static class Program
    {
        static void Check(EchLicSts status, string call)
        {
            if (status != EchLicSts.Good)
                throw new InvalidOperationException(call + " returned " + status);
        }

        static void Main()
        {
            string folder = AppContext.BaseDirectory;

            var request = new EchLic();
            Check(request.CreateRequest(LicenseType.OpenLnsActivation, "Standard", "EX-0001"), "CreateRequest");
            Check(request.SetRequestParam("Seats", "5"), "SetRequestParam");
            Check(request.SetFeature("Export", "1"), "SetFeature");
            Check(request.SaveRequest(Path.Combine(folder, "request.xml")), "SaveRequest");

            var license = new EchLic();
            Check(license.CreateLicense(request, "EX-0001", 1), "CreateLicense");
            Check(license.SetExpirationDateInDays(365), "SetExpirationDateInDays");
            Check(license.SaveLicense(Path.Combine(folder, "license.xml")), "SaveLicense");

            Check(license.GetXmlString(out string xml), "GetXmlString");
            Console.WriteLine(xml);
            Check(EchLic.GenerateManualMachineLockCode(out string code), "GenerateManualMachineLockCode");
            Console.WriteLine("This machine's manual lock code: " + code);
            EchLicSts status = license.ValidateLicense(out string explanation);
            Console.WriteLine("ValidateLicense: " + status + " (" + explanation + ")");
        }
    }
}
