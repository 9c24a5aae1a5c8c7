// Stands in for the NI package namespace NationalInstruments.JavaScriptInterop: src only imports it (WebServiceManager.cs), so it just has to exist.
namespace NationalInstruments.JavaScriptInterop
{
    /// <summary>Gives the namespace a type; nothing uses it.</summary>
    public static class JavaScriptInteropNamespace
    {
    }
}
