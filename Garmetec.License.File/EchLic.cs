/*
 * Wraps a native license-document handle so managed code can open, load, create, edit, sign,
 * validate, save and install license and request documents. The private m_hLic handle is the
 * shared state: open, load and create calls pass it by reference for the native side to fill, and
 * the instance methods after them pass it by value to act on that document. Every native string
 * comes back as a pointer that EchLicString.Get copies and then releases. Results come back as
 * EchLicSts codes, with values in out parameters; static methods need no document.
 */
using System;
using Garmetec.License.File.Interop;

namespace Garmetec.License.File
{
    public class EchLic
    {
        /// <summary>
        /// Native document handle, 0 until an open, load or create call fills it; a later
        /// ref-passing call hands the current value to the native side again.
        /// </summary>
        private int m_hLic;

        public EchLic()
        {
            m_hLic = 0;
        }

        /// <summary>
        /// Passes the handle to the native close when the object is collected, even if the caller
        /// never called CloseLicenseDocument.
        /// </summary>
        ~EchLic()
        {
            CloseLicenseDocument();
        }

        /// <summary>
        /// Passes the handle by reference so the native close can update the field itself; the
        /// finalizer calls this too.
        /// </summary>
        public void CloseLicenseDocument()
        {
            LicInterop.CloseLicenseDocument(ref m_hLic);
        }

        /// <summary>
        /// The explanation pointer is copied and released whether or not the open succeeded, so
        /// callers should test the returned status, not the string, to decide success.
        /// </summary>
        public EchLicSts OpenLicenseDocumentFile(string licenseFilePath, out string failureExplanation)
        {
            IntPtr pString;
            EchLicSts rStatus = LicInterop.OpenLicenseDocumentFile(licenseFilePath, ref m_hLic, out pString);
            failureExplanation = EchLicString.Get(ref pString);
            return rStatus;
        }

        /// <summary>
        /// Opens the installed license of the given type instead of a file path; the handle and
        /// explanation are handled as in OpenLicenseDocumentFile.
        /// </summary>
        public EchLicSts OpenInstalledLicense(LicenseType licenseType, out string failureExplanation)
        {
            IntPtr pString;
            EchLicSts rStatus = LicInterop.OpenInstalledLicense(licenseType, ref m_hLic, out pString);
            failureExplanation = EchLicString.Get(ref pString);
            return rStatus;
        }

        /// <summary>
        /// Parses a document from XML text in memory into m_hLic, the reverse direction of
        /// GetXmlString.
        /// </summary>
        public EchLicSts LoadFromXmlString(String xmlString, out string failureExplanation)
        {
            IntPtr pString;
            EchLicSts rStatus = LicInterop.LoadFromXmlString(xmlString, ref m_hLic, out pString);
            failureExplanation = EchLicString.Get(ref pString);
            return rStatus;
        }

        /// <summary>
        /// If the native call leaves the pointer zero, PtrToStringAuto yields null, so xmlString
        /// can be null when the status is not Good.
        /// </summary>
        public EchLicSts GetXmlString(out String xmlString)
        {
            IntPtr pString;
            EchLicSts rStatus = LicInterop.GetXmlString(m_hLic, out pString);
            xmlString = EchLicString.Get(ref pString);
            return rStatus;
        }

        /// <summary>
        /// Static because it uses no document, so it can be called before any open or create.
        /// </summary>
        public static EchLicSts GetFullSchemaPath(out string schemaPathName)
        {
            IntPtr pString;
            EchLicSts rStatus = LicInterop.GetFullSchemaPath(out pString);
            schemaPathName = EchLicString.Get(ref pString);
            return rStatus;
        }

        /// <summary>
        /// Reads the schema version recorded in the loaded document, which can be compared with
        /// GetCurrentlyInstalledSchemaVersion.
        /// </summary>
        public EchLicSts GetDocumentSchemaVersion(out uint schemaVersion)
        {
            return LicInterop.GetDocumentSchemaVersion(m_hLic, out schemaVersion);
        }

        public static EchLicSts GetCurrentlyInstalledSchemaVersion(out uint schemaVersion)
        {
            return LicInterop.GetCurrentlyInstalledSchemaVersion(out schemaVersion);
        }

