using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.Model.Core
{
    /// <summary> Provides general input/output services. </summary>
    public interface IFileInputService
    {
        /// <summary>
        /// Displays an open file dialog and returns the contents of the selected file.
        /// </summary>
        /// <param name="fileInputReference">The element reference for the file input which will raise the dialog.</param>
        /// <returns>The selected file's contents.</returns>
        Task<string> GetFileContentsAsync(ElementReference fileInputReference);
    }
}
