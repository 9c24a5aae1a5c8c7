/*
 * Reads the first file picked in a browser file input element and returns its bytes decoded as
 * text with Encoding.Default. It returns an empty string when no reader reference can be created
 * or no file is selected.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Tewr.Blazor.FileReader;

namespace NationalInstruments.WebConfiguration.Model.Core
{
    public class FileInputService : IFileInputService
    {
        private IFileReaderService _fileReaderService;

        public FileInputService(IFileReaderService fileReaderService)
        {
            _fileReaderService = fileReaderService;
        }

        public async Task<string> GetFileContentsAsync(ElementReference fileInputReference)
        {
            var fileReference = _fileReaderService.CreateReference(fileInputReference);
            if (fileReference == null)
                return string.Empty;

            var files = await fileReference?.EnumerateFilesAsync();
            var fileToLoad = files?.FirstOrDefault();

            if (fileToLoad == null)
                return string.Empty;

            // The whole file is buffered in memory before it is decoded.
            using (var memory = await fileToLoad.CreateMemoryStreamAsync())
                return Encoding.Default.GetString(memory.ToArray());
        }
    }
}
