// Stands in for the Tewr.Blazor.FileReader package's setup API: AddFileReaderService and its Options.
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Tewr.Blazor.FileReader
{
    public static class FileReaderServiceCollectionExtensions
    {
        /// <summary>Registers <see cref="IFileReaderService"/> as a singleton.</summary>
        public static IServiceCollection AddFileReaderService(this IServiceCollection services, Action<Options> setOptions)
        {
            setOptions?.Invoke(new Options());
            return services.AddSingleton<IFileReaderService, FileReaderService>();
        }
    }

    /// <summary>
    /// The file reader's settings; the replacement reads whole files through JavaScript and uses none.
    /// </summary>
    public class Options
    {
        public bool UseWasmSharedBuffer { get; set; }
    }
}
