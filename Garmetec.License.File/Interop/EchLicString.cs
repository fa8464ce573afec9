/*
 * Copies a native string pointer into a managed string before releasing the native memory,
 * returning the copy.
 */
using System;
using System.Runtime.InteropServices;

namespace Garmetec.License.File.Interop
{
    static class EchLicString
    {
        public static string Get(ref IntPtr pString)
        {
            string s = Marshal.PtrToStringAuto(pString);
            LicInterop.FreeLicenseString(ref pString);
            return s;
        }
    }
}
