using System.Diagnostics.CodeAnalysis;

namespace NationalInstruments.WebConfiguration
{
    /// <summary>
    /// Contains constants to refer to functions in webinterface.js
    /// </summary>
    public static class JavaScriptConstants
    {
        /// <summary>
        /// Name of the JavaScript method for writing text to the clipboard.
        /// </summary>
        public const string CopyToClipboardMethodName = "copyTextToClipboard";
    }
}