        public EchLicSts OverrideDocumentSchemaVersion(uint schemaVersion)
        {
            return LicInterop.OverrideDocumentSchemaVersion(m_hLic, schemaVersion);
        }

        public EchLicSts GetDocumentType(out DocumentType documentType)
        {
            return LicInterop.GetDocumentType(m_hLic, out documentType);
        }

        public EchLicSts GetLicenseType(out LicenseType licenseType)
        {
            return LicInterop.GetLicenseType(m_hLic, out licenseType);
        }

        /// <summary>
        /// This and the string getters below share one pattern: read a native string tied to
        /// m_hLic, copy it, release the native memory, then return the status.
        /// </summary>
        public EchLicSts GetProductEdition(out String productEdition)
        {
            IntPtr pString;
            EchLicSts rStatus = LicInterop.GetProductEdition(m_hLic, out pString);
            productEdition = EchLicString.Get(ref pString);
            return rStatus;
        }

        public EchLicSts GetLicenseId(out String licenseId)
        {
            IntPtr pString;
            EchLicSts rStatus = LicInterop.GetLicenseId(m_hLic, out pString);
            licenseId = EchLicString.Get(ref pString);
            return rStatus;
        }

        public EchLicSts GetHostName(out String hostName)
        {
            IntPtr pString;
            EchLicSts rStatus = LicInterop.GetHostName(m_hLic, out pString);
            hostName = EchLicString.Get(ref pString);
            return rStatus;
        }

        public EchLicSts GetUserNotes(out String notes)
        {
            IntPtr pString;
            EchLicSts rStatus = LicInterop.GetUserNotes(m_hLic, out pString);
            notes = EchLicString.Get(ref pString);
            return rStatus;
        }

        public EchLicSts GetComment(out String comment)
        {
            IntPtr pString;
            EchLicSts rStatus = LicInterop.GetComment(m_hLic, out pString);
            comment = EchLicString.Get(ref pString);
            return rStatus;
        }

        public EchLicSts SetComment(String comment)
        {
            return LicInterop.SetComment(m_hLic, comment);
        }

        public EchLicSts GetLicenseRevision(out uint revision)
        {
            return LicInterop.GetLicenseRevision(m_hLic, out revision);
        }

        /// <summary>
        /// Creates a new request document into m_hLic; SetRequestParam and SaveRequest then act on
        /// that request through the same handle.
        /// </summary>
        public EchLicSts CreateRequest(LicenseType licenseType, String productEdition, String licenseId)
        {
            return LicInterop.CreateRequest(licenseType, productEdition, licenseId, ref m_hLic);
        }

        public EchLicSts SetRequestParam(string name, string value)
        {
            return LicInterop.SetRequestParam(m_hLic, name, value);
        }

        /// <summary>
        /// The explanation is copied and released on every path, like the other string outputs.
        /// </summary>
        public EchLicSts ValidateLicense(out String failureExplanation)
        {
            IntPtr pString;
            EchLicSts rStatus = LicInterop.ValidateLicense(m_hLic, out pString);
            failureExplanation = EchLicString.Get(ref pString);
            return rStatus;
        }

        /// <summary>
        /// The native side reports contact as a byte; any nonzero value, for example 1 or 255,
        /// becomes true, and 0 becomes false.
        /// </summary>
        public EchLicSts ValidateWithServer(out bool contactSucceeded)
        {
            byte responseFlag = 0;
            EchLicSts rStatus = LicInterop.ValidateWithServer(m_hLic, out responseFlag);
            contactSucceeded = (responseFlag != 0);
            return rStatus;
        }

        public EchLicSts GetFeature(string name, out string value)
        {
            IntPtr pValue;
            EchLicSts rStatus = LicInterop.GetFeature(m_hLic, name, out pValue);
            value = EchLicString.Get(ref pValue);
            return rStatus;
        }

