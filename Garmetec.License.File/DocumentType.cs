/*
 * Distinguishes request documents (0) from license documents (1) as reported natively.
 */
namespace Garmetec.License.File
{
	public enum DocumentType
	{
		Request = 0,
		License = 1
	}
}
