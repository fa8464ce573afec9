/*
 * Declares the native enumerator entry points, each bound by EntryPoint to a differently named
 * exported function and called with the cdecl convention. Create and Free take the handle by
 * reference so the native side can set it; Next hands back a path pointer that EchLicEnumerator
 * copies and releases through EchLicString.Get.
 */
using System;
using System.Runtime.InteropServices;

namespace Garmetec.License.File.Interop
{
    static class EchLicEnumeratorInterop
    {
        [DllImport("CLicenseUtil.dll", EntryPoint="CreateLicenseEnumerator", CallingConvention=CallingConvention.Cdecl)]
        public static extern EchLicSts Create(ref int pHIterator);

        [DllImport("CLicenseUtil.dll", EntryPoint="FreeLicenseEnumerator", CallingConvention=CallingConvention.Cdecl)]
        public static extern void Free(ref int pHIterator);

        [DllImport("CLicenseUtil.dll", EntryPoint="GetInstalledLicenseCount", CallingConvention=CallingConvention.Cdecl)]
        public static extern EchLicSts GetInstalledLicenseCount(out uint licenseCount);

        [DllImport("CLicenseUtil.dll", EntryPoint="GetNextLicense", CallingConvention=CallingConvention.Cdecl)]
        public static extern EchLicSts Next(int hIterator, out IntPtr pSzPathName, out LicenseType licenseType);

        [DllImport("CLicenseUtil.dll", EntryPoint="ResetLicenseEnumerator", CallingConvention=CallingConvention.Cdecl)]
        public static extern EchLicSts Reset(int hIterator);
    }
}