        /// <summary>
        /// Walks features one step per call: the caller passes the name returned by the previous
        /// call as prevName, and both returned pointers are copied and released before the status
        /// is returned.
        /// </summary>
        public EchLicSts GetNextFeature(string prevName, out string name, out string value)
        {
            IntPtr pName, pValue;
            EchLicSts rStatus = LicInterop.GetNextFeature(m_hLic, prevName, out pName, out pValue);
            name = EchLicString.Get(ref pName);
            value = EchLicString.Get(ref pValue);
            return rStatus;
        }

        public EchLicSts InstallLicense(out String failureExplanation)
        {
            IntPtr pString;
            EchLicSts rStatus = LicInterop.InstallLicense(m_hLic, out pString, true);
            failureExplanation = EchLicString.Get(ref pString);
            return rStatus;
        }

        public EchLicSts SaveRequest(String filePath)
        {
            return LicInterop.SaveRequest(m_hLic, filePath);
        }

        public EchLicSts SaveLicense(String filePath)
        {
            return LicInterop.SaveLicense(m_hLic, filePath);
        }

        /// <summary>
        /// Static and handle-free: the license is chosen by its type, not by an open document.
        /// </summary>
        public static EchLicSts DeleteLicense(LicenseType licenseType)
        {
            return LicInterop.DeleteLicense(licenseType);
        }

        public static EchLicSts DeleteLicenseFile(String licensePath)
        {
            return LicInterop.DeleteLicenseFile(licensePath);
        }

        /// <summary>
        /// The two native byte flags become bools by testing for nonzero, so expiresFlag 1 and
        /// expiredFlag 0 give expires true and expired false; fullDaysLeft, day, month and year
        /// pass straight through from the native call.
        /// </summary>
        public EchLicSts GetLicenseExpiration(out bool expires, out bool expired,
            out uint fullDaysLeft, out uint day, out uint month, out uint year)
        {
            byte expiresFlag = 0;
            byte expiredFlag = 0;
            EchLicSts rStatus = LicInterop.GetLicenseExpiration(m_hLic, out expiresFlag, out expiredFlag,
                out fullDaysLeft, out day, out month, out year);
            expires = (expiresFlag != 0);
            expired = (expiredFlag != 0);
            return rStatus;
        }

        public EchLicSts SetUserNotes(String notes)
        {
            return LicInterop.SetUserNotes(m_hLic, notes);
        }

        public static EchLicSts GenerateManualMachineLockCode(out String manualMachineLockCode)
        {
            IntPtr pString;
            EchLicSts rStatus = LicInterop.GenerateManualMachineLockCode(out pString);
            manualMachineLockCode = EchLicString.Get(ref pString);
            return rStatus;
        }

        /// <summary>
        /// Builds a request from an explicit schema version and a lock code such as the one
        /// GenerateManualMachineLockCode returns; the new document lands in m_hLic.
        /// </summary>
        public EchLicSts CreateManualRequest(LicenseType licenseType, uint schemaVersion, String productEdition,
            String licenseId, String manualMachineLockCode)
        {
            return LicInterop.CreateManualRequest(licenseType, schemaVersion, productEdition, licenseId,
                manualMachineLockCode, ref m_hLic);
        }

        public EchLicSts GetLicenseSignature(out String signature)
        {
            IntPtr pString;
            EchLicSts rStatus = LicInterop.GetLicenseSignature(m_hLic, out pString);
            signature = EchLicString.Get(ref pString);
            return rStatus;
        }

        /// <summary>
        /// Builds a license directly from its fields and a manual lock code rather than from a
        /// request document; SignManualLicense then attaches a signature to it through the same
        /// handle.
        /// </summary>
        public EchLicSts CreateManualLicense(LicenseType licenseType, uint schemaVersion, String productEdition,
            String licenseId, uint revision, String manualMachineLockCode)
        {
            return LicInterop.CreateManualLicense(licenseType, schemaVersion, productEdition, licenseId, revision,
                manualMachineLockCode, ref m_hLic);
        }

        public EchLicSts SignManualLicense(String signature)
        {
            return LicInterop.SignManualLicense(m_hLic, signature);
        }

        public static bool ValidateEncodedStringFormat(String encodeString, out int startErrorIndex,
            out int endErrorIndex)
        {
            EchLicSts rStatus =
                (EchLicSts)LicInterop.ValidateEncodedStringFormat(encodeString, out startErrorIndex, out endErrorIndex);
            return (rStatus != EchLicSts.Good);
        }

