using System;

namespace Talmevio
{
    // Shared information for all assemblies
    static class WebAPIClientCommunicationAssemblyInfo
    {
        // Version numbers
        internal const string AssemblyFileVersion = "1.1.0.0";

        // Texts
        internal const string AssemblyTitle = "WebAPIClientCommunication";
        internal const string AssemblyDescription = "WebAPIClientCommunication - Module";
        internal const string AssemblyCompany = "Talmevio Technologies GmbH";
        internal const string AssemblyProduct = "WebAPIClientCommunication - Library";
        internal const string AssemblyCopyright = "Copyright ©  2025";
    }
}
