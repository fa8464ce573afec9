/*
 * Declares the native functions used to open, create, inspect, validate, sign, save and install
 * license and request documents. Every function here uses the Cdecl convention. All of them load
 * from CLicenseUtil.dll except SignLicense, which comes from CServerLicenseUtil.dll. An open
 * document is addressed by an int handle: the opening, loading and creating calls write it through
 * a ref int, and the other calls take it by value. Input strings cross as UTF-16 pointers, string
 * results come back as raw IntPtr values to copy and then pass to FreeLicenseString, and most
 * calls report their outcome as an EchLicSts value instead of throwing.
 */
using System;
using System.Runtime.InteropServices;

namespace Garmetec.License.File.Interop
{
    /// <summary>
    /// Internal and static, so these raw imports are reachable only inside this assembly. DllImport
    /// binds lazily, so a missing DLL only shows up as DllNotFoundException on the first call into
    /// it.
    /// </summary>
    internal static class LicInterop
    {
        #region Memory

        /// <summary>
        /// Every out IntPtr string in this class is returned as a raw pointer, not a marshalled
        /// string. The caller copies it, for example with Marshal.PtrToStringAuto, and then releases
        /// it here. Passing by ref lets the native side write back into the caller's pointer
        /// variable.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void FreeLicenseString(ref IntPtr pSzString);

        #endregion

        #region Data document

        /// <summary>
        /// Takes the handle by ref, so the native side can write back into the caller's variable;
        /// pass the same variable that the opening or creating call filled.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void CloseLicenseDocument(ref int pHLicenseHandle);

        /// <summary>
        /// The path is passed as a UTF-16 pointer. On return the handle variable holds the
        /// document, and pSzFailureExplanation is a native string that is copied and then freed
        /// with FreeLicenseString.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts OpenLicenseDocumentFile(
            [MarshalAs(UnmanagedType.LPWStr)] string licenseFilePath,
            ref int pHLicenseHandle,
            out IntPtr pSzFailureExplanation);

