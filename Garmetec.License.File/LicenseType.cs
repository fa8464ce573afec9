/*
 * License kinds passed to and returned by native calls; InvalidLicenseType is -1, outside the 0 to
 * 3 range.
 */
namespace Garmetec.License.File
{
    public enum LicenseType
    {
        OpenLnsActivation = 0,
        OpenLnsCTActivation = 1,
        BacnetRouterActivation = 2,
        LumInsightLicense = 3,
        InvalidLicenseType = -1
    }
}