        public EchLicSts GetRequestParam(String name, out String value)
        {
            IntPtr pValue;
            EchLicSts rStatus = LicInterop.GetRequestParam(m_hLic, name, out pValue);
            value = EchLicString.Get(ref pValue);
            return rStatus;
        }

        /// <summary>
        /// Iterates request parameters the same way GetNextFeature iterates features: pass back the
        /// previous name, and both returned pointers are copied and released.
        /// </summary>
        public EchLicSts GetNextRequestParam(String prevName, out String name, out String value)
        {
            IntPtr pName, pValue;
            EchLicSts rStatus = LicInterop.GetNextRequestParam(m_hLic, prevName, out pName, out pValue);
            name = EchLicString.Get(ref pName);
            value = EchLicString.Get(ref pValue);
            return rStatus;
        }

        public EchLicSts SetFeature(String name, String value)
        {
            return LicInterop.SetFeature(m_hLic, name, value);
        }

        /// <summary>
        /// Reads request.m_hLic directly, which C# allows because both objects are EchLic, and
        /// passes it by value while this instance's handle receives the new license by reference. A
        /// null request throws NullReferenceException before any native call.
        /// </summary>
        public EchLicSts CreateLicense(EchLic request, string licenseId, uint revision)
        {
            return LicInterop.CreateLicense(request.m_hLic, licenseId, revision, ref m_hLic);
        }

        public EchLicSts GetMachineLock(String lockCategory, String lockName, out String value)
        {
            IntPtr pValue;
            EchLicSts rStatus = LicInterop.GetMachineLock(m_hLic, lockCategory, lockName, out pValue);
            value = EchLicString.Get(ref pValue);
            return rStatus;
        }

        /// <summary>
        /// Machine locks are keyed by the pair of category and name, so both previous values must
        /// be passed back; all three returned pointers are copied and released.
        /// </summary>
        public EchLicSts GetNextMachineLock(String prevLockCategory, String prevLockName,
            out String lockCategory, out String lockName, out String value)
        {
            IntPtr pLockCategory, pLockName, pValue;
            EchLicSts rStatus = LicInterop.GetNextMachineLock(m_hLic, prevLockCategory, prevLockName,
                out pLockCategory, out pLockName, out pValue);
            lockCategory = EchLicString.Get(ref pLockCategory);
            lockName = EchLicString.Get(ref pLockName);
            value = EchLicString.Get(ref pValue);
            return rStatus;
        }

        public EchLicSts SetMachineLock(String lockCategory, String lockName, String value)
        {
            return LicInterop.SetMachineLock(m_hLic, lockCategory, lockName, value);
        }

        /// <summary>
        /// Takes the date as three separate numbers rather than a DateTime, forwarded unchanged to
        /// the native call.
        /// </summary>
        public EchLicSts SetExpirationDate(uint day, uint month, uint year)
        {
            return LicInterop.SetExpirationDate(m_hLic, day, month, year);
        }

        public EchLicSts SetExpirationDateInDays(uint numberOfDaysFromNow)
        {
            return LicInterop.SetExpirationDateInDays(m_hLic, numberOfDaysFromNow);
        }

        /// <summary>
        /// Static: compares two documents given as XML text, so neither needs to be open in an
        /// instance.
        /// </summary>
        public static EchLicSts CompareLicenses(String serverLicenseXmlString, String clientLicenseXmlString)
        {
            return LicInterop.CompareLicenses(serverLicenseXmlString, clientLicenseXmlString);
        }

        public EchLicSts CompareRequestWithManualLock(String manualMachineLockCode)
        {
            return LicInterop.CompareRequestWithManualLock(m_hLic, manualMachineLockCode);
        }

        /// <summary>
        /// Forwards the user name and password unchanged to the native signing call for the
        /// document in m_hLic.
        /// </summary>
        public EchLicSts SignLicense(String userName, String password)
        {
            return LicInterop.SignLicense(m_hLic, userName, password);
        }
    }
}