        /// <summary>
        /// Same outputs as OpenLicenseDocumentFile, but the document is picked by LicenseType
        /// instead of by a file path.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts OpenInstalledLicense(
            LicenseType licenseType,
            ref int pHLicenseHandle,
            out IntPtr pSzFailureExplanation);

        /// <summary>
        /// Builds a document from XML held in memory; together with GetXmlString, a document can
        /// round-trip through a string without touching a file.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts LoadFromXmlString(
            [MarshalAs(UnmanagedType.LPWStr)] string xmlString,
            ref int pHLicenseHandle,
            out IntPtr pSzFailureExplanation);

        /// <summary>
        /// The returned XML pointer is native memory that the caller owns until it is passed to
        /// FreeLicenseString.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts GetXmlString(
            int hLicenseHandle,
            out IntPtr pSzXmlString);

        /// <summary>
        /// Takes no handle, so it can be called before any document is open.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts GetFullSchemaPath(
            out IntPtr pSchemaPathName);

        /// <summary>
        /// Takes a handle, unlike GetCurrentlyInstalledSchemaVersion below, so it reports the
        /// version of one open document as an unsigned 32-bit value.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts GetDocumentSchemaVersion(int hLicenseHandle, out UInt32 schemaVersion);

        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts GetCurrentlyInstalledSchemaVersion(out UInt32 schemaVersion);

        /// <summary>
        /// Writes a version into the open document by value; only the status comes back.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts OverrideDocumentSchemaVersion(int hLicenseHandle, UInt32 schemaVersion);

        /// <summary>
        /// The enum is written through out and marshalled as its underlying integer type, so its
        /// values must match the native numbering.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts GetDocumentType(int hLicenseHandle, out DocumentType documentType);

        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts GetLicenseType(int hLicenseHandle, out LicenseType licenseType);

        /// <summary>
        /// GetProductEdition, GetLicenseId, GetHostName, GetUserNotes and GetComment share one
        /// shape: a handle goes in and a native string pointer comes out, and each pointer is freed
        /// on its own.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts GetProductEdition(int hLicenseHandle, out IntPtr pProductEdition);

        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts GetLicenseId(int hLicenseHandle, out IntPtr pLicenseId);

        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts GetHostName(int hLicenseHandle, out IntPtr pHostName);

        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts GetUserNotes(int hLicenseHandle, out IntPtr pNotes);

        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts GetComment(int hLicenseHandle, out IntPtr pComment);

        /// <summary>
        /// The comment text is marshalled as UTF-16 for the duration of the call, and the
        /// marshaller manages that buffer, so the caller has nothing to free here.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts SetComment(
            int hLicenseHandle,
            [MarshalAs(UnmanagedType.LPWStr)] string comment);

        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts GetLicenseRevision(int hLicenseHandle, out UInt32 revision);

        /// <summary>
        /// Starts a new request instead of opening one, and writes its handle through
        /// pHLicenseHandle. No explanation string is returned, so only the status reports a
        /// failure.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts CreateRequest(
            LicenseType licenseType,
            [MarshalAs(UnmanagedType.LPWStr)] string productEdition,
            [MarshalAs(UnmanagedType.LPWStr)] string licenseId,
            ref int pHLicenseHandle);

        /// <summary>
        /// Stores a value under a name on the handle; GetRequestParam reads it back by the same
        /// name.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts SetRequestParam(
            int hLicenseHandle,
            [MarshalAs(UnmanagedType.LPWStr)] string name,
            [MarshalAs(UnmanagedType.LPWStr)] string value);

        /// <summary>
        /// Unlike ValidateWithServer, this call also returns an explanation string, which must be
        /// freed.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts ValidateLicense(int hLicenseHandle, out IntPtr pSzFailureExplanation);

        /// <summary>
        /// contactSucceeded is a single byte rather than bool, which P/Invoke marshals as 4 bytes
        /// by default. It is reported apart from the returned status.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts ValidateWithServer(int hLicenseHandle, out byte contactSucceeded);

        /// <summary>
        /// Looks up one feature by name; the value pointer it returns must be freed.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts GetFeature(
            int hLicenseHandle,
            [MarshalAs(UnmanagedType.LPWStr)] string name,
            out IntPtr pSzValue);

        /// <summary>
        /// Walks features one step at a time: the name from one call goes back in as prevName for
        /// the next. Both returned pointers are freed after each step.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts GetNextFeature(
            int hLicenseHandle,
            [MarshalAs(UnmanagedType.LPWStr)] string prevName,
            out IntPtr pSzName,
            out IntPtr pSzValue);


        /// <summary>
        /// The trailing bool has no MarshalAs, so it crosses as a 4-byte value. The flag comes
        /// after the out pointer, so the argument order must match the native signature exactly.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts InstallLicense(int hLicenseHandle, out IntPtr pFailureExplanation, bool validatePriorToInstalling);

        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts SaveRequest(
            int hLicenseHandle,
            [MarshalAs(UnmanagedType.LPWStr)] string filePath);

        /// <summary>
        /// Same signature as SaveRequest, so the compiler cannot tell the two calls apart by their
        /// arguments.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts SaveLicense(
            int hLicenseHandle,
            [MarshalAs(UnmanagedType.LPWStr)] string filePath);

        /// <summary>
        /// Removes an installed license picked by LicenseType without needing a handle;
        /// DeleteLicenseFile below works from a path instead.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts DeleteLicense(LicenseType licenseType);

        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts DeleteLicenseFile(
            [MarshalAs(UnmanagedType.LPWStr)] string licensePath);

        /// <summary>
        /// Two byte flags, then the days left, then the date split into parts. DateTime expects
        /// year, month and day in the reverse order, so a caller writes new DateTime((int)year,
        /// (int)month, (int)day).
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts GetLicenseExpiration(
            int hLicenseHandle,
            out byte expires,
            out byte expired,
            out UInt32 fullDaysLeft,
            out UInt32 day,
            out UInt32 month,
            out UInt32 year);

        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts SetUserNotes(
            int hLicenseHandle,
            [MarshalAs(UnmanagedType.LPWStr)] string notes);

        /// <summary>
        /// Needs no handle. The code it produces is the string that CreateManualRequest,
        /// CreateManualLicense and CompareRequestWithManualLock take.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts GenerateManualMachineLockCode(out IntPtr pSzManualMachineLockCode);

        /// <summary>
        /// Unlike CreateRequest, the caller supplies the schema version and a manual lock code
        /// explicitly.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts CreateManualRequest(
            LicenseType licenseType,
            UInt32 schemaVersion,
            [MarshalAs(UnmanagedType.LPWStr)] string productEdition,
            [MarshalAs(UnmanagedType.LPWStr)] string licenseId,
            [MarshalAs(UnmanagedType.LPWStr)] string manualMachineLockCode,
            ref int pHLicenseHandle);

        /// <summary>
        /// The signature comes back as a native string, which is freed after it is copied.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts GetLicenseSignature(int hLicenseHandle, out IntPtr pSzSignature);

        /// <summary>
        /// Adds a revision to the CreateManualRequest inputs; the resulting handle can then take a
        /// signature through SignManualLicense.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts CreateManualLicense(
            LicenseType licenseType,
            UInt32 schemaVersion,
            [MarshalAs(UnmanagedType.LPWStr)] string productEdition,
            [MarshalAs(UnmanagedType.LPWStr)] string licenseId,
            UInt32 revision,
            [MarshalAs(UnmanagedType.LPWStr)] string manualMachineLockCode,
            ref int pHLicenseHandle);

        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts SignManualLicense(
            int hLicenseHandle,
            [MarshalAs(UnmanagedType.LPWStr)] string signature);

        /// <summary>
        /// Returns a raw byte instead of EchLicSts and needs no handle. The two out ints are error
        /// positions within encodeString.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern byte ValidateEncodedStringFormat(
            [MarshalAs(UnmanagedType.LPWStr)] string encodeString,
            out int startErrorIndex,
            out int endErrorIndex);

        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts GetRequestParam(
            int hLicenseHandle,
            [MarshalAs(UnmanagedType.LPWStr)] string name,
            out IntPtr pSzValue);

        /// <summary>
        /// Uses the same walking pattern as GetNextFeature, but over request parameters.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts GetNextRequestParam(
            int hLicenseHandle,
            [MarshalAs(UnmanagedType.LPWStr)] string prevName,
            out IntPtr pSzName,
            out IntPtr pSzValue);

        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts SetFeature(
            int hLicenseHandle,
            [MarshalAs(UnmanagedType.LPWStr)] string name,
            [MarshalAs(UnmanagedType.LPWStr)] string value);

        /// <summary>
        /// Takes the source request as hRequestLicense and writes a separate new handle, so the
        /// caller then holds two handles.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts CreateLicense(
            int hRequestLicense,
            [MarshalAs(UnmanagedType.LPWStr)] string licenseId,
            UInt32 revision,
            ref int pHLicenseHandle);

        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts GetMachineLock(
            int hLicenseHandle,
            [MarshalAs(UnmanagedType.LPWStr)] string lockCategory,
            [MarshalAs(UnmanagedType.LPWStr)] string lockName,
            out IntPtr pSzValue);

        /// <summary>
        /// Machine locks are keyed by category and name together. Each step takes the previous pair
        /// and returns the next pair plus its value, which means three pointers to free.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts GetNextMachineLock(
            int hLicenseHandle,
            [MarshalAs(UnmanagedType.LPWStr)] string prevLockCategory,
            [MarshalAs(UnmanagedType.LPWStr)] string prevLockName,
            out IntPtr pSzLockCategory,
            out IntPtr pSzLockName,
            out IntPtr pSzValue);

        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts SetMachineLock(
            int hLicenseHandle,
            [MarshalAs(UnmanagedType.LPWStr)] string lockCategory,
            [MarshalAs(UnmanagedType.LPWStr)] string lockName,
            [MarshalAs(UnmanagedType.LPWStr)] string value);

        /// <summary>
        /// The date goes as three unsigned parts; a DateTime d maps to (uint)d.Day, (uint)d.Month,
        /// (uint)d.Year. SetExpirationDateInDays below takes a count of days from now instead.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts SetExpirationDate(
            int hLicenseHandle,
            UInt32 day,
            UInt32 month,
            UInt32 year);

        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts SetExpirationDateInDays(
            int hLicenseHandle,
            UInt32 numberOfDaysFromNow);

        /// <summary>
        /// Takes XML strings rather than handles, so neither document has to be opened. Both
        /// parameters are strings, so swapping the server and client arguments still compiles.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts CompareLicenses(
            [MarshalAs(UnmanagedType.LPWStr)] string serverLicenseXmlString,
            [MarshalAs(UnmanagedType.LPWStr)] string clientLicenseXmlString);

        /// <summary>
        /// Checks a request handle against a manual lock code string, such as one from
        /// GenerateManualMachineLockCode.
        /// </summary>
        [DllImport("CLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts CompareRequestWithManualLock(
            int hRequestHandle,
            [MarshalAs(UnmanagedType.LPWStr)] string manualMachineLockCode);

        /// <summary>
        /// The only import from CServerLicenseUtil.dll. Because binding is lazy, that DLL is loaded
        /// only when this function is first called. The user name and password cross as UTF-16
        /// strings.
        /// </summary>
        [DllImport("CServerLicenseUtil.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EchLicSts SignLicense(
            int hLicenseHandle,
            [MarshalAs(UnmanagedType.LPWStr)] string userName,
            [MarshalAs(UnmanagedType.LPWStr)] string password);

        #endregion
    }
}
