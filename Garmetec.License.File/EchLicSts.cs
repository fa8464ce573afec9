/*
 * Status codes that the native calls return and the wrappers pass through unchanged; Good is 0 and
 * each other value names a distinct failure.
 */
namespace Garmetec.License.File
{
	public enum EchLicSts
	{
		/// <summary>
		/// Only Good means success; the interop signatures read the native return integer directly
		/// as this enum, so each number must match what the native library returns.
		/// </summary>
		Good = 0,
		OpenFailed = 1,
		InvalidFormat = 2,
		NotImplemented = 3,
		LicenseNotFound = 4,
		MustBeValidated = 5,
		LicenseSignatureInvalid = 6,
		MachineLockInvalid = 7,
		FailedToAddNode = 8,
		FailedToSetValue = 9,
		NodeNotFound = 10,
		FailedToGetValue = 11,
		FailedToReadNodeName = 12,
		MustBeLoaded = 13,
		CannotAccessHardwareProperties = 14,
		FailedToSaveFile = 15,
		FailedToSignLicense = 16,
		HdLockFailed = 17,
		CpuLockFailed = 18,
		MotherboardLockFailed = 19,
		BiosLockFailed = 20,
		VmLockFailed = 21,
		ManualLockFailed = 22,
		FailedToGetDataHash = 23,
		BadMachineLockCode = 24,
		RegAccessError = 25,
		RegMustBeOpened = 26,
		RegNotFound = 27,
		BadRevision = 28,
		BadLicensePath = 29,
		CopyFailed = 30,
		UnexpectedLicenseType = 31,
		ValidationInProgress = 32,
		InvalidExpiration = 33,
		LicenseExpired = 34,
		AlreadyLoaded = 35,
		PersonalizationRequired = 36,
		PathNotSet = 37,
		InvalidHandle = 38,
		KeyNotInstalled = 39,
		InvalidDocumentType = 40,
		LicenseContentMismatch = 41,
		OutOfMemory = 42,
		ValidationComponentFailure = 43,
		FailedToLoadSchema = 44,
		ServerConnectionFailed = 45,
		ServerValidationFailed = 46,
		ServerException = 47
	}
}
