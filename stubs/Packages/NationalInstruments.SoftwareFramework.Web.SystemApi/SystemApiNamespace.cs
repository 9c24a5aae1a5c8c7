// Stands in for the NI package namespace NationalInstruments.SoftwareFramework.Web.SystemApi: src only imports it (WebServiceManager.cs), so it just has to exist.
namespace NationalInstruments.SoftwareFramework.Web.SystemApi
{
    /// <summary>Gives the namespace a type; nothing uses it.</summary>
    public static class SystemApiNamespace
    {
    }
}
