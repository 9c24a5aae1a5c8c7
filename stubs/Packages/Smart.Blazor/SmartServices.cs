// Stands in for the Smart.Blazor package's setup API: AddSmart() and the license key setting.
using Microsoft.Extensions.DependencyInjection;

namespace Smart.Blazor
{
    /// <summary>
    /// Registers the Smart components' services; the replacement components need none.
    /// </summary>
    public static class SmartServiceCollectionExtensions
    {
        public static IServiceCollection AddSmart(this IServiceCollection services) => services;
    }

    /// <summary>
    /// The license key setting; nothing checks it.
    /// </summary>
    public static class License
    {
        public static string Key { get; set; }
    }
}
