// Stand-in for CServerLicenseUtil.dll, the signing server's library, which is not shipped here.
// No signing key can be had, so it always refuses (shared/stand-in.md).
extern "C" int SignLicense(int, const char16_t*, const char16_t*)
{
    return 16; // EchLicSts.FailedToSignLicense
}
