// Stands in for the NI package namespace NationalInstruments.Security.HttpExtensions: src only imports it (WebServiceManager.cs), so it just has to exist.
namespace NationalInstruments.Security.HttpExtensions
{
    /// <summary>Gives the namespace a type; nothing uses it.</summary>
    public static class HttpExtensionsNamespace
    {
    }
}
