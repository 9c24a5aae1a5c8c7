// Stands in for the Tewr.Blazor.FileReader service: reads the files chosen in an <input type="file"> through stubs.js.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Tewr.Blazor.FileReader
{
    public interface IFileReaderService
    {
        /// <summary>Gives access to the files chosen in the given file input.</summary>
        IFileReaderRef CreateReference(ElementReference fileInput);
    }

    public interface IFileReaderRef
    {
        Task<IEnumerable<IFileReference>> EnumerateFilesAsync();
    }

    public interface IFileReference
    {
        /// <summary>Reads the whole file.</summary>
        Task<MemoryStream> CreateMemoryStreamAsync();
    }

    internal sealed class FileReaderService : IFileReaderService
    {
        private readonly IJSRuntime _jsRuntime;

        public FileReaderService(IJSRuntime jsRuntime) => _jsRuntime = jsRuntime;

        public IFileReaderRef CreateReference(ElementReference fileInput) => new FileReaderRef(_jsRuntime, fileInput);
    }

    internal sealed class FileReaderRef : IFileReaderRef
    {
        private readonly IJSRuntime _jsRuntime;
        private readonly ElementReference _fileInput;

        public FileReaderRef(IJSRuntime jsRuntime, ElementReference fileInput)
        {
            _jsRuntime = jsRuntime;
            _fileInput = fileInput;
        }

        public async Task<IEnumerable<IFileReference>> EnumerateFilesAsync()
        {
            var count = await _jsRuntime.InvokeAsync<int>("StubsPackages.fileCount", _fileInput);
            return Enumerable.Range(0, count).Select(index => (IFileReference)new FileReference(_jsRuntime, _fileInput, index)).ToList();
        }
    }

    internal sealed class FileReference : IFileReference
    {
        private readonly IJSRuntime _jsRuntime;
        private readonly ElementReference _fileInput;
        private readonly int _index;

        public FileReference(IJSRuntime jsRuntime, ElementReference fileInput, int index)
        {
            _jsRuntime = jsRuntime;
            _fileInput = fileInput;
            _index = index;
        }

        /// <summary>
        /// Reads the whole file in one JavaScript call that returns a byte array, whereas the Tewr
        /// library reads the file through buffered chunked reads.
        /// </summary>
        public async Task<MemoryStream> CreateMemoryStreamAsync() =>
            new MemoryStream(await _jsRuntime.InvokeAsync<byte[]>("StubsPackages.readFile", _fileInput, _index));
    }
}
