/*
 * Exposes build identification values as compile-time string constants.
 */
namespace Talmevio.GitInformation
{
	/// <summary>
	/// Without an access modifier this class is internal to its assembly.
	/// </summary>
	class WebAPIClientCommunicationGitInfo
	{
		public const string BuildHashShort = "6EFCD51";
		public const string BuildDescription = "1.1.0.0";
	}
}
