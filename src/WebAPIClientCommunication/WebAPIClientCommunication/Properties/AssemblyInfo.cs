using System.Reflection;

using Talmevio;
using Talmevio.GitInformation;

[assembly: AssemblyTitle(WebAPIClientCommunicationAssemblyInfo.AssemblyTitle)]
[assembly: AssemblyDescription(WebAPIClientCommunicationAssemblyInfo.AssemblyDescription)]
[assembly: AssemblyCompany(WebAPIClientCommunicationAssemblyInfo.AssemblyCompany)]
[assembly: AssemblyProduct(WebAPIClientCommunicationAssemblyInfo.AssemblyProduct)]
[assembly: AssemblyCopyright(WebAPIClientCommunicationAssemblyInfo.AssemblyCopyright)]
[assembly: AssemblyVersion(WebAPIClientCommunicationAssemblyInfo.AssemblyFileVersion)]
[assembly: AssemblyFileVersion(WebAPIClientCommunicationAssemblyInfo.AssemblyFileVersion)]
[assembly: AssemblyInformationalVersion(
    WebAPIClientCommunicationGitInfo.BuildDescription + "+" + WebAPIClientCommunicationGitInfo.BuildHashShort)]
