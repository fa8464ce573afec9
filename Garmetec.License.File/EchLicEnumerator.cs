/*
 * Enumerates installed licenses through a native enumerator handle created in the constructor and
 * released in the finalizer. Next returns one license path and type per call, copying and
 * releasing the native path string; Reset passes the handle to the native reset, and the static
 * count needs no handle.
 */
using System;
using Garmetec.License.File.Interop;

namespace Garmetec.License.File
{
    public class EchLicEnumerator
    {
        private int m_hEnumerator;

        public EchLicEnumerator()
        {
            m_hEnumerator = 0;
            EchLicEnumeratorInterop.Create(ref m_hEnumerator);
        }

        ~EchLicEnumerator()
        {
            EchLicEnumeratorInterop.Free(ref m_hEnumerator);
        }

        public static EchLicSts GetInstalledLicenseCount(out uint licenseCount)
        {
            return EchLicEnumeratorInterop.GetInstalledLicenseCount(out licenseCount);
        }

        public EchLicSts Next(out String pathName, out LicenseType licenseType)
        {
            IntPtr pPathName;
            EchLicSts rStatus = EchLicEnumeratorInterop.Next(m_hEnumerator, out pPathName, out licenseType);
            pathName = EchLicString.Get(ref pPathName);
            return rStatus;
        }

        public EchLicSts Reset()
        {
            return EchLicEnumeratorInterop.Reset(m_hEnumerator);
        }
    }
}
